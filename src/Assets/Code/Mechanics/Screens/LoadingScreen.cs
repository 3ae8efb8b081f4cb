/*
 * Shows a loading screen. On activation it can log a metric tagged with the current machine and
 * boss, and it sets the message text. A spinner is turned in fixed angular steps, timed with real
 * time rather than scaled game time.
 */
using UnityEngine;
using LitJson;

public class LoadingScreen : MechScreenBase 
{
	public GUIEd_Object spinner;
	
	public GUIEd_Object _message;
	
	private float lastCycleTime;
	private Transform spinnerAnchor;
	public float deltaAngle = -60.0f;
	public float spinnerCycleWait = 0.5f;

	void Awake()
	{
		lastCycleTime = Time.realtimeSinceStartup;
		
		spinnerAnchor = spinner.transform.FindChild("image anchor");
		
		screen.onScreenActivated = OnScreenActivated;
	}
	
	void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		JsonData logMetric		= locationData.TryGet("logMetric");
		
		if(logMetric is JsonData)
		{
			Facades<TrackingFacade>.Instance.setMetricData("machine", GameFlow.Instance.currentGame.machine);
			Facades<TrackingFacade>.Instance.setMetricData("boss", GameFlow.Instance.currentGame.boss);
			Facades<TrackingFacade>.Instance.LogCustomMetric((string)logMetric);
		}
		
		JsonData messageToken	= locationData.TryGet("message");
		
		if(messageToken is JsonData == false)
		{
			// Without a "message" key, the text id falls back to "message".
			_message.textid		= "message";
			return;
		}
		
		_message.textid			=	(string)messageToken;
    }

	void FixedUpdate () 
	{

		// Turns the spinner one deltaAngle step per spinnerCycleWait. With -60 and 0.5, a full
		// turn takes six steps, or 3 s. If more than two waits have passed, it resyncs to now
		// instead of catching up. For example, with last = 10 and now = 10.6, last becomes 10.5;
		// with now = 11.2, last becomes 11.2.
		if (Time.realtimeSinceStartup > (lastCycleTime + spinnerCycleWait))
        {
			if (Time.realtimeSinceStartup > (lastCycleTime + spinnerCycleWait * 2))
				lastCycleTime = Time.realtimeSinceStartup;
			else
				lastCycleTime = lastCycleTime + spinnerCycleWait;
            
			if (spinnerAnchor != null)
			{
				spinnerAnchor.rotation = Quaternion.Euler(0, 0, spinnerAnchor.rotation.eulerAngles.z + deltaAngle);
			}
        }
	}
}
