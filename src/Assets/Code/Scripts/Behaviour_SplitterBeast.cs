/*
 * Drives a boss through a repeating cycle. It waits at a background position and launches pooled
 * projectiles on a timer. It then drops onto the stage under physics and keeps launching while
 * grounded and facing the player. Finally it arcs back to the background and starts over. Update
 * advances the current state and LateUpdate carries the drop-down work, both only while the game
 * runs and the player is in mech form, so the cycle freezes otherwise. ChangeState runs each
 * state's entry method once, and the update methods poll Game.Instance._pTime against deadlines
 * kept in fields. Stage positions come from named objects on the level rig when the boss is
 * initialised.
 */
using UnityEngine;

public class Behaviour_SplitterBeast : BehaviourBase
{
    /// <summary>
    /// Seconds the boss waits after entering the jump back before the arc begins.
    /// </summary>
    private const float _cJumpDelay = 1.0f;
    /// <summary>
    /// Seconds used both for the z glide of the drop-down and for the arc back to the background.
    /// </summary>
    private const float _cJumpDuration = 0.5f;
    /// <summary>
    /// Max health is split into this many steps when the per-drop health threshold is computed.
    /// </summary>
    private const int _cNumRounds = 4;
    private const string _cTagEnemy = "Enemy";
    private const string _cBackPosName = "Boss_BackPos";
    private const string _cProjectileName = "Splitter Projectile";
    private const string _cProjectileSpawnPointName = "Boss_ProjectileSpawnPoint";
    private const string _cJumpToPosName = "Boss_JumpToPosition";

    public string[] soundsOnJumpDown;

    /// <summary>
    /// Seconds the boss stays on the stage, counted from the start of the drop rather than from
    /// landing.
    /// </summary>
    public float delayBeforeJumpBackUp = 20.0f;
    /// <summary>
    /// Number of launches per round. Once this count is reached, the next elapsed launch timer
    /// triggers the drop instead of another launch.
    /// </summary>
    public int numBarrelsTillDropDown = 5;
    public float delayBetweenHazardLaunch = 4.0f;
    /// <summary>
    /// Distance the arc centre sits below the midpoint in SlerpTransform. The farther below, the
    /// flatter the arc.
    /// </summary>
    private Vector3 _centerOffset = new Vector3(0.0f, 3.0f, 0.0f);

    private Enemy _enemy;
    private float _velHeight;
    private float _velX;
    private float _velZ;
    private Vector3 _stageJumpToPos = new Vector3();
    private Vector3 _backgroundPoint;
    private Vector3 _backgroundFaceDir;

    private float _jumpBackUpTime = 0.0f;

    private enum STATE_BEH_BASICF
    {
        IDLE = 0,
        LAUNCHING_HAZARDS,
        DROP_DOWN,
        JUMP_BACK_UP,
        INVALID
    }
    /// <summary>
    /// Current state of the cycle. ChangeState sets it and runs the matching entry method.
    /// </summary>
    private STATE_BEH_BASICF _state = STATE_BEH_BASICF.IDLE;
    private float _nextLaunchTime = 0.0f;
    /// <summary>
    /// Counts launches since OnStartLaunchingHazards. It is not reset on drop-down, so launches
    /// made while grounded always pass the count check.
    /// </summary>
    private int _numBarrelsRolledThisRound = 0;
    private float _jumpStartTime;
    private Vector3 _jumpStartPos;
    private float _healthThreshold;
    private Vector3 _lastLevelPos;
    private Transform _projectileSpawnPoint;
    private SplitterBeastProjectile _dummyProjectile;
    /// <summary>
    /// True while LateUpdateDropDown is still gliding along z. It is cleared once the glide
    /// completes.
    /// </summary>
    private bool _droppingDown = false;

    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
    }

    /// <summary>
    /// Re-enabling resets the boss to IDLE with its body kinematic and disabled. The null checks
    /// skip this when no Enemy or physics body is available, and Start then initialises.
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
        Initialise();
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    /// <summary>
    /// Keeps the physics body kinematic and disabled, so only this script positions the boss until
    /// the drop-down turns physics on.
    /// </summary>
    public override void Initialise()
    {
        _state = STATE_BEH_BASICF.IDLE;
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = false;
        _enemy._pBehaviourHandlesFloorHit = true;

        PopulateDataFromLevelRig();
    }

    private void PopulateDataFromLevelRig()
    {
        // If the rig is missing, a warning is logged and the spawn point and target positions keep
        // their defaults.
        if (LevelRigSetup._pInstance != null) {
            _projectileSpawnPoint = LevelRigSetup._pInstance.GetNamedObject(_cProjectileSpawnPointName).transform;
            _stageJumpToPos = LevelRigSetup._pInstance.GetNamedObject(_cJumpToPosName).transform.position;
            GameObject backObj = LevelRigSetup._pInstance.GetNamedObject(_cBackPosName);
            _backgroundPoint = backObj.transform.position;
            _backgroundFaceDir = backObj.transform.forward;
        }
        else {
            Debug.LogWarning("Level Rig is null");
        }
    }

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    }

    /// <summary>
    /// Landing on the world floor restarts the cycle from IDLE. That state moves straight on to
    /// launching while the player is in mech form.
    /// </summary>
    public override void OnHitWorldFloor()
    {
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    private void Update()
    {
        // While paused, after a win, or while the player is not in mech form, no state logic runs
        // and the boss holds its current state.
        if (Game.Instance._pPaused || Game.Instance._pGameWon) {
            return;
        }

        if (!Game.Instance.player.isMech) {
            return;
        }

        UpdateState();
    }

    private void LateUpdate()
    {
        if (Game.Instance._pPaused || Game.Instance._pGameWon) {
            return;
        }

        if (!Game.Instance.player.isMech) {
            return;
        }

        // Only the DROP_DOWN state has late-update work.
        LateUpdateState();
    }

    /// <summary>
    /// Sets the state first and then runs that state's entry method once. INVALID has no entry
    /// method.
    /// </summary>
    private void ChangeState(STATE_BEH_BASICF newState)
    {
        _state = newState;

        switch (_state) {
            case STATE_BEH_BASICF.IDLE:
                OnStartIdle();
                break;
            case STATE_BEH_BASICF.LAUNCHING_HAZARDS:
                OnStartLaunchingHazards();
                break;
            case STATE_BEH_BASICF.DROP_DOWN:
                OnStartDropDown();
                break;
            case STATE_BEH_BASICF.JUMP_BACK_UP:
                OnStartJumpingToBack();
                break;
        }
    }

    private void UpdateState()
    {
        switch (_state) {
            case STATE_BEH_BASICF.IDLE:
                UpdateIdle();
                break;
            case STATE_BEH_BASICF.LAUNCHING_HAZARDS:
                UpdateLaunchingHazards();
                break;
            case STATE_BEH_BASICF.DROP_DOWN:
                UpdateDropDown();
                break;
            case STATE_BEH_BASICF.JUMP_BACK_UP:
                UpdateJumpingToBack();
                break;
            default:
                break;
        }
    }

    private void LateUpdateState()
    {
        switch (_state) {
            case STATE_BEH_BASICF.DROP_DOWN:
                LateUpdateDropDown();
                break;
        }
    }

    /// <summary>
    /// Faces the background direction, clears the count and schedules the first launch a full delay
    /// ahead. With the defaults of 4 s and 5 launches, the boss fires at 4, 8, 12, 16 and 20 s and
    /// drops at 24 s.
    /// </summary>
    private void OnStartLaunchingHazards()
    {
        _enemy._pTargetDirection = _backgroundFaceDir;
        _numBarrelsRolledThisRound = 0;
        _nextLaunchTime = Game.Instance._pTime + delayBetweenHazardLaunch;
    }

    private void UpdateLaunchingHazards()
    {
        if (Game.Instance._pTime >= _nextLaunchTime) {
            // This is also called from LateUpdateDropDown while grounded. There the state is
            // DROP_DOWN, so once the count is reached each elapsed timer spawns another projectile
            // instead of re-entering the drop.
            if (_numBarrelsRolledThisRound >= numBarrelsTillDropDown && _state != STATE_BEH_BASICF.DROP_DOWN) {
                ChangeState(STATE_BEH_BASICF.DROP_DOWN);
            }
            else {
                _nextLaunchTime = Game.Instance._pTime + delayBetweenHazardLaunch;
                SpawnProjectile();
            }
        }
        else {    
            // Between launches the light-melee flag raised by SpawnProjectile is cleared. It
            // therefore stays set only until the next frame in which the timer has not elapsed.
            _enemy._pMeleeLight = false;
        }
    }

    private void SpawnProjectile()
    {
        // Projectiles normally spawn at the rig's spawn point. While dropped down they spawn one
        // unit above the boss instead, still using the spawn point's rotation.
        Vector3 spawnPosition = _projectileSpawnPoint.position;
        if (_state == STATE_BEH_BASICF.DROP_DOWN) {
            spawnPosition = transform.position + Vector3.up;
        }

        GameObject projectile = Pooling.ObjectPool.Instantiate(_cProjectileName, spawnPosition, _projectileSpawnPoint.rotation);
        if (projectile != null) {
            PhysicsBody projectilePhysics = projectile.GetComponent<PhysicsBody>();
            // Position and velocity are reset so a reused pooled instance starts fresh.
            projectilePhysics.ScenePosition = spawnPosition;
            projectilePhysics.Velocity = Vector2.zero;
            // A pooled instance may still be in a physics world, so it is removed before being
            // added to the player's world.
            if (projectilePhysics.IsAddedToPhysicsWorld) {
                projectilePhysics.PhysicsWorldRef.RemoveBody(projectilePhysics, true);
            }
            Game.Instance.player._pPhysicsBody.PhysicsWorldRef.AddBody(projectilePhysics);
            // Only a successful spawn counts towards the round.
            _numBarrelsRolledThisRound += 1;

            // The projectile script is held only while it is set up, and the owner id is this
            // boss's instance id.
            _dummyProjectile = projectile.GetComponent<SplitterBeastProjectile>();
            if (_dummyProjectile != null) {
                _dummyProjectile.SetDirection();
                _dummyProjectile._ownerInstanceId = gameObject.GetInstanceID();

                _dummyProjectile = null;
            }

			_enemy._pMeleeLight = true;
        }
    }

    private void OnStartIdle()
    {
        Reset();
    }

    private void UpdateIdle()
    {
        if (Game.Instance.player.isMech) { 
            ChangeState(STATE_BEH_BASICF.LAUNCHING_HAZARDS);
        }
    }

    private void Reset()
    {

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
    /// Switches the boss to a dynamic physics body at its current position and starts the enemy's
    /// jump towards the stage point, while LateUpdateDropDown glides z separately. The health
    /// threshold is current health minus a quarter of max health, so 80 of 100 gives 55.
    /// </summary>
    private void OnStartDropDown()
    {
        _enemy.PlaySoundFromList(soundsOnJumpDown, transform.position);
        _enemy._pJumping = true;
        _jumpStartPos = _enemy.transform.position;
        _jumpStartTime = Game.Instance._pTime;
        _enemy._pOverrideAnimations = false;

        _enemy._pPhysicsBody.enabled = true;
        _enemy._pPhysicsBody._motionType = PhysicsBody.EMotionType.Dynamic;
        _enemy._pPhysicsBody.ScenePosition = _enemy.transform.position;
        _enemy.StartJump(_stageJumpToPos, _enemy.transform.position.y + 0.5f, 0);

        float healthIncrement = _enemy._pMaxHealth / (float)_cNumRounds;
        _healthThreshold = _enemy._pCurrentHealth - healthIncrement;
        _jumpBackUpTime = Game.Instance._pTime + delayBeforeJumpBackUp;

        _droppingDown = true;
    }

    private void UpdateDropDown()
    {

    }

    /// <summary>
    /// During the glide only z of the physics position is overwritten. Mathf.Lerp clamps, so at
    /// 0.25 s lt is 0.5 and z is halfway, and from 0.5 s on z sits at the target. After the glide,
    /// each grounded frame turns the boss to the player and runs the launch timer.
    /// </summary>
    private void LateUpdateDropDown()
    {
        if (_droppingDown) {
            float timePassed = Game.Instance._pTime - _jumpStartTime;
            float lt = timePassed / _cJumpDuration;

            Vector3 curPos = _enemy._pPhysicsBody.ScenePosition;
            curPos.z = Mathf.Lerp(_jumpStartPos.z, _stageJumpToPos.z, lt);
            _enemy._pPhysicsBody.ScenePosition = curPos;

            if (lt >= 1f) {
                _droppingDown = false;
            }
        }
        else {
            if (_enemy._pPhysicsBody.IsOnGround) {
                // This vector points from the player to the boss with y flattened, so its negation
                // faces the player.
                Vector3 directionToPlayer = _enemy.transform.position - Game.Instance.player.transform.position;
                directionToPlayer.y = 0.0f;
                _enemy._pTargetDirection = -directionToPlayer;

                UpdateLaunchingHazards();
            }
        }

        // The deadline is checked every late update whatever the drop progress, so the boss leaves
        // after the fixed delay even if it has not landed.
        if (Game.Instance._pTime >= _jumpBackUpTime) {
            _enemy._pOverrideAnimations = true;
            _enemy._pPhysicsBody.enabled = false;
            ChangeState(STATE_BEH_BASICF.JUMP_BACK_UP);
        }
    }

    /// <summary>
    /// Returns the boss to kinematic placement and clears its animation flags. It then faces the
    /// background point and schedules the arc to begin _cJumpDelay seconds later from the current
    /// position.
    /// </summary>
    private void OnStartJumpingToBack()
    {
        _enemy._pPhysicsBody.MotionType = PhysicsBody.EMotionType.Kinematic;
        _enemy._pPhysicsBody.enabled = false;
        _enemy._pOverrideAnimations = true;
        _enemy._pRunning = false;
        _enemy._pJumping = false;
        _enemy._pFalling = false;
        _enemy._pMeleeLight = false;

        Vector3 directionToDestination = (_backgroundPoint - transform.position).normalized;
        // Only the horizontal part is kept for facing, and it is not renormalised after y is
        // zeroed.
        directionToDestination.y = 0.0f;
        _enemy._pTargetDirection = directionToDestination;
        _jumpStartTime = Game.Instance._pTime + _cJumpDelay;
        _lastLevelPos = transform.position;
    }

    private void UpdateJumpingToBack()
    {
        // Holds still until the delayed start. Past half the duration the falling flag is set, and
        // at the end the boss resumes launching from the background.
        if (Game.Instance._pTime < _jumpStartTime) {
            return;
        }

        if (!_enemy._pJumping) {
            _enemy._pJumping = true;
        }

        // With the 0.5 s duration, lt is 0.5 at 0.25 s after the start, which is when falling
        // begins.
        float lt = SlerpTransform(_lastLevelPos, _backgroundPoint, _centerOffset, _jumpStartTime, _cJumpDuration);
        if (lt >= 0.5f) {
            _enemy._pFalling = true;
        }   
        if (lt >= 1.0f ) {
            ChangeState(STATE_BEH_BASICF.LAUNCHING_HAZARDS);
            _enemy._pFalling = false;
            _enemy._pJumping = false;
        }
    }

    /// <summary>
    /// Moves this transform along an arc from a to b by slerping their offsets from a centre placed
    /// centerOffset below the midpoint. For a=(0,0,0), b=(10,0,0) and an offset of (0,3,0), the
    /// centre is (5,-3,0) and the offsets are (-5,3,0) and (5,3,0). At a slerp factor of 0.5 the
    /// boss passes (5,2.83,0). Squaring lt eases in, and Vector3.Slerp clamps its factor, so the
    /// position rests at b once the unclamped lt that is returned passes 1.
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
