/*
 * Two button handlers: OnYes only logs, and OnNo follows the "ButtonReturn" flow link.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CoolStuffScreen : MonoBehaviour
{
	private void OnYes()
	{
		Debug.Log("GO TO COOL WEBSITE");
	}
	
	private void OnNo()
	{
		Facades<FlowFacade>.Instance.FollowLink("ButtonReturn");
	}
}
