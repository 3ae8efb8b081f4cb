/*
 * Plays a scripted cutscene in which the player character spins and rises, the screen fades, the
 * mech flies past a transition camera, and the mech then drops into its gameplay position before
 * control returns to the game camera. BeginSequence enters the first stage through ChangeStage,
 * which stores the stage and runs that stage's one-off setup. Update then calls the stage's
 * per-frame method, which calls ChangeStage again once its timer completes, until EndSequence
 * resets everything. Values captured in one stage's setup are read by later stages, and the
 * Game.Instance flags _pInActionSequence and _pChainIntroToTransition are shared with the rest of
 * the game.
 */
using UnityEngine;

public class ActionSequenceMiniToMech : ActionSequenceBase
{
	/// <summary>
	/// Stages in the order they run. The A and B fade stages share one update method each, and the
	/// current _stage decides their colours and their next stage. STAGE_INVALID means no sequence
	/// is running.
	/// </summary>
	private enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_BEGIN,
		STAGE_SWIRL,
		STAGE_SCOOT_OUT,
		STAGE_FADE_OUT_A,
		STAGE_FADE_IN_A,
		STAGE_FLYBY,
		STAGE_FADE_OUT_B,
		STAGE_FADE_IN_B,
		STAGE_MECH_FALL,
		STAGE_FINISH_UP,
		STAGE_INVALID
	}

	/// <summary>
	/// World-space distance from the player at which the transition camera stops when it moves in
	/// during STAGE_BEGIN.
	/// </summary>
	private const float _cTargetDistanceFromPlayer = 3f;

	/// <summary>
	/// World position the transition camera is moved to, with identity rotation, for the flyby
	/// shot.
	/// </summary>
	public Vector3 offScreenOffset;

	/// <summary>
	/// When set, Update starts the sequence once, but only if Game.Instance.player.isMech is false,
	/// and then clears the flag.
	/// </summary>
	public bool test;

	public Camera transitionCam1;

	public MeshRenderer speedlineFX;

	public MeshRenderer cameraFadeOut;

	public Light sceneLight;

	public Light cutsceneLight;

	public MeshRenderer transitionBackdrop;

	public ParticleSystem transitionParticles;

	public Transform flybyOrientation;

	public Transform flybyStart;

	public Transform flybyEnd;

	/// <summary>
	/// Animator state tag that UpdateMechFall waits for before the landing is treated as finished.
	/// </summary>
	public const string _cIdleName = "Idle";

	/// <summary>
	/// Distance the fall shot starts back along the game camera's forward vector.
	/// </summary>
	public float mechFallCameraPullBack = 24f;

	/// <summary>
	/// Distance the fall shot ends ahead of the game camera along its forward vector, before
	/// mechLandCameraPullForwardsOffset is added.
	/// </summary>
	public float mechLandCameraPullForwards = 2f;

	public Vector3 mechLandCameraPullForwardsOffset = Vector3.zero;

	public Vector3 mechLandCameraLookAtAdjust = Vector3.zero;

	public float inTransitionFoV = 60f;

	/// <summary>
	/// Seconds of scaled time spent blending the transition camera back onto the game camera in
	/// STAGE_FINISH_UP.
	/// </summary>
	public float finalStageZoomOutTime = 0.15f;

	/// <summary>
	/// Starting as STAGE_INVALID keeps Update idle until BeginSequence runs.
	/// </summary>
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

	private Vector3 _stageBeginCamStartPos;

	private Vector3 _stageBeginCamTargetPos;

	private float _stageBeginStartTime;

	private GameObject _transitionFXObj;

	private float _swirlStartTime;

	private Vector3 _risePosition;

	private Vector3 _floorPosition;

	private Quaternion _initialRotation;

	private Quaternion _targetRotation;

	private float _scootStarttime;

	private Vector3 _scootPosition;

	private Color _startSpeedlineColor;

	private Color _endSpeedlineColor;

	private Color _fadeFullyVis;

	private Color _fadeInvis;

	private float _fadeStartTime;

	private float _flybyStartTime;

	/// <summary>
	/// A value of -1 means the flyby slow motion has not started yet.
	/// </summary>
	private float _flybySlowMoTime;

	private Vector3 _mechGameplayPos;

	private Quaternion _mechGameplayRot;

	private float _fallStartTime;

	private Vector3 _mechFallStartPos;

	private Vector3 _cameraFallStartPos;

	private Vector3 _cameraFallEndPos;

	private Vector3 _cameraFallStartLookDir;

	private Vector3 _cameraFallCalculatedForward;

	private bool _shownLandingFX;

	private float _finishUpStartTime;

	public string[] soundsOnSwirl;

	public string[] soundsOnScootOut;

	public string[] soundsOnFadeOutA;

	public string[] soundsOnFadeInA;

	public string[] soundsOnFlyby;

	public string[] soundsOnFadeOutB;

	public string[] soundsOnFadeInB;

	public string[] soundsOnFallStart;

	public string[] soundsOnMechLanded;

	private bool _hasResetMech;

	private bool _startedFlybySlowdown;

	/// <summary>
	/// Amount subtracted from flyby progress once slowdown starts, so that progress continues from
	/// the slowdown point.
	/// </summary>
	private float _flybyTCorrection;

	/// <summary>
	/// The test hook runs before the stage dispatch, so a sequence it starts gets its first update
	/// in the same frame.
	/// </summary>
	private void Update()
	{
		if (test)
		{
			if (!Game.Instance.player.isMech)
			{
				Initialise();
				BeginSequence();
			}
			test = false;
		}
		if (_stage == ANIM_STAGE.STAGE_INVALID)
		{
			return;
		}
		switch (_stage)
		{
		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			UpdateWaitingToBegin();
			break;
		case ANIM_STAGE.STAGE_BEGIN:
			UpdateStageBegin();
			break;
		case ANIM_STAGE.STAGE_SWIRL:
			UpdateStageSwirl();
			break;
		case ANIM_STAGE.STAGE_SCOOT_OUT:
			UpdateStageScootOut();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_A:
		case ANIM_STAGE.STAGE_FADE_OUT_B:
			UpdateFadeOut();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_A:
		case ANIM_STAGE.STAGE_FADE_IN_B:
			UpdateFadeIn();
			break;
		case ANIM_STAGE.STAGE_FLYBY:
			UpdateFlyby();
			break;
		case ANIM_STAGE.STAGE_MECH_FALL:
			UpdateMechFall();
			break;
		case ANIM_STAGE.STAGE_FINISH_UP:
			UpdateFinishUp();
			break;
		}
	}

	/// <summary>
	/// Copies the game camera's pose, field of view and culling mask so the transition camera shows
	/// the same view once it is enabled.
	/// </summary>
	public override void Initialise()
	{
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		transitionCam1.cullingMask = gameCam.cullingMask;
	}

	/// <summary>
	/// Does nothing if another action sequence is running. The flag it sets is cleared again in
	/// EndSequence.
	/// </summary>
	public override void BeginSequence()
	{
		if (!Game.Instance._pInActionSequence)
		{
			base.BeginSequence();
			Game.Instance._pInActionSequence = true;
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}
	}

	/// <summary>
	/// _stage is assigned before the setup call because OnStartFadeout branches on it. Since
	/// FADE_IN_A and FADE_IN_B have different setup methods, each one needs its own case here.
	/// </summary>
	private void ChangeStage(ANIM_STAGE newStage)
	{
		_stage = newStage;
		switch (_stage)
		{
		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			OnStartWaitingToBegin();
			break;
		case ANIM_STAGE.STAGE_BEGIN:
			OnStartStageBegin();
			break;
		case ANIM_STAGE.STAGE_SWIRL:
			OnStartStageSwirl();
			break;
		case ANIM_STAGE.STAGE_SCOOT_OUT:
			OnStartStageScootOut();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_A:
		case ANIM_STAGE.STAGE_FADE_OUT_B:
			OnStartFadeout();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_A:
			OnStartFadeinTransition();
			break;
		case ANIM_STAGE.STAGE_FLYBY:
			OnStartFlyby();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_B:
			OnStartFadeinMechArena();
			break;
		case ANIM_STAGE.STAGE_MECH_FALL:
			OnStartMechFall();
			break;
		case ANIM_STAGE.STAGE_FINISH_UP:
			OnStartFinishUp();
			break;
		case ANIM_STAGE.STAGE_INVALID:
			break;
		}
	}

	private void OnStartWaitingToBegin()
	{
		_hasResetMech = false;
	}

	/// <summary>
	/// Waits until both the player and the mech are on the ground. If the mech is airborne, it is
	/// reset to its start position once, and _hasResetMech stops that reset from repeating every
	/// frame while it falls.
	/// </summary>
	public void UpdateWaitingToBegin()
	{
		if (Game.Instance.player._pPhysicsBody.IsOnGround && Game.Instance._pMechPlayer._pPhysicsBody.IsOnGround)
		{
			ChangeStage(ANIM_STAGE.STAGE_BEGIN);
		}
		else if (!Game.Instance._pMechPlayer._pPhysicsBody.IsOnGround && !_hasResetMech)
		{
			_hasResetMech = true;
			Game.Instance._pMechPlayer.ResetToStartPosition();
			Game.Instance._pMechPlayer._pPhysicsBody.enabled = true;
		}
	}

	/// <summary>
	/// Freezes the player by marking it cutscene controlled, zeroing its drive velocity and
	/// disabling its physics. It also clears every animation flag except jumping. It then swaps
	/// rendering to the transition camera and halves the time scale. The start time uses real time,
	/// so the halved time scale does not stretch the camera move.
	/// </summary>
	private void OnStartStageBegin()
	{
		Game.Instance.player._pCutsceneControlled = true;
		Game.Instance.player._pDriveVel = Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = false;
		AnimationController playerAnim = Game.Instance.player._pAnimController;
		playerAnim._pAnimRunning = false;
		playerAnim._pAnimFalling = false;
		playerAnim._pAnimShakeOff = false;
		playerAnim._pAnimCrouching = false;
		playerAnim._pAnimFiring = false;
		playerAnim._pAnimRunningBackwards = false;
		playerAnim._pAnimJumping = true;
		playerAnim._pAnimFiring = false;
		playerAnim._pRunAndShoot = false;
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		_stageBeginCamStartPos = gameCam.transform.position;
		// When chained from the intro, this fade quad is turned black and replaces the intro's
		// blackout, so the screen stays dark.
		if (Game.Instance._pChainIntroToTransition)
		{
			cameraFadeOut.enabled = true;
			cameraFadeOut.material.color = Color.black;
			ActionSequenceIntro introSequence = (ActionSequenceIntro)Game.Instance.introActionSequence;
			introSequence.mainCameraBlackout.enabled = false;
		}
		gameCam.enabled = false;
		transitionCam1.enabled = true;
		Game.Instance._pActiveCamera = transitionCam1;
		Time.timeScale = 0.5f;
		_stageBeginStartTime = Time.realtimeSinceStartup;
		// Target is 3 units short of the player on the camera-to-player line. Example: camera at
		// (0,0,10), player at the origin gives direction (0,0,-1) and target (0,0,3).
		Vector3 camToPlayerDir = (Game.Instance.player.transform.position - transitionCam1.transform.position).normalized;
		_stageBeginCamTargetPos = Game.Instance.player.transform.position - camToPlayerDir * _cTargetDistanceFromPlayer;
		// The FX object is only spawned on the unchained path, and OnStartFadeout only destroys it
		// on that same path.
		if (!Game.Instance._pChainIntroToTransition)
		{
			_transitionFXObj = Pooling.ObjectPool.Instantiate("transitionFX", Game.Instance.player.transform.position, Quaternion.identity);
		}
	}

	/// <summary>
	/// The chained path skips the swirl, scoot and first fade-out. It sets the black fade colours
	/// that UpdateFadeIn needs and goes straight to FADE_IN_A, because the screen is already black.
	/// </summary>
	private void UpdateStageBegin()
	{
		if (Game.Instance._pChainIntroToTransition)
		{
			_fadeInvis = new Color(0f, 0f, 0f, 0f);
			_fadeFullyVis = new Color(0f, 0f, 0f, 1f);
			ChangeStage(ANIM_STAGE.STAGE_FADE_IN_A);
			return;
		}
		// Dolly over 0.1 seconds of real time. Vector3.Lerp clamps progress, so overshooting on
		// the last frame lands exactly on the target.
		float camLerp = (Time.realtimeSinceStartup - _stageBeginStartTime) / 0.1f;
		transitionCam1.transform.position = Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, camLerp);
		if (camLerp >= 1f)
		{
			ChangeStage(ANIM_STAGE.STAGE_SWIRL);
		}
	}

	/// <summary>
	/// Sets up a 0.5-unit rise and a 180-degree yaw of the player. Real time is used because the
	/// time scale is still 0.5 here.
	/// </summary>
	private void OnStartStageSwirl()
	{
		_swirlStartTime = Time.realtimeSinceStartup;
		_risePosition = Game.Instance.player.transform.position + Vector3.up * 0.5f;
		_floorPosition = Game.Instance.player.transform.position;
		_initialRotation = Game.Instance.player.transform.rotation;
		_targetRotation = Quaternion.Euler(Game.Instance.player.transform.rotation.eulerAngles + new Vector3(0f, 180f, 0f));
		PlaySoundFromList(soundsOnSwirl, Game.Instance.player.transform.position);
	}

	/// <summary>
	/// Progress runs over 2 seconds of real time, and the camera keeps looking at the moving
	/// player.
	/// </summary>
	private void UpdateStageSwirl()
	{
		float t = Mathf.Clamp01((Time.realtimeSinceStartup - _swirlStartTime) / 2f);
		Game.Instance.player.transform.position = Vector3.Lerp(_floorPosition, _risePosition, t);
		Game.Instance.player.transform.rotation = Quaternion.Lerp(_initialRotation, _targetRotation, t);
		transitionCam1.transform.LookAt(Game.Instance.player.transform.position);
		if (t >= 1f)
		{
			ChangeStage(ANIM_STAGE.STAGE_SCOOT_OUT);
		}
	}

	/// <summary>
	/// Restores normal time scale, so this stage and the later ones time themselves with scaled
	/// Time.time. The player moves 2 units above the rise point, and the speedlines sit 1 unit
	/// above it, facing the horizontal camera-to-player direction.
	/// </summary>
	private void OnStartStageScootOut()
	{
		Time.timeScale = 1f;
		_scootStarttime = Time.time;
		_scootPosition = _risePosition + Vector3.up * 2f;
		speedlineFX.transform.parent.position = _risePosition + Vector3.up;
		Vector3 forward = (Game.Instance.player.transform.position - transitionCam1.transform.position).normalized;
		forward.y = 0f;
		speedlineFX.transform.parent.forward = forward;
		speedlineFX.enabled = true;
		_startSpeedlineColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		_endSpeedlineColor = Color.black;
		PlaySoundFromList(soundsOnScootOut, Game.Instance.player.transform.position);
	}

	private void UpdateStageScootOut()
	{
		float scootLerp = Mathf.Clamp01((Time.time - _scootStarttime) / 0.25f);
		Game.Instance.player.transform.position = Vector3.Lerp(_risePosition, _scootPosition, scootLerp);
		// Squaring the progress eases the colour change. At half progress the colour is only a
		// quarter of the way to black.
		speedlineFX.material.color = Color.Lerp(_startSpeedlineColor, _endSpeedlineColor, scootLerp * scootLerp);
		if (scootLerp >= 1f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_A);
		}
	}

	/// <summary>
	/// Fade A goes from clear to opaque black and fade B from clear to opaque white. UpdateFadeIn
	/// later reverses whichever pair was set here.
	/// </summary>
	private void OnStartFadeout()
	{
		if (_stage == ANIM_STAGE.STAGE_FADE_OUT_A)
		{
			_fadeInvis = new Color(0f, 0f, 0f, 0f);
			_fadeFullyVis = new Color(0f, 0f, 0f, 1f);
			if (!Game.Instance._pChainIntroToTransition)
			{
				Pooling.ObjectPool.DestroyObject(_transitionFXObj);
			}
			PlaySoundFromList(soundsOnFadeOutA, Game.Instance.player.transform.position);
		}
		else
		{
			_fadeInvis = new Color(1f, 1f, 1f, 0f);
			_fadeFullyVis = new Color(1f, 1f, 1f, 1f);
			PlaySoundFromList(soundsOnFadeOutB, Game.Instance.player.transform.position);
		}
		_fadeStartTime = Time.time;
		cameraFadeOut.enabled = true;
		cameraFadeOut.material.color = _fadeInvis;
	}

	/// <summary>
	/// Fades over 0.25 seconds of scaled time, then moves to the matching fade-in stage.
	/// </summary>
	private void UpdateFadeOut()
	{
		float t = Mathf.Clamp01((Time.time - _fadeStartTime) / 0.25f);
		cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, t);
		if (t >= 1f)
		{
			switch (_stage)
			{
			case ANIM_STAGE.STAGE_FADE_OUT_A:
				ChangeStage(ANIM_STAGE.STAGE_FADE_IN_A);
				break;
			case ANIM_STAGE.STAGE_FADE_OUT_B:
				ChangeStage(ANIM_STAGE.STAGE_FADE_IN_B);
				break;
			}
		}
	}

	/// <summary>
	/// Runs behind the opaque screen. It hides the small player, moves the camera to the flyby
	/// spot, swaps the lights, and parks the mech at the flyby start. The mech's gameplay pose is
	/// saved first, because OnStartFadeinMechArena restores it and UpdateMechFall uses it as the
	/// landing point.
	/// </summary>
	private void OnStartFadeinTransition()
	{
		Game.Instance._pMiniPlayer._pRenderingEnabled = false;
		_fadeStartTime = Time.time;
		transitionCam1.transform.rotation = Quaternion.identity;
		transitionCam1.transform.position = offScreenOffset;
		transitionCam1.fieldOfView = inTransitionFoV;
		cutsceneLight.enabled = true;
		sceneLight.enabled = false;
		speedlineFX.enabled = false;
		Game.Instance.player._pAnimController._pAnimFalling = false;
		Game.Instance._pMechPlayer._pCutsceneControlled = true;
		Game.Instance._pMechPlayer._pPhysicsBody.enabled = false;
		_mechGameplayPos = Game.Instance._pMechPlayer.transform.position;
		_mechGameplayRot = Game.Instance._pMechPlayer.transform.rotation;
		Game.Instance._pMechPlayer.transform.position = flybyStart.position;
		Game.Instance._pMechPlayer.transform.rotation = flybyOrientation.rotation;
		transitionBackdrop.enabled = true;
		// Play followed by Clear starts the system with no particles left over from an earlier
		// run.
		transitionParticles.Play();
		transitionParticles.Clear();
		// Always true when reached through ChangeStage, because this setup only runs for
		// FADE_IN_A.
		if (_stage == ANIM_STAGE.STAGE_FADE_IN_A)
		{
			OnTransitionComplete();
		}
		PlaySoundFromList(soundsOnFadeInA, Game.Instance.player.transform.position);
	}

	/// <summary>
	/// Runs behind the white screen. It hands the small player back to physics, removes the
	/// backdrop and restores the lights. It also places the mech 8 units above its saved gameplay
	/// position and builds the fall camera path from the game camera's pose.
	/// </summary>
	private void OnStartFadeinMechArena()
	{
		_fadeStartTime = Time.time;
		transitionCam1.fieldOfView = Game.Instance.gameCamera._pCamera.fieldOfView;
		Game.Instance._pMiniPlayer._pCutsceneControlled = false;
		Game.Instance._pMiniPlayer._pAnimController._pAnimFalling = false;
		Game.Instance._pMiniPlayer._pAnimController._pAnimJumping = false;
		Game.Instance._pMiniPlayer._pPhysicsBody.ResetGround();
		Game.Instance._pMiniPlayer._pPhysicsBody.enabled = true;
		transitionBackdrop.enabled = false;
		transitionParticles.Stop();
		_cameraFallStartPos = Game.Instance.gameCamera._pCamera.transform.position - Game.Instance.gameCamera._pCamera.transform.forward * mechFallCameraPullBack;
		_cameraFallEndPos = Game.Instance.gameCamera._pCamera.transform.position + Game.Instance.gameCamera._pCamera.transform.forward * mechLandCameraPullForwards + mechLandCameraPullForwardsOffset;
		_cameraFallStartLookDir = Game.Instance.gameCamera._pCamera.transform.forward;
		// Keeps the start no lower than the game camera. Example: camera at height 5 with forward
		// (0,0.5,0.866) and pull back 24 gives height -7, so it is raised to 5. Forward
		// (0,-0.5,0.866) gives 17, which is kept.
		if (_cameraFallStartPos.y < Game.Instance.gameCamera._pCamera.transform.position.y)
		{
			_cameraFallStartPos.y = Game.Instance.gameCamera._pCamera.transform.position.y;
		}
		transitionCam1.transform.position = _cameraFallStartPos;
		_mechFallStartPos = _mechGameplayPos + Vector3.up * 8f;
		Game.Instance._pMechPlayer.transform.position = _mechFallStartPos;
		Game.Instance._pMechPlayer.transform.rotation = _mechGameplayRot;
		Game.Instance._pMechPlayer._pAnimController._pAnimImpactfulLanding = true;
		Game.Instance._pMechPlayer._pAnimController._pAnimFalling = true;
		cutsceneLight.enabled = false;
		sceneLight.enabled = true;
		// The look direction is the game camera's forward plus the Euler adjustment. It is stored
		// so UpdateFinishUp can blend from it.
		transitionCam1.transform.forward = _cameraFallStartLookDir;
		Vector3 eulerAngles = transitionCam1.transform.eulerAngles;
		eulerAngles += mechLandCameraLookAtAdjust;
		transitionCam1.transform.rotation = Quaternion.Euler(eulerAngles);
		_cameraFallCalculatedForward = transitionCam1.transform.forward;
		PlaySoundFromList(soundsOnFadeInB, Game.Instance.player.transform.position);
	}

	/// <summary>
	/// Fades over 0.25 seconds of scaled time. The fade quad is disabled at the end so it stops
	/// drawing.
	/// </summary>
	private void UpdateFadeIn()
	{
		float t = Mathf.Clamp01((Time.time - _fadeStartTime) / 0.25f);
		cameraFadeOut.material.color = Color.Lerp(_fadeFullyVis, _fadeInvis, t);
		if (t >= 1f)
		{
			cameraFadeOut.enabled = false;
			switch (_stage)
			{
			case ANIM_STAGE.STAGE_FADE_IN_A:
				ChangeStage(ANIM_STAGE.STAGE_FLYBY);
				break;
			case ANIM_STAGE.STAGE_FADE_IN_B:
				ChangeStage(ANIM_STAGE.STAGE_MECH_FALL);
				break;
			}
		}
	}

	/// <summary>
	/// The chained path calls Game.Instance.SwitchTarget with an empty callback. Otherwise the flow
	/// facade follows its "Win" link.
	/// </summary>
	private void OnTransitionComplete()
	{
		if (Game.Instance._pChainIntroToTransition)
		{
			Game.Instance.SwitchTarget(OnSwitchTargetComplete);
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink("Win");
		}
	}

	private void OnSwitchTargetComplete()
	{
	}

	/// <summary>
	/// Resets all slowdown state so that a repeated run starts the flyby from the beginning.
	/// </summary>
	private void OnStartFlyby()
	{
		_flybyStartTime = Time.time;
		_flybySlowMoTime = -1f;
		_startedFlybySlowdown = false;
		_flybyTCorrection = 0f;
		PlaySoundFromList(soundsOnFlyby, Game.Instance.player.transform.position);
	}

	/// <summary>
	/// Moves the mech along flybyStart to flybyEnd over 1 second of scaled time. Slowdown starts at
	/// 0.96 progress or when the mech comes within sqrt(200), about 14.1 units, of the camera. That
	/// distance is measured from the mech's position on the previous frame.
	/// </summary>
	private void UpdateFlyby()
	{
		float flybyT = (Time.time - _flybyStartTime) / 1f;
		flybyT -= _flybyTCorrection;
		flybyT = Mathf.Clamp01(flybyT);
		float mechToCamDistSqr = (Game.Instance._pMechPlayer.transform.position - transitionCam1.transform.position).sqrMagnitude;
		float slowdownStartT = 0.96f;
		if (flybyT >= slowdownStartT || mechToCamDistSqr <= 200f)
		{
			// On the first trigger, progress is set to exactly 0.96. Example: triggering by
			// distance at 0.5 gives a correction of -0.46, so progress jumps forward to 0.96.
			if (!_startedFlybySlowdown)
			{
				_flybyTCorrection = flybyT - slowdownStartT;
				flybyT = (Time.time - _flybyStartTime) / 1f;
				flybyT -= _flybyTCorrection;
				flybyT = Mathf.Clamp01(flybyT);
				_startedFlybySlowdown = true;
			}
			// Time runs at 0.01 until 1.2 real seconds have passed. After that, the value set here
			// is replaced by 1 in the same frame, so the remaining 0.04 of progress plays out
			// mostly at normal speed.
			Time.timeScale = 0.01f;
			if (_flybySlowMoTime == -1f)
			{
				_flybySlowMoTime = Time.realtimeSinceStartup;
			}
			else if (Time.realtimeSinceStartup - _flybySlowMoTime > 1.2f && Time.timeScale != 1f)
			{
				Time.timeScale = 1f;
			}
		}
		// On the final frame the mech is not moved to flybyEnd, because the white fade-out starts
		// instead.
		if (flybyT >= 1f && _startedFlybySlowdown)
		{
			Time.timeScale = 1f;
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_B);
		}
		else
		{
			Game.Instance._pMechPlayer.transform.position = Vector3.Lerp(flybyStart.position, flybyEnd.position, flybyT);
		}
	}

	/// <summary>
	/// Fully heals the mech before it lands.
	/// </summary>
	private void OnStartMechFall()
	{
		Game.Instance._pMechPlayer.HealMax();
		_fallStartTime = Time.time;
		_shownLandingFX = false;
		PlaySoundFromList(soundsOnFallStart, Game.Instance.player.transform.position);
	}

	/// <summary>
	/// Drops the mech onto its saved gameplay position and moves the camera from the fall start to
	/// the fall end over 0.5 seconds. From 95% progress the falling and jumping flags are cleared
	/// so the animator can leave the fall.
	/// </summary>
	private void UpdateMechFall()
	{
		float fallLerp = Mathf.Clamp01((Time.time - _fallStartTime) / 0.5f);
		Game.Instance._pMechPlayer.transform.position = Vector3.Lerp(_mechFallStartPos, _mechGameplayPos, fallLerp);
		if (fallLerp >= 0.95f)
		{
			Game.Instance._pMechPlayer._pAnimController._pAnimJumping = false;
			Game.Instance._pMechPlayer._pAnimController._pAnimFalling = false;
		}
		transitionCam1.transform.position = Vector3.Lerp(_cameraFallStartPos, _cameraFallEndPos, fallLerp);
		Debug.DrawLine(_cameraFallStartPos, _cameraFallEndPos);
		// After arrival, the landing sound and FX play once, guarded by _shownLandingFX. The stage
		// then waits until layer 0's current state, or the state it is transitioning into, carries
		// the Idle tag.
		if (fallLerp >= 1f)
		{
			Animator mechAnimator = Game.Instance._pMechPlayer._pAnimController._pAnimator;
			AnimatorStateInfo animatorStateInfo = mechAnimator.GetCurrentAnimatorStateInfo(0);
			if (!_shownLandingFX)
			{
				PlaySoundFromList(soundsOnMechLanded, Game.Instance.player.transform.position);
				Pooling.ObjectPool.Instantiate("transitionIntoMech", Game.Instance._pMechPlayer.transform.position, Quaternion.identity);
				_shownLandingFX = true;
			}
			if (mechAnimator.IsInTransition(0))
			{
				animatorStateInfo = mechAnimator.GetNextAnimatorStateInfo(0);
			}
			if (animatorStateInfo.IsTag(_cIdleName))
			{
				Game.Instance._pMechPlayer._pAnimController._pAnimImpactfulLanding = false;
				ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
			}
		}
	}

	/// <summary>
	/// Records when the final camera blend starts.
	/// </summary>
	private void OnStartFinishUp()
	{
		Debug.Log("OnStartFinishUp");
		_finishUpStartTime = Time.time;
	}

	/// <summary>
	/// Blends position and forward toward the game camera's current pose, so the camera settles
	/// wherever the game camera is on the last frame.
	/// </summary>
	private void UpdateFinishUp()
	{
		float t = Mathf.Clamp01((Time.time - _finishUpStartTime) / finalStageZoomOutTime);
		transitionCam1.transform.position = Vector3.Lerp(_cameraFallEndPos, Game.Instance.gameCamera._pCamera.transform.position, t);
		transitionCam1.transform.forward = Vector3.Lerp(_cameraFallCalculatedForward, Game.Instance.gameCamera._pCamera.transform.forward, t);
		if (t >= 1f)
		{
			EndSequence();
		}
	}

	/// <summary>
	/// Gives the mech back to physics and player control and switches rendering back to the game
	/// camera. It clears the sequence and chaining flags, and setting STAGE_INVALID stops Update.
	/// The battle-mode message condition is cleared before the HUD message is shown, so the message
	/// appears only once.
	/// </summary>
	protected override void EndSequence()
	{
		base.EndSequence();
		Game.Instance._pMechPlayer._pPhysicsBody.ResetGround();
		Game.Instance._pMechPlayer._pPhysicsBody.enabled = true;
		Game.Instance._pMechPlayer._pCutsceneControlled = false;
		Game.Instance.gameCamera._pCamera.enabled = true;
		transitionCam1.enabled = false;
		Game.Instance._pActiveCamera = Game.Instance.gameCamera._pCamera;
		Game.Instance._pInActionSequence = false;
		ChangeStage(ANIM_STAGE.STAGE_INVALID);
		Game.Instance._pChainIntroToTransition = false;
		if (Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.GetFlowCondition("ShowBattleModeMessage"))
		{
			Facades<FlowFacade>.Instance.SetFlowCondition("ShowBattleModeMessage", value: false);
			if (HUD.Instance != null)
			{
				HUD.Instance.ShowEncouragementMessage();
			}
		}
	}
}
