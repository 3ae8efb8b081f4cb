using System.Text.RegularExpressions;
using Xunit;

// The in-game screens: the HUD, the pause menu, the tutorial's controls and messages, the rate-the-app prompt.
public class HudTests
{
	// BuildSite with Furno in battle mode, from the dev screen's first entries
	const string DevLevel = "wait 1\ntap DevScreen/StartDebug\nwait 5\n";

	// A first play: intro video, title, Play, the two story videos, then "Stormer Tutorial 1" (BuildSite) with its intro message.
	public const string FirstStoryLevel = "wait 1\ntap DevScreen/StartFlow\nwait 5\ntap NavigationLayer/middle\nwait 14\n";

	// Job 18: the HUD's pause button opens the pause menu over a paused level; its links open; Continue resumes;
	// the pad's button 10 pauses (HUD.cs:234 asked Input.GetButtonDown for it: an exception each frame) and its 7
	// resumes; Escape pauses again and Quit unloads the level back to the main menu.
	[Fact]
	public void Job18_PauseResumeAndQuitALevel()
	{
		// Three pauses in turn: the button, the pad's JoystickButton10, then Escape. Continue and
		// JoystickButton7 resume between them.
		string output = HostRun.Run(DevLevel + "tap HUD/pauseBtn\nwait 1\nshow\n"
			+ "tap PauseScreen/panel/termsBtn\ntap PauseScreen/panel/cookieBtn\ntap PauseScreen/panel/privacyBtn\n"
			+ "tap PauseScreen/panel/continueBtn\nwait 1\nshow\nkey JoystickButton10\nwait 1\nkey JoystickButton7\nwait 1\n"
			+ "key Escape\nwait 1\ntap PauseScreen/panel/quitBtn\nwait 3\nshow\nquit\n");

		Assert.Contains("location: Pause", Shown(output, 1));
		Assert.Contains("PauseScreen/panel/continueBtn: Continue [button]", Shown(output, 1));
		Assert.Contains("PauseScreen/panel/quitBtn: Quit [button]", Shown(output, 1));
		Assert.Contains("PauseScreen/panel/version: 8", Shown(output, 1));
		// \S+ takes any level name. The level stays loaded, paused, under the menu.
		Assert.Matches(@"level: \S+ \(paused\)", Shown(output, 1));
		Assert.Contains("TermsAndConditionsFacade: showPage", output);
		Assert.Contains("Application.OpenURL: http://localhost/cookie-policy", output);
		Assert.Contains("Application.OpenURL: http://localhost/privacy-policy", output);

		Assert.Contains("location: Game", Shown(output, 2));
		Assert.Contains("HUD/pauseBtn: Pause [button]", Shown(output, 2));
		Assert.DoesNotContain("(paused)", Shown(output, 2));
		Assert.Equal(3, Regex.Matches(output, @"FlowFacade: \[Game\] --Pause--> \[Pause\]").Count);	// the button, the pad, Escape

		Assert.Contains("FlowFacade: [Game] --Quit--> [Unload_Level]", output);
		Assert.Contains("location: Main", Shown(output, 3));
		Assert.DoesNotContain("Exception", output);
	}

	// Job 23: winning the story's Splitter Beast level with the Stealth Machine (a save at story point 1) asks for a rating
	// (Game.OnWin; the stand-in logs the prompt), after the machine's outro message; this second story win then opens the
	// battle mode reward on the results' Continue, and its Battle button goes there.
	[Fact]
	public void Job23_TheSplitterBeastStoryWinAsksToRateTheApp()
	{
		string saves;
		// 30 presses of X, 0.4 s apart, give about 12 s of attacks on the boss.
		string output = HostRun.Run(Story(1, 0, out saves) + "wait 12\nshow\n" + PlayerTests.CollectParts + "hold RightArrow 1\nwait 5\n" + Repeat("key X\nwait 0.4\n", 30)
			+ "tap HUD/instructionBar/btnContainer/acceptBtn\nwait 4\ntap NavigationLayer/middleRight\nwait 1.5\nshow\n"
			+ "tap RewardFreeplayScreen/freeplay\nwait 1.5\nquit\n", saves);

		Assert.Contains("mini Evo (playing)", output);
		Assert.Contains("enemy Splitter_Beast (boss)", output);
		Assert.Contains("_messageId: outros/stealth_machine", output);
		Assert.Contains("UserAccountFacade: rate-the-app prompt [RateThisApp.RateTitle] [RateThisApp.RateMessage] buttons "
			+ "[RateThisApp.RateOK] [RateThisApp.RateCancel] (ShowOnce)", output);
		Assert.Contains("FlowFacade: [Game_Mech] --Win--> [Results_Story]", output);
		Assert.Contains("location: Reward_Freeplay\nscreen: RewardFreeplayScreen\n"
			+ "  RewardFreeplayScreen/message: Battle mode is open: fight the beasts you have beaten.\n"
			+ "  RewardFreeplayScreen/continue: Story [button]\n  RewardFreeplayScreen/freeplay: Battle [button]", Shown(output, 2));
		Assert.Contains("FlowFacade: [Reward_Freeplay] --Freeplay--> [BattleMode]", output);
	}

	// Job 43: the HUD over a battle (HEALTH upgrade 2: a mech of 4 health): the mini's three health pips, the battle
	// timer, the kills on the mission panel, the pad's fire (its left half) and jump (its right half; one press, seen for one
	// frame: one jump), the stick under a sliding finger, the parts as they are picked up, then the mech's health in pips of
	// two (an odd health shows a half pip).
	[Fact]
	public void Job43_TheHudShowsHealthPartsMissionsAndTheMechsHalfPips()
	{
		string saves = Saves("pointsandupgrades", Points(0, health: 2));
		// Tap points are fractions across attackJump: 0.25 falls in the fire half and 0.75 in the
		// jump half. The drag of -150 pulls the stick left.
		string output = HostRun.Run(DevLevel + "wait 4\nshow\ntap HUD/attackJump 0.25 0.5\nwait 0.5\ntap HUD/attackJump 0.75 0.5\nwait 0.2\nshow\n"
			+ "wait 1.5\nshow\ndrag HUD/motion -150 0\nshow\nhold LeftArrow 2\nshow\nhold LeftArrow 2\nwait 8\nshow\nquit\n", saves);

		// The mini's health is 3, shown as one pip each.
		Assert.Equal(3, Regex.Matches(Shown(output, 1), "HUD/1. TopBar/health/pip_\\d/on: health").Count);
		Assert.Contains("HUD/1. TopBar/battleTimer/time: 00:00:00", Shown(output, 1));
		Assert.DoesNotContain("part_", Shown(output, 1));

		// Slot 1 is y: the jump lifts the mini more than 0.3 above where it stood.
		Assert.True(At(Shown(output, 2), "mini Furno")[0][1] > At(Shown(output, 1), "mini Furno")[0][1] + 0.3f);	// the pad's right half jumps
		float[] landed = At(Shown(output, 3), "mini Furno")[0], slid = At(Shown(output, 4), "mini Furno")[0];
		Assert.True(landed[1] < 0.05f && slid[1] < 0.05f);	// once: down again, and it stays down
		Assert.True(slid[0] < landed[0] - 0.3f);	// the stick's left part runs left
		Assert.Contains("HUD/missionPanel/MINIONS_DEFEATED: Minions defeated", Shown(output, 3));
		Assert.Contains("HUD/missionPanel/counter: 2/10", Shown(output, 3));	// one shot, one squashed by the jump

		Assert.Contains("HUD/1. TopBar/PowerUpsAndPickups/pickups/part_1/on: part", Shown(output, 5));

		Match mech = Regex.Match(Shown(output, 6), @"mech JetMachine \(playing\) at [^\n]* health (\d+)/4");
		Assert.True(mech.Success);
		int health = int.Parse(mech.Groups[1].Value);
		Assert.DoesNotContain("part_", Shown(output, 6));
		// Pips count two health each. Health 3 lights 1 pip and halves pip_2; health 4 lights 2
		// and halves none.
		Assert.Equal(health / 2, Regex.Matches(Shown(output, 6), "HUD/1. TopBar/health/pip_\\d/on: health").Count);
		Assert.Equal(health % 2 == 1, Shown(output, 6).Contains("HUD/1. TopBar/health/pip_" + (health / 2 + 1) + "/half: half health"));
	}

	// The mech's boosts light their icons where the mini's parts were (CityStreets: its mech crates drop power-ups).
	[Fact]
	public void TheMechsBoostsLightTheirIconsInPlaceOfTheParts()
	{
		string saves;
		string output = HostRun.Run(Story(1, 0, out saves) + "wait 12\n" + PlayerTests.CollectParts + "hold RightArrow 1.5\nhold X 3\nshow\nquit\n", saves);
		string shown = Shown(output, 1);

		Assert.Contains("mech StealthMachine (playing)", shown);
		Assert.DoesNotContain("part_", shown);
		// Only boosts collected before the show count, since that show is where the icons are read
		// from.
		MatchCollection boosts = Regex.Matches(output.Substring(0, output.IndexOf("> show")), "Boost collected: (JUMP|SPEED|MELEE|RANGED)");
		Assert.NotEmpty(boosts);
		foreach (Match boost in boosts)
		{
			// Icon paths use the boost's name in lower case.
			string name = boost.Groups[1].Value.ToLowerInvariant();
			Assert.Contains("HUD/1. TopBar/PowerUpsAndPickups/powerups/" + name + "/on: " + name + " boost", shown);
		}
	}

	// Job 44: a first play introduces the controls one at a time (a key not yet shown does nothing), after the level's intro
	// message; then the "start" message focuses the camera and an arrow on the nearest crate.
	[Fact]
	public void Job44_TheFirstPlayIntroducesTheControlsOneAtATime()
	{
		string output = HostRun.Run(FirstStoryLevel + "show\ntap HUD/instructionBar/btnContainer/acceptBtn\nwait 3\n"
			+ "hold RightArrow 1\nshow\nkey LeftArrow\nwait 1.5\nshow\n"
			+ "key RightArrow\nwait 1.5\nkey Space\nwait 1.5\nkey X\nwait 8\nshow\nquit\n");

		Assert.Contains("HUD/instructionBar/message: Furno, the city needs you! Build your machine.", Shown(output, 1));
		Assert.Matches(@"level: \S+ \(paused\)", Shown(output, 1));
		Assert.Contains("HUD/controlLeft/help: Press left to run left", Shown(output, 1));

		Assert.DoesNotContain("(paused)", Shown(output, 2));
		// Slot 0 is x: holding right left the mini where it stood.
		Assert.Equal(At(Shown(output, 1), "mini Furno")[0][0], At(Shown(output, 2), "mini Furno")[0][0]);	// right is not introduced yet
		Assert.Contains("HUD/controlLeft/help: Press left to run left", Shown(output, 2));

		Assert.DoesNotContain("Press left to run left", Shown(output, 3));
		Assert.Contains("HUD/controlRight/help: Press right to run right", Shown(output, 3));

		// Once every control has been introduced, no help text is left.
		Assert.DoesNotContain("/help:", Shown(output, 4));
		Assert.Contains("TutorialSpecialAction: Crate Focus.", output);
		Assert.Contains("HUD/instructionBar/message: Smash the crates and collect the parts!", Shown(output, 4));
		Assert.Contains("HUD/downArrow: v", Shown(output, 4));
	}

	// "Stormer Tutorial 1": the fourth minion kill asks for "after3Kills", which waits for the mech. Asked while the
	// first part's message shows (HUD.RequestTutorialMessage took its id before queueing), dismissing that message undid
	// the power-up focus and turned the camera to the mech; now the queued message comes once the mech lands.
	// (Invincible: the minions attack the mini standing among them.)
	[Fact]
	public void TheKillsMessageWaitsForTheMechAndLeavesTheShownMessageAlone()
	{
		string output = HostRun.Run(FirstStoryLevel + "tap DebugLayer/Invincibility\nkey Escape\nwait 3\nkey LeftArrow\nwait 1.5\nkey RightArrow\nwait 1.5\nkey Space\n"
			+ "wait 1.5\nkey X\nwait 8\nkey X\nwait 3\n" + Repeat("key LeftArrow\nkey X\nwait 0.3\nkey X\nwait 0.4\n", 14) + "hold LeftArrow 1\n"
			+ Repeat("key LeftArrow\nkey X\nwait 0.3\nkey X\nwait 0.4\n", 6)
			+ "key X\nwait 3\ntap DebugLayer/AllPartsCollected\nwait 12\nshow\nquit\n");

		Assert.Contains("MissionSystem: MINIONS_DEFEATED 4/", output);
		Assert.Contains("_messageId: afterFirstPickup", output);
		// The queued message must fire. Any undoing of the power-up focus must come after it,
		// never while the first part's message shows.
		int queued = output.IndexOf("Firing Queued Special Message: after3Kills");
		Assert.True(queued > 0);
		Assert.True(output.IndexOf("TutorialSpecialAction: Undoing Power Up Focus.") < 0 || output.IndexOf("TutorialSpecialAction: Undoing Power Up Focus.") > queued);
		string shown = Shown(output, 1);
		Assert.Contains("mech JetMachine (playing)", shown);
		Assert.Contains("HUD/instructionBar/message: Great fighting! Grab a power-up to boost your robot.", shown);
		Assert.Contains("TutorialSpecialAction: Closest power up determined to be [", output);
	}

	// A tutorial message pauses the level: Escape dismisses it and does not open the pause menu (HUD.OnPauseButton
	// ignores a paused game); in the tutorials the pause menu has no Quit.
	[Fact]
	public void EscapeDismissesATutorialMessageAndTheTutorialsPauseMenuHasNoQuit()
	{
		// The first Escape dismisses the intro message, and the pause button then opens the menu.
		string output = HostRun.Run(FirstStoryLevel + "key Escape\nwait 1\nshow\nwait 2\ntap HUD/pauseBtn\nwait 1\nshow\nquit\n");

		Assert.Contains("_messageId: intros/minifig_furno", output);
		Assert.Contains("location: Game", Shown(output, 1));
		Assert.Contains("location: Pause", Shown(output, 2));
		Assert.Contains("PauseScreen/panel/continueBtn: Continue [button]", Shown(output, 2));
		Assert.DoesNotContain("quitBtn", Shown(output, 2));
	}
}
