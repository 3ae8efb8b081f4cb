/*
 * Crouch state: entry raises the crouch flag, stops drive velocity and shrinks the collider, and
 * exit restores the standing size. Each late update runs the shared firing logic. Releasing crouch
 * returns to idle, and sideways input moves non-mechs to crouch-walk.
 */
using UnityEngine;

public class AnimationMove_Crouch : AnimationBaseMove {

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState) {
        base.OnStartMove(controller, prevState);
        _controller._pAnimCrouching = true;
        _controller._pPlayer._pDriveVel = Vector3.zero;
        _pPhysicsBody.SetColliderSize(_controller.crouchCollisionSize, true);
    }

    public override void OnEndMove(AnimationController.MOVES nextState) {
        _controller._pAnimCrouching = false;
        base.OnEndMove(nextState);
        _pPhysicsBody.SetColliderSize(_controller._pStandingCollisionSize, true);
    }

    public override void OnLateUpdate() {
        if(!_pCanUpdate) return;
        UpdateFiring();
    }

    public override void UpdateControls(GameUserInputFacade input, float dt) {
        if(input.CrouchHeld == false)
            _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
        else {
            Vector3 horzMove = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
            horzMove.y = 0f;
            bool hasHorzMove = !Mathf.Approximately(horzMove.sqrMagnitude, 0f);
            // Mechs stay in crouch while moving; only non-mechs switch to crouch-walk.
            if(hasHorzMove && !_controller._pPlayer.isMech) {
                _controller.SwitchMove(AnimationController.MOVES.AM_CROUCHWALK);
            }
        }
    }
}
