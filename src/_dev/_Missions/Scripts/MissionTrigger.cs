using UnityEngine;

// On an enemy or a pickup: counts one for its mission when the enemy dies or is flipped, or the part is collected.
public class MissionTrigger : MonoBehaviour
{
	public string missionName;

	public void OnTrigger()
	{
		MissionSystem._pInstance.OnMissionTriggered(missionName);
	}
}
