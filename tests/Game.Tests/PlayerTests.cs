/*
 * Runs the game through HostRun.Run with a text script of taps, key presses, timed holds, waits
 * and show commands, then checks the returned log for flow transitions, mission counts and
 * positions read with At. Scripts build on shared prefixes: Start reaches a level in play, and
 * CollectParts then turns the mini into the mech, so mech tests must run both in that order.
 * Positions are compared between successive show commands, so where each show sits in a script
 * fixes the index an assertion reads.
 */
using Xunit;

// The player's side of a level, from DevScreen's "Play selected" (its first entries: Furno in BuildSite, battle mode).
public class PlayerTests
{
	/// <summary>
	/// The 9 s wait clears the intro, which Job28 shows still holds the mini at 2 s but has
	/// released it by about 7 s.
	/// </summary>
	const string Start = "tap DevScreen/StartDebug\nwait 9\n";
	// the three parts lie between the mini's spawn points: walk left to them, shooting the minions on the way, and
	// let the mini→mech sequence play
	public static readonly string CollectParts = Repeat("key X\nhold LeftArrow 0.5\n", 8) + "wait 8\n";
	// from the start, the first two minions (one from each end) shot: the next come some 7 s later
	public static readonly string ShootTheFirstMinions = "tap DevScreen/StartDebug\nwait 8\n" + Repeat("key X\nwait 0.3\n", 2) + "hold RightArrow 0.1\n"
		+ Repeat("key X\nwait 0.3\n", 2) + "key X\n";

	[Fact]
	public void Job27_StartingALevelPlacesTheMiniAndMechInTheirWorlds()
	{
		string output = HostRun.Run("tap DevScreen/StartDebug\nwait 3\nshow\nquit\n");
		Assert.Contains("Playing [Furno] in [BuildSite]", output);
		Assert.Contains("PoolBundleLoader: Bundle [Pool_Furno] ready", output);
		Assert.Contains("Set Initial Player: Furno", output);
		Assert.Contains("FlowFacade: [Load_DevLevel] --LoadComplete--> [Game]", output);
		Assert.Contains("location: Game", output);
		// Component 2 separates the worlds: the mini reads 0 here and the mech reads 4.
		Assert.Equal(0f, At(output, "mini Furno \\(playing\\)")[0][2]);
		Assert.Equal(4f, At(output, "mech JetMachine")[0][2]);
	}

	[Fact]
	public void Job28_TheIntroHoldsThePlayerUntilItHandsOver()
	{
		string output = HostRun.Run("tap DevScreen/StartDebug\nwait 2\nhold RightArrow 1\nshow\nwait 4\nhold RightArrow 1\nshow\nquit\n");
		Assert.Contains("STARTING INTRO", output);
		float before = At(output, "mini Furno")[0][0];
		// The mini starts at x 5 and has not moved despite holding RightArrow, because the intro
		// still has control.
		Assert.Equal(5f, before);
		Assert.True(At(output, "mini Furno")[1][0] > before + 1f);
	}

	[Fact]
	public void Job29_MiniAndMechRunJumpAndTheMechMultiJumpsWithItsUpgrade()
	{
		string save = Saves("pointsandupgrades", Points(0, jump: 3));
		string output = HostRun.Run(Start + "hold LeftArrow 1\nshow\nkey Space\nwait 0.25\nshow\nwait 1\nshow\n"
			+ CollectParts + "show\nhold LeftArrow 1\nshow\nkey Space\nwait 0.2\nkey Space\nwait 0.4\nshow\nwait 2\nshow\nquit\n", save);
		float[] ran = At(output, "mini Furno")[0];
		// Starting from x 5, one second of LeftArrow must cover 1.6 to 2.2 m.
		Assert.InRange(ran[0], 2.8f, 3.4f);
		// Reading 1 is taken 0.25 s after Space, while the mini is still in the air; reading 2, a
		// second later, is back on the ground.
		Assert.True(At(output, "mini Furno")[1][1] > 0.4f);
		Assert.True(At(output, "mini Furno")[2][1] < 0.05f);

		string mech = "mech JetMachine \\(playing\\)";
		// Mech reading 0 is taken right after CollectParts and reading 1 after one second of
		// LeftArrow, so the mech must have moved more than 1.5 m left.
		Assert.True(At(output, mech)[1][0] < At(output, mech)[0][0] - 1.5f);
		// Two Space presses 0.2 s apart rely on the jump upgrade in the save to chain a second
		// jump.
		Assert.True(At(output, mech)[2][1] > 2.2f);	// one jump peaks under 2 m
		Assert.True(At(output, mech)[3][1] < 0.05f);
	}

	[Fact]
	public void Job30_ShotsKillTheMinionsInTheirWay()
	{
		string output = HostRun.Run(Start + "key X\nhold LeftArrow 0.5\nkey X\nhold LeftArrow 0.5\nkey X\nhold LeftArrow 0.5\nquit\n");
		Assert.Contains("MissionSystem: MINIONS_DEFEATED 1/", output);
	}

	[Fact]
	public void Job31_TheMechsHandsBeatAJumperWhileTheButtonIsHeld()
	{
		string output = HostRun.Run(Start + CollectParts + "hold RightArrow 2.5\nhold X 5\nquit\n");
		Assert.Contains("Melee Heavy: JetMachine = True", output);
		Assert.Contains("MissionSystem: JUMPERS_DEFEATED 1/", output);
	}

	[Fact]
	public void Job33_AClutchingJumperSlowsTheMechUntilItIsShakenOff()
	{
		string output = HostRun.Run(Start + CollectParts + "wait 5\nshow\nhold RightArrow 1\nshow\nwait 6\nshow\nhold RightArrow 1\nshow\nquit\n");
		string mech = "mech JetMachine \\(playing\\)";
		// Readings 0 and 1 bracket the first one-second run and readings 2 and 3 the second, so
		// each difference is the distance covered in one second.
		float clutched = At(output, mech)[1][0] - At(output, mech)[0][0];
		float free = At(output, mech)[3][0] - At(output, mech)[2][0];
		Assert.InRange(clutched, 1.4f, 1.7f);	// one clutcher of three: 72 % of the speed (2.2 m/s)
		Assert.True(free > clutched + 0.2f);
	}

	[Fact]
	public void Job34_PartsTurnTheMiniIntoTheMechAndItsDefeatBringsTheMiniBack()
	{
		// For Defeat and MechToMini to appear in the log, the mech has to fall within the 12 s
		// wait.
		string output = HostRun.Run(Start + CollectParts + "show\nwait 12\nshow\nquit\n", Saves("pointsandupgrades", Points(0, health: 1)));
		Assert.Contains("FlowFacade: [Game] --Win--> [MiniToMech]", output);
		Assert.Contains("FlowFacade: [MiniToMech] --TransitionComplete--> [Game_Mech]", output);
		Assert.Equal(4f, At(output, "mech JetMachine \\(playing\\)")[0][2]);
		Assert.Contains("FlowFacade: [Game_Mech] --Defeat--> [MechToMini]", output);
		Assert.Contains("FlowFacade: [MechToMini] --TransitionComplete--> [Game]", output);
		Assert.Equal(0f, At(output, "mini Furno \\(playing\\)")[0][2]);
	}

	// A part already held is not counted again (Game.OnPartCollected): the same part twice and one other is not three.
	[Fact]
	public void APartCollectedAgainDoesNotCountTowardsTheMech()
	{
		string output = HostRun.Run(ShootTheFirstMinions + "hold LeftArrow 1.3\nwait 4\nhold RightArrow 0.6\nhold LeftArrow 0.1\nkey X\nhold LeftArrow 2.4\nwait 1\nshow\n"
			+ "key X\nhold LeftArrow 2\nwait 3\nquit\n");
		// Only the win that follows the first show counts, so the same part picked up again before
		// it must not have reached three.
		int first = output.IndexOf("> show");
		Assert.DoesNotContain("--Win--> [MiniToMech]", output.Substring(0, first));
		Assert.Contains("--Win--> [MiniToMech]", output.Substring(first));
	}

	[Fact]
	public void Job35_TheMechTakesThePowerUpItsCrateDrops()
	{
		string output = HostRun.Run(Start + CollectParts + "key X\nwait 1\nhold LeftArrow 4\nquit\n");
		Assert.Contains("Collateral: Collateral_Crate_Mech exploded", output);
		Assert.Contains("Boost collected: ", output);
	}

	[Fact]
	public void Job36_TheMiniShootsACrateOpen()
	{
		string output = HostRun.Run(Start + "hold LeftArrow 1\nkey X\nwait 1\nquit\n");
		Assert.Contains("Collateral: Collateral_Crate exploded", output);
	}

	// the boss's defeat ending the level: LevelTests.Job40
	[Fact]
	public void Job41_TheMinisDefeatEndsTheLevel()
	{
		string lose = HostRun.Run(Start + "hold RightArrow 4\nwait 5\nquit\n");
		// The mini's death is logged with worldFloor False, so it is not a fall off the level.
		Assert.Contains("OnDeath(worldFloor: False)", lose);
		Assert.Contains("FlowFacade: [Game] --Defeat--> [Results_Battle]", lose);
	}
}
