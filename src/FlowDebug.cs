using UnityEngine;

// The dev screen's flow debugger: while enabled, logs each location the flow moves to.
public class FlowDebug : MonoBehaviour
{
	private string _lastLocation;

	void Update()
	{
		FlowFacade flow = Facades<FlowFacade>.Instance;

		// Logs only on a change, so a location is reported once however many frames the flow stays
		// there.
		if (flow == null || flow.CurrentLocation == _lastLocation)
		{
			return;
		}

		_lastLocation = flow.CurrentLocation;
		Debug.Log("FlowDebug: at [" + _lastLocation + "] from [" + flow.PreviousLocation + "]");
	}
}
