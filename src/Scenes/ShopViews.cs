/*
 * Builds the shop screens in code: the upgrade bars and their tutorial, the detail screen for one
 * upgrade with its popup, the points purchase screen with a visibility list per state, the pack
 * shop with its post-purchase padlock, and the rig that previews an upgrade. Each view creates its
 * screen through View and sends button messages to that screen's own GameObject. Fields the
 * scripts keep private are filled by name through ShopParts.SetPrivate, so a renamed private field
 * fails only at run time.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Scenes
{
	// The upgrade shop ("MBU"): five bars of nine pips (JUMP, SPEED, HEALTH, MELEE, RANGED), each with its buy button
	// ("BUY" with its cost, or "CANT_AFFORD", which leads to the points screen), a reset button, and the objects its
	// tutorial points at (UpgradeScreen, in UpgradeScreenMain.cs).
	public static class UpgradeScreenView
	{
		/// <summary>
		/// The order sets the bars' rows from top to bottom and their index in bars; the tutorial
		/// below takes bars[2] as HEALTH, so reordering this array moves the tutorial to another
		/// bar.
		/// </summary>
		private static readonly string[] TYPES = { "JUMP", "SPEED", "HEALTH", "MELEE", "RANGED" };

		public static void Add(GUIEd_Layout layout)
		{
			UpgradeScreen upgrades = View.Screen<UpgradeScreen>(layout, "UpgradeScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = upgrades.gameObject;

			UpgradeScreen.UpgradeBar[] bars = new UpgradeScreen.UpgradeBar[TYPES.Length];
			for (int i = 0; i < TYPES.Length; i++)
			{
				// Rows start at 0.13 and step by 0.13 with a height of 0.11, leaving a 0.02 gap:
				// the fifth row (i = 4) spans 0.65 to 0.76, just above RESET at 0.79.
				GUIEd_Object bar = View.Object(upgrades, TYPES[i], new Rect(0.03f, 0.13f + i * 0.13f, 0.94f, 0.11f));
				View.Object(bar, "name", new Rect(0, 0, 0.18f, 1), TYPES[i]);

				for (int pip = 1; pip <= 9; pip++)
				{
					// a pip opens the upgrade of its group of three (TYPE_1..3); the tutorial's step HEALTH3 takes the first
					string arg = TYPES[i] + "_" + ((pip + 2) / 3) + ((TYPES[i] == "HEALTH" && pip <= 3) ? "_TUT_HEALTH3" : "");
					// x is 0.19 + pip × 0.0575: pip 1 starts at 0.2475 and pip 9 at 0.7075, ending
					// at 0.7575, before the buy buttons at 0.78.
					GUIEd_Object pipObject = View.Object(bar, "pip_" + pip, new Rect(0.19f + pip * 0.0575f, 0.1f, 0.05f, 0.8f));
					// The three buttons share one rect and one argument and differ only in name
					// and label, so whichever one is visible sends the same UpgradePipClicked
					// argument.
					View.ButtonWithArg(pipObject, "default", new Rect(0, 0, 1, 1), receiver, "UpgradePipClicked", arg, "PIP_EMPTY");
					View.ButtonWithArg(pipObject, "canPurchase", new Rect(0, 0, 1, 1), receiver, "UpgradePipClicked", arg, "PIP_CAN_BUY");
					View.ButtonWithArg(pipObject, "purchased", new Rect(0, 0, 1, 1), receiver, "UpgradePipClicked", arg, "PIP_BOUGHT");
				}

				// BUY and CANT_AFFORD occupy the same rect. The tutorial below finds BUY by this
				// name through GetGUIObject, so renaming it breaks those steps.
				GUIEd_Object buy = View.ButtonWithSender(bar, "BUY", new Rect(0.78f, 0.1f, 0.22f, 0.8f), receiver, "OnAddPressed");
				View.Object(buy, "value", new Rect(0.35f, 0, 0.65f, 1));
				View.Image(View.Object(buy, "studIcon", new Rect(0, 0, 0.3f, 1)));
				// The highlight goes inside BUY, the object the tutorial's spend steps point at.
				Shine(buy);
				View.ButtonWithSender(bar, "CANT_AFFORD", new Rect(0.78f, 0.1f, 0.22f, 0.8f), receiver, "OnAddPressed_NoPoints", "CANT_AFFORD");

				// Each slot of _pips, sized by UpgradeBar itself, gets a fresh UpgradePips. The
				// bar's name, its label and its upgrade type all come from the same TYPES string.
				bars[i] = new UpgradeScreen.UpgradeBar();
				bars[i]._bar = bar;
				bars[i]._upgradeType = GameDefines.GlobalDefines.GetUpgradeByName(TYPES[i]);
				for (int pip = 0; pip < bars[i]._pips.Length; pip++)
				{
					bars[i]._pips[pip] = new UpgradeScreen.UpgradePips();
				}
			}

			// The RESET button sits below the fifth bar.
			View.Button(upgrades, "RESET", new Rect(0.4f, 0.79f, 0.2f, 0.08f), receiver, "OnResetPressed", "RESET");
			upgrades._tutorialArrow = Arrow(upgrades);

			// the tutorial's steps (UpgradeScreen.TUT_STATE): what each points at and lets the player press
			GUIEd_Object health = bars[2]._bar;
			// The fifth step lets the player press any bar's BUY, highlighted, with no arrow and
			// without continuing the flow.
			TutorialObject[] otherSpend = new TutorialObject[TYPES.Length];
			for (int i = 0; i < TYPES.Length; i++)
			{
				otherSpend[i] = Step(bars[i]._bar.GetGUIObject("BUY"), true, false, false);
			}

			// GetField goes by name: _upgradeBars and _tutorialObjects must match the fields
			// UpgradeScreen declares.
			ShopParts.SetPrivate(upgrades, "_upgradeBars", bars);
			// The array has six entries, one for each tutorial state in order: the HEALTH bar
			// alone, its BUY twice with arrow and flow, its pip_3 with an arrow only, any bar's
			// BUY, and finally nothing.
			ShopParts.SetPrivate(upgrades, "_tutorialObjects", new TutorialObjects[]
			{
				Steps(Step(health, false, true, false)),
				Steps(Step(health.GetGUIObject("BUY"), true, true, true)),
				Steps(Step(health.GetGUIObject("BUY"), true, true, true)),
				Steps(Step(health.GetGUIObject("pip_3"), false, true, false)),
				new TutorialObjects { _obj = otherSpend },
				new TutorialObjects { _obj = new TutorialObject[0] }
			});
		}

		// a step's object: what the player may press is highlighted
		public static TutorialObject Step(GUIEd_Object target, bool allowsInteraction, bool hasArrow, bool continuesFlow)
		{
			// For example, Step(x, true, true, true) can be pressed, is highlighted and has an
			// arrow, and it continues the flow. Step(x, false, true, false) shows only the arrow.
			return new TutorialObject { _guiObj = target, _allowsInteraction = allowsInteraction, _hasArrow = hasArrow, _shouldHighlight = allowsInteraction, _continuesFlow = continuesFlow };
		}

		public static TutorialObjects Steps(params TutorialObject[] steps)
		{
			// With no arguments, params gives an empty array: a step that points at nothing, as
			// the last entry of PurchaseUpgradeScreenView uses.
			return new TutorialObjects { _obj = steps };
		}

		// a hidden highlight over obj, for the tutorial (Highlight)
		public static void Shine(GUIEd_Object obj)
		{
			// The highlight covers the whole parent (rect 0,0,1,1) and is named "highlight" under
			// it.
			GUIEd_Object shine = View.Image(View.Object(obj, "highlight", new Rect(0, 0, 1, 1)));
			shine.gameObject.AddComponent<Highlight>();
			shine.visible = false;
		}

		// the tutorial's pointer, hidden until a step moves it over its target
		public static GUIEd_Object Arrow(Component screen)
		{
			// The arrow has a fixed size of 0.05 by 0.08 and starts at the screen's corner.
			GUIEd_Object arrow = View.Image(View.Object(screen, "tutorialArrow", new Rect(0, 0, 0.05f, 0.08f)));
			arrow.visible = false;
			return arrow;
		}
	}

	// What a milestone upgrade does, with the machine on the rig playing its move, and its buy button
	// (PurchaseUpgradeScreen); the upgrades popup (Upgrades); the redirect before the shop (PreMBU).
	public static class PurchaseUpgradeScreenView
	{
		public static void Add(GUIEd_Layout layout)
		{
			PurchaseUpgradeScreen detail = View.Screen<PurchaseUpgradeScreen>(layout, "PurchaseUpgradeScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = detail.gameObject;
			// The rig loader for the preview machine comes from MenuParts.
			detail.sceneLoader3DRig = MenuParts.RigLoader(detail);

			detail._title = View.Object(detail, "title", new Rect(0.5f, 0.15f, 0.45f, 0.08f));
			detail._description = View.Object(detail, "description", new Rect(0.5f, 0.25f, 0.45f, 0.3f));
			detail._description.textscale = 0.25f;
			// "activated" and the buy button below share the rect 0.6, 0.65, 0.3, 0.1.
			detail._activated = View.Object(detail, "activated", new Rect(0.6f, 0.65f, 0.3f, 0.1f), "ACTIVATED");

			// Five types × three levels give fifteen icons named like "icon_HEALTH_1", all stacked
			// in one rect. The name counts levels 1–3, but the array index counts them 0–2.
			GUIEd_Object[][] icons = new GUIEd_Object[5][];
			string[] types = { "HEALTH", "SPEED", "JUMP", "MELEE", "RANGED" };
			for (int type = 0; type < types.Length; type++)
			{
				icons[type] = new GUIEd_Object[3];
				for (int level = 0; level < 3; level++)
				{
					icons[type][level] = View.Image(View.Object(detail, "icon_" + types[type] + "_" + (level + 1), new Rect(0.5f, 0.58f, 0.08f, 0.12f)));
				}
			}
			// The indices follow the local types order, not UpgradeScreenView.TYPES: 0 is HEALTH
			// and 2 is JUMP.
			detail._healthIcons = icons[0];
			detail._speedIcons = icons[1];
			detail._jumpIcons = icons[2];
			detail._meleeIcons = icons[3];
			detail._rangedIcons = icons[4];

			GUIEd_Object buy = View.Object(detail, "buyButton", new Rect(0.6f, 0.65f, 0.3f, 0.1f));
			// CurrencyButton holds both states. The afford and cantAfford buttons fill the same
			// area, and cantAfford sends OnPurchaseStuds instead of OnUpgrade.
			detail._buyButton = buy.gameObject.AddComponent<CurrencyButton>();
			detail._buyButton.afford = View.Button(buy, "afford", new Rect(0, 0, 1, 1), receiver, "OnUpgrade", "BUY");
			detail._buyButton.cantAfford = View.Button(buy, "cantAfford", new Rect(0, 0, 1, 1), receiver, "OnPurchaseStuds", "GET_POINTS");
			detail._buyButton.costLabel = View.Object(buy, "cost", new Rect(0.6f, 0, 0.4f, 1));
			UpgradeScreenView.Shine(detail._buyButton.afford);

			detail._tutorialArrow = UpgradeScreenView.Arrow(detail);
			// There are two tutorial steps: first the afford button, pressable and with an arrow,
			// then an empty step.
			ShopParts.SetPrivate(detail, "_tutorialObjects", new TutorialObjects[]
			{
				UpgradeScreenView.Steps(UpgradeScreenView.Step(detail._buyButton.afford, true, true, false)),
				UpgradeScreenView.Steps()
			});

			// The popup lists only HeaderLayer, and its close button sends ClosePopup to the
			// popup's own GameObject.
			Upgrades popup = View.Screen<Upgrades>(layout, "Upgrades", "HeaderLayer");
			GUIEd_Object panel = View.Image(View.Object(popup, "panel", new Rect(0.15f, 0.15f, 0.7f, 0.7f)));
			View.Object(panel, "message", new Rect(0.05f, 0.05f, 0.9f, 0.7f), "MESSAGE").textscale = 0.12f;
			View.Button(panel, "close", new Rect(0.35f, 0.8f, 0.3f, 0.15f), popup.gameObject, "ClosePopup", "CLOSE");

			// PreMBU gets a screen with no layers and no children.
			View.Screen<PreMBU>(layout, "PreMBU");
		}
	}

	// Points bundles for real money (PurchasePointsScreen): three product rows, the body text of each state, the
	// parental padlock (held 4 s) with its progress bars, a spinner, and an unowned character on the rig every other visit.
	public static class PurchasePointsScreenView
	{
		// PurchasePointsScreen.STATE, in order
		private const int PADLOCK_INIT = 0, BUY_TEXT = 1, CONFIRM = 2, PADLOCK_CONFIRM = 3, SPINNER = 4, PURCHASE_SUCCESS = 5,
			PURCHASE_FAIL = 6, TUTORIAL = 7, INTERNET_TEST = 8, INTERNET_FAIL = 9, BUY_MODEL = 10;

		public static void Add(GUIEd_Layout layout)
		{
			PurchasePointsScreen points = View.Screen<PurchasePointsScreen>(layout, "PurchasePointsScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = points.gameObject;
			points.sceneLoader3DRig = MenuParts.RigLoader(points);
			// The screen is given the name of the pool bundle that holds the menu models.
			points._poolBundleName = MenuRigs.MODELS;

			points._backGroundLeft = View.Image(View.Object(points, "backgroundLeft", new Rect(0.05f, 0.13f, 0.42f, 0.74f)));
			points._textBoxRight = View.Object(points, "textBox", new Rect(0.52f, 0.15f, 0.43f, 0.3f));
			points._textBoxRight.textscale = 0.2f;
			points._spinner = View.Image(View.Object(points, "spinner", new Rect(0.7f, 0.5f, 0.08f, 0.1f)));

			// The rows step by 0.24 with a height of 0.21: row 1 spans 0.15 to 0.36 and row 3
			// spans 0.63 to 0.84.
			points._purchaseRows = new GUIEd_Object[3];
			List<GUIEd_Object> rows = new List<GUIEd_Object>();
			for (int i = 0; i < points._purchaseRows.Length; i++)
			{
				GUIEd_Object row = View.Image(View.Object(points, "row_" + (i + 1), new Rect(0.52f, 0.15f + i * 0.24f, 0.43f, 0.21f)));
				View.Object(row, "pointsAmountLbl", new Rect(0.05f, 0.1f, 0.45f, 0.4f));
				View.Image(View.Object(row, "creditsIcon", new Rect(0.05f, 0.55f, 0.15f, 0.35f)));
				// i.ToString() sends "0", "1" or "2" to OnPurchase: the row's index.
				GUIEd_Object button = View.ButtonWithArg(row, "purchaseBtn", new Rect(0.55f, 0.2f, 0.4f, 0.6f), receiver, "OnPurchase", i.ToString());
				View.Object(button, "costLbl", new Rect(0, 0, 1, 1));
				points._purchaseRows[i] = row;
				rows.Add(row);
			}

			GUIEd_Object padlock = View.Image(View.Object(points, "padlock", new Rect(0.66f, 0.5f, 0.16f, 0.25f)));
			// The padlock is not a View.Button: its GUIEd_Input sends OnLockPressed and
			// OnLockReleased, which bracket the hold.
			padlock.gameObject.AddComponent<GUIEd_Input>().onPressSignals = View.AddReceiver(null, receiver, "OnLockPressed");
			padlock.input.onReleaseSignals = View.AddReceiver(null, receiver, "OnLockReleased");
			points._padlockButton = padlock;
			points._padlockPinToMove = View.Image(View.Object(padlock, "pin", new Rect(0.3f, 0, 0.4f, 0.3f)));
			// The four cells sit at x = 0.62 + i × 0.06, that is 0.62, 0.68, 0.74 and 0.80, each
			// 0.05 wide.
			points._unlockingProgress = new GUIEd_Object[4];
			for (int i = 0; i < points._unlockingProgress.Length; i++)
			{
				points._unlockingProgress[i] = View.Image(View.Object(points, "progress_" + (i + 1), new Rect(0.62f + i * 0.06f, 0.78f, 0.05f, 0.04f)));
			}

			// the unowned character's name, tagline and price (model mode)
			points._charName = View.Object(points, "CharacterName", new Rect(0.07f, 0.66f, 0.38f, 0.07f));
			points._charDesctiption = View.Object(points, "CharacterDescription", new Rect(0.07f, 0.74f, 0.38f, 0.05f));
			GUIEd_Object buyLabel = View.Object(points, "CharacterText3", new Rect(0.07f, 0.8f, 0.2f, 0.06f));
			points._charPrice = View.Object(points, "CharacterPrice", new Rect(0.3f, 0.8f, 0.1f, 0.06f));
			GUIEd_Object studIcon = View.Image(View.Object(points, "studIcon", new Rect(0.41f, 0.8f, 0.04f, 0.06f)));

			// text holds only the text box. gate adds the padlock and the four progress cells.
			// model copies rows, then adds the five character objects.
			List<GUIEd_Object> text = new List<GUIEd_Object> { points._textBoxRight };
			List<GUIEd_Object> gate = new List<GUIEd_Object> { points._textBoxRight, padlock };
			gate.AddRange(points._unlockingProgress);
			List<GUIEd_Object> model = new List<GUIEd_Object>(rows) { points._charName, points._charDesctiption, buyLabel, points._charPrice, studIcon };

			// The array is sized BUY_MODEL + 1 = 11 so the constants index it directly; they must
			// keep PurchasePointsScreen.STATE's order.
			points._visibleObjects = new PurchasePointsScreen.StateVisibleObjects[BUY_MODEL + 1];
			points._visibleObjects[PADLOCK_INIT] = Shows(gate);
			points._visibleObjects[BUY_TEXT] = Shows(rows);
			points._visibleObjects[CONFIRM] = Shows(text);
			points._visibleObjects[PADLOCK_CONFIRM] = Shows(gate);
			points._visibleObjects[SPINNER] = Shows(gate);
			points._visibleObjects[PURCHASE_SUCCESS] = Shows(text);
			points._visibleObjects[PURCHASE_FAIL] = Shows(text);
			points._visibleObjects[TUTORIAL] = Shows(rows);
			points._visibleObjects[INTERNET_TEST] = Shows(gate);
			points._visibleObjects[INTERNET_FAIL] = Shows(text);
			points._visibleObjects[BUY_MODEL] = Shows(model);
		}

		/// <summary>
		/// AddRange copies the list's current items, so the states that share gate or text each get
		/// their own list.
		/// </summary>
		private static PurchasePointsScreen.StateVisibleObjects Shows(List<GUIEd_Object> objects)
		{
			PurchasePointsScreen.StateVisibleObjects shown = new PurchasePointsScreen.StateVisibleObjects();
			shown._objects.AddRange(objects);
			return shown;
		}
	}

	// The premium pack shop (NewShopScreen): one panel at a time, its banner, texts and price, arrows between the packs
	// the player can still buy, buy, restore and cancel; after "buy", the purchase screens with their padlock (PostPurchaseScreen).
	public static class NewShopScreenView
	{
		// panel name, store product, localisation prefix (under SHOP)
		private static readonly string[,] PANELS =
		{
			{ "MegaPack", "MegaBattlePack", "MEGAPACK" },
			{ "SuperBattlePack", "SuperBattlePack", "SUPERBATTLEPACK" },
			{ "HydraPack", "HydraBattlePack", "HYDRAPACK" },
			{ "BattleMachines", "BattleMachinePack", "BATTLEMACHINES" },
			{ "ScorpionPack", "ScorpionBattlePack", "SCORPIONPACK" },
			{ "HeroPoints", "HeroPointsPowerPack", "HEROPOINTS" }
		};

		public static void Add(GUIEd_Layout layout)
		{
			NewShopScreen shop = View.Screen<NewShopScreen>(layout, "NewShopScreen", "HeaderLayer", "NavigationLayer");
			GameObject receiver = shop.gameObject;

			shop.titleLabel = View.Object(shop, "title", new Rect(0.1f, 0.12f, 0.8f, 0.08f));
			shop.subTitleLabel = View.Object(shop, "subTitle", new Rect(0.1f, 0.2f, 0.8f, 0.05f));
			shop.bannerImage = View.Image(View.Object(shop, "banner", new Rect(0.1f, 0.27f, 0.45f, 0.4f)));
			// The three banner labels are children of the banner image, at y = 0.05, 0.4 and 0.75
			// within it.
			shop.bannerOneLabel = View.Object(shop.bannerImage, "banner_1", new Rect(0.05f, 0.05f, 0.9f, 0.2f));
			shop.bannerTwoLabel = View.Object(shop.bannerImage, "banner_2", new Rect(0.05f, 0.4f, 0.9f, 0.2f));
			shop.bannerThreeLabel = View.Object(shop.bannerImage, "banner_3", new Rect(0.05f, 0.75f, 0.9f, 0.2f));
			shop.combiOneLabel = View.Object(shop, "combi_1", new Rect(0.1f, 0.69f, 0.22f, 0.05f));
			shop.combiTwoLabel = View.Object(shop, "combi_2", new Rect(0.33f, 0.69f, 0.22f, 0.05f));

			// The features sit at y = 0.3, 0.4 and 0.5. Each "NEW" label is a child of its feature
			// at x = 1.02, just past its right edge.
			GUIEd_Object[] features = new GUIEd_Object[3], news = new GUIEd_Object[3];
			for (int i = 0; i < 3; i++)
			{
				features[i] = View.Object(shop, "feature_" + (i + 1), new Rect(0.6f, 0.3f + i * 0.1f, 0.3f, 0.06f));
				news[i] = View.Object(features[i], "new", new Rect(1.02f, 0, 0.2f, 1), "NEW");
			}
			shop.featureOneLabel = features[0];
			shop.featureTwoLabel = features[1];
			shop.featureThreeLabel = features[2];
			shop.newOneLabel = news[0];
			shop.newTwoLabel = news[1];
			shop.newThreeLabel = news[2];
			shop.priceLabel = View.Object(shop, "price", new Rect(0.6f, 0.62f, 0.3f, 0.06f));

			// These message names start in lower case, so they must match NewShopScreen's methods
			// exactly.
			shop.leftButton = View.Button(shop, "left", new Rect(0.01f, 0.4f, 0.07f, 0.12f), receiver, "onLeftButtonPressed", "<");
			shop.rightButton = View.Button(shop, "right", new Rect(0.92f, 0.4f, 0.07f, 0.12f), receiver, "onRightButtonPressed", ">");
			shop.purchasesButton = View.Button(shop, "purchase", new Rect(0.6f, 0.72f, 0.3f, 0.08f), receiver, "onPurchaseButtonPressed", "PURCHASE");
			shop.restorePurchasesButton = View.Button(shop, "restore", new Rect(0.1f, 0.78f, 0.25f, 0.06f), receiver, "onRestoreButtonPressed", "RESTORE");
			View.Button(shop, "cancel", new Rect(0.4f, 0.82f, 0.2f, 0.06f), receiver, "onCancelButtonPressed", "CANCEL");

			// There is one definition per PANELS row; GetLength(0) is 6.
			shop.panelDefinitions = new ShopPanelDefinition[PANELS.GetLength(0)];
			for (int i = 0; i < shop.panelDefinitions.Length; i++)
			{
				// For the HydraPack row, key is "HYDRAPACK", giving keys such as "HYDRAPACK_TITLE"
				// and "HYDRAPACK_FEATURE_3", and the banner resource is "banner_HydraPack".
				string key = PANELS[i, 2];
				shop.panelDefinitions[i] = new ShopPanelDefinition
				{
					name = PANELS[i, 0], internalPurchaseID = PANELS[i, 1], bannerResourcesName = "banner_" + PANELS[i, 0],
					titleTextLocalKey = key + "_TITLE", subTitleTextLocalKey = key + "_SUBTITLE",
					bannerTextOneLocalKey = key + "_BANNER_1", bannerTextTwoLocalKey = key + "_BANNER_2", bannerTextThreeLocalKey = key + "_BANNER_3",
					combiTextOneLocalKey = key + "_COMBI_1", combiTextTwoLocalKey = key + "_COMBI_2",
					featuresOneLocalKey = key + "_FEATURE_1", featuresTwoLocalKey = key + "_FEATURE_2", featuresThreeLocalKey = key + "_FEATURE_3"
				};
			}

			// receiver is reassigned so the padlock's signals below go to PostPurchaseScreen, not
			// to the shop.
			PostPurchaseScreen after = View.Screen<PostPurchaseScreen>(layout, "PostPurchaseScreen", "HeaderLayer", "NavigationLayer");
			receiver = after.gameObject;
			after.leftBox = View.Image(View.Object(after, "leftBox", new Rect(0.1f, 0.15f, 0.8f, 0.65f)));
			// rightLabel is a child of leftBox, placed at x 0.45 within it.
			after.rightLabel = View.Object(after.leftBox, "rightLabel", new Rect(0.45f, 0.1f, 0.5f, 0.4f));
			after.rightLabel.textscale = 0.2f;
			after.centerBox = View.Image(View.Object(after, "centerBox", new Rect(0.25f, 0.3f, 0.5f, 0.3f)));
			after.centerLabel = View.Object(after.centerBox, "centerLabel", new Rect(0.05f, 0.2f, 0.9f, 0.6f));

			GUIEd_Object padlock = View.Image(View.Object(after.leftBox, "padlock", new Rect(0.1f, 0.2f, 0.25f, 0.5f)));
			// The padlock reports four events (press, held, release and leave), each to its own
			// method.
			GUIEd_Input input = padlock.gameObject.AddComponent<GUIEd_Input>();
			input.onPressSignals = View.AddReceiver(null, receiver, "onPadlockPress");
			input.onHeldSignals = View.AddReceiver(null, receiver, "onPadlockHeld");
			input.onReleaseSignals = View.AddReceiver(null, receiver, "onPadlockRelease");
			input.onLeaveSignals = View.AddReceiver(null, receiver, "onPadlockLeave");
			after.padlockPin = View.Image(View.Object(padlock, "pin", new Rect(0.3f, 0, 0.4f, 0.3f)));
			// pinClosed is a plain child GameObject of the padlock; only its transform is kept.
			after.padlockPinClosedPos = View.Child(padlock, "pinClosed").transform;
		}
	}

	// Parts the shop views share: fields the inspector set that the scripts keep private.
	public static class ShopParts
	{
		// a private [SerializeField] field
		public static void SetPrivate(object target, string field, object value)
		{
			// GetField with Instance | NonPublic matches only non-public fields declared on the
			// target's own type; a base class's private field is not found. When nothing matches
			// it returns null and SetValue throws a NullReferenceException; a value of the wrong
			// type makes SetValue throw as well.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}
	}

	// "RIG_PurchaseMech": the menu rig with a machine at its root that plays the upgrade's move on its Animator (bools Run,
	// Idle, Fire, Jump, Melee) and the speed and health particles of each upgrade level.
	public static class PurchaseRig
	{
		public static void Register()
		{
			// Ties the rig's level name to Build.
			Application.RegisterLevel("RIG_PurchaseMech", Build);
		}

		private static void Build()
		{
			// The rig has one root position, and the machine and all its particles hang under
			// rootPositions[0].
			GUI3DRig rig = MenuRigs.Rig("RIG_PurchaseMech", 1);

			GameObject mech = View.Child(rig.rootPositions[0], "UpgradeMech");
			mech.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material();
			// Stand is the state every move leaves back to. Each move gets a transition
			// conditioned on its own name and one back to Stand conditioned on "!" plus the name,
			// for example "!Jump".
			RuntimeAnimatorController moves = new RuntimeAnimatorController("UpgradeMech").State("Stand", null, 1, true);
			foreach (string move in new string[] { "Run", "Idle", "Fire", "Jump", "Melee" })
			{
				moves.State(move, null, 1, true).Transition(null, move, move).Transition(move, "Stand", "!" + move);
			}
			rig._animator = mech.AddComponent<Animator>();
			rig._animator.runtimeAnimatorController = moves;

			// Levels 0 to 2 create speedParticles_0 to _2 and healthParticles_0 to _2, so both
			// effect arrays need at least three slots.
			for (int level = 0; level < 3; level++)
			{
				rig._upgradeEffects._particlesSpeed[level] = Particles(rig, "speedParticles_" + level);
				rig._upgradeEffects._particlesHealth[level] = Particles(rig, "healthParticles_" + level);
			}
		}

		private static ParticleSystem Particles(GUI3DRig rig, string name)
		{
			ParticleSystem particles = View.Child(rig.rootPositions[0], name).AddComponent<ParticleSystem>();
			// Emission starts off.
			particles.enableEmission = false;
			return particles;
		}
	}
}
