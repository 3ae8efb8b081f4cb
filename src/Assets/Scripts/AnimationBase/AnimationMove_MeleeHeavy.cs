/*
 * Runs the player's heavy melee attack as a chain of strikes driven by the animator. Each late
 * update reads the animator's current state, matches its tag to a strike in the chosen
 * MeleeStrikeInfo, and uses normalized time to decide whether the hit window and hand effects are
 * active. OnHandCollision deals damage only inside that window. UpdateControls keeps the player
 * moving, times how long fire has been released, and latches when the nearest target leaves melee
 * range. UpdateAttack uses those values to end the attack or to follow the animator back to run or
 * idle. The player is invincible for the whole move.
 */
using UnityEngine;
using InControl;

public class AnimationMove_MeleeHeavy : AnimationBaseMove
{
    const float _cMeleeCancelDelay = 0.25f;
    bool _isRunning;

    // collisions
    bool _hasHitEnemy;
    bool _inCriticalSection;

    // fx
    bool _showingFX;
    Enemy _lastHitEnemy;

    // burst
    private 
        const float _cInvincibleTime = 1.0f;
        const float _cMeleeDamage = 100.0f;
    
    bool _hasMeleeAnimEverStarted;

    MeleeStrikeInfo _currentStrikeInfo;
    string  _currentStrikeName;
    MeleeStrikeInfo.Strike _currentStrike;
    /// <summary>
    /// The -1 defaults keep the strike window and effects inactive until a strike tag has been
    /// matched.
    /// </summary>
    float _minCritSection = -1;
    float _maxCritSection = -1;
    float _minFXTime = -1;
    float _maxFXTime = -1;

    float _buttonReleaseTime;
    /// <summary>
    /// Seconds the fire button has stayed released. It only grows while fire is released, because
    /// holding fire resets the start time.
    /// </summary>
    float _buttonReleaseDelta;

    /// <summary>
    /// Latches true once the nearest target leaves melee range and stays true for the rest of the
    /// move.
    /// </summary>
    bool _wentOutOfRange;
    bool _hasLaunchedAnyStrike;

    float _lastKnownStrikeTime;
    private const string _cInvalidStrike = "STRIKE_INVALID";

    public override void OnStartMove(AnimationController controller, AnimationController.MOVES prevState)
    {
        base.OnStartMove(controller, prevState);
        Debug.LogWarning("Start: MELEE");

        // Strike data is chosen by the current melee chain index, and each strike's hit flag is
        // cleared so every strike can land again.
        _controller._pMeleeIndex = GlobalInGameData._pCurrentMeleeChain;
        _currentStrikeInfo = _controller._pPlayer.GetMeleeStrikeInfo(_controller._pMeleeIndex);
        _currentStrikeName = _cInvalidStrike;
        _currentStrike = null;
        _minCritSection = _maxCritSection = _minFXTime = _maxFXTime = -1;

        _currentStrikeInfo.Reset();

        _controller._pAnimMeleeHeavy = true;
        _controller._pAnimFiring = true;

        Debug.Log("Melee Heavy: " + _controller._pPlayer.name + " = " + _controller._pAnimMeleeHeavy);

        _controller._pPlayer._pDriveVel = Vector2.zero;
        _controller._pPlayer._pUntimedInvincible = true;
        _hasHitEnemy = false;
        _inCriticalSection = false;
        _showingFX = false;
        _controller._pPlayer._pLeftHandFXEnable = true;
        _controller._pPlayer._pRightHandFXEnable = true;

        _buttonReleaseTime = Game.Instance._pTime;
        _buttonReleaseDelta = 0;

        _wentOutOfRange = false;

        _hasLaunchedAnyStrike = false;
    }

    public override void OnEndMove(AnimationController.MOVES nextState)
    {
        base.OnEndMove(nextState);

        _hasHitEnemy = false;
        _inCriticalSection = false;
        _controller._pAnimMeleeHeavy = false;
        _controller._pPlayer._pUntimedInvincible = false;
        _controller._pAnimFiring = false;
        _controller._pPlayer._pLeftHandFXEnable = false;
        _controller._pPlayer._pLeftHandFXRender = false;
        _controller._pPlayer._pRightHandFXEnable = false;
        _controller._pPlayer._pRightHandFXRender = false;
    }

    public override void OnLateUpdate()
    {
        if(!_pCanUpdate)
        {
            return;
        }

        UpdateAttack();
    }

    void UpdateStrikeInfo(AnimatorStateInfo info)
    {
        int numStrikes = _currentStrikeInfo.strikes.Length;

    	float normTime = info.normalizedTime % 1.0f;
    	// A drop in wrapped time marks a new loop of the clip, so 0.95 followed by 0.05 counts as
    	// a new pass even when the tag is unchanged.
    	bool newPass = normTime < _lastKnownStrikeTime;
    	_lastKnownStrikeTime = normTime;

    	for(int i = 0; i < numStrikes; i ++)
    	{
    		string tagToCheck = _currentStrikeInfo.strikes[i].strikeTagName;

    		if(info.IsTag(tagToCheck))
    		{
    			if(tagToCheck != _currentStrikeName || newPass)
    			{
    				_currentStrikeName = tagToCheck;
    				// On a new pass, the old strike's hit flag is cleared before the switch, which
    				// lets the same strike hit again on the next loop.
    				if(newPass && _currentStrike != null)
    				{
    					_currentStrike._pHasHitThisRound = false;
    				}
    				_hasLaunchedAnyStrike = true;
    				_currentStrike = _currentStrikeInfo.strikes[i];
    				// Copying the strike's own flag means that returning to a strike that already
    				// hit in this pass keeps it from hitting twice.
    				_hasHitEnemy = _currentStrike._pHasHitThisRound;

                    _minCritSection = _currentStrike.criticalSectionStart;
                    _maxCritSection = _currentStrike.criticalSectionEnd;

                    _minFXTime = _currentStrike.fxStart;
                    _maxFXTime = _currentStrike.fxEnd;

                    if(Facades<SoundManager>.Instance != null)
                    {
                        Facades<SoundManager>.Instance.Play3DOneShotSound(_currentStrike.soundName, _controller.transform.position);
                    }
    			}
    		}
    	}
    }

    void UpdateAttack()
    {
    	AnimatorStateInfo info = _controller._pAnimator.GetCurrentAnimatorStateInfo(0);
    	UpdateStrikeInfo(info);

    	float normTime = info.normalizedTime % 1.0f;

    	_inCriticalSection = normTime >= _minCritSection && normTime <= _maxCritSection;
        _showingFX = normTime >= _minFXTime && normTime <= _maxFXTime;

        // The attack can only be cut short after at least one strike has played. A 0.25 s release
        // only clears the animator flag so the animator may leave, while going out of range
        // switches move at once.
        if((_buttonReleaseDelta >= _cMeleeCancelDelay || _wentOutOfRange) && _hasLaunchedAnyStrike)
        {
            _controller._pAnimMeleeHeavy = false;

            if(_wentOutOfRange)
            {
                if(_isRunning)
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_RUN);
                }
                else
                {
                    _controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
                }

                return;
            }
        }

        if(_showingFX)
        {
            _controller._pPlayer._pLeftHandFXRender = _currentStrike.usesLeftHandFX;
            _controller._pPlayer._pRightHandFXRender = _currentStrike.usesRightHandFX;
        }
        else
        {
            _controller._pPlayer._pLeftHandFXRender = false;
            _controller._pPlayer._pRightHandFXRender = false;
        }

    	// manual transition
    	bool isInTransition = _controller._pAnimator.IsInTransition(0);			
    	// While the animator blends out of melee, the move follows it: to run only if the player
    	// is steering, or to idle when the target state is tagged idle.
    	if(isInTransition && _hasLaunchedAnyStrike)
    	{
    		if(!_controller._pAnimMeleeHeavy && _controller._pAnimFiring)
    		{
    			_controller._pAnimFiring = false;
    		}

    		Debug.Log("Exit melee from transition");

    		AnimatorStateInfo nextInfo = _controller._pAnimator.GetNextAnimatorStateInfo(0);
    		
    		if(nextInfo.IsTag(_cRunName) && _isRunning)
    		{
    			_controller.SwitchMove(AnimationController.MOVES.AM_RUN);
    			return;
			}
    		
			if(nextInfo.IsTag(_cIdleName))
			{
    			_controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
    			return;
			}
		}
		
		// normal transition
    	if(!isInTransition)
    	{
    		// With no blend in progress, reaching an idle- or run-tagged state after a strike also
    		// ends the move.
    		if(info.IsTag(_cIdleName) || info.IsTag(_cRunName))
    		{
    			if(_hasLaunchedAnyStrike)
    			{
    				Debug.Log("Exit melee, normally");

    				if(_isRunning)
	    			{
	    				// let anim controller handle it from this point
	    				_controller.SwitchMove(AnimationController.MOVES.AM_RUN);
	    			}
	    			else
	    			{
	    				_controller.SwitchMove(AnimationController.MOVES.AM_IDLE);
	    			}
				}
    		}
    	}
    }

    public override bool OnHandCollision(PhysicsBody otherBody)
    {
    	// One hit per strike per pass, and only inside the critical section.
    	if(_hasHitEnemy) 
    	{
    		return false;
    	}

    	if(!_inCriticalSection)
    	{
    		return false;
    	}

        if(otherBody.tag == "Enemy")
        {
        	Enemy enemy = otherBody.GetComponent<Enemy>();
        	if(enemy)
        	{
                // Squishable enemies leave the hit flag unset, so they can be struck repeatedly
                // during one critical section.
                if(!enemy.isSquishable)
                {
                    _hasHitEnemy = true;
                    _currentStrike._pHasHitThisRound = true;
                }

                // Damage is the strike's base value times the current melee multiplier.
                enemy.TakeDamage(_currentStrike.damage * GlobalInGameData._pCurrentMultiplierMelee, true, _controller._pPlayer.gameObject);

        		if(enemy._pExists)
        		{
        			// Bosses take damage but get no hit animation or knockback.
        			if(enemy.enemyType != Enemy.ENEMY_TYPE.BOSS)
					{
        				enemy.TriggerHitAnim(_currentStrike.enemyHitIDToUse);

        				// Knockback points away from the player. y is zeroed after normalizing, so
        				// a vertical offset shortens it: offset (3, 4, 0) gives (0.6, 0, 0) times
        				// kickback strength.
        				Vector3 knockback = enemy.transform.position - _controller._pPlayer.transform.position;
        				knockback.Normalize();
        				knockback.y = 0;
        				knockback *= _currentStrike.kickbackStrength;
						enemy.RequestKickback(knockback);
					}

        			_lastHitEnemy = enemy;
        		}
        	}
        }
        else if(otherBody.tag == "Collateral")
        {
            Collateral collateral = otherBody.gameObject.GetComponent<Collateral>();
            if(collateral != null)
            {
                collateral.Explode();
            }
        }

    	return false;
    }

    public override void UpdateControls(GameUserInputFacade input, float dt)
    {
    	Vector3 dir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);
        dir.y = 0;

        _isRunning = !Mathf.Approximately(dir.sqrMagnitude, 0);
        _controller._pAnimRunning = _isRunning;

        bool runningBackwards = false; // for anim set

        // re-strafe for burst attack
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
        
        // leave the attack once the nearest target is out of melee range
        Vector3 closestPos = Vector3.zero;
        _controller._pPlayer.GetNearestFacingTarget(out closestPos, true);
        float sqrMag = (_controller._pPlayer.transform.position - closestPos).sqrMagnitude;
        if(sqrMag > _player.meleeRangeSqrd)
        {
            _wentOutOfRange = true;
        }

        // if melee held, reset the release timer
        if(input.FireHeld || input.FirePressed)
        {
            // Holding or pressing fire restarts the release timer and reasserts the heavy melee
            // flag, which UpdateAttack may have cleared.
            _buttonReleaseTime = Game.Instance._pTime;
            _controller._pAnimMeleeHeavy = true;
        }
        else
        {
            // Example: if fire is released at 10.0, the delta is 0.3 by 10.3, which passes the
            // 0.25 s cancel delay.
            _buttonReleaseDelta = Game.Instance._pTime - _buttonReleaseTime;
        }
    }
}
