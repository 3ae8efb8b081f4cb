using System.Collections.Generic;
using UnityEngine;
using Pooling;
using Spawning;

namespace Scenes
{
	// "<Location>_DefaultGame", loaded additively over its location scene (ground, physics worlds, camera, enemies):
	// Game with the players' spawn points and its seven action sequences, the general pools, spawners for parts,
	// crates and power-ups, and GameStarter, which starts Game (a signal did in Unity).
	public static class GameSetupScenes
	{
		const int PARTS = 3;

		public static void Register()
		{
			foreach (string location in new string[] { "BuildSite", "CityStreets", "MagneticCave", "CrystalCave", "QueensLair" })
			{
				string name = location;
				Application.RegisterLevel(location + "_DefaultGame", delegate() { Build(name); });
			}
		}

		static void Build(string location)
		{
			GameObject gameObject = new GameObject("Game");
			Game game = gameObject.AddComponent<Game>();
			game.bundleLoader = gameObject.AddComponent<PoolBundleLoader>();
			game.gameCamera = Find("GameCamera").GetComponent<GameCamera>();
			game.physicsWorldMini = Find("PhysicsWorldMini").GetComponent<PhysicsWorld>();
			game.physicsWorldMech = Find("PhysicsWorldMech").GetComponent<PhysicsWorld>();

			List<Transform> minis = new List<Transform>();
			for (GameObject spawn = Named("PlayerSpawnMini1"); spawn != null; spawn = Named("PlayerSpawnMini" + (minis.Count + 1)))
			{
				minis.Add(spawn.transform);
			}
			game.spawnLocsMini = minis.ToArray();
			game.spawnLocMech = Find("PlayerSpawnMech").transform;
			game.numPartsForSwitch = PARTS;
			game.partsCollected = new bool[PARTS];
			game.playerCharacterForStoryBossWeaken = location == "BuildSite" ? "Furno" : string.Empty;	// the Jaw Beast escapes the first level
			game.winAchievementTriggers = new AchievementTriggerableBase[] { gameObject.AddComponent<AchievementTriggerStoryModeResult>() };

			AddSequences(game);

			// pools the level asks for by name (the location's collateral is in its level pool)
			string collateral = PlayerKit.CollateralName(location);
			PoolBundleBuilder.Build("GeneralPool_Pickups",
				PoolBundleBuilder.Item(PlayerKit.PowerUp(), 3),
				PoolBundleBuilder.Item(PlayerKit.Part(0), 1),
				PoolBundleBuilder.Item(PlayerKit.Part(1), 1),
				PoolBundleBuilder.Item(PlayerKit.Part(2), 1),
				PoolBundleBuilder.Item(PlayerKit.Effect(PlayerKit.PICKED_UP_FX, true, PlayerKit.PICK_UP_SOUND), 4));
			PoolBundleBuilder.Build("GeneralPool_FX",
				PoolBundleBuilder.Item(PlayerKit.Weapon(), 2),
				PoolBundleBuilder.Item(PlayerKit.Laser(), 10),
				PoolBundleBuilder.Item(PlayerKit.Effect("Shield", false), 1),
				PoolBundleBuilder.Item(PlayerKit.Effect("transitionFX", false), 1),
				PoolBundleBuilder.Item(PlayerKit.Effect("transitionIntoMech", true), 1),
				PoolBundleBuilder.Item(PlayerKit.Effect("mechStompDust", true), 2));

			// at load stage 6, when the players exist: the location's boss anchors ("LevelRig", read by the bosses as they
			// wake), its waiting spawners, then the parts and crates
			List<ReceiverItem> begin = new List<ReceiverItem>();
			begin.Add(new ReceiverItem(Find("LevelRig"), "Initialise"));
			foreach (SpawnController spawner in Object.FindObjectsOfType<SpawnController>())
			{
				if (!spawner.automaticSpawning)
				{
					begin.Add(new ReceiverItem(spawner.gameObject, "BeginSpawning"));
				}
			}
			// parts float between the first and last mini spawn points, a crate falls 2 m left of the first; the mech's crate 6 m
			// left of its spawn point, its power-up 3 m right (the locations' ground top is y 0)
			Vector3 first = Ground(game.spawnLocsMini[0].position);
			Vector3 last = minis.Count > 1 ? Ground(minis[minis.Count - 1].position) : first + new Vector3(8f, 0f, 0f);
			Vector3 mech = Ground(game.spawnLocMech.position);
			Vector3 side = new Vector3(2f, 0f, 0f);
			for (int i = 0; i < PARTS; i++)
			{
				Vector3 at = Point("PickupMini_" + i, Vector3.Lerp(first, last, (i + 1f) / (PARTS + 1f)));
				begin.Add(Spawner(gameObject, "BodyPart_" + i, game.physicsWorldMini, false, at));
			}
			begin.Add(Spawner(gameObject, collateral, game.physicsWorldMini, false, first - side));
			begin.Add(Spawner(gameObject, collateral + "_Mech", game.physicsWorldMech, true, Point("PickupMech_0", mech - side * 3f)));
			ReceiverItem powerUps = Spawner(gameObject, "Mech_Pickup", game.physicsWorldMech, true, Point("PickupMech_1", mech + side * 1.5f));

			// the first level's tutorial starts the power-ups itself (TutorialFlow → Game.DoCodeTrigger)
			if (location == "BuildSite")
			{
				Game.CodeTrigger trigger = new Game.CodeTrigger();
				trigger.name = "SpawnPowerUps";
				trigger.signals = new SignalSender();
				trigger.signals.receivers = new ReceiverItem[] { powerUps };
				game._codeTriggers.Add(trigger);
			}
			else
			{
				begin.Add(powerUps);
			}
			game.onGameSceneInitiliase = new SignalSender();
			game.onGameSceneInitiliase.receivers = begin.ToArray();

			GameObject starter = new GameObject("GameStarter");
			SendSignalsOnStart start = starter.AddComponent<SendSignalsOnStart>();
			start.signals.receivers = new ReceiverItem[] { new ReceiverItem(gameObject, "Initialise") };
		}

		// an active object of the location scene, by name
		static GameObject Named(string name)
		{
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.name == name)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		static GameObject Find(string name)
		{
			GameObject found = Named(name);
			if (found == null)
			{
				Debug.LogError("Game setup: the location scene has no object [" + name + "]");
			}
			return found;
		}

		// a location's named point, or the fallback
		static Vector3 Point(string name, Vector3 fallback)
		{
			GameObject found = Named(name);
			return found != null ? found.transform.position : fallback;
		}

		// a point just above the ground under a marker
		static Vector3 Ground(Vector3 marker)
		{
			return new Vector3(marker.x, 0.4f, marker.z);
		}

		// spawns item at one point, one at a time, while the player is the mech (or the mini), from "BeginSpawning" on
		static ReceiverItem Spawner(GameObject parent, string item, PhysicsWorld world, bool forMech, Vector3 at)
		{
			SpawnController spawner = PlayerKit.Child(parent, item + "Spawner", at).AddComponent<SpawnController>();
			spawner.automaticSpawning = false;
			spawner.maxUnitsInPlay = 1;
			spawner.minSpawnTime = 2f;
			spawner.maxSpawnTime = 4f;
			spawner.playerMustBeMech = forMech;
			spawner.playerMustBeMini = !forMech;
			SpawnControllerElementData element = new SpawnControllerElementData();
			element.poolName = item;
			spawner.elementList = new SpawnControllerElementData[] { element };
			SpawnControllerSpawnPointData point = new SpawnControllerSpawnPointData();
			point.spawnPosition = at;
			point.spawnRotation = Quaternion.identity;
			point.physicsWorld = world;
			spawner.spawnpointData = new SpawnControllerSpawnPointData[] { point };
			return new ReceiverItem(spawner.gameObject, "BeginSpawning");
		}

		// The seven sequences, children of Game, each with its own transition camera and fade quad; their stage points
		// are placed around the players' spawn points (the fly-bys far below the level).
		static void AddSequences(Game game)
		{
			Vector3 mini = game.spawnLocsMini[0].position;
			Vector3 mech = game.spawnLocMech.position;
			Vector3 offScreen = new Vector3(0f, -200f, 0f);

			ActionSequenceIntro intro = Sequence<ActionSequenceIntro>(game, "Intro");
			intro.transitionCam1 = Camera(intro);
			intro.cameraFadeOut = Quad(intro.transitionCam1.gameObject, "Fade");
			intro.mainCameraBlackout = Quad(game.gameCamera.transform.Find("Camera").gameObject, "Blackout");
			intro.mainCameraBlackout.enabled = true;
			intro.cameraStartLocation = Look(intro, "Start", mini + new Vector3(0f, 4f, -10f), mini);
			intro.cameraMidpointLocations = new Transform[game.spawnLocsMini.Length];
			for (int i = 0; i < game.spawnLocsMini.Length; i++)
			{
				Vector3 spawn = game.spawnLocsMini[i].position;
				intro.cameraMidpointLocations[i] = Look(intro, "Midpoint" + i, spawn + new Vector3(0f, 1.5f, -5f), spawn);
			}
			game.introActionSequence = intro;

			ActionSequenceMiniToMech toMech = Sequence<ActionSequenceMiniToMech>(game, "MiniToMech");
			toMech.transitionCam1 = Camera(toMech);
			toMech.cameraFadeOut = Quad(toMech.transitionCam1.gameObject, "Fade");
			toMech.speedlineFX = Quad(PlayerKit.Child(toMech.gameObject, "Speedlines", Vector3.zero), "Lines");
			toMech.transitionBackdrop = Quad(toMech.transitionCam1.gameObject, "Backdrop");
			toMech.transitionParticles = PlayerKit.Child(toMech.gameObject, "Particles", offScreen).AddComponent<ParticleSystem>();
			toMech.sceneLight = PlayerKit.Child(toMech.gameObject, "SceneLight", Vector3.zero).AddComponent<Light>();
			toMech.cutsceneLight = PlayerKit.Child(toMech.gameObject, "CutsceneLight", offScreen).AddComponent<Light>();
			toMech.cutsceneLight.enabled = false;
			toMech.offScreenOffset = offScreen;
			toMech.flybyStart = Look(toMech, "FlybyStart", offScreen + new Vector3(-15f, 0f, 10f), offScreen + new Vector3(15f, 0f, 10f));
			toMech.flybyEnd = Look(toMech, "FlybyEnd", offScreen + new Vector3(15f, 0f, 10f), offScreen + new Vector3(30f, 0f, 10f));
			toMech.flybyOrientation = toMech.flybyStart;
			game.miniToMechActionSequence = toMech;

			ActionSequenceMechToMini toMini = Sequence<ActionSequenceMechToMini>(game, "MechToMini");
			toMini.transitionCam1 = Camera(toMini);
			toMini.cameraFadeOut = Quad(toMini.transitionCam1.gameObject, "Fade");
			toMini.speedlineFX = Quad(PlayerKit.Child(toMini.gameObject, "Speedlines", Vector3.zero), "Lines");
			toMini.transitionBackdrop = Quad(toMini.transitionCam1.gameObject, "Backdrop");
			toMini.transitionParticles = PlayerKit.Child(toMini.gameObject, "Particles", offScreen).AddComponent<ParticleSystem>();
			toMini.offScreenOffset = offScreen;
			toMini.flybyStart = toMech.flybyStart;
			toMini.flybyEnd = toMech.flybyEnd;
			toMini.flybyOrientation = toMech.flybyStart;
			game.mechToMiniActionSequence = toMini;

			ActionSequenceMechToMiniFallOffEdge fall = Sequence<ActionSequenceMechToMiniFallOffEdge>(game, "MechToMiniFallOffEdge");
			fall.transitionCam1 = Camera(fall);
			fall.cameraFadeOut = Quad(fall.transitionCam1.gameObject, "Fade");
			game.mechToMiniFallOffLevelActionSequence = fall;

			ActionSequenceBossDefeated defeated = Sequence<ActionSequenceBossDefeated>(game, "BossDefeated");
			defeated.transitionCam1 = Camera(defeated);
			defeated.cameraFadeOut = Quad(defeated.transitionCam1.gameObject, "Fade");
			game.bossDefeatActionSequence = defeated;

			ActionSequenceBossWeakened weakened = Sequence<ActionSequenceBossWeakened>(game, "BossWeakened");
			weakened.transitionCam1 = Camera(weakened);
			weakened.cameraFadeOut = Quad(weakened.transitionCam1.gameObject, "Fade");
			weakened.speedlineFX = Quad(PlayerKit.Child(weakened.gameObject, "Speedlines", Vector3.zero), "Lines");
			weakened.landingDust = PlayerKit.Child(weakened.gameObject, "LandingDust", Vector3.zero);
			LevelKit.Placeholder(weakened.landingDust);
			GameObject back = Named("Boss_BackgroundPoint");
			weakened.jumpBackLocation = back != null ? back.transform : Look(weakened, "JumpBack", mech + new Vector3(0f, 0f, 10f), mech);
			game.bossWeakenedActionSequence = weakened;

			ActionSequenceMinifigDefeated minifig = Sequence<ActionSequenceMinifigDefeated>(game, "MinifigDefeated");
			minifig.transitionCam1 = Camera(minifig);
			minifig.cameraFadeOut = Quad(minifig.transitionCam1.gameObject, "Fade");
			game.minifigDefeatActionSequence = minifig;
		}

		static T Sequence<T>(Game game, string name) where T : ActionSequenceBase
		{
			return PlayerKit.Child(game.gameObject, name, Vector3.zero).AddComponent<T>();
		}

		static Camera Camera(ActionSequenceBase sequence)
		{
			Camera camera = PlayerKit.Child(sequence.gameObject, "Camera", Vector3.zero).AddComponent<Camera>();
			camera.enabled = false;
			camera.tag = "MainCamera";	// Camera.main while the sequence has the game camera off
			return camera;
		}

		// a hidden quad in front of a camera (fades, backdrops, speed lines)
		static MeshRenderer Quad(GameObject parent, string name)
		{
			MeshRenderer renderer = LevelKit.Placeholder(PlayerKit.Child(parent, name, new Vector3(0f, 0f, 0.5f)));
			renderer.enabled = false;
			return renderer;
		}

		static Transform Look(ActionSequenceBase sequence, string name, Vector3 position, Vector3 target)
		{
			Transform point = PlayerKit.Child(sequence.gameObject, name, position).transform;
			point.forward = target - position;
			return point;
		}
	}

	// Sends its signals once it starts: GameStarter's "Initialise" to Game.
	public class SendSignalsOnStart : MonoBehaviour
	{
		public SignalSender signals;

		void Start()
		{
			signals.SendSignals(this);
		}
	}
}
