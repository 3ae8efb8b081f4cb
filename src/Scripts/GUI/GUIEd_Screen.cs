using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// The root of one screen or layer: a direct child of the GUIEd_Layout, inactive while not shown.
// Its script (a ScreenBase) hooks the callbacks; GUILayoutFacade calls them as the flow moves.
public class GUIEd_Screen : MonoBehaviour, IGUIObject
{
	public enum EditorDrawStyle
	{
		Text,
	}

	// location data, link name, link data
	public Action<JsonData, string, JsonData> onScreenActivated;
	public Action<JsonData, string, JsonData> onLayerActivated;
	public Action onScreenDeactivated;
	public Action onRefresh;

	public bool selfControlled = false;	// shown and hidden by its own script, never by the layout facade
	public bool isInteractive = true;
	public string localisationRoot = "";	// the localisation node of its texts; the screen's name when empty

	public List<GUIEd_Screen> layers = new List<GUIEd_Screen>();
	public List<string> layerNames = new List<string>();

	public Rect screenBounds
	{
		get
		{
			GUILayoutFacade layout = Facades<GUILayoutFacade>.Instance;
			return (layout != null) ? new Rect(0, 0, layout.ScreenWidth, layout.ScreenHeight) : new Rect(0, 0, Screen.width, Screen.height);
		}
	}

	// Wakes the screen's scripts (they hook the callbacks in Awake), refreshes it, then hides it again
	// (unless it shows itself, or was showing already).
	public void Initialise()
	{
		if (string.IsNullOrEmpty(localisationRoot))
		{
			localisationRoot = name;
		}

		if (GUIEd_Layout.Instance != null)
		{
			GUIEd_Layout.Instance.MapScreenLocalisation(this);
		}

		Debug.Log("GUIEd_Screen: Initialise [" + name + "]");

		bool wasActive = gameObject.activeSelf;
		gameObject.SetActive(true);

		if (onRefresh != null)
		{
			onRefresh();
		}

		if (!selfControlled && !wasActive)
		{
			gameObject.SetActive(false);
		}
	}

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public GUIEd_Object GetGUIObject(string path)
	{
		GUIEd_Object found = GUIEd_Object.FindGUIObject(transform, path);

		if (found == null)
		{
			Debug.LogWarning("GUIEd_Screen: no GUI object [" + path + "] on screen [" + name + "]");
		}

		return found;
	}

	// the screen's name followed by its layers' names
	public string GetFullName(char separator)
	{
		string fullName = name;

		foreach (GUIEd_Screen layer in layers)
		{
			if (layer != null)
			{
				fullName += separator + layer.name;
			}
		}

		return fullName;
	}

	// Outlines a normalised rectangle (top left origin) in GUI world space.
	public static void DrawGizmos(Camera camera, Rect normalisedRect, Color color, EditorDrawStyle style)
	{
		float w = Screen.width;
		float h = Screen.height;

		Vector3 topLeft = new Vector3(normalisedRect.xMin * w - w * 0.5f, h * 0.5f - normalisedRect.yMin * h, 0);
		Vector3 bottomRight = new Vector3(normalisedRect.xMax * w - w * 0.5f, h * 0.5f - normalisedRect.yMax * h, 0);
		Vector3 across = new Vector3(bottomRight.x - topLeft.x, 0, 0);
		Vector3 down = new Vector3(0, bottomRight.y - topLeft.y, 0);

		Gizmos.color = color;
		Gizmos.DrawRay(topLeft, across);
		Gizmos.DrawRay(topLeft, down);
		Gizmos.DrawRay(bottomRight, -across);
		Gizmos.DrawRay(bottomRight, -down);
	}
}
