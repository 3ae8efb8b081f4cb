/*
 * Drives the player's jump move. OnStartMove launches the body upward, UpdateControls steers it
 * sideways in the air and counts extra mid-air jumps, and OnLateUpdate watches for landing and
 * picks the next move. Launch impulses go through RequestSceneImpulse, which holds them back while
 * the physics body's dynamics are locked so that OnLateUpdate can apply them later. An enemy
 * head-jump re-enters this move with a flag set, which skips the normal launch in favour of a
 * bounce applied in OnLateUpdate. Landing takes two frames: one marks the landing and may start a
 * get-up delay, and a later one switches to jump, run or idle.
 */
using UnityEngine;
using InControl;

public class AnimationMove_Jump : AnimationBaseMove
{
    private 
        const float _cMidAirSidewaysMovement = 3.0f;
        const float _cMidairSidewaysMovementForceStrength = 4.0f;
        const float _cJumpLaunchTime = 0.1f;
        const string _cJumpLanding = "Jump Landing";

        private 
            float _jumpStartTime;
            bool _isCrouching;
            bool _isRunning;
            bool _hasPhysicsLanded;
            float _getUpTime;
            bool _waitingToGetUp;

            /// <summary>
            /// Extra jumps used since the last landing. UpdateControls raises it up to
            /// GlobalInGameData._pCurrentJumpNum, and the landing branch of OnLateUpdate resets it
            /// to zero.
            /// </summary>
            int _currentBurst;

            /// <summary>
            /// Impulse waiting for the dynamics lock to lift. A zero vector means none is pending,
            /// and a second request made before it is applied replaces the first.
            /// </summary>
            Vector3 _requestImpulse;
            bool _requestUseMass;

            /// <summary>
            /// Time of a jump press made when no extra jumps were left. It buffers a jump pressed
            /// just before landing.
            /// </summary>
            float _queueNewJumpTime;

            float _cEnterSlideThreshold = 0.5f;

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);

        _hasPhysicsLanded = false;

        _controller._pAnimJumping = true;
        _jumpStartTime = Game.Instance._pTime;

        _waitingToGetUp = false;
        _getUpTime = 0;

        // The first launch applies jump speed straight up. A later mid-air jump subtracts the
        // current vertical velocity, so with jump speed 8 and y-velocity -3 the requested impulse
        // is 11.
        if(_currentBurst == 0)
        {
            if(!_controller._pDidEnemyHeadJump)
            {
                RequestSceneImpulse(controller._pJumpSpeed * Vector2.up, false);
            }
        }
        else
        {
            if(!_controller._pDidEnemyHeadJump)
            {
                float vel = _pPhysicsBody.Velocity.y;
                RequestSceneImpulse((controller._pJumpSpeed + -vel) * Vector2.up, false);
            }
        }

        if(Facades<SoundManager>.Instance != null)
        {
            Facades<SoundManager>.Instance.Play3DOneShotSound(_controller._pPlayer.soundJump, _controller.transform.position);
        }

        _firedWeapon = false;
    }

    void RequestSceneImpulse(Vector3 impulse, bool useMass)
    {
        if(_pPhysicsBody._pIsDynamicsLocked)
        {
            _requestImpulse = impulse;
            _requestUseMass = useMass;
        }
        else
        {
            _pPhysicsBody.ApplySceneImpulse(impulse, useMass);
        }
    }
    
    public override void OnEnemyHeadJump()
    {
        // Set before switching so that OnStartMove, seeing the flag, skips its launch impulse and
        // leaves the bounce to OnLateUpdate.
        _controller._pDidEnemyHeadJump = true;
        _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);
        _controller._pAnimFalling = false;
        _controller._pAnimJumping = false;

        if(nextState != AnimationController.MOVES.AM_JUMP)
        {
            if(Facades<SoundManager>.Instance != null)
            {
                Facades<SoundManager>.Instance.Play3DOneShotSound(_controller._pPlayer.soundLand, _controller.transform.position);
            }
        }

        if(_controller.canJumpInStatefulShoot)
        {
            Game.Instance.gameCamera._pCameraShake = false;
        }
    }

    public override void OnLateUpdate()
    {
        if(!_pCanUpdate)
        {
            return;
        }

        if(_requestImpulse != Vector3.zero)
        {
            _pPhysicsBody.ApplySceneImpulse(_requestImpulse, _requestUseMass);
            _requestImpulse = Vector3.zero;
        }

        if(_controller.canJumpInStatefulShoot && _controller._pPlayer._pIsFiring)
        {
            UpdateFiring();

            if(Game.Instance.gameCamera._pCameraShake && Game.Instance._pTime >= _screenShakeEndTime)
            {
                Game.Instance.gameCamera._pCameraShake = false;
            }
        }

        // The bounce adds the magnitude of the current vertical speed to the head-jump speed. It
        // then returns before the landing checks and base.OnLateUpdate for this frame.
        if(_controller._pDidEnemyHeadJump)
        {
            float vel = Mathf.Abs(_pPhysicsBody.SceneVelocity.y);
            Vector3 newVel = (_controller.enemyHeadJumpSpeed + vel) * Vector2.up;
            _pPhysicsBody.ApplySceneImpulse(newVel, false);
            _controller._pDidEnemyHeadJump = false;
            return;
        }
        else  if(_hasPhysicsLanded && Game.Instance._pTime > _getUpTime)
        {
            // Reached on a frame after the landing itself. With no get-up delay, _getUpTime stays
            // 0 and this passes at once. A jump queued within 0.1 s re-jumps: a press at 5.00
            // checked at 5.07 leaves a 0.07 gap and starts a new jump.
            _currentBurst = 0;

            if(Game.Instance._pTime - _queueNewJumpTime < _cJumpLaunchTime)
            {
                _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
            }
            else
            {
                if(_isRunning && !_isCrouching)
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
                }
                else
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
                }
            }
        }
        else  if(_pPhysicsBody.IsOnGround && Game.Instance._pTime - _jumpStartTime > _cJumpLaunchTime && !_waitingToGetUp)
        {
            // Ground contact is ignored for the first 0.1 s after launch, while the body may still
            // touch the floor, and also while already waiting to get up.
            if(_controller.motionStopsOnJumpLand)
            {
                _getUpTime = Game.Instance._pTime + _controller.jumpLandGetupDelay;
                _controller._pPlayer._pDriveVel = Vector3.zero;
                _waitingToGetUp = true;
            }

            _controller._pAnimFalling = false;
            _controller._pAnimJumping = false;
            _hasPhysicsLanded = true;
        }
        else
        {
            if(!_controller._pAnimFalling)
            {
                if(_pPhysicsBody.Velocity.y < 0 && !_pPhysicsBody.IsOnGround)
                {
                    _controller._pAnimFalling = true;
                }
            }
        }
        
        base.OnLateUpdate();
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
        // When landing stops motion, input is ignored from the landing frame on, so the get-up
        // delay keeps the player still.
        if(_hasPhysicsLanded && _controller.motionStopsOnJumpLand)
        {
            return;
        }

    	Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        dir.y = 0;
        
        _isRunning = !Mathf.Approximately(dir.sqrMagnitude, 0);
        _isCrouching = input.CrouchHeld;

        if(_isRunning)
        {
            Vector2 physicsDir = _controller._pPlayer._pPhysicsBody.PhysicsWorldRef.SceneToPhysicsDirection(dir, _controller._pPlayer._pPhysicsBody.Position);

        	// Mechs add the full x input each update and cap horizontal speed at 7. Others add
        	// half and cap at 3, so x-velocity 2.8 with input 1 becomes 3.3 and is clamped to 3.
        	if(_controller._pPlayer.isMech)
        	{
        		Vector3 drive = _pPhysicsBody.Velocity3d;
                drive.x += physicsDir.x;
                drive.x = Mathf.Clamp(drive.x, -7, 7);
                _pPhysicsBody.Velocity3d = drive;
        	}
        	else
        	{
	            Vector3 drive = _pPhysicsBody.Velocity3d;
	            drive.x += physicsDir.x * 0.5f;
                drive.x = Mathf.Clamp(drive.x, -3, 3);
	            _pPhysicsBody.Velocity3d = drive;
            }
        }
        else
        {
        	// With no stick input, horizontal velocity is zeroed at once rather than left to
        	// drift.
        	Vector3 newDrv = _pPhysicsBody.Velocity3d;
        	newDrv.x = 0;
        	_pPhysicsBody.Velocity3d = newDrv;
        }

        // A press within the jump allowance starts another jump. Once the allowance is used up,
        // the press is only remembered for the landing buffer.
        if(input.JumpPressed && _currentBurst < GlobalInGameData._pCurrentJumpNum)
        {
            _currentBurst ++;
            _controller.SwitchMove(AnimationController.MOVES.AM_JUMP);
        }
        else if(input.JumpPressed)
        {
            _queueNewJumpTime = Game.Instance._pTime;
        }
    }
}
