/*
 * Base for achievement triggers; Trigger does nothing unless it is overridden.
 */
using UnityEngine;

public class AchievementTriggerableBase : MonoBehaviour {
    public virtual void Trigger()
    {

    }
}
