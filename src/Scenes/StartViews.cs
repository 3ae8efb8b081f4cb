/*
 * Builds the first screens in code. LayoutView fills in the layout's fonts, localisation, screen
 * map and GUI camera only where they are missing, then adds a black fullscreen overlay. The other
 * views add the dev, video, header, loading, bottom, debug and assistant screens, wiring each
 * button to a message name on its screen's own GameObject. VideoScreenView.Link is meant to run
 * once every screen exists, since it looks the header up among the layout's children.
 */
using UnityEngine;

namespace Scenes
{
	// What the layout's inspector held: the font, the localisation, the GUI camera and its fade overlay.
	public static class LayoutView
	{
		/// <summary>
		/// This sets the font's scale below: 1 / 32 = 0.03125, so a 32-pixel line maps to one unit.
		/// </summary>
		private const float FONT_LINE_HEIGHT = 32.0f;	// of Resources/Fonts/placeholder

		public static void Add(GUIEd_Layout layout)
		{
			// Each default is set only when missing, so values already on the layout are kept; an
			// empty fonts array counts as missing.
			if (layout.fonts == null || layout.fonts.Length == 0)
			{
				layout.fonts = new FontPack[] { DefaultFont(layout) };
			}

			if (layout.localisation == null)
			{
				// Resources.Load returns null when the asset isn't found, and the field then stays
				// null.
				layout.localisation = Resources.Load<TextAsset>("localisation");
			}

			if (layout.screenLocalisationMap == null)
			{
				layout.screenLocalisationMap = Resources.Load<TextAsset>("screenLocalisationMap");
			}

			if (layout.guiCamera == null)
			{
				// A camera child is made only when the layout has none; the overlay below is added
				// either way.
				GameObject cameraObject = View.Child(layout, "GUICamera");
				cameraObject.AddComponent<Camera>();
				layout.guiCamera = cameraObject.AddComponent<GUIEd_Camera>();
			}

			// The overlay is a screen with no layers, holding one black image that covers the
			// whole screen.
			GUIEd_Screen overlay = View.Screen<GUIEd_Screen>(layout, "GUIOverlay");
			GUIEd_Object fullscreen = View.Image(View.Object(overlay, "fullscreen", new Rect(0, 0, 1, 1)));
			fullscreen.uniformColor = Color.black;

			layout.guiCamera.overlay = overlay;
			// The overlay is handed to the camera, which is told to disable it on start.
			layout.guiCamera.disableOverlayOnStart = true;
		}

		// a blank page of 32-pixel glyphs for every language
		private static FontPack DefaultFont(GUIEd_Layout layout)
		{
			FontSet set = new FontSet();
			set.name = "placeholder";
			// The set lists only EN_UK.
			set.languages = new string[] { "EN_UK" };
			set.font = Resources.Load<TextAsset>("Fonts/placeholder");
			// The glyph page is a blank 512 × 256 texture, named as the font's first page.
			set.textures = new Texture2D[] { new Texture2D(512, 256) };
			set.textures[0].name = "placeholder_0";
			set.scale = 1.0f / FONT_LINE_HEIGHT;

			// The FontPack lives on a child of the layout named DefaultFont.
			FontPack pack = View.Child(layout, "DefaultFont").AddComponent<FontPack>();
			pack.fontsets = new FontSet[] { set };
			return pack;
		}
	}

	// The flow's start: pick a character and a location from the levels data and play, or start the flow.
	public static class DevScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			DevScreen dev = View.Screen<DevScreen>(layout, "DevScreen");
			GameObject receiver = dev.gameObject;

			View.Object(dev, "title", new Rect(0.05f, 0.02f, 0.9f, 0.07f), "DEV_TITLE");
			View.Object(dev, "charactersTitle", new Rect(0.05f, 0.1f, 0.4f, 0.05f), "CHARACTERS");
			View.Object(dev, "locationsTitle", new Rect(0.55f, 0.1f, 0.4f, 0.05f), "LOCATIONS");

			dev.characterDragArea = View.DragArea(dev, "characters", new Rect(0.05f, 0.15f, 0.4f, 0.5f));
			dev.locationDragArea = View.DragArea(dev, "locations", new Rect(0.55f, 0.15f, 0.4f, 0.5f));
			dev.characterTextPrefab = View.Prefab(dev, "characterEntry", new Rect(0, 0, 1, 0.2f));
			dev.locationTextPrefab = View.Prefab(dev, "locationEntry", new Rect(0, 0, 1, 0.2f));

			// The four buttons sit at x = 0.05, 0.28, 0.51 and 0.74, each 0.2 wide with a 0.03
			// gap; the flow debug label goes under the third.
			View.Button(dev, "StartFlow", new Rect(0.05f, 0.72f, 0.2f, 0.08f), receiver, "StartFlow", "START_FLOW");
			View.Button(dev, "StartDebug", new Rect(0.28f, 0.72f, 0.2f, 0.08f), receiver, "StartDebug", "START_DEBUG");
			View.Button(dev, "ToggleFlowDebug", new Rect(0.51f, 0.72f, 0.2f, 0.08f), receiver, "ToggleFlowDebug", "TOGGLE_FLOW_DEBUG");
			View.Button(dev, "ClearSaveData", new Rect(0.74f, 0.72f, 0.2f, 0.08f), receiver, "ClearSaveData", "CLEAR_SAVE_DATA");

			dev.flowDebugLabel = View.Object(dev, "flowDebugLabel", new Rect(0.51f, 0.81f, 0.2f, 0.05f));
			dev.version = View.Object(dev, "version", new Rect(0.8f, 0.93f, 0.18f, 0.05f));

			// FindObjectOfType returns null when no active LevelLoader exists yet, so one must be
			// in the scene before this runs.
			dev.levelLoader = Object.FindObjectOfType<LevelLoader>();
			// FlowDebug is added to the layout's GameObject and starts disabled.
			dev.flowDebug = layout.gameObject.AddComponent<FlowDebug>();
			dev.flowDebug.enabled = false;
		}
	}

	// A movie over the whole screen; LoadingScreen shows while it starts.
	public static class VideoScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			// VideoScreen lists HeaderLayer; its headerLayer field is filled later, in Link.
			VideoScreen video = View.Screen<VideoScreen>(layout, "VideoScreen", "HeaderLayer");

			video.content = View.Image(View.Object(video, "content", new Rect(0.1f, 0.15f, 0.8f, 0.6f)));
			video.fullScreenContent = View.Image(View.Object(video, "fullScreenContent", new Rect(0, 0, 1, 1)));
			View.Image(View.Object(video.fullScreenContent, "frame", new Rect(0, 0, 1, 1)));
			video.foreground = View.Image(View.Object(video, "foreground", new Rect(0, 0, 1, 1)));
		}

		// VideoScreen sets the header's title: the HeaderLayer view, once every screen exists
		public static void Link(GUIEd_Layout layout)
		{
			// includeInactive is true, so screens that are disabled are found too.
			HeaderLayer[] headers = layout.GetComponentsInChildren<HeaderLayer>(true);

			foreach (VideoScreen video in layout.GetComponentsInChildren<VideoScreen>(true))
			{
				// Every VideoScreen gets the first header found, or null when there is none.
				video.headerLayer = (headers.Length > 0) ? headers[0] : null;
			}

			if (headers.Length == 0)
			{
				Debug.LogWarning("VideoScreenView: no HeaderLayer screen yet, VideoScreen can't play");
			}
		}
	}

	// The bar over most screens: title, points, buy-points and exit buttons (HeaderLayer).
	public static class HeaderLayerView
	{
		public static void Add(GUIEd_Layout layout)
		{
			HeaderLayer header = View.Screen<HeaderLayer>(layout, "HeaderLayer");
			GameObject receiver = header.gameObject;

			// The header finds PointsAndUpgrades the same way, and gets null if none is active
			// yet.
			header.pointsAndUpgrades = Object.FindObjectOfType<PointsAndUpgrades>();
			header.headerBar = View.Image(View.Object(header, "headerBar", new Rect(0, 0, 1, 0.1f)));
			// The header bar fills the top tenth of the screen and the footer bar the bottom
			// tenth, from 0.9.
			header.footerBar = View.Image(View.Object(header, "footerBar", new Rect(0, 0.9f, 1, 0.1f)));
			header.mainPanel = View.Image(View.Object(header, "mainPanel", new Rect(0.05f, 0.12f, 0.9f, 0.76f)));

			// on the bars rather than in them: Configure shows and hides the bars and the buttons apart
			header.titleObj = View.Object(header, "title", new Rect(0.3f, 0.01f, 0.4f, 0.08f));
			header.exitButton = View.Button(header, "exit", new Rect(0.01f, 0.01f, 0.12f, 0.08f), receiver, "OnExitPressed", "EXIT");
			header.fullScreenButton = View.Button(header, "fullScreen", new Rect(0.14f, 0.01f, 0.07f, 0.08f), receiver, "OnFullScreenPressed");
			header.audioButton = View.Button(header, "audio", new Rect(0.22f, 0.01f, 0.07f, 0.08f), receiver, "OnMutePressed");
			header.currencyLabel = View.Object(header, "points", new Rect(0.72f, 0.01f, 0.12f, 0.08f));

			header.purchaseButton = View.Button(header, "buyPoints", new Rect(0.86f, 0.01f, 0.13f, 0.08f), receiver, "OnBuyPointsPressed", "BUY_POINTS");
			View.Image(View.Object(header.purchaseButton, "studIcon", new Rect(0, 0, 0.3f, 1)));
			// The disabled twin shares the buy button's rect.
			header.purchaseButtonDisabled = View.Object(header, "buyPointsDisabled", new Rect(0.86f, 0.01f, 0.13f, 0.08f));
		}
	}

	// A spinner and a message while something loads.
	public static class LoadingScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			LoadingScreen loading = View.Screen<LoadingScreen>(layout, "LoadingScreen");

			loading.spinner = View.Object(loading, "spinner", new Rect(0.45f, 0.4f, 0.1f, 0.13f));
			View.Image(View.Object(loading.spinner, "image anchor", new Rect(0, 0, 1, 1)));
			// The message starts with the localisation key "message".
			loading._message = View.Object(loading, "message", new Rect(0.1f, 0.6f, 0.8f, 0.08f), "message");
		}
	}

	// The developer's strip at the bottom: the logo switches between the main menu and a game.
	public static class BottomLayerView
	{
		public static void Add(GUIEd_Layout layout)
		{
			BottomLayer bottom = View.Screen<BottomLayer>(layout, "BottomLayer");

			// Both buttons send their messages to the bottom layer's own GameObject.
			View.Button(bottom, "logo", new Rect(0.02f, 0.91f, 0.2f, 0.08f), bottom.gameObject, "OnPressedLogo", "LOGO");
			View.Button(bottom, "ButtonMain", new Rect(0.78f, 0.91f, 0.2f, 0.08f), bottom.gameObject, "OnButtonMain", "MAIN");
		}
	}

	// Cheats over a game: collect all parts, invincibility, golden gun, clear purchases.
	public static class DebugLayerView
	{
		public static void Add(GUIEd_Layout layout)
		{
			DebugLayer debug = View.Screen<DebugLayer>(layout, "DebugLayer");
			// DebugCheats is added to the same GameObject that receives the buttons.
			DebugCheats cheats = debug.gameObject.AddComponent<DebugCheats>();
			GameObject receiver = debug.gameObject;

			View.Button(debug, "AllPartsCollected", new Rect(0.02f, 0.2f, 0.18f, 0.06f), receiver, "AllPartsCollected", "ALL_PARTS");
			// ButtonWithArg sends the cheat's name, such as "GoldenGun", as the argument to
			// DoCheat.
			View.ButtonWithArg(debug, "Invincibility", new Rect(0.02f, 0.27f, 0.18f, 0.06f), receiver, "DoCheat", "Invincibility", "INVINCIBILITY");
			View.ButtonWithArg(debug, "GoldenGun", new Rect(0.02f, 0.34f, 0.18f, 0.06f), receiver, "DoCheat", "GoldenGun", "GOLDEN_GUN");
			View.ButtonWithArg(debug, "CollectParts", new Rect(0.02f, 0.41f, 0.18f, 0.06f), receiver, "DoCheat", "CollectParts", "COLLECT_PARTS");
			View.ButtonWithArg(debug, "ClearPurchases", new Rect(0.02f, 0.48f, 0.18f, 0.06f), receiver, "DoCheat", "ClearPurchases", "CLEAR_PURCHASES");

			// Each On/Off pair shares a rect; On starts hidden, so Off is what shows at first.
			cheats.invincibilityOn = View.Object(debug, "invincibilityOn", new Rect(0.21f, 0.27f, 0.06f, 0.06f), "ON");
			cheats.invincibilityOff = View.Object(debug, "invincibilityOff", new Rect(0.21f, 0.27f, 0.06f, 0.06f), "OFF");
			cheats.goldenGunOn = View.Object(debug, "goldenGunOn", new Rect(0.21f, 0.34f, 0.06f, 0.06f), "ON");
			cheats.goldenGunOff = View.Object(debug, "goldenGunOff", new Rect(0.21f, 0.34f, 0.06f, 0.06f), "OFF");
			cheats.invincibilityOn.visible = false;
			cheats.goldenGunOn.visible = false;

			cheats.purchaseInfo = View.Object(debug, "purchaseInfo", new Rect(0.02f, 0.55f, 0.6f, 0.05f));
		}
	}

	// The front end's assistant: a message panel with an OK button (AssistantLayer).
	public static class AssistantHologramView
	{
		public static void Add(GUIEd_Layout layout)
		{
			// The screen's name, "assistantHologram", starts in lower case, unlike the other
			// screens.
			AssistantLayer assistant = View.Screen<AssistantLayer>(layout, "assistantHologram");

			GUIEd_Object panel = View.Image(View.Object(assistant, "panel", new Rect(0.5f, 0.5f, 0.48f, 0.34f)));
			assistant.message = View.Object(panel, "message", new Rect(0.05f, 0.05f, 0.9f, 0.9f));
			assistant.message.textscale = 0.2f;	// lines of a fifth of the panel, wrapped

			// The OK button belongs to the screen, not the panel: the panel ends at y 0.84, and
			// the button sits below it from 0.85.
			GUIEd_Object okButton = View.Button(assistant, "okBtn", new Rect(0.83f, 0.85f, 0.15f, 0.08f), assistant.gameObject, "OnButton", "OK");
			// The button's highlight covers the whole button.
			assistant.buttonHighlight = View.Image(View.Object(okButton, "highlight", new Rect(0, 0, 1, 1)));
		}
	}
}
