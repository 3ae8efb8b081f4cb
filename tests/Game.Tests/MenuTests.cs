using System;
using System.Text.RegularExpressions;
using Xunit;

// The front end's menus through the program: save and load, moving through the flow, title and main menu, buying
// characters, daily reward, story and battle screens, medals, assistant and incentives.
public class MenuTests
{
	// DevScreen's "Start flow", the intro video, then the title (first play) or the daily reward (later plays)
	const string Start = "wait 1\ntap DevScreen/StartFlow\nwait 4.5\n";
	// from the first play's title to the main menu through the developer strip
	const string ToMain = Start + "tap BottomLayer/ButtonMain\nwait 1\n";

	/// <summary>
	/// The date is local time shifted from the moment of the call, in the round-trip format, so
	/// saved timestamps are relative to the run's start.
	/// </summary>
	static string Date(TimeSpan fromNow)
	{
		return (DateTime.Now + fromNow).ToString("o");
	}

	[Fact]
	public void Job2_ProgressComesBackAfterARestart()
	{
		// One folder carries the saves across the three runs of this test.
		string folder = HostRun.NewSaveFolder();
		// first play: the battle button's bonus (+10 points) and the battle mode's first-visit message
		string output = HostRun.Run(ToMain + "tap NavigationLayer/middleLeft\nwait 2\nshow\nquit\n", folder);
		Assert.Contains("assistantHologram/panel/message: Battle mode: pick any machine you own against any beast.", Shown(output, 1));
		// On the second run the game is no longer at its first play, so the intro leads to the
		// daily reward and the first tap must be its Continue.
		output = HostRun.Run(Start + "show\ntap DailyReward/continue\nwait 1.5\ntap NavigationLayer/middleRight\nwait 1.5\nshow\n"
			+ "tap NavigationLayer/middleLeft\nwait 2\nshow\nquit\n", folder);

		Assert.Contains("location: DailyReward", Shown(output, 1));	// gameflow: no longer the first play
		Assert.Contains("HeaderLayer/points: 10", Shown(output, 1));	// pointsandupgrades
		Assert.Contains("Daily Reward: Subsequent Access", output);	// dailyrewards
		Assert.Contains("location: Main", Shown(output, 2));
		Assert.DoesNotContain("middleLeft/incentiveTag", Shown(output, 2));	// navigationLayer: the bonus was used
		Assert.Contains("NavigationLayer/right/incentiveTag/incentiveValue: +5", Shown(output, 2));
		Assert.Contains("location: BattleMode\n", Shown(output, 3));	// gameflow: battle mode seen
		Assert.DoesNotContain("assistantHologram", Shown(output, 3));
		Assert.DoesNotContain("Exception", output);

		// lists kept in the saves hold each entry once, however often they are read and reloaded
		Assert.Equal("{\"usedIncentives\":[-1,1]}", Saved(folder, "navigationLayer"));
		// ToMain's developer-strip tap is swapped for the daily reward's Continue, since later
		// plays open there instead of at the title.
		HostRun.Run(ToMain.Replace("tap BottomLayer/ButtonMain", "tap DailyReward/continue") + "tap NavigationLayer/middleRight\nwait 1.5\ntap NavigationLayer/right\nwait 1\nquit\n", folder);
		// The 2 comes from the badges button's bonus; -1 and 1 stay single although the list was
		// read and reloaded again.
		Assert.Equal("{\"usedIncentives\":[-1,1,2]}", Saved(folder, "navigationLayer"));
		// The two unlocked characters may be stored in either order, so the pattern accepts both.
		Assert.Matches("\"unlockedChars\":\\[-1,(0,12|12,0)\\]", Saved(folder, "pointsandupgrades"));
	}

	[Fact]
	public void Job3_LinksBackKeysConditionsAndBookmarksMoveThroughTheFlow()
	{
		// Each show follows one step, and they are numbered 1 to 7 for the asserts below.
		string output = HostRun.Run(Start + "show\n"		// condition firstVisitToMainMenu: the first play's title
			+ "tap BottomLayer/ButtonMain\nwait 1\nshow\n"		// the developer strip's global link
			+ "tap NavigationLayer/left\nwait 1.5\nshow\n"		// a navigation button's link
			+ "key Escape\nwait 1.5\nshow\n"					// the back key takes the location's Back link
			+ "tap NavigationLayer/middleLeft\nwait 2\ntap HeaderLayer/exit\nwait 1.5\nshow\n"	// the header's global Exit
			+ "key Escape\nwait 1.5\ntap NavigationLayer/right\nwait 1\nshow\n"
			+ "tap NavigationLayer/middle\nwait 1\nshow\n"		// a "back" link: to where the flow came from
			+ "tap HeaderLayer/buyPoints\nwait 0.5\nquit\n");	// the header's global PurchasePoints
		Assert.Contains("location: TitleScreen_FirstPlay", Shown(output, 1));
		Assert.Contains("location: Main", Shown(output, 2));
		Assert.Contains("location: Story", Shown(output, 3));
		Assert.Contains("location: Main", Shown(output, 4));
		Assert.Contains("[BattleMode] --BattleMode_Message--> [BattleMode_Message]", output);
		Assert.Contains("location: Main", Shown(output, 5));
		Assert.Contains("location: DeleteSlot", Shown(output, 6));
		Assert.Contains("location: TitleScreen_Full_Normal", Shown(output, 7));
		Assert.Contains("[TitleScreen_Full_Normal] --PurchasePoints--> [PreMBU]", output);
		Assert.Contains("[PreMBU] --PurchasePoints--> [Loading_To_PointsUpgrade]", output);	// the link's condition ShouldGoToPurchaseScreen

		// the first play's title: Play goes to the story's bookmark (its first video)
		output = HostRun.Run(Start + "tap NavigationLayer/middle\nwait 0.5\nshow\nquit\n");
		Assert.Contains("location: Video_StormerConstructionSite", Shown(output, 1));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void Job5_TitleShowsThePromoCharacterAndTheMainMenuAWeightedPick()
	{
		// Replace puts a show before the developer-strip tap, so the first show catches the title.
		string output = HostRun.Run(ToMain.Replace("tap BottomLayer", "show\ntap BottomLayer")
			+ "tap NavigationLayer/left\nwait 1.5\ntap NavigationLayer/middleLeft\nwait 1.5\nshow\n"
			+ "tap NavigationLayer/left\nwait 1.5\ntap NavigationLayer/middleLeft\nwait 1.5\nshow\nquit\n");

		string title = Shown(output, 1);	// characterInfo titlePromoCharacter 12: Evo's Stealth Machine
		Assert.Contains("MainMenu/characterName: Stealth Machine", title);
		Assert.Contains("MainMenu/tagline: Strikes without a sound", title);
		Assert.Contains("MainMenu/titlePromo: Featured machine", title);
		Assert.DoesNotContain("MainMenu/newLabel", title);

		// each visit a pick weighted by characterInfo menuWeighting, with its name, tagline and label
		for (int visit = 2; visit <= 3; visit++)
		{
			string menu = Shown(output, visit);
			Match name = Regex.Match(menu, "MainMenu/characterName: (.*)\n");
			Assert.True(name.Success, menu);
			Assert.DoesNotContain("MainMenu/titlePromo", menu);
			switch (name.Groups[1].Value)
			{
				case "Jet Machine":
				case "Stealth Machine":
					Assert.Contains("MainMenu/normalContent/unlocked: Unlocked!", menu);
					break;
				case "Crawler":
				case "Hydra":
					Assert.Contains("MainMenu/newLabel: New!", menu);
					Assert.Contains("MainMenu/normalContent/buyButton", menu);
					break;
				default:
					Assert.Contains("MainMenu/newLabel: Try me!", menu);
					break;
			}
		}
		// One pick is logged per arrival at the main menu: three here, ToMain's and the loop's
		// two.
		Assert.Equal(3, Count(output, "Chosen Character: "));
	}

	[Fact]
	public void Job6_PointsBuyALockedVillainAndHero()
	{
		// The 190 saved points plus the battle button's 10 bonus give the 200 shown.
		string folder = Saves("pointsandupgrades", Points(190));
		string output = HostRun.Run(ToMain + "tap NavigationLayer/middleLeft\nwait 2\ntap NavigationLayer/middle\nwait 1.5\n"
			+ "tap FreePlayScreen/heroPanel/next\nwait 0.5\nshow\n"
			+ "tap FreePlayScreen/villainPanel/buy\nwait 0.5\ntap FreePlayScreen/heroPanel/buy\nwait 0.5\nshow\n"
			+ "tap FreePlayScreen/heroPanel/previous\nwait 0.5\ntap FreePlayScreen/heroPanel/next\nwait 0.5\nshow\nquit\n", folder);

		string locked = Shown(output, 1);	// Rocka 150 and Jaw_Beast 50 (characterInfo price), 200 points with the battle bonus
		Assert.Contains("FreePlayScreen/playerName: ROCKA", locked);
		Assert.Contains("FreePlayScreen/heroPanel/buy/cost: 150", locked);
		Assert.Contains("FreePlayScreen/heroPanel/buy/afford: Buy", locked);
		Assert.Contains("FreePlayScreen/villainPanel/buy/cost: 50", locked);
		Assert.Contains("HeaderLayer/points: 200", locked);

		string bought = Shown(output, 2);
		// 200 − 150 for Rocka − 50 for the Jaw Beast leaves 0.
		Assert.Contains("HeaderLayer/points: 0", bought);
		Assert.DoesNotContain("Panel/buy", bought);
		Assert.DoesNotContain("Panel/buy", Shown(output, 3));	// still owned when picked again
		Assert.Contains("\"points\":0", Saved(folder, "pointsandupgrades"));
		// Within each pair the order is not fixed.
		Assert.Matches("\"unlockedChars\":\\[-1,(0,12|12,0),(2,1|1,2)\\]", Saved(folder, "pointsandupgrades"));

		// a premium character (price -1) on the main menu: its buy button opens the shop at its pack (no points, so
		// the others' buttons do nothing); the menu picks again on each visit until the Hydra comes up
		string visit = "tap NavigationLayer/left\nwait 1\ntap NavigationLayer/middleLeft\nwait 1.5\ntap MainMenu/normalContent/buyButton\nwait 0.5\n";
		// Since the pick is random, 16 visits give the Hydra chances to come up; the test fails if
		// it never does.
		output = HostRun.Run(ToMain + Repeat(visit, 16) + "wait 1\nshow\nquit\n");
		Assert.Contains("shopAccessButton=Main: Hydra", output);
		Assert.Contains("location: NewShopScreen", Shown(output, 1));
		Assert.Contains("NewShopScreen/title: Hydra Pack", Shown(output, 1));
	}

	[Fact]
	public void Job7_DailyRewardGivesTheNextDaysPointsAfterADay()
	{
		// Last accessed two days ago with day 1 awarded, so more than a day has passed and day 2
		// is due.
		string folder = Saves("gameflow", "{\"firstPlay\":false}",
			"dailyrewards", "{\"hasBeenAccessed\":true,\"lastTimeAccessed\":\"" + Date(TimeSpan.FromDays(-2)) + "\",\"currentlyAwardedDay\":1,\"finished\":false}");
		// The first show comes straight after the intro, before the day's pip has finished.
		string output = HostRun.Run(Start + "show\nwait 1.5\nshow\ntap DailyReward/continue\nwait 1.5\nshow\nquit\n", folder);

		Assert.Contains("location: DailyReward", Shown(output, 1));
		Assert.Contains("HeaderLayer/points: 10", Shown(output, 1));	// day 2 of 5, 5 10 15 20 50
		Assert.DoesNotContain("DailyReward/continue", Shown(output, 1));	// while the day's pip pops in
		Assert.Contains("DailyReward/continue: Continue [button]", Shown(output, 2));
		Assert.Contains("location: TitleScreen_Full_SpendNotice", Shown(output, 3));
		Assert.Contains("\"currentlyAwardedDay\":2", Saved(folder, "dailyrewards"));

		// after the fifth day the title comes straight after the intro
		folder = Saves("gameflow", "{\"firstPlay\":false}",
			"dailyrewards", "{\"hasBeenAccessed\":true,\"lastTimeAccessed\":\"" + Date(TimeSpan.FromDays(-1.5)) + "\",\"currentlyAwardedDay\":4,\"finished\":false}");
		HostRun.Run(Start + "wait 1.5\nquit\n", folder);
		Assert.Contains("\"finished\":true", Saved(folder, "dailyrewards"));
		// This third run starts on the same folder.
		output = HostRun.Run(Start + "show\nquit\n", folder);
		Assert.Contains("location: TitleScreen_Full_Normal", Shown(output, 1));
		// These 50 points are the fifth day's, the only points this folder has earned.
		Assert.Contains("HeaderLayer/points: 50", Shown(output, 1));
	}

	[Fact]
	public void Job8_StoryShowsTheNextMachineAgainstItsBossAndPlaysForACredit()
	{
		string folder = HostRun.NewSaveFolder();
		string output = HostRun.Run(ToMain + "tap NavigationLayer/left\nwait 1.5\nshow\ntap NavigationLayer/middleRight\nwait 1\nshow\nwait 3.3\nquit\n", folder);
		string story = Shown(output, 1);	// gameSetups "Stormer Tutorial 1": Furno's pool against the Jaw Beast at the build site
		Assert.Contains("FreePlayScreen/playerName: FURNO", story);
		Assert.Contains("FreePlayScreen/enemyName: JAW BEAST", story);
		Assert.Contains("FreePlayScreen/progressBar/mission_1/current_1: next", story);
		Assert.Contains("FreePlayScreen/progressBar/mission_9/incomplete_9: -", story);
		Assert.Contains("NavigationLayer/middleRight/creditTag/creditValue: 5", story);
		Assert.DoesNotContain("FreePlayScreen/heroPanel", story);
		Assert.Contains("location: Story_Video\nscreen: VideoScreen", Shown(output, 2));	// the current game's own intro movie
		Assert.Contains("Video Screen: Playing video [HFMV_04]", output);
		Assert.Contains("FlowFacade: [Story_Video] --VideoComplete--> [Load_Story]", output);
		// 5 credits shown, minus the one spent on Play, leaves 4.
		Assert.Contains("\"initialCreditGift\":4", Saved(folder, "pointsandupgrades"));	// the credit spent stays spent after a restart

		// later in the story: the studs of the machines beaten
		output = HostRun.Run(ToMain + "tap NavigationLayer/left\nwait 1.5\nshow\nquit\n", Saves("gameflow", "{\"flowIndex\":3}"));
		story = Shown(output, 1);	// "Jet Crystal Beast"
		Assert.Contains("FreePlayScreen/enemyName: CRYSTAL BEAST", story);
		Assert.Contains("FreePlayScreen/progressBar/mission_2/complete_2: done", story);
		Assert.Contains("FreePlayScreen/progressBar/mission_3/current_3: next", story);
	}

	[Fact]
	public void Job9_OutOfCreditsShowsTheRefillTimeAndContinuesForPoints()
	{
		// The credit refill started a minute before the run.
		string folder = Saves("pointsandupgrades", Points(30, 0, 0, "-1", Date(TimeSpan.FromMinutes(-1))));
		string output = HostRun.Run(ToMain + "show\ntap NavigationLayer/left\nwait 2\nshow\ntap StorymodeScreen/continueButton\nwait 2\nshow\nquit\n", folder);

		Assert.Contains("NavigationLayer/left/noCreditTag/noCreditValue: 0", Shown(output, 1));
		string noCredit = Shown(output, 2);
		Assert.Contains("location: StoryMode_NoCredit", noCredit);
		Assert.Matches("StorymodeScreen/timeText: Next credit in (19:00|18:\\d\\d)", noCredit);	// pricelist: every 20 minutes, started a minute ago
		Assert.Contains("StorymodeScreen/creditText: Continue now for 25 points: your credit cap goes from 3 to 4", noCredit);
		Assert.Contains("StorymodeScreen/continueButton/cost: 25", noCredit);
		string story = Shown(output, 3);
		Assert.Contains("location: Story", story);
		// 30 − 25 leaves 5 points, and the continue gives back 1 credit.
		Assert.Contains("HeaderLayer/points: 5", story);
		Assert.Contains("NavigationLayer/middleRight/creditTag/creditValue: 1", story);
		Assert.Contains("\"creditCap\":4", Saved(folder, "pointsandupgrades"));

		// away for two refills: two credits back
		output = HostRun.Run(ToMain + "show\nquit\n", Saves("pointsandupgrades", Points(0, 0, 0, "-1", Date(TimeSpan.FromMinutes(-41)))));
		Assert.Contains("NavigationLayer/left/creditTag/creditValue: 2", Shown(output, 1));
	}

	[Fact]
	public void Job10_BattlePicksHeroAndVillainAndFightsOnlyOwnedOnes()
	{
		string output = HostRun.Run(ToMain + "tap NavigationLayer/middleLeft\nwait 2\ntap NavigationLayer/middle\nwait 1.5\nshow\n"
			+ "tap FreePlayScreen/villainPanel/next\nwait 0.5\nshow\n"
			+ "tap NavigationLayer/right\nwait 1.5\ntap NewShopScreen/cancel\nwait 1.5\nshow\n"	// the shop's hold on the link, then on
			+ "tap PopUp/panel/okButton\nwait 1.5\nshow\n"
			+ "tap NavigationLayer/right\nwait 1.5\ntap NewShopScreen/cancel\nwait 0.5\nquit\n",
			Saves("pointsandupgrades", Points(0, 3, 5, "-1,2")));

		string battle = Shown(output, 1);	// the owned hero of the highest priority, owned Jaw Beast
		Assert.Contains("FreePlayScreen/playerName: EVO", battle);
		Assert.Contains("FreePlayScreen/heroPanel/number: 2/3", battle);
		Assert.Contains("FreePlayScreen/enemyName: JAW BEAST", battle);
		Assert.Contains("FreePlayScreen/villainPanel/number: 1/5", battle);
		Assert.Contains("FreePlayScreen/levelName: Build site", battle);
		Assert.DoesNotContain("Panel/buy", battle);

		string locked = Shown(output, 2);
		Assert.Contains("FreePlayScreen/enemyName: SPLITTER BEAST", locked);
		Assert.Contains("FreePlayScreen/levelName: City streets", locked);
		Assert.Contains("FreePlayScreen/villainPanel/buy/cost: 100", locked);

		Assert.Contains("location: BattleMode_Locked", Shown(output, 3));
		Assert.Contains("FreePlayScreen/enemyName: JAW BEAST", Shown(output, 4));	// back with owned ones
		Assert.Contains("[NewShopScreen] --Battle--> [Load_Battle]", output);
		Assert.Contains("Loading Level [BuildSite]", output);
	}

	[Fact]
	public void Job11_ABattleWonFromTheStartSavesItsBestTimeAndTheBattleScreenShowsItsMedal()
	{
		// a returning player who owns the Jaw Beast: daily reward, title, main menu, battle, Furno against it, past the shop
		string folder = Saves("pointsandupgrades", Points(0, 3, 5, "-1,2"), "gameflow", "{\"firstPlay\":false,\"firstVisitToBattle\":false}");
		// These are eight shots per batch, and the show between the batches catches the battle
		// clock running.
		string hits = string.Concat(System.Linq.Enumerable.Repeat("hold X 1\n", 8));
		string output = HostRun.Run(Start + "tap DailyReward/continue\nwait 1.5\ntap NavigationLayer/middleRight\nwait 1.5\n"
			+ "tap NavigationLayer/middleLeft\nwait 1.5\ntap FreePlayScreen/heroPanel/previous\nwait 0.5\nshow\ntap NavigationLayer/right\nwait 1\n"
			+ "tap NewShopScreen/cancel\nwait 7\ntap DebugLayer/AllPartsCollected\nwait 8\nshow\n"
			+ "tap HUD/instructionBar/btnContainer/acceptBtn\n" + hits + "show\n" + hits + "wait 3\n"
			+ "tap NavigationLayer/middle\nwait 2\ntap FreePlayScreen/heroPanel/previous\nwait 0.5\nshow\nquit\n", folder);

		Assert.Contains("FlowFacade: [MiniToMech] --TransitionComplete--> [Game_Mech]", output);
		Assert.Contains("Match Begun", output);
		string before = Shown(output, 1);	// Furno never played: the medal times, no best
		Assert.Contains("FreePlayScreen/rankings/bronzeTime: 10:00", before);
		Assert.Contains("FreePlayScreen/rankings/silverTime: 06:00", before);
		Assert.Contains("FreePlayScreen/rankings/goldTime: 02:00", before);
		Assert.DoesNotContain("Your best", before);
		Assert.Contains("HUD/instructionBar/message: ", Shown(output, 2));	// the encouragement message
		Assert.Matches("battleTimer/time: 00:0[1-9]:", Shown(output, 3));	// the clock runs while the mech fights
		Assert.Contains("FlowFacade: [Game_Mech] --Win--> [Results_Battle]", output);
		// The best time is saved in seconds and must be positive.
		Assert.Matches("\\[\\{\"playername\":\"Furno\",\"enemyname\":\"Jaw_Beast\",\"besttime\":[1-9][\\d.]*\\}\\]", Saved(folder, "battleranking"));
		string screen = Shown(output, 4);
		Assert.Contains("FreePlayScreen/playerName: FURNO", screen);
		Assert.Contains("FreePlayScreen/rankings/goldBest: Your best", screen);	// under the 120 s of gold
		Assert.DoesNotContain("silverBest", screen);
	}

	// The badges' first-visit message, gone once Badges shows, and the badges button's one-off bonus (the battle
	// button's are Job2's path).
	[Fact]
	public void Job20_AssistantTellsOfBadgesOnceAndABonusIsPaidOnce()
	{
		string output = HostRun.Run(ToMain + "show\ntap NavigationLayer/right\nwait 1.5\nshow\n"
			+ "tap NavigationLayer/middle\nwait 1.5\nshow\ntap NavigationLayer/middle\nwait 1.5\nshow\n"
			+ "tap NavigationLayer/right\nwait 1.5\nshow\nquit\n");

		Assert.Contains("NavigationLayer/right/incentiveTag/incentiveValue: +5", Shown(output, 1));
		string message = Shown(output, 2);
		Assert.Contains("location: Badges_Message", message);
		Assert.Contains("assistantHologram/panel/message: Earn badges by completing challenges.", message);
		// The +5 is paid on the first tap of the badges button, starting from no points.
		Assert.Contains("HeaderLayer/points: 5", message);
		Assert.DoesNotContain("assistantHologram", Shown(output, 3));	// Badges hides the message
		Assert.DoesNotContain("NavigationLayer/right/incentiveTag", Shown(output, 4));
		Assert.Contains("location: Badges\n", Shown(output, 5));
		// Still 5 after the second tap of the badges button, because the bonus is paid once.
		Assert.Contains("HeaderLayer/points: 5", Shown(output, 5));
	}
}
