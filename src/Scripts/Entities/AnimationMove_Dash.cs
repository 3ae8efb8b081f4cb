/*
 * Dash state: entry sets the run flag, stamps the start time and makes the player invincible with
 * no timer. Each input update sets the body's velocity and switches to run or idle after 0.2 s.
 * Exit zeroes velocity and turns the invincibility into a timed one that lasts one more second.
 */
using UnityEngine;

public class AnimationMove_Dash : AnimationBaseMove {
    private float _dashTime = 0.0f;
    private const float _cDashDuration = 0.2f;
    private const float _cTrailingInvincibilityDuration = 1;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState) {
        base.OnStartMove(controller, prevState);
        _controller._pAnimRunning = true;
        _dashTime = Game.Instance._pTime;
        _controller._pPlayer._pUntimedInvincible = true;
    }
    public override void OnEndMove(AnimationController.MOVES nextState) {
        base.OnEndMove(nextState);
        _pPhysicsBody.Velocity = Vector2.zero;
        _controller._pPlayer._pUntimedInvincible = false;
        _controller._pPlayer._pInvincibleEndTime = Game.Instance._pTime + _cTrailingInvincibilityDuration;
    }
    public override void UpdateControls(GameUserInputFacade input, float dt) {
        Vector3 horzMove = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        horzMove.y = 0f;
        _hasHorzMove = !Mathf.Approximately(horzMove.sqrMagnitude, 0f);
        // Velocity is 16 against the normalized input direction; with no input the normalized
        // vector is zero, so the body stops rather than keeping its speed.
        _pPhysicsBody.Velocity = -horzMove.normalized * 16f;
        if(Game.Instance._pTime > _dashTime + _cDashDuration) {
            if(_hasHorzMove) {
                _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
            }
            else {
                _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
            }
        }
    }
}
