/// <summary>
/// Plays a scripted cutscene: a second camera zooms in on the boss, the boss rises out of view, the
/// camera swings over to jumpBackLocation, the boss drops down there with landing dust, and the
/// screen fades to black before a flow link is followed. Update dispatches on _stage to a per-stage
/// update method. ChangeStage runs the matching entry method once, so every stage change must go
/// through ChangeStage. Timed stages store Game.Instance._pTime in _stageBeginStartTime and divide
/// elapsed time by a duration field, moving on once the result reaches 1. While _stage is
/// STAGE_INVALID, Update does nothing.
/// </summary>
public class ActionSequenceBossWeakened : ActionSequenceBase
{
    /// <summary>
    /// Camera that takes over from the game camera for the whole cutscene; its pose, field of view
    /// and culling mask are copied from the game camera before it moves.
    /// </summary>
    public UnityEngine.Camera transitionCam1;
    /// <summary>
    /// Its material colour is faded from transparent to opaque black in the last stage;
    /// BeginSequence hides it first.
    /// </summary>
    public UnityEngine.MeshRenderer cameraFadeOut;
    /// <summary>
    /// Flow link passed to FlowFacade.FollowLink when the sequence ends.
    /// </summary>
    public string finalLinkToFollow = "Win";

    /// <summary>
    /// Spot the boss lands on; the camera moves to view it, and the boss takes its forward
    /// direction.
    /// </summary>
    public UnityEngine.Transform jumpBackLocation;
    /// <summary>
    /// Distance the camera stops short of the boss, and later of jumpBackLocation, measured along
    /// the line from the camera's current position.
    /// </summary>
    public float targetCamDistanceFromBoss = 3.0f;

    /// <summary>
    /// Stage durations in seconds; each stage advances once elapsed time divided by its duration
    /// reaches 1.
    /// </summary>
    public float transitionToBossTime = 0.5f;
    public float bossScootOutDur = 0.5f;
    public float delayAfterScootOut = 0.5f;
    /// <summary>
    /// Wait after landing before the fade starts; the fade itself always runs a fixed 0.25 seconds.
    /// </summary>
    public float delayUntilFadeout = 1.0f;
    public float midTransitionDur = 1.0f;
    public float bossScootInDur = 0.5f;
    /// <summary>
    /// Added to the camera's end point after the pull-back, for the zoom to the boss and for the
    /// move to jumpBackLocation respectively.
    /// </summary>
    public UnityEngine.Vector3 initialZoomInCameraOffset = UnityEngine.Vector3.zero;
    public UnityEngine.Vector3 jumpBackCameraOffset = UnityEngine.Vector3.zero;
    /// <summary>
    /// Height the boss rises above its start point, and the height above jumpBackLocation it falls
    /// from.
    /// </summary>
    public float jumpUpHeight = 5.0f;


    /// <summary>
    /// Its parent is placed one unit above the boss and turned to face along the ground away from
    /// the camera when the boss rises.
    /// </summary>
    public UnityEngine.MeshRenderer speedlineFX;

    /// <summary>
    /// Hidden at the start, then placed at jumpBackLocation and shown when the boss lands.
    /// </summary>
    public UnityEngine.GameObject landingDust;

    //Audio to play
    public string[] soundsOnZoomIn;
    /// <summary>
    /// Each list is handed to PlaySoundFromList with the boss's position at its stage: zoom start,
    /// rise, drop and landing.
    /// </summary>
    public string[] soundsOnBossScootOut;
    public string[] soundsOnBossDrop;
    public string[] soundsOnBossLand; 


    //Anim stages.
    enum ANIM_STAGE
    {
        /// <summary>
        /// Stages run in declared order; STAGE_INVALID is both the idle state and the state after
        /// EndSequence.
        /// </summary>
        STAGE_WAITING_TO_BEGIN,
        STAGE_BEGIN,
        STAGE_BOSS_SCOOT_OUT,
        STAGE_BOSS_DELAY_AFTER_SCOOT_OUT,
        STAGE_TRANSITION_TO_BOSS_LAND,
        STAGE_BOSS_SCOOT_IN,
        STAGE_WAIT_FOR_FADE,
        STAGE_FADE_OUT,
        STAGE_FINISH_UP,
        STAGE_INVALID
    }


    /// <summary>
    /// Starts invalid so Update does nothing until BeginSequence.
    /// </summary>
    ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;
    /// <summary>
    /// Captured when the zoom starts; _stageBeginCamTargetPos is also the start point of the later
    /// move to jumpBackLocation.
    /// </summary>
    UnityEngine.Vector3 _stageBeginCamStartForward;
    UnityEngine.Vector3 _stageBeginCamTargetPos;
    UnityEngine.Vector3 _stageBeginCamStartPos;
    /// <summary>
    /// Start time of the current stage, reset on entry to every timed stage.
    /// </summary>
    float _stageBeginStartTime;

    float _fadeOutStartTime;

    UnityEngine.Color _fadeFullyVis;
    UnityEngine.Color _fadeInvis;

    /// <summary>
    /// Boss's ground position when it starts to rise, and the point jumpUpHeight above it.
    /// </summary>
    UnityEngine.Vector3 _bossStartPos;
    UnityEngine.Vector3 _bossInSkyPos;

    /// <summary>
    /// Camera forward and end position for the move to jumpBackLocation.
    /// </summary>
    UnityEngine.Vector3 _startMidTransitionForward;
    UnityEngine.Vector3 _midTransitionEndPos;


    void Update()
    {
    	if(_stage == ANIM_STAGE.STAGE_INVALID)
    	{
    		return;
    	}

    	switch(_stage)
    	{
    		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN: UpdateWaitingToBegin(); break;
    		case ANIM_STAGE.STAGE_BEGIN: UpdateStageBegin(); break;
    		case ANIM_STAGE.STAGE_BOSS_SCOOT_OUT: UpdateBossScootOut(); break;
    		case ANIM_STAGE.STAGE_BOSS_DELAY_AFTER_SCOOT_OUT: UpdateDelayAfterScootOut(); break;
    		case ANIM_STAGE.STAGE_TRANSITION_TO_BOSS_LAND: UpdateTransitionToBossLand(); break;
    		case ANIM_STAGE.STAGE_BOSS_SCOOT_IN: UpdateBossScootIn(); break;
    		case ANIM_STAGE.STAGE_WAIT_FOR_FADE: UpdateWaitForFade(); break;
    		case ANIM_STAGE.STAGE_FADE_OUT: UpdateFadeOut(); break;
    	}

    }


    /// <summary>
    /// Copies the game camera's pose and view settings onto transitionCam1 so the two match before
    /// the swap.
    /// </summary>
    public override void Initialise()
	{
		UnityEngine.Camera mainCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = mainCam.transform.position;
		transitionCam1.transform.rotation = mainCam.transform.rotation;
		transitionCam1.fieldOfView = mainCam.fieldOfView;
		transitionCam1.cullingMask = mainCam.cullingMask;
	}


    public override void BeginSequence()
	{
		//Only allowed to do one of these at once.
		if(!Game.Instance._pInActionSequence)
		{
			// The global flag set after the base call is what makes BeginSequence ignore further
			// calls until EndSequence clears it.
			base.BeginSequence();
			//Set mode. Game loop will separately deal with the disabling of things
			Game.Instance._pInActionSequence = true;

			cameraFadeOut.enabled = false;

			landingDust.SetActive(false);

			// Nothing moves yet; Update waits for the player to be on the ground.
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}

	}


    /// <summary>
    /// Sets the stage first, then runs its entry method; STAGE_FINISH_UP has no update case and
    /// goes straight to EndSequence, which sets STAGE_INVALID.
    /// </summary>
    void ChangeStage(ANIM_STAGE newStage)
	{
		_stage = newStage;

		switch(_stage)
		{
			case ANIM_STAGE.STAGE_WAITING_TO_BEGIN: OnStartWaitingToBegin(); break;
			case ANIM_STAGE.STAGE_BEGIN: OnStartStageBegin(); break;
    		case ANIM_STAGE.STAGE_BOSS_SCOOT_OUT: OnStartBossScootOut(); break;
    		case ANIM_STAGE.STAGE_BOSS_DELAY_AFTER_SCOOT_OUT: OnStartDelayAfterScootOut(); break;
    		case ANIM_STAGE.STAGE_TRANSITION_TO_BOSS_LAND: OnStartTransitionToBossLand(); break;
    		case ANIM_STAGE.STAGE_BOSS_SCOOT_IN: OnStartBossScootIn(); break;
    		case ANIM_STAGE.STAGE_WAIT_FOR_FADE: OnStartWaitForFade(); break;
    		case ANIM_STAGE.STAGE_FADE_OUT: OnStartFadeOut(); break;
			case ANIM_STAGE.STAGE_FINISH_UP: EndSequence(); break;
		}
	}


	void OnStartWaitingToBegin()
	{

	}


	public void UpdateWaitingToBegin()
	{
		// Polled every frame, so the cutscene holds here while the player is in the air.
		if(Game.Instance.player._pPhysicsBody.IsOnGround)
		{
			ChangeStage(ANIM_STAGE.STAGE_BEGIN);
		}
	}


	void OnStartStageBegin()
	{
		//Get set up
		Game.Instance.player._pCutsceneControlled = true;
		// Player drive and physics are switched off, and every listed player and boss animation
		// flag is cleared so neither keeps running, jumping or attacking into the cutscene.
		Game.Instance.player._pDriveVel = UnityEngine.Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = false;
		var playerAnimController = Game.Instance.player._pAnimController;
		playerAnimController._pAnimRunning = false;
		playerAnimController._pAnimFalling = false;
		playerAnimController._pAnimShakeOff = false;
		playerAnimController._pAnimCrouching = false;
		playerAnimController._pAnimFiring = false;
		playerAnimController._pAnimRunningBackwards = false;
		playerAnimController._pAnimJumping = false;
		var bossEnemy = Game.Instance._pBossEnemy;
		bossEnemy._pJumping = false;
		bossEnemy._pFalling = false;
		bossEnemy._pRunning = false;
		bossEnemy._pMeleeLight = false;
		bossEnemy._pOverrideAnimations = true;
		bossEnemy._pAnimator.speed = 1.0f;

		UnityEngine.Camera mainCamera = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = mainCamera.transform.position;
		transitionCam1.transform.rotation = mainCamera.transform.rotation;
		_stageBeginCamStartPos = mainCamera.transform.position;

		// Swaps rendering to transitionCam1 and makes it the game's active camera.
		mainCamera.enabled = false;
		transitionCam1.enabled = true;
		transitionCam1.fieldOfView = mainCamera.fieldOfView;
		Game.Instance._pActiveCamera = transitionCam1;

		UnityEngine.Debug.Log("Start boss weaken action sequence: Boss = " + Game.Instance._pBossEnemy);

		Game.Instance._pBossEnemy.CancelVFX();

		// Example: boss at (0,0,10), camera at the origin, distance 3 and zero offset give
		// targetDir (0,0,1) and a target of (0,0,7), three units short of the boss on the same
		// line.
		UnityEngine.Vector3 targetDir = (Game.Instance._pBossEnemy.transform.position - transitionCam1.transform.position).normalized;

		_stageBeginStartTime = Game.Instance._pTime;
		_stageBeginCamStartForward = mainCamera.transform.forward;
		_stageBeginCamTargetPos = Game.Instance._pBossEnemy.transform.position - targetDir * targetCamDistanceFromBoss + initialZoomInCameraOffset;

		PlaySoundFromList(soundsOnZoomIn, Game.Instance._pBossEnemy.transform.position);
	}


	void UpdateStageBegin()
	{
		// Not clamped, but Vector3.Lerp clamps its t, so a late frame still leaves the camera
		// exactly at the target; 0.25 s into a 0.5 s zoom gives 0.5, halfway.
		float progress = (Game.Instance._pTime - _stageBeginStartTime) / transitionToBossTime;

		transitionCam1.transform.position = UnityEngine.Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, progress);
		// Aims one unit above the boss's origin, recomputed each frame from the camera's new
		// position, and blends from the starting forward.
		UnityEngine.Vector3 targetForward = (Game.Instance._pBossEnemy.transform.position + UnityEngine.Vector3.up - transitionCam1.transform.position).normalized;
		transitionCam1.transform.forward = UnityEngine.Vector3.Lerp(_stageBeginCamStartForward, targetForward, progress);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_BOSS_SCOOT_OUT);
		}
	}

	void OnStartBossScootOut()
	{
		Game.Instance._pBossEnemy._pJumping = true;
		// Physics is off while the boss's position is set directly each frame.
		Game.Instance._pBossEnemy._pPhysicsBody.enabled = false;


		_bossStartPos = Game.Instance._pBossEnemy.transform.position;
		_bossInSkyPos = _bossStartPos + UnityEngine.Vector3.up * jumpUpHeight;


		_stageBeginStartTime = Game.Instance._pTime;

		UnityEngine.Vector3 dirToBoss = (Game.Instance._pBossEnemy.transform.position - transitionCam1.transform.position).normalized;
		// Flattened after normalising, so the speedlines face along the ground; the vector is unit
		// length only when the camera is level with the boss.
		dirToBoss.y = 0.0f;

		//Set up visual FX
		speedlineFX.transform.parent.position = _bossStartPos + UnityEngine.Vector3.up;
		speedlineFX.transform.parent.forward = dirToBoss;
		speedlineFX.enabled = true;

		PlaySoundFromList(soundsOnBossScootOut, Game.Instance._pBossEnemy.transform.position);
	}

	void UpdateBossScootOut()
	{
		float progress = (Game.Instance._pTime - _stageBeginStartTime) / bossScootOutDur;

		Game.Instance._pBossEnemy.transform.position = UnityEngine.Vector3.Lerp(_bossStartPos, _bossInSkyPos, progress);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_BOSS_DELAY_AFTER_SCOOT_OUT);
		}
	}


	void OnStartDelayAfterScootOut()
	{
		_stageBeginStartTime = Game.Instance._pTime;
	}


	void UpdateDelayAfterScootOut()
	{
		// A pure wait; only elapsed time is checked.
		float progress = (Game.Instance._pTime - _stageBeginStartTime) / delayAfterScootOut;

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_TRANSITION_TO_BOSS_LAND);
		}
	}


	void OnStartTransitionToBossLand()
	{
		// Same pull-back rule as the zoom, with jumpBackLocation in place of the boss and
		// jumpBackCameraOffset added.
		UnityEngine.Vector3 dirToBack = (jumpBackLocation.position - transitionCam1.transform.position).normalized;

		_startMidTransitionForward = transitionCam1.transform.forward;
		_midTransitionEndPos = jumpBackLocation.transform.position - dirToBack * targetCamDistanceFromBoss + jumpBackCameraOffset;


		_stageBeginStartTime = Game.Instance._pTime;
	}


	void UpdateTransitionToBossLand()
	{
		float progress = (Game.Instance._pTime - _stageBeginStartTime) / midTransitionDur;

		// Starts from _stageBeginCamTargetPos, not the camera's current position; the two match
		// because the zoom ended with progress at 1 and Lerp clamps.
		transitionCam1.transform.position = UnityEngine.Vector3.Lerp(_stageBeginCamTargetPos, _midTransitionEndPos, progress);

		UnityEngine.Vector3 targetForward = (jumpBackLocation.position + UnityEngine.Vector3.up - transitionCam1.transform.position).normalized;
		transitionCam1.transform.forward = UnityEngine.Vector3.Lerp(_startMidTransitionForward, targetForward, progress);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_BOSS_SCOOT_IN);
		}
	}

	void OnStartBossScootIn()
	{
		_stageBeginStartTime = Game.Instance._pTime;

		//Face jump in way
		Game.Instance._pBossEnemy._pFalling = true;
		// The boss faces jumpBackLocation's forward, both as its target direction and at once.
		Game.Instance._pBossEnemy._pTargetDirection = jumpBackLocation.forward;
		Game.Instance._pBossEnemy.transform.forward = jumpBackLocation.forward;

		PlaySoundFromList(soundsOnBossDrop, Game.Instance._pBossEnemy.transform.position);
	}

	void UpdateBossScootIn()
	{
		float progress = (Game.Instance._pTime - _stageBeginStartTime) / bossScootInDur;

		// Falls straight down from jumpUpHeight above jumpBackLocation, so the boss appears above
		// the landing spot rather than where it rose.
		Game.Instance._pBossEnemy.transform.position = UnityEngine.Vector3.Lerp(jumpBackLocation.position + (UnityEngine.Vector3.up * jumpUpHeight), jumpBackLocation.position, progress);

		if(progress >= 1.0f)
		{
			PlaySoundFromList(soundsOnBossLand, Game.Instance._pBossEnemy.transform.position);
			landingDust.transform.position = jumpBackLocation.transform.position;
			landingDust.SetActive(true);
			// ChangeStage runs OnStartWaitForFade, including the tutorial callback, before the
			// boss's falling and jumping flags are cleared on the next lines.
			ChangeStage(ANIM_STAGE.STAGE_WAIT_FOR_FADE);
			Game.Instance._pBossEnemy._pFalling = false;
			Game.Instance._pBossEnemy._pJumping = false;
		}
	}


	void OnStartWaitForFade()
	{
		// The tutorial is notified only when a TutorialFlow facade exists.
		if(Facades<TutorialFlow>.Instance != null)
		{
			Facades<TutorialFlow>.Instance.BossWeaken();
		}

		_stageBeginStartTime = Game.Instance._pTime;
	}


	void UpdateWaitForFade()
	{
		// Clamped here, unlike the earlier stages; the check only needs it to reach 1.
		float progress = UnityEngine.Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / delayUntilFadeout);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT);
		}
	}


	void OnStartFadeOut()
	{
		// Both colours are black; only alpha changes, from 0 to 1.
		_fadeInvis = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.0f);
		_fadeFullyVis = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 1.0f);

		_stageBeginStartTime = Game.Instance._pTime;

		cameraFadeOut.enabled = true;

		cameraFadeOut.material.color = _fadeInvis;
	}


	void UpdateFadeOut()
	{
		// Fixed 0.25 s fade: 0.1 s in gives progress 0.4 and an overlay alpha of 0.4.
		float progress = UnityEngine.Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / 0.25f);

		cameraFadeOut.material.color = UnityEngine.Color.Lerp(_fadeInvis, _fadeFullyVis, progress);

		if(progress >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
		}
	}

	/// <summary>
	/// Reached from ChangeStage(STAGE_FINISH_UP): the base runs first, then the global flag is
	/// cleared and player control and physics return before the flow link is followed.
	/// </summary>
	protected override void EndSequence()
	{
		base.EndSequence();

		Game.Instance._pInActionSequence = false;

		Game.Instance.player._pCutsceneControlled = false;
		Game.Instance.player._pDriveVel = UnityEngine.Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = true;

		Facades<FlowFacade>.Instance.FollowLink(finalLinkToFollow);

		// Stops Update from driving any stage; the outer ChangeStage that led here has nothing
		// left to do after this returns.
		ChangeStage(ANIM_STAGE.STAGE_INVALID);
	}
}
