/*
 * Plays a numbered video, named HFMV_ plus at least two digits, on a flow-managed screen. As a
 * location handler, ChangeLocation turns the location's gameVideo into a resource index, then
 * either records the video name or redirects to videoMissingLocation. Activation shows the loading
 * layer, sets a play delay, longer at Low fidelity, and picks the movie control mode. Update waits
 * out the delay, runs one garbage collection, and on later frames calls AttemptPlay, which hands
 * the video to StreamingVideo. The ready callback fades the game music out; the stop callbacks
 * fade it back and, unless the video was skipped, follow the VideoComplete link.
 */
using System;
using UnityEngine;
using LitJson;

public class VideoScreen : MechScreenBase, ILocationHandler
{
	private const string FULL_MOVIE_VIDEO_NAME = "HFMV_35"; // the popcorn fullscreen achievement.
	/// <summary>
	/// Seconds that Update counts down before collecting and playing when fidelity is Low.
	/// </summary>
	private const float _cLowFidelityPlayDelay = 2.5f;

    public GUIEd_Object content;
    public GUIEd_Object fullScreenContent;
    public GUIEd_Object foreground;

    public HeaderLayer headerLayer;

	/// <summary>
	/// Set by ChangeLocation or by the location's video entry, and never cleared, so a location
	/// with neither replays the last name.
	/// </summary>
	private string videoName;

    private GUIEd_Screen loadingLayer;
    private GUIEd_Object frame;

    private bool videoPlaying;

	private bool _fullscreen = false;
	private bool _showing = false;
	private bool _isTogglingFullScreen = false;
	/// <summary>
	/// Both flags are reset on every activation and gate Update's two one-time steps.
	/// </summary>
	private bool _hasGarbageCollected = false;
	private bool _hasAttemptedToPlay = false;
	
    private const float VIDEO_MUSIC_FADE_TIME = 2f;

	private JsonData _videoMode;

	private float _playDelay = 0f;

	private FullScreenMovieControlMode _fsMode;

    public float videoVolume = 1f;

    /// <summary>
    /// frame is looked up under fullScreenContent, so that object must be assigned.
    /// </summary>
    private void Awake()
    {
        screen.onScreenActivated = OnScreenActivated;
        screen.onScreenDeactivated = OnScreenDeactivated;

        loadingLayer = Facades<GUILayoutFacade>.Instance.GetScreen("LoadingScreen");
        frame = fullScreenContent.GetGUIObject("frame");
	
		FlowFacade.AddLocationHandler(this);
    }
	
	public int locationChangePriority
	{
		get
		{
			return 101;	// after the game resource handler (assuming they're all the same priority initially)
		}
	}
	
	// Called when the link to a new location is activated
	// current: name of location being linked to (e.g. FindHangarAttackPowerUpStandardLocation)
	// linkData: misc data that is associated with the link (e.g. text to display, unlock criteria, etc) 
	// newLocationData: the data stored in the flow facade for this location (e.g. game vars, event triggers, etc)
	public void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
	{
		
		// Only locations with a gameVideo entry are handled. A -1 index rewrites the ref parameter
		// current to the location's videoMissingLocation, so the flow goes there.
		JsonData gameVideoName = currentLocationData.TryGet("gameVideo");
		if (gameVideoName != null)
		{
			// lookup video resource	
			int videoResourceIndex = GameFlow.Instance.currentGame.GetVideo((string)gameVideoName);
			if (videoResourceIndex == -1)
			{
				current = (string)currentLocationData["videoMissingLocation"];
			}
			else
			{
				// have video
                videoName = GetVideoName(videoResourceIndex);
				Facades<TrackingFacade>.Instance.LogMetric(videoName, "Video");
			}
		}
	}

    /// <summary>
    /// Pads to two digits: 7 gives HFMV_07 and 35 gives HFMV_35; 123 keeps all three digits.
    /// </summary>
    private static string GetVideoName(int number)
    {
        return "HFMV_" + number.ToString("00");
    }

    private void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
    {
		_hasGarbageCollected = false;
		_hasAttemptedToPlay = false;

        if (foreground != null)
        {
            foreground.visible = true;
        }

        // While the GUI is only toggling full screen, the loading layer is left as it is.
        _isTogglingFullScreen = (Facades<GUILayoutFacade>.Instance != null) && Facades<GUILayoutFacade>.Instance.isTogglingFullScreen;

        if(!_isTogglingFullScreen && loadingLayer != null)
        {
            loadingLayer.Activate();
        }

		_playDelay = 0f;
		// Without Low fidelity the delay is 0, so the collection runs on the first Update and the
		// play on the next.
		if(Facades<FidelityManager>.Instance != null
			&& Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
		{
			_playDelay = _cLowFidelityPlayDelay;
		}
        
        _showing = true;
        _fullscreen = false;

        content.visible = false;

        // A numeric video entry overrides the name from ChangeLocation; 12 gives HFMV_12.
        JsonData videoJson = locationData.TryGet("video");
        if (videoJson != null)
        {
            videoName = GetVideoName((int)videoJson);
        }

		_videoMode = locationData.TryGet("videoMode");

		if (videoName == FULL_MOVIE_VIDEO_NAME)
		{
			Debug.Log ("VideoScreen: POPCORN achievement.");
			// full video achievement!
			AchievementSystem.Instance.stats.SetStatBoolean("WATCHED_FULL_MOVIE", true);
		}
        Debug.Log("Video Screen: Playing video [" + videoName + "]");

        if (_videoMode != null)
		{
			Debug.Log("Video mode [" + (string)_videoMode["mobile"] + "]");

			// The mobile entry picks the control mode; a value not listed leaves _fsMode as it
			// was.
			switch((string)_videoMode["mobile"])
			{
			case "CancelOnInput":
				{
					_fsMode = FullScreenMovieControlMode.CancelOnInput;
				}
				break;
			case "Full":
				{
					_fsMode = FullScreenMovieControlMode.Full;
				}
				break;
			case "Hidden":
				{
					_fsMode = FullScreenMovieControlMode.Hidden;
				}
				break;
			case "Minimal":
				{
					_fsMode = FullScreenMovieControlMode.Minimal;
				}
				break;
			};
		}
		else
		{
			Debug.Log("Video mode [CancelOnInput]");
			_fsMode = FullScreenMovieControlMode.CancelOnInput;
		}

		// This method always ends in full-screen mode, so playback targets fullScreenContent with
		// its frame hidden.
		_fullscreen = true;
		if (fullScreenContent != null)
		{
			fullScreenContent.visible = true;
			frame.visible = false;    
		}
    }

	/// <summary>
	/// Update calls this every frame until the GUI is no longer toggling full screen. Only then
	/// does it hide the foreground and loading layer, start the movie or show the placeholder, and
	/// mark the attempt done.
	/// </summary>
	private void AttemptPlay()
	{
		_isTogglingFullScreen = (Facades<GUILayoutFacade>.Instance != null) && Facades<GUILayoutFacade>.Instance.isTogglingFullScreen;

		if(!_isTogglingFullScreen)
		{
			if (foreground != null)
			{
				foreground.visible = false;    
			}
            
			if (loadingLayer != null)
			{
				loadingLayer.Deactivate();
			}
                            
			if (videoName == null)
			{
				ShowPlaceholder();
			}
			else
			{
				headerLayer.title = string.Empty;
				PlayMovie();
			}

			_hasAttemptedToPlay = true;
            _videoMode = null;
		}
	}

	/// <summary>
	/// Debug builds show the video name in the header as a placeholder; other builds clear it.
	/// </summary>
	private void ShowPlaceholder()
	{
        if (Debug.isDebugBuild)
        {
            headerLayer.title = videoName;
        }
        else
        {
            headerLayer.title = string.Empty;
        }
	}

	/// <summary>
	/// The movie is hidden, and also removed unless this is only a full-screen toggle. Clearing
	/// _showing makes any later stop callback return early, so it neither fades music back nor
	/// follows links.
	/// </summary>
	private void OnScreenDeactivated()
	{
        bool isTogglingFullScreen = (Facades<GUILayoutFacade>.Instance != null) && Facades<GUILayoutFacade>.Instance.isTogglingFullScreen;

		_showing = false;
        headerLayer.title = string.Empty;

        if(StreamingVideo.Instance != null)
        {
            StreamingVideo.Instance.SetVisiblity(false);

            if(!isTogglingFullScreen)
            {
                StreamingVideo.Instance.RemoveMovie();
            }
        }
        
        loadingLayer.Deactivate();
        content.visible = false;
        fullScreenContent.visible = false;
    }
		
    /// <summary>
    /// Hides the player while SetMovieName loads the named movie, then shows it again. Returns
    /// false without doing anything when no StreamingVideo instance exists.
    /// </summary>
    private bool PlayMovie()
    {
        if (StreamingVideo.Instance != null)
        {
            StreamingVideo.Instance.SetVisiblity(false);
            StreamingVideo.Instance.SetMovieName(videoName, true,
                                                 (StreamingVideo streamingVideo) =>
                                                 {
                                                     // Ready callback: shows the full-screen content,
                                                     // drops the loading layer, plays into
                                                     // fullScreenContent or content with the chosen
                                                     // control mode, then fades the game music out over 2
                                                     // s.
                                                     if (fullScreenContent != null && _fullscreen)
                                                     {
                                                         fullScreenContent.visible = true;
                                                         frame.visible = false;
                                                     }
                                                     
                                                     loadingLayer.Deactivate();
                                                     Debug.Log("Movie ready, playing ...");
                                                     videoPlaying = true;
													 streamingVideo.PlayMovie(videoVolume, _fullscreen ? fullScreenContent : content, _fsMode);
													 Facades<SoundManager>.Instance.FadeMusicOut(VIDEO_MUSIC_FADE_TIME);
                                                 },
                                                 (StreamingVideo.MovieStopReason reason) =>
                                                 {
                                                     if(!_showing)
                                                     {
                                                         return;
                                                     }

                                                     videoPlaying = false;
                                                     switch (reason)
                                                     {
                                                     // Error and BuildOnly show the placeholder, fade the
                                                     // music back and follow VideoComplete; only Error
                                                     // also stops the video's timer metric.
                                                     case StreamingVideo.MovieStopReason.Error :
                                                         Debug.LogWarning("Problem Loading Video [" + videoName + "]");
                                                         ShowPlaceholder();
														 Facades<SoundManager>.Instance.FadeMusicBack();
														 Facades<TrackingFacade>.Instance.StopTimerMetric(videoName);
														 Facades<FlowFacade>.Instance.FollowLink("VideoComplete");
														 break;
                                                     
                                                     case StreamingVideo.MovieStopReason.BuildOnly:
                                                         Debug.LogWarning("Did not attempt to load video [" + videoName + "]");
														 ShowPlaceholder();
														 Facades<SoundManager>.Instance.FadeMusicBack();
														 Facades<FlowFacade>.Instance.FollowLink("VideoComplete");
                                                         break;

                                                     // A skip fades the music back and stops the timer
                                                     // but follows no link from here.
                                                     case StreamingVideo.MovieStopReason.Cancelled:
                                                         Debug.Log("Video [" + videoName + "] Skipped");
														 Facades<TrackingFacade>.Instance.StopTimerMetric(videoName);
														 Facades<SoundManager>.Instance.FadeMusicBack();
														 break;
                                                         
                                                     case StreamingVideo.MovieStopReason.Finished:
														Debug.Log ("VideoScreen: movie finished (or skipped on mobile)");
														 Facades<SoundManager>.Instance.FadeMusicBack();
														 Facades<TrackingFacade>.Instance.StopTimerMetric(videoName);
                                                         Facades<FlowFacade>.Instance.FollowLink("VideoComplete");
														 break;
                                                     }
                                                 }
                                                 );
            StreamingVideo.Instance.SetVisiblity(true);
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// The delay falls every frame. Once it reaches zero, one frame runs GC.Collect and later
	/// frames call AttemptPlay until it marks the attempt done, so collection always comes at least
	/// a frame before playback.
	/// </summary>
	private void Update()
	{
		_playDelay -= Time.deltaTime;
		if(_playDelay <= 0f)
		{
			if(!_hasGarbageCollected)
			{
				GC.Collect();
				_hasGarbageCollected = true;
			}
			else if(!_hasAttemptedToPlay)
			{
				AttemptPlay();
			}
		}
	}
}
