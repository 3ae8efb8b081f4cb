using System.Collections.Generic;
using LitJson;
using Pooling;
using UnityEngine;

namespace Scenes
{
	// The first scene, "Init": the program's persistent objects in the order their scripts need,
	// then the GUI layout and its screens. They wake in this order once Build returns; GUIEd_Layout.Start then hands
	// the start to GameSceneInitialise.
	public static class InitScene
	{
		public const string NAME = "Init";

		private const float GOLD_TIME = 120.0f;			// battle medal times, seconds
		private const string MENU_MUSIC = "music_frontend";
		private const float MENU_MUSIC_LENGTH = 120.0f;
		// players' jump, land and slide, melee strikes, pickups, the Crystal beast's stomp; the effects' explosions (PlayerKit)
		private static readonly string[] EFFECTS = { "pl_jump_extended", "pl_land", "ch_slide", "melee_short", "pick_up2", "crystalbeaststomp", "explosion" };
		private const float EFFECT_LENGTH = 0.5f;

		public static void Register()
		{
			Application.RegisterLevel(NAME, Build);
		}

		private static void Build()
		{
			// facades first: PointsAndUpgrades.Awake and GameFlow.Load set flow conditions
			GameApplicationBinder.BindApplicationNeurons();

			ObjectPool objectPool = new GameObject("Object Pool").AddComponent<ObjectPool>();
			objectPool.initialiseOnAwake = true;
			objectPool.makePersistant = true;

			// menu model bundles are added under it by the views (destroyed when a level starts)
			new GameObject("MenuPool").AddComponent<MenuPool>();

			AddSound();

			GameObject gameFlow = new GameObject("GameFlow");
			gameFlow.AddComponent<GameFlow>();

			GameObject levelLoader = new GameObject("LevelLoader");
			levelLoader.AddComponent<LevelLoader>();

			new GameObject("PointsAndUpgrades").AddComponent<PointsAndUpgrades>();

			BattleModeRankingSystem ranking = new GameObject("BattleModeRankingSystem").AddComponent<BattleModeRankingSystem>();
			// Matchups reads the "levels" JSON here, so that data must be loadable when Build
			// runs.
			ranking.matchupData = Matchups();

			new GameObject("SaveDataFacade").AddComponent<SaveDataFacade>();

			new GameObject("SpecialGlobalPersistantMono").AddComponent<SpecialGlobalPersistantMono>();

			GameSceneInitialise initialise = new GameObject("GameSceneInitialise").AddComponent<GameSceneInitialise>();

			// the GUI last: the views find the objects above (FindObjectOfType)
			GUIEd_Layout layout = new GameObject("GUI").AddComponent<GUIEd_Layout>();
			// The screens go under the layout before the DevScreen search at the end of Build, so
			// that search finds them.
			Screens.AddAll(layout);

			// after the layout: its query names the language, set when the layout starts
			// (AchievementSystem, MissionSystem, PurchaseFacade, StreamingVideo make themselves when first used)
			GameObject dlc = new GameObject("DLCFacade");
			dlc.AddComponent<FENREDOR_DLCFacade>().queryURL = DLCServer.QueryUrl;
			// DontDestroyOnLoad keeps the DLC facade across scene loads, as with the SoundManager.
			Object.DontDestroyOnLoad(dlc);

			layout.onGUIInitialisedSignals = View.AddReceiver(layout.onGUIInitialisedSignals, initialise.gameObject, "OnGUIInitialised");

			// the story data before the screens wake (ResultsScreen.OnEnable reads GameFlow.currentGame; GameFlow.Load expects it)
			gameFlow.SendMessage("OnLoaded");
			// LevelLoader and every DevScreen, inactive ones too, get "OnLoaded" only when
			// GameSceneInitialise reports the data loaded, unlike GameFlow, which gets it now.
			initialise.onDataLoaded = View.AddReceiver(initialise.onDataLoaded, levelLoader, "OnLoaded");
			foreach (DevScreen devScreen in layout.GetComponentsInChildren<DevScreen>(true))
			{
				initialise.onDataLoaded = View.AddReceiver(initialise.onDataLoaded, devScreen.gameObject, "OnLoaded");
			}
		}


		// SoundManager (kept for the whole run) with its sources, its sounds and the front end's music
		private static void AddSound()
		{
			GameObject go = new GameObject("SoundManager");
			Object.DontDestroyOnLoad(go);

			SoundManager soundManager = go.AddComponent<SoundManager>();
			GameObject listener = new GameObject("AudioListener");
			listener.transform.parent = go.transform;
			soundManager.managedAudioListener = listener.AddComponent<AudioListener>();
			soundManager.GeneratePools();

			// the music and the effects the scripts name by default, for the whole run
			GameObject poolObject = new GameObject("SoundPool");
			poolObject.transform.parent = go.transform;
			List<SoundElement> sounds = new List<SoundElement>();
			sounds.Add(new SoundElement { clip = new AudioClip(MENU_MUSIC, MENU_MUSIC_LENGTH) });
			foreach (string effect in EFFECTS)
			{
				sounds.Add(new SoundElement { clip = new AudioClip(effect, EFFECT_LENGTH) });
			}
			poolObject.AddComponent<SoundPool>().soundElements = sounds.ToArray();

			PlayMusic playMusic = go.AddComponent<PlayMusic>();
			playMusic.soundName = MENU_MUSIC;
			// The name must match the first pool clip above (MENU_MUSIC), or the music names a
			// sound the pool lacks.
			playMusic.playOnBehaviourStart = true;
			playMusic.waitForMainMenu = true;
		}

		// a medal table for every hero (levels Pools[].character) against every boss (Locations[].boss)
		private static BattleModeRankingSystem.MatchupData[] Matchups()
		{
			List<BattleModeRankingSystem.MatchupData> matchups = new List<BattleModeRankingSystem.MatchupData>();
			JsonData levels = JsonLoader.data("levels");
			JsonData pools = levels.TryGet("Pools");
			JsonData locations = levels.TryGet("Locations");
			// A levels file missing either list yields no matchups rather than an error.
			if (pools == null || locations == null)
			{
				return matchups.ToArray();
			}

			// One matchup per hero and valid location: 3 heroes and 5 locations, one of them
			// "INVALID", give 12, all with the same gold time.
			for (int p = 0; p < pools.Count; p++)
			{
				for (int l = 0; l < locations.Count; l++)
				{
					string boss = (string)locations[l]["boss"];
					// Locations whose boss is "INVALID" get no medal table.
					if (boss == "INVALID")
					{
						continue;
					}

					BattleModeRankingSystem.MatchupData matchup = new BattleModeRankingSystem.MatchupData();
					matchup.playerID = (string)pools[p]["character"];
					matchup.enemyID = boss;
					matchup.goldTime = GOLD_TIME;
					matchups.Add(matchup);
				}
			}
			return matchups.ToArray();
		}
	}
}
