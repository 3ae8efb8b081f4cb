using UnityEngine;

namespace Scenes
{
	// The front end's menus: title and main menu, the navigation bar, daily reward, story and battle screens.
	// Rows: header 0-0.1 (HeaderLayer), content, navigation buttons 0.78-0.88, developer strip 0.91-0.99 (BottomLayer).
	public static class MainMenuView
	{
		public static void Add(GUIEd_Layout layout)
		{
			MainMenu menu = View.Screen<MainMenu>(layout, "MainMenu", "HeaderLayer", "NavigationLayer", "BottomLayer");
			menu.poolBundleName = MenuRigs.MODELS;
			menu.sceneLoader3DRig = MenuParts.RigLoader(menu);

			menu._characterName = View.Object(menu, "characterName", new Rect(0.3f, 0.12f, 0.4f, 0.08f));
			menu._tagline = View.Object(menu, "tagline", new Rect(0.2f, 0.2f, 0.6f, 0.05f));
			menu._newLabel = View.Object(menu, "newLabel", new Rect(0.72f, 0.12f, 0.16f, 0.06f));
			menu._titlePromoContent = View.Object(menu, "titlePromo", new Rect(0.3f, 0.66f, 0.4f, 0.07f), "TITLE_PROMO");
			menu._webPromoImages = View.Image(View.Object(menu, "webPromo", new Rect(0.1f, 0.27f, 0.8f, 0.45f)));
			menu._webPromoImages.visible = false;
			menu._sonyExclusiveElems = new GUIEd_Object[0];

			// the buy panel: hidden with the character on the web promo
			menu._normalContent = View.Object(menu, "normalContent", new Rect(0.62f, 0.5f, 0.34f, 0.25f));
			GUIEd_Object buyPanel = View.Image(View.Object(menu._normalContent, "buyPanel", new Rect(0, 0, 1, 1)));
			menu._purchaseObjects = new GUIEd_Object[] { buyPanel };
			menu._buyCharacterButton = MenuParts.Currency(menu._normalContent, "buyButton", new Rect(0.1f, 0.1f, 0.8f, 0.3f), "MainMenu");
			menu._unlockedTxt = View.Object(menu._normalContent, "unlocked", new Rect(0.1f, 0.75f, 0.8f, 0.2f), "UNLOCKED");
		}
	}

	// The bar of up to four big buttons under most screens; the location's "navigationLayer" block sets them.
	public static class NavigationLayerView
	{
		private static readonly string[] ICONS = { "play", "back", "continue", "story", "battle", "upgrade", "badges", "shop", "accept", "info", "cool", "slots" };

		public static void Add(GUIEd_Layout layout)
		{
			NavigationLayer nav = View.Screen<NavigationLayer>(layout, "NavigationLayer");
			nav.saveDataFacade = Object.FindObjectOfType<SaveDataFacade>();

			nav.left = Button(nav, "left", 0.04f, "OnButtonLeft");
			nav.middleLeft = Button(nav, "middleLeft", 0.28f, "OnButtonMiddleLeft");
			nav.middle = Button(nav, "middle", 0.41f, "OnButtonMiddle");
			nav.middleRight = Button(nav, "middleRight", 0.54f, "OnButtonMiddleRight");
			nav.right = Button(nav, "right", 0.78f, "OnButtonRight");

			// every icon at the left edge of the button row: the layer moves the one a button uses onto its Icon_Container
			GUIEd_Object iconRow = View.Object(nav, "icons", new Rect(0, 0.8f, 1, 0.06f));
			nav.icons = new NavigationLayer.Icon[ICONS.Length];
			for (int i = 0; i < ICONS.Length; i++)
			{
				NavigationLayer.Icon icon = new NavigationLayer.Icon();
				icon.name = ICONS[i];
				icon.icon = View.Object(iconRow, ICONS[i], new Rect(0, 0, 0.05f, 1));
				icon.on = View.Image(View.Object(icon.icon, "_on", new Rect(0, 0, 1, 1)));
				icon.off = View.Image(View.Object(icon.icon, "_off", new Rect(0, 0, 1, 1)));
				nav.icons[i] = icon;
			}
		}

		// a button with its icon place, debug title, highlight, incentive tag and story credit tags (kept up to date by a CreditUpdater)
		private static GUIEd_Object Button(NavigationLayer nav, string name, float x, string message)
		{
			GUIEd_Object button = View.Image(View.Button(nav, name, new Rect(x, 0.78f, 0.18f, 0.1f), nav.gameObject, message));
			View.Object(button, "Icon_Container", new Rect(0.05f, 0.2f, 0.28f, 0.6f));
			View.Object(button, "DebugTitle", new Rect(0.35f, 0.1f, 0.6f, 0.8f));
			View.Image(View.Object(button, "highlight", new Rect(0, 0, 1, 1))).gameObject.AddComponent<Highlight>();

			GUIEd_Object incentive = Tag(button, "incentiveTag", 0.55f, "BONUS");
			View.Object(incentive, "incentiveValue", new Rect(0.6f, 0, 0.4f, 1));

			CreditUpdater credits = button.gameObject.AddComponent<CreditUpdater>();
			credits.credit = Tag(button, "creditTag", 0, "CREDITS");
			credits.creditValue = View.Object(credits.credit, "creditValue", new Rect(0.7f, 0, 0.3f, 1));
			credits.noCredit = Tag(button, "noCreditTag", 0, "NO_CREDITS");
			View.Object(credits.noCredit, "noCreditValue", new Rect(0.7f, 0, 0.3f, 1));
			return button;
		}

		// a small label over the button's top edge, hidden until the layer shows it
		private static GUIEd_Object Tag(GUIEd_Object button, string name, float x, string textid)
		{
			GUIEd_Object tag = View.Image(View.Object(button, name, new Rect(x, -0.45f, 0.45f, 0.4f)));
			View.Object(tag, "label", new Rect(0, 0, 0.7f, 1), textid);
			tag.visible = false;
			return tag;
		}
	}

	// Five days of points: a day's pip pops in when more than a day has passed since the last one.
	public static class DailyRewardView
	{
		private static readonly int[] REWARDS = { 5, 10, 15, 20, 50 };

		public static void Add(GUIEd_Layout layout)
		{
			DailyReward daily = View.Screen<DailyReward>(layout, "DailyReward", "HeaderLayer", "NavigationLayer");
			daily.saveDataFacade = Object.FindObjectOfType<SaveDataFacade>();
			daily.rewardValues = REWARDS;
			daily.rewardValueText = new GUIEd_Object[REWARDS.Length];
			daily.rewardValuePip = new GUIEd_Object[REWARDS.Length];

			for (int i = 0; i < REWARDS.Length; i++)
			{
				GUIEd_Object day = View.Image(View.Object(daily, "day_" + (i + 1), new Rect(0.08f + i * 0.17f, 0.3f, 0.15f, 0.35f)));
				View.Object(day, "label", new Rect(0, 0.05f, 1, 0.2f), "DAY_" + (i + 1));
				daily.rewardValuePip[i] = View.Image(View.Object(day, "pip", new Rect(0.2f, 0.3f, 0.6f, 0.4f)));
				daily.rewardValueText[i] = View.Object(day, "value", new Rect(0, 0.75f, 1, 0.2f));
			}

			// the location's navigation block names the link (its middle button); this one stays hidden while a pip pops in
			NavigationLayer nav = layout.GetComponentsInChildren<NavigationLayer>(true)[0];
			daily.button = View.Image(View.Button(daily, "continue", new Rect(0.41f, 0.78f, 0.18f, 0.1f), nav.gameObject, "OnButtonMiddle", "CONTINUE"));
		}
	}

	// Out of story credits: the boss waiting, the refill countdown, continue now for points, or buy points.
	public static class StorymodeScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			StorymodeScreen story = View.Screen<StorymodeScreen>(layout, "StorymodeScreen", "HeaderLayer", "NavigationLayer");
			story.poolBundleName = MenuRigs.MODELS;
			story.sceneLoader3DRig = MenuParts.RigLoader(story);

			story._unlockDescription = View.Object(story, "unlockDescription", new Rect(0.1f, 0.12f, 0.8f, 0.05f));
			story._progressBar = MenuParts.ProgressBar(story, new Rect(0.2f, 0.18f, 0.6f, 0.05f));
			story._timeText = View.Object(story, "timeText", new Rect(0.55f, 0.3f, 0.4f, 0.07f));
			story._creditText = View.Object(story, "creditText", new Rect(0.55f, 0.4f, 0.4f, 0.12f), "INCREASE_INFO");
			story._creditText.textscale = 0.4f;
			story._continueStoryButton = MenuParts.Currency(story, "continueButton", new Rect(0.6f, 0.53f, 0.3f, 0.08f), "StorymodeScreen");
			View.Image(View.Button(story, "buyPoints", new Rect(0.6f, 0.68f, 0.3f, 0.07f), story.gameObject, "OnByPointsPressed", "BUY_POINTS"));
		}
	}

	// Story (next machine against its boss, progress studs, continue for points) and battle (pick hero and villain,
	// buy locked ones, medal times) on one screen: the location's "FreePlayScreenMode".
	public static class FreePlayScreenView
	{
		private static readonly string[] MEDALS = { "bronze", "silver", "gold" };

		public static void Add(GUIEd_Layout layout)
		{
			FreePlayScreen free = View.Screen<FreePlayScreen>(layout, "FreePlayScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = free.gameObject;
			free.poolBundleName = MenuRigs.MODELS;
			free.sceneLoader3DRig = MenuParts.RigLoader(free);

			free._playerNameObj = View.Object(free, "playerName", new Rect(0.05f, 0.12f, 0.35f, 0.07f));
			free._enemyNameObj = View.Object(free, "enemyName", new Rect(0.6f, 0.12f, 0.35f, 0.07f));
			free._newLabelHero = View.Object(free, "newHero", new Rect(0.05f, 0.19f, 0.15f, 0.05f), "NEW_LABEL");
			free._newLabelBoss = View.Object(free, "newBoss", new Rect(0.6f, 0.19f, 0.15f, 0.05f), "NEW_LABEL");
			free._newLabelHero.visible = false;
			free._newLabelBoss.visible = false;
			free._levelName = View.Object(free, "levelName", new Rect(0.3f, 0.2f, 0.4f, 0.05f));
			free._randomButton = View.Image(View.Object(free, "random", new Rect(0.46f, 0.26f, 0.08f, 0.08f)));
			free._centreSymbolStory = View.Object(free, "storySymbol", new Rect(0.45f, 0.36f, 0.1f, 0.07f), "VS");
			free._centreSymbolBattle = View.Object(free, "battleSymbol", new Rect(0.45f, 0.36f, 0.1f, 0.07f), "VS");
			free._progressBar = MenuParts.ProgressBar(free, new Rect(0.2f, 0.7f, 0.6f, 0.05f));

			// hero and villain pickers: arrows, "n/N", buy button
			free._heroPanel = View.Object(free, "heroPanel", new Rect(0.05f, 0.25f, 0.35f, 0.43f));
			free._villainPanel = View.Object(free, "villainPanel", new Rect(0.6f, 0.25f, 0.35f, 0.43f));
			GUIEd_Object[] arrows =
			{
				View.Button(free._heroPanel, "previous", new Rect(0, 0.35f, 0.15f, 0.15f), receiver, "DecrementPlayer", "PREVIOUS"),
				View.Button(free._heroPanel, "next", new Rect(0.85f, 0.35f, 0.15f, 0.15f), receiver, "IncrementPlayer", "NEXT"),
				View.Button(free._villainPanel, "previous", new Rect(0, 0.35f, 0.15f, 0.15f), receiver, "DecrementEnemy", "PREVIOUS"),
				View.Button(free._villainPanel, "next", new Rect(0.85f, 0.35f, 0.15f, 0.15f), receiver, "IncrementEnemy", "NEXT"),
			};
			free.arrowButtonRoots = arrows;
			free.arrowButtons = arrows;
			free._playerNumberLabel = View.Object(free._heroPanel, "number", new Rect(0.35f, 0.88f, 0.3f, 0.12f));
			free._villainNumberLabel = View.Object(free._villainPanel, "number", new Rect(0.35f, 0.88f, 0.3f, 0.12f));
			free._buyHeroBtn = MenuParts.Currency(free._heroPanel, "buy", new Rect(0.2f, 0.6f, 0.6f, 0.14f), "FreePlayScreen");
			free._buyBossBtn = MenuParts.Currency(free._villainPanel, "buy", new Rect(0.2f, 0.6f, 0.6f, 0.14f), "FreePlayScreen");

			// battle medals: bronze, silver, gold with their times, and the one of the best time so far
			GUIEd_Object rankings = View.Object(free, "rankings", new Rect(0.4f, 0.45f, 0.2f, 0.24f));
			free.staticRankingGraphics = new GUIEd_Object[MEDALS.Length];
			free.rankingTimeLabels = new GUIEd_Object[MEDALS.Length];
			free.currentRankingIcons = new GUIEd_Object[MEDALS.Length];
			for (int i = 0; i < MEDALS.Length; i++)
			{
				Rect row = new Rect(0, i / 3.0f, 0.4f, 0.3f);
				free.staticRankingGraphics[i] = View.Image(View.Object(rankings, MEDALS[i], row, "MEDAL_" + MEDALS[i].ToUpper()));
				row.x = 0.4f;
				free.rankingTimeLabels[i] = View.Object(rankings, MEDALS[i] + "Time", row);
				row.x = 0.8f;
				row.width = 0.2f;
				free.currentRankingIcons[i] = View.Image(View.Object(rankings, MEDALS[i] + "Best", row, "BEST"));
				free.currentRankingIcons[i].visible = false;
			}
			free.allRankingGraphics = new GUIEd_Object[MEDALS.Length * 3];
			free.staticRankingGraphics.CopyTo(free.allRankingGraphics, 0);
			free.rankingTimeLabels.CopyTo(free.allRankingGraphics, MEDALS.Length);
			free.currentRankingIcons.CopyTo(free.allRankingGraphics, MEDALS.Length * 2);

			// story, out of credits: continue now for points
			free._continueStoryPanel = View.Image(View.Object(free, "continuePanel", new Rect(0.3f, 0.45f, 0.4f, 0.22f)));
			View.Object(free._continueStoryPanel, "info", new Rect(0.05f, 0.05f, 0.9f, 0.35f), "CONTINUE_INFO").textscale = 0.45f;
			free._continueStoryButton = MenuParts.Currency(free._continueStoryPanel, "continueButton", new Rect(0.2f, 0.45f, 0.6f, 0.25f), "FreePlayScreen");
			free._continueStoryPanel.visible = false;
		}
	}

	// Parts the menu views share.
	public static class MenuParts
	{
		// loads the location's rig scene beside the screen (MechScreenBase3D)
		public static SceneLoader RigLoader(Component screen)
		{
			SceneLoader loader = View.Child(screen, "rigLoader").AddComponent<SceneLoader>();
			loader.loadAdditively = true;
			return loader;
		}

		// A buy button (CurrencyButton: the cost, "buy" or, when short of points, a button to the shop). Text ids
		// BUY and NEED_POINTS under the screen's node.
		public static CurrencyButton Currency(Component parent, string name, Rect rect, string screenName)
		{
			GUIEd_Object button = View.Image(View.Object(parent, name, rect));
			View.Clickable(button);
			View.OnRelease(button, button.gameObject, "OnPurchase", ReceiverItem.ArgType.None, null);

			CurrencyButton currency = button.gameObject.AddComponent<CurrencyButton>();
			currency.afford = View.Object(button, "afford", new Rect(0.05f, 0.1f, 0.45f, 0.8f), "BUY");
			currency.costLabel = View.Object(button, "cost", new Rect(0.55f, 0.1f, 0.4f, 0.8f));
			currency.cantAfford = View.ButtonWithArg(button, "cantAfford", new Rect(0, 1.1f, 1, 0.8f), button.gameObject, "PurchasePoints", screenName, "NEED_POINTS");
			currency._shimmer = View.Image(View.Object(button, "shimmer", new Rect(0, 0, 1, 1)));
			currency._shimmer.gameObject.AddComponent<Highlight>();
			return currency;
		}

		// nine progress studs "mission_i" with "complete_i", "current_i", "incomplete_i" (text ids STUD_*)
		public static GUIEd_Object ProgressBar(Component parent, Rect rect)
		{
			GUIEd_Object bar = View.Image(View.Object(parent, "progressBar", rect));
			for (int i = 1; i <= 9; i++)
			{
				GUIEd_Object mission = View.Object(bar, "mission_" + i, new Rect((i - 1) / 9.0f, 0, 1 / 9.0f, 1));
				View.Object(mission, "complete_" + i, new Rect(0, 0, 1, 1), "STUD_COMPLETE");
				View.Object(mission, "current_" + i, new Rect(0, 0, 1, 1), "STUD_CURRENT");
				View.Object(mission, "incomplete_" + i, new Rect(0, 0, 1, 1), "STUD_INCOMPLETE");
			}
			return bar;
		}
	}
}
