using System.IO;
using Xunit;

// Badges and the achievement toast, results after a level, pop-ups from flow data, the small link screens.
public class ProgressScreensTests
{
	// from the start to the main menu
	const string TO_MAIN = "tap DevScreen/StartFlow\nwait 4.5\ntap BottomLayer/ButtonMain\nwait 1\n";

	// Job 16: badges listed a category a page (the hidden machines' pages skipped), the toast when a third machine is
	// bought (Collector), and that badge ticked at the top of its page on the next visit and on the first page after a
	// restart (the first visit's message is Job20's path).
	[Fact]
	public void Job16_BadgesByCategoryAndTheToastOfAnEarnedBadge()
	{
		// With firstVisitToAchi false the badges screen opens without its first-visit message. The
		// 190 points pay for the machine bought later.
		string folder = Saves("gameflow", "{\"firstVisitToAchi\":false}", "pointsandupgrades", Points(190));
		// Shows: 1 General page, 2 one page right, 3 two pages left, 4 just after the buy, 5 three
		// seconds later, 6 the next visit.
		string output = HostRun.Run(TO_MAIN + "tap NavigationLayer/right\nwait 1.5\nshow\n" +
			"tap BadgesScreen/arrowRight\nwait 0.3\nshow\ntap BadgesScreen/arrowLeft\nwait 0.3\ntap BadgesScreen/arrowLeft\nwait 0.3\nshow\n" +
			"tap NavigationLayer/middle\nwait 1\ntap NavigationLayer/middleLeft\nwait 2\ntap NavigationLayer/middle\nwait 1.5\n" +
			"tap FreePlayScreen/heroPanel/next\nwait 0.5\ntap FreePlayScreen/heroPanel/buy\nwait 0.5\nshow\nwait 3\nshow\n" +
			"tap HeaderLayer/exit\nwait 1\ntap NavigationLayer/right\nwait 1.5\nshow\nquit\n", folder);

		// The trailing newline pins the whole location name, so a longer name starting with Badges
		// does not match.
		Assert.Contains("location: Badges\n", Shown(output, 1));
		Assert.Contains("BadgesScreen/category: General\n  BadgesScreen/number: 0/4", Shown(output, 1));
		Assert.Contains("BadgesScreen/list/content/AchiBadge_0/title: Popcorn", Shown(output, 1));
		Assert.Contains("BadgesScreen/list/content/AchiBadge_0/padlock: Locked", Shown(output, 1));

		Assert.Contains("BadgesScreen/category: Upgrades\n  BadgesScreen/number: 0/3", Shown(output, 2));
		Assert.Contains("AchiBadge_0/icon_wrench: (wrench)", Shown(output, 2));
		// The Upgrades page holds three badges, numbered 0 to 2.
		Assert.DoesNotContain("AchiBadge_3", Shown(output, 2));
		// left of General: past the three hidden machines' pages
		Assert.Contains("BadgesScreen/category: Crawler\n  BadgesScreen/number: 0/2", Shown(output, 3));

		Assert.Contains("layer: BadgePanel\n  BadgePanel/panel/icon_mech: (mech)\n  BadgePanel/panel/title: Badge unlocked!\n  BadgePanel/panel/desc: Unlock three machines.", Shown(output, 4));
		Assert.Contains("TrackingFacade: metric [COLLECTOR] category [Achievement]", output);
		// The toast is gone within the 3 s wait.
		Assert.DoesNotContain("BadgePanel/panel", Shown(output, 5));

		const string COLLECTED = "BadgesScreen/category: General\n  BadgesScreen/number: 1/4";
		Assert.Contains("location: Badges\n", Shown(output, 6));
		Assert.Contains(COLLECTED, Shown(output, 6));
		// The earned badge now heads its page, where Popcorn was before.
		Assert.Contains("AchiBadge_0/title: Collector", Shown(output, 6));
		Assert.Contains("AchiBadge_0/tick: Done", Shown(output, 6));
		Assert.Contains("AchiBadge_1/padlock: Locked", Shown(output, 6));

		// the badge comes back with the saves, on the first page shown, also beside a stat an older version saved;
		// loading completes nothing again (no pop-up)
		File.WriteAllText(Path.Combine(folder, "saves", "achievements.json"), Saved(folder, "achievements").Replace("{\"stats\":{", "{\"stats\":{\"OLD_STAT\":1,"));
		// This second run with the saves opens on the daily reward, which has to be continued
		// first. The Replace above leaves the file as it was if the saved text no longer contains
		// {"stats":{, and the old-stat case then goes unchecked.
		output = HostRun.Run(TO_MAIN.Replace("tap BottomLayer", "tap DailyReward/continue\nwait 1.5\ntap BottomLayer") + "tap NavigationLayer/right\nwait 1.5\nshow\nquit\n", folder);
		Assert.Contains(COLLECTED, Shown(output, 1));
		Assert.Contains("AchiBadge_0/tick: Done", Shown(output, 1));
		// Reloading an earned badge must not complete it again.
		Assert.DoesNotContain("AchievementSystem: achievement completed", output);
	}

	// Job 17: winning the Tunnel Beast with the Crawler (story point 2): the two badges it earns pop up over the level, one after the other;
	// the results show a line for them, then a bar a mission the level moved (tiers gained, count to the next tier)
	// with its icon; the metrics name the level played, nothing loads behind the results, and Continue goes on to
	// the first upgrade shop visit.
	[Fact]
	public void Job17_ResultsOfAStoryWinShowTheMissionsMovedAndTheBadgesEarned()
	{
		string saves;
		string output = HostRun.Run(Story(2, 0, out saves) + "wait 9\nhold LeftArrow 4\nwait 8\nhold X 6\nhold RightArrow 0.5\nwait 0.5\nshow\nwait 2.5\nshow\n"
			+ "hold X 3.5\ntap HUD/instructionBar/btnContainer/acceptBtn\nwait 1\nshow\nwait 3\nshow\ntap NavigationLayer/middleRight\nwait 1.5\nshow\nquit\n", saves);
		// If the win never happens, IndexOf gives -1 and Substring throws, so the test fails here.
		string won = output.Substring(output.IndexOf("--Win--> [Results_Story]"));

		Assert.Contains("location: Game_Mech", Shown(output, 1));
		Assert.Contains("BadgePanel/panel/title: Badge unlocked!\n  BadgePanel/panel/desc: Unlock three machines.", Shown(output, 1));
		// the second badge of the same moment waits its turn
		Assert.Contains("BadgePanel/panel/title: Badge unlocked!\n  BadgePanel/panel/desc: Beat the Tunnel beast with the Crawler machine.", Shown(output, 2));

		Assert.Contains("location: Results_Story_Next\nscreen: ResultsScreen", Shown(output, 3));
		Assert.Contains("ResultsScreen/list/content/Achi_Box: You unlocked new badges!", Shown(output, 3));
		// Beating the beast moves BOSSES_DEFEATED one tier to 1/3, shown as +1.
		Assert.Contains("ResultsScreen/list/content/ResultsBar_BOSSES_DEFEATED/progress: 1/3\n  ResultsScreen/list/content/ResultsBar_BOSSES_DEFEATED/plate/points: +1\n"
			+ "  ResultsScreen/list/content/Results_Icon_BOSSES_DEFEATED: Beasts defeated", Shown(output, 4));
		Assert.Contains("ResultsScreen/list/content/ResultsBar_PARTS_COLLECTED/progress: 3/9", Shown(output, 4));
		Assert.DoesNotContain("MINIONS_DEFEATED", Shown(output, 4));	// no minion fell: no bar
		Assert.Contains("TrackingFacade: parameter metric [Mission: Crawler Tunnel Beast]", won);
		// Nothing named _DefaultGame may load behind the results.
		Assert.DoesNotContain("_DefaultGame", won);
		Assert.DoesNotContain("Exception", won);
		// Continue (middleRight) leads to the first upgrade shop visit, its tutorial.
		Assert.Contains("location: MBU_Tutorial", Shown(output, 5));
	}

	// Job 19: a story defeat's results list every mission of the level at its standing (none moved), then Continue
	// opens the pop-up of flow data "Lose_Popup": its title, message and the two buttons it lists; Yes retries the story.
	[Fact]
	public void Job19_TheDefeatPopUpOffersARetry()
	{
		string saves;
		// 24 s with no input ends in defeat. The middle button is the results' Continue, and Yes
		// retries.
		string output = HostRun.Run(Story(1, 0, out saves) + "wait 24\nshow\ntap NavigationLayer/middle\nwait 1\nshow\n"
			+ "tap PopUp/panel/yesButton\nwait 1.5\nshow\nquit\n", saves);

		Assert.Contains("location: Results_Story_Lose", Shown(output, 1));
		Assert.Contains("ResultsBar_JUMPERS_DEFEATED/progress: 0/5", Shown(output, 1));
		Assert.Contains("ResultsBar_PARTS_COLLECTED/progress: 0/3", Shown(output, 1));
		Assert.Contains("ResultsBar_MINIONS_DEFEATED/progress: 0/10", Shown(output, 1));
		// Nothing moved, so no bar carries a points plate.
		Assert.DoesNotContain("plate/points", Shown(output, 1));

		Assert.Contains("location: Lose_Popup\nscreen: PopUp\n  PopUp/panel/title: Defeated\n"
			+ "  PopUp/panel/message: Try this beast again? Say no to upgrade your mech first.\n"
			+ "  PopUp/panel/yesButton: Yes [button]\n  PopUp/panel/noButton: No [button]\n", Shown(output, 2));
		// Only the buttons the pop-up lists are built.
		Assert.DoesNotContain("okButton", Shown(output, 2));
		Assert.Contains("FlowFacade: [Lose_Popup] --Retry--> [Story]", output);
		Assert.Contains("location: Story", Shown(output, 3));
	}

	// Job 21: from the full title, the cool-stuff screen (its yes only logs, its no returns) and the save-slot screen.
	[Fact]
	public void Job21_CoolStuffAndSaveSlotScreensReturnToTheTitle()
	{
		// Escape leaves the main menu for the full title. middleRight opens cool stuff and right
		// opens the save slot.
		string output = HostRun.Run(TO_MAIN + "key Escape\nwait 1\ntap NavigationLayer/middleRight\nwait 1\nshow\n" +
			"tap CoolStuffScreen/yes\ntap CoolStuffScreen/no\nwait 1\nshow\ntap NavigationLayer/right\nwait 1\nshow\n" +
			"tap NavigationLayer/middle\nwait 1\nshow\nquit\n");

		Assert.Contains("location: CoolStuff\nscreen: CoolStuffScreen", Shown(output, 1));
		Assert.Contains("CoolStuffScreen/message: See more cool stuff on our website?", Shown(output, 1));
		Assert.Contains("CoolStuffScreen/yes: Yes [button]", Shown(output, 1));
		Assert.Contains("HeaderLayer/title: Cool stuff", Shown(output, 1));
		// Yes only logs; the screen stays until No returns.
		Assert.Contains("GO TO COOL WEBSITE", output);
		Assert.Contains("location: TitleScreen_Full_Normal", Shown(output, 2));
		Assert.Contains("location: DeleteSlot\nscreen: DeleteSlotScreen", Shown(output, 3));
		Assert.Contains("DeleteSlotScreen/message: Your progress is kept in one save slot.", Shown(output, 3));
		Assert.Contains("location: TitleScreen_Full_Normal", Shown(output, 4));
	}

	// Beating the Queen, the story's last level (with the debug layer's parts cheat), completes the story: Continue on
	// the results opens the "Story_Complete" pop-up with its one OK button, then the call to try battle mode.
	[Fact]
	public void TheLastStoryWinCompletesTheStoryAndCallsToBattleMode()
	{
		string saves;
		// The parts cheat skips collecting. Five rounds of walking and holding X on each side
		// defeat the Queen.
		string output = HostRun.Run(Story(4, 0, out saves) + "wait 12\ntap DebugLayer/AllPartsCollected\nwait 8\n"
			+ Repeat("hold LeftArrow 1\nhold X 3\nhold RightArrow 1\nhold X 3\n", 5)
			+ "wait 3\ntap NavigationLayer/middleRight\nwait 1.5\nshow\ntap PopUp/panel/okButton\nwait 1.5\nshow\ntap CallToActionScreen/tryIt\nwait 1.5\nquit\n", saves);

		// Completing the story resets the flow index.
		Assert.Contains("The Story Is Complete! Resetting flow index.", output);
		Assert.Contains("location: Story_Complete\nscreen: PopUp\n  PopUp/panel/title: Story complete\n"
			+ "  PopUp/panel/message: Every beast is beaten\n  PopUp/panel/okButton: OK [button]\n", Shown(output, 1));
		Assert.DoesNotContain("yesButton", Shown(output, 1));
		Assert.Contains("location: CallToAction\nscreen: CallToActionScreen\n"
			+ "  CallToActionScreen/message: Now try battle mode: any machine against any beast.\n"
			+ "  CallToActionScreen/continue: Main menu [button]\n  CallToActionScreen/tryIt: Try it [button]", Shown(output, 2));
		Assert.Contains("FlowFacade: [CallToAction] --TryIt--> [BattleMode]", output);
	}
}
