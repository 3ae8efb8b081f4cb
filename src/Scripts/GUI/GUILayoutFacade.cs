using System.Collections.Generic;
using UnityEngine;
using LitJson;

// The GUI's side of the flow: a location handler that shows the screen a location names ("screen": the
// name of a GUIEd_Screen under the GUIEd_Layout) with its layers, through GUIEd_Camera's fade. It runs
// after the other handlers, which may change the location. Also the screen size, fonts, and whether the
// GUI takes input now (not during a fade, nor within a button's click delay of the last click).
public class GUILayoutFacade : ILocationHandler
{
	private GUIEd_Layout _layout;
	private GUIEd_Screen _currentScreen;
	private int _pendingTransitions;

	private bool _isInteractive = true;
	private float _buttonTime;

	private Dictionary<FontSet, GUIFont> _fonts = new Dictionary<FontSet, GUIFont>();

	public GUILayoutFacade(GUIEd_Layout layout)
	{
		_layout = layout;
		Facades<GUILayoutFacade>.Register(this);
	}

	public void Update()
	{
	}

	public void OnLocalisationLoaded(bool success)
	{
		Debug.Log("GUILayoutFacade: localisation loaded [" + success + "]");
	}

	#region Screens

	public GUIEd_Screen currentScreen { get { return _currentScreen; } }

	// the GUIEd_Layout's child screen of that name (found even while the screens are being initialised)
	public GUIEd_Screen GetScreen(string name)
	{
		Transform layoutTransform = _layout.transform;

		for (int i = 0; i < layoutTransform.childCount; ++i)
		{
			Transform child = layoutTransform.GetChild(i);

			if (child.name == name)
			{
				GUIEd_Screen screen = child.GetComponent<GUIEd_Screen>();

				if (screen != null)
				{
					return screen;
				}
			}
		}

		Debug.LogWarning("GUILayoutFacade: no screen [" + name + "]");
		return null;
	}

	public float ScreenWidth { get { return Screen.width; } }

	public float ScreenHeight { get { return Screen.height; } }

	#endregion

	#region Location handler

	public int locationChangePriority
	{
		get
		{
			return 1000;	// after GameFlow (100) and VideoScreen (101), which may change the location
		}
	}

	public void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
	{
		JsonData screenName = currentLocationData.TryGet("screen");

		if (screenName == null)
		{
			Debug.LogWarning("GUILayoutFacade: location [" + current + "] names no screen");
			return;
		}

		GUIEd_Screen next = GetScreen((string)screenName);

		if (next == null)
		{
			return;
		}

		Debug.Log("GUILayoutFacade: location [" + current + "] shows screen [" + next.name + "]");

		System.Action show = delegate()
		{
			--_pendingTransitions;
			ShowScreen(next, currentLocationData, linkName, linkData);
		};

		++_pendingTransitions;

		if (_currentScreen == null || _layout.guiCamera == null || (_pendingTransitions == 1 && next == _currentScreen))
		{
			show();
		}
		else
		{
			_layout.guiCamera.DoTransition(show);
		}
	}

	private void ShowScreen(GUIEd_Screen next, JsonData locationData, string linkName, JsonData linkData)
	{
		GUIEd_Screen previous = _currentScreen;

		if (previous != null && previous != next)
		{
			if (previous.onScreenDeactivated != null)
			{
				previous.onScreenDeactivated();
			}

			foreach (GUIEd_Screen layer in previous.layers)
			{
				if (layer != null && !next.layers.Contains(layer))
				{
					if (layer.onScreenDeactivated != null)
					{
						layer.onScreenDeactivated();
					}

					layer.Deactivate();
				}
			}

			previous.Deactivate();
		}

		next.Activate();

		foreach (GUIEd_Screen layer in next.layers)
		{
			if (layer != null)
			{
				layer.Activate();
			}
		}

		_currentScreen = next;

		if (next.onScreenActivated != null)
		{
			next.onScreenActivated(locationData, linkName, linkData);
		}

		foreach (GUIEd_Screen layer in next.layers)
		{
			if (layer != null && layer.onLayerActivated != null)
			{
				layer.onLayerActivated(locationData, linkName, linkData);
			}
		}
	}

	#endregion

	#region Input

	public bool isInteractive
	{
		get { return _isInteractive; }
		set { _isInteractive = value; }
	}

	public bool canClickButton { get { return Time.realtimeSinceStartup >= _buttonTime; } }

	// no further click is taken for delay seconds
	public void setButtonTime(float delay)
	{
		_buttonTime = Time.realtimeSinceStartup + delay;
	}

	// the program never switches between windowed and full screen
	public bool isTogglingFullScreen { get { return false; } }

	#endregion

	#region Fonts

	// the font set of that font pack for the current language (the pack's first set when none names it)
	public GUIFont GetFont(string fontPackName)
	{
		if (_layout.fonts == null)
		{
			return null;
		}

		foreach (FontPack pack in _layout.fonts)
		{
			if (pack == null || pack.name != fontPackName || pack.fontsets == null || pack.fontsets.Length == 0)
			{
				continue;
			}

			FontSet chosen = pack.fontsets[0];
			string language = LocalisationFacade.Instance.language;

			foreach (FontSet set in pack.fontsets)
			{
				if (set != null && set.languages != null && System.Array.IndexOf(set.languages, language) >= 0)
				{
					chosen = set;
					break;
				}
			}

			GUIFont font;

			if (!_fonts.TryGetValue(chosen, out font))
			{
				font = new GUIFont(chosen);
				_fonts[chosen] = font;
			}

			return font;
		}

		return null;
	}

	#endregion
}
