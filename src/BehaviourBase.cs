/*
 * Base component for enemy behaviours. It provides empty virtual event hooks and a collision
 * filter that accepts every body by default. It also supports sub-behaviours: a host adds or
 * reuses a sibling component, then toggles it through _pIsActiveSub, whose setter fires the enable
 * or disable hook only when the value actually changes.
 */
using UnityEngine;

public class BehaviourBase : MonoBehaviour
{
    private bool _isSubBehaviour = false;
    private bool _isActiveSub = false;

    public bool _pIsSubBehaviour
    {
        get { return _isSubBehaviour; }
        set { _isSubBehaviour = value; }
    }
    public bool _pIsActiveSub
    {
        get { return _isActiveSub; }
        set
        {
            // The hooks run before the field is assigned, so inside them _pIsActiveSub still
            // reports the old value.
            if(!_isActiveSub && value)
            {
                OnSubBehaviourEnable();
            }
            else if(_isActiveSub && !value)
            {
                OnSubBehaviourDisable();
            }

            _isActiveSub = value;
        }
    }

    public virtual bool OnCollisionWith( PhysicsBody otherBody )
    {
        return true;
    }

    public virtual void Initialise()
    {

    }

    public virtual void OnDeath(bool useFX)
    {

    }

    public virtual void OnSquish()
    {

    }

    public virtual void OnFlip()
    {

    }

    public virtual void OnHitWorldFloor()
    {

    }

    public virtual void OnSubBehaviourEnable()
    {

    }

    public virtual void OnSubBehaviourDisable()
    {

    }

    public T AddSubBehaviour<T>() where T : BehaviourBase
    {
        // Reuses an existing component of the type, so repeated calls return the same instance.
        T subBehaviour = gameObject.GetComponent<T>();

        if (subBehaviour == null)
        {
            subBehaviour = gameObject.AddComponent<T>();
        }

        subBehaviour._pIsSubBehaviour = true;

        return subBehaviour;
    }

    protected void PlaySoundFromList(string[] soundList, Vector3 soundPosition)
    {
        // Does nothing when the list is null or empty, or when no SoundManager exists.
        if(soundList != null && soundList.Length > 0 && Facades<SoundManager>.Instance != null)
        {
            int soundIndex = Random.Range(0, soundList.Length);
            Facades<SoundManager>.Instance.Play3DOneShotSound(soundList[soundIndex], soundPosition, false);
        }
        
    }

    public virtual void OnHitReaction()
    {

    }
}
