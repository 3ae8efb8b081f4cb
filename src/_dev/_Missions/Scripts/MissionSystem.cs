using System.Collections.Generic;
using LitJson;
using UnityEngine;

// Missions: lifetime counters (enemies defeated, parts collected...) with progression tiers, read from Resources/missions.json.
// Each level names a slot (the missions it tracks); MissionTrigger.OnTrigger counts during the level and updates the HUD;
// the results screen compares the counts at BeginTrackingMission with the current ones. Progress is kept in memory.
public class MissionSystem : MonoBehaviour
{
	private static MissionSystem _instance;

	// Made on first use, on its own object that survives level loads (Game dereferences it unchecked).
	public static MissionSystem _pInstance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("MissionSystem");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<MissionSystem>();
				_instance.LoadData();
			}
			return _instance;
		}
	}

	private Dictionary<string, int[]> _tiers = new Dictionary<string, int[]>();
	private Dictionary<string, string[]> _slots = new Dictionary<string, string[]>();
	private Dictionary<string, int> _progress = new Dictionary<string, int>();

	private string[] _currentMissions = new string[0];
	private Dictionary<string, int> _trackingData;	// counts when tracking began; null until then
	private bool _isTracking = false;

	#region Data
	private void LoadData()
	{
		JsonData data = JsonMapper.ToObject(Resources.Load<TextAsset>("missions").text);
		JsonData missions = data["missions"];
		foreach (string name in missions.Keys)
		{
			int[] tiers = new int[missions[name].Count];
			for (int i = 0; i < tiers.Length; i++)
			{
				tiers[i] = (int)missions[name][i];
			}
			_tiers[name] = tiers;
			_progress[name] = 0;
		}
		JsonData slots = data["slots"];
		foreach (string slot in slots.Keys)
		{
			string[] names = new string[slots[slot].Count];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = (string)slots[slot][i];
			}
			_slots[slot] = names;
		}
	}
	#endregion

	#region Tracking
	// The level's missions; tracking stops until BeginTrackingMission.
	public void SetCurrentSlot(string slot)
	{
		_isTracking = false;
		_trackingData = null;
		if (slot == null || !_slots.TryGetValue(slot, out _currentMissions))
		{
			Debug.LogWarning("MissionSystem: no mission slot called " + slot);
			_currentMissions = new string[0];
			return;
		}
		Debug.Log("MissionSystem: slot " + slot + " (" + string.Join(", ", _currentMissions) + ")");
	}

	public void BeginTrackingMission()
	{
		_trackingData = GetDummyTrackingData();
		_isTracking = true;
		Debug.Log("MissionSystem: tracking " + _currentMissions.Length + " missions");
	}

	// From MissionTrigger: one more for that mission, if the level tracks it.
	public void OnMissionTriggered(string missionName)
	{
		if (!_isTracking || System.Array.IndexOf(_currentMissions, missionName) < 0)
		{
			return;
		}
		int current = ++_progress[missionName];
		int next = GetNextProgressionTier(missionName);
		Debug.Log("MissionSystem: " + missionName + " " + current + "/" + next);
		if (HUD.Instance != null)
		{
			HUD.Instance.RequestMissionUpdate(missionName, GetTierFraction(missionName, current), current, next == 0 ? current : next);
		}
	}
	#endregion

	#region Results
	// Counts of the level's missions when tracking began; null if it hasn't.
	public Dictionary<string, int> GetTrackingData()
	{
		return _trackingData == null ? null : new Dictionary<string, int>(_trackingData);
	}

	// Counts of the level's missions now; null if tracking hasn't begun.
	public Dictionary<string, int> GetProgressData()
	{
		return _trackingData == null ? null : GetDummyTrackingData();
	}

	// Counts of the level's missions now (shown when the level changed none).
	public Dictionary<string, int> GetDummyTrackingData()
	{
		Dictionary<string, int> data = new Dictionary<string, int>();
		foreach (string name in _currentMissions)
		{
			data[name] = _progress[name];
		}
		return data;
	}

	// Bars for the results screen: tiers reached since tracking began, plus the fraction of the way to the next tier.
	public float GetTrackedProgressAmount(string mission)
	{
		int current = GetCurrentProgression(mission);
		int start = current;
		if (_trackingData != null && _trackingData.ContainsKey(mission))
		{
			start = _trackingData[mission];
		}
		return TiersReached(mission, current) - TiersReached(mission, start) + GetTierFraction(mission, current);
	}

	// The next tier to reach; 0 when all are reached.
	public int GetNextProgressionTier(string mission)
	{
		int[] tiers = _tiers[mission];
		int reached = TiersReached(mission, GetCurrentProgression(mission));
		return reached < tiers.Length ? tiers[reached] : 0;
	}

	public int GetCurrentProgression(string mission)
	{
		return _progress[mission];
	}

	private int TiersReached(string mission, int count)
	{
		int[] tiers = _tiers[mission];
		int reached = 0;
		while (reached < tiers.Length && count >= tiers[reached])
		{
			reached++;
		}
		return reached;
	}

	// 0..1 of the way from the last tier reached to the next; 0 when all are reached.
	private float GetTierFraction(string mission, int count)
	{
		int[] tiers = _tiers[mission];
		int reached = TiersReached(mission, count);
		if (reached >= tiers.Length)
		{
			return 0f;
		}
		int previous = reached > 0 ? tiers[reached - 1] : 0;
		return (float)(count - previous) / (tiers[reached] - previous);
	}
	#endregion
}
