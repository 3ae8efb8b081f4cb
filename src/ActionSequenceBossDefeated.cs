/*
 * Plays the boss-defeated cutscene as a stage machine. Update calls the current stage's update
 * method, which calls ChangeStage to advance, and ChangeStage runs the new stage's entry method.
 * The stages go in order: wait for the player to land, freeze the player and glide a transition
 * camera toward the boss, replace the boss with its destroyed prefab, wait, fade a black overlay
 * in, then restore the player and follow a flow link. Initialise copies the game camera's field of
 * view and culling mask, which the later stage setup does not copy. A global in-action-sequence
 * flag keeps sequences from overlapping.
 */
using UnityEngine;


public class ActionSequenceBossDefeated : ActionSequenceBase
{
    public Camera transitionCam1;
    public MeshRenderer cameraFadeOut;

    /// <summary>
    /// This flow link is followed at the very end, after player control returns.
    /// </summary>
    public string finalLinkToFollow = "Win";
    /// <summary>
    /// Distance short of the boss, along the camera-to-boss line, where the camera glide stops.
    /// </summary>
    public float targetCamDistanceFromBoss = 3f;
    /// <summary>
    /// Seconds for the camera glide. It divides elapsed time, so it must be positive.
    /// </summary>
    public float transitionToBossTime = 0.5f;
    /// <summary>
    /// Seconds between removing the boss and starting the fade.
    /// </summary>
    public float delayUntilFadeout = 1f;
    private Vector3 _stageBeginCamStartForward;
    private Vector3 _stageBeginCamTargetPos;
    private Vector3 _stageBeginCamStartPos;
    /// <summary>
    /// Start time of the camera glide, later reused as the fade's start time.
    /// </summary>
    private float _stageBeginStartTime;
    
    private float _fadeOutStartTime;
    private Color _fadeFullyVis;
    private Color _fadeInvis;

    enum ANIM_STAGE
    {
        STAGE_WAITING_TO_BEGIN,     // Waiting until the player is on the ground
        STAGE_BEGIN,                // Initializing the transition camera

        STAGE_EXPLODE_BOSS,
        
        STAGE_FINISH_UP,            // Turn on player and conclude sequence

        STAGE_FADE_OUT,

        STAGE_INVALID
    }
    /// <summary>
    /// Starts as INVALID so Update does nothing until BeginSequence runs.
    /// </summary>
    ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

    void Update()
    {
        if (_stage == ANIM_STAGE.STAGE_INVALID)
            return;

        switch (_stage)
        {
            case ANIM_STAGE.STAGE_WAITING_TO_BEGIN:
                UpdateWaitingToBegin();
                break;

            case ANIM_STAGE.STAGE_BEGIN:
                UpdateStageBegin();
                break;

            case ANIM_STAGE.STAGE_EXPLODE_BOSS:
                UpdateExplodeBoss();
                break;

            case ANIM_STAGE.STAGE_FADE_OUT:
                UpdateFadeOut();
                break;
        }
    }


    public override void Initialise()
    {
        Camera gameCam = Game.Instance.gameCamera._pCamera;

        transitionCam1.transform.position = gameCam.transform.position;
        transitionCam1.transform.rotation = gameCam.transform.rotation;
        transitionCam1.fieldOfView = gameCam.fieldOfView;
        transitionCam1.cullingMask = gameCam.cullingMask;
    }

    public override void BeginSequence()
    {
        // While any sequence holds the global flag, the call is ignored, so a second call never
        // restarts the stages.
        if (Game.Instance._pInActionSequence == false)
        {
            base.BeginSequence();

            Game.Instance._pInActionSequence = true;         // Sets a global variable to prevent other stuff happening

            // The overlay stays hidden until the fade stage enables it.
            cameraFadeOut.enabled = false;

            ChangeStage(ANIM_STAGE.STAGE_WAITING_TO_BEGIN);
        }
    }

    /// <summary>
    /// FINISH_UP has no update method and ends the sequence at once; INVALID has no entry method
    /// and leaves Update idle.
    /// </summary>
    void ChangeStage(ANIM_STAGE newStage)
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
            case ANIM_STAGE.STAGE_EXPLODE_BOSS:
                OnStartExplodeBoss();
                break;
            case ANIM_STAGE.STAGE_FADE_OUT:
                OnStartFadeOut();
                break;
            case ANIM_STAGE.STAGE_FINISH_UP:
                EndSequence();
                break;
        }
    }

    void OnStartWaitingToBegin()
    {

    }

    public void UpdateWaitingToBegin()
    {
        // Checked every frame, so the cutscene starts on the first frame the player is grounded.
        if (Game.Instance.player._pPhysicsBody.IsOnGround)
        {
            ChangeStage(ANIM_STAGE.STAGE_BEGIN);
        }
    }


    void OnStartStageBegin()
    {
        Game.Instance.player._pCutsceneControlled = true;         // Prevents the player from controlling anything
        Game.Instance.player._pDriveVel = Vector3.zero;             // Stops player movement
        Game.Instance.player._pPhysicsBody.enabled = false;      // Turns off player physics

        AnimationController player_anim = Game.Instance.player._pAnimController;
        player_anim._pAnimRunning = false;        // Turns off player animations
        player_anim._pAnimFalling = false;
        player_anim._pAnimShakeOff = false;
        player_anim._pAnimCrouching = false;
        player_anim._pAnimFiring = false;
        player_anim._pAnimRunningBackwards = false;
        player_anim._pAnimJumping = false;

        // Sets the camera positions
        Camera gameCam = Game.Instance.gameCamera._pCamera;

        transitionCam1.transform.position = gameCam.transform.position;
        transitionCam1.transform.rotation = gameCam.transform.rotation;
        // The glide starts from the game camera's pose at this moment.
        _stageBeginCamStartPos = gameCam.transform.position;

        gameCam.enabled = false;
        transitionCam1.enabled = true;
        Game.Instance._pActiveCamera = transitionCam1;

        Debug.Log("Start boss defeat action sequence: Boss = " + Game.Instance._pBossEnemy);
        Game.Instance._pBossEnemy.CancelVFX();

        // Set up the camera move vectors
        Vector3 camToBossDir = (Game.Instance._pBossEnemy.transform.position - transitionCam1.transform.position).normalized;

        _stageBeginStartTime = Game.Instance._pTime;
        _stageBeginCamStartForward = gameCam.transform.forward;
        _stageBeginCamTargetPos = Game.Instance._pBossEnemy.transform.position - camToBossDir * targetCamDistanceFromBoss;
    }

    void UpdateStageBegin()
    {
        // Move the camera
        float camLerp = (Game.Instance._pTime - _stageBeginStartTime) / transitionToBossTime;

        transitionCam1.transform.position = Vector3.Lerp(_stageBeginCamStartPos, _stageBeginCamTargetPos, camLerp);

        // Aims one unit above the boss's origin. It is recomputed each frame because the camera is
        // moving.
        Vector3 swingLookDir = (Game.Instance._pBossEnemy.transform.position + 
            Vector3.up - transitionCam1.transform.position).normalized;

        // Blends the starting view direction into the live look direction by the same factor.
        transitionCam1.transform.forward = Vector3.Lerp(_stageBeginCamStartForward, swingLookDir, camLerp);

        if (camLerp >= 1f)
        {
            ChangeStage(ANIM_STAGE.STAGE_EXPLODE_BOSS);
        }
    }


    void OnStartExplodeBoss()
    {
        Enemy bossEnemy = Game.Instance._pBossEnemy;

        // An empty prefab name skips spawning the wreck, but the boss is still removed below.
        if (bossEnemy.destroyedPrefabName != string.Empty)
        {
            // Spawn the destroyed Boss on top of current boss position
            Pooling.ObjectPool.Instantiate(bossEnemy.destroyedPrefabName, bossEnemy.transform.position, bossEnemy.transform.rotation);
        }

        // Deactivate boss
        Pooling.ObjectPool.DestroyObject(bossEnemy.gameObject);

        // This is an absolute time: a boss removed at time 20 with a delay of 1 starts the fade at
        // 21.
        _fadeOutStartTime = Game.Instance._pTime + delayUntilFadeout;
    }

    void UpdateExplodeBoss()
    {
        // Wait for a bit so that the boss explosion animation can finish
        if (Game.Instance._pTime >= _fadeOutStartTime)
        {
            ChangeStage(ANIM_STAGE.STAGE_FADE_OUT);
        }
    }

    void OnStartFadeOut()
    {
        // The tutorial notification is optional and fires once, when the fade starts.
        if(Facades<TutorialFlow>.Instance != null)
        {
            Facades<TutorialFlow>.Instance.BossDefeated();
        }

        // Both colours are black with alpha 0 and 1, so only transparency changes during the fade.
        _fadeInvis = new Color(0, 0, 0, 0);
        _fadeFullyVis = new Color(0, 0, 0, 1);

        _stageBeginStartTime = Game.Instance._pTime;
        cameraFadeOut.enabled = true;
        // Reading Renderer.material gives this renderer its own material instance, so the colour
        // change affects only this overlay.
        cameraFadeOut.material.color = _fadeInvis;
    }

    void UpdateFadeOut()
    {
        // The fade length is fixed at a quarter second: 0.1 s elapsed gives alpha 0.4.
        float fadeLerp = Mathf.Clamp01((Game.Instance._pTime - _stageBeginStartTime) / 0.25f);
        cameraFadeOut.material.color = Color.Lerp(_fadeInvis, _fadeFullyVis, fadeLerp);

        if (fadeLerp >= 1f)
        {
            ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
        }
    }



    protected override void EndSequence()
    {
        base.EndSequence();

        Game.Instance._pInActionSequence = false;            // Clears the global action sequence flag

        Game.Instance.player._pCutsceneControlled = false;         // Returns player control
        Game.Instance.player._pDriveVel = Vector3.zero;             // Stops player movement
        // Physics comes back with velocity zeroed before the flow link is followed.
        Game.Instance.player._pPhysicsBody.enabled = true;      // Turns on player physics

        Facades<FlowFacade>.Instance.FollowLink(finalLinkToFollow);

        // ChangeStage to INVALID runs no entry method and stops Update. Because FINISH_UP calls
        // EndSequence from inside ChangeStage, the stage ends up as INVALID rather than FINISH_UP.
        ChangeStage(ANIM_STAGE.STAGE_INVALID);
    }
}
