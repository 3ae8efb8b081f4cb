/*
 * Popup screen whose close action follows the flow's Close link.
 */
using UnityEngine;

public class Upgrades : MechScreenBase 
{
	#region Methods
	public void ClosePopup() 
	{
        Facades<FlowFacade>.Instance.FollowLink("Close");
	}
	#endregion
}
