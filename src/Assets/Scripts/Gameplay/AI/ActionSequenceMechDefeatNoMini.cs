/*
 * Plays a defeat cutscene for the mech once it is on the ground. A transition camera replaces the
 * game camera and moves in close to the mech. The mech then plays its explode animation, is
 * hidden, and an explosion and a pilot object are spawned. The pilot rises while speedlines
 * darken, and the screen then fades to black. At full black, the flow facade follows the "Defeat"
 * link, and on the next frame EndSequence restores the game camera and clears
 * Game.Instance._pInActionSequence. As in the other sequences, ChangeStage runs each stage's entry
 * step once and Update runs the current stage's per-frame step.
 */
using UnityEngine;

public class ActionSequenceMechDefeatNoMini : ActionSequenceBase {
	private enum ANIM_STAGE {
		STAGE_WAITING_TO_BEGIN = 0,
		STAGE_BEGIN,
		STAGE_EXPLODING,
		STAGE_SCOOT_OUT,
		STAGE_FADE_OUT_A,
		STAGE_FINISH_UP,
		STAGE_INVALID
	};
	
	private const string	_cIdleName = "Idle";
	/// <summary>
	/// The distance, in world units, that the camera stops short of the mech, measured along the
	/// camera-to-player line.
	/// </summary>
	private const float		_cTargetDistanceFromPlayer = 3.0f;
	
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;
	
	public Camera						transitionCam1;
	
	public float						miniFallCameraPullBack = 24.0f;
	public float						miniLandCameraPullForwards = 2.0f;
	public Vector3						miniLandCameraPullForwardsOffset = Vector3.zero;
	public Vector3						miniLandCameraLookAtAdjust = Vector3.zero;
	
	/// <summary>
	/// Inspector toggle: on the next Update, if the player is a mech, the sequence is initialised
	/// and started. The flag clears itself either way.
	/// </summary>
	public bool							test = false;
	public MeshRenderer			speedlineFX;
	public MeshRenderer			cameraFadeOut;
	
	public Vector3					offScreenOffset;
	
	public MeshRenderer			transitionBackdrop;
	public ParticleSystem		transitionParticles;
	
	public Transform				flybyOrientation;
	public Transform				flybyStart;
	public Transform				flybyEnd;
	
	public float						finalStageZoomOutTime = 0.15f;
	public float						inTransitionFoV = 60.0f;
	
	/// <summary>
	/// Reset on entry to each timed stage; each per-frame step measures elapsed time from it.
	/// </summary>
	private float						_stageBeginStartTime;
	
	private Vector3					_stageBeginCamStartPos;
	private Vector3					_stageBeginCamStartForward;
	private Vector3					_stageBeginCamTargetPos;
	
	private Player					_mechPlayer;
	
	private GameObject			_pilot;
	private MeshRenderer		_pilotRenderer;
	private Vector3					_scootPosition;
	
	private Color						_startSpeedlineColor;
	private Color						_endSpeedlineColor;
	
	private Color						_fadeFullyVis;
	private Color						_fadeInvis;
	
	private Vector3					_miniFallStartPos;
	private Vector3					_cameraFallStartPos;
	private Vector3					_cameraFallEndPos;
	private Vector3					_cameraFallStartLookDir;
	private Vector3					_cameraFallCalculatedForward;
	
	private Vector3					_miniGameplayPos;
	private Quaternion			_miniGameplayRot;
	
	private bool						_hasStartedSlowdownSequence;
	private float						_slowdownSequenceError;
	
	private float						_flybySlowMoTime;
	
	/// <summary>
	/// Each list is passed to PlaySoundFromList at the player's position when its stage begins:
	/// begin, explode, scoot out and fade out.
	/// </summary>
	public string[]					soundsOnBegin;
	public string[]					soundsOnStartExplode;
	public string[]					soundsOnScootOut;
	public string[]					soundsOnFadeOutA;
	
	private void Update() {
		if(test) {
			if(Game.Instance.player.isMech) {
				Initialise();
				BeginSequence();
			}
			test = false;
		}
		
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
			case ANIM_STAGE.STAGE_EXPLODING:
			{
				UpdateExploding();
				break;
			}
			case ANIM_STAGE.STAGE_SCOOT_OUT:
			{
				UpdateScootOut();
				break;
			}
			case ANIM_STAGE.STAGE_FADE_OUT_A:
			{
				UpdateFadeOut();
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
	/// Places the transition camera exactly on the game camera, with the same field of view and
	/// culling mask, so switching to it causes no visible jump.
	/// </summary>
	public override void Initialise() {
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		transitionCam1.cullingMask = gameCam.cullingMask;
	}
	
	public override void BeginSequence() {
		// Only one action sequence can run at a time; EndSequence clears this flag.
		if(!Game.Instance._pInActionSequence) {
			base.BeginSequence();
			
			Game.Instance._pInActionSequence = true;
			
			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}
	}
	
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
			case ANIM_STAGE.STAGE_EXPLODING:
			{
				OnStartExploding();
				break;
			}
			case ANIM_STAGE.STAGE_SCOOT_OUT:
			{
				OnStartScootOut();
				break;
			}
			case ANIM_STAGE.STAGE_FADE_OUT_A:
			{
				OnStartFadeout();
				break;
			}
			case ANIM_STAGE.STAGE_FINISH_UP:
			{
				OnStartFinishUp();
				break;
			}
		}
	}

	private void OnStartWaitingToBegin() {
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
		Game.Instance.player._pPhysicsBody.enabled = false;
		
		AnimationController playerAnims = Game.Instance.player._pAnimController;
		// Clears the movement and firing animation flags so the player does not stay in those
		// poses while frozen.
		playerAnims._pAnimRunning = playerAnims._pAnimFalling = playerAnims._pAnimShakeOff = playerAnims._pAnimCrouching = playerAnims._pAnimFiring = playerAnims._pAnimRunningBackwards = false;
		
		Camera gameCam = Game.Instance.gameCamera._pCamera;
		
		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		_stageBeginCamStartPos = gameCam.transform.position;
		
		gameCam.enabled = false;
		transitionCam1.enabled = true;
		Game.Instance._pActiveCamera = transitionCam1;
		
		_stageBeginStartTime = Game.Instance._pTime;
		
		// The direction runs from the camera to the player, but below it offsets the camera from
		// the mech's position.
		Vector3 camToPlayerDir = (Game.Instance.player.transform.position - transitionCam1.transform.position).normalized;
		
		_mechPlayer = Game.Instance._pMechPlayer.GetComponent<Player>();
		
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		
		_stageBeginCamStartForward = gameCam.transform.forward;
		// Example: a direction of (0,0,1) and a mech at (0,0,10) give a target of (0,0,7), three
		// units in front of the mech on the camera's side.
		_stageBeginCamTargetPos = Game.Instance._pMechPlayer.transform.position - (camToPlayerDir*_cTargetDistanceFromPlayer);
		
		PlaySoundFromList(soundsOnBegin, Game.Instance.player.transform.position);
	}
	
	private void UpdateStageBegin() {

		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		const float transitionDuration = 0.1f;
		// Over 0.1 s the camera moves to the target and turns to look one unit above the mech's
		// origin; Vector3.Lerp clamps t at 1.
		float t = elapsedT / transitionDuration;
		
		transitionCam1.transform.position = Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, t);
		
		Vector3 lookDir = ((_mechPlayer.transform.position + Vector3.up) - transitionCam1.transform.position).normalized;
		transitionCam1.transform.forward = Vector3.Lerp(_stageBeginCamStartForward, lookDir, t);
		
		if(t >= 1.0f) {
			
			// Snaps exactly onto the target before the stage changes.
			transitionCam1.transform.position = _stageBeginCamTargetPos;
			
			ChangeStage(ANIM_STAGE.STAGE_EXPLODING);
		}
	}
	
	private void OnStartExploding() {
		_stageBeginStartTime = Game.Instance._pTime;
		
		_mechPlayer._pAnimController._pExplode = true;
		
		PlaySoundFromList(soundsOnStartExplode, Game.Instance.player.transform.position);
	}
	
	private void UpdateExploding() {

		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		// The stage waits one second for the explode animation before the mech is replaced.
		const float explodeDuration = 1.0f;
		float t = elapsedT / explodeDuration;
		
		if(t >= 1.0f) {
			
			ChangeStage(ANIM_STAGE.STAGE_SCOOT_OUT);
		}
	}
	
	private void OnStartScootOut() {
		// The mech is hidden, and pooled copies of its explosion prefab and of the pilot take its
		// place at the same pose.
		_mechPlayer._pRenderingEnabled = false;
		Pooling.ObjectPool.Instantiate(_mechPlayer.explodePrefab, _mechPlayer.transform.position, _mechPlayer.transform.rotation);
		
		_pilot = Pooling.ObjectPool.Instantiate(_mechPlayer.mechPilotPrefabName, _mechPlayer.mechPilot.transform.position, _mechPlayer.mechPilot.transform.rotation);
		_pilotRenderer = _pilot.GetComponentInChildren<MeshRenderer>();
		
		Vector3 forward = (_mechPlayer.mechPilot.transform.position - transitionCam1.transform.position).normalized;
		// The y component is zeroed so the speedlines point horizontally; the vector is not
		// renormalised.
		forward.y = 0.0f;
		
		// The pilot rises two units above the mech's pilot mount.
		_scootPosition = _mechPlayer.mechPilot.transform.position + Vector3.up*2.0f;
		
		_stageBeginStartTime = Game.Instance._pTime;
		
		speedlineFX.transform.parent.position = _mechPlayer.mechPilot.transform.position + Vector3.up;
		speedlineFX.transform.parent.forward = forward;
		speedlineFX.enabled = true;
		_startSpeedlineColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		_endSpeedlineColor = Color.black;
		
		PlaySoundFromList(soundsOnScootOut, Game.Instance.player.transform.position);
	}
	
	private void UpdateScootOut() {
		// Because sharedMaterial is changed, the new light direction applies to every renderer
		// that uses that material.
		if( _pilotRenderer.sharedMaterial.HasProperty("_LightDirection") ) {
			Vector4 LightDir = new Vector4(	Game.Instance._pActiveCamera.transform.forward.x,
											Game.Instance._pActiveCamera.transform.forward.y,
											Game.Instance._pActiveCamera.transform.forward.z,
											1.0f);
			
			// Negating the whole Vector4 also turns its w of 1 into -1.
			_pilotRenderer.sharedMaterial.SetVector("_LightDirection", -LightDir);
		}
		
		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		const float scootDuration = 0.25f;
		float t = elapsedT / scootDuration;
		float clampedT = Mathf.Clamp01(t);
		// Vector3.Lerp clamps t, so the pilot reaches the scoot position at 0.25 s and stays
		// there.
		_pilot.transform.position = Vector3.Lerp(_mechPlayer.mechPilot.transform.position, _scootPosition, t);
		
		// Squaring slows the start of the darkening: at t 0.5 the colour is only a quarter of the
		// way to black.
		speedlineFX.material.color = Color.Lerp(_startSpeedlineColor, _endSpeedlineColor, clampedT*clampedT);
		
		const float endTime = 2.0f;
		
		// endTime is in units of scootDuration, so the stage exits at 0.5 s, after the pilot has
		// held its top position for 0.25 s.
		if(t >= endTime) {
			
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT_A);
		}
	}
	
	private void OnStartFadeout() {
		_fadeInvis = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		_fadeFullyVis = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		
		PlaySoundFromList(soundsOnFadeOutA, Game.Instance.player.transform.position);

		_stageBeginStartTime = Game.Instance._pTime;

		cameraFadeOut.enabled = true;
		// The overlay starts transparent and, over 0.25 s, becomes opaque black.
		cameraFadeOut.material.color = _fadeInvis;
	}
	
	private void UpdateFadeOut() {
		float elapsedT = Game.Instance._pTime - _stageBeginStartTime;
		const float fadeDuration = 0.25f;
		float t = elapsedT / fadeDuration;
		float clampedT = Mathf.Clamp01(t);
		cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, clampedT);

		if(t >= 1.0f) {
			
			// The "Defeat" link is followed as soon as the screen is fully black, before the
			// finish stage begins.
			OnTransitionComplete();
			
			ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
		}
	}
	
	private void OnTransitionComplete() {
		Facades<FlowFacade>.Instance.FollowLink("Defeat");
	}
	
	private void OnStartFinishUp() {
		_stageBeginStartTime = Game.Instance._pTime;
	}
	
	private void UpdateFinishUp() {
		// EndSequence runs on the first Update after this stage is entered, one frame after the
		// fade completes.
		EndSequence();
	}
	
	protected override void EndSequence() {
		
		base.EndSequence();
		
		// Game.Instance is checked only after the base class has ended the sequence.
		if(Game.Instance == null) {
			return;
		}
		
		// The mini player is given back its physics and control only if one exists.
		if(Game.Instance._pMiniPlayer != null) {
			Game.Instance._pMiniPlayer._pPhysicsBody.enabled = true;
			Game.Instance._pMiniPlayer._pCutsceneControlled = false;
		}
		
		Game.Instance.gameCamera._pCamera.enabled = true;
		transitionCam1.enabled = false;
		Game.Instance._pActiveCamera = Game.Instance.gameCamera._pCamera;
		
		Game.Instance._pInActionSequence = false;
		
		// STAGE_INVALID has no entry step, so this only stops Update from running any stage.
		ChangeStage(ANIM_STAGE.STAGE_INVALID);
	}
}
