/// <summary>
/// Action sequence with no animation: BeginSequence, unless another action sequence is active, sets
/// STAGE_WAITING_TO_BEGIN, and the next Update moves to STAGE_FINISH_UP, whose entry calls
/// EndSequence; that optionally follows flowLinkOnComplete before the base EndSequence runs.
/// </summary>
public class ActionSequenceEmpty : ActionSequenceBase
{
    public bool updateFlowOnComplete;
    public string flowLinkOnComplete = "Defeat";

	//Anim stages.
	enum ANIM_STAGE
	{
		STAGE_WAITING_TO_BEGIN,
		STAGE_FINISH_UP,
		STAGE_INVALID
	}

	/// <summary>
	/// Stays STAGE_FINISH_UP after finishing, so Update keeps calling the empty UpdateFinishUp.
	/// </summary>
	ANIM_STAGE _stage = ANIM_STAGE.STAGE_INVALID;

    private void Update()
    {
    	if(_stage == ANIM_STAGE.STAGE_INVALID)
    	{
    		return;
    	}

    	switch(_stage)
    	{
    		case ANIM_STAGE.STAGE_WAITING_TO_BEGIN: UpdateWaitingToBegin(); break;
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
			case ANIM_STAGE.STAGE_FINISH_UP: EndSequence(); break;
		}
	}


	void OnStartWaitingToBegin()
	{

	}


	public void UpdateWaitingToBegin()
	{
		ChangeStage(ANIM_STAGE.STAGE_FINISH_UP);
	}

    protected override void EndSequence()
    {
        // The link is followed before the base class finishes.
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
