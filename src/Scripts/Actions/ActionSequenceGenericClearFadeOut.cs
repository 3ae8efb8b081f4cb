/// <summary>
/// Moves a dedicated camera from the game camera's pose to cameraTargetPos along an easing curve,
/// holds it there, fades to black, then hands back to the game camera and optionally follows a flow
/// link. Update dispatches on _stage, and ChangeStage runs each stage's entry method, so stage
/// changes must go through it. Timed stages store Game.Instance._pTime in _stageBeginStartTime and
/// advance when elapsed time over the stage's duration reaches 1.
/// </summary>
public class ActionSequenceGenericClearFadeOut : ActionSequenceBase
{
    public bool updateFlowOnComplete;
    public string flowLinkOnComplete = "Defeat";
    public float cameraTransitionTime = 0.5f;
    public float waitAtTargetTime = 0.5f;
    public float fadeOutDuration = 0.5f;
    public UnityEngine.Camera transitionCam1;
    public UnityEngine.Transform cameraTargetPos;
    public Easing.EaseType cameraTransitionEaseType;
    public UnityEngine.MeshRenderer cameraFadeOut;

	//Anim stages.
	enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_TRANSITION_TO_TARGET,
		STAGE_WAIT_AT_TARGET,
		STAGE_FADE_OUT,
		STAGE_FINISH_UP,
		STAGE_INVALID
	}

	ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

	UnityEngine.Camera _mainCam;
	UnityEngine.Vector3 _transitionStartPos;
	UnityEngine.Vector3 _transitionStartForward;

	float _stageBeginStartTime;

	float _fadeOutStartTime;

	UnityEngine.Color _fadeFullyVis;
	UnityEngine.Color _fadeInvis;

    private void Awake()
    {
    	// Keeps the fade overlay hidden until the fade stage enables it.
    	cameraFadeOut.enabled = false;
    }

    private void Update()
    {
    	if(_stage == ANIM_STAGE.STAGE_INVALID)
    	{
    		return;
    	}

    	switch(_stage)
    	{
    		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN: UpdateWaitingToBegin(); break;
    		case ANIM_STAGE.STAGE_TRANSITION_TO_TARGET: UpdateTransitionToTarget(); break;
    		case ANIM_STAGE.STAGE_WAIT_AT_TARGET: UpdateWaitAtTarget(); break;
    		case ANIM_STAGE.STAGE_FADE_OUT: UpdateFadeOut(); break;
    		case ANIM_STAGE.STAGE_FINISH_UP: UpdateFinishUp(); break;
    	}
    }

    public override void Initialise()
	{

	}


    public override void BeginSequence()
	{
		//Only allowed to do one of these at once.
		if(!Game.Instance._pInActionSequence)
		{
			base.BeginSequence();

			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}

	}


    void ChangeStage(ANIM_STAGE newStage)
	{
		_stage = newStage;

		switch(_stage)
		{
			case ANIM_STAGE.STAGE_WAITING_TO_BEGIN: OnStartWaitingToBegin(); break;
    		case ANIM_STAGE.STAGE_TRANSITION_TO_TARGET: OnStartTransitionToTarget(); break;
    		case ANIM_STAGE.STAGE_WAIT_AT_TARGET: OnStartWaitAtTarget(); break;
    		case ANIM_STAGE.STAGE_FADE_OUT: OnStartFadeOut(); break;
			case ANIM_STAGE.STAGE_FINISH_UP: EndSequence(); break;
		}
	}


	void OnStartWaitingToBegin()
	{
		// Captured on entry; the transition blends from this pose, and EndSequence re-enables this
		// same camera.
		_mainCam = Game.Instance.gameCamera._pCamera;
		_transitionStartForward = _mainCam.transform.forward;
		_transitionStartPos = _mainCam.transform.position;
		transitionCam1.fieldOfView = _mainCam.fieldOfView;
		transitionCam1.cullingMask = _mainCam.cullingMask;

		// This sequence sets the global action flag here, not in BeginSequence, and EndSequence
		// clears it.
		Game.Instance._pInActionSequence = true;

		//Get set up
		Game.Instance.player._pCutsceneControlled = true;
		Game.Instance.player._pDriveVel = UnityEngine.Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = false;
		_mainCam.enabled = false;
		transitionCam1.enabled = true;


		Game.Instance._pActiveCamera = transitionCam1;
	}


	public void UpdateWaitingToBegin()
	{
		// Advances on the first Update, so setup and the start of the transition fall on
		// consecutive frames.
		ChangeStage(ANIM_STAGE.STAGE_TRANSITION_TO_TARGET);
	}



	void OnStartTransitionToTarget()
	{
		_stageBeginStartTime = Game.Instance._pTime;
	}


	void UpdateTransitionToTarget()
	{
		float timeFromStart = Game.Instance._pTime - _stageBeginStartTime;
		// The eased value drives the motion, while linearProgress decides when the stage ends, so
		// the stage lasts cameraTransitionTime whatever the ease type; Vector3.Lerp clamps its t
		// to 0..1.
		float easeTypeProgress = Easing.Ease(cameraTransitionEaseType, timeFromStart, cameraTransitionTime, 0.0f, 1.0f);
		float linearProgress = timeFromStart / cameraTransitionTime;

		transitionCam1.transform.position = UnityEngine.Vector3.Lerp(_transitionStartPos, cameraTargetPos.position, easeTypeProgress);
		// Blends the view direction toward cameraTargetPos's forward with the same eased value.
		transitionCam1.transform.forward = UnityEngine.Vector3.Lerp(_transitionStartForward, cameraTargetPos.forward, easeTypeProgress);

		if(linearProgress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_WAIT_AT_TARGET);
		}
	}


	void OnStartWaitAtTarget()
	{
		_stageBeginStartTime = Game.Instance._pTime;
	}

	public void UpdateWaitAtTarget()
	{
		float progress = UnityEngine.Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / waitAtTargetTime);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT);
		}
	}


	void OnStartFadeOut()
	{
		_fadeInvis = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.0f);
		_fadeFullyVis = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 1.0f);

		_stageBeginStartTime = Game.Instance._pTime;

		cameraFadeOut.enabled = true;

		cameraFadeOut.material.color = _fadeInvis;
	}


	void UpdateFadeOut()
	{
		// Example: a fadeOutDuration of 0.5 with 0.2 s elapsed gives 0.4, so the black overlay's
		// alpha is 0.4.
		float progress = UnityEngine.Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / fadeOutDuration);

		cameraFadeOut.material.color = UnityEngine.Color.Lerp(_fadeInvis, _fadeFullyVis, progress);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
		}
	}

    /// <summary>
    /// Restores the game camera as active and hides the overlay before following the link, then
    /// lets the base finish; _stage stays STAGE_FINISH_UP, whose update does nothing.
    /// </summary>
    protected override void EndSequence()
    {
        Game.Instance._pInActionSequence = false;

        _mainCam.enabled = true;
        cameraFadeOut.enabled = false;
        Game.Instance._pActiveCamera = _mainCam;
        transitionCam1.enabled = false;

        if (updateFlowOnComplete)
        {
            Facades<FlowFacade>.Instance.FollowLink(flowLinkOnComplete);
        }

        base.EndSequence();
    }

	void UpdateFinishUp()
	{

	}
}
