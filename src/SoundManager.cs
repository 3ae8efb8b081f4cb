/*
 * Plays music and pooled one-shot effects for clips registered by clip name; each SoundElement
 * pairs a clip with its own volume and last play time. GeneratePools must run before any playback
 * to create the music source and a fixed pool of AudioSources. A one-shot pops a free source index
 * from _availableElements, whose top is _current, and records it in a _usedElements slot.
 * FindFreeSources pushes sources that have stopped back onto that stack. LateUpdate applies test
 * controls, moves the listener and advances any music fade.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class SoundElement
{
    public AudioClip clip;
    public float clipVolume = 1;

    float _lastPlayTime;
    public float _pLastPlayTime
    {
        get { return _lastPlayTime; }
        set { _lastPlayTime = value; }
    }
}

public class SoundManager : MonoBehaviour
{
    public AudioListener managedAudioListener;
    public bool use2DPanningSystem = false;
    public int poolSize = 10;
    public float minimumPan = -1f;
    public float maximumPan = 1f;

    /// <summary>
    /// Top of the _availableElements stack; -1 means no source is free.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int _current = -1;

    [SerializeField]
    [HideInInspector]
    private AudioSource[] _audioSources;

    [HideInInspector]
    [SerializeField]
    private AudioSource _musicSource;

    [HideInInspector]
    [SerializeField]
    private int[] _availableElements;

    /// <summary>
    /// One slot per pool entry, holding the index of a source in use or -1; a slot number is not a
    /// source index.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int[] _usedElements;

    int _numActive;
    /// <summary>
    /// An empty _usedElements slot left by FindFreeSources for the next play to fill, or -1 to make
    /// Play3DOneShotSound scan for one.
    /// </summary>
    int _lastFreedElementID = -1;

    Dictionary<string, SoundElement> _soundElements;

    float _SFXVolume = 1.0f;
    /// <summary>
    /// Setting it rescales each playing pooled source to the new level times its clip's clipVolume,
    /// so the clip's name must still be registered; unlike music, the value is not clamped.
    /// </summary>
    public float _pSFXVolume
    {
        get { return _SFXVolume; }
        set 
        {
            _SFXVolume = value;

            for(int i=0; i < poolSize; ++i)
            {
                if (_usedElements[i] != -1)
                {
                    AudioSource source = _audioSources[_usedElements[i]];
                    if (source.isPlaying)
                    {
                        source.volume = _SFXVolume * _soundElements[source.clip.name].clipVolume;
                    }
                }
            }
        }
    }

    float _musicVolume = 1.0f;
    /// <summary>
    /// Clamped to 0..1, so 1.4 is stored as 1. During a fade only the stored level changes, and the
    /// fade uses it as its start or target.
    /// </summary>
    public float _pMusicVolume
    {
        get { return _musicVolume; }
        set 
        {
            _musicVolume = Mathf.Clamp01(value);

            if (_musicSource.isPlaying && !_musicFaded)
            {
                _musicSource.volume = _musicVolume * _soundElements[_musicSource.clip.name].clipVolume;
            }
        }
    }

    public float testSFXVolume = 1.0f;
    public float testMusicVolume = 1.0f;

    /// <summary>
    /// Ignored while already faded. Fades from the music level to zero in real time; completion
    /// stops the updates but leaves _musicFaded set, so the music stays silent until FadeMusicBack,
    /// PlayMusic or StopMusic.
    /// </summary>
    public void FadeMusicOut(float time = 1.0f)
    {
        if(_musicFaded)
        {
            return    ;
        }

        _updateMusicFade = true;
        _musicFaded = true;
        _musicFadeStartTime = Time.realtimeSinceStartup;
		_musicFadeDuration = time;

		
		_fadeComplete = delegate() 
		{
			_updateMusicFade = false;  
		};

        _fadeIn = false;
    }

    /// <summary>
    /// Acts only after FadeMusicOut, reusing its duration, and fades up from the current level to
    /// _musicVolume.
    /// </summary>
    public void FadeMusicBack()
    {
        if(!_musicFaded)
        {
            return;
        }
        
        _updateMusicFade = true;
        _musicFadeStartTime = Time.realtimeSinceStartup;
        SoundElement music; // the fade's own level, without the clip's volume
        // Dividing by clipVolume puts the start back on the fade's 0..1 scale: volume 0.3 with
        // clipVolume 0.6 gives 0.5. A missing clip, an unregistered name or a zero clipVolume
        // starts the fade from silence.
        _musicFadeInSrc = _musicSource.clip != null && _soundElements.TryGetValue(_musicSource.clip.name, out music) && music.clipVolume > 0f ?
            _musicSource.volume / music.clipVolume : 0f;

        // Completing a fade-in clears _musicFaded, so volume changes apply directly again.
        _fadeComplete = CancelMusicFade;
        _fadeIn = true;
    }

    bool _musicFaded = false;
    bool _updateMusicFade = false;
    bool _fadeIn = false;
    float _musicFadeInSrc = 0;

    float _musicFadeStartTime;
    float _musicFadeDuration;
    Action _fadeComplete;

    /// <summary>
    /// With 0.5 s gone in a 2 s fade-out from level 0.8, ratio is 0.25 and the level is Lerp(0.8,
    /// 0, 0.25) = 0.6, multiplied by clipVolume.
    /// </summary>
    void UpdateMusicFade()
    {
        if(_updateMusicFade)
        {
            if(_musicSource == null ||      // e.g. scene switched
                 _musicSource.clip == null ||   // e.g. stopped playing
                _soundElements == null ||
                !_soundElements.ContainsKey(_musicSource.clip.name))    // e.g. UnRegisterSoundElement was called which was unexpected
            {
                CancelMusicFade();
                return;
            }


            float ratio = (Time.realtimeSinceStartup - _musicFadeStartTime) / _musicFadeDuration;

            float musicVolume = 0.0f;
            float musicVolumeDst = 0.0f;
            if(_fadeIn)
            {
                musicVolume = _musicFadeInSrc;
                musicVolumeDst = _musicVolume;
            }
            else
            {
                musicVolume = _musicVolume;
                musicVolumeDst = 0.0f;
            }

            float newVolume = 0.0f;
            // Both completion callbacks clear _updateMusicFade, so the exact target is written
            // once and updates stop.
            if (ratio >= 1.0f)
            {
                newVolume = musicVolumeDst;
                if(_fadeComplete != null)
                {
                    _fadeComplete();
                }
            }
            else
            {
                newVolume = Mathf.Lerp(musicVolume, musicVolumeDst, ratio);
            }

            // _musicFadeInSrc is never clamped, so this keeps the level in 0..1.
            newVolume = Mathf.Clamp01(newVolume);

            _musicSource.volume = newVolume * _soundElements[_musicSource.clip.name].clipVolume;
        }
    }

    /// <summary>
    /// The source volume is left as it is; only the fade state is cleared.
    /// </summary>
    void CancelMusicFade()
    {
        _musicFaded = false;
        _updateMusicFade = false;
        _fadeComplete = null;
    }

    bool _mute = false;

    /// <summary>
    /// Only playing sources are muted here; PlayMusic and Play3DOneShotSound copy _pMute onto a
    /// source when they start it.
    /// </summary>
    public bool _pMute
    {
        get
        {
            return _mute;
        }
        set
        {
            _mute = value;

            if(_musicSource.isPlaying)
            {
                _musicSource.mute = _mute;
            }

            for (int i = 0; i < poolSize; ++i)
            {
                if (_usedElements[i] != -1)
                {
                    AudioSource source = _audioSources[_usedElements[i]];
                    if (source.isPlaying)
                    {
                        source.mute = _mute;
                    }
                }
            }
        }
    }

    public bool useTestControls;
    public bool testMute;    

    void Awake()
    {
        Initialise();
    }

    void Initialise()
    {
        Facades<SoundManager>.Register(this);

        _soundElements = new Dictionary<string, SoundElement>();
    }

    void LateUpdate()
    {
        // Test values are written only when they differ, because the SFX and mute setters walk the
        // whole pool.
        if(useTestControls)
        {
            if (_pMusicVolume != testMusicVolume)
            {
                _pMusicVolume = testMusicVolume;
            }

            if (_pSFXVolume != testSFXVolume)
            {
                _pSFXVolume = testSFXVolume;
            }

            if (_pMute != testMute)
            {
                _pMute = testMute;
            }
        }

        // The listener follows the player and faces the active camera's forward; with no game or
        // player it sits at the origin.
        if(Game.Instance != null && Game.Instance.player != null)
        {
            managedAudioListener.transform.position = Game.Instance.player.transform.position;

            if(Game.Instance._pActiveCamera != null)
            {
                managedAudioListener.transform.forward = Game.Instance._pActiveCamera.transform.forward;
            }
        }
        else
        {
            managedAudioListener.transform.position = Vector3.zero;
        }

        UpdateMusicFade();
    }

    /// <summary>
    /// Destroys earlier pool sources, keeps an existing music source, and rebuilds every array at
    /// poolSize with all sources free. Doppler is turned off on each pool source.
    /// </summary>
    public void GeneratePools()
    {
        if (_audioSources != null)
        {
            for (int i = 0; i < _audioSources.Length; ++i)
            {
                DestroyImmediate(_audioSources[i].gameObject);
            }
        }        
        
        if(_musicSource == null)
        {
            GameObject musicSource = new GameObject("MusicSource");
            musicSource.transform.parent = transform;
            _musicSource = musicSource.AddComponent<AudioSource>();
        }

        _audioSources = new AudioSource[poolSize];
        _availableElements = new int[poolSize];
        _usedElements = new int[poolSize];


        _current = poolSize - 1;

        for(int i=0; i < poolSize; ++i)
        {
            GameObject newSource = new GameObject("AudioSource_" + i);
            _audioSources[i] = newSource.AddComponent<AudioSource>();
            _audioSources[i].dopplerLevel = 0;
            newSource.transform.parent = transform;
            _availableElements[i] = i;
            _usedElements[i] = -1;
        }
    }

    public void RegisterSoundElement(SoundElement element)
    {
        if(element == null || element.clip == null)
        {
            Debug.LogWarning("SoundManager::RegisterSoundElement - element passed is null, data mismatch needs fixed. ");
            return;
        }

        if(_soundElements == null)
        {
            // exiting game
            return;
        }

        // Keyed by clip name, so a later element with the same clip name replaces the earlier one.
        _soundElements[element.clip.name] = element;
    }

    public void UnRegisterSoundElement(SoundElement element)
    {
        if (element == null || element.clip == null)
        {
            Debug.LogWarning("SoundManager::UnRegisterSoundElement - element passed is null, data mismatch needs fixed. ");
            return;
        }

        if (_soundElements == null)
        {
            // exiting game
            return;
        }

        _soundElements.Remove(element.clip.name);
    }

    /// <summary>
    /// Returns the first registered name, in dictionary order, that is not the current music clip,
    /// or null.
    /// </summary>
    public string GetTestSound()
    {      
        foreach(string soundName in _soundElements.Keys)
        {
            if(_musicSource.clip == null || soundName != _musicSource.clip.name)
            {
                return soundName;
            }
        }   

        return null;     
    }

    public void PlayMusic(string soundName)
    {
        if (!_soundElements.ContainsKey(soundName))
        {
            Debug.LogWarning("Sound clip: " + soundName + " unknown, was it registered with a pool?");
            return;
        }

        AudioSource source = _musicSource;

        // Cancelling the fade lets the new looping track start at the full music level.
        CancelMusicFade();

        source.clip = _soundElements[soundName].clip;
        source.loop = true;
        source.volume = _soundElements[soundName].clipVolume * _pMusicVolume;
        source.mute = _pMute;
        source.Play();
    }

    public void StopMusic()
    {
        _musicSource.Stop();
        _musicSource.clip = null;
        CancelMusicFade();
    }

    public void Play2DOneShotSound(string soundName, bool forceCentralPan = false)
    {
        Play3DOneShotSound(soundName, Vector3.zero, forceCentralPan);
    }

    public void Play3DOneShotSound(string soundName, Vector3 position, bool forceCentralPan = false)
    {
        if (!_soundElements.ContainsKey(soundName))
        {
            Debug.LogWarning("Sound clip: " + soundName + " unknown, was it registered with a pool?");
            return;
        }

        // Drops a repeat of the same name within 0.01 s of game time, such as two calls in one
        // frame. Because _pLastPlayTime starts at 0, plays in the first 0.01 s of the game are
        // dropped too.
        if (Time.time - _soundElements[soundName]._pLastPlayTime < 0.01f)
        {
            return;
        }

        // Finished sources are reclaimed first; _current below zero afterwards means every pool
        // source is still playing.
        FindFreeSources();

        if (_current < 0)
        {
            Debug.LogWarning("No free audio clips. Either use less sounds at the same time, or increase the pool size.");
            return;
        }

        _soundElements[soundName]._pLastPlayTime = Time.time;

        if (_lastFreedElementID == -1)
        {
            for(int i=0; i < poolSize; ++i)
            {
                if(_usedElements[i] == -1)
                {
                    _lastFreedElementID = i;
                    break;
                }
            }
        }

        // Right after GeneratePools with poolSize 10, _current 9 gives source 9, _current drops to
        // 8, and the scan above picks slot 0, which then holds 9.
        int elementNumber = _availableElements[_current];
        _current--;
        _usedElements[_lastFreedElementID] = elementNumber;
        _numActive++;
        _lastFreedElementID = -1; 

        AudioSource source = _audioSources[elementNumber];
        source.clip = _soundElements[soundName].clip;
        source.transform.position = position;
        source.volume = _soundElements[soundName].clipVolume * _pSFXVolume;
        source.mute = _pMute;

        // Pan is centred first. With the 2D system it follows the viewport x: x 0.25 with the
        // range -1..1 gives -0.5, and Lerp clamps points off screen to the ends.
        source.pan = 0.0f;
        if(use2DPanningSystem && Game.Instance != null && !forceCentralPan)
        { 
            if(Game.Instance._pActiveCamera != null || Game.Instance.gameCamera._pCamera != null)
            {
                Camera sceneCamera = Game.Instance._pActiveCamera == null ? Game.Instance.gameCamera._pCamera : Game.Instance._pActiveCamera;
                Vector3 viewportCoords = sceneCamera.WorldToViewportPoint(position);
                source.pan = Mathf.Lerp(minimumPan, maximumPan, viewportCoords.x);
            }
        }
                
        source.Play();
    }

    /// <summary>
    /// Returns to the free stack each slot's source that has stopped playing and empties that slot.
    /// The last slot emptied is kept for the caller.
    /// </summary>
    void FindFreeSources()
    {
        if (_numActive <= 0)
        {
            return;
        }
        
        for (int i = 0; i < poolSize; ++i)
        {
            if (_usedElements[i] != -1 && !_audioSources[_usedElements[i]].isPlaying)
            {
                _current++;
                _availableElements[_current] = _usedElements[i];
                _numActive--;
                _usedElements[i] = -1;
                _lastFreedElementID = i;
            }
        }
    }
}
