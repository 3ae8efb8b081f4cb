/*
 * Drives a full-screen fade overlay on an orthographic GUI camera and queues screen transitions so
 * they run one after another. Refresh sizes the camera to the screen and finds the overlay's
 * "fullscreen" object, which every fade needs. DoTransition either starts a fade, runs its
 * callback at once, or queues it if one is already running. Update advances the fade, runs the
 * callback near the midpoint with GUI interactivity restored, and then pulls the next queued
 * transition through checkForNextTransition. While a fade runs, GUILayoutFacade interactivity is
 * switched off and the earlier value is kept in wasInteractive.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUIEd_Camera : MonoBehaviour
{
    public bool autoPlane = true;	// If true, the camera will auto adjust the draw plane under the screen
    public float orthoScale = 1.0f; // Allows for zooming
    public float depth = 10.0f;		// Order in camera drawing priority
	public string mask = "GUI";		// gui layer

	public Rect pixelRect;

    public GUIEd_Screen overlay;
    public bool disableOverlayOnStart = false;

    private System.Action _onHalfwayThroughTransition;

	private void Start()
	{
		Refresh();
	}

	float _screenWidth;
	float _screenHeight;

    public float Width  { get { return _screenWidth; } }
    public float Height { get { return _screenHeight; } }

    GUIEd_Object _overlay;

    /// <summary>
    /// Holds transitions requested while one is running, in request order; it is created with a
    /// capacity of 8.
    /// </summary>
    private BetterFifo<TransitionInfo> _transitionQueue = new BetterFifo<TransitionInfo>(8);
    public class TransitionInfo
    {
        public System.Action onHalfwayThroughTransition;
        public float duration = DEFAULT_SCREEN_TRANSITION_TIME;
    }
    public const float DEFAULT_SCREEN_TRANSITION_TIME = 0.3f;

	public void Refresh()
	{
        Debug.Log("Refresh GUI Camera");

		_screenWidth = Screen.width;
		_screenHeight = Screen.height;

        // The camera draws only the single layer named by mask.
        camera.cullingMask = 1 << LayerMask.NameToLayer(mask);
        camera.orthographic = true;
        // Half the screen height in world units makes one unit one pixel at orthoScale 1; for a
        // 1080-pixel-high screen this gives a size of 540.
        camera.orthographicSize = _screenHeight * 0.5f * orthoScale;
        camera.depth = depth; //order draw priority
        // Only depth is cleared, so cameras drawn earlier stay visible beneath the GUI.
        camera.clearFlags = CameraClearFlags.Depth;
        camera.backgroundColor = Color.clear;

		if(autoPlane)
		{
			camera.nearClipPlane = 0;
			camera.farClipPlane = 102;
	        camera.rect = new Rect(0, 0, 1, 1);
	        camera.transform.position = new Vector3(0, 0, -1);
		}

        if(overlay != null)
        {
            overlay.selfControlled = true;
            overlay.Activate();

            // Every fade is drawn on this object; if it is missing, transitions skip the fade and
            // call back at once.
            _overlay = overlay.GetGUIObject("fullscreen");

            if(Application.isPlaying && disableOverlayOnStart)
            {
                DisableOverlay();
            }
        }
	}

    public float transitionTime { get { return _transitionTime; } }
    private bool _transitioning = false;
    private float _transitionDuration = 0.5f;
    private float _transitionTime = 0f;

    private bool _calledHalfwayCallback = false;
    private bool _wasFromQueue = false;
    /// <summary>
    /// Holds the facade's interactivity from before the fade, so it can be restored at the halfway
    /// callback and at the end.
    /// </summary>
    private bool wasInteractive;

    private void DisableOverlay()
    {
        if(_overlay != null)
        {
            _overlay.visible = false;

            if(_overlay.imageData != null)
            {
                _overlay.imageData.alphaInShader = 0;
            }
        }
    }

    public void DoTransition(System.Action onHalfwayThroughTransition, float duration = DEFAULT_SCREEN_TRANSITION_TIME)
    {
        // A running fade is never interrupted: the request waits in the queue and
        // checkForNextTransition starts it later.
        if(_transitioning)
        {
            var transitionInfo = new TransitionInfo();
            transitionInfo.onHalfwayThroughTransition = onHalfwayThroughTransition;
            transitionInfo.duration = duration;

            _transitionQueue.PushBack(transitionInfo);
            return;
        }

        if(_overlay == null || duration <= 0)
        {
            _wasFromQueue = false;

            if(onHalfwayThroughTransition != null)
            {
                Debug.Log("Screen Transition: Calling callback instantly!");
                onHalfwayThroughTransition();
            }

            // Queued transitions still play even when this one is instant.
            if(_transitionQueue.Count > 0)
                checkForNextTransition();
            else if(_overlay != null)
                _overlay.visible = false;

            return;
        }

        wasInteractive = Facades<GUILayoutFacade>.Instance.isInteractive;
        Facades<GUILayoutFacade>.Instance.isInteractive = false;

        _transitionTime = 0;
        _transitionDuration = duration;
        _transitioning = true;

        _overlay.visible = true;
        // A queued transition follows one that ended with the screen fully covered, so it starts
        // opaque and avoids a flash.
        _overlay.imageData.alphaInShader = (_wasFromQueue) ? 1f : 0f;

        _calledHalfwayCallback = false;
        _onHalfwayThroughTransition = onHalfwayThroughTransition;
    }

	private void Update()
    {
        if(_transitioning)
        {
            float alpha = 1.0f;
            var currentScreen = Facades<GUILayoutFacade>.Instance.currentScreen.GetComponent<ScreenBase>();
            // The timer stops while the current screen reports it is not ready to exit, which
            // holds the fade where it is.
            if(currentScreen == null || currentScreen.IsReadyToExitTransition)
            {
                _transitionTime += Time.deltaTime;
            }

            if(_transitionTime < _transitionDuration)
            {
                float progress = _transitionTime / _transitionDuration;

                alpha = Easing.Wave(Easing.EaseType.Low, _transitionTime, _transitionDuration, 0, 1, 1);

                // The overlay stays opaque through the second half when another transition is
                // waiting, and through the first half when this one came from the queue. This way
                // chained transitions keep the screen covered between them.
                if((progress > 0.5f && _transitionQueue.Count > 0) || (progress < 0.5f && _wasFromQueue))
                {
                    alpha = 1f;
                }

                // With a duration of 0.3, this fires on the first frame where the time reaches
                // 0.15. The overlay is made opaque first so the screen change happens out of
                // sight.
                if(_onHalfwayThroughTransition != null && !_calledHalfwayCallback && progress >= 0.5f)
                {
                    alpha = 1;
                    _overlay.imageData.alphaInShader = alpha;

                    Debug.Log("Screen Transition: Calling callback halfway!");

                    // Interactivity is restored around the callback so the callback can read and
                    // change it; the new value is saved again before input is switched off.
                    Facades<GUILayoutFacade>.Instance.isInteractive = wasInteractive;

                    _onHalfwayThroughTransition();
                    
                    wasInteractive = Facades<GUILayoutFacade>.Instance.isInteractive;
                    Facades<GUILayoutFacade>.Instance.isInteractive = false;

                    _calledHalfwayCallback = true;
                }

                _overlay.imageData.alphaInShader = alpha;
            }
            else
            {
                if(_transitionQueue.Count <= 0)
                {
                    _overlay.visible = false;
                }

                _overlay.imageData.alphaInShader = (_transitionQueue.Count > 0) ? 1f : 0f;
                
                _transitioning = false;

                Facades<GUILayoutFacade>.Instance.isInteractive = wasInteractive;

                // If one frame stepped past the whole duration, the halfway check never ran, so
                // the callback runs here instead.
                if(!_calledHalfwayCallback && _onHalfwayThroughTransition != null)
                {
                    Debug.Log("Screen Transition: Calling calback at end!");
                    _onHalfwayThroughTransition();

                    _calledHalfwayCallback = true;
                }

                _onHalfwayThroughTransition = null;
                _wasFromQueue = false;

                // This runs after _transitioning is cleared, so a queued DoTransition starts at
                // once instead of being queued again.
                checkForNextTransition();
            }
        }
	}

    private void onHalfway()
    {
    }

    private void checkForNextTransition()
    {
        if(_transitionQueue.Count <= 0)
        {
            return;
        }

        var next = _transitionQueue.PopFront();

        // The next DoTransition reads this flag to start at full alpha.
        _wasFromQueue = true;
        DoTransition(next.onHalfwayThroughTransition, next.duration);
    }

    private void OnDestroy()
    {
        if(_transitioning)
        {
            Debug.LogError("GUIEd_Camera destroyed during a transition!");
        }
    }

    private void OnDisable()
    {
        if(_transitioning)
        {
            Debug.LogError("GUIEd_Camera disabled during a transition!");
        }
    }
}
