/*
 * Drives a jumping attack that each update steers the enemy along the player's horizontal
 * direction and, once a countdown expires, jumps toward the player. Against a mech player the
 * countdown starts already expired and restarts at a random 1 to 3 seconds, so jumps come at
 * irregular intervals. Otherwise a jump is wanted only when the player is steeply above, and the
 * countdown restarts at 1 second.
 */
using UnityEngine;

public class AttackBehaviour_Crab : AttackBehaviourBase
{
    const float _cJumpThreshold = 0.5f;

    bool _wantJump = false;
    /// <summary>
    /// Counts down only while not jumping; a wanted jump fires once it drops below zero.
    /// </summary>
    float _jumpDeSyncTime = 1f;
    

    public override void OnStartAttack()
    {
        Player player = Game.Instance.player;
        if(player.isMech)
        {
            _jumpDeSyncTime = -1f;
        }

        _wantJump = false;
    }

    public override void OnUpdateAttack()
    {
        Player player = Game.Instance.player;
        bool isMech = player.isMech;
        
        Vector3 playerDir = Game.Instance.player.transform.position - _pEnemy.transform.position;
        playerDir.Normalize();

        if(!_pEnemy._pJumping)
        {
            _jumpDeSyncTime -= Time.deltaTime;
        }

        // playerDir is unit length here, so 0.5 means the player is above at about 30 degrees or
        // more (sin 30° = 0.5).
        if(playerDir.y > _cJumpThreshold)
        {
            _wantJump = true;
        }

        if(isMech)
        {
            _wantJump = true;
        }

        // Flattened only after the height test, so the vector is shorter than unit length. For
        // example, y = 0.6 leaves a length of 0.8, which scales the drive velocity below.
        playerDir.y = 0f;

        if (_wantJump && !_pEnemy._pJumping && _jumpDeSyncTime < 0f)
        {
            _wantJump = false;

            if (Facades<SoundManager>.Instance != null && _pEnemy.attackSounds != null && _pEnemy.attackSounds.Length > 0)
            {
                int soundIndex = Random.Range(0, _pEnemy.attackSounds.Length);
                Facades<SoundManager>.Instance.Play3DOneShotSound(_pEnemy.attackSounds[soundIndex], transform.position, false);
            }

            if(isMech)
            {
                _pEnemy.StartJump(Game.Instance.player.transform.position + Vector3.up * _cJumpThreshold, 
                    Game.Instance.player.transform.position.y + 1f, 0);
            }
            else
            {
                _pEnemy.StartJump(Game.Instance.player.transform.position,
                    Game.Instance.player.transform.position.y + _cJumpThreshold, 0);
            }
        }

        // Restarts on every expiry, jump or not, so a pending _wantJump waits for the next expiry.
        if(_jumpDeSyncTime < 0f)
        {
            if(isMech)
            {
                _jumpDeSyncTime = Random.Range(1f, 3f);
            }
            else
            {
                _jumpDeSyncTime = 1f;
            }
        }

        _pEnemy._pTargetDirection = playerDir;
        _pEnemy._pDriveVel = -playerDir * _pEnemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier;

    }

    public override void OnEndAttack()
    {

    }

}
