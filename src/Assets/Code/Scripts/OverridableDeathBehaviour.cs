/*
 * Base for enemy death sequences. It stores the owning enemy and a dead flag and offers empty
 * virtual hooks for subclasses.
 */
using UnityEngine;

public class DeathBehaviourBase : MonoBehaviour
{
    private Enemy _enemy;
    private bool _isDead;

    public Enemy _pEnemy { get { return _enemy; } set { _enemy = value; } }
    public bool _pIsDead { get { return _isDead; } set { _isDead = value; } }

    public virtual void UpdateDeath()
    {

    }

    public virtual void OnDeath(bool useFX, bool sourceWasMelee)
    {

    }
}
