/*
 * Base for scripted action sequences. BeginSequence and EndSequence raise optional callbacks and
 * toggle an active flag, while Initialise and CancelSequence are empty hooks for subclasses. A
 * helper plays a random one-shot 3D sound from a list.
 */
using UnityEngine;

public class ActionSequenceBase : MonoBehaviour
{
    public System.Action onSequenceBegin;
    public System.Action onSequenceEnd;

    private bool _isActiveSequence;
    public bool _pIsActiveSequence
    {
        get { return _isActiveSequence; }
        set { _isActiveSequence = value; }
    }

    public virtual void BeginSequence()
    {
        // The begin callback runs before the flag is set, so a handler still sees the sequence as
        // inactive.
        if (onSequenceBegin != null)
        {
            onSequenceBegin();
        }
        _isActiveSequence = true;

        Debug.Log("Begin Sequence");
    }

    public virtual void Initialise()
    {
    }

    protected virtual void EndSequence()
    {
        // Unlike the begin step, the end callback runs while the flag still reads true.
        if (onSequenceEnd != null)
        {
            onSequenceEnd();
        }
        _isActiveSequence = false;
    }

    public virtual void CancelSequence()
    {

    }

    protected void PlaySoundFromList(string[] soundList, Vector3 soundPosition)
    {
        if (soundList != null && soundList.Length > 0 && Facades<SoundManager>.Instance != null)
        {
            // The integer Random.Range excludes its upper bound, so a list of three sounds yields
            // index 0, 1 or 2.
            int soundIndex = Random.Range(0, soundList.Length);
            Facades<SoundManager>.Instance.Play3DOneShotSound(soundList[soundIndex], soundPosition, true);
        }
    }
}
