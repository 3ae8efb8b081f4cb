/*
 * Plays the shake-off move. The animator flag is raised on entry and dropped on the first late
 * update. The move returns to run or idle once the animator has left the shake-off state and no
 * more shake-off is wanted.
 */
using UnityEngine;

public class AnimationMove_Shakeoff : AnimationBaseMove
{
    bool _hasUpdated;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);

        _controller._pAnimShakeOff = true;
        _hasUpdated = false;
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);
    }

    public override void OnLateUpdate()
    {
        if(!_pCanUpdate)
        {
            return;
        }

        _controller._pAnimShakeOff = false;

        // The exit check waits one late update so the animator has a frame to enter the shake-off
        // state.
        if(_hasUpdated && !_controller._pWantShakeOff)
        {
            AnimatorStateInfo info = _controller._pAnimator.GetCurrentAnimatorStateInfo(0);
            bool isInTransition = _controller._pAnimator.IsInTransition(0);

            if(!isInTransition && !info.IsTag(_cShakeOffName))
            {
                if(_hasHorzMove)
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
                }
                else
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
                }
            }
        }

        _hasUpdated = true;
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
        Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        dir.y = 0;

        _hasHorzMove = !Mathf.Approximately(dir.sqrMagnitude, 0);
        
        if(_hasHorzMove)
        {
            // Movement continues at half speed during the move.
            _controller._pPlayer._pDriveVel = -dir * _controller._pMoveSpeed * 0.5f;
        }
        else
        {
            _controller._pPlayer._pDriveVel = Vector3.zero;
        }
    }
}
