/*
 * Handles the run move. Each update sets drive velocity from camera-relative input, then picks at
 * most one transition in priority order: shake-off first, then heavy melee, stateful shooting,
 * jumping, falling, and finally idle when there is no input.
 */
using UnityEngine;
using InControl;

public class AnimationMove_Run : AnimationBaseMove
{
    const float _cDoubleTapWindow = 0.4f;

    float _lastMovePressTime;
    float _lastDash;
    const float _cDelayBetweenDashes = 1.0f;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);
        _controller._pAnimRunning = true;

        if(prevState != AnimationController.MOVES.AM_DASH && Game.Instance._pTime - _lastDash > _cDelayBetweenDashes)
        {
            if(_controller._pPlayer.isMech)
            {
                _lastMovePressTime = Game.Instance._pTime;
            }
        }
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);
        _controller._pAnimRunningBackwards = false;
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
        Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        dir.y = 0;

        // if no direction and analog is in use, maintain last direction
        if(input.DirectionInputPresent && dir == Vector3.zero)
        {
            // When direction input is present but the camera-relative direction is zero, the
            // player's input-determined orientation is reused so running continues.
            dir = _player._pInputDeterminedOri;
            dir.y = 0;
        }
        
        bool isRunning = !Mathf.Approximately(dir.sqrMagnitude, 0);

        bool runningBackwards = false; // running backwards anim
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

        // The backwards-run flag is set only when strafing while firing at a threat with a target
        // direction that differs from the input.
        _controller._pAnimRunningBackwards = runningBackwards;

        bool hasThrt = _controller._pPlayer._pHasThreat;
        bool nearEnemy = false;
        float sqrMag = 0;

        // Only mechs look up the nearest facing target, so for other characters nearEnemy stays
        // false and the melee branch is never taken.
        if(_controller._pPlayer.isMech)
        {
            Vector3 closestPos = Vector3.zero;
            nearEnemy = _controller._pPlayer.GetNearestFacingTarget(out closestPos, true);
            sqrMag = (_controller._pPlayer.transform.position - closestPos).sqrMagnitude;
        }

        // Melee and shoot switches wait while the animator is still blending from melee to idle or
        // run.
        bool inTransition = IsInTransitionToIdleOrRunFromMelee();

        if(_controller._pWantShakeOff)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_SHAKEOFF);
        }
        else if(nearEnemy && sqrMag <= _controller._pPlayer.meleeRangeSqrd && _controller._pPlayer._pIsFiring && !inTransition)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_MELEE_HEAVY);
        }
        else if(_controller.usesStatefulShoot && _controller._pPlayer._pIsFiring && !inTransition)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_SHOOT);
        }
        else if(input.JumpPressed && !_controller._pAnimJumping && _pPhysicsBody.IsOnGround)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
        }
        else if(!_pPhysicsBody.IsOnGround && !_controller._pAnimJumping && !_controller._pAnimFalling)
        {
            // Falling starts only when off the ground and not already jumping or falling.
            _controller.SwitchMove(AnimationController.MOVES.AM_FALL);
        }
        else if(!isRunning)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
        }
    }
}
