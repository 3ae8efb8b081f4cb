/*
 * Routes onward as soon as it is activated, following the PurchasePoints link once when the
 * ShouldGoToPurchaseScreen flag is set and the MBU link otherwise.
 */
using UnityEngine;
using LitJson;

public class PreMBU : ScreenBase {


	public PreMBU() {
	}

	void Awake() {

		// If the inherited screen is null, no handlers are attached and activation never
		// redirects.
		if( screen != null ) {
			screen.onScreenActivated = this.OnScreenActivated;
			screen.onScreenDeactivated = this.OnScreenDeactivated;
		}

	}

	private void OnScreenActivated( JsonData locationData, string link, JsonData linkData ) {
		var shouldGoToPurchaseScreen = Facades<FlowFacade>.Instance.GetFlowCondition( "ShouldGoToPurchaseScreen" );
		Debug.Log("<color=#0000ffff>PreMBU should go to purchase Screen: " + shouldGoToPurchaseScreen + "</color>");
		if (shouldGoToPurchaseScreen) {
			// The flag is cleared before following the link, so the next activation goes to MBU.
			Facades<FlowFacade>.Instance.SetFlowCondition( "ShouldGoToPurchaseScreen", false );
			Facades<FlowFacade>.Instance.FollowLink("PurchasePoints");
		} else {
			Facades<FlowFacade>.Instance.FollowLink("MBU");
		}
	}
	private void OnScreenDeactivated() {
	}

	void Update () {
	}
}
