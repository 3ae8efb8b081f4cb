using UnityEngine;

// The script of a screen: finds its GUIEd_Screen and holds the screen transition back until it is ready.
public class ScreenBase : MonoBehaviour
{
	protected bool _isReadyToExitTransition = true;

	private GUIEd_Screen _screen;

	// looked up on first use: screens use it in their own Awake
	public GUIEd_Screen screen
	{
		get
		{
			if (_screen == null)
			{
				_screen = GetComponent<GUIEd_Screen>();
			}

			return _screen;
		}
	}

	public bool IsReadyToExitTransition { get { return _isReadyToExitTransition; } }

	#region Static helpers

	// localisationKey is "ROOT.KEY": the text id KEY under the localisation node ROOT
	public static void setLocalTextOnObject(GUIEd_Object obj, string localisationKey)
	{
		int dot = localisationKey.IndexOf('.');

		if (dot < 0)
		{
			obj.customLocalisationRoot = null;
			obj.textid = localisationKey;
			return;
		}

		obj.customLocalisationRoot = localisationKey.Substring(0, dot);
		obj.textid = localisationKey.Substring(dot + 1);
	}

	public static void setTextOnObject(GUIEd_Object obj, string text)
	{
		obj.guiText = text;
	}

	public static void setVisibilityOnObject(GUIEd_Object obj, bool visible)
	{
		obj.visible = visible;
	}

	// shows the texture that the resource manager holds under that name
	public static void changeGUIObjectTexture(GUIEd_Object obj, string resourceName)
	{
		TexturePack pack = Facades<ResourceManager>.Instance.GetTexturePack(resourceName);

		obj.image = pack.texture;

		if (obj.imageData != null)
		{
			obj.imageData.material.mainTexture = pack.texture;
		}
	}

	// value wrapped into [min, max]
	public static int Wrap(int value, int min, int max)
	{
		int range = max - min + 1;

		if (range <= 0)
		{
			return min;
		}

		return min + (((value - min) % range) + range) % range;
	}

	#endregion
}
