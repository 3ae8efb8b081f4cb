// Stand-in for Unity's Collider, BoxCollider, Physics (layer collision matrix only) and LayerMask.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		// every pair of layers collides: the scripts never call IgnoreLayerCollision
		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return false;
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers, plus user layer 8 "GUI" from this game's project settings (GUI objects and GUI cameras)
		static readonly string[] _names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "GUI" };

		public static int NameToLayer(string layerName)
		{
			return layerName == null ? -1 : System.Array.IndexOf(_names, layerName);
		}
	}
}
