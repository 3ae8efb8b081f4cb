/*
 * Runs the slide. Entry shrinks the collider to crouch size and plays a sound. After 0.05 s the
 * drive velocity is doubled in a single burst, and it then decays each late update until it is
 * slow enough to stop. UpdateControls exits to run or idle when crouch is released, or to crouch
 * once OnLateUpdate flags the slide as stopped.
 */
using UnityEngine;

public class AnimationMove_Slide : AnimationBaseMove
{
    bool _crouchHeld;
    bool _isRunning;
    const float _cBurstSpeed = 2;
    const float _cBurstDropoff = 2;
    const float _cGetUpThreshold = .2f;
    const float _cGetUpThresholdWhileRunHeld = 1.0f;
    const float _cRunControlThreshold = 1.0f;
    const float _cBurstTimeStart = 0.05f;
    bool _doneBurst;
    float _burstTime;

    bool _readyToStop;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);
        _readyToStop = false;

        _controller._pAnimCrouching = true;
        _burstTime = Game.Instance._pTime + _cBurstTimeStart;
        _doneBurst = false;
        _controller._pPlayer._pIsSliding = true;
        _pPhysicsBody.SetColliderSize(_controller.crouchCollisionSize);

        if(Facades<SoundManager>.Instance != null)
        {
            Facades<SoundManager>.Instance.Play3DOneShotSound(_controller._pPlayer.soundSlide, _controller.transform.position);
        }
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);
        _controller._pPlayer._pIsSliding = false;
        _pPhysicsBody.SetColliderSize(_controller._pStandingCollisionSize);
    }

    public override void OnLateUpdate()
    {
        if(!_doneBurst)
        {
            if(Game.Instance._pTime >= _burstTime)
            {
                _doneBurst = true;
                _controller._pPlayer._pDriveVel *= _cBurstSpeed;
            }
        }

        if(!_doneBurst)
        {
            return;
        }
        
        // The decay factor is 1 - 2 × frame time, about 0.967 per frame at 60 fps.
        _controller._pPlayer._pDriveVel *= 1.0f - _cBurstDropoff * Time.deltaTime;

        // Thresholds compare squared speed. The slide stops below about 0.45 speed (0.2 squared),
        // or earlier, below 1.0, while the player is steering.
        bool belowSpeedCapForRun = _isRunning && _controller._pPlayer._pDriveVel.sqrMagnitude < _cRunControlThreshold;

        if(_controller._pPlayer._pDriveVel.sqrMagnitude < _cGetUpThreshold || belowSpeedCapForRun)
        {
            // Stopping waits for ground contact, so an airborne slide keeps decaying until it
            // lands.
            if(_pPhysicsBody.IsOnGround)
            {
                _controller._pPlayer._pDriveVel = Vector2.zero;
                _controller._pAnimRunning = false;
                _readyToStop = true;
            }
        }   
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
        _crouchHeld = input.CrouchHeld;
        Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);

        dir.y = 0;

        _isRunning = !Mathf.Approximately(dir.sqrMagnitude, 0);

        if(!input.CrouchHeld)
        {
            _controller._pAnimCrouching = false;

            if(_isRunning)
            {
                _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
            }
            else
            {
                _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
            }
        }

        // The ready-to-stop flag is set in OnLateUpdate and acted on here on the next input
        // update.
        if(_readyToStop)
        {
            _controller.SwitchMove(AnimationController.MOVES.AM_CROUCH);
        }
    }
}
