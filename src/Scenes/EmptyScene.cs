using UnityEngine;

namespace Scenes
{
	// "Empty": nothing in it. Loaded in place of a level to leave it (flow location Unload_Level), and additively by the shop.
	public static class EmptyScene
	{
		public static void Register()
		{
			Application.RegisterLevel("Empty", delegate() { });
		}
	}
}
