/*
 * Sends the Continue and Freeplay choices to the flow facade as links of those names.
 */
using UnityEngine;

public class RewardFreeplayScreen : MonoBehaviour {
	private void OnContinue(){
			Facades<FlowFacade>.Instance.FollowLink("Continue");
    }

    private void OnFreeplay()
    {
		Facades<FlowFacade>.Instance.FollowLink("Freeplay");
    }
}
