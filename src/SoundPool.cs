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
        for (int i = soundElements.Length, j = 0; j < i; ++j)
        {
            Facades<SoundManager>.Instance.RegisterSoundElement(soundElements[j]);
        }
    }

    void OnDestroy()
    {
        for (int i = soundElements.Length, j = 0; j < i; ++j)
        {
            Facades<SoundManager>.Instance.UnRegisterSoundElement(soundElements[j]);
        }
    }
}
