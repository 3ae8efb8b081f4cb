/*
 * Runs a boss loop that advances only while the player is a mech. IDLE resets the boss to the
 * first back point. BACK_ROAM moves it through the back points at one second per leg. START_STOMP
 * stomps with camera shake and starts a timed wave of falling crystals. DROP_DOWN switches to
 * dynamic physics and jumps toward the player while a Behaviour_SeekPlayer sub-behaviour chases.
 * JUMP_BACK_UP lerps the boss back to the first point, and then roaming starts again. Leaving mech
 * mode or hitting the world floor returns it to IDLE, and a pause or a won game freezes it.
 */
using UnityEngine;

public class Behaviour_CrystalBeast : BehaviourBase
{
    const string _cTagEnemy = "Enemy";
    const string _cBossBackPoint1 = "Boss_BackPoint1";
    const string _cBossBackPoint2 = "Boss_BackPoint2";
    const string _cBossBackPoint3 = "Boss_BackPoint3";
    const string _cDropCrystalRef = "DropCrystals";
    const string _cDustRef = "mechStompDust";
    const string _cDebrisRef = "fallingDebris";

    /// <summary>
    /// Impact window as a fraction of the looping stomp animation; sound, dust, crystals and camera
    /// shake happen inside it.
    /// </summary>
    const float _cStompStartCriticalSection = 0.4f;
    const float _cStompEndCriticialSection = 0.7f;
    const float _cDropCrystalDistanceThresh = 0.9f;
    const float _cRoamTime = 1f;
    const float _cStompDelay = 1f;

    private enum STATE_BEH_BASICF
    {
        IDLE,
        BACK_ROAM,
        START_STOMP,
        DROP_DOWN,
        JUMP_BACK_UP,
        INVALID,
    }


    
    public string[] soundsOnJumpDown;
    public float meleeStateDuration = 10f;
    public Transform handTransform;
    public Transform rightFoot;
    public string stompSound = "crystalbeaststomp";
    
    Vector3 _targOffsetVel = new Vector3();
    GameObject[] _bossBackPoints = null;
    GameObject _debris = null;
    /// <summary>
    /// Set to 3 when a stomp phase starts; TriggerCrystalDropSequence zeroes it, which lets the
    /// stomp finish after the current window.
    /// </summary>
    int _numStompsLeft = 3;
    float _startRoamTime = 0f;
    int _currentRoamIndex = 0;
    Vector3 _startRoamPos;

    float _startStompTime = 0f;
    DropCrystal[] _dropCrystals = null;
    /// <summary>
    /// Earliest time DROP_DOWN may begin once stomping has ended.
    /// </summary>
    float _stompExitTime = 0f;

    float _jumpStartTime = 0f;
    Vector3 _jumpStartPos;

    float _returnToPlatformTime = 0f;
    /// <summary>
    /// Delay before the first roam leg: 0 after IDLE, one second after jumping back up.
    /// </summary>
    float _roamStartDelay = 0f;

    Enemy _enemy;
    STATE_BEH_BASICF _state = STATE_BEH_BASICF.IDLE;

    Behaviour_SeekPlayer _followerSub;

    /// <summary>
    /// _sequentialDrop stops the stomp-end code from overwriting the exit time set by the crystal
    /// wave; _startedSequentialDrop limits that wave to once per stomp phase.
    /// </summary>
    bool _sequentialDrop = false;
    bool _startedSequentialDrop = false;

    public BossCameraController bossCamRef;
    

    void Awake()
    {
        _enemy = GetComponent<Enemy>();

        // Created before Initialise because Initialise deactivates it; it is active only during
        // the melee part of DROP_DOWN.
        _followerSub = AddSubBehaviour<Behaviour_SeekPlayer>();
        _followerSub.rubberBand = false;
        Initialise();
    }

    void OnEnable()
    {
        // Re-enabling puts the boss back on kinematic, disabled physics and restarts from IDLE.
        if (_enemy != null && _enemy._pPhysicsBody != null)
        {
            _enemy._pPhysicsBody._motionType = PhysicsBody.EMotionType.Kinematic;
            _enemy._pPhysicsBody.enabled = false;
            ChangeState(STATE_BEH_BASICF.IDLE);
        }
    }

    void Start()
    {
        // Entering IDLE here runs Reset, which places the boss at the first back point before the
        // first update.
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    public override void Initialise()
    {
        _state = STATE_BEH_BASICF.IDLE;
        // With this flag set, floor hits come to OnHitWorldFloor, which restarts the fight from
        // IDLE.
        _enemy._pBehaviourHandlesFloorHit = true;
        _followerSub._pIsActiveSub = false;

        // A five-entry route that starts and ends at point 1, so roaming goes 1, 2, 1, 3, 1. Index
        // 0 is also the home position used by Reset and the jump back up.
        _bossBackPoints = new GameObject[] {
            LevelRigSetup._pInstance.GetNamedObject(_cBossBackPoint1),
            LevelRigSetup._pInstance.GetNamedObject(_cBossBackPoint2),
            LevelRigSetup._pInstance.GetNamedObject(_cBossBackPoint1),
            LevelRigSetup._pInstance.GetNamedObject(_cBossBackPoint3),
            LevelRigSetup._pInstance.GetNamedObject(_cBossBackPoint1)
        };

        _debris = LevelRigSetup._pInstance.GetNamedObject(_cDebrisRef);
        // Debris starts stopped; UpdateStomp stops it again whenever the boss is outside an impact
        // window.
        _debris.particleSystem.Stop();

        GameObject dropCrystalObject = LevelRigSetup._pInstance.GetNamedObject(_cDropCrystalRef);
        _dropCrystals = dropCrystalObject.GetComponentsInChildren<DropCrystal>();
    }

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    }

    public override void OnHitWorldFloor()
    {
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    void Update()
    {
        if(Game.Instance._pPaused || Game.Instance._pGameWon)
        {
            return;
        }

        // Mech mode gates every state: without it the boss snaps back to IDLE once and then waits.
        if(!Game.Instance.player.isMech)
        {
            if(_state != STATE_BEH_BASICF.IDLE)
            {
                ChangeState(STATE_BEH_BASICF.IDLE);
            }

            return;
        }

        UpdateState();
    }

    void ChangeState(STATE_BEH_BASICF newState)
    {
        Debug.Log("Change State: " + _state + " to " + newState);

        // No exit hooks run, so each start method sets every enemy flag its state relies on.
        _state = newState;

        switch(_state)
        {
            case STATE_BEH_BASICF.IDLE:
                OnStartIdle();
                break;
            case STATE_BEH_BASICF.BACK_ROAM:
                OnStartRoam();
                break;
            case STATE_BEH_BASICF.START_STOMP:
                OnStartStomp();
                break;
            case STATE_BEH_BASICF.DROP_DOWN:
                OnStartDropDown();
                break;
            case STATE_BEH_BASICF.JUMP_BACK_UP:
                OnStartJumpBackUp();
                break;
        }
    }

    void UpdateState()
    {
        switch (_state)
        {
            case STATE_BEH_BASICF.IDLE:
                UpdateIdle();
                break;
            case STATE_BEH_BASICF.BACK_ROAM:
                UpdateRoam();
                break;
            case STATE_BEH_BASICF.START_STOMP:
                UpdateStomp();
                break;
            case STATE_BEH_BASICF.DROP_DOWN:
                UpdateDropDown();
                break;
            case STATE_BEH_BASICF.JUMP_BACK_UP:
                UpdateJumpBackUp();
                break;
        }
    }

    void OnStartJumpBackUp()
    {
        _followerSub._pIsActiveSub = false;

        // Physics is turned off and animations are overridden so the timed lerps below fully
        // control the transform.
        _enemy._pOverrideAnimations = true;
        _enemy._pPhysicsBody._motionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = false;
        _enemy._pRunning = false;
        _enemy._pFalling = false;
        _enemy._pMeleeLight = false;
        _enemy._pJumping = true;

        _enemy._pTargetDirection = _bossBackPoints[0].transform.forward;
        _enemy.transform.forward = _bossBackPoints[0].transform.forward;
        _enemy._pAnimator.speed = 1f;
        _jumpStartPos = _enemy.transform.position;
        // Adds a half-second pause before the rise; _pFalling then marks the second phase.
        _jumpStartTime = Game.Instance._pTime + 0.5f;

        ResetDropCrystals();
    }

    void UpdateJumpBackUp()
    {
        // Two timed phases. The boss rises for 0.5 s to 2 units above the home point, then settles
        // for 0.2 s to 1 unit above it, then roams after a one-second delay. For example, 0.25 s
        // into the rise gives lerpVal 0.5, which is halfway.
        if (Game.Instance._pTime >= _jumpStartTime && !_enemy._pFalling)
        {
            float lerpVal = (Game.Instance._pTime - _jumpStartTime) / 0.5f;

            if (lerpVal >= 1f)
            {
                _enemy._pFalling = true;
                // Restarts the clock so the settle phase measures from here.
                _jumpStartTime = Game.Instance._pTime;
                return;
            }

            _enemy.transform.position = Vector3.Lerp(_jumpStartPos, _bossBackPoints[0].transform.position + Vector3.up * 2f, lerpVal);
        }
        else if (Game.Instance._pTime >= _jumpStartTime && _enemy._pFalling)
        {
            float lerpVal = (Game.Instance._pTime - _jumpStartTime) / 0.2f;

            if (lerpVal >= 1f)
            {
                _enemy._pJumping = false;
                _enemy._pFalling = false;
                _roamStartDelay = _cRoamTime;
                _enemy._pTargetDirection = _bossBackPoints[0].transform.forward;
                ChangeState(STATE_BEH_BASICF.BACK_ROAM);

                return;
            }

            _enemy.transform.position = Vector3.Lerp(_bossBackPoints[0].transform.position + Vector3.up * 2f,
                _bossBackPoints[0].transform.position + Vector3.up, lerpVal);
        }
    }

    void OnStartDropDown()
    {
        _enemy.PlaySoundFromList(soundsOnJumpDown, transform.position);
        _enemy._pJumping = true;
        // The ground is cleared and the jump is held for 0.5 s before UpdateDropDown hands the
        // boss to physics.
        _enemy._pPhysicsBody.ResetGround();
        _jumpStartTime = Game.Instance._pTime + 0.5f;
        _jumpStartPos = _enemy.transform.position;
    }

    void UpdateDropDown()
    {
        // The kinematic test makes this branch run once. After the hold, it switches to dynamic
        // physics, syncs ScenePosition to the transform, and jumps to the player's height and
        // depth while keeping the boss's own x. It then starts the seeker and times the melee
        // phase with meleeStateDuration.
        if (_enemy._pPhysicsBody._motionType == PhysicsBody.EMotionType.Kinematic && Game.Instance._pTime >= _jumpStartTime)
        {
            _enemy._pOverrideAnimations = false;
            _enemy._pPhysicsBody.enabled = true;
            _enemy._pPhysicsBody._motionType = PhysicsBody.EMotionType.Dynamic;
            _enemy._pPhysicsBody.ScenePosition = _enemy.transform.position;

            Vector3 targetPlayerPosition = Game.Instance.player.transform.position;
            targetPlayerPosition.x = _enemy.transform.position.x;

            _enemy.StartJump(targetPlayerPosition, _enemy.transform.position.y + 0.5f, 0);
            _followerSub._pIsActiveSub = true;
            _returnToPlatformTime = Game.Instance._pTime + meleeStateDuration;
        }
        else if((_enemy._pPhysicsBody._motionType == PhysicsBody.EMotionType.Dynamic && Game.Instance._pTime >= _returnToPlatformTime 
            && Game.Instance.player._pPhysicsBody.IsOnGround && !_enemy._pIsHit) ||
            _enemy._pIsApproachingGroundEdge)
        {
            // Reached once the melee time is up, the player is grounded and the boss is not
            // flagged as hit, or at once when the boss nears a ground edge.
            ChangeState(STATE_BEH_BASICF.JUMP_BACK_UP);
        }
    }

    void OnStartStomp()
    {
        _enemy._pTargetDirection = _bossBackPoints[0].transform.forward;
        // The first stomp waits _cStompDelay (one second) after this time.
        _startStompTime = Game.Instance._pTime;
        _numStompsLeft = 3;
        _sequentialDrop = true;
        _startedSequentialDrop = false;
    }

    void UpdateStomp()
    {
        if (_numStompsLeft != 0 && Game.Instance._pTime - _startStompTime > _cStompDelay && !_enemy._pStomping)
        {
            _enemy._pStomping = true;
        }

        bool stomping = false;

        if (_enemy._pStomping)
        {
            AnimatorStateInfo stateInfo = _enemy._pAnimator.GetCurrentAnimatorStateInfo(0);
            float normTime = stateInfo.normalizedTime % 1f;
            // normTime wraps every loop, so with a 0.4 to 0.7 window, a loop at 2.55 reads 0.55
            // and counts as inside.
            bool inCriticalSection = normTime >= _cStompStartCriticalSection && normTime <= _cStompEndCriticialSection;

            // Camera shake also acts as a latch: it is set true below while inside the window, so
            // sound, dust and the crystal trigger fire only on the window's first frame.
            if (!Game.Instance.gameCamera._pCameraShake && inCriticalSection)
            {
                // play stomp sound
                if (Facades<SoundManager>.Instance != null)
                {
                    if (stompSound != string.Empty)
                    {
                        Facades<SoundManager>.Instance.Play3DOneShotSound(stompSound, transform.position, false);
                    }
                }

                Pooling.ObjectPool.Instantiate(_cDustRef, rightFoot.transform.position, Quaternion.identity);
                TriggerCrystalDropSequence();
            }

            // Once no stomps are left, leaving the window ends the stomp; the exit time is set
            // here only when no crystal wave set it.
            if (!inCriticalSection && _numStompsLeft <= 0)
            {
                _enemy._pStomping = false;

                if (!_sequentialDrop)
                {
                    _stompExitTime = Game.Instance._pTime + _cStompDelay;
                }
            }

            stomping = inCriticalSection;
            Game.Instance.gameCamera._pCameraShake = inCriticalSection;
        }

        if (!stomping)
        {
            _debris.particleSystem.Stop();
        }

        if (_numStompsLeft < 0)
        {
            _enemy._pStomping = false;

            if (!_sequentialDrop)
            {
                _stompExitTime = Game.Instance._pTime;
            }
        }

        if (_numStompsLeft <= 0 && Game.Instance._pTime >= _stompExitTime && !_enemy._pStomping)
        {
            Game.Instance.gameCamera._pCameraShake = false;
            _enemy._pStomping = false;
            ChangeState(STATE_BEH_BASICF.DROP_DOWN);
        }
        
    }

    void TriggerCrystalDropSequence()
    {
        if (_startedSequentialDrop)
        {
            return;
        }

        // Drops a wave at 0.2 s steps after a one-second lead, skipping two crystals by orderID.
        // For orderIDs 0 to 5, left-right drops 0 to 3 at 1.0, 1.2, 1.4 and 1.6 s, and right-left
        // drops 5, 4, 3 and 2 at 1.2, 1.4, 1.6 and 1.8 s.
        int dropCrystalCount = _dropCrystals.Length;
        int randRoll = Random.Range(0, 100);
        bool dropLeftRight = randRoll >= 50;

        if (dropLeftRight)
        {
            for (int i = 0; i < dropCrystalCount; ++i)
            {
                int orderID = _dropCrystals[i].orderID;
                if (orderID < dropCrystalCount - 2)
                {
                    _dropCrystals[i].BeginDrop((float)orderID * 0.2f + _cStompDelay);
                }
            }
        }
        else
        {
            for (int i = 0; i < dropCrystalCount; ++i)
            {
                int orderID = _dropCrystals[i].orderID;
                if (orderID > 1)
                {
                    _dropCrystals[i].BeginDrop((float)(dropCrystalCount - orderID) * 0.2f + _cStompDelay);
                }
            }
        }


        _numStompsLeft = 0;
        // The exit time covers the whole wave plus a pause; for example, 6 crystals give 6 × 0.2 +
        // 2 = 3.2 s after the first impact.
        _stompExitTime = Game.Instance._pTime + ((float)dropCrystalCount) * 0.2f + _cStompDelay * 2f;
        _startedSequentialDrop = true;
    }

    void TriggerCrystalFalling()
    {
        // Drops every crystal within 0.9 units of the player in x, plus one random other crystal
        // that has not dropped. Each later candidate replaces the pick with 50% chance, so with
        // three candidates the last wins half the time and the first two a quarter each.
        --_numStompsLeft;

        Vector3 playerPos = Game.Instance.player.transform.position;
        int dropCount = _dropCrystals.Length;
        int randomIndex = -1;

        _debris.particleSystem.Play();

        for (int i = 0; i < dropCount; ++i)
        {
            float deltaX = Mathf.Abs(_dropCrystals[i].transform.position.x - playerPos.x);

            if (deltaX <= _cDropCrystalDistanceThresh)
            {
                _dropCrystals[i].BeginDrop(0);
            }
            else if(!_dropCrystals[i]._pHasDropped && !_dropCrystals[i]._pIsDropping)
            {
                if (randomIndex == -1)
                {
                    randomIndex = i;
                }
                else
                {
                    int randRoll = Random.Range(0, 100);

                    if (randRoll < 50)
                    {
                        randomIndex = i;
                    }
                }
            }
        }

        if (randomIndex != -1)
        {
            _dropCrystals[randomIndex].BeginDrop(0);
        }
    }

    void OnStartRoam()
    {
        // Snaps to the home point so the first leg lerps from a known start.
        _enemy.transform.position = _bossBackPoints[0].transform.position;

        _startRoamPos = _bossBackPoints[0].transform.position;
        _currentRoamIndex = 1;
        _startRoamTime = Game.Instance._pTime + _roamStartDelay;
        Vector3 newTarget = _bossBackPoints[1].transform.position - _startRoamPos;
        newTarget.Normalize();
        newTarget.y = 0f;
        _enemy._pTargetDirection = newTarget;
        _enemy._pOverrideAnimations = true;
        _enemy._pRunning = true;
    }

    void UpdateRoam()
    {
        if (Game.Instance._pTime < _startRoamTime)
        {
            return;
        }

        float lerpVal = (Game.Instance._pTime - _startRoamTime) / _cRoamTime;

        // Each leg takes _cRoamTime. After the fourth leg, which reaches index 4, stomping starts.
        if (lerpVal >= 1f)
        {
            ++_currentRoamIndex;

            if (_currentRoamIndex >= _bossBackPoints.Length)
            {
                _enemy._pRunning = false;
                ChangeState(STATE_BEH_BASICF.START_STOMP);
                return;
            }

            // The next leg starts from the current position, which stops just short of the point
            // because the last lerp ran below 1.
            _startRoamPos = _enemy.transform.position;
            _startRoamTime = Game.Instance._pTime;

            Vector3 newTarget = _bossBackPoints[_currentRoamIndex].transform.position - _startRoamPos;
            newTarget.Normalize();
            newTarget.y = 0f;
            _enemy._pTargetDirection = newTarget;
            return;
        }

        Vector3 newPos = Vector3.Lerp(_startRoamPos, _bossBackPoints[_currentRoamIndex].transform.position, lerpVal);
        _enemy.transform.position = newPos;
    }

    void OnStartIdle()
    {
        Reset();
    }

    void UpdateIdle()
    {
        if (Game.Instance.player.isMech)
        {
            ChangeState(STATE_BEH_BASICF.BACK_ROAM);
        }
    }

    private void ResetDropCrystals()
    {
        int dropCount = _dropCrystals.Length;

        for (int i = 0; i < dropCount; ++i)
        {
            _dropCrystals[i].Reset();
        }
    }

    private void Reset ()
    {
        _followerSub._pIsActiveSub = false;
        _roamStartDelay = 0f;
        _enemy._pOverrideAnimations = true;
        _enemy._pRunning = false;
        _enemy._pJumping = false;
        _enemy._pFalling = false;
        _enemy._pStomping = false;

        // Switched only when enabled, so repeated resets leave an already disabled body alone.
        if (_enemy._pPhysicsBody.enabled)
        {
            _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
            _enemy._pPhysicsBody.enabled = false;
        }

        _enemy._pDriveVel = Vector3.zero;
        // Returns the boss to the home point and its rotation, undoing any melee-phase movement.
        _enemy.transform.position = _bossBackPoints[0].transform.position;
        _enemy.transform.rotation = _bossBackPoints[0].transform.rotation;
        _enemy._pTargetDirection = _bossBackPoints[0].transform.forward;

        // Crystals are reset both here and on the jump back up, so each stomp phase starts with
        // fresh crystals.
        ResetDropCrystals();
    }

    public override bool OnCollisionWith( PhysicsBody otherBody )
    {
        // Rejects bodies tagged Enemy and accepts all others, unlike the base, which accepts every
        // body.
        if (otherBody.CompareTag(_cTagEnemy))
        {
            return false;
        }

        return true;
    }

}
