/*
 * Every frame, points the Enemy's target direction at +x and sets its drive velocity to -x times
 * speed and the global multiplier.
 */
using UnityEngine;

public class Behaviour_Lemming : BehaviourBase
{
    private Enemy _enemy;

    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
    }

    void Update()
    {
        _enemy._pTargetDirection = Vector3.right;
        _enemy._pDriveVel = -Vector3.right * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier;
    }
} // Behaviour_Lemming
