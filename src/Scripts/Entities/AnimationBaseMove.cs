/*
 * Base for the per-state move handlers that an AnimationController swaps between. The controller
 * calls OnStartMove when a handler becomes current, OnEndMove when it is replaced, and
 * OnLateUpdate and UpdateControls each frame while it is active. The class holds the tag strings
 * that Animator states are checked against, along with the shared firing logic. UpdateFiring reads
 * the Animator's current and next state and then chooses heavy melee, a return to idle or run, or
 * a shot. FireShot rate-limits the actual weapon discharge through the controller's last-fire
 * time. Each handler is created once and reused, so per-activation fields must be reset on start
 * or end.
 */
using UnityEngine;

public class AnimationBaseMove {

    // identifier for the 'idle' state
    protected const string _cIdleName = "Idle";

    protected const string _cKickbackName = "Kickback";

    // identifier for the 'weapon fire start' state
    protected const string _cFireStartName = "FireStart";
    // identifier for the 'slight wait' state
    protected const string _cFirstShot = "FirstShot";
    // identifier for the 'weapon continuous fire' state
    protected const string _cFireMultiple = "FireMultiple";

    /// <summary>
    /// Tag used to recognise run states, both as the current state and as the target of a
    /// transition.
    /// </summary>
    protected const string _cRunName = "Run";

    protected const string _cShakeOffName = "Shake";

    /// <summary>
    /// The three melee strike tags; IsInTransitionToIdleOrRunFromMelee checks all of them on layer
    /// 0.
    /// </summary>
    protected const string _cStrike1Name = "Strike1";
    protected const string _cStrike2Name = "Strike2";
    protected const string _cStrike3Name = "Strike3";

    // controls how fast you can tap and fire
    protected const float _cMinRefireT = 0.4f;
    /// <summary>
    /// Set by FireShot after a gated shot, so a fire state shoots once; cleared during Animator
    /// transitions so repeated fire can shoot again.
    /// </summary>
    protected bool _firedWeapon = false;
    private bool _firedFirstShot = false;

    /// <summary>
    /// Filled in by subclasses from input; decides run versus idle when this state hands off.
    /// </summary>
    protected bool _hasHorzMove = false;
    /// <summary>
    /// Game time after which camera shake may be turned off; set by FireShot, checked by the idle
    /// handler.
    /// </summary>
    protected float _screenShakeEndTime = 0.0f;

    protected AnimationController _controller;
    /// <summary>
    /// _canUpdate is true only between OnStartMove and OnEndMove, so a handler switched out
    /// mid-frame stops acting through _pCanUpdate.
    /// </summary>
    protected Player _player; private bool _canUpdate = false;

    /// <summary>
    /// Reads through _controller, so it is only valid after OnStartMove has run once.
    /// </summary>
    public PhysicsBody _pPhysicsBody { get { return _controller._pPlayer._pPhysicsBody; } }
    protected bool _pCanUpdate { get { return _canUpdate; } }

    public virtual void OnStartMove(AnimationController controller, AnimationController.MOVES prevState) {
        // A null controller leaves the handler inactive and keeps its previous controller
        // reference.
        if(controller == null) return;

        _canUpdate = true;
        _controller = controller;
        _player = controller._pPlayer;
    }

    public virtual void OnLateUpdate() {

    }
    public virtual void OnEndMove(AnimationController.MOVES nextState) {
        _canUpdate = false;
    }
    public virtual bool OnHandCollision(PhysicsBody otherBody) { return false; }
    public virtual void OnEnemyHeadJump() { }

    /// <summary>
    /// Called from late updates of firing-capable states. Order matters: the firing flag is raised,
    /// fire-and-forget shots go out whatever the Animator state, and then an early transition into
    /// a run-tagged state switches to AM_RUN and returns before the melee and idle checks.
    /// </summary>
    protected void UpdateFiring() {
        // Jumps never raise the Animator firing flag; they shoot only through the fire-and-forget
        // branch below.
        if(_controller._pCurrentMove != AnimationController.MOVES.AM_JUMP && _controller._pPlayer._pIsFiring) _controller._pAnimFiring = true;

        // stateless shooting
        if(_controller.statefulShootFireAndForget || (_controller._pCurrentMove == AnimationController.MOVES.AM_JUMP && _controller._pPlayer._pIsFiring)) {
            if(_player._pIsFiring) FireShot();
        }

        // stateful shooting
        int baseShootLayer = 0;
        // With run-and-shoot on, the fire states are read from Animator layer 1; otherwise from
        // the base layer 0.
        if(_controller._pRunAndShoot) baseShootLayer = 1;

        AnimatorStateInfo stateInfo = _controller._pAnimator.GetCurrentAnimatorStateInfo(baseShootLayer);
        bool inTrans = _controller._pAnimator.IsInTransition(baseShootLayer);

        // checks to see if we transitioned out of the fire state early
        if(inTrans) {
            AnimatorStateInfo nextStateInfo = _controller._pAnimator.GetNextAnimatorStateInfo(baseShootLayer);
            // Blending into a run state while sideways input is held hands control to the run
            // handler at once.
            if(nextStateInfo.IsTag(_cRunName) && _hasHorzMove) {
                _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
                return;
            }
        }

        float dist = 0.0f;
        bool hasThreat = _controller._pPlayer._pHasThreat;
        bool hasTarget = false;
        // Lock-on is tried only for a mech, outside a jump, with a threat present; otherwise
        // hasTarget stays false and melee cannot be chosen.
        if(_controller._pCurrentMove != AnimationController.MOVES.AM_JUMP && hasThreat && _controller._pPlayer.isMech) {
            Vector3 closestPos; hasTarget = _controller._pPlayer.GetNearestFacingTarget(out closestPos, true);
            // Squared distance, compared with meleeRangeSqrd to skip a square root; a target 3
            // units away gives 9.
            dist = (_controller._pPlayer.transform.position - closestPos).sqrMagnitude;
        }

        var inTransitionToIdleOrRunFromMelee = IsInTransitionToIdleOrRunFromMelee();
        // A strike already blending back to idle or run blocks a new heavy melee, so held fire
        // does not chain a strike during that blend.
        if(hasTarget && dist <= _controller._pPlayer.meleeRangeSqrd && _controller._pPlayer._pIsFiring && !inTransitionToIdleOrRunFromMelee) {
            _firedFirstShot = false;
            _controller.SwitchMove(AnimationController.MOVES.AM_MELEE_HEAVY);
        } 
        else {
            // need this guard to allow for run to run aim transition
            bool inIdleOrRunState = !inTrans && (stateInfo.IsTag(_cIdleName) || stateInfo.IsTag(_cRunName));
            bool stoppedFiring = _controller._pCurrentMove != AnimationController.MOVES.AM_JUMP && !_controller._pPlayer._pIsFiring;
            // The fire state is given up only once the Animator has fully settled in idle or run,
            // not mid-transition, and fire is released.
            if(inIdleOrRunState && stoppedFiring) {
                _firedFirstShot = false;
                if(_hasHorzMove)
                    _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
                else
                    _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
            } else {
                // force fire when we come back from idle/run
                if(inTrans && stateInfo.IsTag(_cFireStartName) && !_controller.statefulShootFireAndForget && !inTransitionToIdleOrRunFromMelee) {
                    if(_player._pIsFiring) FireShot();
                } else if(inTrans) { // allows for machine gun style fire
                    // Clearing the per-state shot flag during any other transition lets the next
                    // fire state shoot again.
                    _firedWeapon = false;
                }
                // In the repeat-fire state a shot is allowed once the clip passes 0.4 of its
                // cycle: at normalizedTime 0.5 it fires, at 0.3 it waits. The gate in FireShot
                // still applies.
                if(!inTrans && stateInfo.normalizedTime >= _cMinRefireT && stateInfo.IsTag(_cFireMultiple) && 
                        !_controller.statefulShootFireAndForget && !inTransitionToIdleOrRunFromMelee) {
                    if(_player._pIsFiring) FireShot();
                }
            }
        }
    }

    /// <summary>
    /// Called by the controller on a fire press. A mech with a facing target in melee range does
    /// not shoot here, which leaves that case to the melee path; otherwise it fires without the
    /// gate.
    /// </summary>
    public void ShootImmediate() {
        if(_controller._pPlayer.isMech) {
            Vector3 closestPos; bool hasTarget = _controller._pPlayer.GetNearestFacingTarget(out closestPos, true);
            float dist = (_controller._pPlayer.transform.position - closestPos).sqrMagnitude;
            if(hasTarget && dist <= _controller._pPlayer.meleeRangeSqrd) return;
        }
        FireShot(true);
    }

    /// <summary>
    /// Fires when this state has not shot yet and gateShootRate has passed since the last shot, or
    /// always when wantInstant is set. With the last shot at 2.0 and gateShootRate 0.25, the next
    /// gated shot can come from 2.25.
    /// </summary>
    protected void FireShot(bool wantInstant = false) {
        if((!_firedWeapon && Game.Instance._pTime >= _controller._pLastFireTime + _controller.gateShootRate) || wantInstant) {
            _controller._pLastFireTime = Game.Instance._pTime;
            _controller._pPlayer._pWeapon.FireWeapon(true);
            // Instant shots leave _firedWeapon untouched, but they still move the last-fire time
            // that gates the next regular shot.
            if(!wantInstant) {
                _firedWeapon = true;
            }
            // Weapons with a shake duration turn camera shake on; the idle handler turns it off
            // after _screenShakeEndTime.
            if(_controller._pPlayer._pWeapon.screenShakeDuration > 0.0f) {
                Game.Instance.gameCamera._pCameraShake = true;
                _screenShakeEndTime = Game.Instance._pTime + _controller._pPlayer._pWeapon.screenShakeDuration;
            }
        }
    }

    public virtual void UpdateControls(GameUserInputFacade input, float dt) { }

    /// <summary>
    /// Looks only at base layer 0: true while a Strike1, Strike2 or Strike3 state is blending into
    /// a run or idle state.
    /// </summary>
    protected bool IsInTransitionToIdleOrRunFromMelee() {
        var inTrans = _controller._pAnimator.IsInTransition(0);
        AnimatorStateInfo stateInfo = _controller._pAnimator.GetCurrentAnimatorStateInfo(0);

        if(inTrans) {
            if(stateInfo.IsTag(_cStrike1Name) || stateInfo.IsTag(_cStrike2Name) || stateInfo.IsTag(_cStrike3Name)) {
                AnimatorStateInfo nextStateInfo = _controller._pAnimator.GetNextAnimatorStateInfo(0);

                if(nextStateInfo.IsTag(_cRunName)) return true;
                if(nextStateInfo.IsTag(_cIdleName)) return true;
            }
        }
        return false;
    }
}
