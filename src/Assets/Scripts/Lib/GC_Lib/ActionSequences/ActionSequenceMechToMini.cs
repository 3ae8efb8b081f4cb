/*
 * Plays a cutscene that takes the player from a mech to the small on-foot character, run as a
 * per-frame state machine. BeginSequence sets the stage to waiting, and Update then calls the
 * handler for the current stage. Each handler advances through ChangeStage, which runs that
 * stage's OnStart method once. Nearly every stage times itself from _stageBeginStartTime, which
 * each OnStart resets. The stages move transitionCam1, a pooled pilot object and both player
 * characters. EndSequence or CancelSequence hands control back to the game camera and clears the
 * global in-sequence flag.
 */
using UnityEngine;

public class ActionSequenceMechToMini : ActionSequenceBase
{
	/// <summary>
	/// Compared as an Animator state tag, not a state name, in UpdateMiniFall.
	/// </summary>
	private const string _cIdleName = "Idle";

	/// <summary>
	/// How many units short of the mech, along the camera-to-player line, the camera stops in the
	/// opening push-in.
	/// </summary>
	private const float _cTargetDistanceFromPlayer = 3f;

	/// <summary>
	/// STAGE_INVALID means idle, so Update does nothing until BeginSequence runs.
	/// </summary>
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

	public Camera transitionCam1;

	public bool test;

	public MeshRenderer speedlineFX;

	public MeshRenderer cameraFadeOut;

	public Vector3 offScreenOffset;

	public MeshRenderer transitionBackdrop;

	public ParticleSystem transitionParticles;

	public Transform flybyOrientation;

	public Transform flybyStart;

	public Transform flybyEnd;

	public float miniFallCameraPullBack = 24f;

	public float miniLandCameraPullForwards = 2f;

	public Vector3 miniLandCameraPullForwardsOffset = Vector3.zero;

	public Vector3 miniLandCameraLookAtAdjust = Vector3.zero;

	public float finalStageZoomOutTime = 0.15f;

	/// <summary>
	/// Start time of the current stage. Each OnStart handler overwrites it; the flyby stores
	/// Time.time here instead of Game time.
	/// </summary>
	private float _stageBeginStartTime;

	private Vector3 _stageBeginCamStartPos;

	private Vector3 _stageBeginCamStartForward;

	private Vector3 _stageBeginCamTargetPos;

	private Player _mechPlayer;

	private GameObject _pilot;

	private MeshRenderer _pilotRenderer;

	private Vector3 _scootPosition;

	private Color _startSpeedlineColor;

	private Color _endSpeedlineColor;

	private Color _fadeFullyVis;

	private Color _fadeInvis;

	private Vector3 _miniFallStartPos;

	private Vector3 _cameraFallStartPos;

	private Vector3 _cameraFallEndPos;

	private Vector3 _cameraFallStartLookDir;

	/// <summary>
	/// Camera forward after miniLandCameraLookAtAdjust is applied; the final zoom-out blends from
	/// this direction back to the game camera's.
	/// </summary>
	private Vector3 _cameraFallCalculatedForward;

	private Vector3 _miniGameplayPos;

	private Quaternion _miniGameplayRot;

	private bool _hasStartedSlowdownSequence;

	/// <summary>
	/// Amount taken off the flyby progress so it resumes from 0.96 when slow motion starts,
	/// whatever the real progress was at that moment.
	/// </summary>
	private float _slowdownSequenceError;

	/// <summary>
	/// Real time when flyby slow motion began, or -1 while it has not begun.
	/// </summary>
	private float _flybySlowMoTime;

	public string[] soundsOnBegin;

	public string[] soundsOnStartExplode;

	public string[] soundsOnScootOut;

	public string[] soundsOnFadeOutA;

	public string[] soundsOnFadeInA;

	public string[] soundsOnFlyby;

	public string[] soundsOnFadeOutB;

	public string[] soundsOnFadeInB;

	public string[] soundsOnMiniFall;

	public string[] soundsOnMiniLand;

	public float inTransitionFoV = 60f;

	private void Update()
	{
		// Setting test in the Inspector starts the sequence once, and only if the player is
		// currently the mech.
		if (test)
		{
			if (Game.Instance.player.isMech)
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
		case ANIM_STAGE.STAGE_EXPLODING:
			UpdateExploding();
			break;
		case ANIM_STAGE.STAGE_SCOOT_OUT:
			UpdateScootOut();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_A:
			UpdateFadeOut();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_A:
			UpdateFadeIn();
			break;
		case ANIM_STAGE.STAGE_FLYBY:
			UpdateFlyby();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_B:
			UpdateFadeOut();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_B:
			UpdateFadeIn();
			break;
		case ANIM_STAGE.STAGE_MINI_FALL:
			UpdateMiniFall();
			break;
		case ANIM_STAGE.STAGE_FINISH_UP:
			UpdateFinishUp();
			break;
		}
	}

	public override void Initialise()
	{
		// Copies position, rotation, FoV and culling mask so the first frame through
		// transitionCam1 matches the game view.
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		transitionCam1.cullingMask = gameCam.cullingMask;
	}

	public override void BeginSequence()
	{
		// Only one action sequence runs at a time. A call made while the global flag is set is
		// ignored.
		if (!Game.Instance._pInActionSequence)
		{
			base.BeginSequence();
			Game.Instance._pInActionSequence = true;
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}
	}

	private void ChangeStage(ANIM_STAGE newStage)
	{
		// _stage is assigned before the OnStart handler runs, because OnStartFadeout reads it to
		// choose between the black and white fade.
		_stage = newStage;
		switch (_stage)
		{
		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			OnStartWaitingToBegin();
			break;
		case ANIM_STAGE.STAGE_BEGIN:
			OnStartStageBegin();
			break;
		case ANIM_STAGE.STAGE_EXPLODING:
			OnStartExploding();
			break;
		case ANIM_STAGE.STAGE_SCOOT_OUT:
			OnStartScootOut();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_A:
			OnStartFadeout();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_A:
			OnStartFadeinTransition();
			break;
		case ANIM_STAGE.STAGE_FLYBY:
			OnStartFlyby();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_B:
			OnStartFadeout();
			break;
		case ANIM_STAGE.STAGE_FADE_IN_B:
			OnStartFadeinMiniArena();
			break;
		case ANIM_STAGE.STAGE_MINI_FALL:
			OnStartMiniFall();
			break;
		case ANIM_STAGE.STAGE_FINISH_UP:
			OnStartFinishUp();
			break;
		}
	}

	private void OnStartWaitingToBegin()
	{
	}

	public void UpdateWaitingToBegin()
	{
		// The cutscene waits until the player is grounded, then freezes physics.
		if (Game.Instance.player._pPhysicsBody.IsOnGround)
		{
			ChangeStage(ANIM_STAGE.STAGE_BEGIN);
		}
	}

	private void OnStartStageBegin()
	{
		// Hands the player to the cutscene: drive velocity is cleared, physics is disabled and
		// every movement animation flag is reset so no locomotion pose carries into the cutscene.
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
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		_stageBeginCamStartPos = gameCam.transform.position;
		gameCam.enabled = false;
		transitionCam1.enabled = true;
		Game.Instance._pActiveCamera = transitionCam1;
		_stageBeginStartTime = Game.Instance._pTime;
		Vector3 camToPlayerDir = (Game.Instance.player.transform.position - transitionCam1.transform.position).normalized;
		_mechPlayer = Game.Instance._pMechPlayer.GetComponent<Player>();
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		_stageBeginCamStartForward = gameCam.transform.forward;
		// Target lies on the line from camera to player, _cTargetDistanceFromPlayer units before
		// the mech. With the camera 10 units behind the mech, it moves 7 units closer.
		_stageBeginCamTargetPos = Game.Instance._pMechPlayer.transform.position - camToPlayerDir * _cTargetDistanceFromPlayer;
		PlaySoundFromList(soundsOnBegin, Game.Instance.player.transform.position);
	}

	private void UpdateStageBegin()
	{
		// The push-in lasts 0.1 s. camLerp is not clamped, but Vector3.Lerp clamps, and the final
		// position is snapped once it reaches 1.
		float camLerp = (Game.Instance._pTime - _stageBeginStartTime) / 0.1f;
		transitionCam1.transform.position = Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, camLerp);
		// Aims one unit above the mech's origin while the view direction blends from the game
		// camera's forward.
		Vector3 lookDir = (_mechPlayer.transform.position + Vector3.up - transitionCam1.transform.position).normalized;
		transitionCam1.transform.forward = Vector3.Lerp(_stageBeginCamStartForward, lookDir, camLerp);
		if (camLerp >= 1f)
		{
			transitionCam1.transform.position = _stageBeginCamTargetPos;
			ChangeStage(ANIM_STAGE.STAGE_EXPLODING);
		}
	}

	private void OnStartExploding()
	{
		_stageBeginStartTime = Game.Instance._pTime;
		_mechPlayer._pAnimController._pExplode = true;
		PlaySoundFromList(soundsOnStartExplode, Game.Instance.player.transform.position);
	}

	private void UpdateExploding()
	{
		// The explode animation gets one second before the pilot appears.
		float explodeLerp = (Game.Instance._pTime - _stageBeginStartTime) / 1f;
		if (explodeLerp >= 1f)
		{
			ChangeStage(ANIM_STAGE.STAGE_SCOOT_OUT);
		}
	}

	private void OnStartScootOut()
	{
		// The mech is hidden and an explosion spawned at its spot, and a pooled pilot takes its
		// place at the mech's pilot mount.
		_mechPlayer._pRenderingEnabled = false;
		Pooling.ObjectPool.Instantiate(_mechPlayer.explodePrefab, _mechPlayer.transform.position, _mechPlayer.transform.rotation);
		_pilot = Pooling.ObjectPool.Instantiate(_mechPlayer.mechPilotPrefabName, _mechPlayer.mechPilot.transform.position, _mechPlayer.mechPilot.transform.rotation);
		_pilotRenderer = _pilot.GetComponentInChildren<MeshRenderer>();
		_scootPosition = _mechPlayer.mechPilot.transform.position + Vector3.up * 2f;
		_stageBeginStartTime = Game.Instance._pTime;
		speedlineFX.transform.parent.position = _mechPlayer.mechPilot.transform.position + Vector3.up * 1f;
		Vector3 forward = (_mechPlayer.mechPilot.transform.position - transitionCam1.transform.position).normalized;
		forward.y = 0f;
		// Speedlines sit one unit above the pilot, facing along the flattened camera-to-pilot
		// direction so they stay level.
		speedlineFX.transform.parent.forward = forward;
		speedlineFX.enabled = true;
		_startSpeedlineColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		_endSpeedlineColor = Color.black;
		PlaySoundFromList(soundsOnScootOut, Game.Instance.player.transform.position);
	}

	private void UpdateScootOut()
	{
		// The pilot's material is lit from the camera's view direction, by passing the negated
		// camera forward when the shader has that property.
		if (_pilotRenderer.sharedMaterial.HasProperty("_LightDirection"))
		{
			Vector4 lightDir = new Vector4(Game.Instance._pActiveCamera.transform.forward.x, Game.Instance._pActiveCamera.transform.forward.y, Game.Instance._pActiveCamera.transform.forward.z, 1f);
			_pilotRenderer.sharedMaterial.SetVector("_LightDirection", -lightDir);
		}
		// The pilot rises 2 units over 0.25 s, since Vector3.Lerp clamps. The stage lasts until
		// scootLerp reaches 2, i.e. 0.5 s, so it hangs in place for 0.25 s.
		float scootLerp = (Game.Instance._pTime - _stageBeginStartTime) / 0.25f;
		float t = Mathf.Clamp01(scootLerp);
		_pilot.transform.position = Vector3.Lerp(_mechPlayer.mechPilot.transform.position, _scootPosition, scootLerp);
		// Speedline colour fades from grey to black on a t*t curve, slowly at first.
		speedlineFX.material.color = Color.Lerp(_startSpeedlineColor, _endSpeedlineColor, t * t);
		if (scootLerp >= 2f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_A);
		}
	}

	private void OnStartFadeout()
	{
		// Fade A goes to black and fade B to white. The colours are kept so the next fade-in runs
		// the same pair in reverse.
		if (_stage == ANIM_STAGE.STAGE_FADE_OUT_A)
		{
			_fadeInvis = new Color(0f, 0f, 0f, 0f);
			_fadeFullyVis = new Color(0f, 0f, 0f, 1f);
			PlaySoundFromList(soundsOnFadeOutA, Game.Instance.player.transform.position);
		}
		else
		{
			_fadeInvis = new Color(1f, 1f, 1f, 0f);
			_fadeFullyVis = new Color(1f, 1f, 1f, 1f);
			PlaySoundFromList(soundsOnFadeOutB, Game.Instance.player.transform.position);
		}
		_stageBeginStartTime = Game.Instance._pTime;
		cameraFadeOut.enabled = true;
		cameraFadeOut.material.color = _fadeInvis;
	}

	private void UpdateFadeOut()
	{
		// Both fade-outs take 0.25 s. t is clamped, so the stage ends on the first frame at or
		// past that time.
		float t = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / 0.25f);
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

	private void OnStartFadeinTransition()
	{
		// Jumps to a separate transition scene: the camera is reset to identity rotation at
		// offScreenOffset, and the pilot is placed at the flyby start behind the backdrop.
		transitionCam1.fieldOfView = inTransitionFoV;
		_stageBeginStartTime = Game.Instance._pTime;
		transitionCam1.transform.rotation = Quaternion.identity;
		transitionCam1.transform.position = offScreenOffset;
		speedlineFX.enabled = false;
		_mechPlayer._pRenderingEnabled = true;
		_pilot.transform.position = flybyStart.position;
		_pilot.transform.rotation = flybyOrientation.rotation;
		transitionBackdrop.enabled = true;
		// Play then Clear restarts the particles with none left over from an earlier run.
		transitionParticles.Play();
		transitionParticles.Clear();
		PlaySoundFromList(soundsOnFadeInA, Game.Instance.player.transform.position);
		// Follows the flow link "Defeat" as the transition scene appears, while the screen is
		// still faded.
		OnTransitionComplete();
	}

	private void UpdateFadeIn()
	{
		float t = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / 0.25f);
		cameraFadeOut.material.color = Color.Lerp(_fadeFullyVis, _fadeInvis, t);
		if (!(t >= 1f))
		{
			return;
		}
		// The overlay is disabled after the fade so it costs nothing while hidden.
		cameraFadeOut.enabled = false;
		switch (_stage)
		{
		case ANIM_STAGE.STAGE_FADE_IN_A:
			ChangeStage(ANIM_STAGE.STAGE_FLYBY);
			break;
		case ANIM_STAGE.STAGE_FADE_IN_B:
			ChangeStage(ANIM_STAGE.STAGE_MINI_FALL);
			break;
		}
	}

	private void OnStartFlyby()
	{
		// The flyby uses scaled Time.time so the slow-motion below slows the pilot's movement too.
		_stageBeginStartTime = Time.time;
		_flybySlowMoTime = -1f;
		_hasStartedSlowdownSequence = false;
		_slowdownSequenceError = 0f;
		PlaySoundFromList(soundsOnFlyby, Game.Instance.player.transform.position);
	}

	private void UpdateFlyby()
	{
		if (_pilotRenderer.sharedMaterial.HasProperty("_LightDirection"))
		{
			Vector4 lightDir = new Vector4(Game.Instance._pActiveCamera.transform.forward.x, Game.Instance._pActiveCamera.transform.forward.y, Game.Instance._pActiveCamera.transform.forward.z, 1f);
			_pilotRenderer.sharedMaterial.SetVector("_LightDirection", -lightDir);
		}
		float flybyT = (Time.time - _stageBeginStartTime) / 1f;
		// A squared distance of 200 is about 14.1 units, so slow motion also starts when the mech
		// comes that close to the camera.
		float mechToCamDistSqr = (Game.Instance._pMechPlayer.transform.position - transitionCam1.transform.position).sqrMagnitude;
		if (flybyT >= 0.96f || mechToCamDistSqr <= 200f)
		{
			if (!_hasStartedSlowdownSequence)
			{
				_hasStartedSlowdownSequence = true;
				// If slow motion starts at flybyT 0.97, the error is 0.01 and the adjusted
				// progress restarts from 0.96. If the distance starts it at 0.5, the error is
				// -0.46 and progress also jumps to 0.96.
				_slowdownSequenceError = flybyT - 0.96f;
			}
			// Time runs at 1% for about 1.2 real seconds. Afterwards this line still sets 0.01,
			// and the branch below restores 1 in the same frame, so the remaining 0.04 of progress
			// runs at normal speed.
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
		flybyT -= _slowdownSequenceError;
		// The stage ends only after slow motion has started. timeScale is restored before leaving,
		// so later stages run at normal speed.
		if (flybyT >= 1f && _hasStartedSlowdownSequence)
		{
			Time.timeScale = 1f;
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_B);
		}
		else
		{
			_pilot.transform.position = Vector3.Lerp(flybyStart.position, flybyEnd.position, flybyT);
		}
	}

	private void OnStartFadeinMiniArena()
	{
		_stageBeginStartTime = Game.Instance._pTime;
		// The pilot goes back to the pool. The mech is given back to normal control with zero
		// drive velocity, while the mini player stays cutscene-controlled without physics until
		// EndSequence.
		Pooling.ObjectPool.DestroyObject(_pilot);
		Game.Instance.gameCamera._pTargetOffset = Vector3.zero;
		Game.Instance.gameCamera.SnapOrientation();
		Game.Instance._pMiniPlayer._pRenderingEnabled = true;
		transitionCam1.fieldOfView = Game.Instance.gameCamera._pCamera.fieldOfView;
		Game.Instance._pMiniPlayer._pCutsceneControlled = true;
		Game.Instance._pMiniPlayer._pAnimController._pAnimFalling = true;
		Game.Instance._pMechPlayer._pAnimController._pExplode = false;
		Game.Instance._pMechPlayer._pCutsceneControlled = false;
		Game.Instance._pMechPlayer._pDriveVel = Vector3.zero;
		Game.Instance._pMechPlayer._pPhysicsBody.enabled = true;
		Game.Instance._pMiniPlayer._pPhysicsBody.enabled = false;
		transitionBackdrop.enabled = false;
		transitionParticles.Stop();
		_miniGameplayPos = Game.Instance._pMiniPlayer.transform.position;
		_miniGameplayRot = Game.Instance._pMiniPlayer.transform.rotation;
		// The fall camera starts 24 units behind the game camera along its forward and ends 2
		// units ahead plus an offset. The start is kept no lower than the game camera, so looking
		// upward never drops it below.
		_cameraFallStartPos = Game.Instance.gameCamera._pCamera.transform.position - Game.Instance.gameCamera._pCamera.transform.forward * miniFallCameraPullBack;
		_cameraFallEndPos = Game.Instance.gameCamera._pCamera.transform.position + Game.Instance.gameCamera._pCamera.transform.forward * miniLandCameraPullForwards + miniLandCameraPullForwardsOffset;
		_cameraFallStartLookDir = Game.Instance.gameCamera._pCamera.transform.forward;
		if (_cameraFallStartPos.y < Game.Instance.gameCamera._pCamera.transform.position.y)
		{
			_cameraFallStartPos.y = Game.Instance.gameCamera._pCamera.transform.position.y;
		}
		transitionCam1.transform.position = _cameraFallStartPos;
		// The mini player is lifted 8 units above the spot it must land on, with its gameplay
		// rotation kept.
		_miniFallStartPos = _miniGameplayPos + Vector3.up * 8f;
		Game.Instance._pMiniPlayer.transform.position = _miniFallStartPos;
		Game.Instance._pMiniPlayer.transform.rotation = _miniGameplayRot;
		transitionCam1.transform.forward = _cameraFallStartLookDir;
		// The look adjustment is applied as Euler angles on the game camera's direction. The
		// result is stored for the final blend.
		Vector3 eulerAngles = transitionCam1.transform.eulerAngles;
		eulerAngles += miniLandCameraLookAtAdjust;
		transitionCam1.transform.rotation = Quaternion.Euler(eulerAngles);
		_cameraFallCalculatedForward = transitionCam1.transform.forward;
		PlaySoundFromList(soundsOnFadeInB, Game.Instance.player.transform.position);
	}

	private void OnStartMiniFall()
	{
		_stageBeginStartTime = Game.Instance._pTime;
		PlaySoundFromList(soundsOnMiniFall, Game.Instance.player.transform.position);
	}

	private void UpdateMiniFall()
	{
		// The drop takes 0.5 s. At 95% the jump and fall flags clear so the landing animation can
		// start just before touchdown.
		float t = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / 0.5f);
		Game.Instance._pMiniPlayer.transform.position = Vector3.Lerp(_miniFallStartPos, _miniGameplayPos, t);
		if (t >= 0.95f)
		{
			Game.Instance._pMiniPlayer._pAnimController._pAnimJumping = false;
			Game.Instance._pMiniPlayer._pAnimController._pAnimFalling = false;
		}
		transitionCam1.transform.position = Vector3.Lerp(_cameraFallStartPos, _cameraFallEndPos, t);
		Debug.DrawLine(_cameraFallStartPos, _cameraFallEndPos);
		if (t >= 1f)
		{
			Animator miniAnimator = Game.Instance._pMiniPlayer._pAnimController._pAnimator;
			AnimatorStateInfo animatorStateInfo = miniAnimator.GetCurrentAnimatorStateInfo(0);
			// During an Animator transition the destination state is checked, so the landing can
			// be seen early. The stage waits, however long it takes, until layer 0 reaches a state
			// tagged "Idle".
			if (miniAnimator.IsInTransition(0))
			{
				animatorStateInfo = miniAnimator.GetNextAnimatorStateInfo(0);
			}
			if (animatorStateInfo.IsTag(_cIdleName))
			{
				ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
			}
		}
	}

	private void OnTransitionComplete()
	{
		Facades<FlowFacade>.Instance.FollowLink("Defeat");
	}

	private void OnStartFinishUp()
	{
		PlaySoundFromList(soundsOnMiniLand, Game.Instance.player.transform.position);
		_stageBeginStartTime = Game.Instance._pTime;
	}

	private void UpdateFinishUp()
	{
		// The camera blends from the landing framing to wherever the game camera now is over
		// finalStageZoomOutTime, 0.15 s by default.
		float t = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / finalStageZoomOutTime);
		transitionCam1.transform.position = Vector3.Lerp(_cameraFallEndPos, Game.Instance.gameCamera._pCamera.transform.position, t);
		transitionCam1.transform.forward = Vector3.Lerp(_cameraFallCalculatedForward, Game.Instance.gameCamera._pCamera.transform.forward, t);
		// Set every frame of this stage, so the player stays invincible until two seconds after
		// the last frame of it.
		Game.Instance.player._pInvincibleEndTime = Game.Instance._pTime + 2f;
		Game.Instance.player.ShowHitVFX();
		if (t >= 1f)
		{
			EndSequence();
		}
	}

	protected override void EndSequence()
	{
		// Control goes back to the mini player and the game camera. The stage becomes
		// STAGE_INVALID, which stops the Update handlers.
		base.EndSequence();
		Game.Instance._pMiniPlayer._pPhysicsBody.enabled = true;
		Game.Instance._pMiniPlayer._pCutsceneControlled = false;
		Game.Instance.gameCamera._pCamera.enabled = true;
		transitionCam1.enabled = false;
		Game.Instance._pActiveCamera = Game.Instance.gameCamera._pCamera;
		Game.Instance._pInActionSequence = false;
		ChangeStage(ANIM_STAGE.STAGE_INVALID);
	}

	public override void CancelSequence()
	{
		// Restores normal time in case the cancel comes during flyby slow motion.
		Time.timeScale = 1f;
		// This range relies on enum order: from SCOOT_OUT to FADE_OUT_B the pilot exists and the
		// mech may be hidden. The pilot is pooled again in FADE_IN_B.
		if (_stage >= ANIM_STAGE.STAGE_SCOOT_OUT && _stage <= ANIM_STAGE.STAGE_FADE_OUT_B)
		{
			Pooling.ObjectPool.DestroyObject(_pilot);
			_mechPlayer._pRenderingEnabled = true;
		}
		speedlineFX.enabled = false;
		cameraFadeOut.enabled = false;
		transitionBackdrop.enabled = false;
		transitionParticles.Stop();
		Game.Instance._pMechPlayer._pAnimController._pExplode = false;
		Game.Instance._pMechPlayer._pCutsceneControlled = false;
		Game.Instance._pMechPlayer._pPhysicsBody.enabled = true;
		EndSequence();
	}

	/// <summary>
	/// Stages run in declaration order, and CancelSequence compares them by value, so reordering
	/// members changes which stages clean up the pilot.
	/// </summary>
	private enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_BEGIN,
		STAGE_EXPLODING,
		STAGE_SCOOT_OUT,
		STAGE_FADE_OUT_A,
		STAGE_FADE_IN_A,
		STAGE_FLYBY,
		STAGE_FADE_OUT_B,
		STAGE_FADE_IN_B,
		STAGE_MINI_FALL,
		STAGE_FINISH_UP,
		STAGE_INVALID
	}
}
