/*
 * Runs one level session, first as a staged load that advances one step per Update call (object
 * pool, character bundle, player spawning, camera and player setup, scene signals, completion) and
 * then as the per-frame loop that keeps game and real time, counts down delayed unpauses, starts
 * the intro once and feeds input to the current player. It owns a mini player and a mech player,
 * tracks which one is controlled through playingAsMini and which side the camera shows through
 * _onMiniPlane, and counts collected parts that start the mini-to-mech sequence once
 * numPartsForSwitch is reached. ResetGame soft-resets the level, and when the character pool has
 * changed it spreads the bundle reload over several frames through _waitingForReset. Other code
 * reaches the session through the static Instance, which Initialise assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pooling;

/// <summary>
/// Registers itself with the achievement system while enabled; of the listener callbacks, only
/// OnAchievementCompleted does any work.
/// </summary>
public class Game : MonoBehaviour, AchievementSystem.IAchievementListener
{
    const string _cDefaultPlayerCharacter = "Rocka";

	/// <summary>
	/// Toggled only by ProcessCheats; other code can read it but not set it.
	/// </summary>
	public bool _pCheatGoldenGun { get { return _cheatGoldenGun; } }
	private bool _cheatGoldenGun = false;

	/// <summary>
	/// Loads the character pool bundle during the LoadCharacterBundle stage and again in ResetGame
	/// when the pool changes, and is polled with IsBundleReady until the bundle is usable.
	/// </summary>
	public PoolBundleLoader bundleLoader = null;

	/// <summary>
	/// Initialise passes every sequence here except bossWeakenedActionSequence to
	/// SetupSequenceActions, so their begin and end hide and show the HUD controls.
	/// </summary>
	public ActionSequenceBase miniToMechActionSequence;
	public ActionSequenceBase mechToMiniActionSequence;
	public ActionSequenceBase mechToMiniFallOffLevelActionSequence;
	public ActionSequenceBase bossDefeatActionSequence;
	public ActionSequenceBase bossWeakenedActionSequence;
	public ActionSequenceBase introActionSequence;
    public ActionSequenceBase minifigDefeatActionSequence;
	/// <summary>
	/// Lets Update start the intro or chained transition once per load; the
	/// InitialiseCameraAndPlayer stage clears it.
	/// </summary>
	private bool _hasStartedIntro = false;

	/// <summary>
	/// The side the player asks for; Initialise forces it to a side that has a player, and
	/// SwitchTarget compares it with _onMiniPlane to decide whether to flip.
	/// </summary>
	public bool playingAsMini = true;

	public GameCamera gameCamera = null;
	public SignalSender onGameSceneInitiliase;
	public SignalSender onGameSceneSoftReset;

	[Serializable]
	public class CodeTrigger
	{
		public string name;
		public SignalSender signals;
	}

	/// <summary>
	/// DoCodeTrigger searches this list by name, and only the first entry with a matching name is
	/// fired.
	/// </summary>
	public List<CodeTrigger> _codeTriggers;

	public Transform spawnLocMech = null;
	/// <summary>
	/// Each load spawns the mini at one random entry, so the array must not be empty when
	/// hasMiniPlayer is set.
	/// </summary>
	public Transform[] spawnLocsMini;
	/// <summary>
	/// Returns null while no Game instance exists, so callers must handle a missing input facade.
	/// </summary>
	public static GameUserInputFacade Input { get { return (Instance != null ? Instance.input : null) ;} }
	public Transform _pSelectedMiniSpawnLoc { get{ return _selectedMiniSpawnLoc;} }
	public int _pSelectedMiniSpawnIndex { get{ return _selectedMiniSpawnIndex;} }
	private Transform _selectedMiniSpawnLoc;
	private int _selectedMiniSpawnIndex;

	/// <summary>
	/// Set from the StartAsMachine flow condition; when true, Update begins
	/// miniToMechActionSequence in place of the intro.
	/// </summary>
	private bool _chainIntroToTransition = false;
	public bool _pChainIntroToTransition { get { return _chainIntroToTransition; } set { _chainIntroToTransition = value; } }

	public PhysicsWorld physicsWorldMini;
	public PhysicsWorld physicsWorldMech;

	public bool hasMiniPlayer = true;
	public bool hasMechPlayer = true;

	public int numPartsCollected
	{
		get { return _numPartsCollected; }
	}

	/// <summary>
	/// OnPartCollected starts the mini-to-mech sequence once the collected count reaches this
	/// value.
	/// </summary>
	public int numPartsForSwitch = 3;
	public bool enableCollisionProfiler = false;
	/// <summary>
	/// The array length sets the valid part ids; OnPartCollected ignores ids outside it.
	/// </summary>
	public bool[] partsCollected;
	int _numPartsCollected = 0;

	public Player player
	{
		get { return _player; }
	}

	private Player _player;

	public static Game Instance = null;
	string _loadedCharacter;

	private GameUserInputFacade input;

	/// <summary>
	/// The side the camera is actually on, kept apart from playingAsMini so a rejected or partial
	/// switch can be rolled back.
	/// </summary>
	bool _onMiniPlane = true;
	bool _initialised = false;

	private Pooling.ObjectPool _pool;
	/// <summary>
	/// Only assigned from playingAsMini when StartAsMachine is off, so a machine start keeps the
	/// mech as the initial player.
	/// </summary>
	bool _startAsMini = false;

	/// <summary>
	/// Stages run in declaration order; NextLoadStage moves one step forward and leaves Complete
	/// where it is.
	/// </summary>
	enum LoadStage
	{
		LoadObjectPool,
		LoadCharacterBundle,
		WaitCharacterBundle,
		InstantiatePlayers,
		InitialiseCameraAndPlayer,
		GameSceneInitialise,
		Complete
	}

	void OnEnable()
	{
		AchievementSystem.Instance.RegisterForNotifications( this );
	}

	void OnDisable()
	{
		AchievementSystem.Instance.UnregisterForNotifications( this );
	}

	float _gameTimer = 0f;
	float _realGameTimer = 0f;
	float _realGameLastTime = 0f;

	public float _pTime { get { return( _gameTimer );} }
	public float _pRealTime { get { return( _realGameTimer );} }
	public float _pDeltaTime { get { return( _gameDeltaTime ); } }
	public float _pRealDeltaTime { get { return( _realGameDeltaTime ); } }
	/// <summary>
	/// The public delta fields back _pDeltaTime and _pRealDeltaTime; a negative _realGameDeltaTime
	/// tells UpdateTime that the real clock has not started yet.
	/// </summary>
	public float _gameDeltaTime = 0f;
	public float _realGameDeltaTime = 0f;

	bool _pausedByPauseScreen = false;
	public bool _pPausedByPauseScreen { get { return _pausedByPauseScreen; } }
	/// <summary>
	/// The _pPaused setter clears this flag, so it must be called after pausing or it is lost.
	/// </summary>
	public void WasPausedByPauseScreen()
	{
		_pausedByPauseScreen = true;
	}

	bool _paused = false;
	public bool _pPaused
	{
		get
		{
			return _paused;
		}
		// Setting either value clears the pause-screen flag, and pausing cancels any pending
		// delayed unpause by setting the delay to -1.
		set
		{
			_paused = value;
			_pausedByPauseScreen = false;

			if( value )
			{
				_unpauseDelay = -1;
			}
		}
	}

	/// <summary>
	/// True only while a positive delay is counting down and the game is still paused.
	/// </summary>
	public bool _pWaitingForDelayedUnpause { get { return _unpauseDelay > 0 && _paused; } }

	bool _inActionSequence = false;
	public bool _pInActionSequence
	{
		get
		{
			return _inActionSequence;
		}
		set
		{
			_inActionSequence = value;
		}
	}

	bool _gameplayReady = false;
	public bool _pGameplayReady { get { return _gameplayReady; } }

	private LoadStage _currentLoadStage;
	private bool _waitingForReset;

	private Player _miniPlayer;
	private Player _mechPlayer;
	public Player _pMiniPlayer { get { return _miniPlayer; } }
	public Player _pMechPlayer { get { return _mechPlayer; } }

	bool _gameWon = false;
	public bool _pGameWon
	{
		get
		{
			return _gameWon;
		}
		// OnWin runs only on a false-to-true change and before the field is written, so _pGameWon
		// still reads false inside OnWin; ResetGame clears the field directly without going
		// through here.
		set
		{
			if( !_gameWon && value )
			{
				OnWin();
			}
			_gameWon = value;
		}
	}

	float _currentBossHealthBattleModeOnly = -1;
	public float _pCurrentBossHealthBattleModeOnly { get{ return _currentBossHealthBattleModeOnly;} set{ _currentBossHealthBattleModeOnly = value;} }
	
	public string playerCharacterForStoryBossWeaken = string.Empty;
	public bool _pShouldUseWeakenOnBossDefeat
	{
		get
		{
			return ( GlobalInGameData.currentPlayerCharacter == playerCharacterForStoryBossWeaken ) && ( GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY );
		}
	}

	private Camera _activeCamera;
	/// <summary>
	/// Falls back lazily to the game camera's camera when no camera has been assigned.
	/// </summary>
	public Camera _pActiveCamera { get {
		if( _activeCamera == null && gameCamera != null )
		{
			_activeCamera = gameCamera._pCamera;
		}
		return _activeCamera;
	} set {
		_activeCamera = value;
	} }

	private Enemy _bossEnemy;
	public Enemy _pBossEnemy { get { return _bossEnemy; } set { _bossEnemy = value; } }

	/// <summary>
	/// Resets the win, ready and load-stage state, makes sure the requested side has a player,
	/// picks the start side from the flow, then takes over the static Instance, destroying any
	/// earlier instance's GameObject. If neither player exists it returns before any of that,
	/// leaving Instance untouched.
	/// </summary>
	void Initialise()
	{
		_gameWon = false;
		_gameplayReady = false;
		_currentLoadStage = LoadStage.LoadObjectPool;

		_gameTimer = 0;
		_realGameTimer = 0;
		_gameDeltaTime = 0f;
		// -1 marks the real clock as unstarted, so the first UpdateTime call measures from that
		// frame and not from application startup.
		_realGameDeltaTime = -1f;

		if( ( !hasMiniPlayer )
                && ( !hasMechPlayer ) )
        {
			UnityEngine.Debug.LogError( "No player characters on this level!" );
			return;
		}
		
		if( !hasMiniPlayer && playingAsMini )
		{
			UnityEngine.Debug.LogWarning( "Playing as mini but no mini on level! Swapping." );
			playingAsMini = false;
		}

		if( !hasMechPlayer && !playingAsMini )
		{
			UnityEngine.Debug.LogWarning( "Playing as mech but no mech on level! Swapping." );
			playingAsMini = true;
		}

        // On a machine start, _startAsMini keeps its current value and the mini-to-mech sequence
        // is chained after load.
        if( Facades<FlowFacade>.Instance.GetFlowCondition("StartAsMachine") )
        {
            _pChainIntroToTransition = true;
		    UnityEngine.Debug.LogWarning("---------------- START AS MACHINE --------------");
        }
        else
        {
		    UnityEngine.Debug.LogWarning("---------------- START AS MINI --------------");
		    _pChainIntroToTransition = false;
		    _startAsMini = playingAsMini;
        }

		Debug.Log("GAME : --- Starting As " + ( _startAsMini ? "Mini Robot" : "Machine" ), this);

		if( Instance != null ) //Destroy other
		{
			Debug.Log("Game instance already existed, destroying...");
			Destroy( Instance.gameObject );
		}

		Instance = this;
		_onMiniPlane = playingAsMini;

		// The input facade is registered only once and is shared by later Game instances.
		if( Facades<GameUserInputFacade>.Instance == null )
		{
			Facades<GameUserInputFacade>.Register( new GameUserInputFacade() );
		}

		input = Facades<GameUserInputFacade>.Instance;
		_pActiveCamera = gameCamera._pCamera;

		SetupSequenceActions( miniToMechActionSequence );
		SetupSequenceActions( mechToMiniActionSequence );
		SetupSequenceActions( bossDefeatActionSequence );
		SetupSequenceActions( introActionSequence );
		SetupSequenceActions( minifigDefeatActionSequence );
		SetupSequenceActions( mechToMiniFallOffLevelActionSequence );
    }

    /// <summary>
    /// The delay is in seconds and is counted down in Update with Time.deltaTime; pausing
    /// afterwards sets it to -1, so call this after pausing.
    /// </summary>
    public void UnpauseDelayed(float delay)
    {
        _unpauseDelay = delay;
    }

	private void SetupSequenceActions( ActionSequenceBase actionSequence )
	{
		if( actionSequence != null )
		{
			// Assigning the delegates replaces any handlers the sequence already had.
			actionSequence.onSequenceBegin = delegate{ HUD.Instance.HideControls(true); };
			actionSequence.onSequenceEnd = delegate{ HUD.Instance.ShowControls(); };
		}
	}

	void NextLoadStage()
	{
		switch( _currentLoadStage )
		{
			case LoadStage.LoadObjectPool:
				_currentLoadStage = LoadStage.LoadCharacterBundle;
			break;
			case LoadStage.LoadCharacterBundle:
				_currentLoadStage = LoadStage.WaitCharacterBundle;
			break;
			case LoadStage.WaitCharacterBundle:
				_currentLoadStage = LoadStage.InstantiatePlayers;
			break;
			case LoadStage.InstantiatePlayers:
				_currentLoadStage = LoadStage.InitialiseCameraAndPlayer;
			break;
			case LoadStage.InitialiseCameraAndPlayer:
				_currentLoadStage = LoadStage.GameSceneInitialise;
			break;
			case LoadStage.GameSceneInitialise:
				_currentLoadStage = LoadStage.Complete;
			break;
		}
	}

	/// <summary>
	/// Called from Update each frame until _gameplayReady is set; every stage except
	/// WaitCharacterBundle advances immediately, and that one polls until the bundle is ready.
	/// </summary>
	void UpdateInitialLoad()
	{
		switch( _currentLoadStage )
		{
			case LoadStage.LoadObjectPool:
			{
				if( ObjectPool._pInstance == null )
				{
					ObjectPool.CreatePool( true );
				}

				_pool = ObjectPool._pInstance;
				NextLoadStage();
			}
			break;
			case LoadStage.LoadCharacterBundle:
			{
				// The missing pool is only logged; loading still goes ahead with it.
				if( GlobalInGameData.currentPlayerPool == null )
				{
					Debug.LogError("Game Flow Not Set: cannot load character");
				}

				UnityEngine.Debug.Log( "Loading MiniRobot: " + GlobalInGameData.currentPlayerCharacter + " (Pool = " + GlobalInGameData.currentPlayerPool + ")" );
				bundleLoader.LoadBundle( GlobalInGameData.currentPlayerPool );
				NextLoadStage();
			}
			break;
			case LoadStage.WaitCharacterBundle:
			{
				if( bundleLoader.IsBundleReady( GlobalInGameData.currentPlayerPool ) )
				{
					// Recording the loaded pool lets ResetGame detect a character change made
					// after loading.
					_loadedCharacter = GlobalInGameData.currentPlayerPool;
					NextLoadStage();
				}
			}
			break;
			case LoadStage.InstantiatePlayers:
			{
				LoadPlayerCharactersFromBundle();

				if( MenuPool._pInstance != null )
				{
					// The menu pool is destroyed only after the players have been spawned from the
					// new bundle.
					Destroy( MenuPool._pInstance.gameObject );
				}

				NextLoadStage();
			}
			break;
			case LoadStage.InitialiseCameraAndPlayer:
			{
				_hasStartedIntro = false;
				// Clearing _player makes RefreshPlayerSelection treat the chosen player as new, so
				// OnControlEnabled fires with no OnControlDisabled call first.
				_player = null;

				RefreshPlayerSelection();

				if( hasMiniPlayer )
				{
					_miniPlayer.Initialise();
				}
				if( hasMechPlayer )
				{
					_mechPlayer.Initialise();
				}

				_player.SetPosition( _player._pStartingPos );

				if( gameCamera != null )
				{
					gameCamera.Initialise( playingAsMini, _player.transform );
				}

				// Active flags follow _startAsMini while _player followed playingAsMini; the two
				// differ when StartAsMachine is set.
				ActivateInitialPlayer();
				
				NextLoadStage();
			}
			break;
			case LoadStage.GameSceneInitialise:
			{
				if( onGameSceneInitiliase != null )
				{
					onGameSceneInitiliase.SendSignals( this );
				}

				// Story mode and battle mode read different mission slots from the current flow
				// entry.
				if( GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY )
				{
					UnityEngine.Debug.Log( "Current Mission: " + GameFlow.Instance.currentGame.missionSlot + " (flow: " + GameFlow.Instance.currentGame.name + ")" );
					MissionSystem._pInstance.SetCurrentSlot( GameFlow.Instance.currentGame.missionSlot );
				}
				else
				{
					UnityEngine.Debug.Log( "Current Mission: " + GameFlow.Instance.currentGame.missionSlotBattleMode + " (flow: " + GameFlow.Instance.currentGame.name + ")" );
					MissionSystem._pInstance.SetCurrentSlot( GameFlow.Instance.currentGame.missionSlotBattleMode );
				}
				NextLoadStage();
			}
			break;
			case LoadStage.Complete:
			{
				// After this stage Update stops calling UpdateInitialLoad, and NextLoadStage
				// leaves the stage at Complete.
				_gameplayReady = true;

				Facades<FlowFacade>.Instance.FollowLink( "LoadComplete" );

				if( MissionSystem._pInstance != null )
				{
					MissionSystem._pInstance.BeginTrackingMission();
				}

				NextLoadStage();
			}
			break;
		}
	}

	/// <summary>
	/// Positive while counting down, -1 after a pause, and 0 by default; Update only acts on
	/// positive values.
	/// </summary>
	float _unpauseDelay = 0;
	public AchievementTriggerableBase[] winAchievementTriggers;
	
	/// <summary>
	/// Looks up the spawn prefab names for the current pool, spawns each player that the level has
	/// through the object pool, registers each body with its own physics world, points the camera
	/// targets at them and then chooses the initial player. Random.Range with ints excludes the
	/// upper bound, so with three spawn points the index is 0, 1 or 2.
	/// </summary>
	void LoadPlayerCharactersFromBundle()
    {
		var data = PoolBundleLoader.GetCharacterBundleData( GlobalInGameData.currentPlayerPool.ToString() );

		if( hasMiniPlayer )
		{
			_selectedMiniSpawnIndex = UnityEngine.Random.Range( 0, spawnLocsMini.Length );
			Transform spawnLoc = spawnLocsMini[ _selectedMiniSpawnIndex ];
			_selectedMiniSpawnLoc = spawnLoc;
			
			GameObject miniCharacter = ObjectPool.Instantiate( data.miniCharacterName, spawnLoc.position, spawnLoc.rotation );
			Player miniPlayer = miniCharacter.GetComponentInChildren<Player>();
			
			SetupPlayer( miniPlayer, physicsWorldMini, spawnLoc.position );
			
			_miniPlayer = miniPlayer;
			gameCamera.miniTarget = miniCharacter.transform;
		}

		if( hasMechPlayer )
		{
			GameObject mechCharacter = ObjectPool.Instantiate( data.mechCharacterName, spawnLocMech.position, spawnLocMech.rotation );
			Player mechPlayer = mechCharacter.GetComponentInChildren<Player>();
			
			SetupPlayer( mechPlayer, physicsWorldMech, spawnLocMech.position );

			_mechPlayer = mechPlayer;	
			gameCamera.mechTarget = mechCharacter.transform;
		}

		SetInitialPlayer();
    }
	
	/// <summary>
	/// Chooses the mini or the mech from _startAsMini; when that player is missing it only logs a
	/// warning.
	/// </summary>
	void SetInitialPlayer()
	{
		if( _startAsMini )
		{
			if( _miniPlayer == null ) Debug.LogWarning( "Cannot start as mini as no mini found!" );
			
			_player = _miniPlayer;
		}
		else
		{
			if( _mechPlayer == null ) Debug.LogWarning( "Cannot start as mech as no mech found!" );
			
			_player = _mechPlayer;
		}
		
		UnityEngine.Debug.Log( "Set Initial Player: " + _player.name );
	}
	
	void ActivateInitialPlayer()
	{
		if( hasMiniPlayer )
		{
			// Exactly one present player is marked active, according to the start side.
			_miniPlayer._pActivePlayer = _startAsMini;
		}
		
		if( hasMechPlayer )
		{
			_mechPlayer._pActivePlayer = !_startAsMini;
		}
		
        //If we've started as mini, award the correct number of parts based on game mode
		if( _startAsMini )
		{
			// Pre-collects parts from id 0; for example, with currentBonesRequired 1 ids 0 and 1
			// are set and one more part reaches the default threshold of 3, while with 0 all three
			// are set and OnPartCollected may start the mini-to-mech sequence immediately.
			int bonesToCollect = 3 - GlobalInGameData.currentBonesRequired;
			for( int i = 0; i < bonesToCollect; i++ )
			{
				OnPartCollected( i );
			}
		}
	}

	void SetupPlayer( Player player, PhysicsWorld physicsWorld, Vector3 spawnPosition )
	{
		player._pStartingPos = spawnPosition;
		player._pPhysicsBody.ScenePosition = spawnPosition;

		// The body is removed from whatever world holds it before being added, so a respawned body
		// sits in only one world.
		if( player._pPhysicsBody.IsAddedToPhysicsWorld )
		{
			player._pPhysicsBody.PhysicsWorldRef.RemoveBody( player._pPhysicsBody, true );
		}
		physicsWorld.AddBody( player._pPhysicsBody );

		player.SetPosition( spawnPosition );
	}

	/// <summary>
	/// Does nothing until loading has completed. When the pool changed, it destroys the old bundle
	/// object, starts the new load, sets _waitingForReset and returns, and Update then calls it
	/// every frame until the bundle is ready. After that it respawns and reinitialises the players,
	/// restores the start side, zeroes their physics, clears parts, sends the soft-reset signal and
	/// unpauses.
	/// </summary>
	public void ResetGame()
	{
		if( !_pGameplayReady ) return;

		_gameWon = false;

		//Change mode if switch during run
		if( _loadedCharacter != GlobalInGameData.currentPlayerPool && !_waitingForReset )
		{
			var data = PoolBundleLoader.GetCharacterBundleData( _loadedCharacter.ToString() );

			var bundle = ObjectPool._pInstance.GetBundleReference( data.bundleName );
			Destroy( bundle.gameObject );

			bundleLoader.LoadBundle( GlobalInGameData.currentPlayerPool.ToString() );
			_waitingForReset = true;
			
			return;
		}
		else if( _waitingForReset )
		{
			if( bundleLoader.IsBundleReady( GlobalInGameData.currentPlayerPool.ToString() ) )
			{
				_loadedCharacter = GlobalInGameData.currentPlayerPool;
				_waitingForReset = false;
			}
			else
			{
				return;
			}
		}

		ObjectPool._pInstance.Reset();
		LoadPlayerCharactersFromBundle();

		//Players need initialising again as event delegates removed by ResetGame
		if( hasMiniPlayer )
		{
			_miniPlayer.Initialise();
		}
		if( hasMechPlayer )
		{
			_mechPlayer.Initialise();
		}

		//Switch cameras
		SetInitialPlayer();
		ActivateInitialPlayer();
		// Aligning both flags with the start side keeps SwitchTarget's comparison consistent after
		// the reset.
		playingAsMini = _onMiniPlane = _startAsMini;
		gameCamera.SwitchTarget( playingAsMini );

		if( hasMiniPlayer )
		{
			//Reset physics
			_miniPlayer._pPhysicsBody.SceneVelocity = Vector3.zero;
			_miniPlayer._pPhysicsBody.ScenePosition = _miniPlayer._pStartingPos;
			_miniPlayer.SetPosition( _miniPlayer._pStartingPos );
		}

		if( hasMechPlayer )
		{
			_mechPlayer._pPhysicsBody.SceneVelocity = Vector3.zero;
			_mechPlayer._pPhysicsBody.ScenePosition = _mechPlayer._pStartingPos;
			_mechPlayer.SetPosition( _mechPlayer._pStartingPos );
		}

		//Reset upgrade bones and misc stuff
		for( int i = 0; i < partsCollected.Length; i++ )
		{
			// This clearing runs after ActivateInitialPlayer, so it also removes any parts that
			// call pre-collected.
			partsCollected[ i ] = false;
		}
		_numPartsCollected = 0;

		if( onGameSceneSoftReset  != null )
		{
			onGameSceneSoftReset.SendSignals( this );
		}
		
		_pPaused = false;
	}

	/// <summary>
	/// collectParts only adds parts, while the other two options flip their flag on every call.
	/// </summary>
	public void ProcessCheats( bool collectParts = false, bool invincibility = false, bool goldenGun = false )
	{
		UnityEngine.Debug.LogWarning( "ProcessCheats(" + collectParts + "," + invincibility + "," +  goldenGun + ")"  );

		if( collectParts ) CollectAllParts();
		if( invincibility ) GlobalInGameData.invincibilityCheat = !GlobalInGameData.invincibilityCheat;
		if( goldenGun ) _cheatGoldenGun = !_cheatGoldenGun;
	}

	/// <summary>
	/// Sets all five upgrade levels to the same value.
	/// </summary>
	void ProcessCheatUpgrades( int level )
	{
		GlobalInGameData._pUpgradeLevelHealth = level;
		GlobalInGameData._pUpgradeLevelJump = level;
		GlobalInGameData._pUpgradeLevelMelee = level;
		GlobalInGameData._pUpgradeLevelRanged = level;
		GlobalInGameData._pUpgradeLevelSpeed = level;
	}

	/// <summary>
	/// Order matters: the load stages and any pending reset take the whole frame, then time
	/// advances, then a running unpause countdown skips the rest of the frame, and only after that
	/// do the intro and player control run.
	/// </summary>
	void Update()
	{
		CollisionProfiler.IsEnabled = enableCollisionProfiler;
		if( !_pGameplayReady )
		{
			UpdateInitialLoad();
			return;
		}
		else if( _waitingForReset )
		{
			ResetGame();
			return;
		}

		UpdateTime();

		if( _initialised ) return;

		// The countdown is frozen once the game is won.
		if( _unpauseDelay > 0 && !_pGameWon )
		{
			_unpauseDelay -= Time.deltaTime;

			if( _unpauseDelay <= 0 )
			{
				Instance._pPaused = false;
			}
			else
			{
				return;
			}
		}

		// Both branches need the camera, and the chain flag picks the intro or the mini-to-mech
		// sequence.
		if( introActionSequence != null && !_hasStartedIntro && gameCamera != null && !_pChainIntroToTransition )
		{
			UnityEngine.Debug.LogWarning("---------------- STARTING INTRO --------------");
			introActionSequence.BeginSequence();
			_hasStartedIntro = true;
		}
        else if( miniToMechActionSequence != null && !_hasStartedIntro && gameCamera != null && _pChainIntroToTransition )
        {
            UnityEngine.Debug.LogWarning("---------------- STARTING MINI TO MECH --------------");
            miniToMechActionSequence.BeginSequence();
            _hasStartedIntro = true;
        }

		float dt = Time.deltaTime;

		if( _player != null )
		{
			UpdatePlayer( dt );

			if( gameCamera != null )
			{
				gameCamera.SetZTarget( _player.transform.position.z );
			}
		}
	}


	/// <summary>
	/// Game time stops while paused, and real time keeps running from realtimeSinceStartup; for
	/// example, with the last reading at 10.48 and the current one at 10.50, the real delta is
	/// 0.02.
	/// </summary>
	void UpdateTime()
	{
		if( !_pPaused )
		{
			_gameDeltaTime = Time.deltaTime;
			_gameTimer += _gameDeltaTime;
		}
		else
		{
			_gameDeltaTime = 0;
		}

		if( _realGameDeltaTime < 0 )
		{
			_realGameLastTime = Time.realtimeSinceStartup;
			_realGameTimer = 0;
			_realGameDeltaTime = 0;
		}
		else
		{
			_realGameDeltaTime = Time.realtimeSinceStartup - _realGameLastTime;
			_realGameLastTime = Time.realtimeSinceStartup;
            _realGameTimer += _realGameDeltaTime;
        }

        //We have to do it this way because we can't create a battle mode ranking system at artist test level start
        //Doing this in Player.cs might make much more sense but they aren't instantiated at this point, so I'm worried
        //about what could go wrong.
        if( Facades<BattleModeRankingSystem>.Instance != null && !_pPaused )
        {
            Facades<BattleModeRankingSystem>.Instance.UpdateTime();
        }
    }

	void UpdatePlayer( float dt )
	{
		_player.UpdateControls( input, dt );
	}

	/// <summary>
	/// Picks the player from playingAsMini and calls the disable and enable hooks only when the
	/// selection actually changes.
	/// </summary>
	void RefreshPlayerSelection()
	{
		UnityEngine.Debug.Log( "Refresh Player Selection" );

		Player prevPlayer = _player;

		if( playingAsMini )
		{
			_player = _miniPlayer;
		}
		else
		{
			_player = _mechPlayer;
		}

		if( prevPlayer != _player )
		{
			UnityEngine.Debug.Log( "Prev player != _player" );

			if( prevPlayer != null )
			{
				UnityEngine.Debug.Log( "Calling disabled" );
				prevPlayer.OnControlDisabled();
			}

			if( _player != null )
			{
				_player.OnControlEnabled();
			}
		}
	}

	public delegate void OnTransitionComplete();
	/// <summary>
	/// Fails without changes when either player is missing, and when the camera cannot switch it
	/// also rolls playingAsMini back to _onMiniPlane. If both flags agree they flip together, so
	/// mini-and-mini becomes mech-and-mech; if they disagree, playingAsMini adopts _onMiniPlane.
	/// The callback runs synchronously before returning true.
	/// </summary>
	public bool SwitchTarget( OnTransitionComplete transitionComplete )
	{		
        //We can't switch if only one player is on the level
        if (!hasMechPlayer || !hasMiniPlayer)
        {
            UnityEngine.Debug.LogWarning("Cannot switch as only one player on level");
            return false;
        }

        if( gameCamera == null || !gameCamera.CanSwitchTarget ) //Can't switch mid transition
        {
            UnityEngine.Debug.LogWarning("Cannot switch planes yet, camera not ready");
            playingAsMini = _onMiniPlane;
            return false;
        }

		UnityEngine.Debug.Log( "Switch Target" );

		if( playingAsMini == _onMiniPlane )
		{
			playingAsMini = _onMiniPlane = !playingAsMini;
		}
		else
		{
			playingAsMini = _onMiniPlane;
		}

		gameCamera.SwitchTarget( playingAsMini );

		RefreshPlayerSelection();

		//Colllect default parts if mini to indicate health and beating a boss
		if( playingAsMini )
		{
			for( int i = 0; i < partsCollected.Length; i++ )
			{
				partsCollected[ i ] = false;
			}
			_numPartsCollected = 0;

			int bonesToCollect = 3 - GlobalInGameData.currentBonesRequired;
			for( int i = 0; i < bonesToCollect; i++ )
			{
				OnPartCollected( i );
			}
			
			SetPlatform( _player.transform );
		}

		if( transitionComplete != null ) 
		{
			transitionComplete();
		}
		return true;
	}

	/// <summary>
	/// Already collected ids are skipped, so only new parts count.
	/// </summary>
	public void CollectAllParts()
	{
		for( int i = 0; i < partsCollected.Length; i++ )
		{
			OnPartCollected( i );
		}	
	}

	/// <summary>
	/// Out-of-range or duplicate ids are ignored; at or past the threshold, every newly collected
	/// part begins the sequence again, but only while the current player is not a mech.
	/// </summary>
	public void OnPartCollected( int id )
	{
		if( id < 0 || id >= partsCollected.Length || partsCollected[ id ] ) return;

		partsCollected[ id ] = true;
		_numPartsCollected ++;

		if( _numPartsCollected < numPartsForSwitch ) return; //Not enough parts

		if( !player.isMech && miniToMechActionSequence != null )
		{
			miniToMechActionSequence.Initialise();
			miniToMechActionSequence.BeginSequence();
		}
	}

	/// <summary>
	/// Fires every win achievement trigger, ends and saves any battle ranking match, may show a
	/// one-time rating prompt for one story configuration, then plays either the defeat sequence or
	/// the weakened sequence according to _pShouldUseWeakenOnBossDefeat.
	/// </summary>
	public void OnWin()
	{
		for( int i = 0, count = winAchievementTriggers.Length; i < count; i++ )
		{
			winAchievementTriggers[ i ].Trigger();
		}

        if( Facades<BattleModeRankingSystem>.Instance != null )
        {
            Facades<BattleModeRankingSystem>.Instance.EndMatch();
            Facades<BattleModeRankingSystem>.Instance.SaveMatchResult();
        }
        
        if( GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY && GlobalInGameData.currentPlayerBoss == "Splitter_Beast" && GlobalInGameData.currentPlayerMachine == "StealthMachine" )
        {
            //Show rate prompt (in story but after both MIKI levels), only until they say yes or no, not every win
            Debug.Log("---- Rate App ----");

            if( Facades<UserAccountFacade>.Instance == null ) new UserAccountFacade();
            Facades<UserAccountFacade>.Instance.RateApp( "RateThisApp.RateTitle", "RateThisApp.RateMessage", "RateThisApp.RateOK", "RateThisApp.RateCancel", UserAccountFacade.RateAppType.ShowOnce );
        }

		if( bossDefeatActionSequence != null && !Instance._pShouldUseWeakenOnBossDefeat )
		{
			bossDefeatActionSequence.BeginSequence();
		}
		else if( bossWeakenedActionSequence != null && Instance._pShouldUseWeakenOnBossDefeat )
		{
			bossWeakenedActionSequence.BeginSequence();
		}
	}

	/// <summary>
	/// Moves the camera's depth target to the z of the object that sent the trigger signal.
	/// </summary>
	private void OnPlayerEnterTempPlatformZone( SendSignalsOnTrigger signal )
	{
		GameObject target = signal.gameObject;
		UnityEngine.Debug.Log( "Platform hit at " + target.transform.position );
		
		SetPlatform( target.transform );
	}
	
	private void SetPlatform( Transform platform )
	{
		OnChangeZTarget( platform.transform.position.z );
	}

	private void OnChangeZTarget( float z )
	{
		gameCamera.SetZTarget( z );
	}

	public void OnStatChanged( string statName )
    {

    }

	public void OnAchievementChanged( string achievementName, Achievement achi )
	{

	}

	public void OnAchievementCompleted( string achievementName, Achievement achi )
	{
		// Stores the most recently completed achievement and increments the running count of
		// completed gameplay achievements.
		GlobalInGameData._pLastMetAchievement = achi;
		GlobalInGameData._pGameplayAchisMet += 1;
	}

	public void OnEnemyDead( Enemy enemy )
	{
		// Only minion deaths are counted, and they feed the tutorial flow.
		if( enemy.enemyType == Enemy.ENEMY_TYPE.MINION )
		{
			Facades<TutorialFlow>.Instance.IncrementMinionCount();
		}
	}

    public bool HasGameObject()
    {
        return true;
    }

	/// <summary>
	/// Sends the signals of the first trigger whose name matches; a missing list or an unknown name
	/// only logs a warning.
	/// </summary>
	public void DoCodeTrigger( string name )
	{
		if( _codeTriggers == null )
		{
			UnityEngine.Debug.LogWarning( "No code triggers in this game" );
			return;
		}

		CodeTrigger trigger = null;
		foreach( var code in _codeTriggers )
		{
			if( code.name == name )
			{
				trigger = code;
				break;
			}
		}

		if( trigger == null )
		{
			UnityEngine.Debug.LogWarning( "No code trigger found called '" + name + "'" );
			return;
		}

		trigger.signals.SendSignals( this );
	}
}
