/*
 * Registers its SoundElements with the SoundManager on Awake when initialiseOnAwake is set, and
 * unregisters them on destroy.
 */
using UnityEngine;

public class SoundPool : MonoBehaviour
{
    public SoundElement[] soundElements;
    public bool initialiseOnAwake = true;

	void Awake()
    {
        if (initialiseOnAwake)
        {
            Initialise();
        }
	}

    void Initialise()
    {
        for (int count = soundElements.Length, i = 0; i < count; ++i)
        {
            Facades<SoundManager>.Instance.RegisterSoundElement(soundElements[i]);
        }
    }

    /// <summary>
    /// Removal goes by clip name, so it also removes another pool's element that uses the same clip
    /// name.
    /// </summary>
    void OnDestroy()
    {
        for (int count = soundElements.Length, i = 0; i < count; ++i)
        {
            Facades<SoundManager>.Instance.UnRegisterSoundElement(soundElements[i]);
        }
    }
}
