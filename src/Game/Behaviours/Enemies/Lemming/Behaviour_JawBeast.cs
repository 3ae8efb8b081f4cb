/*
 * Runs a boss cycle between a background perch and the level. Idle hands over at once to barrel
 * launching from the background point. After three throws the boss arcs down to the jump point
 * farthest from the player, roams with a player-seeking sub-behaviour for a fixed time, then arcs
 * back to launch again. ChangeState runs each state's entry method once, and Update dispatches
 * per-frame work through UpdateState. Update skips all work during pauses, wins and action
 * sequences, and drops to idle when the player leaves the mech. The physics body is kinematic and
 * disabled except while on the level, and SlerpTransform moves the transform directly during both
 * jumps.
 */
using UnityEngine;

public class Behaviour_JawBeast : BehaviourBase
{
    const string _cTagEnemy = "Enemy";

    /// <summary>
    /// Seconds spent roaming on the level before jumping back.
    /// </summary>
    const float _cOnPlatformTime = 10.0f;
    /// <summary>
    /// Seconds each jump arc takes once it starts moving.
    /// </summary>
    const float _cJumpDuration = 1.0f;
    /// <summary>
    /// Wait before either jump starts moving.
    /// </summary>
    const float _cJumpDelay = 0.5f;
    public Transform handTransform;

    public string[] soundsOnThrow;
    public string[] soundsOnJumpDown;

    const string _cBossBackgroundPoint = "Boss_BackgroundPoint";

    const string _cBossLevelJumpToPoint1 = "Boss_LevelPoint1";
    const string _cBossLevelJumpToPoint2 = "Boss_LevelPoint2";
    const string _cBossLevelJumpToPoint3 = "Boss_LevelPoint3";
    const string _cBossLevelJumpToPoint4 = "Boss_LevelPoint4";
    const string _cBossLevelJumpToPoint5 = "Boss_LevelPoint5";

    const string _cProjectileName = "Jawbeast Projectile";

    /// <summary>
    /// X bounds applied to predicted barrel targets.
    /// </summary>
    const float _cMinLevelX = -6.5f;
    const float _cMaxLevelX = 6.5f;
    /// <summary>
    /// Seconds between throws, and also the wait before the first throw.
    /// </summary>
    const float _cTimeBetweenBarrelLaunches = 2.0f;
    /// <summary>
    /// Throws per stay on the background. With 2 s spacing, throws land at 2, 4 and 6 s after
    /// launching begins, and the jump down starts at 8 s.
    /// </summary>
    const int _cNumBarrelsUntilLevelEntry = 3;

    /// <summary>
    /// The arc centre sits this far below the jump midpoint; see SlerpTransform.
    /// </summary>
    private Vector3 _centerOffset = new Vector3(0.0f, 3.0f, 0.0f);


    private float _nextBarrelLaunchTime;
    /// <summary>
    /// Serves as both the end of the level roam and the moment a jump starts moving.
    /// </summary>
    private float _jumpStartTime;
    private int _numBarrelsLeft;

    private GameObject _backgroundPoint;
    private GameObject[] _bossLevelJumpToPoints;

    private Behaviour_SeekPlayer _followerSub;

    /// <summary>
    /// Position where the level roam ended, used as the start of the jump back.
    /// </summary>
    private Vector3 _lastLevelPos;
    /// <summary>
    /// Target of the jump down, fixed on entry to that state.
    /// </summary>
    private Vector3 _chosenJumpPos;

    private Enemy _enemyOwner;
    /// <summary>
    /// Holds the projectile only during one throw and is cleared right after launch.
    /// </summary>
    private JawBeastProjectile _dummyProjectile;

    private enum STATE_BEH_BASICF
    {
        IDLE   = 0,
        LAUNCHING_BARRELS = 1,
        JUMPING_TO_LEVEL = 2,
        ON_LEVEL = 3,
        JUMPING_TO_BACK = 4,
        INVALID = 5
    };

    private STATE_BEH_BASICF _state;

    #region update_functions
    /// <summary>
    /// Initialise writes to _followerSub, so the sub-behaviour is added before it runs.
    /// </summary>
    private void Awake()
    {
        _enemyOwner = GetComponent<Enemy>();

        _followerSub = AddSubBehaviour<Behaviour_SeekPlayer>();
        _followerSub.rubberBand = false;

        Initialise();
    }

    void Start()
    {
        if(_enemyOwner == null)
        {
            _enemyOwner = GetComponent<Enemy>();
        }

        // The body stays kinematic and disabled until the boss lands on the level.
        if(_enemyOwner._pPhysicsBody.enabled)
        {
            _enemyOwner._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemyOwner._pPhysicsBody.enabled = false;
        }

        // Needs _backgroundPoint from Initialise, which Awake has already run.
        _enemyOwner._pTargetDirection = _backgroundPoint.transform.forward;
    }

    public override void Initialise()
    {
        _followerSub._pIsActiveSub = false;
        _state = STATE_BEH_BASICF.IDLE; // Default state
        // Later code uses these named objects without null checks, so they must exist in the level
        // rig.
        _backgroundPoint = LevelRigSetup._pInstance.GetNamedObject(_cBossBackgroundPoint);

        // Five candidate landing points; the jump down picks the one farthest from the player.
        _bossLevelJumpToPoints = new GameObject[] {
            LevelRigSetup._pInstance.GetNamedObject(_cBossLevelJumpToPoint1),
            LevelRigSetup._pInstance.GetNamedObject(_cBossLevelJumpToPoint2),
            LevelRigSetup._pInstance.GetNamedObject(_cBossLevelJumpToPoint3),
            LevelRigSetup._pInstance.GetNamedObject(_cBossLevelJumpToPoint4),
            LevelRigSetup._pInstance.GetNamedObject(_cBossLevelJumpToPoint5)
             };
    } // Initialise

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    } // OnDeath

    void Update()
    {
        // Action sequences also stop all state work here, including jumps in flight.
        if (Game.Instance._pPaused || Game.Instance._pGameWon || Game.Instance._pInActionSequence)
        {
            return;
        }

        //If the mech isn't out just act like idle - no enemies when on foot
        if (!Game.Instance.player.isMech)
        {
            // Only the first frame out of the mech resets the boss to the background.
            if(_state != STATE_BEH_BASICF.IDLE)
            {
                ChangeState(STATE_BEH_BASICF.IDLE);
            }
            return;
        }

        UpdateState();
    }
    #endregion //update_functions

    #region statemachine_funcs

    void ChangeState(STATE_BEH_BASICF newState)
    {
        // Runs once; the entry method executes before ChangeState returns, so the change takes
        // effect within this frame.
        do
        {
            _state = newState;
            switch (_state)
            {
                case STATE_BEH_BASICF.IDLE:
                {
                    OnStartIdle();
                }
                break;
                case STATE_BEH_BASICF.ON_LEVEL:
                {
                    OnStartLevelRoam();
                }
                break;
                case STATE_BEH_BASICF.LAUNCHING_BARRELS:
                    {
                        OnStartLaunchingBarrels();
                    }
                    break;
                case STATE_BEH_BASICF.JUMPING_TO_LEVEL:
                    {
                        OnStartJumpingToLevel();
                    }
                    break;
                case STATE_BEH_BASICF.JUMPING_TO_BACK:
                    {
                        OnStartJumpingToBack();
                    }
                break;
                default:
                    break;
            }
        } while (false);
    }
    void UpdateState()
    {
        switch (_state)
        {
            case STATE_BEH_BASICF.IDLE:
                {
                    UpdateIdle();
                }
                break;
            case STATE_BEH_BASICF.LAUNCHING_BARRELS:
                {
                    UpdateLaunchingBarrels();
                }
                break;
            case STATE_BEH_BASICF.ON_LEVEL:
                {
                    UpdateLevelRoam();
                }
                break;
            case STATE_BEH_BASICF.JUMPING_TO_LEVEL:
                {
                    UpdateJumpingToLevel();
                }
                break;
            case STATE_BEH_BASICF.JUMPING_TO_BACK:
                {
                    UpdateJumpingToBack();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Enters the level: the body becomes dynamic at the current transform position so physics
    /// takes over from the scripted jump, seeking turns on, and the jump back is scheduled
    /// _cOnPlatformTime ahead.
    /// </summary>
    void OnStartLevelRoam()
    {
        _enemyOwner._pOverrideAnimations = false;
        _enemyOwner._pJumping = false;
        _enemyOwner._pFalling = false;

        _enemyOwner._pPhysicsBody.enabled = true;
        // Syncs the body to the landing spot before it turns dynamic, so physics starts where the
        // arc ended.
        _enemyOwner._pPhysicsBody.ScenePosition = _enemyOwner.transform.position;
        _enemyOwner._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Dynamic;
        
        _followerSub._pIsActiveSub = true;
        _jumpStartTime = Game.Instance._pTime + _cOnPlatformTime;
    }
    void UpdateLevelRoam()
    {
        // Seeking stops before the jump so it no longer drives the boss during the arc.
        if(Game.Instance._pTime > _jumpStartTime)
        {
            _followerSub._pIsActiveSub = false;
            ChangeState(STATE_BEH_BASICF.JUMPING_TO_BACK);
        }
    }

    void OnStartIdle()
    {
        Reset();
    }

    void UpdateIdle()
    {
        // Idle lasts one update; Reset has already placed the boss at the background, so launching
        // starts straight away.
        ChangeState(STATE_BEH_BASICF.LAUNCHING_BARRELS);
    }

    void OnStartLaunchingBarrels()
    {
        _enemyOwner._pOverrideAnimations = true;
        _enemyOwner._pThrowing = false;
        _enemyOwner._pRunning = false;
        _enemyOwner._pJumping = false;
        _enemyOwner._pFalling = false;

        _numBarrelsLeft = _cNumBarrelsUntilLevelEntry;

        if(_enemyOwner._pPhysicsBody.enabled)
        {
            _enemyOwner._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemyOwner._pPhysicsBody.enabled = false;
        }

        // Snaps the boss to the background point and its facing, whatever state it came from.
        _enemyOwner.transform.position = _backgroundPoint.transform.position;
        _enemyOwner.transform.rotation = _backgroundPoint.transform.rotation;
        _enemyOwner._pTargetDirection = _backgroundPoint.transform.forward;

        // The first throw waits a full interval.
        _nextBarrelLaunchTime = Game.Instance._pTime + _cTimeBetweenBarrelLaunches;
    }

    void OnStartJumpingToBack()
    {
        // Physics is switched off so only the scripted arc moves the transform.
        _enemyOwner._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemyOwner._pPhysicsBody.enabled = false;

        _enemyOwner._pOverrideAnimations = true;
        _enemyOwner._pRunning = false;
        _enemyOwner._pJumping = true;
        _enemyOwner._pFalling = false;
        _enemyOwner._pMeleeLight = false;

        // Horizontal facing toward the background point.
        Vector3 backgroundForward = (_backgroundPoint.transform.position - transform.position).normalized;
        backgroundForward.y = 0.0f;

        _enemyOwner._pTargetDirection = backgroundForward;

        // Movement waits _cJumpDelay, and the arc starts from the _lastLevelPos captured below.
        _jumpStartTime = Game.Instance._pTime + _cJumpDelay;
        _lastLevelPos = transform.position;
    }
    void UpdateJumpingToBack()
    {
        // The boss holds still during the delay.
        if(Game.Instance._pTime < _jumpStartTime)
        {
            return;
        }


        // Progress of 1 or more ends the jump.
        float timeFraction = SlerpTransform(_lastLevelPos, _backgroundPoint.transform.position, _centerOffset, _jumpStartTime, _cJumpDuration);

        if (timeFraction >= 1.0f)
        {
            ChangeState(STATE_BEH_BASICF.LAUNCHING_BARRELS);
        }
    }

    void OnStartJumpingToLevel()
    {
        _enemyOwner._pOverrideAnimations = true;
        _enemyOwner._pJumping = true;
        _enemyOwner._pFalling = false;

        // Movement begins after the delay.
        _jumpStartTime = Game.Instance._pTime + _cJumpDelay;

        //Find furthest away player position from the list of possible locations.
        Vector3 actorPos = Game.Instance.player.transform.position;

        int numPoints = _bossLevelJumpToPoints.Length;
        // Picks the farthest point by squared distance from the player's position at entry; for
        // example, 9, 25 and 4 choose index 1. Index 0 remains if every distance is zero.
        float furthestAway = 0.0f;
        int furthestIndex = 0;

        for(int i = 0; i < numPoints; i++)
        {
            float dist = (_bossLevelJumpToPoints[i].transform.position - actorPos).sqrMagnitude;

            if(dist > furthestAway)
            {
                furthestAway = dist;
                furthestIndex = i;
            }
        }

        _chosenJumpPos = _bossLevelJumpToPoints[furthestIndex].transform.position;
        _enemyOwner.PlaySoundFromList(soundsOnJumpDown, transform.position);
    }

    void UpdateJumpingToLevel()
    {
        if(Game.Instance._pTime < _jumpStartTime)
        {
            return;
        }

        // The jump down always starts from the background point, not from the current transform.
        float timeFraction = SlerpTransform(_backgroundPoint.transform.position, _chosenJumpPos, _centerOffset, _jumpStartTime, _cJumpDuration);

        if (timeFraction >= 1.0f)
        {
            ChangeState(STATE_BEH_BASICF.ON_LEVEL);
        }
    }

    /// <summary>
    /// Moves the transform along an arc from a to b around a centre placed centerOffset below their
    /// midpoint, and returns elapsed time divided by dur.
    /// </summary>
    float SlerpTransform(Vector3 a, Vector3 b, Vector3 centerOffset, float startTime, float dur)
    {
        Vector3 center = (a + b) * 0.5f;
        // With the default offset the centre sits 3 units below the midpoint; for example,
        // a=(0,10,0) and b=(4,0,0) give midpoint (2,5,0) and centre (2,2,0), and the path bows
        // away from it.
        center -= centerOffset;
        Vector3 aRelCenter = a - center;
        Vector3 bRelCenter = b - center;

        // Not clamped, so it can exceed 1 on the last frame; dur must be non-zero.
        float timeFraction = (Game.Instance._pTime - startTime) / dur;
        // Squaring eases in, so half the time (0.5) covers 0.25 of the arc. Vector3.Slerp clamps
        // its factor to 0..1, so any overshoot leaves the boss at b.
        Vector3 pos = Vector3.Slerp(aRelCenter, bRelCenter, timeFraction * timeFraction) + center;
        transform.position = pos;

        return timeFraction;
    }

    void UpdateLaunchingBarrels()
    {
        //If the player runs away stop throwing until they return
        if(!Game.Instance.player.isMech)
        {
            return;
        }

        // Cleared every frame so _pThrowing is true only on the frame a barrel is thrown.
        _enemyOwner._pThrowing = false;

        if(Game.Instance._pTime < _nextBarrelLaunchTime)
        {
            return;
        }

        // The transition is checked only when the throw timer expires, so the jump follows the
        // last throw by one full interval.
        if(_numBarrelsLeft == 0)
        {
            ChangeState(STATE_BEH_BASICF.JUMPING_TO_LEVEL);
        }
        else
        {
            _enemyOwner._pThrowing = true;
            _nextBarrelLaunchTime = Game.Instance._pTime + _cTimeBetweenBarrelLaunches;

            // Pooled projectile spawned at the hand with the hand's rotation.
            GameObject instance = Pooling.ObjectPool.Instantiate(_cProjectileName, handTransform.position, handTransform.rotation);
            _dummyProjectile = instance.GetComponent<JawBeastProjectile>();

            // Without a JawBeastProjectile component nothing is launched and no sound plays, but
            // the barrel still counts.
            if(_dummyProjectile != null)
            {
                PlaySoundFromList(soundsOnThrow, handTransform.position);

                _dummyProjectile._ownerInstanceId = gameObject.GetInstanceID();
                _dummyProjectile.BeginLaunch(handTransform.position, PredictPlayerPosition());
                _dummyProjectile = null;
            }

            _numBarrelsLeft--;
        }
    }

    /// <summary>
    /// Aims at the player's position moved along x by minus their drive velocity's x, clamped to
    /// the level bounds; for example, x 5 with drive x -3 gives 8, clamped to 6.5. With zero drive
    /// velocity the position comes back unclamped, and y and z never change.
    /// </summary>
    Vector3 PredictPlayerPosition()
    {
        if(Game.Instance.player._pDriveVel == Vector3.zero)
        {
            return Game.Instance.player.transform.position;
        }
        
        Vector3 position = Game.Instance.player.transform.position;
        position.x -= Game.Instance.player._pDriveVel.x;
        position.x = Mathf.Clamp(position.x, _cMinLevelX, _cMaxLevelX);

        return position;
    }


    /// <summary>
    /// Puts the boss back on the background in its throwing pose, with physics disabled and no
    /// drive velocity; entering idle calls it.
    /// </summary>
    void Reset()
    {
        _enemyOwner._pDriveVel = Vector3.zero;

        _enemyOwner._pOverrideAnimations = true;
        _enemyOwner._pThrowing = false;
        _enemyOwner._pRunning = false;
        _enemyOwner._pJumping = false;
        _enemyOwner._pFalling = false;

        if(_enemyOwner._pPhysicsBody.enabled)
        {
            _enemyOwner._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemyOwner._pPhysicsBody.enabled = false;
        }
        _enemyOwner._pDriveVel = Vector3.zero;

        _enemyOwner.transform.position = _backgroundPoint.transform.position;
        _enemyOwner.transform.rotation = _backgroundPoint.transform.rotation;
        _enemyOwner._pTargetDirection = _backgroundPoint.transform.forward;
    }

    #endregion //statemachine_funcs

    /// <summary>
    /// Bodies tagged Enemy get false and every other body gets true.
    /// </summary>
    public override bool OnCollisionWith(PhysicsBody otherBody)
    {
        if(otherBody.tag == _cTagEnemy)
        {
            return false;
        }

        return true;
    }
} // Behaviour_JawBeast
