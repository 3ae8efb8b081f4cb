using UnityEngine;

namespace Scenes
{
	// Badges by category in a scrolling list, with arrows through the categories (BadgesScreen).
	public static class BadgesScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			BadgesScreen badges = View.Screen<BadgesScreen>(layout, "BadgesScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = badges.gameObject;

			View.Button(badges, "arrowLeft", new Rect(0.06f, 0.13f, 0.1f, 0.08f), receiver, "OnButtonLeft", "<");
			badges.categoryTitleText = View.Object(badges, "category", new Rect(0.2f, 0.13f, 0.45f, 0.08f));
			badges.numberText = View.Object(badges, "number", new Rect(0.66f, 0.13f, 0.14f, 0.08f));
			View.Button(badges, "arrowRight", new Rect(0.84f, 0.13f, 0.1f, 0.08f), receiver, "OnButtonRight", ">");

			GUIEd_DragArea list = View.DragArea(badges, "list", new Rect(0.06f, 0.23f, 0.88f, 0.64f));
			badges.badgeAnchorRef = list.scrollParent;
			badges.scrollableGUIObjectRef = ProgressViews.Scrollable(list);

			// a row: icon, title and description, tick or padlock
			GUIEd_Object badge = View.Image(View.Prefab(badges, "badge", new Rect(0, 0, 1, 0.22f)));
			AchievementBadgeInfo info = badge.gameObject.AddComponent<AchievementBadgeInfo>();
			info.badgeObjects = ProgressViews.Icons(badge, new Rect(0.01f, 0.1f, 0.1f, 0.8f));
			info.achiNameLabel = View.Object(badge, "title", new Rect(0.13f, 0.05f, 0.7f, 0.45f));
			info.achiDescLabel = View.Object(badge, "desc", new Rect(0.13f, 0.5f, 0.7f, 0.45f));
			info.completedTick = View.Image(View.Object(badge, "tick", new Rect(0.85f, 0.2f, 0.14f, 0.6f), "TICK"));
			info.lockedPadlock = View.Image(View.Object(badge, "padlock", new Rect(0.85f, 0.2f, 0.14f, 0.6f), "PADLOCK"));
			info.fadeableElements = new GUIEd_Object[] { badge, info.achiNameLabel, info.achiDescLabel };
			badges.achievementBadgePrefabRef = badge;
		}
	}

	// The toast that drops in from the top when an achievement completes; it shows and hides itself (BadgePanel).
	public static class BadgePanelView
	{
		public static void Add(GUIEd_Layout layout)
		{
			BadgePanel panel = View.Screen<BadgePanel>(layout, "BadgePanel");

			GUIEd_Object root = View.Image(View.Object(panel, "panel", new Rect(0.25f, 0.01f, 0.5f, 0.16f)));
			panel._badgePanelRoot = root;
			panel.icons = ProgressViews.Icons(root, new Rect(0.02f, 0.1f, 0.16f, 0.8f));
			panel._titleText = View.Object(root, "title", new Rect(0.2f, 0.05f, 0.78f, 0.4f), "ACHIEVEMENT_UNLOCKED");
			panel._descText = View.Object(root, "desc", new Rect(0.2f, 0.5f, 0.78f, 0.45f));
			panel._easeType = Easing.EaseType.BackEaseOut;
		}
	}

	// After a level: a bar a mission with its icon, the tiers gained ("+N") and the count to the next tier,
	// and a line when achievements were unlocked; the list scrolls by itself (ResultsScreen).
	public static class ResultsScreenView
	{
		// the missions' keys (MissionSystem): their icons
		private static readonly string[] MISSIONS = { "MINIONS_DEFEATED", "JUMPERS_DEFEATED", "PARTS_COLLECTED", "BOSSES_DEFEATED" };

		public static void Add(GUIEd_Layout layout)
		{
			ResultsScreen results = View.Screen<ResultsScreen>(layout, "ResultsScreen", "HeaderLayer", "NavigationLayer");

			GUIEd_DragArea list = View.DragArea(results, "list", new Rect(0.08f, 0.13f, 0.84f, 0.72f));
			results.draggableWindow = list.GetComponent<GUIEd_Object>();
			results.resultsTabAnchor = list.scrollParent;
			results.scrollableGUIObjectRef = ProgressViews.Scrollable(list);
			results.elementSpacing = 3.0f;

			results.iconList = new GUIEd_Object[MISSIONS.Length];
			for (int i = 0; i < MISSIONS.Length; ++i)
			{
				results.iconList[i] = View.Image(View.Prefab(results, MISSIONS[i], new Rect(0, 0, 0.3f, 0.2f), MISSIONS[i]));
				results.iconList[i].textscale = 0.3f;
			}

			// a mission's bar: the meter, "current/next tier", and the plate with the tiers gained
			GUIEd_Object bar = View.Prefab(results, "resultsBar", new Rect(0.32f, 0, 0.68f, 0.2f));
			ResultsBarInfo info = bar.gameObject.AddComponent<ResultsBarInfo>();
			ResultsMissionBar meter = View.Image(View.Object(bar, "bar", new Rect(0.02f, 0.3f, 0.55f, 0.4f))).gameObject.AddComponent<ResultsMissionBar>();
			meter.test = false;	// the prefab's value: no test cycle over the real one
			meter.totalBarCycleTime = 2.0f;
			meter.totalBarEaseType = Easing.EaseType.OutQuad;
			meter.progressNumberLabel = View.Object(bar, "progress", new Rect(0.6f, 0.25f, 0.2f, 0.5f));
			GUIEd_Object plate = View.Image(View.Object(bar, "plate", new Rect(0.82f, 0.15f, 0.17f, 0.7f)));
			meter.pointsBack = new GUIEd_Object[] { plate };
			meter.pointsLabel = View.Object(plate, "points", new Rect(0, 0, 1, 1));
			info.progressBar = meter;
			info.menuAtlasObjects = new GUIEd_Object[0];
			results.resultsTabPrefab = bar;

			GUIEd_Object achievements = View.Image(View.Prefab(results, "achievementsUnlocked", new Rect(0, 0, 1, 0.15f), "ACHIEVEMENTS_UNLOCKED"));
			achievements.gameObject.AddComponent<ResultsBarInfo>();
			results.achisUnlockedRef = achievements;
		}
	}

	public static class ProgressViews
	{
		// icon objects named as the achievements' ICON meta; the first one is the default
		private static readonly string[] ICONS = { "icon_star", "icon_wrench", "icon_mech" };

		public static GUIEd_Object[] Icons(GUIEd_Object parent, Rect rect)
		{
			GUIEd_Object[] icons = new GUIEd_Object[ICONS.Length];

			for (int i = 0; i < ICONS.Length; ++i)
			{
				icons[i] = View.Image(View.Object(parent, ICONS[i], rect, ICONS[i]));
			}

			return icons;
		}

		// the drag area's content scrolls
		public static ScrollableGUIObject Scrollable(GUIEd_DragArea dragArea)
		{
			ScrollableGUIObject scrollable = dragArea.scrollParent.gameObject.AddComponent<ScrollableGUIObject>();
			scrollable.dragArea = dragArea;
			return scrollable;
		}
	}
}
