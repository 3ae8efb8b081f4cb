using System.IO;
using Xunit;

// Videos and the loading screen, the dev screen and its tools, sound, the DLC query, lists, clips and transitions.
public class MediaAndToolsTests
{
	// Job 4: the intro movie, the title, the two story movies, then the loading screen into the first level.
	[Fact]
	public void Job04_IntroAndStoryVideosPlayInTurnThenTheLoadingScreenOpensTheLevel()
	{
		// The waits follow the flow's clock: at 0.3 s the intro movie is still playing and at 4.5
		// s the title has come. After Play, 6.45 s covers both story movies and ends on the
		// loading screen, and 3 s more reaches the level.
		string output = HostRun.Run("tap DevScreen/StartFlow\nwait 0.3\nshow\nwait 4.2\nshow\ntap NavigationLayer/middle\nwait 6.45\nshow\nwait 3\nshow\nquit\n");

		Assert.Contains("location: Video_Intro\nscreen: VideoScreen", Shown(output, 1));
		Assert.Contains("location: TitleScreen_FirstPlay\nscreen: MainMenu", Shown(output, 2));
		Assert.Contains("screen: LoadingScreen\n  LoadingScreen/message: Getting your machine ready...", Shown(output, 3));
		Assert.Contains("location: Game\nscreen: GameScreen", Shown(output, 4));

		// IndexOf gives -1 for a movie never played, so 0 <= intro also requires the first one to
		// be logged; the chain then fixes the order.
		int intro = output.IndexOf("Video Screen: Playing video [HFMV_01]");
		int construction = output.IndexOf("Video Screen: Playing video [HFMV_02]");
		int threat = output.IndexOf("Video Screen: Playing video [HFMV_03]");
		Assert.True(0 <= intro && intro < construction && construction < threat);
		// One finish per movie, so a movie skipped or finished twice changes the count.
		Assert.Equal(3, Count(output, "VideoScreen: movie finished"));
	}

	// Job 22: the flow debugger logs each move; the bottom layer's logo goes back to the dev screen; clearing the saves
	// reloads every saved item empty (the HUD's points too); its Play starts the selected level directly, where the
	// cheats make the mini invincible, collect the parts and kill the boss with one shot.
	[Fact]
	public void Job22_DevScreenToolsAndTheBottomLayerLogo()
	{
		// The saved 500 points are there so that the HUD's 0 proves the clear reloaded the points
		// too.
		string output = HostRun.Run("tap DevScreen/ToggleFlowDebug\ntap DevScreen/StartFlow\nwait 4.5\ntap BottomLayer/logo\nwait 1\nshow\n" +
			"tap DevScreen/ClearSaveData\ntap DevScreen/StartDebug\nwait 9\ntap DebugLayer/Invincibility\ntap DebugLayer/GoldenGun\nwait 0.1\nshow\n" +
			"hold RightArrow 4\nwait 5\ntap DebugLayer/CollectParts\nwait 14\nhold X 1\nhold X 1\nquit\n", Saves("pointsandupgrades", Points(500)));

		Assert.Contains("FlowDebug: at [Video_Intro] from [DevScreen]", output);
		Assert.Contains("FlowFacade: [TitleScreen_FirstPlay] --QuitToDev--> [DevScreen]", output);
		Assert.Contains("location: DevScreen\nscreen: DevScreen", Shown(output, 1));
		Assert.Contains("Reloaded after save cleared", output);
		Assert.Contains("Playing [Furno] in [BuildSite]", output);
		Assert.Contains("location: Game\nscreen: GameScreen", Shown(output, 2));
		Assert.Contains("HUD/1. TopBar/currency: 0\n", Shown(output, 2));
		Assert.Contains("DebugLayer/invincibilityOn: On", Shown(output, 2));
		Assert.Contains("DebugLayer/goldenGunOn: On", Shown(output, 2));
		// No OnDeath anywhere in the run means invincibility held through the whole level.
		Assert.DoesNotContain("OnDeath", output);
		Assert.Contains("FlowFacade: [Game] --Win--> [MiniToMech]", output);
		Assert.Contains("MissionSystem: BOSSES_DEFEATED 1/", output);	// the boss's 60 health goes at the mech's first shot
	}

	// Clearing the saves really forgets progress: after a run that reached the main menu, the next start would
	// greet with the daily reward; once cleared, it is a first play again, and an earned badge is locked again.
	[Fact]
	public void ClearingTheSavesMakesTheNextStartAFirstPlay()
	{
		// Both runs share this folder, so the second starts from what the first left, the
		// COLLECTOR badge included.
		string save = Saves("achievements", "{\"stats\":{},\"completed\":[\"COLLECTOR\"]}");
		HostRun.Run("tap DevScreen/StartFlow\nwait 4.5\ntap BottomLayer/ButtonMain\nwait 1\nquit\n", save);

		string output = HostRun.Run("tap DevScreen/ClearSaveData\ntap DevScreen/StartFlow\nwait 4.5\nshow\n" +
			"tap BottomLayer/ButtonMain\nwait 1\ntap NavigationLayer/right\nwait 1.5\nshow\nquit\n", save);

		Assert.Contains("SaveDataFacade: load [gameflow] (no save)", output);
		Assert.Contains("location: TitleScreen_FirstPlay", Shown(output, 1));
		// The count is 0 of 4 although the saves listed COLLECTOR as completed.
		Assert.Contains("BadgesScreen/number: 0/4", Shown(output, 2));
		Assert.Contains("AchiBadge_3/title: Collector", Shown(output, 2));
	}

	// Job 24: a button's click (Play2DSound), the jump from the sound pool, a minion's explosion (PlaySound on its
	// effect) and, back at the main menu, its music; each says so as its AudioSource plays.
	[Fact]
	public void Job24_ClicksEffectsAndMusicPlay()
	{
		string output = HostRun.Run("tap DevScreen/StartDebug\nwait 9\nkey Space\nwait 1\nkey X\nwait 1\nkey Escape\nwait 1\n" +
			"tap PauseScreen/panel/quitBtn\nwait 3\nquit\n");

		// The sound line must follow the command line directly, because the click plays on the tap
		// itself, before anything else is logged.
		Assert.Contains("> tap PauseScreen/panel/quitBtn\nAudioSource: playing [pick_up2]", output);
		Assert.Contains("> key Space\nAudioSource: playing [pl_jump_extended]", output);
		Assert.Contains("AudioSource: playing [explosion]", output);
		Assert.Contains("AudioSource: playing [music_frontend]", output);
		// Either message would mean a clip missing from its pool or the pool used up.
		Assert.DoesNotContain("unknown, was it registered with a pool?", output);
		Assert.DoesNotContain("No free audio clips", output);
	}

	// Job 25: the DLC query goes to the local stand-in server, with the game's key and language, and the level
	// bundle it lists lands in the save folder.
	[Fact]
	public void Job25_TheDlcQueryIsAnsweredAndItsLevelBundleDownloaded()
	{
		string save = HostRun.NewSaveFolder();
		string output = HostRun.Run("wait 20\nquit\n", save);	// the download runs in real time beside the frames

		Assert.Contains("/exampleResponse.json?game=FENREDOR&build=1&fidelity=0&language=EN_UK&test=false", output);
		// The bundle is expected under an Android folder inside the save folder.
		Assert.True(File.Exists(Path.Combine(save, "Android", "LevelPack_Frost.unity3d")));
	}

	// Job 26: screens change through the GUI camera's fade, clipped lists hold their rows and scroll by dragging
	// (the rows dragged out of the clip are gone), a button dragged on is no click, text is laid out in the font.
	[Fact]
	public void Job26_ClippedListsTextAndFadedScreenChanges()
	{
		// The 40-pixel drag on StartFlow must not count as a tap, so the second show is still the
		// dev screen.
		string output = HostRun.Run("wait 0.5\nshow\ndrag DevScreen/locations 0 -300\ndrag DevScreen/StartFlow 40 0\nwait 1\nshow\n"
			+ "tap DevScreen/StartFlow\nwait 0.1\nshow\nwait 0.3\nshow\nquit\n");

		Assert.Contains("DevScreen/locations/content/BuildSite: BuildSite", Shown(output, 1));
		Assert.Contains("DevScreen/characters/content/Rocka: Rocka", Shown(output, 1));
		Assert.Contains("location: DevScreen\n", Shown(output, 2));
		Assert.DoesNotContain("DevScreen/locations/content/CrystalCave", Shown(output, 2));	// on the screen, above the clip
		Assert.Contains("DevScreen/locations/content/QueensLair: QueensLair", Shown(output, 2));
		Assert.Contains("screen: DevScreen", Shown(output, 3));	// half way through the fade the old screen still shows
		Assert.Contains("screen: VideoScreen", Shown(output, 4));
		// The screens swap at the fade's midpoint, which is why the show 0.1 s after the tap has
		// the old screen and the one 0.4 s after it has the new one.
		Assert.Contains("Screen Transition: Calling callback halfway!", output);
	}
}
