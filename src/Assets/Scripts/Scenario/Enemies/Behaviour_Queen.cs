/*
 * Drives a flying boss enemy through a repeating state cycle. It roams between named rig points in
 * the background, swoops at the player to drop an egg, and roams again. It then lands at a landing
 * point to fight on the ground with a follower sub-behaviour and a burst of projectiles, takes off
 * and starts over. Update advances the current state each unpaused frame, and ChangeState runs the
 * old state's exit hook, stamps _stateChangeTimer, then runs the new state's entry hook. Flight
 * states share _curPosNoSin, which UpdateFlyToPoint writes and the per-state updates read and add
 * hover to. Egg runs are skipped once the tracked jumper count would reach the cap; the egg and
 * approach states return to IDLE when the player leaves mech mode, and the background states wait
 * for it.
 */
using UnityEngine;

public class Behaviour_Queen : BehaviourBase, Spawning.ISpawnedElementNotification
{
    //state change references
    private const string _cTagEnemy = "Enemy";

    /// <summary>
    /// States in cycle order: IDLE leads to FLY_IN_BACKGROUND, FLY_TO_PLAYER, DROP_EGG,
    /// FLY_IN_BACKGROUND_2, FLY_TO_PLAYER_2, FIGHT_PLAYER_ON_GROUND and TAKE_OFF, which returns to
    /// FLY_IN_BACKGROUND. The _2 states share entry and update code with their plain twins and
    /// differ in where they lead and, for FLY_TO_PLAYER_2, in flying to a landing point. INVALID
    /// has no handler.
    /// </summary>
    private enum STATE_BEH_BASICF
    {
        IDLE,
        FLY_IN_BACKGROUND,
        FLY_TO_PLAYER,
        DROP_EGG,
        FLY_TO_BACKGROUND,
        FLY_IN_BACKGROUND_2,
        FLY_TO_PLAYER_2,
        FIGHT_PLAYER_ON_GROUND,
        TAKE_OFF,
        INVALID
    };

    //fly and idle point name references
    private const string _cBossBackgroundPoint = "Boss_BackgroundPoint";
    private const string _cBossLevelFlyToPoint1 = "Boss_LevelPoint1";
    private const string _cBossLevelFlyToPoint2 = "Boss_LevelPoint2";
    private const string _cBossLevelFlyToPoint3 = "Boss_LevelPoint3";
    private const string _cBossLevelFlyToPoint4 = "Boss_LevelPoint4";
    private const string _cBossLevelFlyToPoint5 = "Boss_LevelPoint5";

    private const string _cBossLandingPoint1 = "Boss_LandingPoint1";
    private const string _cBossLandingPoint2 = "Boss_LandingPoint2";

    //speed references
    private const float _cRoamSpeed = 3f;
    /// <summary>
    /// Used as a duration in seconds by the time-based branch of UpdateFlyToPoint, so the approach
    /// takes one second; _cRoamSpeed works the same way for background legs that run in time mode.
    /// </summary>
    private const float _cFlyToPlayerSpeed = 1f;

    //state time references
    private const float _cBackgroundRoamTime = 2f;
    /// <summary>
    /// The egg is released 3 seconds after DROP_EGG begins and the queen leaves 2 seconds after
    /// that, 5 seconds in.
    /// </summary>
    private const float _cEggDropDelayTime = 3.0f;
    private const float _cReturnToBackgroundTime = 2f;
    /// <summary>
    /// The ground fight lasts at least this long; the timeout is only checked while no ranged burst
    /// is running.
    /// </summary>
    private const float _cGroundFightTime = 10f;

    //sfx
    public string[] soundsOnFlapWings;
    public float _flapSoundTimeOffset;
    public Transform projectileSpawnPoint;
    public string[] soundsOnFlyToPlayer;
    public string[] soundsOnDropEgg;

    //ranged attack propoerties
    public float sqrDistThreshForRangedAttack = 10f;
    public float delayBetweenShots = 0.5f;
    public int maxShots = 5;
    public string projectileName = "ScorpionProjectile";
    
    //slerps
    public Vector3 playerTransitionSlerpCenter;

    //enemeies spawned from eggs
    public int maxJumpersFromEggs = 12;
    /// <summary>
    /// Each egg run is counted as eggSpawnCount jumpers against maxJumpersFromEggs before another
    /// is allowed; with 12 and 3, a count of 9 already sends the queen to the landing route.
    /// </summary>
    public int eggSpawnCount = 3;

    //hand transform
    public Transform handTransform;
    
    //variables for hovering
    private float hoverHeight;
    private float hoverTargetHeight;
    private float hoverTargetAmplitude;

    /// <summary>
    /// Current height of the sine bob; GetHover eases it toward hoverTargetAmplitude, which states
    /// set to 0.1 near the player and 1.1 in the background.
    /// </summary>
    private float hoverAmplitude = 1.1f;
    private float takeOffSpeed = 0.3f;

    //prefabs
    private GameObject eggObj;

    //state references
    private bool _eggDrop = false;
    private float _eggDropDelayTimer;
    private float _returnToBackgroundTimer;

    //fly points
    private Vector3[] _bossLevelFlyToPoints;
    private Vector3[] _bossLandingPoints;
    private int _bossLevelFlyToPointsLength;

    private int _flyPoint;
    private float _flightLength;
    private float _flightSpeed = _cRoamSpeed;
    private float _flightStartTime;
    float _flyAnimNormTime;
    private bool _flyingToPoint;

    private Vector3 _flyStartPos;
    private Vector3 _flyEndPos;
    /// <summary>
    /// Per-frame velocity of the transform, measured as displacement over dt in the flight updates
    /// and passed to the physics body as its velocity when the ground fight starts.
    /// </summary>
    private Vector3 _flyVel;
    /// <summary>
    /// Position on the current flight path before the hover sine offset is added; legs start from
    /// it and each update writes the hovered result to the transform.
    /// </summary>
    private Vector3 _curPosNoSin;

    /// <summary>
    /// Holds the time the current state began, except in the background states, where it is
    /// replaced by the earliest time the queen may leave.
    /// </summary>
    private float _stateChangeTimer;

    private bool _useEasing = false;
    /// <summary>
    /// Chooses how UpdateFlyToPoint measures progress; set true for legs picked inside
    /// UpdateFlyInBackground and false by OnStartFlyToPlayer, while legs started by UpdateDropEgg
    /// or UpdateTakeOff keep whatever value it already held.
    /// </summary>
    private bool _useDistanceForLerp = true;

    private bool _inBackground = false;

    private Vector3 _foregroundFacingDir;
    Vector3 groundposition;

    //ranged attack properties
    bool _startedRangedAttack = false;
    bool _doRangedAttack = false;
    float _nextFireTime;
    int _currentShot;

    //follower subsystem for boss
    private Behaviour_SeekPlayer _followerSub;

    //number of jumpers spawned from eggs
    private int _numJumpersSpawned;
    /// <summary>
    /// NotifyOfDeath lowers this count and UpdateFlyInBackground reads it to cap egg runs.
    /// </summary>
    public int _pNumJumpersSpawned { get { return _numJumpersSpawned; } set { _numJumpersSpawned = value; } }

    private Enemy _enemy;
    private STATE_BEH_BASICF _state;
    private GameObject _backgroundPoint;

    /// <summary>
    /// The seek-player sub-behaviour is created once here and stays inactive until the ground fight
    /// switches it on; Initialise runs from Start, after the Enemy component has been cached here.
    /// </summary>
    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
        _followerSub = AddSubBehaviour<Behaviour_SeekPlayer>();
        _followerSub.rubberBand = false;
    }

    private void Start()
    {
        Initialise();
    }

    /// <summary>
    /// Looks up the named rig points through LevelRigSetup and caches their positions, so later
    /// flights use these snapshots, then resets the jumper count and enters IDLE. ChangeState(IDLE)
    /// calls Reset, which moves the queen to the background point, and _curPosNoSin is set to that
    /// same point so the first background leg starts there.
    /// </summary>
    public override void Initialise()
    {

        //initialise boss properties
        _numJumpersSpawned = 0;
        _followerSub._pIsActiveSub = false;
        _state = STATE_BEH_BASICF.IDLE;

        //get background position
        _backgroundPoint = LevelRigSetup._pInstance.GetNamedObject(_cBossBackgroundPoint);

        _bossLevelFlyToPoints = new Vector3[] {LevelRigSetup._pInstance.GetNamedObject(_cBossLevelFlyToPoint1).transform.position,
                                               LevelRigSetup._pInstance.GetNamedObject(_cBossLevelFlyToPoint2).transform.position,
                                               LevelRigSetup._pInstance.GetNamedObject(_cBossLevelFlyToPoint3).transform.position,
                                               LevelRigSetup._pInstance.GetNamedObject(_cBossLevelFlyToPoint4).transform.position,
                                               LevelRigSetup._pInstance.GetNamedObject(_cBossLevelFlyToPoint5).transform.position};

        _bossLandingPoints = new Vector3[] { LevelRigSetup._pInstance.GetNamedObject(_cBossLandingPoint1).transform.position,
                                               LevelRigSetup._pInstance.GetNamedObject(_cBossLandingPoint2).transform.position };


        _bossLevelFlyToPointsLength = _bossLevelFlyToPoints.Length;

        // On a first call _flyPoint is still 0, so RandomIndex cannot return 0 here and the first
        // point is one of indices 1 to 4.
        _flyPoint = RandomIndex(_flyPoint, _bossLevelFlyToPointsLength);

        _enemy.transform.position = _bossLevelFlyToPoints[_flyPoint];
        _flyEndPos = _bossLevelFlyToPoints[_flyPoint];

        _curPosNoSin = _backgroundPoint.transform.position;

        _flyingToPoint = false;

        _useDistanceForLerp = true;

        ChangeState(STATE_BEH_BASICF.IDLE);

    }

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    }

    /// <summary>
    /// Nothing advances while the game is paused or won, including the flap sound timing driven
    /// from UpdateState.
    /// </summary>
    private void Update()
    {
        if (Game.Instance._pPaused || Game.Instance._pGameWon)
        {
            return;
        }

        float dt = Time.deltaTime;
        UpdateState(dt);
    }

    /// <summary>
    /// Exit hooks run against the old state before _state changes, and _stateChangeTimer is stamped
    /// before the entry hook so entry hooks such as OnStartDropEgg can schedule from it. Entering
    /// the same state again still runs both hooks.
    /// </summary>
    private void ChangeState(STATE_BEH_BASICF newState)
    {
        switch (_state)
        {
            case STATE_BEH_BASICF.DROP_EGG:
                OnEndDropEgg();
                break;
            case STATE_BEH_BASICF.FIGHT_PLAYER_ON_GROUND:
                OnEndFightPlayerOnGround();
                break;
            default:
                break;
        }

        _state = newState;
        _stateChangeTimer = Game.Instance._pTime;

        switch (_state)
        {
            case STATE_BEH_BASICF.IDLE:
                OnStartIdle();
                break;
            case STATE_BEH_BASICF.FLY_IN_BACKGROUND_2:
            case STATE_BEH_BASICF.FLY_IN_BACKGROUND:
                OnStartFlyInBackground();
                break;
            case STATE_BEH_BASICF.FLY_TO_PLAYER_2:
            case STATE_BEH_BASICF.FLY_TO_PLAYER:
                OnStartFlyToPlayer();
                break;
            case STATE_BEH_BASICF.DROP_EGG:
                OnStartDropEgg();
                break;
            case STATE_BEH_BASICF.FIGHT_PLAYER_ON_GROUND:
                OnStartFightPlayerOnGround();
                break;
            case STATE_BEH_BASICF.TAKE_OFF:
                OnStartTakeOff();
                break;
        }
    }

    /// <summary>
    /// Each update receives the state to move to, so the shared background and approach code leads
    /// to different next states depending on which twin is running.
    /// </summary>
    private void UpdateState(float dt)
    {
        switch (_state)
        {
            case STATE_BEH_BASICF.IDLE:
                UpdateIdle();
                break;
            case STATE_BEH_BASICF.FLY_IN_BACKGROUND_2:
                UpdateFlyInBackground(STATE_BEH_BASICF.FLY_TO_PLAYER_2, dt);
                break;
            case STATE_BEH_BASICF.FLY_IN_BACKGROUND:
                UpdateFlyInBackground(STATE_BEH_BASICF.FLY_TO_PLAYER, dt);
                break;
            case STATE_BEH_BASICF.FLY_TO_PLAYER_2:
                UpdateFlyToPlayer(STATE_BEH_BASICF.FIGHT_PLAYER_ON_GROUND, dt);
                break;
            case STATE_BEH_BASICF.FLY_TO_PLAYER:
                UpdateFlyToPlayer(STATE_BEH_BASICF.DROP_EGG, dt);
                break;
            case STATE_BEH_BASICF.DROP_EGG:
                UpdateDropEgg(STATE_BEH_BASICF.FLY_IN_BACKGROUND_2);
                break;
            case STATE_BEH_BASICF.FIGHT_PLAYER_ON_GROUND:
                UpdateFightPlayerOnGround(STATE_BEH_BASICF.TAKE_OFF);
                break;
            case STATE_BEH_BASICF.TAKE_OFF:
                UpdateTakeOff(STATE_BEH_BASICF.FLY_IN_BACKGROUND);
                break;
            default:
                break;
        }

        _UpdateFlapSounds(dt);
    }

    private void OnStartIdle()
    {
        Reset();

    }

    /// <summary>
    /// IDLE lasts one frame: Reset has already placed the queen at the background point, and this
    /// starts roaming.
    /// </summary>
    private void UpdateIdle()
    {
        ChangeState(STATE_BEH_BASICF.FLY_IN_BACKGROUND);
    }

    /// <summary>
    /// Sets up a climb of 3 units from the current height with the bob growing from zero toward
    /// 0.1; _flyAnimNormTime is zeroed so the flap sound timing restarts.
    /// </summary>
    private void OnStartTakeOff()
    {
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = true;

        hoverAmplitude = 0.0f;
        hoverTargetAmplitude = 0.1f;

        hoverHeight = _enemy.transform.position.y;
        hoverTargetHeight = hoverHeight + 3.0f;

        _flyAnimNormTime = 0f;
    }

    /// <summary>
    /// Height is hoverHeight plus the sine bob. hoverHeight blends toward the target with a factor
    /// of elapsed seconds times 0.3, which reaches 1 about 3.3 seconds in; the state ends only on a
    /// frame where hoverHeight equals hoverTargetHeight exactly.
    /// </summary>
    private void UpdateTakeOff(STATE_BEH_BASICF nextState)
    {
        Vector3 heightVec = new Vector3(_enemy.transform.position.x, GetHover(), _enemy.transform.position.z);

        if (hoverHeight != hoverTargetHeight)
        {
            hoverHeight = linearInterpolation(hoverHeight, hoverTargetHeight, (Game.Instance._pTime - _stateChangeTimer) * takeOffSpeed);
        }
        else
        {
            _curPosNoSin = _enemy.transform.position;

            // The new leg is set up after ChangeState. _useDistanceForLerp still holds false from
            // the approach, so this leg is timed by _flightSpeed, 3 seconds at roam speed, with
            // easing on.
            ChangeState(nextState);

            _flyingToPoint = true;
            _flyPoint = RandomIndex(_flyPoint, _bossLevelFlyToPointsLength);
            _flightStartTime = Game.Instance._pTime;
            _flyStartPos = _curPosNoSin;
            _flyEndPos = _bossLevelFlyToPoints[_flyPoint];
            _inBackground = false;
        }

        heightVec.y += hoverHeight;
        _enemy.transform.position = heightVec;
    }

    /// <summary>
    /// Hands the queen to dynamic physics with the last flight velocity, marks her falling, turns
    /// on the seek-player follower and records the facing to blend from. Both ranged flags are
    /// cleared so one burst can start per landing.
    /// </summary>
    private void OnStartFightPlayerOnGround()
    {
        //reset the enemys physbody

        _enemy._pFalling = true;
        _enemy._pPhysicsBody.ResetGround();
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Dynamic;
        _enemy._pPhysicsBody.enabled = true;

        _enemy._pPhysicsBody.SceneVelocity = _flyVel;

        _followerSub._pIsActiveSub = true;

        _foregroundFacingDir = _enemy.transform.forward;

        _startedRangedAttack = false;
        _doRangedAttack = false;
    }

    private void UpdateFightPlayerOnGround(STATE_BEH_BASICF nextState)
    {
        _enemy.UpdateGroundState();
        // Only the x component of the facing is set. It blends from the stored facing x toward the
        // x of the direction to the player, with elapsed seconds as the factor, so it reaches the
        // player direction one second after landing.
        _enemy._pTargetDirection = new Vector3((linearInterpolation(_foregroundFacingDir.x,
                                                                    (Game.Instance.player.transform.position - _enemy.transform.position).normalized.x,
                                                                    Game.Instance._pTime - _stateChangeTimer)), 0.0f, 0.0f);

        float playerEnemySqrDist = FastDistance(Game.Instance.player.transform.position, _enemy.transform.position);

        // The burst starts at most once per ground fight, on the first frame the player is beyond
        // the threshold, and the follower is paused while shooting.
        if (playerEnemySqrDist > sqrDistThreshForRangedAttack && _startedRangedAttack == false)
        {
            _startedRangedAttack = true;
            _doRangedAttack = true;
            _nextFireTime = Game.Instance._pTime;
            _currentShot = 0;

            _followerSub._pIsActiveSub = false;
        }

        // A burst still running at the 10 second mark delays take-off until it finishes.
        if (_doRangedAttack == true)
        {
            UpdateFire();
        }
        else if (Game.Instance._pTime > _stateChangeTimer + _cGroundFightTime)
        {
            _followerSub._pIsActiveSub = false;
            ChangeState(nextState);
        }
    }

    /// <summary>
    /// Fires one projectile each time _nextFireTime passes, spaced by delayBetweenShots. The aim
    /// blends between looking along the queen's down axis and her current rotation: shot 0 goes
    /// 0.65 of the way toward the current rotation, rising by 0.1 per shot to 0.95, and shot 4
    /// onward fires along the current rotation. After maxShots the burst ends and the follower
    /// resumes.
    /// </summary>
    private void UpdateFire()
    {
        if (Game.Instance._pTime >= _nextFireTime)
        {
            Quaternion from = transform.rotation;
            Quaternion to = Quaternion.LookRotation(-transform.up, Vector3.up);
            float frac = 0.0f;

            switch (_currentShot)
            {
                case 0:
                    frac = 0.65f;
                    break;
                case 1:
                    frac = 0.75f;
                    break;
                case 2:
                    frac = 0.85f;
                    break;
                case 3:
                    frac = 0.95f;
                    break;
                default:
                    frac = 1.0f;
                    break;
            }

            Quaternion finalDir = Quaternion.Lerp(to, from, frac);

            GameObject clone = Pooling.ObjectPool.Instantiate(projectileName, projectileSpawnPoint.position, finalDir);
            ++_currentShot;


            // A pooled projectile may still sit in a physics world from earlier use, so its body
            // is removed first and then added to the queen's world.
            PhysicsBody clonePhysBody = clone.GetComponent<PhysicsBody>();

            if (clonePhysBody.IsAddedToPhysicsWorld == true)
            {
                clonePhysBody.PhysicsWorldRef.RemoveBody(clonePhysBody, true);
            }

            _enemy._pPhysicsBody.PhysicsWorldRef.AddBody(clonePhysBody);

            _nextFireTime = Game.Instance._pTime + delayBetweenShots;

        }

        if (_currentShot >= maxShots)
        {
            _doRangedAttack = false;
            _followerSub._pIsActiveSub = true;
        }
    }

    private void OnEndFightPlayerOnGround()
    {

    }

    private void OnEndDropEgg()
    {
        _eggDrop = false;
    }

    /// <summary>
    /// Timers are absolute times derived from the state start: with a start at 20 seconds the egg
    /// falls after 23 and the queen leaves after 25.
    /// </summary>
    private void OnStartDropEgg()
    {
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = true;

        _eggDropDelayTimer = _stateChangeTimer + _cEggDropDelayTime;
        _returnToBackgroundTimer = _eggDropDelayTimer + _cReturnToBackgroundTime;

        //store the forward dir of the boss as it will be facing the player whilst carrying out "nmelee" attacks
        _foregroundFacingDir = _enemy.transform.forward;

        hoverTargetAmplitude = 0.1f;
    }

    /// <summary>
    /// Holds position at _curPosNoSin, where the approach ended, adding only the bob. _eggDrop
    /// limits each visit to one egg; OnEndDropEgg also clears it, so leaving early for IDLE does
    /// not carry it into the next visit.
    /// </summary>
    private void UpdateDropEgg(STATE_BEH_BASICF nextState)
    {
        Vector3 heightVec = _curPosNoSin;
        heightVec.y += GetHover();

        _enemy.transform.position = heightVec;

        if (!Game.Instance.player.isMech)
        {
            ChangeState(STATE_BEH_BASICF.IDLE);
            return;
        }

        if (Game.Instance._pTime > _eggDropDelayTimer && _eggDrop == false)
        {
            _enemy.PlaySoundFromList(soundsOnDropEgg, transform.position);

            //instantiate egg holder object
            string eggName = "Queen_Egg";

            // Low fidelity picks the pooled egg with the _LOW suffix; when the fidelity facade is
            // absent the normal egg is used.
            if (Facades<FidelityManager>.Instance != null && Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
            {
                eggName += "_LOW";
            }
            eggObj = Pooling.ObjectPool.Instantiate(eggName, _enemy.transform.position, _enemy.transform.rotation);


            QueenEgg queenEgg = eggObj.GetComponent<QueenEgg>();
            queenEgg._pQueenBehaviourRef = this;

            //create and add to physics world
            PhysicsBody clonePhysBody = eggObj.GetComponent<PhysicsBody>();
            clonePhysBody.ScenePosition = _enemy.transform.position;

            // As with projectiles, the pooled egg body leaves any world it was left in before
            // joining the player's physics world.
            if (clonePhysBody.IsAddedToPhysicsWorld == true)
            {
                clonePhysBody.PhysicsWorldRef.RemoveBody(clonePhysBody, true);
            }

            Game.Instance.player._pPhysicsBody.PhysicsWorldRef.AddBody(clonePhysBody);

            _eggDrop = true;

        }
        else if (Game.Instance._pTime > _returnToBackgroundTimer && _eggDrop == true)
        {
            ChangeState(nextState);

            _eggDrop = false;

            _flyingToPoint = true;
            _flyPoint = RandomIndex(_flyPoint, _bossLevelFlyToPointsLength);
            _flightStartTime = Game.Instance._pTime;
            _flyStartPos = _curPosNoSin;
            _flyEndPos = _bossLevelFlyToPoints[_flyPoint];
            _inBackground = false;
        }
    }


    private void OnEndFlyToPlayer()
    {

    }

    /// <summary>
    /// Runs for both approach states and tells them apart through _state, which ChangeState has
    /// already updated. The first approach aims 3 units above where the player is at this moment;
    /// the second picks a random landing point. Progress is time-based with no easing, so with
    /// _flightSpeed 1 the approach lasts one second.
    /// </summary>
    private void OnStartFlyToPlayer()
    {
        _enemy.PlaySoundFromList(soundsOnFlyToPlayer, transform.position);

        _flightSpeed = _cFlyToPlayerSpeed;

        if (_state == STATE_BEH_BASICF.FLY_TO_PLAYER_2)
        {
            int index = UnityEngine.Random.Range(0, _bossLandingPoints.Length);
            _flyEndPos = _bossLandingPoints[index];
        }
        else
        {
            _flyEndPos = Game.Instance.player.transform.position + (Vector3.up * 3.0f);
        }
        _flyStartPos = _curPosNoSin;
        _flyVel = Vector3.zero;

        _flyingToPoint = true;

        _useEasing = false;
        _useDistanceForLerp = false;

        _flightStartTime = Game.Instance._pTime;

        hoverTargetAmplitude = 0.1f;

        Vector3 dir = Game.Instance.player.transform.position - _enemy.transform.position;
        dir.Normalize();
        // The facing is flattened after normalising, so its length is below 1 when the player is
        // above or below the queen.
        dir.y = 0;

        _enemy._pTargetDirection = dir;
    }

    /// <summary>
    /// Moves along an arc around playerTransitionSlerpCenter, records the frame velocity for the
    /// landing hand-off and changes state on the frame progress reaches 1.
    /// </summary>
    private void UpdateFlyToPlayer(STATE_BEH_BASICF nextState, float dt)
    {
        if (!Game.Instance.player.isMech)
        {
            ChangeState(STATE_BEH_BASICF.IDLE);
            return;
        }

        float flightProgress = UpdateFlyToPoint(true, playerTransitionSlerpCenter);
        Vector3 heightVec = _curPosNoSin;

        heightVec.y += GetHover();

        _flyVel = (heightVec - _enemy.transform.position) / dt;

        _enemy.transform.position = heightVec;

        if (flightProgress >= 1.0f)
        {
            ChangeState(nextState);
        }
    }

    /// <summary>
    /// The physics body is switched off while roaming, and _stateChangeTimer becomes a deadline 2
    /// seconds ahead instead of the start time ChangeState just wrote.
    /// </summary>
    private void OnStartFlyInBackground()
    {
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = false;

        _flightSpeed = _cRoamSpeed;

        hoverTargetAmplitude = 1.1f;

        _useEasing = true;

        _stateChangeTimer = Game.Instance._pTime + _cBackgroundRoamTime;
    }

    /// <summary>
    /// Leaving needs the deadline passed and the player in mech mode and on the ground. Until then
    /// the queen chains legs between random fly points: when one leg finishes, the next frame picks
    /// a different point and starts a distance-timed leg from where she is. Facing tracks the
    /// player directly on legs picked here, and on a leg carried in from drop-egg or take-off it
    /// blends from the stored foreground facing by the leg's progress.
    /// </summary>
    private void UpdateFlyInBackground(STATE_BEH_BASICF nextState, float dt)
    {

        //stay in background until player is back on ground
        if (!Game.Instance.player.isMech)
        {
            // While the player is out of mech mode the deadline keeps moving forward, so the queen
            // leaves no sooner than 2 seconds after the player is back.
            _stateChangeTimer = Game.Instance._pTime + _cBackgroundRoamTime;
        }

        if (Game.Instance._pTime > _stateChangeTimer && Game.Instance.player._pPhysicsBody.IsOnGround && Game.Instance.player.isMech)
        {
            if (nextState == STATE_BEH_BASICF.FLY_TO_PLAYER)
            {
                // With maxJumpersFromEggs 12 and eggSpawnCount 3, counts 0 to 8 allow another egg
                // run, while 9 or more sends the queen to the landing approach.
                if (_pNumJumpersSpawned + eggSpawnCount < maxJumpersFromEggs)
                {
                    ChangeState(nextState);
                }
                else
                {
                    //have reahced the number of enemies that can spawn from eggs
                    //go to place where you cannot drop eggs
                    ChangeState(STATE_BEH_BASICF.FLY_TO_PLAYER_2);
                }
            }
            else
            {
                ChangeState(nextState);
            }

            return;
        }

        // On a frame that starts a new leg, progress stays 0 and the path position is not advanced
        // until the next frame.
        float flightProgress = 0.0f;

        if (_flyingToPoint)
        {
            flightProgress = UpdateFlyToPoint(false, Vector3.zero);
        }
        else
        {
            _flyPoint = RandomIndex(_flyPoint, _bossLevelFlyToPointsLength);

            _flyEndPos = _bossLevelFlyToPoints[_flyPoint];
            _flightStartTime = Game.Instance._pTime;
            _flyStartPos = _curPosNoSin;

            _flyingToPoint = true;

            _useDistanceForLerp = true;

            _inBackground = true;
        }


        Vector3 heightVec = _curPosNoSin;
        heightVec.y += GetHover();

        _flyVel = (heightVec - _enemy.transform.position) / dt;

        _enemy.transform.position = heightVec;

        if (_inBackground)
        {
            _enemy._pTargetDirection = (Game.Instance.player.transform.position - _enemy.transform.position).normalized;
        }
        else
        {
            _enemy._pTargetDirection = Vector3.Lerp(_foregroundFacingDir, (Game.Instance.player.transform.position - _enemy.transform.position).normalized, flightProgress);
        }
    }

    /// <summary>
    /// Returns raw progress t, which can exceed 1, and clears _flyingToPoint once it reaches 1.
    /// Distance mode divides squared elapsed time by squared distance, so t reaches 1 when elapsed
    /// seconds equal the distance: points 6 units apart take 6 seconds. Time mode divides elapsed
    /// time by _flightSpeed. Easing reshapes only the position, not the returned t.
    /// </summary>
    private float UpdateFlyToPoint(bool useSlerp, Vector3 slerpCenter)
    {
        float t = 0.0f;

        if (_useDistanceForLerp)
        {
            float distanceBetweenPoints = FastDistance(_flyStartPos, _flyEndPos);
            float flightTime = (Game.Instance._pTime - _flightStartTime);
            t = (flightTime * flightTime) / distanceBetweenPoints;
        }
        else
        {
            t = (Game.Instance._pTime - _flightStartTime) / _flightSpeed;
        }

        float ease = t;

        if (_useEasing)
        {
            ease = EaseInOut(t, _flightSpeed);
        }

        // Both ends are taken relative to a pivot at the midpoint shifted by slerpCenter, slerped,
        // then moved back, so the path curves around that pivot instead of running straight.
        if (useSlerp == true)
        {
            Vector3 center = (_flyStartPos + _flyEndPos) * 0.5f;
            center -= slerpCenter;

            Vector3 start = _flyStartPos - center;
            Vector3 end = _flyEndPos - center;


            _curPosNoSin = Vector3.Slerp(start, end, ease);
            _curPosNoSin += center;
        }
        else
        {
            _curPosNoSin = Vector3.Lerp(_flyStartPos, _flyEndPos, ease);
        }

        if (t >= 1.0f)
        {
            _flyingToPoint = false;
        }

        return t;
    }

    /// <summary>
    /// Picks a random index from 0 to range minus 1 that differs from the given one: on a repeat it
    /// steps down if above 1, otherwise up. With range 5, a repeat of 0 gives 1, 1 gives 2 and 4
    /// gives 3. Range must be at least 2 for the step to stay in bounds.
    /// </summary>
    private int RandomIndex(int index, int range)
    {
        int oldIndex = index;
        index = UnityEngine.Random.Range(0, range);

        if (oldIndex == index)
        {
            if (index > 1)
            {
                index--;
            }
            else
            {
                index++;
            }
        }

        return index;
    }

    /// <summary>
    /// Returns a sine bob with a period of about 3.14 seconds scaled by hoverAmplitude. Each call
    /// moves the amplitude toward its target by a fraction equal to game time times 0.001, clamped
    /// to 1; at 100 seconds of game time each call closes 10% of the gap.
    /// </summary>
    private float GetHover()
    {
        if (hoverAmplitude != hoverTargetAmplitude)
        {
            hoverAmplitude = linearInterpolation(hoverAmplitude, hoverTargetAmplitude, Mathf.Clamp01((float)(Game.Instance._pTime * .001)));
        }

        const float WIBBLE_SPEED = 2f;
        return Mathf.Sin(Game.Instance._pTime * WIBBLE_SPEED) * hoverAmplitude;
    }

    private float linearInterpolation(float x, float y, float segment)
    {
        return x * (1.0f - segment) + y * segment;
    }

    private float FastDistance(Vector3 p1, Vector3 p2)
    {
        return (p1 - p2).sqrMagnitude;
    }

    /// <summary>
    /// Blends the ease-in curve t squared and the ease-out curve t times (2 minus t) by t itself,
    /// giving an S shape: 0.25 maps to about 0.16 and 0.5 to 0.5.
    /// </summary>
    private float EaseInOut(float time, float duration)
    {
        float t2 = time * time;
        float one_t = -1f * time * (time - 2.0f);
        return Mathf.Lerp(t2, one_t, time);
    }

    /// <summary>
    /// Reinitialises the Enemy, marks it flying with animations overridden and ground and action
    /// flags cleared, and places it at the background point facing that point's forward direction.
    /// Runs on every entry to IDLE, including when the player leaves mech mode mid-approach.
    /// </summary>
    private void Reset()
    {
        _enemy.Initialise();

        _enemy._pFlying = true;
        _enemy._pDriveVel = Vector3.zero;
        _enemy._pOverrideAnimations = true;

        _enemy._pThrowing = false;
        _enemy._pRunning = false;
        _enemy._pJumping = false;
        _enemy._pFalling = false;

        //ensure physbody is reset to kinematic
        if (_enemy._pPhysicsBody != null && _enemy._pPhysicsBody.enabled == false)
        {
            _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemy._pPhysicsBody.enabled = false;
        }


        _enemy._pDriveVel = Vector3.zero;

        _enemy.transform.position = _backgroundPoint.transform.position;
        _enemy.transform.rotation = _backgroundPoint.transform.rotation;

        _enemy._pTargetDirection = _backgroundPoint.transform.forward;
    }

    /// <summary>
    /// Lowers the jumper count, so egg runs can resume once enough jumpers have died.
    /// </summary>
    public void NotifyOfDeath()
    {
        _pNumJumpersSpawned--;
    }

    public override bool OnCollisionWith(PhysicsBody otherBody)
    {
        //need to check for enemies here to stop other enemies snagging the boss on their way down from dropped eggs
        if (otherBody.tag == _cTagEnemy)
        {
            return false;
        }
        return true;

    }

    /// <summary>
    /// Callback for the looping flap sound; it stays silent when there is no game or player, when
    /// the player is out of mech mode, during action sequences, or when no flap sounds are
    /// assigned.
    /// </summary>
    void _PlayFlapSound()
    {
        if (Game.Instance == null)
        {
            return;
        }

        if (Game.Instance.player == null)
        {
            return;
        }
        if (Game.Instance.player.isMech == false)
        {
            return;
        }
        if (Game.Instance._pInActionSequence == true)
        {
            return;
        }

        if (soundsOnFlapWings != null && soundsOnFlapWings.Length > 0)
        {
            _enemy.PlaySoundFromList(soundsOnFlapWings, transform.position);
        }
    }

    /// <summary>
    /// Only runs while the Enemy is flagged flying. _flyAnimNormTime is passed by reference so the
    /// helper can keep the Fly animation's normalised time on layer 0 between frames.
    /// </summary>
    void _UpdateFlapSounds(float dt)
    {
        if (_enemy._pFlying)
        {
            Enemy.UpdateLoopingAnimSound(_enemy._pAnimator, 0, "Fly", _flapSoundTimeOffset, ref _flyAnimNormTime, _PlayFlapSound);
        }
    }
}
