/*
 * Handles stateful shooting. Entry raises the firing flag and, for characters that can run while
 * shooting, turns on animator layer 1. Each late update fires and stops camera shake once its end
 * time has passed. UpdateControls keeps layer 1 and the run-and-shoot flag in step with input,
 * drives movement when running is allowed, and can hand over to jump.
 */
using UnityEngine;

public class AnimationMove_Shoot : AnimationBaseMove
{
    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);

        // Coming from run keeps the run animation flag so the blend into shooting continues.
        if(prevState != AnimationController.MOVES.AM_RUN)
        {
            _controller._pAnimRunning = false;
        }
        
        if(!_controller.canRunInStatefulShoot)
        {
            _controller._pPlayer._pDriveVel = Vector2.zero;
        }

        _controller._pAnimFiring = true;
        _controller._pAnimMeleeHeavy = false;

        // _firedWeapon is left as it was when coming from a jump.
        if(prevState != AnimationController.MOVES.AM_JUMP)
        {
            _firedWeapon = false;
        }

        if(_controller.canRunInStatefulShoot)
        {
            _controller._pAnimator.SetLayerWeight(1, 1.0f);
        }
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);

        // Camera shake is cleared on every exit, in case it is still running.
        Game.Instance.gameCamera._pCameraShake = false;
        
        _controller._pAnimFiring = false;

        if(_controller.canRunInStatefulShoot)
        {
            _controller._pAnimator.SetLayerWeight(1, 0.0f);
        }
    }

    public override void OnLateUpdate()
    {
        if(!_pCanUpdate)
        {
            return;
        }

        UpdateFiring();

        if(Game.Instance.gameCamera._pCameraShake && Game.Instance._pTime >= _screenShakeEndTime)
        {
            Game.Instance.gameCamera._pCameraShake = false;
        }
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
    	Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        dir.y = 0;

        _hasHorzMove = !Mathf.Approximately(dir.sqrMagnitude, 0);
        _controller._pAnimRunning = _hasHorzMove;

        if(_controller.canRunInStatefulShoot)
        {
            bool runningBackwards = false;

            // Layer 1 is weighted fully only while steering, so standing still shows the plain
            // shooting pose.
            if(_hasHorzMove)
            {
                _controller._pRunAndShoot = true;
                _controller._pAnimator.SetLayerWeight(1, 1.0f);
            }
            else
            {
                _controller._pRunAndShoot = false;
                _controller._pAnimator.SetLayerWeight(1, 0.0f);
            }

            if(_controller._pPlayer._pHasThreat && _controller._pPlayer._pIsFiring)
            {
                float dot = Vector3.Dot(Game.Instance.gameCamera.transform.forward, _player._pTargetDirection.normalized);
                bool directBacktrack = dot < -0.7f;

                 // backtrack if we're not facing enemy looking for burst
                if(!_controller._pPlayer.IsFacingEnemy() || directBacktrack)
                {
                    _controller._pPlayer._pDriveVel = -dir * _controller._pMoveSpeed;
                }
                else    // strafing
                {
                    _controller._pPlayer._pDriveVel = -dir * _controller._pMoveSpeed;
        
                    if(_player._pTargetDirection != dir)
                    {
                        runningBackwards = true;
                    }
                }
            }
            else    // vanilla running
            {
                _controller._pPlayer._pDriveVel = -dir * _controller._pMoveSpeed;
            }

        }

        // A jump needs the controller to allow it, a fresh press, no jump already playing, and
        // ground contact.
        if(_controller.canJumpInStatefulShoot && input.JumpPressed && !_controller._pAnimJumping && _pPhysicsBody.IsOnGround)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
        }
    }
}
