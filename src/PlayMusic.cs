/*
 * Starts a named music track through the registered SoundManager, either in Start or, when
 * waitForMainMenu is set, in the first Update after MainMenu.HasShownMainMenu becomes true. It
 * stops the manager's music on destroy, and skips every call when no SoundManager is registered.
 */
using UnityEngine;

public class PlayMusic : MonoBehaviour 
{
    public string soundName;
    public bool playOnBehaviourStart;
    public bool waitForMainMenu;
    public bool stopOnDestroy = true;

    bool _isWaitingForMainMenu = false;

#region unity_functions
    public void Start()
    {
        if(playOnBehaviourStart)
        {
            if(waitForMainMenu && !MainMenu.HasShownMainMenu)
            {
                _isWaitingForMainMenu = true;
            }
            else
            {
                Play();
            }
        }
    }

    void Update()
    {
        if(playOnBehaviourStart && _isWaitingForMainMenu)
        {
            if(MainMenu.HasShownMainMenu)
            {
                _isWaitingForMainMenu = false;
                Play();
            }
        }
    }
#endregion

	public void Play()
    {
        if (Facades<SoundManager>.Instance != null)
        {
            Facades<SoundManager>.Instance.PlayMusic(soundName);
        }
    }

    /// <summary>
    /// StopMusic stops whatever track the manager is playing, not only the one this component
    /// started.
    /// </summary>
    void OnDestroy()
    {
        if(stopOnDestroy && Facades<SoundManager>.Instance != null)
        {
            Facades<SoundManager>.Instance.StopMusic();
        }
    }
}
