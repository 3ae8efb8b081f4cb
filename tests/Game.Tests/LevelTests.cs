using System.Collections.Generic;
using Xunit;

// The enemy side of a level: waves, paths, ranged enemies, bosses, camera, missions, dressing and developer checks.
// DevScreen's "Play selected" starts Furno in BuildSite (battle mode); the other locations come through the story.
public class LevelTests
{
	const string DevStart = "tap DevScreen/StartDebug\nwait 9\n";
	static readonly string CollectParts = PlayerTests.CollectParts;

	// The patrol (Behaviour_BasicFollower: no squashed state) is not squashable: landing on it hurts the mini. The first
	// two minions shot, a patrol comes from the right (the two shot count 2).
	[Fact]
	public void Job32_ThePatrolHurtsTheMiniThatJumpsOnItAndStaysStanding()
	{
		string output = HostRun.Run(PlayerTests.ShootTheFirstMinions + "wait 8.9\nshow\nkey Space\nhold RightArrow 1\nshow\nquit\n");
		// Slot 3 is health: the mini starts with 3.
		Assert.Equal(3f, At(Shown(output, 1), "mini Furno")[0][3]);
		Assert.True(At(Shown(output, 2), "mini Furno")[0][3] < 3f);
		Assert.NotEmpty(At(Shown(output, 2), "enemy Minion_Patrol"));
		Assert.Contains("MissionSystem: MINIONS_DEFEATED 2/", output);
		Assert.DoesNotContain("MissionSystem: MINIONS_DEFEATED 3/", output);
	}

	[Fact]
	public void Job37_WavesComeInThePlaneOfThePlayerAndTheBossWaitsBehind()
	{
		string output = HostRun.Run(DevStart + "show\n" + CollectParts + "wait 4\nshow\nquit\n");
		string mini = Shown(output, 1);
		List<float[]> minions = At(mini, "enemy Minion");
		Assert.InRange(minions.Count, 1, 2);	// two at a time
		Assert.All(minions, p => Assert.Equal(0f, p[2]));
		Assert.Empty(At(mini, "enemy Jumper"));
		// Slots 0 to 2 are x, y and z. The boss waits at z 8, behind the mini's plane at z 0.
		Assert.Equal(new float[] { 0f, 3f, 8f }, At(mini, "enemy Jaw_Beast \\(boss\\)")[0][0..3]);

		string mech = Shown(output, 2);
		Assert.Contains("mech JetMachine (playing)", mech);
		Assert.NotEmpty(At(mech, "enemy Jumper"));
		// z 4 is the mech's plane.
		Assert.All(At(mech, "enemy Jumper"), p => Assert.Equal(4f, p[2]));
	}

	// The seekers come along the level paths from both ends: each is 2 m nearer the mini 2 s later, or at it. One at the
	// mini stops there to attack (Behaviour_SeekPlayer: within minAttackDistance): the standing mini is hurt by its
	// touch and keeps its place, not shoved along by it. One that comes slowly (the first story level's, slowed by the
	// patrol near it: Enemy.UpdateKnowledge) stops in touch too, not short of it.
	[Fact]
	public void Job38_SeekersWalkTheLevelPathsToTheMiniAndHurtIt()
	{
		string output = HostRun.Run(DevStart + "show\nwait 2\nshow\nwait 1\nshow\nquit\n");
		// The lookahead keeps Minion_Patrol, Minion_Lemming and other longer Minion names out.
		List<float[]> before = At(Shown(output, 1), "enemy Minion(?= at)"), after = At(Shown(output, 2), "enemy Minion(?= at)");
		float[] mini = At(Shown(output, 2), "mini Furno")[0];
		Assert.Equal(2, before.Count);
		for (int i = 0; i < before.Count; i++)
		{
			// The distance must shrink by more than 2 m, or fall under 1 m. A seeker 7 m away must
			// be under 5 m; one 2.5 m away must be under 1 m.
			Assert.True(System.Math.Abs(after[i][0] - mini[0]) < System.Math.Max(1f, System.Math.Abs(before[i][0] - mini[0]) - 2f), "seeker " + i);
		}
		Assert.True(mini[3] < 3f);
		// Compared to one decimal place: the hurt mini was not pushed between the first and third
		// show.
		Assert.Equal(At(Shown(output, 1), "mini Furno")[0][0], At(Shown(output, 3), "mini Furno")[0][0], 1);
		// A minion within 1 m whose x has not changed since the second show has stopped there to
		// attack.
		Assert.Contains(At(Shown(output, 3), "enemy Minion(?= at)"), p => System.Math.Abs(p[0] - mini[0]) < 1f && after.Exists(q => q[0] == p[0]));

		output = HostRun.Run(HudTests.FirstStoryLevel + "key X\nwait 1\ntap HUD/instructionBar/btnContainer/acceptBtn\nwait 4\n"
			+ "hold LeftArrow 2\nhold X 2\nwait 9\nshow\nquit\n");
		mini = At(Shown(output, 1), "mini Furno")[0];
		Assert.True(mini[3] < 3f);
		Assert.Contains(At(Shown(output, 1), "enemy Minion(?= at)"), p => System.Math.Abs(p[0] - mini[0]) < 0.65f);
	}

	[Fact]
	public void Job39_TheScorpionComesForTheMechAndHurtsIt()
	{
		string saves;
		string output = HostRun.Run(Story(1, 2, out saves) + "wait 12\n" + CollectParts + "show\nwait 4\nshow\nquit\n", saves);	// mech health 4
		string start = Shown(output, 1), later = Shown(output, 2);
		// No scorpion appears in the mini's part of the level, only once the mech comes.
		Assert.DoesNotContain("enemy Scorpion", output.Substring(0, output.IndexOf("--Win--> [MiniToMech]")));
		float[] scorpion = At(start, "enemy Scorpion")[0];
		Assert.Equal(4f, scorpion[2]);
		Assert.Contains("Starting Roam", output);
		float mech = At(start, "mech StealthMachine")[0][0];
		// The scorpion must be at least 1 m nearer the mech after 4 s.
		Assert.True(System.Math.Abs(At(later, "enemy Scorpion")[0][0] - mech) < System.Math.Abs(scorpion[0] - mech) - 1f);
		Assert.True(At(later, "mech StealthMachine")[0][3] < At(start, "mech StealthMachine")[0][3]);

		// the Hydra's lava vent (LavaHazard) burns only while it flows: the mech that steps on it after the flow is not hurt
		output = HostRun.Run(Story(3, 2, out saves) + "wait 12\n" + CollectParts + "hold LeftArrow 2\nwait 2.2\nhold LeftArrow 1\nshow\nquit\n", saves);
		float[] onVent = At(Shown(output, 1), "mech JetMachine")[0];
		// An x under -4.5 is on the vent. Health 4 is the full health of HEALTH level 2.
		Assert.True(onVent[0] < -4.5f && onVent[3] == 4f);
	}

	[Fact]
	public void Job40_TheJawBeastThrowsFromBehindJumpsDownAndTheBossesAreBeaten()
	{
		string output = HostRun.Run(DevStart + CollectParts + "show\nhold X 8\nshow\nhold X 8\nquit\n");
		Assert.Equal(new float[] { 0f, 3f, 8f }, At(Shown(output, 1), "enemy Jaw_Beast \\(boss\\)")[0][0..3]);
		Assert.Equal(4f, At(Shown(output, 2), "enemy Jaw_Beast \\(boss\\)")[0][2]);	// jumped down to the mech
		Assert.Contains("MissionSystem: BOSSES_DEFEATED 1/", output);
		Assert.Contains("FlowFacade: [Game_Mech] --Win--> [Results_Battle]", output);
		Assert.DoesNotContain("rate-the-app", output);	// Game.OnWin asks only after the story's Splitter Beast win (job 23)
		Assert.DoesNotContain("has no knowledge of item:  was", output);	// a boss without a destroyed prefab asks for none
		Assert.DoesNotContain("Exception", output);

		// the Queen's egg lands on the mech's head and hatches there: the mech stays on its ground and beats her
		string queen = HostRun.Run("drag DevScreen/locations 0 -300\ntap DevScreen/StartDebug\nwait 4\ntap DebugLayer/AllPartsCollected\nwait 6\n"
			+ Repeat("key LeftArrow\nhold X 2\nkey RightArrow\nhold X 2\n", 4) + "wait 1\nquit\n");
		// The drag scrolls the location list so StartDebug plays QueensLair, as the next line
		// checks.
		Assert.Contains("Playing [Furno] in [QueensLair]", queen);
		Assert.DoesNotContain("OnDeath", queen);
		Assert.Contains("FlowFacade: [Game_Mech] --Win--> [Results_Battle]", queen);

		// her blow that beats a mech of 2 health frees her (AttackBehaviour_Melee): she comes back with the health she had
		string beaten = HostRun.Run("drag DevScreen/locations 0 -300\ntap DevScreen/StartDebug\nwait 4\ntap DebugLayer/AllPartsCollected\nwait 6\n"
			+ Repeat("key LeftArrow\nhold X 1\nkey RightArrow\nwait 1\n", 10) + "show\nquit\n", Saves("pointsandupgrades", Points(0, health: 1)));
		Assert.Contains("FlowFacade: [Game_Mech] --Defeat--> [MechToMini]", beaten);
		Assert.Contains("mini Furno (playing)", Shown(beaten, 1));
		float[] back = At(Shown(beaten, 1), "enemy Queen \\(boss\\)")[0];
		Assert.True(back[2] > 7f && back[3] == 20f);	// behind, at her background point
		List<float[]> jumpers = At(Shown(beaten, 1), "enemy Jumper");	// put back at their spawn points (Enemy.ResetToSpawnLocation)
		Assert.NotEmpty(jumpers);
		Assert.All(jumpers, p => Assert.Equal(4f, p[2]));	// the egg's hatchlings too (QueenEgg sets theirs), not on the mini's plane
	}

	[Fact]
	public void Job42_TheCameraFollowsTheMiniThenTheMechOnItsPlane()
	{
		string output = HostRun.Run(DevStart + "show\nkey X\nhold LeftArrow 1\nwait 1\nshow\n" + CollectParts + "show\nquit\n");
		float[] first = At(Shown(output, 1), "camera")[0], moved = At(Shown(output, 2), "camera")[0];
		Assert.Equal(-8f, first[2], 1);	// in front of the mini's plane (z 0)
		Assert.True(moved[0] < first[0] - 1f);
		Assert.Equal(At(Shown(output, 2), "mini Furno")[0][0], moved[0], 1);
		string mech = Shown(output, 3);
		Assert.Contains("mech JetMachine (playing)", mech);
		Assert.InRange(At(mech, "camera")[0][2], -7.5f, -1f);	// in front of the mech's plane (z 4), the boss camera zoomed in
		Assert.Equal(At(mech, "mech JetMachine")[0][0], At(mech, "camera")[0][0], 1);
	}

	[Fact]
	public void Job45_AStoryWinCountsTheMissionsAndTheMachineAgainstBossStat()
	{
		string saves;
		string output = HostRun.Run(Story(2, 0, out saves) + "wait 12\nshow\n" + CollectParts + "hold X 6\nhold RightArrow 1\nhold X 6\nquit\n", saves);	// MagneticCave
		// 72 is 60 times the multiplier of 1.2.
		Assert.Contains("enemy Tunnel_Beast (boss) at (0, 3, 8) health 72/72", Shown(output, 1));	// Rocka's story multiplier 1.2
		Assert.Contains("MissionSystem: PARTS_COLLECTED 3/", output);
		Assert.Contains("MissionSystem: BOSSES_DEFEATED 1/", output);
		Assert.Contains("Statistics: ST_CRAWLER_TUNNEL = 1", output);
	}

	// The city's dressing runs by itself: the sky lit from the camera (ApplyMaterialBasedLighting); lightning in a frame
	// now and then (randomLightning: one in twenty), each strike in its fade's full colour (SelfFadeOnRendererEnable).
	// PhysShadow, DisableOnIOS and MetroScreenSizeHandler are empty in the first commit: nothing of theirs runs.
	[Fact]
	public void Job46_TheCityStormRunsByItself()
	{
		string saves;
		// 150 shows 0.02 s apart give 3 s of frames, enough to catch lightning that strikes one
		// frame in twenty.
		string output = HostRun.Run(Story(1, 0, out saves) + "wait 8\n" + Repeat("wait 0.02\nshow\n", 150) + "quit\n", saves);
		Assert.Contains("level: CityStreets", Shown(output, 1));
		Assert.Contains("  Sky lit from (", Shown(output, 1));
		Assert.DoesNotContain("  Sky lit from (0, 0, 0)", Shown(output, 1));
		Assert.Matches(@"  lightning at \([^\n]*\) colour \(0.8, 0.9, 1\)", output);
		Assert.DoesNotContain("colour (1, 1, 1)", output);
		// EnemyKillTrigger: the end walls free the enemies that reach them. A lemming that appears at the right end is freed
		// at once; without the trigger it would stand at the right wall (x 11.6) for good.
		Assert.Contains(At(Shown(output, 50), "enemy Minion_Lemming"), p => p[0] > 11f);
		// Show 150 comes 2 s after show 50; by then no lemming may be left past x 11.
		Assert.DoesNotContain(At(Shown(output, 150), "enemy Minion_Lemming"), p => p[0] > 11f);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void Job47_TheDeveloperChecksRunInTheQueensLair()
	{
		string saves;
		string output = HostRun.Run(Story(4, 0, out saves) + "wait 8\ntap DebugLayer/AllPartsCollected\nwait 16\nshow\nquit\n", saves);
		Assert.Contains("[PhysicsTest.TestTransforms] SceneToPhysicsPoint x 1000", output);
		Assert.Contains("[PhysicsTest.TestTransforms] PhysicsToSceneDirection x 1000", output);
		Assert.Contains("enemy Queen (boss)", Shown(output, 1));
		// Slot 0 is x, compared to one decimal place.
		Assert.Equal(0f, At(Shown(output, 1), "mech StealthMachine")[0][0], 1);	// idle: a jumper pushing an egg into it doesn't shove it (job 38)
		Assert.DoesNotContain("Exception", output);
	}
}
