/*
 * Idle state: entry clears the run flag and stops drive velocity. UpdateControls takes
 * camera-relative input and picks one transition by priority: shake-off, heavy melee on a mech
 * target in range, stateful shoot, jump from the ground, then run. A switch to run reruns the
 * controller's input handling so the run handler acts in the same frame. The late update runs
 * firing logic only when canJumpInStatefulShoot is set and the player is firing.
 */
using UnityEngine;

public class AnimationMove_Idle : AnimationBaseMove {

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState) {
        base.OnStartMove(controller, prevState);
        _controller._pAnimRunning = false;
        _controller._pPlayer._pDriveVel = Vector2.zero;
    }

    public override void OnLateUpdate() {
        if(!_pCanUpdate) return;
        if(_controller.canJumpInStatefulShoot && _controller._pPlayer._pIsFiring) {
            UpdateFiring();
            // stop shake from shooting if it's still in effect when we transition to fire
            if(Game.Instance.gameCamera._pCameraShake && Game.Instance._pTime >= _screenShakeEndTime) {
                Game.Instance.gameCamera._pCameraShake = false;
            }
        }
    }

    public override void UpdateControls(GameUserInputFacade input, float dt) {
        Vector3 horzMove = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        horzMove.y = 0f;

        // Direction input that projects to zero against the camera falls back to the player's
        // input-determined orientation, so idle still leaves for run.
        if(input.DirectionInputPresent && horzMove == Vector3.zero) {
            horzMove = _player._pInputDeterminedOri;
            horzMove.y = 0f;
        }

        bool hasHorzMove = !Mathf.Approximately(horzMove.sqrMagnitude, 0f);

        bool hasThreat = _controller._pPlayer._pHasThreat;
        bool hasTarget = false;
        float dist = 0.0f;

        // see if they are locking on
        if(_controller._pPlayer.isMech) {
            Vector3 closestPos; hasTarget = _controller._pPlayer.GetNearestFacingTarget(out closestPos, true);
            dist = (_controller._pPlayer.transform.position - closestPos).sqrMagnitude;
        }

        var inTransitionToIdleOrRunFromMelee = IsInTransitionToIdleOrRunFromMelee();

        bool wantUpdate = false;
        if(_controller._pWantShakeOff) {
            _controller.SwitchMove(AnimationController.MOVES.AM_SHAKEOFF);
        } 
        else if(hasTarget && dist <= _controller._pPlayer.meleeRangeSqrd && _controller._pPlayer._pIsFiring && !inTransitionToIdleOrRunFromMelee) {
            _controller.SwitchMove(AnimationController.MOVES.AM_MELEE_HEAVY);
        }
        else if(_controller.usesStatefulShoot && _controller._pPlayer._pIsFiring && !inTransitionToIdleOrRunFromMelee) {
            _controller.SwitchMove(AnimationController.MOVES.AM_SHOOT);
        }
        else if(input.JumpPressed && !_controller._pAnimJumping && _pPhysicsBody.IsOnGround) {
            _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
        } 
        else if(hasHorzMove) {
            _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
            wantUpdate = true;
        } 
        else if(_controller.canJumpInStatefulShoot && input.JumpPressed && !_controller._pAnimJumping && _pPhysicsBody.IsOnGround) {
            if(_controller.name == "Surge_MECH") Debug.Log("JUMSS");
            _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
        }

        if(wantUpdate) { // we do this to force a state change before anything else happens this frame
            if(_controller._pCurrentMove != AnimationController.MOVES.AM_IDLE) {
                // Calls the controller, not this handler, so the new run handler processes the
                // same input this frame.
                _controller.UpdateControls(input, dt);
            }
        }
    }
}
