/*
 * Runs a looping melee animation attack. Each update reads the animator's normalized time to test
 * the strike window between meleeActiveStartTime and meleeActiveEndTime, plays an attack sound
 * once per loop as the time passes the window's midpoint, and turns the enemy toward the player.
 * Hand collisions inside the window damage the player at most once per window.
 */
using UnityEngine;

public class AttackBehaviour_Melee : AttackBehaviourBase
{
    private bool _inCriticalSection = false;
    private bool _hasHitThisTurn = false;
    private bool _hasPlayedAttackSound = false;
    private float _lastNormTime = 0f;
    private float _lastHitNormTime = 0f;

    public override void OnStartAttack()
    {
        // Atomic from the start until the first update replaces the value with the window test.
        _inAtomicSection = true;
        _pEnemy._pMeleeLight = true;
        _pEnemy._pDriveVel = Vector3.zero;
        _inCriticalSection = false;
        _hasHitThisTurn = false;
        _hasPlayedAttackSound = false;
        _lastNormTime = 0f;
    }

    public override void OnHitReaction()
    {

    }

    public override void OnUpdateAttack()
    {
        AnimatorStateInfo stateInfo = _pEnemy._pAnimator.GetCurrentAnimatorStateInfo(0);
        float normTime = stateInfo.normalizedTime % 1f;
        _inCriticalSection = normTime >= _pEnemy.meleeActiveStartTime && normTime <= _pEnemy.meleeActiveEndTime;
        _inAtomicSection = _inCriticalSection;

        if (_pEnemy._pMeleeLight && !_pEnemy._pAnimator.IsInTransition(0))
        {
            // Worked example: normalizedTime 2.3 gives normTime 0.3 and loopStart 2.0. A 0.4 to
            // 0.6 window puts active at 2.5, which is still ahead, so it drops to 1.5. At 2.52 the
            // midpoint stays at 2.5, and a previous time of 2.48 is below it, so the sound plays
            // on that crossing frame only.
            float loopStart = stateInfo.normalizedTime - normTime;
            float active = loopStart + 0.5f * (_pEnemy.meleeActiveStartTime + _pEnemy.meleeActiveEndTime);

            if (active > stateInfo.normalizedTime)
            {
                active -= 1f;
            }

            if (_lastNormTime < active)
            {
                // Play attack noises
                _pEnemy.PlaySoundFromList(_pEnemy.attackSounds, transform.position);
            }

            _lastNormTime = stateInfo.normalizedTime;
        }

        // Re-arms the hit when the window ends, or when a new loop is at or before the stored hit
        // time.
        if (!_inCriticalSection || normTime <= _lastHitNormTime)
        {
            _hasHitThisTurn = false;
        }

        Vector3 targetDirection = (Game.Instance.player.transform.position - _pEnemy.transform.position).normalized;
        targetDirection.y = 0f;
        _pEnemy._pTargetDirection = targetDirection;
    }

    public override bool OnHandCollision(PhysicsBody otherBody)
    {
        if (_pEnemy == null)
        {
            return false;
        }

        if (_inCriticalSection && !_hasHitThisTurn)
        {
            _hasHitThisTurn = true;
            AnimatorStateInfo stateInfo = _pEnemy._pAnimator.GetCurrentAnimatorStateInfo(0);
            float normTime = stateInfo.normalizedTime % 1f;
            _lastHitNormTime = normTime;

            bool killed = Game.Instance.player.TakeDamage(_pEnemy.meleeDamage, false, _pEnemy.transform.position, GameDefines.DAMAGE.DIRECT);

            if (killed)
            {
                _pEnemy.Despawn();
            }
            else if (!Game.Instance.player._pIsInvulnerable)
            {
                Game.Instance.player.ShowHitVFX();
            }
        }

        return false;
    }

    public override void OnEndAttack()
    {
        _pEnemy._pMeleeLight = false;
    }
}
