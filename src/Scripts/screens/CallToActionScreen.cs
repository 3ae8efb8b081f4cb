/*
 * Button handlers that follow the "Continue" or "TryIt" flow links.
 */
using UnityEngine;

public class CallToActionScreen : MechScreenBase
{
	private void OnContinue()
	{
		Facades<FlowFacade>.Instance.FollowLink("Continue");
	}
	private void OnFreeplay()
	{
		Facades<FlowFacade>.Instance.FollowLink("TryIt");
	}
}
