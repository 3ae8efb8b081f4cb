/*
 * Fall state: entry raises the Animator falling flag. Each late update waits for the physics body
 * to report ground, then switches to run or idle. With motionStopsOnJumpLand, it first zeroes
 * drive velocity and waits jumpLandGetupDelay seconds. Air input adds to horizontal velocity and
 * is ignored while waiting to get up. Landing on an enemy's head switches to jump instead. Exit
 * clears the flags and plays the landing sound.
 */
using UnityEngine;

public class AnimationMove_Fall : AnimationBaseMove {
    private bool _hasPhysicsLanded = false;
    private float _getUpTime = 0.0f;

    private bool _waitingToGetUp = false;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState) {
        base.OnStartMove(controller, prevState);

        _hasPhysicsLanded = false;
        _controller._pAnimFalling = true;
    }
    public override void OnEndMove(AnimationController.MOVES nextState) {
        base.OnEndMove(nextState);
        _controller._pAnimFalling = false;
        _waitingToGetUp = false;
        _getUpTime = 0f;

        if(Facades<SoundManager>.Instance != null) {
            Facades<SoundManager>.Instance.Play3DOneShotSound(_controller._pPlayer.soundLand, _controller.transform.position, false);
        }
    }
    public override void OnEnemyHeadJump() {
        _controller._pDidEnemyHeadJump = true;

        _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
    }

    public override void OnLateUpdate() {
        if(!_pCanUpdate) return;

        if(_controller._pDidEnemyHeadJump) return; // force them to make this transition, even if we're on the ground
        
        // Without the landing delay, _getUpTime stays 0 from OnEndMove, so the frame after
        // touching ground already passes this check.
        if(_hasPhysicsLanded && Game.Instance._pTime > _getUpTime) {
            if(_hasHorzMove) {
                _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
            }
            else {
                _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
            }
        } 
        else if(_pPhysicsBody.IsOnGround && !_waitingToGetUp) {
            _controller._pAnimFalling = false;
            _hasPhysicsLanded = true;

            if(_controller.motionStopsOnJumpLand) {
                _getUpTime = Game.Instance._pTime + _controller.jumpLandGetupDelay;
                _controller._pPlayer._pDriveVel = Vector3.zero;
                _waitingToGetUp = true;
            }
        }

        base.OnLateUpdate();
    }

    public override void UpdateControls(GameUserInputFacade input, float dt) {
        if(_waitingToGetUp) return;

        Vector3 horzMove = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        horzMove.y = 0f;
        _hasHorzMove = !Mathf.Approximately(horzMove.sqrMagnitude, 0f);
        if(_hasHorzMove) {
            Vector2 desiredVel = _controller._pPlayer._pPhysicsBody.PhysicsWorldRef.SceneToPhysicsDirection(horzMove, _controller._pPlayer._pPhysicsBody.Position);
            
            if(_controller._pPlayer.isMech) {
                // get desired new velocity
                Vector3 newVel = _pPhysicsBody.Velocity3d;
                newVel.x += desiredVel.x;
                // Mechs add the full input to the velocity and are capped at 7: a current x of 6
                // plus an input of 2 gives 8, which is clamped to 7.
                newVel.x = Mathf.Clamp(newVel.x, -7.0f, 7.0f);
                _pPhysicsBody.Velocity3d = newVel;
            } 
            else {
                Vector3 newVel = _pPhysicsBody.Velocity3d;
                // Non-mechs steer at half strength with a cap of 3, so an input of 2 adds only 1.
                newVel.x += desiredVel.x * 0.5f;
                newVel.x = Mathf.Clamp(newVel.x, -3.0f, 3.0f);
                _pPhysicsBody.Velocity3d = newVel;
            }
        } else {
            // Without input the horizontal velocity drops to zero at once, so no air momentum is
            // kept.
            Vector3 stopVel = _pPhysicsBody.Velocity3d;
            stopVel.x = 0f;
            _pPhysicsBody.Velocity3d = stopVel;
        }
    }
}
