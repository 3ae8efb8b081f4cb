using UnityEngine;
using Pooling;

namespace Scenes
{
	// Player-side prefab templates for the pool and game-setup scenes: the mini robots and mechs with their animator,
	// the weapon and its laser, effects, pickups and collateral. Blank placeholder art; the values the scripts read.
	public static class PlayerKit
	{
		public const string PICKED_UP_FX = "PickedUpFX";
		public const string PICK_UP_SOUND = "pick_up2";
		public const string EXPLOSION_SOUND = "explosion";

		/// <summary>
		/// Built on the first read of Controller and then shared by every character template.
		/// </summary>
		static RuntimeAnimatorController _controller;

		// a child at a position relative to its parent
		public static GameObject Child(GameObject parent, string name, Vector3 offset)
		{
			// The offset is added to the parent's current position, e.g. a parent at (1,0,0) with
			// offset (0,0.4,0) gives (1,0.4,0).
			return LevelKit.Node(parent.transform, name, parent.transform.position + offset);
		}

		// a box body centred at centre (relative to the object)
		static PhysicsBody Body(GameObject go, PhysicsBody.EMotionType type, float mass, Vector3 size, Vector3 centre)
		{
			// LevelKit.Body takes size before mass, the reverse of this method's order.
			PhysicsBody body = LevelKit.Body(go, type, size, mass, null);
			// Set after LevelKit.Body, whose BoxCollider this reads.
			go.GetComponent<BoxCollider>().center = centre;
			return body;
		}

		// A mini robot or a mech: Player, physics, moves and animator at the root (origin at its feet), a skinned mesh
		// (its material has the _Whiteout the hit flash sets), two hands; the mech's hands are PlayerHand bodies with
		// trails, and it has a pilot, clutcher meshes and its melee strikes.
		public static GameObject Character(string name, bool isMech, string achievementKey)
		{
			float width = isMech ? 1.4f : 0.5f;
			float height = isMech ? 2.0f : 0.8f;

			GameObject root = PoolBundleBuilder.Template(name);
			root.tag = "Player";
			// A centre at half height puts the origin at the feet: the mech's 2 m box is centred
			// at y = 1.
			Body(root, PhysicsBody.EMotionType.Dynamic, isMech ? 4.0f : 1.0f, new Vector3(width, height, width), new Vector3(0f, height * 0.5f, 0f));

			Player player = root.AddComponent<Player>();
			player.isMech = isMech;
			player.achievementKey = achievementKey;
			player._driveFriction = 5.0f;
			player.maxHealth = isMech ? 2.0f : 3.0f;	// the mini's is forced to 3, the mech's follows the HEALTH upgrade
			// A pooled template named name + "_Explode" has to exist.
			player.explodePrefab = name + "_Explode";

			AnimationController moves = root.AddComponent<AnimationController>();
			moves.moveSpeed = isMech ? 3.0f : 2.5f;
			moves.jumpSpeed = isMech ? 8.0f : 6.0f;
			moves.enemyHeadJumpSpeed = 3.0f;
			root.AddComponent<Animator>().runtimeAnimatorController = Controller;

			Material skin = new Material();
			// Black at first, so nothing flashes until a hit sets it.
			skin.SetColor("_Whiteout", Color.black);
			Child(root, "Mesh", new Vector3(0f, height * 0.5f, 0f)).AddComponent<SkinnedMeshRenderer>().sharedMaterial = skin;

			// Hands sit at half height on the front face, e.g. the mech's at (±0.7, 1.0, 0.7).
			player.leftHand = Hand(root, "LeftHand", new Vector3(-width * 0.5f, height * 0.5f, width * 0.5f), isMech);
			player.rightHand = Hand(root, "RightHand", new Vector3(width * 0.5f, height * 0.5f, width * 0.5f), isMech);

			if (isMech)
			{
				// Read only after Hand has built the Trail child that holds them.
				player.leftHandTrail = player.leftHand.GetComponentInChildren<SimpleTrailRenderer>();
				player.rightHandTrail = player.rightHand.GetComponentInChildren<SimpleTrailRenderer>();
				player.mechPilot = Child(root, "Pilot", new Vector3(0f, height * 0.8f, 0f));
				LevelKit.Placeholder(player.mechPilot);
				player.mechPilotPrefabName = name + "_Pilot";

				// Clutchers go up the back at 0.3, 0.5 and 0.7 of the height: 0.6, 1.0 and 1.4 m
				// at z = -0.7 on the mech.
				player.clutchingJumpers.clutchingMeshes = new MeshRenderer[3];
				for (int i = 0; i < 3; i++)
				{
					player.clutchingJumpers.clutchingMeshes[i] = LevelKit.Placeholder(Child(root, "Clutcher" + i, new Vector3(0f, height * (0.3f + 0.2f * i), -width * 0.5f)));
				}
				// Index 0 holds the 1-strike chain, index 2 the 3-strike chain.
				player.meleeStrikes = new MeleeStrikeInfo[] { Strikes(1), Strikes(2), Strikes(3) };
			}
			return root;
		}

		// A hand: the weapon's attach point; a mech's also hits with a kinematic PlayerHand body 2 m wide.
		static Transform Hand(GameObject root, string name, Vector3 localPosition, bool isMech)
		{
			GameObject hand = Child(root, name, localPosition);
			if (isMech)
			{
				PlayerHand playerHand = hand.AddComponent<PlayerHand>();
				playerHand.player = root.GetComponent<Player>();
				playerHand.body = Body(hand, PhysicsBody.EMotionType.Kinematic, 1.0f, new Vector3(2.0f, 1.2f, 1.0f), Vector3.zero);

				GameObject trail = Child(hand, "Trail", Vector3.zero);
				LevelKit.Placeholder(trail);
				SimpleTrailRenderer renderer = trail.AddComponent<SimpleTrailRenderer>();
				renderer.trackablePoint = hand.transform;
				renderer.material = trail.GetComponent<MeshRenderer>().sharedMaterial;
				// Called only once its point and material are set.
				renderer.SetupTrailRenderer();
			}
			return hand.transform;
		}

		// chain n (GlobalInGameData._pCurrentMeleeChain): n strikes tagged Strike1..n, each hitting in the middle of its swing
		static MeleeStrikeInfo Strikes(int chain)
		{
			MeleeStrikeInfo info = new MeleeStrikeInfo();
			info.moveID = chain;
			info.strikes = new MeleeStrikeInfo.Strike[chain];
			for (int i = 0; i < chain; i++)
			{
				MeleeStrikeInfo.Strike strike = new MeleeStrikeInfo.Strike();
				strike.strikeTagName = "Strike" + (i + 1);
				// Strikes hit during 0.3–0.7 of the swing, and the effects bracket that at
				// 0.2–0.8.
				strike.criticalSectionStart = 0.3f;
				strike.criticalSectionEnd = 0.7f;
				strike.fxStart = 0.2f;
				strike.fxEnd = 0.8f;
				// Strikes 1, 2 and 3 give kickback 3, 4 and 5 and damage 20, 30 and 40.
				strike.kickbackStrength = 3.0f + i;
				strike.damage = 20.0f + 10.0f * i;
				strike.enemyHitIDToUse = i;
				// Hands alternate: strikes 1 and 3 use the left, strike 2 the right.
				strike.usesLeftHandFX = i % 2 == 0;
				strike.usesRightHandFX = i % 2 == 1;
				info.strikes[i] = strike;
			}
			return info;
		}

		// One controller for every character, driven by AnimationController's parameters; the state tags are the ones
		// the moves and sequences wait on (Idle, Run, FireStart, FireMultiple, Strike1..3, Shake).
		static RuntimeAnimatorController Controller
		{
			get
			{
				if (_controller != null)
				{
					return _controller;
				}
				RuntimeAnimatorController controller = new RuntimeAnimatorController("Character");
				controller.State("Idle", "Idle", 1f, true).State("Run", "Run", 0.6f, true).State("Jump", "Jump", 0.5f, true)
					.State("Fall", "Fall", 0.5f, true).State("FireStart", "FireStart", 0.15f, false)
					.State("FireMultiple", "FireMultiple", 0.3f, true).State("Shake", "Shake", 0.5f, false)
					.State("Explode", "Explode", 1f, true);
				controller.Transition(null, "Explode", "Explode").Transition("Explode", "Idle", "!Explode")
					.Transition(null, "Shake", "ShakeOff").ExitTransition("Shake", "Idle", 1f);

				// Only these states lead to Jump or Fall, so a jump cannot start in mid-air.
				string[] ground = { "Idle", "Run", "FireStart", "FireMultiple" };
				// Shake and Explode are not listed, so no strike starts from them.
				foreach (string state in new string[] { "Idle", "Run", "Jump", "Fall", "FireStart", "FireMultiple" })
				{
					controller.Transition(state, "Strike1", "MeleeHeavy");
				}
				foreach (string state in ground)
				{
					controller.Transition(state, "Jump", "Jump").Transition(state, "Fall", "IsFalling");
				}
				controller.Transition("Jump", "Fall", "IsFalling").Transition("Jump", "Idle", "!Jump")
					.Transition("Fall", "Idle", "!IsFalling", "!Jump")
					.Transition("Idle", "FireStart", "IsFiring").Transition("Run", "FireStart", "IsFiring")
					.ExitTransition("FireStart", "FireMultiple", 1f, "IsFiring").Transition("FireStart", "Idle", "!IsFiring")
					.Transition("FireMultiple", "Idle", "!IsFiring")
					.Transition("Idle", "Run", "Run").Transition("Run", "Idle", "!Run");

				// the combo: each strike chains on while the button is held, up to the chain length (parameter Melee)
				for (int i = 1; i <= 3; i++)
				{
					string strike = "Strike" + i;
					controller.State(strike, strike, 0.4f, false);
					if (i < 3)
					{
						// Strike i chains on only while Melee exceeds i, so a 2-strike chain stops
						// after Strike2.
						controller.ExitTransition(strike, "Strike" + (i + 1), 1f, "MeleeHeavy", "Melee > " + i);
					}
					controller.ExitTransition(strike, "Strike1", 1f, "MeleeHeavy").ExitTransition(strike, "Run", 1f, "Run")
						.ExitTransition(strike, "Idle", 1f);
				}
				_controller = controller;
				return controller;
			}
		}

		// The shared gun: a Weapon firing the pooled "Laser".
		public static GameObject Weapon()
		{
			GameObject go = PoolBundleBuilder.Template("TestWeapon");
			Weapon weapon = go.AddComponent<Weapon>();
			weapon.muzzle = Child(go, "Muzzle", new Vector3(0f, 0f, 0.2f)).transform;
			LevelKit.Placeholder(go);
			return go;
		}

		// The shot: a Laser on a weightless dynamic body, drawn as a line from its back to its front.
		public static GameObject Laser()
		{
			GameObject go = PoolBundleBuilder.Template("Laser");
			global::Laser laser = go.AddComponent<global::Laser>();
			laser.rootObject = go;
			laser.speed = 15.0f;
			laser.lifeTime = 0.8f;
			laser._physicsBody = Body(go, PhysicsBody.EMotionType.Dynamic, 0.1f, new Vector3(0.4f, 0.1f, 0.1f), Vector3.zero);
			// With no gravity the shot flies straight, for 15 × 0.8 = 12 m.
			laser._physicsBody._gravityScale = 0f;

			GameObject line = Child(go, "Line", Vector3.zero);
			MeshRenderer renderer = LevelKit.Placeholder(line);
			SimpleLineRenderer lineRenderer = line.AddComponent<SimpleLineRenderer>();
			lineRenderer.lineWidth = 0.1f;
			lineRenderer.material = renderer.sharedMaterial;
			// The line spans -0.2 to 0.2, the 0.4 m length of the body.
			lineRenderer.start = Child(go, "Start", new Vector3(0f, 0f, -0.2f)).transform;
			lineRenderer.end = Child(go, "End", new Vector3(0f, 0f, 0.2f)).transform;
			lineRenderer._pMeshFilter = line.GetComponent<MeshFilter>();
			lineRenderer._pMeshRenderer = renderer;
			laser._lineRenderer = lineRenderer;
			return go;
		}

		// A drawn object; selfFreeing: back to its pool after a second (PickedUpFX), else its user frees it; with
		// soundNames it plays one of them where it first appears (PlaySound).
		public static GameObject Effect(string name, bool selfFreeing, params string[] soundNames)
		{
			GameObject go = PoolBundleBuilder.Template(name);
			LevelKit.Placeholder(go);
			if (selfFreeing)
			{
				go.AddComponent<PickedUpFX>();
			}
			// With no sounds passed, params gives an empty array and no PlaySound is added.
			if (soundNames.Length > 0)
			{
				go.AddComponent<PlaySound>().soundNames = soundNames;
			}
			return go;
		}

		// the location's breakables (names TutorialSpecialAction looks for); the mech's one is name + "_Mech"
		public static string CollateralName(string location)
		{
			// Any other location falls back to Collateral_Crate.
			return location == "CrystalCave" ? "Collateral_Crystal" : location == "MagneticCave" ? "Collateral_Magnetic" : "Collateral_Crate";
		}

		// A breakable crate/crystal: the mech's ones drop a power-up.
		public static GameObject Collateral(string name, bool forMech)
		{
			GameObject go = PoolBundleBuilder.Template(name);
			go.tag = "Collateral";
			float size = forMech ? 1.2f : 0.6f;
			Body(go, PhysicsBody.EMotionType.Dynamic, forMech ? 40.0f : 10.0f, Vector3.one * size, new Vector3(0f, size * 0.5f, 0f));	// heavy: walkers barely push it
			global::Collateral collateral = go.AddComponent<global::Collateral>();
			collateral.explodeFX = PICKED_UP_FX;
			// The mini's collateral drops nothing.
			collateral.dropItem = forMech ? "Mech_Pickup" : string.Empty;
			LevelKit.Placeholder(Child(go, "Mesh", new Vector3(0f, size * 0.5f, 0f)));
			return go;
		}

		// The mech's power-up, a random boost each time it appears. Like the parts it floats where it appears (kinematic:
		// nothing pushes it away; characters pass through it as they take it).
		public static GameObject PowerUp()
		{
			GameObject go = PoolBundleBuilder.Template("Mech_Pickup");
			go.tag = "IgnoreCharacterCollision";
			Body(go, PhysicsBody.EMotionType.Kinematic, 0.5f, Vector3.one * 0.6f, new Vector3(0f, 0.3f, 0f));
			Boost boost = go.AddComponent<Boost>();
			boost.pickedUpFXName = PICKED_UP_FX;
			LevelKit.Placeholder(Child(go, "Mesh", new Vector3(0f, 0.3f, 0f)));
			return go;
		}

		// The mini's part number n ("BodyPart_n"), counted by the parts mission.
		public static GameObject Part(int number)
		{
			GameObject go = PoolBundleBuilder.Template("BodyPart_" + number);
			go.tag = "IgnoreCharacterCollision";
			Body(go, PhysicsBody.EMotionType.Kinematic, 0.5f, Vector3.one * 0.4f, new Vector3(0f, 0.2f, 0f));
			BodyPart part = go.AddComponent<BodyPart>();
			part.partNumber = number;
			part.timeoutDelay = 60.0f;	// placed by the level's spawners: they stay a minute before blinking out
			part.meshFilter = LevelKit.Placeholder(Child(go, "Mesh", new Vector3(0f, 0.2f, 0f))).GetComponent<MeshFilter>();
			// The mission name has to match the one the parts mission counts.
			go.AddComponent<MissionTrigger>().missionName = "PARTS_COLLECTED";
			return go;
		}
	}
}
