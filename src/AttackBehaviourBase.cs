/*
 * Base attack component that caches the sibling Enemy in Awake and gives subclasses empty virtual
 * attack hooks and a hand-collision hook returning false.
 */
using UnityEngine;


public class AttackBehaviourBase : MonoBehaviour
{
    private Enemy _enemy = null;
    /// <summary>
    /// Subclasses write this flag; other code can only read it through _pInAtomicSection.
    /// </summary>
    protected bool _inAtomicSection = false;

    protected Enemy _pEnemy
    {
        get { return _enemy; }
    }

    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
    }


    public virtual bool OnHandCollision( PhysicsBody otherBody )
    {
        return false;
    }

    public bool _pInAtomicSection
    {
        get { return _inAtomicSection; }
    }
    public virtual void OnStartAttack()
    {

    }

    public virtual void OnUpdateAttack()
    {

    }

    public virtual void OnEndAttack()
    {

    }

    public virtual void OnHitReaction()
    {

    }
}
