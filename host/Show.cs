// What a person would see, as text (the `show` command): the flow's location, the screens on view with
// their visible texts and buttons (not the rows a list's clip hides), and in a level each player's and
// enemy's position and health and the dressing.
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Show
{
	public static string Text()
	{
		StringBuilder text = new StringBuilder();
		FlowFacade flow = Facades<FlowFacade>.Instance;
		text.AppendLine("location: " + (flow != null ? flow.CurrentLocation : "none"));
		GUILayoutFacade layout = Facades<GUILayoutFacade>.Instance;
		// The current screen is listed first, then every other active screen directly under the
		// layout, as a layer.
		if (layout != null && layout.currentScreen != null)
		{
			text.AppendLine("screen: " + layout.currentScreen.name);
			Screen(text, layout.currentScreen);
			foreach (Transform child in GUIEd_Layout.Instance.transform)
			{
				GUIEd_Screen other = child.GetComponent<GUIEd_Screen>();
				if (other != null && other != layout.currentScreen && child.gameObject.activeInHierarchy)
				{
					text.AppendLine("layer: " + other.name);
					Screen(text, other);
				}
			}
		}
		if (Game.Instance != null)
		{
			text.AppendLine("level: " + LevelLoader.Instance.currentlyLoadedLevel + (Game.Instance._pGameplayReady ? "" : " (loading)") + (Game.Instance._pPaused ? " (paused)" : ""));
			if (Game.Instance.gameCamera != null && Game.Instance._pActiveCamera != null)
			{
				text.AppendLine("  camera at " + Position(Game.Instance._pActiveCamera.transform.position));
			}
			Actor(text, "mini", Game.Instance._pMiniPlayer);
			Actor(text, "mech", Game.Instance._pMechPlayer);
			foreach (Enemy enemy in Enemy._pListEnemies)
			{
				if (enemy != null && enemy.gameObject.activeInHierarchy)
				{
					text.AppendLine("  enemy " + enemy.name + (enemy.enemyType == Enemy.ENEMY_TYPE.BOSS ? " (boss)" : "") + " at " + Position(enemy.transform.position) + " health " + Number(enemy._pCurrentHealth) + "/" + Number(enemy._pMaxHealth));
				}
			}
			// the dressing: the sky's light, lightning strikes lit this frame
			foreach (ApplyMaterialBasedLighting lit in Object.FindObjectsOfType<ApplyMaterialBasedLighting>())
			{
				// Only x, y and z of the light vector are printed; w is dropped.
				Vector4 light = lit.meshRenderer.sharedMaterial.GetVector("_LightDirection");
				text.AppendLine("  " + lit.name + " lit from " + Position(new Vector3(light.x, light.y, light.z)));
			}
			foreach (randomLightning storm in Object.FindObjectsOfType<randomLightning>())
			{
				foreach (MeshRenderer strike in storm.lightningStrikes)
				{
					if (strike.enabled)
					{
						Color colour = strike.sharedMaterial.color;
						// The colour goes through the position formatter as (r, g, b); alpha is
						// dropped.
						text.AppendLine("  lightning at " + Position(strike.transform.position) + " colour " + Position(new Vector3(colour.r, colour.g, colour.b)));
					}
				}
			}
		}
		return text.ToString();
	}

	static void Actor(StringBuilder text, string kind, Player player)
	{
		if (player != null)
		{
			text.AppendLine("  " + kind + " " + player.name + (player == Game.Instance.player ? " (playing)" : "") + " at " + Position(player.transform.position) + " health " + Number(player._pCurrentHealth) + "/" + Number(player.maxHealth));
		}
	}

	static void Screen(StringBuilder text, GUIEd_Screen screen)
	{
		foreach (GUIEd_Object obj in screen.GetComponentsInChildren<GUIEd_Object>(false))
		{
			Rect bounds = obj.screenBounds;
			GUIEd_Clip clip = obj.GetClipArea();
			// Without a clip the whole view is used: (left, top, right, bottom) = (-1, 1, 1, -1),
			// with y up. Pixel x = (cx + 1) * 0.5 * width and pixel y = (1 - cy) * 0.5 * height.
			// On an 800x600 screen, a clip left of -0.5 is x 200 and a clip top of 0.5 is y 150.
			Vector4 clipRect = clip != null ? clip.ClipObjectScreenRect() : new Vector4(-1f, 1f, 1f, -1f);	// [-1, 1], y up
			// An object is dropped only when it lies wholly off screen or wholly outside its clip;
			// partly visible ones stay.
			if (!obj.gameObject.activeInHierarchy || !obj.isVisible || !obj.isActuallyActive
				|| bounds.xMax <= 0 || bounds.x >= UnityEngine.Screen.width || bounds.yMax <= 0 || bounds.y >= UnityEngine.Screen.height	// slid off the screen
				|| bounds.xMax <= (clipRect.x + 1f) * 0.5f * UnityEngine.Screen.width || bounds.x >= (clipRect.z + 1f) * 0.5f * UnityEngine.Screen.width	// or out of its clip
				|| bounds.yMax <= (1f - clipRect.y) * 0.5f * UnityEngine.Screen.height || bounds.y >= (1f - clipRect.w) * 0.5f * UnityEngine.Screen.height)
			{
				continue;
			}
			string shown = obj.textData != null ? obj.textData.GetLocalisedText() : obj.textid;
			bool button = obj.input != null;
			// Objects with neither text nor input are left out.
			if (!string.IsNullOrWhiteSpace(shown) || button)
			{
				// Newlines are flattened so each object takes one line.
				text.AppendLine("  " + PathOf(obj, screen) + (string.IsNullOrWhiteSpace(shown) ? "" : ": " + shown.Replace("\n", " ")) + (button ? " [button]" : ""));
			}
		}
	}

	static string PathOf(GUIEd_Object obj, GUIEd_Screen screen)
	{
		string path = obj.name;
		for (Transform t = obj.transform.parent; t != null && t != screen.transform; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		// Same form as Find takes: screen name, then the path below the screen.
		return screen.name + "/" + path;
	}

	// A tap path: <screen name>/<object path below the screen>.
	public static GUIEd_Object Find(string path)
	{
		int slash = path.IndexOf('/');
		// The screen name must be non-empty, and it is looked up only among the layout's direct
		// children. A path without '/' finds nothing.
		Transform screen = slash > 0 && GUIEd_Layout.Instance != null ? GUIEd_Layout.Instance.transform.Find(path.Substring(0, slash)) : null;
		GUIEd_Screen guiScreen = screen != null ? screen.GetComponent<GUIEd_Screen>() : null;
		return guiScreen != null ? guiScreen.GetGUIObject(path.Substring(slash + 1)) : null;
	}

	static string Position(Vector3 p)
	{
		return "(" + Number(p.x) + ", " + Number(p.y) + ", " + Number(p.z) + ")";
	}

	static string Number(float f)
	{
		// At most two decimals, invariant culture: 3.14159 prints "3.14" and 2 prints "2".
		return f.ToString("0.##", CultureInfo.InvariantCulture);
	}
}
