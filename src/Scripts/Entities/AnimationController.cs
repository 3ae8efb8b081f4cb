/*
 * Drives a player's Mecanim Animator through move handlers, one per MOVES value, built once in
 * Awake and switched with SwitchMove. Input arrives through UpdateControls, which may shoot at
 * once and then forwards to the current handler. LateUpdate runs the handler's per-frame logic and
 * then applies any forward motion override set up for the current state. Update pauses the
 * Animator with the game, blends the shooting layer weight and aim angle, and drops the firing
 * flag a second after the last shot. The _pAnim properties read and write Animator parameters by
 * the configurable names below.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationController : MonoBehaviour {

    /// <summary>
    /// Animator parameter names; the _pAnim properties look parameters up by these strings.
    /// </summary>
    public string runName = "Run";
    public string jumpName = "Jump";
    public string fallName = "IsFalling";
    public string runDirectionName = "RunDirection";
    public string crouchingName = "IsCrouching";
    public string firingName = "IsFiring";
    public string backwardsRunName = "IsRunningBackwards";
    public string shootAngleName = "ShootAngle";
    public string meleeHeavyName = "MeleeHeavy";
    public string meleeLightName = "MeleeLight";
    public string meleeIndexName = "Melee";
    public string runSpeedName = "RunSpeed";
    public string shakeOffName = "ShakeOff";

    public string impactfulLandingName = "ImpactfulLanding";

    public string runAndShootName = "RunAndShoot";
    public string explodeName = "Explode";

    /// <summary>
    /// When set, a fire press shoots through the current handler's ShootImmediate before that
    /// handler's own UpdateControls runs.
    /// </summary>
    public bool instantlyFireWithStatefulShoot = true;
    public bool usesStatefulShoot = false;
    /// <summary>
    /// Fire-and-forget makes UpdateFiring shoot whenever fire is held, without waiting for the
    /// Animator's fire states.
    /// </summary>
    public bool statefulShootFireAndForget = false;
    public bool canRunInStatefulShoot = false;
    /// <summary>
    /// Checked by the idle handler, which runs UpdateFiring while firing only when this is set.
    /// </summary>
    public bool canJumpInStatefulShoot = false;

    /// <summary>
    /// With the shoot layer on, Update blends layer shootLayerNum toward 1 while a weapon is drawn
    /// and back toward 0 afterwards, at shootLayerBlendSpeed per second.
    /// </summary>
    public bool usesShootLayer = false;
    public int shootLayerNum = 1;
    public float shootLayerBlendSpeed = 2.0f;

    public float moveSpeed = 2.0f;
    public float jumpSpeed = 4.0f;

    public float enemyHeadJumpSpeed = 2.0f;

    /// <summary>
    /// Minimum seconds between gated shots in FireShot; with 0, only the per-state shot flag limits
    /// firing.
    /// </summary>
    public float gateShootRate = 0.0f; private float _lastFireTime = 0.0f;
    /// <summary>
    /// Written by FireShot; Update clears the firing flag one second after this time.
    /// </summary>
    public float _pLastFireTime { get { return _lastFireTime; } set { _lastFireTime = value; } } 

    /// <summary>
    /// When set, landing from a fall zeroes drive velocity and holds the player for
    /// jumpLandGetupDelay seconds before run or idle.
    /// </summary>
    public bool motionStopsOnJumpLand = false;
    public float jumpLandGetupDelay = 0.5f;

    /// <summary>
    /// Collider size used while crouching; the standing size is captured from the BoxCollider in
    /// Awake so it can be restored.
    /// </summary>
    public Vector2 crouchCollisionSize = Vector3.one; 
    private float _shootAimActual = 0.0f;
    private float _shootAimVel = 0.0f;
    public float shootAimDamp = 0.1f;

    private float _drawWeaponTime = 0.0f;

    /// <summary>
    /// Scaled by clutch load and the global speed multipliers. With clutchers attached, clutchMod
    /// is one minus the clutch percent plus 0.05, so a percent of 0.6 gives 0.45. As a side effect,
    /// the getter also writes the clutcher count, clamped to 0 through 5, into the run-speed
    /// parameter.
    /// </summary>
    public float _pMoveSpeed {
        get { 
            float clutchMod = 1.0f;
            if(_player.clutchingJumpers != null) {
                clutchMod = (1.0f - _player.clutchingJumpers.GetClutchPercent()) + 0.05f;
                _animator.SetFloat(runSpeedName, Mathf.Clamp(_player.clutchingJumpers._pCurrentClutcher, 0, 5));
            }
            return moveSpeed * clutchMod * GlobalInGameData._pCurrentMultiplierSpeed * GameDefines.GlobalDefines._playerSpeedMultiplier; 
        } 
    }
    /// <summary>
    /// Jump speed scaled by the global jump height; the clutch factor stays 1 here.
    /// </summary>
    public float _pJumpSpeed { 
        get {             
            float clutchMod = 1.0f;
            return jumpSpeed * GlobalInGameData._pCurrentJumpHeight * clutchMod; 
        } 
    }

    private Animator _animator;
    public Animator _pAnimator { get { return _animator; } set { _animator = value; } }

    private AnimationBaseMove _currentMove;

    /// <summary>
    /// AM_NUM_MOVES must stay last, because Awake loops up to it to fill one handler slot per
    /// value.
    /// </summary>
    public enum MOVES {
        AM_IDLE = 0,
        AM_RUN,
        AM_JUMP,
        AM_FALL,
        AM_CROUCH,
        AM_SLIDE,
        AM_CROUCHWALK,
        AM_SHOOT,
        AM_MELEE_HEAVY,
        AM_MELEE_LIGHT,
        AM_DASH,
        AM_SHAKEOFF,
        AM_NUM_MOVES,
    }
    private MOVES _currentMoveState = MOVES.AM_IDLE;
    public MOVES _pCurrentMove { get { return _currentMoveState; } }

    public MOVES defaultMoveState = MOVES.AM_IDLE;

    /// <summary>
    /// One handler per move, reused on every switch, so handler fields carry over between
    /// activations.
    /// </summary>
    private Dictionary<MOVES, AnimationBaseMove> _moveInstances;

    private Player _player; public Player _pPlayer { get { return _player; } }
    private bool _drawWeapon = false;
    /// <summary>
    /// Setting true stamps the draw time; Update holds the shoot layer for one second past that
    /// stamp before blending it out.
    /// </summary>
    public bool _pDrawWeapon { 
        set { 
            if(value) _drawWeaponTime = Game.Instance._pTime;
            _drawWeapon = value; 
        } 
        get { return _drawWeapon; } 
    }

    private float _shootAngle = 0.0f;
    public float _pShootAngle { get { return _shootAngle; } set { _shootAngle = value; } }

    private bool _enemyHeadJump = false;
    public bool _pDidEnemyHeadJump { get { return _enemyHeadJump; } set { _enemyHeadJump = value; } }

    public Vector3 _pCameraFacingDirection { get { return -Game.Instance.gameCamera.transform.forward; } }

    [System.Serializable]
    public class ForwardMotionOverrideSetup {
        public AnimationController.MOVES state;
        public ForwardMotionOverride motionObject;
    }
    /// <summary>
    /// Inspector list mapping a move to a ForwardMotionOverride; Awake copies it into
    /// _motionOverrides, and a later entry for the same state replaces an earlier one.
    /// </summary>
    public ForwardMotionOverrideSetup[] forwardMotionOverrides;
    private Dictionary<MOVES, ForwardMotionOverride> _motionOverrides;
    private ForwardMotionOverride _currentMotionOverride;

    private Vector2 _standingCollisionSize;
    public Vector2 _pStandingCollisionSize { get { return _standingCollisionSize; } }
    
    #region additional animations
    private bool _wantShakeOff = false;
    public bool _pWantShakeOff { get { return _wantShakeOff; } set { _wantShakeOff = value; } }

    #endregion additional animations
    #region mecanim animation conditions
    public bool _pAnimJumping {
        get { return _animator.GetBool(jumpName); }
        set { _animator.SetBool(jumpName, value); }
    }
    public bool _pAnimImpactfulLanding {
        get { return _animator.GetBool(impactfulLandingName); }
        set { _animator.SetBool(impactfulLandingName, value); }
    }
    public bool _pAnimCrouching {
        get { return _animator.GetBool(crouchingName); }
        set { _animator.SetBool(crouchingName, value); }
    }
    public bool _pAnimShakeOff {
        get { return _animator.GetBool(shakeOffName); }
        set { _animator.SetBool(shakeOffName, value); }
    }
    public bool _pAnimFiring {
        get { return _animator.GetBool(firingName); }
        set { _animator.SetBool(firingName, value); }
    }
    public int _pMeleeIndex {
        get { return _animator.GetInteger(meleeIndexName); }
        set { _animator.SetInteger(meleeIndexName, value); }
    }
    public bool _pAnimMeleeHeavy {
        get { return _animator.GetBool(meleeHeavyName); }
        set { _animator.SetBool(meleeHeavyName, value); }
    }
    public bool _pAnimMeleeLight {
        get { return _animator.GetBool(meleeLightName); }
        set { _animator.SetBool(meleeLightName, value); }
    }

    public bool _pAnimFalling {
        get { return _animator.GetBool(fallName); }
        set { _animator.SetBool(fallName, value); }
    }

    public bool _pAnimRunning {
        get { return _animator.GetBool(runName); }
        set { _animator.SetBool(runName, value); }
    }

    public bool _pExplode {
        get { return _animator.GetBool(explodeName); }
        set { _animator.SetBool(explodeName, value); }
    }

    public bool _pRunAndShoot {
        get { return _animator.GetBool(runAndShootName); }
        set { _animator.SetBool(runAndShootName, value); }
    }

    public bool _pAnimRunningBackwards { get { return _animator.GetBool(backwardsRunName); } set { _animator.SetBool(backwardsRunName, value); } }
    #endregion mecanim animation conditions

    /// <summary>
    /// Factory used by Awake; moves without a case get a null entry in the handler table.
    /// </summary>
    private AnimationBaseMove CreateNewMoveInstance(MOVES type) {
        switch(type) {
            case MOVES.AM_IDLE:
                return new AnimationMove_Idle();
            case MOVES.AM_RUN:
                return new AnimationMove_Run();
            case MOVES.AM_JUMP:
                return new AnimationMove_Jump();
            case MOVES.AM_FALL:
                return new AnimationMove_Fall();
            case MOVES.AM_CROUCH:
                return new AnimationMove_Crouch();
            case MOVES.AM_SLIDE:
                return new AnimationMove_Slide();
            case MOVES.AM_CROUCHWALK:
                return new AnimationMove_WalkCrouch();
            case MOVES.AM_SHOOT:
                return new AnimationMove_Shoot();
            case MOVES.AM_MELEE_HEAVY:
                return new AnimationMove_MeleeHeavy();
            case MOVES.AM_DASH:
                return new AnimationMove_Dash();
            case MOVES.AM_SHAKEOFF:
                return new AnimationMove_Shakeoff();
            default:
                return null;
        }
    }

    /// <summary>
    /// Needs an Animator, a Player and a BoxCollider on this object, and reads the collider size
    /// once so crouching can restore it.
    /// </summary>
    void Awake() {
        _animator = GetComponent<Animator>();
        _player = GetComponent<Player>();

        _moveInstances = new Dictionary<MOVES, AnimationBaseMove>();
        _motionOverrides = new Dictionary<MOVES, ForwardMotionOverride>();

        for(int i = 0; i < (int)MOVES.AM_NUM_MOVES; i++) {
            _moveInstances[(MOVES)i] = CreateNewMoveInstance((MOVES)i);
        }
        for(int i = 0; i < forwardMotionOverrides.Length; i++) {
            _motionOverrides[forwardMotionOverrides[i].state] = forwardMotionOverrides[i].motionObject;
        }
        _currentMotionOverride = null;

        // Only the state value is set here; the handler is first activated by SwitchMove in Start.
        _currentMoveState = defaultMoveState;

        BoxCollider col = _pPlayer.GetComponent<BoxCollider>();
        _standingCollisionSize = new Vector2(col.size.x, col.size.y);
    }

    void Start() {
        // Pushes canRunInStatefulShoot into the Animator; UpdateFiring reads that parameter to
        // pick layer 0 or 1.
        _pRunAndShoot = canRunInStatefulShoot;
        SwitchMove(defaultMoveState);
    }
    /// <summary>
    /// The order is: pick the override for the new state, end the old handler, start the new one
    /// with the old state, and then record the new state. During OnStartMove, _pCurrentMove still
    /// reports the previous move.
    /// </summary>
    public void SwitchMove(MOVES newMove) { 
        _currentMotionOverride = null;
        if(_motionOverrides.ContainsKey(newMove)) {
            _currentMotionOverride = _motionOverrides[newMove];
        }

        if(_currentMove != null) _currentMove.OnEndMove(newMove);
        _currentMove = _moveInstances[newMove];
        _currentMove.OnStartMove(this, _currentMoveState);
        _currentMoveState = newMove;
    }

    /// <summary>
    /// Ignores input during cutscenes, during action sequences, and before Start has activated a
    /// handler.
    /// </summary>
    public void UpdateControls(GameUserInputFacade input, float dt) {
        if(_currentMove == null) return;
        if(_player._pCutsceneControlled) return;
        if(Game.Instance._pInActionSequence) return;
        if(input.FirePressed && instantlyFireWithStatefulShoot) {
            _currentMove.ShootImmediate();
        }
        _currentMove.UpdateControls(input, dt);
    }

    void Update() {
        if(Game.Instance._pPaused) {
            // Pausing sets the Animator speed to 0 and resuming restores 1; only those two exact
            // speeds are toggled.
            if(_pAnimator.speed == 1f) _pAnimator.speed = 0f;
            return;
        }
        else {
            if(_pAnimator.speed == 0f) _pAnimator.speed = 1f;
        }
        if(_player._pCutsceneControlled) return;
        if(usesShootLayer) {
            float currWeight = _pAnimator.GetLayerWeight(shootLayerNum);
            // While blending in, the draw time is refreshed every frame; at blend speed 2 a full
            // blend from 0 to 1 takes 0.5 s. Blending out waits until one second past the last
            // stamp.
            if(_pDrawWeapon && currWeight != 1.0f) {
                _drawWeaponTime = Game.Instance._pTime;
                currWeight = Mathf.Clamp01(currWeight + Time.deltaTime * shootLayerBlendSpeed);
                _pAnimator.SetLayerWeight(shootLayerNum, currWeight);
            } else if(!_pDrawWeapon && currWeight != 0.0f && Game.Instance._pTime > _drawWeaponTime + 1.0f) {
                currWeight = Mathf.Clamp01(currWeight -= Time.deltaTime * shootLayerBlendSpeed);
                _pAnimator.SetLayerWeight(shootLayerNum, currWeight);
            }

            // The aim angle is smoothed toward _pShootAngle, so the Animator's aim blend moves
            // gradually.
            _shootAimActual = Mathf.SmoothDamp(_shootAimActual, _pShootAngle, ref _shootAimVel, shootAimDamp);
            _pAnimator.SetFloat(shootAngleName, _shootAimActual);
        }

        // Drops the Animator firing flag after a second with no shot, unless a heavy melee is
        // flagged or active.
        if(Game.Instance._pTime > _pLastFireTime + 1f 
          && !_pAnimMeleeHeavy
           && _currentMoveState != MOVES.AM_MELEE_HEAVY) _pAnimFiring = false;
    }

    void LateUpdate() {
        if(Game.Instance._pPaused) return;
        if(_player._pCutsceneControlled) return;
        // An inactive player is reset to idle once and then skips handler updates.
        if(!_player._pActivePlayer) {
            if(_currentMoveState != MOVES.AM_IDLE) Reset();
            return;
        }

        if(!_pPlayer._pActivePlayer) return;
        if(_currentMove == null) return;

        _currentMove.OnLateUpdate();

        // The override runs after the handler, so its drive velocity replaces one the handler set
        // this frame.
        if(_currentMotionOverride != null) UpdateMotionOverride();
    }

    public bool OnHandCollision(PhysicsBody otherBody) {
        return _currentMove.OnHandCollision(otherBody);
    }
    public void OnEnemyHeadJump() {
        _currentMove.OnEnemyHeadJump();
    }

    /// <summary>
    /// Passes only the fractional part of the base layer's normalizedTime, so 2.3 loops becomes
    /// 0.3, and drives the player with the returned velocity.
    /// </summary>
    private void UpdateMotionOverride() {
        AnimatorStateInfo stateInfo = _pAnimator.GetCurrentAnimatorStateInfo(0);

        _pPlayer._pDriveVel = _currentMotionOverride.GetMotion(stateInfo.normalizedTime % 1f);
    }

    /// <summary>
    /// Clears the Animator flags before switching to idle, so no stale condition pulls the Animator
    /// back into crouch, fall, jump, run, firing or heavy melee.
    /// </summary>
    public void Reset() {
        _pAnimCrouching = false;
        _pAnimFalling = false;
        _pAnimJumping = false;
        _pAnimRunning = false;
        _pAnimFiring = false;
        _pAnimMeleeHeavy = false;
        SwitchMove(AnimationController.MOVES.AM_IDLE);
    }

    private void UpdateFacing() {
        float dir = _pPlayer._pPhysicsBody.Velocity.x;
        // Zero horizontal velocity is reported as -1 in the direction parameter.
        if(dir == 0f) dir = -1f;
        _animator.SetFloat(runDirectionName, dir);
    }

}
