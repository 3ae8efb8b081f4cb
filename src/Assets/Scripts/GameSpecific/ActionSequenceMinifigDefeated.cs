/*
 * Runs the defeat cutscene for the player as a timed state machine. BeginSequence starts it,
 * Update dispatches on _stage each frame, and ChangeStage runs each stage's setup when the stage
 * is entered. The stages run in order: wait for the player to land, glide a transition camera in
 * towards the player, spawn the explosion in slow motion, fade the screen to black, then restore
 * the player and follow a flow link. Game.Instance._pInActionSequence is set for the whole
 * sequence, so other systems can pause or skip work while it runs.
 */
using UnityEngine;
using Pooling;

public class ActionSequenceMinifigDefeated : ActionSequenceBase
{
    public string explodeSound;
    public Camera transitionCam1;
    public MeshRenderer cameraFadeOut;
	public string finalLinkToFollow = "Defeat";
	public float targetCamDistanceFromPlayer = 3.0f;
	public float transitionToPlayerTime = 0.5f;
	public float delayUntilFadeout = 1.0f;
	public float fadeoutDuration = 0.5f;
	public float slowdownTimeScale = 0.05f;
	public float delayUntilNormalSpeed = 0.025f;

	/// <summary>
	/// Declared in playback order; the stages only move forward, except STAGE_FINISH_UP, which ends
	/// the sequence and jumps to STAGE_INVALID.
	/// </summary>
	private enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_BEGIN,
		STAGE_EXPLODE_PLAYER,
		STAGE_FINISH_UP,
        STAGE_FADE_OUT,
		STAGE_INVALID
	}
	
	/// <summary>
	/// STAGE_INVALID means idle, so Update does nothing until BeginSequence runs.
	/// </summary>
	private ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

	private Vector3 _stageBeginCamStartForward;
	private Vector3 _stageBeginCamTargetPos;
	private Vector3 _stageBeginCamStartPos;
	/// <summary>
	/// Also reused by the fade-out stage as its start time.
	/// </summary>
	private float _stageBeginStartTime;

	private float _fadeOutStartTime;
	private float _explodeStartTime;

	private Color _fadeFullyVis;
	private Color _fadeInvis;

	
	private void Update()
	{
		// Checked before the switch so an idle instance costs one comparison each frame.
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
			case ANIM_STAGE.STAGE_EXPLODE_PLAYER:
				UpdateExplodePlayer();
				break;
            case ANIM_STAGE.STAGE_FADE_OUT:
                UpdateFadeOut();
                break;
		}
	}

	public override void Initialise()
	{
		// Copies the culling mask as well; the later stage setup copies only position, rotation
		// and field of view.
		Camera gameCam = Game.Instance.gameCamera._pCamera;

		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		transitionCam1.cullingMask = gameCam.cullingMask;
	}
	
	public override void BeginSequence()
	{
		// A second call while any action sequence is running is ignored, so two sequences never
		// share the camera.
		if (!Game.Instance._pInActionSequence)
		{
			base.BeginSequence();

			Game.Instance._pInActionSequence = true;

            // Keeps the black overlay hidden until the fade stage turns it on.
            cameraFadeOut.enabled = false;

			ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
		}		
	}
	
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
			case ANIM_STAGE.STAGE_EXPLODE_PLAYER:
				OnStartExplodePlayer();
				break;
			case ANIM_STAGE.STAGE_FADE_OUT:
				OnStartFadeOut();
				break;
			case ANIM_STAGE.STAGE_FINISH_UP:
				// EndSequence finishes by calling ChangeStage(STAGE_INVALID), so _stage ends as
				// STAGE_INVALID, not STAGE_FINISH_UP.
				EndSequence();
				break;
		}
	}


    private void OnStartWaitingToBegin()
    {

    }

    public void UpdateWaitingToBegin()
    {
        // Waiting for the ground or world floor keeps the camera glide from starting while the
        // body is still falling.
        if (Game.Instance.player._pPhysicsBody.IsOnGround || (Game.Instance.player._pPhysicsBody.IsAtWorldFloor))
        {
            ChangeStage(ANIM_STAGE.STAGE_BEGIN);
        }
    }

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
        playerAnim._pAnimJumping = false;
	
		// The game camera's pose is copied again here because it has moved since Initialise, so
		// the switch has no visible jump.
		Camera gameCam = Game.Instance.gameCamera._pCamera;

		transitionCam1.transform.position = gameCam.transform.position;
		transitionCam1.transform.rotation = gameCam.transform.rotation;
		transitionCam1.fieldOfView = gameCam.fieldOfView;
		
	
		_stageBeginCamStartPos = gameCam.transform.position;

		gameCam.enabled = false;
		transitionCam1.enabled = true;
		
		Game.Instance._pActiveCamera = transitionCam1;
		
		// A unit vector from the camera to the player. The target position at 164 lies on that
		// same line, targetCamDistanceFromPlayer units before the player: with the default 3.0,
		// the camera ends 3 units from the player, keeping its original viewing direction.
		Vector3 targetCamOffset = (Game.Instance._pMiniPlayer.transform.position - transitionCam1.transform.position).normalized;
		
		_stageBeginStartTime = Game.Instance._pTime;
		
		_stageBeginCamStartForward = gameCam.transform.forward;
		
		_stageBeginCamTargetPos = Game.Instance._pMiniPlayer.transform.position - targetCamOffset * targetCamDistanceFromPlayer;
	}
	
	private void UpdateStageBegin()
	{
		// This value is not clamped and can pass 1 on the last frame. Vector3.Lerp clamps t, so
		// the camera lands exactly on the target. Example: transitionToPlayerTime 0.5 with 0.25
		// elapsed gives 0.5, the halfway point.
		float timeStep = (Game.Instance._pTime - _stageBeginStartTime) / transitionToPlayerTime;
		
		transitionCam1.transform.position = Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, timeStep);
		
		Vector3 camToPlayerOffset = (Game.Instance._pMiniPlayer.transform.position - transitionCam1.transform.position).normalized;
		
		// The look direction is recomputed each frame from the moving camera, so it ends pointing
		// straight at the player.
		transitionCam1.transform.forward = Vector3.Lerp(_stageBeginCamStartForward, camToPlayerOffset, timeStep);		
		
		if (timeStep >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_EXPLODE_PLAYER);
		}
	}
	
	private void OnStartExplodePlayer()
	{
		Player playerInst = Game.Instance._pMiniPlayer;
		
		// The sound is played only for a non-empty sound name when a SoundManager is registered.
		if ((explodeSound != null) && (explodeSound != string.Empty) && (Facades<SoundManager>.Instance != null))
		{
			Facades<SoundManager>.Instance.Play3DOneShotSound(explodeSound, playerInst.transform.position, false);
		}
		
		if (playerInst.explodePrefab != null)
		{
			GameObject explodeObj = ObjectPool.Instantiate(playerInst.explodePrefab, playerInst.transform.position,
			                                               playerInst.transform.rotation);
			
			MeshRenderer meshRend = explodeObj.GetComponent<MeshRenderer>();
			
			if ((meshRend != null) && meshRend.material.HasProperty("_FlingBias"))
			{
				float bias = 0.24f;
				// Pushes the pieces away from the last damage source, in the explosion object's
				// local space. A negative y is zeroed so nothing is flung downward. The final
				// vector is scaled by 1.5, so w is sent as 0.36 and xyz has length up to 1.5.
				Vector3 direction = (playerInst.transform.position - playerInst._pLastDamageSourceLocation).normalized;
				direction = explodeObj.transform.InverseTransformDirection(direction);
				
				if (direction.y < 0.0f)
				{
					direction.y = 0.0f;
				}
				
				Vector4 biasAndDirection = new Vector4(direction.x, direction.y, direction.z, bias);                    
				meshRend.material.SetVector("_FlingBias", biasAndDirection * 1.5f);	
			}
		}

		// Slow motion starts at the explosion, and UpdateExplodePlayer restores the speed later.
		Time.timeScale = slowdownTimeScale;
		
		playerInst._pPhysicsBody.enabled = false;
		ObjectPool.DestroyObject(playerInst.gameObject);
		// The fade is scheduled relative to the explosion: with the default delayUntilFadeout 1.0,
		// it begins one unit of _pTime later.
		_fadeOutStartTime = Game.Instance._pTime + delayUntilFadeout;

		_explodeStartTime = Game.Instance._pTime;
	}
	
	private void UpdateExplodePlayer()
	{
		// With the defaults, speed returns to normal once _pTime has advanced 0.025 past the
		// explosion. Before that, time runs at 0.05.
		if ((Game.Instance._pTime - _explodeStartTime) >= delayUntilNormalSpeed)
		{
			Time.timeScale = 1;

		}

		if (Game.Instance._pTime >= _fadeOutStartTime)
		{
			// Forced back to 1 again here so the fade never starts in slow motion.
			Time.timeScale = 1.0f;
			ChangeStage(ANIM_STAGE.STAGE_FADE_OUT);
		}
	}
	
	private void OnStartFadeOut()
	{
		_fadeInvis = new Color(0f, 0f, 0f, 0);
        _fadeFullyVis = new Color(0f, 0f, 0f, 1.0f);
	
		_stageBeginStartTime = Game.Instance._pTime;

        cameraFadeOut.enabled = true;
        cameraFadeOut.material.color = _fadeInvis;
	}
	
	private void UpdateFadeOut()
	{
		// Clamped so alpha stays within 0..1. Example: fadeoutDuration 0.5 with 0.25 elapsed gives
		// a half-opaque black overlay.
		float timeStep = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / fadeoutDuration);
		
		cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, timeStep); 
		
		if (timeStep >= 1.0f)
		{
			ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
		}
	}
	
	protected override void EndSequence()
	{
		// Player control and physics are restored before the flow link is followed, so the next
		// flow state sees a normal player.
		base.EndSequence();
		
		Game.Instance._pInActionSequence = false;
		Game.Instance.player._pCutsceneControlled = false;
		Game.Instance.player._pDriveVel = Vector3.zero;
		Game.Instance.player._pPhysicsBody.enabled = true;

		Facades<FlowFacade>.Instance.FollowLink(finalLinkToFollow);

		ChangeStage(ANIM_STAGE.STAGE_INVALID);
	}
}
