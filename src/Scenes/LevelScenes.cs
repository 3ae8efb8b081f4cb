using System.Collections.Generic;
using UnityEngine;
using Pooling;
using Spawning;

namespace Scenes
{
	// The location scenes of levels.json (loaded non-additively before their "<Location>_DefaultGame"): two physics
	// planes (mini in front at z 0, mech behind at z MechZ) with ground split into path nodes, the game camera, the
	// player markers, the boss anchors (LevelRigSetup), hazards, dressing, the level pool and its spawners. The game
	// setup starts the level (Game.onGameSceneInitiliase): "Initialise" to "LevelRig", "BeginSpawning" to the spawners.
	public static class LevelScenes
	{
		/// <summary>
		/// Z of the mech plane. Spawner adds a world's z to its points, so points meant at a given
		/// mech depth subtract this (Boss, DevChecks).
		/// </summary>
		public const float MechZ = 4f;
		const float BackZ = 8f;
		const float Gravity = 20f;
		/// <summary>
		/// Width of each ground node: ground from -12 to 12 is 16 nodes.
		/// </summary>
		const float NodeWidth = 1.5f;

		public static void Register()
		{
			Application.RegisterLevel("BuildSite", BuildSite);
			Application.RegisterLevel("CityStreets", CityStreets);
			Application.RegisterLevel("MagneticCave", MagneticCave);
			Application.RegisterLevel("CrystalCave", CrystalCave);
			Application.RegisterLevel("QueensLair", QueensLair);
		}

		#region Locations

		static void BuildSite()
		{
			Level level = new Level();
			level.Ground(level.mini, -12f, 12f);
			// A platform from x 6 to 9 with its top at 2.5; no ground node shares that height, so
			// the two links below are its only paths.
			PathNode platform = level.Node(level.mini, LevelKit.StaticBox(null, "Platform", level.mini, new Vector3(7.5f, 2.25f, 0f), new Vector3(3f, 0.5f, 2f)));
			// Jump up from the ground node under x 4.5, then fall to the one under x 9.5. NodeAt
			// returns null off the ground, and Link would then throw.
			level.Link(level.mini, level.NodeAt(level.mini, 4.5f), platform, new Vector3(4.8f, 0f, 0f), new Vector3(6.5f, 2.5f, 0f), true, false);
			level.Link(level.mini, platform, level.NodeAt(level.mini, 9.5f), new Vector3(9f, 2.5f, 0f), new Vector3(9.5f, 0f, 0f), false, true);
			level.Ground(level.mech, -12f, 12f);
			level.Walls(false);

			level.MiniEnemies(LevelPools.Minion("Minion"), LevelPools.Patrol("Minion_Patrol"));
			level.Collateral("Collateral_Crate");
			level.Jumpers();
			level.BossPoints("Boss_BackgroundPoint", "Boss_LevelPoint");
			level.Boss(LevelPools.JawBeast(), "Boss_BackgroundPoint");
			level.Add(LevelPools.JawBeastProjectile(), 4);
			level.Add(PlayerKit.Effect("Jawbeast Projectile Explode", true, PlayerKit.EXPLOSION_SOUND), 4);
			level.Finish("LevelPool_BuildSite");
		}

		static void CityStreets()
		{
			Level level = new Level();
			level.Ground(level.mini, -12f, 12f);
			level.Ground(level.mech, -12f, 12f);
			level.Walls(true);

			level.MiniEnemies(LevelPools.Lemming("Minion_Lemming"), LevelPools.Minion("Minion"));
			level.Collateral("Collateral_Crate");
			level.Jumpers();
			level.Ranged(LevelPools.Scorpion("Scorpion"));
			level.Anchor("Boss_BackPos", new Vector3(0f, 3f, BackZ));
			level.Anchor("Boss_ProjectileSpawnPoint", new Vector3(0f, 3f, MechZ));
			level.Anchor("Boss_JumpToPosition", new Vector3(6f, 0.1f, MechZ));
			level.Boss(LevelPools.SplitterBeast(), "Boss_BackPos");
			level.Add(LevelPools.RollingProjectile("Splitter Projectile", "Splitter Projectile Explode"), 4);
			level.Add(PlayerKit.Effect("Splitter Projectile Explode", true, PlayerKit.EXPLOSION_SOUND), 4);
			level.Lightning();
			level.Finish("LevelPool_CityStreets");
		}

		static void MagneticCave()
		{
			Level level = new Level();
			level.Ground(level.mini, -12f, 12f);
			// The mech ground from -6 to 6 is left for UnstableFloors, which adds the path nodes
			// there.
			level.Ground(level.mech, -12f, -6f);
			level.UnstableFloors(-6f, 6f);
			level.Ground(level.mech, 6f, 12f);
			level.Walls(false);

			level.MiniEnemies(LevelPools.Minion("Minion"), LevelPools.Patrol("Minion_Patrol"));
			level.Collateral("Collateral_Magnetic");
			level.Jumpers();
			level.Anchor("BossAttachPoint", new Vector3(0f, 3f, BackZ));
			level.Boss(LevelPools.TunnelBeast(), "BossAttachPoint");
			level.Finish("LevelPool_MagneticCave");
		}

		static void CrystalCave()
		{
			Level level = new Level();
			level.Ground(level.mini, -12f, 12f);
			level.Ground(level.mech, -12f, 12f);
			level.Walls(false);

			level.MiniEnemies(LevelPools.Minion("Minion"), LevelPools.Patrol("Minion_Patrol"));
			level.Collateral("Collateral_Crystal");
			level.Jumpers();
			level.LavaTraps("LavaTrap1", "LavaTrap2", "LavaTrap3");
			level.Ranged(LevelPools.Hydra("Hydra", "LavaTrap1", "LavaTrap2", "LavaTrap3"));
			level.Anchor("Boss_BackPoint1", new Vector3(0f, 3f, MechZ));
			level.Anchor("Boss_BackPoint2", new Vector3(-6f, 3f, MechZ));
			level.Anchor("Boss_BackPoint3", new Vector3(6f, 3f, MechZ));
			level.DropCrystals(6);
			level.Boss(LevelPools.CrystalBeast(), "Boss_BackPoint1");
			level.Finish("LevelPool_CrystalCaves");
		}

		static void QueensLair()
		{
			Level level = new Level();
			level.Ground(level.mini, -12f, 12f);
			level.Ground(level.mech, -12f, 12f);
			level.Walls(false);

			level.MiniEnemies(LevelPools.Minion("Minion"), LevelPools.Patrol("Minion_Patrol"));
			level.Collateral("Collateral_Crate");
			level.Jumpers();
			level.Add(LevelPools.Jumper("Jumper_LOW"), 2);
			level.Anchor("Boss_BackgroundPoint", new Vector3(0f, 3f, BackZ));
			for (int i = 0; i < 5; i++)
			{
				level.Anchor("Boss_LevelPoint" + (i + 1), new Vector3(-8f + 4f * i, 4.5f, MechZ));	// she flies between them
			}
			level.Anchor("Boss_LandingPoint1", new Vector3(-6f, 0.1f, MechZ));
			level.Anchor("Boss_LandingPoint2", new Vector3(6f, 0.1f, MechZ));
			level.Boss(LevelPools.Queen(), "Boss_BackgroundPoint");
			level.Add(LevelPools.QueenEgg("Queen_Egg", "Jumper"), 3);
			level.Add(LevelPools.QueenEgg("Queen_Egg_LOW", "Jumper"), 3);
			// The Queen's shots are pooled under "ScorpionProjectile", the name the ranged
			// enemies' shots use too.
			level.Add(LevelPools.RollingProjectile("ScorpionProjectile", string.Empty), 10);
			level.DevChecks();
			level.Finish("LevelPool_QueensLair");
		}

		#endregion

		// One location scene while it is built.
		class Level
		{
			public readonly PhysicsWorld mini;
			public readonly PhysicsWorld mech;

			/// <summary>
			/// Nodes per world in creation order; a node's index in its list is what links store as
			/// their destination.
			/// </summary>
			readonly Dictionary<PhysicsWorld, List<PathNode>> _nodes = new Dictionary<PhysicsWorld, List<PathNode>>();
			/// <summary>
			/// Links are gathered here and copied onto the nodes only in Finish.
			/// </summary>
			readonly Dictionary<PathNode, List<PathNodeLink>> _links = new Dictionary<PathNode, List<PathNodeLink>>();
			readonly List<GameObject> _rigObjects = new List<GameObject>();
			readonly List<ObjectPoolBundleInfo> _pool = new List<ObjectPoolBundleInfo>();
			readonly GameObject _rig;

			public Level()
			{
				mini = LevelKit.World("PhysicsWorldMini", Vector3.zero, Gravity, -10f);
				mech = LevelKit.World("PhysicsWorldMech", new Vector3(0f, 0f, MechZ), Gravity, -10f);
				_nodes[mini] = new List<PathNode>();
				_nodes[mech] = new List<PathNode>();

				GameCamera();
				LevelKit.Node(null, "PlayerSpawnMini1", new Vector3(-5f, 1f, 0f));
				LevelKit.Node(null, "PlayerSpawnMini2", new Vector3(5f, 1f, 0f));
				LevelKit.Node(null, "PlayerSpawnMech", new Vector3(0f, 2f, MechZ));

				new GameObject("PathFinder").AddComponent<PathFinder>();
				new GameObject("LevelPathManager").AddComponent<LevelPathManager>();

				_rig = new GameObject("LevelRig");
			}

			#region Geometry and paths

			// Ground from minX to maxX (top at y 0) in path nodes, each linked to its neighbours. A seeker stops when it
			// reaches the player's node (Behaviour_SeekPlayer), so the nodes are narrow.
			public void Ground(PhysicsWorld world, float minX, float maxX)
			{
				// The 0.01 margin stops rounding from adding a sliver node: -12 to 12 ends after x
				// 10.5, 16 nodes.
				for (float x = minX; x < maxX - 0.01f; x += NodeWidth)
				{
					// The centre is 1 below the top, so the box, 2 high, has its top at y 0.
					PhysicsBody body = LevelKit.StaticBox(null, "Ground", world, new Vector3(x + 0.5f * NodeWidth, -1f, world.transform.position.z), new Vector3(NodeWidth, 2f, 2f));
					Node(world, body);
				}
			}

			public PathNode Node(PhysicsWorld world, PhysicsBody body)
			{
				PathNode node = new PathNode();
				node.thisNode = body.GetComponent<BoxCollider>();
				_links[node] = new List<PathNodeLink>();
				_nodes[world].Add(node);

				// walk links both ways with each touching node of the same height
				Bounds box = Box(node);
				foreach (PathNode other in _nodes[world])
				{
					Bounds otherBox = Box(other);
					// Tops level and edges meeting, each within 0.01. The new node is already in
					// the list, hence other != node; each pair is found once, when the later node
					// is added.
					if (other != node && Mathf.Abs(otherBox.max.y - box.max.y) < 0.01f && (Mathf.Abs(otherBox.max.x - box.min.x) < 0.01f || Mathf.Abs(otherBox.min.x - box.max.x) < 0.01f))
					{
						// Link ends are the box tops' centres at z 0; Link adds the world's z.
						Vector3 top = new Vector3(box.center.x, box.max.y, 0f);
						Vector3 otherTop = new Vector3(otherBox.center.x, otherBox.max.y, 0f);
						Link(world, node, other, top, otherTop, false, false);
						Link(world, other, node, otherTop, top, false, false);
					}
				}
				return node;
			}

			// the node whose box spans x
			public PathNode NodeAt(PhysicsWorld world, float x)
			{
				foreach (PathNode node in _nodes[world])
				{
					Bounds box = Box(node);
					// The min edge is inclusive and the max exclusive, so a shared edge picks the
					// right-hand node. Only nodes with their top at ground level count, so a
					// platform above x is never returned.
					if (x >= box.min.x && x < box.max.x && box.max.y < 0.01f)
					{
						return node;
					}
				}
				return null;
			}

			public void Link(PhysicsWorld world, PathNode from, PathNode to, Vector3 start, Vector3 end, bool jumpUp, bool fallDown)
			{
				PathNodeLink link = new PathNodeLink();
				link._pVec1 = start + new Vector3(0f, 0f, world.transform.position.z);
				link._pVec2 = end + new Vector3(0f, 0f, world.transform.position.z);
				link._pDistance = Vector3.Distance(start, end);
				link._pJumpUp = jumpUp;
				link._pFallDown = fallDown;
				link._pWalkDirection = end.x > start.x ? Vector3.right : Vector3.left;
				// The index in the destination's own world list; a node from another world gives
				// -1.
				link._pDestinationNodeIndex = _nodes[world].IndexOf(to);
				_links[from].Add(link);
			}

			static Bounds Box(PathNode node)
			{
				BoxCollider box = node.thisNode;
				return new Bounds(box.transform.position + box.center, box.size);
			}

			// End walls of both planes; in the mini plane they may free the enemies that reach them (EnemyKillTrigger).
			public void Walls(bool killEnemies)
			{
				foreach (PhysicsWorld world in new PhysicsWorld[] { mini, mech })
				{
					foreach (float x in new float[] { -13f, 13f })
					{
						// Walls 2 wide at x ±13, so they start where the ground ends at ±12.
						PhysicsBody wall = LevelKit.StaticBox(null, "Wall", world, new Vector3(x, 4f, world.transform.position.z), new Vector3(2f, 10f, 2f));
						if (killEnemies && world == mini)
						{
							wall.gameObject.AddComponent<EnemyKillTrigger>();
						}
					}
				}
			}

			#endregion
			#region Spawners and pool

			public void Add(GameObject template, int poolSize)
			{
				_pool.Add(PoolBundleBuilder.Item(template, poolSize));
			}

			// Waits for "BeginSpawning" (from the game setup); spawns weighted pool items at points of one physics world.
			public SpawnController Spawner(string name, PhysicsWorld world, Vector3[] points, int maxToSpawn, int maxInPlay, float minTime, float maxTime, params GameObject[] templates)
			{
				// points[0] is read, so at least one point is required.
				GameObject go = LevelKit.Node(null, name, points[0]);
				SpawnController spawner = go.AddComponent<SpawnController>();
				spawner.automaticSpawning = false;
				spawner.maxUnitsToSpawn = maxToSpawn;
				spawner.maxUnitsInPlay = maxInPlay;
				spawner.minSpawnTime = minTime;
				spawner.maxSpawnTime = maxTime;

				spawner.elementList = new SpawnControllerElementData[templates.Length];
				for (int i = 0; i < templates.Length; i++)
				{
					spawner.elementList[i] = new SpawnControllerElementData();
					// Items name their pool entry by the template's name, so every template must
					// also be Add-ed to the pool.
					spawner.elementList[i].poolName = templates[i].name;
				}

				spawner.spawnpointData = new SpawnControllerSpawnPointData[points.Length];
				for (int i = 0; i < points.Length; i++)
				{
					SpawnControllerSpawnPointData point = new SpawnControllerSpawnPointData();
					// Points are given at z 0 of their world; this adds the world's z, so mech
					// points end at z 4.
					point.spawnPosition = points[i] + new Vector3(0f, 0f, world.transform.position.z);
					point.spawnRotation = Quaternion.identity;
					point.physicsWorld = world;
					// With as many spawns as points, each point spawns once; -1, no limit, never
					// matches.
					if (maxToSpawn == points.Length)
					{
						point.maxSpawn = 1;
					}
					spawner.spawnpointData[i] = point;
				}

				return spawner;
			}

			// Minions in the mini plane while the mini plays: two at a time from both ends, main twice as often as other.
			public void MiniEnemies(GameObject main, GameObject other)
			{
				Add(main, 4);
				Add(other, 3);
				Add(PlayerKit.Effect("Minion_Destroyed", true, PlayerKit.EXPLOSION_SOUND), 4);
				// -1 for no total limit, 2 in play, 4 to 6 between spawns.
				SpawnController spawner = Spawner("Spawner_Minions", mini, new Vector3[] { new Vector3(-11.5f, 0.5f, 0f), new Vector3(11.5f, 0.5f, 0f) }, -1, 2, 4f, 6f, main, other);
				spawner.elementList[0].weight = 2f;
				spawner.playerMustBeMini = true;
			}

			// Jumpers in the mech plane while the mech plays.
			public void Jumpers()
			{
				GameObject jumper = LevelPools.Jumper("Jumper");
				Add(jumper, 12);
				SpawnController spawner = Spawner("Spawner_Jumpers", mech, new Vector3[] { new Vector3(-10f, 0.5f, 0f), new Vector3(10f, 0.5f, 0f) }, -1, 2, 4f, 6f, jumper);
				spawner.playerMustBeMech = true;
			}

			public void Ranged(GameObject template)
			{
				Add(template, 1);
				// The ranged enemy's shots; QueensLair, which makes no Ranged call, adds its own.
				Add(LevelPools.RollingProjectile("ScorpionProjectile", string.Empty), 10);
				// One enemy, spawned once at x 9 of the mech plane.
				Spawner("Spawner_Ranged", mech, new Vector3[] { new Vector3(9f, 0.5f, 0f) }, 1, 1, 0f, 0f, template).playerMustBeMech = true;
			}

			// The location's collateral (h-pools' crates, spawned by the game setup), kept in this bundle because the
			// tutorial looks for it there (TutorialSpecialAction.getObjectPool).
			public void Collateral(string name)
			{
				Add(PlayerKit.Collateral(name, false), 3);
				Add(PlayerKit.Collateral(name + "_Mech", true), 2);
			}

			// The boss at its anchor in the mech plane, back again (its health kept: Enemy.OnEnable) when its blow that beat
			// the mech freed it (AttackBehaviour_Melee.OnHandCollision).
			public void Boss(GameObject template, string anchor)
			{
				Add(template, 1);
				// The anchor already sits at mech z and Spawner adds MechZ again, hence the
				// subtraction. Find returns null for an unknown name, so the anchor must be made
				// first.
				Spawner("Spawner_Boss", mech, new Vector3[] { Find(anchor).transform.position - new Vector3(0f, 0f, MechZ) }, -1, 1, 0f, 0f, template);
			}

			#endregion
			#region Rig, hazards, dressing

			// A named object for the bosses (LevelRigSetup.GetNamedObject), facing the camera.
			public GameObject Anchor(string name, Vector3 position)
			{
				GameObject go = LevelKit.Node(_rig.transform, name, position);
				// Turned 180° about y to face the camera, which looks along +z from z -8.
				go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
				_rigObjects.Add(go);
				return go;
			}

			GameObject Find(string name)
			{
				return _rigObjects.Find(delegate(GameObject go) { return go.name == name; });
			}

			// A background point and five points on the mech ground.
			public void BossPoints(string background, string levelPoint)
			{
				Anchor(background, new Vector3(0f, 3f, BackZ));
				for (int i = 0; i < 5; i++)
				{
					// At x -8 to 8, 4 apart, just above the ground top.
					Anchor(levelPoint + (i + 1), new Vector3(-8f + 4f * i, 0.05f, MechZ));
				}
			}

			// "Inner Platforms": mech ground that shakes under the player and breaks (UnstableFloorArray).
			public void UnstableFloors(float minX, float maxX)
			{
				GameObject platforms = Anchor("Inner Platforms", new Vector3(0f, 0f, MechZ));
				List<UnstableFloor> floors = new List<UnstableFloor>();
				// Floors 3 wide, two node widths: -6 to 6 gives four.
				for (float x = minX; x < maxX - 0.01f; x += 3f)
				{
					PhysicsBody body = LevelKit.StaticBox(platforms.transform, "UnstableFloor", mech, new Vector3(x + 1.5f, -1f, MechZ), new Vector3(3f, 2f, 2f));
					Node(mech, body);
					UnstableFloor floor = body.gameObject.AddComponent<UnstableFloor>();
					floor.graphics = new MeshRenderer[] { body.GetComponent<MeshRenderer>() };
					floor.floorOutAnimClip = new AnimationClip("FloorOut", 0.5f);
					floor.floorInAnimClip = new AnimationClip("FloorIn", 0.5f);
					floor.animationRef = body.gameObject.AddComponent<Animation>();
					floor.animationRef.clip = floor.floorOutAnimClip;
					floors.Add(floor);
				}
				platforms.AddComponent<UnstableFloorArray>().floors = floors.ToArray();
			}

			// "DropCrystals": crystals over the mech ground that shake and fall on the Crystal Beast's stomp; "fallingDebris".
			public void DropCrystals(int count)
			{
				GameObject parent = Anchor("DropCrystals", new Vector3(0f, 5f, MechZ));
				for (int i = 0; i < count; i++)
				{
					// Six crystals span x -7.5 to 7.5, 3 apart; orderID keeps their index.
					GameObject go = LevelKit.Node(parent.transform, "DropCrystal", new Vector3(-7.5f + 3f * i, 5f, MechZ));
					LevelKit.Body(go, PhysicsBody.EMotionType.Kinematic, new Vector3(1f, 1f, 1f), 1f, mech);
					DropCrystal crystal = go.AddComponent<DropCrystal>();
					crystal.orderID = i;
					crystal.graphic = LevelKit.Placeholder(go);
				}
				Anchor("fallingDebris", new Vector3(0f, 6f, MechZ)).AddComponent<ParticleSystem>();
			}

			// Lava vents on the mech ground, fired by the Hydra (LavaHazard).
			public void LavaTraps(params string[] names)
			{
				for (int i = 0; i < names.Length; i++)
				{
					// Three names put traps at x -6, 0 and 6; more names continue in steps of 6.
					GameObject go = Anchor(names[i], new Vector3(-6f + 6f * i, 1.5f, MechZ));
					LevelKit.Body(go, PhysicsBody.EMotionType.Static, new Vector3(1.5f, 3f, 2f), 0f, mech);
					LavaHazard lava = go.AddComponent<LavaHazard>();
					lava.lavaFlowTransform = LevelKit.Node(go.transform, "LavaFlow", go.transform.position).transform;
					lava.tellParticles = LevelKit.Node(go.transform, "Tell", go.transform.position).AddComponent<ParticleSystem>();
					lava.tellParticles.loop = false;
					lava.tellParticles.duration = 1f;
					lava.flowAnim = go.AddComponent<Animation>();
					// The clip lasts the hazard's flowDuration as it stands when the trap is
					// built.
					lava.flowAnim.clip = new AnimationClip("LavaFlow", lava.flowDuration);
				}
			}

			// A storm over the city: strikes shown at random (randomLightning) fading as they appear, lit backdrop.
			public void Lightning()
			{
				GameObject sky = LevelKit.Node(null, "Sky", new Vector3(0f, 8f, BackZ + 4f));
				MeshRenderer backdrop = LevelKit.Placeholder(sky);
				backdrop.sharedMaterial.SetVector("_LightDirection", new Vector4(0f, 0f, 0f, 0f));	// a lit backdrop's shader
				sky.AddComponent<ApplyMaterialBasedLighting>().meshRenderer = backdrop;
				sky.AddComponent<DisableOnIOS>();
				sky.AddComponent<MetroScreenSizeHandler>();

				GameObject storm = PoolBundleBuilder.Template("Lightning");
				MeshRenderer[] strikes = new MeshRenderer[3];
				for (int i = 0; i < strikes.Length; i++)
				{
					GameObject strike = LevelKit.Node(storm.transform, "Strike", new Vector3(-6f + 6f * i, 0f, 0f));
					strikes[i] = LevelKit.Placeholder(strike);
					// Hidden at first; randomLightning shows them.
					strikes[i].enabled = false;
					SelfFadeOnRendererEnable fade = strike.AddComponent<SelfFadeOnRendererEnable>();
					fade.rendererRef = strikes[i];
					fade.fullColor = new Color(0.8f, 0.9f, 1f, 1f);
					fade.invisColor = Color.clear;
				}
				storm.AddComponent<randomLightning>().lightningStrikes = strikes;
				Add(storm, 1);
				// Spawner adds MechZ to BackZ, so the storm lands at z 12, the sky's depth (BackZ
				// + 4).
				Spawner("Spawner_Sky", mech, new Vector3[] { new Vector3(0f, 8f, BackZ) }, 1, 1, 0f, 0f, storm);
			}

			// The developer checks: the physics transform timing (PhysicsTest, at once) and the pool stress
			// (TestPool, spawned with the level: every 10 s a "Plane", and after 60 of them every pooled object is freed).
			public void DevChecks()
			{
				PhysicsTest physicsTest = new GameObject("PhysicsTest").AddComponent<PhysicsTest>();
				physicsTest._testId = PhysicsTest.TestId.TestTransforms;
				physicsTest._physicsWorld = mech;
				physicsTest._numIterations = 1000;
				physicsTest._trigger = true;

				GameObject testPool = PoolBundleBuilder.Template("TestPool");
				TestPool stress = testPool.AddComponent<TestPool>();
				stress.refreshRate = 10f;
				stress.randomSpace = new Vector3(8f, 2f, 0f);
				GameObject plane = PoolBundleBuilder.Template("Plane");
				LevelKit.Placeholder(plane);
				Add(testPool, 1);
				Add(plane, 60);
				// BackZ - MechZ plus the mech's z puts the test pool at z 8, BackZ.
				Spawner("Spawner_DevChecks", mech, new Vector3[] { new Vector3(0f, 6f, BackZ - MechZ) }, 1, 1, 0f, 0f, testPool);
			}

			#endregion

			// The level pool, the rig's objects and the path graphs.
			public void Finish(string bundleName)
			{
				// Finish must come last: pool items added later miss the bundle, and links made
				// later never reach the nodes.
				PoolBundleBuilder.Build(bundleName, _pool.ToArray());
				_rig.AddComponent<LevelRigSetup>().objects = _rigObjects.ToArray();

				foreach (PhysicsWorld world in new PhysicsWorld[] { mini, mech })
				{
					List<PathNode> nodes = _nodes[world];
					foreach (PathNode node in nodes)
					{
						// Every node gets its links array, empty when none were made.
						node._pPathNodeLinks = _links[node].ToArray();
					}
					GameObject paths = new GameObject(world == mini ? "LevelPathsMini" : "LevelPathsMech");
					paths.AddComponent<LevelPaths>().pathNodes = nodes.ToArray();
				}
			}

			// "GameCamera" with its child "Camera" (Camera + SmoothMover), looking along +z at the plane it follows.
			static void GameCamera()
			{
				GameObject go = LevelKit.Node(null, "GameCamera", new Vector3(0f, 2f, -8f));
				GameCamera gameCamera = go.AddComponent<GameCamera>();
				gameCamera.frontZOffset = -8f;
				gameCamera.rearZOffset = -10f;
				gameCamera.frontYOffset = 1f;
				gameCamera.rearYOffset = 2f;
				gameCamera._targetLookAheadTime = 0.3f;
				gameCamera._targetVelocityLambda = 0.2f;

				GameObject cameraObject = LevelKit.Node(go.transform, "Camera", go.transform.position);
				cameraObject.tag = "MainCamera";
				cameraObject.AddComponent<Camera>();
				cameraObject.AddComponent<SmoothMover>();
			}
		}
	}
}
