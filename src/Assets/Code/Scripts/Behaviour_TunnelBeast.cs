/*
 * Drives a boss that hangs at an attach point on the level rig, waits out a timed phase of falling
 * floors, then leaps onto a floor near the player. It roams under physics with a seek-player
 * sub-behaviour, arcs back and repeats. Update runs the state machine only while the game runs and
 * the player is in mech form. When the player leaves mech form, the boss is forced to IDLE, which
 * pins it to the attach point and lets floors drop again. The leap's last-frame velocity is handed
 * to the physics body on landing, so the motion carries into roaming.
 */
using UnityEngine;

public class Behaviour_TunnelBeast : BehaviourBase
{
    private const string _cTagEnemy = "Enemy";
    private const string _cBossAttachPoint = "BossAttachPoint";
    private const string _cInnerPlatforms = "Inner Platforms";

    /// <summary>
    /// Seconds the boss tracks the attach point before it stops the floors from dropping.
    /// </summary>
    private const float _cPhase1Duration = 7.0f;
    private const float _cJumpDuration = 1.0f;
    private const float _cJumpDelay = 0.0f;
    /// <summary>
    /// Seconds of roaming on the level before the boss jumps back.
    /// </summary>
    private const float _cOnPlatformTime = 10.0f;

    /// <summary>
    /// Distance the arc centre sits below the midpoint in SlerpTransform. The farther below, the
    /// flatter the arc.
    /// </summary>
    private Vector3 _centerOffset = new Vector3(0.0f, 3.0f, 0.0f);

    public string[] soundsOnJumpDown;

    private GameObject _bossAttachPoint;

    private UnstableFloorArray _unstableFloors;

    /// <summary>
    /// Makes Initialise run its rig lookups once, although Awake calls it and Reset can call it
    /// again.
    /// </summary>
    private bool _initialised = false;

    private Enemy _enemy;
    private enum STATE_BEH_BASICF
    {
        IDLE = 0,
        WAITING_FOR_PHASE1_END,
        JUMP_TO_PLAYER,
        ON_LEVEL,
        JUMPING_TO_BACK,
        INVALID
    }
    private STATE_BEH_BASICF _state = STATE_BEH_BASICF.IDLE;
    private float _stateSwitchTime = 0.0f;
    private float _jumpStartTime;
    private Vector3 _chosenJumpPos;
    /// <summary>
    /// Holds the start position during a leap frame and then the velocity derived from it. The last
    /// value becomes the roaming start velocity.
    /// </summary>
    private Vector3 _jumpToPlayerVel;
    private Vector3 _lastLevelPos;

    /// <summary>
    /// Seek-player helper added in Awake. This class switches _pIsActiveSub on only for the
    /// ON_LEVEL state.
    /// </summary>
    Behaviour_SeekPlayer _followerSub;

    /// <summary>
    /// Awake adds the sub-behaviour before initialising, because Initialise uses _followerSub.
    /// Initialise also dereferences LevelRigSetup._pInstance without a check.
    /// </summary>
    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
        _followerSub = AddSubBehaviour<Behaviour_SeekPlayer>();
        _followerSub.rubberBand = false;
        Initialise();
    }

    /// <summary>
    /// Re-enabling resets the boss to IDLE with its body kinematic and disabled. The checks skip
    /// this when no Enemy or physics body is available.
    /// </summary>
    private void OnEnable()
    {
        if (_enemy != null && _enemy._pPhysicsBody != null) {
            _enemy._pPhysicsBody._motionType = PhysicsBody.EMotionType.Kinematic;
            _enemy._pPhysicsBody.enabled = false;

            ChangeState(STATE_BEH_BASICF.IDLE);
        }
    }

    private void Start()
    {
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    public override void Initialise()
    {
        if (_initialised) {
            return;
        }

        _state = STATE_BEH_BASICF.IDLE;
        _followerSub._pIsActiveSub = false;
        _bossAttachPoint = LevelRigSetup._pInstance.GetNamedObject(_cBossAttachPoint);
        _unstableFloors = LevelRigSetup._pInstance.GetNamedObject(_cInnerPlatforms).GetComponent<UnstableFloorArray>();
        _initialised = true;
    }

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    }

    /// <summary>
    /// A world floor hit snaps the boss back to the attach point by way of IDLE.
    /// </summary>
    public override void OnHitWorldFloor()
    {
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    private void Update()
    {
        if (Game.Instance._pPaused || Game.Instance._pGameWon) {
            return;
        }

        if (!Game.Instance.player.isMech) {
            // Leaving mech form forces IDLE once, resetting the position and floors. Nothing else
            // runs until the player is in mech form again.
            if (_state != STATE_BEH_BASICF.IDLE) {
                ChangeState(STATE_BEH_BASICF.IDLE);
            }
            return;
        }

        // Frame time is passed down for the leap's velocity estimate.
        float dt = Time.deltaTime;
        UpdateState(dt);
    }

    private void ChangeState(STATE_BEH_BASICF newState)
    {
        _state = newState;

        switch (_state) {
            case STATE_BEH_BASICF.IDLE:
                OnStartIdle();
                break;
            case STATE_BEH_BASICF.WAITING_FOR_PHASE1_END:
                OnStartWaitingForPhase1End();
                break;
            case STATE_BEH_BASICF.JUMP_TO_PLAYER:
                OnStartJumpToPlayer();
                break;
            case STATE_BEH_BASICF.ON_LEVEL:
                OnStartLevelRoam();
                break;
            case STATE_BEH_BASICF.JUMPING_TO_BACK:
                OnStartJumpingToBack();
                break;
        }
    }

    private void UpdateState(float dt)
    {
        switch (_state) {
            case STATE_BEH_BASICF.IDLE:
                UpdateIdle();
                break;
            case STATE_BEH_BASICF.WAITING_FOR_PHASE1_END:
                UpdateWaitingForPhase1End();
                break;
            case STATE_BEH_BASICF.JUMP_TO_PLAYER:
                UpdateJumpToPlayer(dt);
                break;
            case STATE_BEH_BASICF.ON_LEVEL:
                UpdateLevelRoam();
                break;
            case STATE_BEH_BASICF.JUMPING_TO_BACK:
                UpdateJumpingToBack();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Prepares the arc back to the attach point, which starts on the next update with no delay.
    /// </summary>
    private void OnStartJumpingToBack()
    {
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = false;
        _enemy._pOverrideAnimations = true;
        _enemy._pRunning = false;
        _enemy._pJumping = true;
        _enemy._pFalling = false;
        _enemy._pMeleeLight = false;

        Vector3 directionToDestination = (_bossAttachPoint.transform.position - transform.position).normalized;
        directionToDestination.y = 0.0f;
        _enemy._pTargetDirection = directionToDestination;
        _jumpStartTime = Game.Instance._pTime;
        _lastLevelPos = transform.position;
    }

    private void UpdateJumpingToBack()
    {
        if (Game.Instance._pTime < _jumpStartTime) {
            return;
        }

        // The attach point is re-read each frame, so the arc follows it if it moves.
        float lt = SlerpTransform(_lastLevelPos, _bossAttachPoint.transform.position, _centerOffset, _jumpStartTime, _cJumpDuration);
        if (lt >= 0.5f) {
            _enemy._pFalling = true;
        }      
        if (lt >= 1.0f) {
            _enemy._pFalling = false;
            _enemy._pJumping = false;
            ChangeState(STATE_BEH_BASICF.IDLE);
        }
    }

    /// <summary>
    /// Hands the boss to physics at its landing position with the velocity measured on the leap's
    /// last frame and enables seeking. _jumpStartTime is reused here as the deadline for jumping
    /// back, _cOnPlatformTime seconds later.
    /// </summary>
    private void OnStartLevelRoam()
    {
        _enemy._pAutoUpdateFacing = true;
        _enemy._pOverrideAnimations = false;
        _enemy._pJumping = false;
        _enemy._pFalling = false;

        _enemy._pPhysicsBody.ResetGround();
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Dynamic;
        _enemy._pPhysicsBody.enabled = true;
        _enemy._pPhysicsBody.ScenePosition = _enemy.transform.position;
        _enemy._pPhysicsBody.SceneVelocity = _jumpToPlayerVel;
        _followerSub._pIsActiveSub = true;
        _jumpStartTime = Game.Instance._pTime + _cOnPlatformTime;
    }

    private void UpdateLevelRoam()
    {
        if(Game.Instance._pTime > _jumpStartTime) {
            _followerSub._pIsActiveSub = false;
            ChangeState(STATE_BEH_BASICF.JUMPING_TO_BACK);
        }
    }

    /// <summary>
    /// Among floors that are not falling, picks the one nearest the player whose squared distance
    /// exceeds 2, so no floor within about 1.41 units of the player is chosen. For squared
    /// distances 1.5, 9 and 4, the first is skipped, 9 becomes the first candidate and 4 then
    /// replaces it.
    /// </summary>
    private void OnStartJumpToPlayer()
    {
        _enemy.PlaySoundFromList(soundsOnJumpDown, transform.position);
        _enemy._pOverrideAnimations = true;
        _enemy._pJumping = true;
        _enemy._pFalling = false;
        Game.Instance.gameCamera._pCameraShake = false;

        _jumpStartTime = Game.Instance._pTime;

        int numFloors = _unstableFloors.floors.Length;
        // A large starting value, so any qualifying distance is smaller.
        float bestDist = 1e10f;
        UnstableFloor chosenFloor = null;
        for (int i=0;i<numFloors; i++) {
            if (_unstableFloors.floors[i]._pIsFalling) {
                continue;
            }

            if (chosenFloor == null && (_unstableFloors.floors[i].transform.position - Game.Instance.player.transform.position).sqrMagnitude > 2.0f) {
                chosenFloor = _unstableFloors.floors[i];
                bestDist = (_unstableFloors.floors[i].transform.position - Game.Instance.player.transform.position).sqrMagnitude;
            }
            else {
                float currDist = (_unstableFloors.floors[i].transform.position - Game.Instance.player.transform.position).sqrMagnitude;
                if((currDist < bestDist) && currDist > 2.0f) {
                    bestDist = currDist;
                    chosenFloor = _unstableFloors.floors[i];
                }
            }
        }

        Debug.Log("Best dist was: " + bestDist);

        // The landing point is one unit above the chosen floor's position.
        _chosenJumpPos = chosenFloor.transform.position + Vector3.up;
        _jumpToPlayerVel = Vector3.zero;
    }

    /// <summary>
    /// Follows the arc from the attach point to the chosen floor and estimates velocity from this
    /// frame's displacement over dt. For example, 0.2 units moved in a 0.02 s frame gives 10
    /// units/s.
    /// </summary>
    private void UpdateJumpToPlayer(float dt)
    {
        if (Game.Instance._pTime < _jumpStartTime) {
            return;
        }

        _jumpToPlayerVel = transform.position;
        float lt = SlerpTransform(_bossAttachPoint.transform.position, _chosenJumpPos, _centerOffset, _jumpStartTime, _cJumpDuration);
        _jumpToPlayerVel = (transform.position - _jumpToPlayerVel)/dt;

        // Landing is checked first, so the final frame clears both flags before ON_LEVEL starts.
        if (lt >= 1.0f) {
            _enemy._pFalling = false;
            _enemy._pJumping = false;
            ChangeState(STATE_BEH_BASICF.ON_LEVEL);
        }
        else if (lt >= 0.5f) {
            _enemy._pFalling = true;
        }
    }

    private void OnStartWaitingForPhase1End()
    {
        _stateSwitchTime = Game.Instance._pTime + _cPhase1Duration;
    }

    /// <summary>
    /// Until the phase ends, the boss keeps copying the attach point. After that, drops are stopped
    /// every frame and tracking ceases until the floor array reports safe.
    /// </summary>
    private void UpdateWaitingForPhase1End()
    {
        // Check if floors are still falling before we begin descending
        if (Game.Instance._pTime > _stateSwitchTime && _unstableFloors._pIsSafe) {
            _unstableFloors.SetCanDrop(false);
            ChangeState(STATE_BEH_BASICF.JUMP_TO_PLAYER);
        }
        else if (Game.Instance._pTime > _stateSwitchTime) {
            _unstableFloors.SetCanDrop(false);
        }
        else {
            TrackTransform();
        }
    }

    private void OnStartIdle()
    {
        Reset();
    }

    private void UpdateIdle()
    {
        if (Game.Instance.player.isMech) { 
            ChangeState(STATE_BEH_BASICF.WAITING_FOR_PHASE1_END);
        }
    }

    /// <summary>
    /// Restores the hanging pose and lets floors drop again. Physics is switched to kinematic and
    /// disabled only if it was enabled.
    /// </summary>
    private void Reset()
    {
        if (!_initialised) {
            Initialise();
        }

        _followerSub._pIsActiveSub = false;
        _enemy._pOverrideAnimations = true;
        _enemy._pRunning = false;
        _enemy._pJumping = false;
        _enemy._pFalling = false;
        _enemy._pStomping = false;
        _enemy._pAutoUpdateFacing = false;
        if(_enemy._pPhysicsBody.enabled) { 
            _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemy._pPhysicsBody.enabled = false;
        }
        _enemy._pDriveVel = Vector3.zero;
        _enemy.transform.position = _bossAttachPoint.transform.position;
        _enemy.transform.rotation = _bossAttachPoint.transform.rotation;
        _enemy._pTargetDirection = _bossAttachPoint.transform.forward;
        _unstableFloors.SetCanDrop(true);
    }

    /// <summary>
    /// Reports false for bodies tagged Enemy and true for all others.
    /// </summary>
    public override bool OnCollisionWith(PhysicsBody otherBody)
    {
        if (otherBody.tag == _cTagEnemy) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locks the boss's position, rotation and facing to the attach point.
    /// </summary>
    private void TrackTransform()
    {
        _enemy.transform.position = _bossAttachPoint.transform.position;
        _enemy.transform.rotation = _bossAttachPoint.transform.rotation;
        _enemy._pTargetDirection = _bossAttachPoint.transform.forward;
    }

    /// <summary>
    /// Same arc helper as in Behaviour_SplitterBeast: the centre sits centerOffset below the
    /// midpoint, motion is eased by lt squared, and lt is returned unclamped. With the 1 s
    /// duration, lt is 0.5 at 0.5 s but the slerp factor is only 0.25.
    /// </summary>
    private float SlerpTransform(Vector3 a, Vector3 b, Vector3 centerOffset, float startTime, float dur)
    {
        Vector3 center = (a + b) * 0.5f;
        center -= centerOffset;
        Vector3 relCenter = a - center;
        Vector3 endRelCenter = b - center;

        float timePassed = Game.Instance._pTime - startTime;
        float lt = timePassed / dur;

        Vector3 newPos = Vector3.Slerp(relCenter, endRelCenter, (lt * lt)) + center;
        transform.position = newPos;

        return lt;
    }
}
