using UnityEngine;

namespace Scenes
{
	// The in-game screens: GameScreen with its HUD layer (health, parts, boosts, missions, timer, on-screen
	// controls, tutorial messages and arrows, pause button) and the PauseScreen.
	public static class GameViews
	{
		public static void Add(GUIEd_Layout layout)
		{
			HUD hud = AddHUD(layout);

			GameScreen game = View.Screen<GameScreen>(layout, "GameScreen", "HUD", "DebugLayer");
			game.hud = hud;

			AddPause(layout);
		}

		private static HUD AddHUD(GUIEd_Layout layout)
		{
			HUD hud = View.Screen<HUD>(layout, "HUD");
			GameObject receiver = hud.gameObject;

			// top bar: health pips, parts / boosts, currency, battle timer; the pause button beside it
			hud.topBar = View.Object(hud, "1. TopBar", new Rect(0, 0, 1, 0.14f));
			GUIEd_Object health = View.Object(hud.topBar, "health", new Rect(0.33f, 0.1f, 0.3f, 0.5f));
			hud.healthPips = new HUD.HealthPip[9];
			for (int i = 0; i < hud.healthPips.Length; i++)
			{
				GUIEd_Object pip = View.Object(health, "pip_" + (i + 1), new Rect(i / 9.0f, 0, 1 / 9.0f, 1));
				View.Object(pip, "off", new Rect(0, 0, 1, 1), "PIP_EMPTY");
				View.Object(pip, "half", new Rect(0, 0, 1, 1), "PIP_HALF");
				View.Object(pip, "on", new Rect(0, 0, 1, 1), "PIP_FULL");
				hud.healthPips[i] = new HUD.HealthPip();
				hud.healthPips[i]._pip = pip;
			}

			// at the left: the tutorial arrow finds it by its pixel offsets (0)
			GUIEd_Object holders = View.Object(hud.topBar, "PowerUpsAndPickups", new Rect(0, 0.1f, 0.3f, 0.5f));
			hud.pickupHolder = View.Object(holders, "pickups", new Rect(0, 0, 1, 1));
			hud.pickupIcons = new HUD.PickUpIcon[3];
			for (int i = 0; i < hud.pickupIcons.Length; i++)
			{
				hud.pickupIcons[i] = new HUD.PickUpIcon();
				hud.pickupIcons[i].index = i;
				hud.pickupIcons[i]._icon = Icon(hud.pickupHolder, "part_" + (i + 1), i, 3, "PART");
			}

			hud.powerupHolder = View.Object(holders, "powerups", new Rect(0, 0, 1, 1));
			GameDefines.UPGRADE[] boosts = { GameDefines.UPGRADE.JUMP, GameDefines.UPGRADE.SPEED, GameDefines.UPGRADE.MELEE, GameDefines.UPGRADE.RANGED };
			hud.powerUpIcons = new HUD.PowerUpIcon[boosts.Length];
			for (int i = 0; i < boosts.Length; i++)
			{
				hud.powerUpIcons[i] = new HUD.PowerUpIcon();
				hud.powerUpIcons[i]._upgrade = boosts[i];
				hud.powerUpIcons[i]._icon = Icon(hud.powerupHolder, boosts[i].ToString().ToLowerInvariant(), i, boosts.Length, "BOOST_" + boosts[i]);
			}

			hud.currency = View.Object(hud.topBar, "currency", new Rect(0.75f, 0.1f, 0.12f, 0.5f));

			GUIEd_Object timerBack = View.Image(View.Object(hud.topBar, "battleTimer", new Rect(0.4f, 0.7f, 0.2f, 0.3f)));
			hud._battleModeTimer = View.Object(timerBack, "time", new Rect(0, 0, 1, 1));
			hud._allTimerGraphics = new GUIEd_Object[] { timerBack, hud._battleModeTimer };

			View.Button(hud, "pauseBtn", new Rect(0.9f, 0.014f, 0.09f, 0.084f), receiver, "OnPauseButton", "PAUSE");

			// the mission panel drops in over the top bar when a mission counts
			hud.missionPanel = View.Image(View.Object(hud, "missionPanel", new Rect(0.3f, 0, 0.4f, 0.14f)));
			hud.missionCounterText = View.Object(hud.missionPanel, "counter", new Rect(0.7f, 0.1f, 0.28f, 0.5f));
			hud.missionProgressBar = View.Image(View.Object(hud.missionPanel, "progress", new Rect(0.02f, 0.7f, 0.96f, 0.2f))).gameObject.AddComponent<ProgressBar>();
			string[] missions = { "MINIONS_DEFEATED", "JUMPERS_DEFEATED", "PARTS_COLLECTED", "BOSSES_DEFEATED" };
			hud.missionIcons = new GUIEd_Object[missions.Length];
			for (int i = 0; i < missions.Length; i++)
			{
				hud.missionIcons[i] = View.Object(hud.missionPanel, missions[i], new Rect(0.02f, 0.1f, 0.66f, 0.5f), missions[i]);
			}

			// on-screen controls: a stick (left, right) and a pad (attack on its left half, jump on its right)
			hud.motion = View.Object(hud, "motion", new Rect(0, 0.8f, 0.36f, 0.2f));
			Touchable(hud.motion, receiver, "OnMotionPressed", "OnMotionReleased");
			hud.attackJump = View.Object(hud, "attackJump", new Rect(0.64f, 0.8f, 0.36f, 0.2f));
			Touchable(hud.attackJump, receiver, "OnJumpAttackPressed", "OnJumpAttackReleased");
			hud.controlLeft = Control(hud, "controlLeft", 0.01f, "LEFT");
			hud.controlRight = Control(hud, "controlRight", 0.19f, "RIGHT");
			hud.controlAttack = Control(hud, "controlAttack", 0.65f, "FIRE");
			hud.controlJump = Control(hud, "controlJump", 0.83f, "JUMP");
			hud.keyboardInstructions = View.Object(hud, "keyboardInstructions", new Rect(0.2f, 0.6f, 0.6f, 0.06f), "KEYBOARD_INSTRUCTIONS");

			// the tutorial's instruction bar above the controls (off screen: down a third of the height): the assistant,
			// the typed message and its OK button
			hud.instructionBar = View.Image(View.Object(hud, "instructionBar", new Rect(0, 0.67f, 1, 0.13f)));
			GUIEd_Object buttons = View.Object(hud.instructionBar, "btnContainer", new Rect(0, 0.2f, 0.11f, 0.6f));
			View.Button(buttons, "acceptBtn", new Rect(0, 0, 1, 1), receiver, "OnInstructionDismiss", "OK");
			hud.assistant = View.Image(View.Object(hud.instructionBar, "assistant", new Rect(0.13f, 0, 0.15f, 1))).gameObject.AddComponent<Assistant>();
			hud.instructionText = View.Object(hud.instructionBar, "message", new Rect(0.3f, 0.1f, 0.68f, 0.8f));
			hud.instructionText.textscale = 0.5f;

			// arrows placed in pixels (pixelOffsetX/Y) over a HUD element or a thing in the level
			hud.upArrow = View.Object(hud, "upArrow", new Rect(0, 0, 0.05f, 0.08f), "ARROW_UP");
			hud.downArrow = View.Object(hud, "downArrow", new Rect(0, 0, 0.05f, 0.08f), "ARROW_DOWN");
			hud.upArrow.visible = false;
			hud.downArrow.visible = false;

			hud.damageNumbers = new HUD.DamageNumbers();
			hud.damageNumbers._dnLabels = new GUIEd_Object[6];
			for (int i = 0; i < hud.damageNumbers._dnLabels.Length; i++)
			{
				hud.damageNumbers._dnLabels[i] = View.Object(hud, "damage_" + (i + 1), new Rect(0, 0, 0.08f, 0.06f));
				hud.damageNumbers._dnLabels[i].visible = false;
			}

			return hud;
		}

		// an icon (slot i of n) with an "off" image and an "on" one that scales from its "image anchor"
		private static GUIEd_Object Icon(GUIEd_Object parent, string name, int i, int n, string textid)
		{
			GUIEd_Object icon = View.Object(parent, name, new Rect(i / (float)n, 0, 1.0f / n, 1));
			View.Image(View.Object(icon, "off", new Rect(0, 0, 1, 1)));
			GUIEd_Object on = View.Object(icon, "on", new Rect(0, 0, 1, 1), textid);
			View.Image(View.Object(on, "image anchor", new Rect(0, 0, 1, 1)));
			return icon;
		}

		// a control at the bottom with its help text above it
		private static GUIEd_Object Control(HUD hud, string name, float x, string textid)
		{
			GUIEd_Object control = View.Object(hud, name, new Rect(x, 0.81f, 0.16f, 0.18f), textid);
			View.Object(control, "help", new Rect(0, -0.6f, 1, 0.5f), "HELP_" + textid).textscale = 0.4f;
			return control;
		}

		// a touch area: its press and its release each send a message
		private static void Touchable(GUIEd_Object obj, GameObject receiver, string onPress, string onRelease)
		{
			GUIEd_Input input = obj.gameObject.AddComponent<GUIEd_Input>();
			input.leaveOnDrag = false;	// a pad follows the finger that slides over it
			input.onPressSignals = View.AddReceiver(null, receiver, onPress);
			View.OnRelease(obj, receiver, onRelease, ReceiverItem.ArgType.None, null);
		}

		// Continue and Quit follow the Pause location's links; terms, cookie and privacy open their pages
		private static void AddPause(GUIEd_Layout layout)
		{
			PauseScreen pause = View.Screen<PauseScreen>(layout, "PauseScreen");
			GameObject receiver = pause.gameObject;
			receiver.AddComponent<FlowLinkReceiver>();

			GUIEd_Object panel = View.Image(View.Object(pause, "panel", new Rect(0.25f, 0.15f, 0.5f, 0.7f)));
			View.Object(panel, "title", new Rect(0.1f, 0.04f, 0.8f, 0.12f), "TITLE");
			View.ButtonWithArg(panel, "continueBtn", new Rect(0.2f, 0.22f, 0.6f, 0.13f), receiver, "FollowLink", "Continue", "CONTINUE");
			pause._quitButton = View.ButtonWithArg(panel, "quitBtn", new Rect(0.2f, 0.4f, 0.6f, 0.13f), receiver, "FollowLink", "Quit", "QUIT");
			pause._termsButton = View.Button(panel, "termsBtn", new Rect(0.04f, 0.62f, 0.29f, 0.1f), receiver, "OnTermsPressed", "TERMS");
			pause._cookieButton = View.Button(panel, "cookieBtn", new Rect(0.355f, 0.62f, 0.29f, 0.1f), receiver, "OnCookiePressed", "COOKIE");
			pause._privacyButton = View.Button(panel, "privacyBtn", new Rect(0.67f, 0.62f, 0.29f, 0.1f), receiver, "OnPrivacyPressed", "PRIVACY");
			View.Object(panel, "versionLabel", new Rect(0.55f, 0.88f, 0.25f, 0.07f), "VERSION");
			pause._versionInfo = View.Object(panel, "version", new Rect(0.8f, 0.88f, 0.15f, 0.07f));
		}
	}

	// A button's receiver that follows the flow link named by the button's argument (screens whose script
	// takes no message for a link: PauseScreen's Continue and Quit).
	public class FlowLinkReceiver : MonoBehaviour
	{
		private void FollowLink(string linkName)
		{
			Facades<FlowFacade>.Instance.FollowLink(linkName);
		}
	}
}
