/*
 * Handles crouched walking at half move speed, with the collider at crouch size from entry until
 * OnEndMove restores the standing size. Each input update picks one of four cases from whether
 * crouch is held and whether a direction is present.
 */
using UnityEngine;

public class AnimationMove_WalkCrouch : AnimationBaseMove
{
    const float _sneakSpeedMultiplier = 0.5f;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);

        _controller._pAnimCrouching = true;
        _controller._pAnimRunning = true;

        _pPhysicsBody.SetColliderSize(_controller.crouchCollisionSize);   
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        _controller._pAnimCrouching = false;
        base.OnEndMove(nextState);

        _pPhysicsBody.SetColliderSize(_controller._pStandingCollisionSize);
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
        Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);

        dir.y = 0;

        bool isRunning = !Mathf.Approximately(dir.sqrMagnitude, 0);

        if(isRunning && input.CrouchHeld)
        {
            _controller._pPlayer._pDriveVel = -dir * _controller._pMoveSpeed * _sneakSpeedMultiplier;
        }
        else if(!input.CrouchHeld && !isRunning)
        {
            // Releasing crouch with no direction returns to idle, and releasing it while moving
            // goes to run.
            _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
        }
        else if(input.CrouchHeld && !isRunning)
        {
            // Holding crouch with no direction stops the drive and settles into the still crouch
            // move.
            _controller._pPlayer._pDriveVel = Vector2.zero;
            _controller._pAnimRunning = false;

            _controller.SwitchMove(AnimationController.MOVES.AM_CROUCH);
        }
        else if(!input.CrouchHeld && isRunning)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
        }
    }
}
