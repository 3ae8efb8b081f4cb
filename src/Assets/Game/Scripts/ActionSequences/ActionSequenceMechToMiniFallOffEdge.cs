/*
 * Runs a timed cutscene, one stage per frame from Update. It fades the screen to black from the
 * mech player's view and follows the "Defeat" flow link, then waits until the player is no longer
 * the mech. After that it fades back in and drops the mini player onto its gameplay spot while a
 * separate transition camera sweeps in, then blends that camera back to the gameplay camera.
 * ChangeStage runs each stage's entry method once, and _stageBeginStartTime, reset on entry to
 * timed stages, is the origin of each stage's progress.
 */
using UnityEngine;

public class ActionSequenceMechToMiniFallOffEdge : ActionSequenceBase
{

	/// <summary>
	/// Listed in the order the sequence walks them; STAGE_INVALID means idle, and Update dispatches
	/// nothing while in it.
	/// </summary>
	private enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_BEGIN,
		STAGE_FADE_OUT_B,
		STAGE_PREPARE_FADE_IN,
		STAGE_FADE_IN_B,
		STAGE_MINI_FALL,
		STAGE_FINISH_UP,
		STAGE_INVALID

	}

	/// <summary>
	/// Distance behind the gameplay camera, along its forward, where the transition camera starts
	/// the fall; the next field is how far ahead of it the camera ends.
	/// </summary>
	public float miniFallCameraPullBack = 24.0f;
	public float miniLandCameraPullForwards = 2.0f;
	public Vector3 miniLandCameraPullForwardsOffset = Vector3.zero;
	public Vector3 miniLandCameraLookAtAdjust = Vector3.zero;
	public float finalStageZoomOutTime = 0.15f;

	public Camera transitionCam1;
	private const string _cIdleName = "Idle";
	/// <summary>
	/// Starts idle, so nothing runs until BeginSequence.
	/// </summary>
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;
	private float _stageBeginStartTime;
	private const float _cTargetDistanceFromPlayer = 3.0f;
	private Player _mechPlayer;
	public float inTransitionFoV = 60;
	/// <summary>
	/// Inspector trigger: starts the sequence only if the player is currently the mech, and clears
	/// itself so it fires once.
	/// </summary>
	public bool test;

	public MeshRenderer cameraFadeOut;
	private Color _fadeFullyVis;
	private Color _fadeInvis;
	private Vector3 _miniFallStartPos;
	private Vector3 _cameraFallStartPos;

	private Vector3 _cameraFallEndPos;
	private Vector3 _cameraFallStartLookDir;
	private Vector3 _cameraFallCalculatedForward;
	private Vector3 _miniGameplayPos;
	private Quaternion _miniGameplayRot;
	/// <summary>
	/// Set once the "Defeat" link has been followed, so the link is followed only once while the
	/// fade-out stage waits for the player switch.
	/// </summary>
	private bool _waitingForMainCamSwitch = false;

	private void Update()
	{
		if (test)
		{
			if (Game.Instance.player.isMech)
			{
				Initialise();
				BeginSequence();
			}
			test = false;
		}

		if (_stage != ANIM_STAGE.STAGE_INVALID)
		{
			switch (_stage)
			{
			case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
				UpdateWaitingToBegin();
				break;
			case ANIM_STAGE.STAGE_BEGIN:
				UpdateStageBegin();
				break;
			case ANIM_STAGE.STAGE_FADE_OUT_B:
				UpdateFadeOut();
				break;
			case ANIM_STAGE.STAGE_PREPARE_FADE_IN:
				UpdatePrepareFadeIn();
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
	}

	/// <summary>
	/// Copies pose, field of view and culling mask so the later switch to transitionCam1 shows no
	/// visible jump.
	/// </summary>
	public override void Initialise()
	{
		transitionCam1.transform.position = Game.Instance.gameCamera._pCamera.transform.position;
		transitionCam1.transform.rotation = Game.Instance.gameCamera._pCamera.transform.rotation;
		transitionCam1.fieldOfView = Game.Instance.gameCamera._pCamera.fieldOfView;
		transitionCam1.cullingMask = Game.Instance.gameCamera._pCamera.cullingMask;
	}

	public override void BeginSequence()
	{
		// Refuses to start while any action sequence is running, so two sequences never overlap.
		if (!Game.Instance._pInActionSequence)
		{
			base.BeginSequence();
			Game.Instance._pInActionSequence = true;
			Game.Instance._pMiniPlayer._pRenderingEnabled = true;
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}
	}

	/// <summary>
	/// The stage is stored before the entry method runs; STAGE_INVALID has no entry method.
	/// </summary>
	private void ChangeStage(ANIM_STAGE newStage)
	{
		_stage = newStage;
		// Enter Stage
		switch (_stage)
		{
		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			OnStartWaitingToBegin();
			break;
		case ANIM_STAGE.STAGE_BEGIN:
			OnStartStageBegin();
			break;
		case ANIM_STAGE.STAGE_FADE_OUT_B:
			OnStartFadeout();
			break;
		case ANIM_STAGE.STAGE_PREPARE_FADE_IN:
			OnStartPrepareFadeIn();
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

	/// <summary>
	/// The waiting and begin stages each last a single frame before moving on.
	/// </summary>
	public void UpdateWaitingToBegin()
	{
		ChangeStage(ANIM_STAGE.STAGE_BEGIN);
	}

	private void OnStartStageBegin()
	{

		// Hands rendering from the gameplay camera to transitionCam1 and takes control away from
		// the player.
		Game.Instance.player._pCutsceneControlled = true;
		//Move transition camera to gameplay camera location
		transitionCam1.transform.position = Game.Instance.gameCamera._pCamera.transform.position;
		transitionCam1.transform.rotation = Game.Instance.gameCamera._pCamera.transform.rotation;
		Game.Instance.gameCamera._pCamera.enabled = false;
		transitionCam1.enabled = true;
		Game.Instance._pActiveCamera = transitionCam1;
		_stageBeginStartTime = Game.Instance._pTime;
		transitionCam1.fieldOfView = Game.Instance.gameCamera._pCamera.fieldOfView;

	}

	private void UpdateStageBegin()
	{
		ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_B);
	}

	private void OnStartFadeout()
	{
		_fadeInvis = new Color(0, 0, 0, 0);
		_fadeFullyVis = new Color(0, 0, 0, 1);
		_stageBeginStartTime = Game.Instance._pTime;
		cameraFadeOut.enabled = true;
		cameraFadeOut.material.color = _fadeInvis;
	}

	private void UpdateFadeOut()
	{
		const float cFadeTime = 0.5f;
		// Fraction of the 0.5 second fade elapsed, for example 0.25 s gives 0.5, a half-opaque
		// black overlay.
		float progress = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / cFadeTime);
		cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, progress);
		if (progress >= 1.0f)
		{
			// Once fully black, the stage holds the black overlay until the flow switch leaves the
			// player no longer the mech.
			if (!_waitingForMainCamSwitch)
			{
				OnTransitionComplete();
				_waitingForMainCamSwitch = true;
			}

			if (_waitingForMainCamSwitch)
			{
				if (!Game.Instance.player.isMech)
				{
					_waitingForMainCamSwitch = false;
					ChangeStage(ANIM_STAGE.STAGE_PREPARE_FADE_IN);
				}
			}
		}
	}

	private void UpdatePrepareFadeIn()
	{
		ChangeStage(ANIM_STAGE.STAGE_FADE_IN_B);
	}

	private void OnStartPrepareFadeIn()
	{
		// Done while the screen is black so the mech's reset is hidden.
		Game.Instance._pMechPlayer.ResetToStartPosition();
		_stageBeginStartTime = Game.Instance._pTime;
	}

	private void UpdateFadeIn()
	{
		const float cFadeTime = 0.5f;
		float progress = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / cFadeTime);
		// Same timing as the fade-out with the colours reversed.
		cameraFadeOut.material.color = Color.Lerp(_fadeFullyVis, _fadeInvis, progress);
		if (progress >= 1.0f)
		{
			cameraFadeOut.enabled = false;
			ChangeStage(ANIM_STAGE.STAGE_MINI_FALL);
		}
	}

	private void OnStartFadeinMiniArena()
	{
		//Set up mini animations
		Game.Instance.gameCamera._pTargetOffset = Vector3.zero;
		Game.Instance.gameCamera.SnapOrientation();

		transitionCam1.fieldOfView = Game.Instance.gameCamera._pCamera.fieldOfView;


		Game.Instance._pMiniPlayer._pCutsceneControlled = true;
		Game.Instance._pMiniPlayer._pAnimController._pAnimFalling = true;
		Game.Instance._pMechPlayer._pAnimController._pExplode = false;
		Game.Instance._pMechPlayer._pCutsceneControlled = false;
		Game.Instance._pMechPlayer._pDriveVel = Vector3.zero;
		Game.Instance._pMechPlayer._pPhysicsBody.enabled = true;
		Game.Instance._pMiniPlayer._pPhysicsBody.enabled = false;

		_miniGameplayPos = Game.Instance._pMiniPlayer.transform.position;
		_miniGameplayRot = Game.Instance._pMiniPlayer.transform.rotation;

		// Start point is 24 units behind the gameplay camera and end point 2 units ahead of it
		// plus the offset, both from the camera's pose after SnapOrientation.
		_cameraFallStartPos = Game.Instance.gameCamera._pCamera.transform.position - Game.Instance.gameCamera._pCamera.transform.forward * miniFallCameraPullBack;
		_cameraFallEndPos = Game.Instance.gameCamera._pCamera.transform.position + Game.Instance.gameCamera._pCamera.transform.forward *  miniLandCameraPullForwards + miniLandCameraPullForwardsOffset;
		_cameraFallStartLookDir = Game.Instance.gameCamera._pCamera.transform.forward;

		// Backing away from a camera that looks upward would lower the start point, so its height
		// is clamped to at least the gameplay camera's.
		if (_cameraFallStartPos.y < Game.Instance.gameCamera._pCamera.transform.position.y)
		{
			_cameraFallStartPos.y = Game.Instance.gameCamera._pCamera.transform.position.y;
		}

		transitionCam1.transform.position = _cameraFallStartPos;

		//Start the mini above its gameplay position so it falls down onto it.
		_miniFallStartPos = _miniGameplayPos + Vector3.up * 8.0f;
		Game.Instance._pMiniPlayer.transform.position = _miniFallStartPos;
		Game.Instance._pMiniPlayer.transform.rotation = _miniGameplayRot;

		// The euler adjustment is applied after aiming along the gameplay camera's forward, and
		// the result is kept for the final blend.
		transitionCam1.transform.forward = _cameraFallStartLookDir;
		Vector3 camEuler = transitionCam1.transform.eulerAngles;
		camEuler += miniLandCameraLookAtAdjust;
		transitionCam1.transform.rotation = Quaternion.Euler(camEuler);

		_cameraFallCalculatedForward = transitionCam1.transform.forward;
	}

	private void OnStartMiniFall()
	{
		_stageBeginStartTime = Game.Instance._pTime;
	}

	private void UpdateMiniFall()
	{
		const float cFadeTime = 0.5f;
		float progress = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / cFadeTime);

		// Linear drop, for example at 0.25 s the mini is 4 units above its gameplay position.
		Game.Instance._pMiniPlayer.transform.position = Vector3.Lerp(_miniFallStartPos, _miniGameplayPos, progress);

		// Clearing the fall flags in the last 5% (from 0.475 s) lets the landing animation begin
		// before the fall ends.
		if (progress >= 0.95f)
		{
			//Play the final one time animation
			Game.Instance._pMiniPlayer._pAnimController._pAnimJumping = false;
			Game.Instance._pMiniPlayer._pAnimController._pAnimFalling = false;
		}


		transitionCam1.transform.position = Vector3.Lerp(_cameraFallStartPos, _cameraFallEndPos, progress);
		Debug.DrawLine(_cameraFallStartPos, _cameraFallEndPos);

		// The stage holds its end pose until layer 0's state, or the state being blended into, is
		// tagged "Idle".
		if (progress >= 1.0f)
		{
			Animator firstPersonAnimator = Game.Instance._pMiniPlayer._pAnimController._pAnimator;
			var animState = firstPersonAnimator.GetCurrentAnimatorStateInfo(0);
			if (firstPersonAnimator.IsInTransition(0))
				animState = firstPersonAnimator.GetNextAnimatorStateInfo(0);
			if (animState.IsTag(_cIdleName))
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
		_stageBeginStartTime = Game.Instance._pTime;
	}

	private void UpdateFinishUp()
	{
		// Blends toward the gameplay camera's pose read this frame, so a moving camera is still
		// met exactly at progress 1.
		float progress = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / finalStageZoomOutTime);

		transitionCam1.transform.position = Vector3.Lerp(_cameraFallEndPos, Game.Instance.gameCamera._pCamera.transform.position, progress);
		transitionCam1.transform.forward = Vector3.Lerp(_cameraFallCalculatedForward, Game.Instance.gameCamera._pCamera.transform.forward, progress);

		//Player 'invincible' until end of sequence
		Game.Instance.player._pInvincibleEndTime = Game.Instance._pTime + 2.0f;
		Game.Instance.player.ShowHitVFX();

		if (progress >= 1.0f)
		{
			//Transition to main camera
			EndSequence();
		}
	}

	/// <summary>
	/// Restores the mini's physics and control and the gameplay camera; moving to STAGE_INVALID
	/// stops Update from dispatching further stages.
	/// </summary>
	protected override void EndSequence()
	{
		base.EndSequence();
		Game.Instance._pMiniPlayer._pPhysicsBody.enabled = true;
		Game.Instance._pMiniPlayer._pCutsceneControlled = false;
		Game.Instance.gameCamera._pCamera.enabled = true;
		transitionCam1.enabled = false;
		Game.Instance._pActiveCamera = Game.Instance.gameCamera._pCamera;
		Game.Instance._pInActionSequence = false;

		ChangeStage(ANIM_STAGE.STAGE_INVALID);
	}
}
