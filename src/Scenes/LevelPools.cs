using UnityEngine;

namespace Scenes
{
	// The enemy side of a level pool bundle "LevelPool_<Location>": enemies and bosses (Enemy + behaviours, placeholder
	// art, the enemy animator), their projectiles and effects. Templates are built at the origin;
	// every enemy stands on its origin.
	public static class LevelPools
	{
		// Boss health per ranged upgrade level (the enemy's "difficulty" table, Enemy._pMaxHealth).
		static readonly float[] BossHealth = { 60, 70, 80, 90, 100, 110, 120, 130, 140, 150 };
		/// <summary>
		/// Indexed like BossHealth, ten levels; entry 0 also becomes the starting maxHealth in
		/// NewEnemy.
		/// </summary>
		static readonly float[] MinionHealth = { 10, 10, 10, 20, 20, 20, 30, 30, 30, 40 };

		#region Enemies

		// Walks to the player along the level paths and punches the mech; the mini squashes it.
		public static GameObject Minion(string name)
		{
			// Its half-width of 0.4 plus the mini's 0.25 makes the 0.65 m touch distance set in
			// NewEnemy.
			Enemy enemy = NewEnemy(name, Enemy.ENEMY_TYPE.MINION, new Vector3(0.8f, 1f, 0.8f), MinionHealth, "MINIONS_DEFEATED");
			enemy.gameObject.AddComponent<Behaviour_SeekPlayer>().rubberBand = false;
			enemy.gameObject.AddComponent<AttackBehaviour_Melee>();
			Hands(enemy, 1f);
			return enemy.gameObject;
		}

		// Walks its node chain back and forth (Behaviour_BasicFollower). Not squashable: the behaviour has no squashed or
		// flipped state (OnSquish, OnFlip are BehaviourBase's empty ones), so a squash would count it and leave it walking.
		public static GameObject Patrol(string name)
		{
			Enemy enemy = NewEnemy(name, Enemy.ENEMY_TYPE.MINION, new Vector3(0.8f, 1f, 0.8f), MinionHealth, "MINIONS_DEFEATED");
			enemy.isSquishable = false;
			enemy.gameObject.AddComponent<Behaviour_BasicFollower>();
			return enemy.gameObject;
		}

		// Walks to +x until something frees it (an EnemyKillTrigger at the level's end); not squashable, as the patrol.
		public static GameObject Lemming(string name)
		{
			Enemy enemy = NewEnemy(name, Enemy.ENEMY_TYPE.MINION, new Vector3(0.8f, 1f, 0.8f), MinionHealth, "MINIONS_DEFEATED");
			enemy.isSquishable = false;
			enemy.gameObject.AddComponent<Behaviour_Lemming>();
			return enemy.gameObject;
		}

		// Jumps at the player (AttackBehaviour_Crab): clutches the mech, dies with DeathBehaviour_Crab.
		public static GameObject Jumper(string name)
		{
			// Smaller and faster than a minion (2.5 against NewEnemy's 2), on the minion health
			// table.
			Enemy enemy = NewEnemy(name, Enemy.ENEMY_TYPE.JUMPER, new Vector3(0.7f, 0.7f, 0.7f), MinionHealth, "JUMPERS_DEFEATED");
			enemy.moveSpeed = 2.5f;
			enemy.gameObject.AddComponent<Behaviour_SeekPlayer>();
			enemy.gameObject.AddComponent<AttackBehaviour_Crab>();
			enemy.gameObject.AddComponent<DeathBehaviour_Crab>();
			return enemy.gameObject;
		}

		// Ranged: roams, tells, fires a fan of "ScorpionProjectile"s (mech only).
		public static GameObject Scorpion(string name)
		{
			Enemy enemy = RangedEnemy(name);
			Behaviour_Scorpion scorpion = enemy.gameObject.AddComponent<Behaviour_Scorpion>();
			scorpion.timeBetweenTells = 5f;
			scorpion.projectileSpawnPoint = LevelKit.Node(enemy.transform, "ProjectileSpawnPoint", new Vector3(0f, 1.2f, 0.6f)).transform;
			enemy.gameObject.AddComponent<AttackBehaviour_Melee>();
			Hands(enemy, 1.2f);
			return enemy.gameObject;
		}

		// Scorpion and the lava trap nearest the player (named LevelRigSetup objects), one trap in each roam (its own timings).
		public static GameObject Hydra(string name, params string[] traps)
		{
			Enemy enemy = RangedEnemy(name);
			Behaviour_Hydra hydra = enemy.gameObject.AddComponent<Behaviour_Hydra>();
			hydra.projectileSpawnPoint = LevelKit.Node(enemy.transform, "ProjectileSpawnPoint", new Vector3(0f, 1.2f, 0.6f)).transform;
			// These names must match anchors made by LevelScenes' LavaTraps, since the traps are
			// looked up as named LevelRigSetup objects.
			hydra.environmentalTraps = traps;
			enemy.gameObject.AddComponent<AttackBehaviour_Melee>();
			Hands(enemy, 1.2f);
			return enemy.gameObject;
		}

		/// <summary>
		/// Ranged enemies keep the MINION type and mission but take the boss health table, with a
		/// life bar 2 above their origin.
		/// </summary>
		static Enemy RangedEnemy(string name)
		{
			Enemy enemy = NewEnemy(name, Enemy.ENEMY_TYPE.MINION, new Vector3(1.2f, 1.5f, 1.2f), BossHealth, "MINIONS_DEFEATED");
			enemy.isSquishable = false;
			// Squared: the mech is attacked from 1.7 m to 2 m (2.89 = 1.7², 4 = 2²), farther than
			// a minion's 1.2 m to 1.6 m.
			enemy.minAttackDistanceMech = 2.89f;
			enemy.maxAttackDistanceMech = 4f;
			LifeBar(enemy, 2f);
			return enemy;
		}

		#endregion
		#region Bosses

		public static GameObject JawBeast()
		{
			Enemy boss = Boss("Jaw_Beast", "JAW");
			Behaviour_JawBeast jaw = boss.gameObject.AddComponent<Behaviour_JawBeast>();
			jaw.handTransform = LevelKit.Node(boss.transform, "Hand", new Vector3(0.8f, 2f, 0.5f)).transform;
			AddBossParts(boss);
			return boss.gameObject;
		}

		public static GameObject SplitterBeast()
		{
			Enemy boss = Boss("Splitter_Beast", "SPLITTER");
			Behaviour_SplitterBeast splitter = boss.gameObject.AddComponent<Behaviour_SplitterBeast>();
			splitter.numBarrelsTillDropDown = 2;
			splitter.delayBetweenHazardLaunch = 3f;
			splitter.delayBeforeJumpBackUp = 12f;
			AddBossParts(boss);
			return boss.gameObject;
		}

		public static GameObject TunnelBeast()
		{
			Enemy boss = Boss("Tunnel_Beast", "TUNNEL");
			boss.gameObject.AddComponent<Behaviour_TunnelBeast>();
			AddBossParts(boss);
			return boss.gameObject;
		}

		public static GameObject CrystalBeast()
		{
			Enemy boss = Boss("Crystal_Beast", "CRYSTAL");
			Behaviour_CrystalBeast crystal = boss.gameObject.AddComponent<Behaviour_CrystalBeast>();
			crystal.handTransform = LevelKit.Node(boss.transform, "Hand", new Vector3(0.8f, 2f, 0.5f)).transform;
			crystal.rightFoot = LevelKit.Node(boss.transform, "RightFoot", new Vector3(0.5f, 0f, 0.3f)).transform;
			crystal.meleeStateDuration = 8f;
			// Read after Boss added the BossCameraController, so GetComponent finds it.
			crystal.bossCamRef = boss.GetComponent<BossCameraController>();
			AddBossParts(boss);
			return boss.gameObject;
		}

		public static GameObject Queen()
		{
			Enemy boss = Boss("Queen", "QUEEN");
			Behaviour_Queen queen = boss.gameObject.AddComponent<Behaviour_Queen>();
			queen.projectileSpawnPoint = LevelKit.Node(boss.transform, "ProjectileSpawnPoint", new Vector3(0f, 1.5f, 0.8f)).transform;
			queen.handTransform = LevelKit.Node(boss.transform, "Hand", new Vector3(0f, 0.5f, 0.5f)).transform;
			queen.playerTransitionSlerpCenter = new Vector3(0f, 3f, 0f);
			AddBossParts(boss);
			return boss.gameObject;
		}

		// A boss: not squashable, its death clears the stage; health carried by GameFlow (Enemy.OnEnable).
		static Enemy Boss(string name, string achievementKey)
		{
			Enemy boss = NewEnemy(name, Enemy.ENEMY_TYPE.BOSS, new Vector3(2f, 2f, 2f), BossHealth, "BOSSES_DEFEATED");
			boss.achievementKey = achievementKey;
			boss.isSquishable = false;
			boss.deathResultsInStageClear = true;
			// Squared: the mech is attacked from 2 m to 2.5 m, and too near means within 0.5 m.
			boss.minAttackDistanceMech = 4f;
			boss.maxAttackDistanceMech = 6.25f;
			boss.tooNearDistance = 0.25f;
			boss.GetComponent<PhysicsBody>()._mass = 5f;
			LifeBar(boss, 2.6f);

			// Rocka's entry is 1.2 and the others 1; on the first level's 60 health, 1.2 gives 72.
			HealthMultiplierOnStoryCharacter multiplier = boss.gameObject.AddComponent<HealthMultiplierOnStoryCharacter>();
			multiplier.healthData = new HealthMultiplierOnStoryCharacter.HealthMultiplierData[]
			{
				Multiplier("Furno", 1f), Multiplier("Evo", 1f), Multiplier("Rocka", 1.2f)
			};

			BossCameraController bossCamera = boss.gameObject.AddComponent<BossCameraController>();
			bossCamera.bossTransform = boss.transform;
			bossCamera._shouldUseDynamicCam = true;
			return boss;
		}

		// Added after the boss behaviour, so that Enemy finds that behaviour first.
		static void AddBossParts(Enemy boss)
		{
			boss.gameObject.AddComponent<AttackBehaviour_Melee>();
			Hands(boss, 2f);
		}

		static HealthMultiplierOnStoryCharacter.HealthMultiplierData Multiplier(string character, float value)
		{
			HealthMultiplierOnStoryCharacter.HealthMultiplierData data = new HealthMultiplierOnStoryCharacter.HealthMultiplierData();
			data.characterName = character;
			data.healthMultiplier = value;
			return data;
		}

		#endregion
		#region Projectiles, effects, eggs

		// Thrown in an arc by the Jaw Beast (moved by its transform, no body).
		public static GameObject JawBeastProjectile()
		{
			GameObject go = PoolBundleBuilder.Template("Jawbeast Projectile");
			go.AddComponent<JawBeastProjectile>();
			LevelKit.Placeholder(go);
			return go;
		}

		// A barrel that rolls to the player. The Scorpion's, Hydra's and Queen's shots ("ScorpionProjectile") are the same
		// rolling hazard: the first commit has no script of their own.
		public static GameObject RollingProjectile(string name, string hitFX)
		{
			GameObject go = PoolBundleBuilder.Template(name);
			LevelKit.Dynamic(go, new Vector3(0.6f, 0.6f, 0.6f), 1f);
			SplitterBeastProjectile projectile = go.AddComponent<SplitterBeastProjectile>();
			projectile.hitFX = hitFX;
			LevelKit.Placeholder(go);
			return go;
		}

		// Dropped by the Queen: hatches bursts of jumpers while the mech is out.
		public static GameObject QueenEgg(string name, string jumper)
		{
			GameObject go = PoolBundleBuilder.Template(name);
			LevelKit.Dynamic(go, new Vector3(0.8f, 1f, 0.8f), 1f);
			QueenEgg egg = go.AddComponent<QueenEgg>();
			egg.spawnLoc = LevelKit.Node(go.transform, "SpawnLoc", new Vector3(0f, 1.2f, 0f)).transform;
			// The egg has one choice: the named jumper, weight 1 of 1.
			egg.enemiesToSpawn = new string[] { jumper };
			egg.weights = new float[] { 1f };
			egg.skinnedMeshRenderer = Skin(go.transform);

			RuntimeAnimatorController controller = new RuntimeAnimatorController("Queen_Egg");
			// Spawning loops while IsSpawning holds and falls back to Idle when it clears.
			controller.State("Idle", "Idle", 1f, true).State("Spawning", "Spawning", 0.5f, true)
				.Transition("Idle", "Spawning", "IsSpawning").Transition("Spawning", "Idle", "!IsSpawning");
			go.AddComponent<Animator>().runtimeAnimatorController = controller;
			return go;
		}

		#endregion
		#region Parts

		// An Enemy (tag "Enemy") with its dynamic body, animator, placeholder skin and mission trigger; behaviours come next.
		static Enemy NewEnemy(string name, Enemy.ENEMY_TYPE type, Vector3 size, float[] health, string mission)
		{
			GameObject go = PoolBundleBuilder.Template(name);
			go.tag = "Enemy";
			LevelKit.Dynamic(go, size, 1f);	// the mini's: crates let enemies through, and a walker must not shove a player
			go.AddComponent<Animator>().runtimeAnimatorController = EnemyAnimator();
			Skin(go.transform);

			Enemy enemy = go.AddComponent<Enemy>();
			enemy.enemyType = type;
			// Entry 0 is the health before any upgrade level is applied; an empty table would
			// throw here.
			enemy.maxHealth = health[0];
			enemy.maxHealthPerPlayerRangedLevel = health;
			enemy.maxHealthPerPlayerRangedLevelBattleMode = health;
			enemy.moveSpeed = 2f;
			enemy._driveFriction = 1f;	// the ground friction that turns the drive velocity into motion
			// distances are compared with squared distances: at the mini only in touch (a minion's and the mini's half-widths
			// make 0.65 m; touch damage), within hand reach of the mech
			enemy.minAttackDistance = 0.4225f;
			enemy.maxAttackDistance = 1f;
			// Squared: the mech is attacked from 1.2 m to 1.6 m; too near is 0.1 m, escaped beyond
			// 3 m.
			enemy.minAttackDistanceMech = 1.44f;
			enemy.maxAttackDistanceMech = 2.56f;
			enemy.tooNearDistance = 0.01f;
			enemy.escapedPlayerDistance = 9f;
			enemy.meleeActiveStartTime = 0.4f;
			enemy.meleeActiveEndTime = 0.7f;
			// Aim target at half the body height: 0.5 for a minion, 1 for a boss.
			enemy.aimTarget = LevelKit.Node(go.transform, "AimTarget", new Vector3(0f, 0.5f * size.y, 0f)).transform;

			go.AddComponent<MissionTrigger>().missionName = mission;
			// Bosses leave no "Minion_Destroyed"; each level pool adds that effect in MiniEnemies.
			if (type != Enemy.ENEMY_TYPE.BOSS)
			{
				enemy.destroyedPrefabName = "Minion_Destroyed";
			}
			return enemy;
		}

		// Two hand bodies in front (PlayerHand): the attack behaviour hurts the mech through them.
		static void Hands(Enemy enemy, float height)
		{
			// Needs a BoxCollider on the enemy. Reach puts the hands past the front face: depth
			// 0.8 gives 0.75, 1.2 gives 0.95, a boss's 2 gives 1.35.
			float reach = 0.5f * enemy.GetComponent<BoxCollider>().size.z + 0.35f;
			foreach (float side in new float[] { -0.4f, 0.4f })
			{
				// Hands at x ±0.4 and 0.6 of the height given: 0.6 for a minion, 1.2 for a boss.
				GameObject hand = LevelKit.Node(enemy.transform, side < 0f ? "HandL" : "HandR", new Vector3(side, 0.6f * height, reach));
				PlayerHand playerHand = hand.AddComponent<PlayerHand>();
				playerHand.enemy = enemy;
				playerHand.body = LevelKit.Body(hand, PhysicsBody.EMotionType.Kinematic, new Vector3(0.5f, 0.5f, 0.5f), 1f, null);
			}
		}

		static void LifeBar(Enemy enemy, float height)
		{
			GameObject go = LevelKit.Node(enemy.transform, "Lifebar", new Vector3(0f, height, 0f));
			Lifebar lifebar = go.AddComponent<Lifebar>();
			GameObject bar = LevelKit.Node(go.transform, "Bar", new Vector3(0f, height, 0f));
			LevelKit.Placeholder(bar);
			lifebar.bar = bar.transform;
			enemy.lifeBar = lifebar;
		}

		static SkinnedMeshRenderer Skin(Transform parent)
		{
			GameObject go = LevelKit.Node(parent, "Mesh", Vector3.zero);
			SkinnedMeshRenderer skin = go.AddComponent<SkinnedMeshRenderer>();
			skin.sharedMesh = new Mesh();
			skin.sharedMaterial = new Material();
			return skin;
		}

		// The states and tags the enemy code waits on, driven by the parameters Enemy and the behaviours set.
		static RuntimeAnimatorController EnemyAnimator()
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController("Enemy");
			controller.State("Idle", "Idle", 1f, true).State("Run", "Run", 0.6f, true).State("Jump", "Jump", 0.5f, false)
				.State("Fall", "Fall", 0.5f, true).State("MeleeLight", "MeleeLight", 1f, true).State("Throw", "Throw", 0.5f, true)
				.State("Stomp", "Stomp", 1f, true).State("Tell", "Tell", 1f, true).State("Fly", "Fly", 0.8f, true)
				.State("Hit", "Hit", 0.3f, false).State("HitComplete", "HitComplete", 0.1f, false)
				.State("Squashed", "Squashed", 1f, false).State("Flip", "Flip", 1f, false);

			controller.Transition(null, "Squashed", "IsSquashed").Transition("Squashed", "Idle", "!IsSquashed");
			controller.Transition(null, "Flip", "Flip").Transition("Flip", "Idle", "!Flip");
			// Hit leaves by exit time through HitComplete to Idle, not by a parameter.
			controller.Transition(null, "Hit", "TriggerHit").ExitTransition("Hit", "HitComplete", 1f).ExitTransition("HitComplete", "Idle", 1f);

			// from the ground states into the actions, and back when their parameter drops
			string[] actions = { "Jump", "Jump", "Fall", "IsFalling", "MeleeLight", "MeleeLight", "Throw", "IsThrowing",
				"Stomp", "IsStomping", "Tell", "Tell", "Fly", "IsFlying" };
			foreach (string ground in new string[] { "Idle", "Run" })
			{
				for (int i = 0; i < actions.Length; i += 2)
				{
					controller.Transition(ground, actions[i], actions[i + 1]);
				}
			}
			// Starts at 2: Jump leaves by its own transitions below (to Fall, or to Idle on
			// !Jump).
			for (int i = 2; i < actions.Length; i += 2)
			{
				controller.Transition(actions[i], "Idle", "!" + actions[i + 1]);
			}
			controller.Transition("Jump", "Fall", "IsFalling").Transition("Jump", "Idle", "!Jump");
			controller.Transition("Idle", "Run", "Run").Transition("Run", "Idle", "!Run");
			return controller;
		}

		#endregion
	}
}
