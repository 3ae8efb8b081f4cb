/*
 * Plays an opening camera cutscene: the screen starts black, the player is frozen once they land,
 * and a second camera fades in at a start point, eases to a midpoint, then eases to the game
 * camera's pose. BeginSequence sets the shared Game.Instance._pInActionSequence flag and enters
 * the first stage. After that, Update runs the per-frame step of the current stage, and
 * ChangeStage runs each stage's entry step once. Entering the finish stage calls EndSequence.
 * EndSequence gives control back to the player, moves the game camera onto the transition camera's
 * pose, and can start miniToMechActionSequence next.
 */
using UnityEngine;

public class ActionSequenceIntro : ActionSequenceBase {
	private enum ANIM_STAGE {
		STAGE_WAITING_TO_BEGIN = 0,
		STAGE_BEGIN,
		STAGE_FADE_IN,
		STAGE_TRANSITION_CAMERA,
		STAGE_FINISH_UP,
		STAGE_TRANSITION_TO_PLAYER,
		STAGE_INVALID
	};
	
	/// <summary>
	/// Starts invalid, so Update does nothing until BeginSequence enters the waiting stage.
	/// </summary>
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;
	
	public Camera						transitionCam1;
	public MeshRenderer			cameraFadeOut;
	public Transform				cameraStartLocation;
	public Easing.EaseType 	cameraTransitionEaseType;
	public Easing.EaseType 	cameraToPlayerEaseType;
	public Transform[]			cameraMidpointLocations;
	
	public MeshRenderer			mainCameraBlackout;
	
	public float						fadeInTime = 0.5f;
	public float						waitAtStartLocationT = 2.0f;
	public float						cameraTransitionTime = 1.0f;
	public float						waitAtTransitionPointT = 1.5f;
	public float						cameraToPlayerTime = 0.5f;
	
	private Camera					_mainCam;
	
	/// <summary>
	/// OnStartStageFadeIn sets _fadeInvis to opaque black and _fadeFullyVis to transparent, so the
	/// overlay goes from black to clear.
	/// </summary>
	private Color						_fadeFullyVis;
	private Color						_fadeInvis;
	
	/// <summary>
	/// Reset on entry to each timed stage; the per-frame steps measure elapsed time from it using
	/// Game.Instance._pTime.
	/// </summary>
	private float						_stageBeginStartTime;
	
	private Vector3					_camMidTransitionPos;
	
	
	private void Update() {
		if( _stage == ANIM_STAGE.STAGE_INVALID ) {
			return;
		}
		
		switch( _stage ) {
			case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			{
				UpdateWaitingToBegin();
				break;
			}
			case ANIM_STAGE.STAGE_BEGIN:
			{
				UpdateStageBegin();
				break;
			}
			case ANIM_STAGE.STAGE_FADE_IN:
			{
				UpdateFadeIn();
				break;
			}
			case ANIM_STAGE.STAGE_TRANSITION_CAMERA:
			{
				UpdateTransitionCamera();
				break;
			}
			case ANIM_STAGE.STAGE_TRANSITION_TO_PLAYER:
			{
				UpdateTransitionToPlayer();
				break;
			}
			case ANIM_STAGE.STAGE_FINISH_UP:
			{
				UpdateFinishUp();
				break;
			}
		}
	}
	
	/// <summary>
	/// Gives the transition camera the game camera's field of view and culling mask so both render
	/// the same layers; OnStartStageBegin copies them again.
	/// </summary>
	public override void Initialise() {
		_mainCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.fieldOfView = _mainCam.fieldOfView;
		transitionCam1.cullingMask = _mainCam.cullingMask;
	}
	
	public override void BeginSequence() {
		// Only one action sequence can run at a time; EndSequence clears this flag.
		if(!Game.Instance._pInActionSequence) {
		
			base.BeginSequence();
			
			Game.Instance._pInActionSequence = true;
			cameraFadeOut.enabled = true;
			// The overlay goes fully opaque at once and stays black until the fade-in stage.
			cameraFadeOut.material.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
			
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}
	}
	
	/// <summary>
	/// Runs the new stage's entry step once. Entering STAGE_FINISH_UP ends the sequence right away
	/// instead of waiting for a later Update.
	/// </summary>
	private void ChangeStage(ANIM_STAGE newStage) {
		_stage = newStage;
		switch( _stage ) {
			case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
			{
				OnStartWaitingToBegin();
				break;
			}
			case ANIM_STAGE.STAGE_BEGIN:
			{
				OnStartStageBegin();
				break;
			}
			case ANIM_STAGE.STAGE_FADE_IN:
			{
				OnStartStageFadeIn();
				break;
			}
			case ANIM_STAGE.STAGE_TRANSITION_CAMERA:
			{
				OnStartTransitionCamera();
				break;
			}
			case ANIM_STAGE.STAGE_TRANSITION_TO_PLAYER:
			{
				OnStartTransitionToPlayer();
				break;
			}
			case ANIM_STAGE.STAGE_FINISH_UP:
			{
				EndSequence();
				break;
			}
		}
	}

	private void OnStartWaitingToBegin() {
		_mainCam = Game.Instance.gameCamera._pCamera;
	}
	
	public void UpdateWaitingToBegin() {
		// Stays in this stage every frame until the player's physics body reports ground contact.
		if( Game.Instance.player._pPhysicsBody.IsOnGround) {
			ChangeStage(ANIM_STAGE.STAGE_BEGIN);
		}
	}

	private void OnStartStageBegin() {
		Game.Instance.player._pCutsceneControlled = true;
		Game.Instance.player._pDriveVel = Vector3.zero;
		// With physics off and drive velocity zeroed, the player stays where they landed while
		// cutscene-controlled.
		Game.Instance.player._pPhysicsBody.enabled = false;
		
		_mainCam.enabled = false;
		transitionCam1.enabled = true;
		Game.Instance._pActiveCamera = transitionCam1;
		
		transitionCam1.fieldOfView = _mainCam.fieldOfView;
		transitionCam1.cullingMask = _mainCam.cullingMask;
		
		transitionCam1.transform.forward = cameraStartLocation.transform.forward;
		transitionCam1.transform.position = cameraStartLocation.transform.position;
	}
	
	private void UpdateStageBegin() {
		ChangeStage(ANIM_STAGE.STAGE_FADE_IN);
	}

	private void OnStartStageFadeIn() {
		mainCameraBlackout.enabled = false;
		
		_fadeInvis = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		_fadeFullyVis = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		
		_stageBeginStartTime = Game.Instance._pTime;
	}
	
	private void UpdateFadeIn() {
		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		// With fadeInTime 0.5, the overlay is clear by 0.5 s. It is then held by the clamp, and
		// the stage exits when t reaches waitAtStartLocationT (2.0), at 1.0 s elapsed.
		float t = elapsedT/fadeInTime;
		cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, Mathf.Clamp01(t));

		if( t >= waitAtStartLocationT ) {
			cameraFadeOut.enabled = false;
			ChangeStage(ANIM_STAGE.STAGE_TRANSITION_CAMERA);
		}
	}
	
	private void OnStartTransitionCamera() {

		_stageBeginStartTime = Game.Instance._pTime;
		
	}
	
	private void UpdateTransitionCamera() {
		
		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		float t = elapsedT/cameraTransitionTime;
		
		// Once the full duration has passed, remapped is forced to 1, so the camera rests exactly
		// on the midpoint while it waits.
		float remapped = Easing.Ease(cameraTransitionEaseType, elapsedT, cameraTransitionTime, 0.0f, 1.0f);
		if( t > 1.0f ) {
			remapped = 1.0f;
		}
		
		// The midpoint is picked by Game.Instance._pSelectedMiniSpawnIndex, which must be a valid
		// index into cameraMidpointLocations.
		transitionCam1.transform.position = Vector3.Lerp(cameraStartLocation.transform.position, cameraMidpointLocations[Game.Instance._pSelectedMiniSpawnIndex].transform.position, remapped);
		transitionCam1.transform.forward = Vector3.Lerp(cameraStartLocation.transform.forward, cameraMidpointLocations[Game.Instance._pSelectedMiniSpawnIndex].transform.forward, remapped);
		
		// With the defaults (1.0 and 1.5), the camera reaches the midpoint at 1.0 s and holds
		// there until 1.5 s.
		if( t >= waitAtTransitionPointT ) {
			ChangeStage(ANIM_STAGE.STAGE_TRANSITION_TO_PLAYER);
		}
	}
	
	private void OnStartTransitionToPlayer() {
		_stageBeginStartTime = Game.Instance._pTime;
	}
	
	private void UpdateTransitionToPlayer() {
		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		float t = elapsedT/cameraToPlayerTime;
		
		float remapped = Easing.Ease(cameraToPlayerEaseType, elapsedT, cameraToPlayerTime, 0.0f, 1.0f);
		if( t > 1.0f ) {
			remapped = 1.0f;
		}
		
		// The blend ends on the disabled game camera's pose, so the camera hand-off in EndSequence
		// shows no jump.
		transitionCam1.transform.position = Vector3.Lerp(cameraMidpointLocations[Game.Instance._pSelectedMiniSpawnIndex].transform.position, _mainCam.transform.position, remapped);
		transitionCam1.transform.forward = Vector3.Lerp(cameraMidpointLocations[Game.Instance._pSelectedMiniSpawnIndex].transform.forward, _mainCam.transform.forward, remapped);
		
		// The exit test reuses waitAtTransitionPointT. With cameraToPlayerTime 0.5 and 1.5, the
		// stage exits at 0.75 s elapsed.
		if( t >= waitAtTransitionPointT ) {
			ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
		}
	}
	
	protected override void EndSequence() {
		base.EndSequence();
		
		Game.Instance._pInActionSequence = false;
		
		Game.Instance.player._pCutsceneControlled = false;
		Game.Instance.player._pDriveVel = Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = true;
		
		Game.Instance._pActiveCamera = Game.Instance.gameCamera._pCamera;
		// The game camera takes the transition camera's final pose before it is re-enabled.
		_mainCam.transform.position = transitionCam1.transform.position;
		_mainCam.transform.forward = transitionCam1.transform.forward;
		Game.Instance.gameCamera.SnapOrientation();
		_mainCam.enabled = true;
		
		transitionCam1.enabled = false;
		
		// Optionally starts the next sequence straight away, after _pInActionSequence has already
		// been cleared above.
		if(Game.Instance._pChainIntroToTransition) {
			Game.Instance.miniToMechActionSequence.BeginSequence();
		}
	}
	
	/// <summary>
	/// _stage stays STAGE_FINISH_UP after EndSequence, so Update keeps calling this empty step.
	/// </summary>
	private void UpdateFinishUp() {

	}
}
