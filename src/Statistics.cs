using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

// Named game statistics (booleans and integers) that achievements are measured against (AchievementSystem.Instance.stats).
public class Statistics
{
	// BOOLEAN and INTEGER name a stat; CONSTANT is a number written in the rule itself.
	public enum STAT_TYPE
	{
		BOOLEAN,
		INTEGER,
		CONSTANT
	}

	private class Stat
	{
		public STAT_TYPE type;
		public int value;	// booleans are 0 or 1
	}

	private Dictionary<string, Stat> _stats = new Dictionary<string, Stat>();

	// Told of every change of value (the AchievementSystem).
	public Action<string> onStatChanged;

	/// <summary>
	/// Adding an existing name again resets its value to 0.
	/// </summary>
	public void AddStat(string name, STAT_TYPE type)
	{
		Stat stat = new Stat();
		stat.type = type;
		_stats[name] = stat;
	}

	public bool HasStat(string name)
	{
		return _stats.ContainsKey(name);
	}

	public STAT_TYPE GetStatType(string name)
	{
		Stat stat;
		// An unknown name reports CONSTANT.
		return _stats.TryGetValue(name, out stat) ? stat.type : STAT_TYPE.CONSTANT;
	}

	public void SetStatBoolean(string name, bool value)
	{
		SetStat(name, value ? 1 : 0);
	}

	public void SetStatInteger(string name, int value)
	{
		SetStat(name, value);
	}

	private void SetStat(string name, int value)
	{
		Stat stat;
		if (!_stats.TryGetValue(name, out stat))
		{
			Debug.LogWarning("Statistics: no stat called " + name);
			return;
		}
		// An unchanged value logs nothing and calls no one, so listeners see only real changes.
		if (stat.value == value)
		{
			return;
		}
		stat.value = value;
		Debug.Log("Statistics: " + name + " = " + value);
		if (onStatChanged != null)
		{
			onStatChanged(name);
		}
	}

	#region Save
	// "stats": { name: value } of the save data
	public void Save(JsonWriter writer)
	{
		writer.WritePropertyName("stats");
		writer.WriteObjectStart();
		foreach (KeyValuePair<string, Stat> pair in _stats)
		{
			writer.WriteValue(pair.Key, pair.Value.value);
		}
		writer.WriteObjectEnd();
	}

	// Saved values come back without onStatChanged: no achievement is re-checked, nothing pops up.
	// A saved stat that no longer exists (an older version's) is passed over.
	public void Load(JsonData data)
	{
		foreach (string name in data.Keys)
		{
			Stat stat;
			if (_stats.TryGetValue(name, out stat))
			{
				stat.value = (int)data[name];
			}
		}
	}
	#endregion

	#region Rules
	public bool IsRuleMet(StatisticRulePair pair)
	{
		// b is resolved the same way for every rule.
		int b = GetValue(pair.valBType, pair.valBName);
		if (pair.rule == StatisticRulePair.RULE.SUM_GREATER_EQUALTO)
		{
			// valAName: the stats to add up, separated by commas
			int sum = 0;
			// Example: "kills, deaths" adds both stats. Every name uses valAType, and unknown
			// stats count 0.
			foreach (string name in pair.valAName.Split(','))
			{
				sum += GetValue(pair.valAType, name.Trim());
			}
			return sum >= b;
		}

		int a = GetValue(pair.valAType, pair.valAName);
		switch (pair.rule)
		{
			case StatisticRulePair.RULE.EQUAL: return a == b;
			case StatisticRulePair.RULE.NOTEQUAL: return a != b;
			case StatisticRulePair.RULE.GREATER_THAN: return a > b;
			case StatisticRulePair.RULE.LESS_THAN: return a < b;
			case StatisticRulePair.RULE.GREATER_THAN_EQUALTO: return a >= b;
			case StatisticRulePair.RULE.LESS_THAN_EQUALTO: return a <= b;
		}
		// A rule not listed is never met.
		return false;
	}

	private int GetValue(STAT_TYPE type, string name)
	{
		if (type == STAT_TYPE.CONSTANT)
		{
			// For CONSTANT the name holds the number as text, e.g. "10".
			return int.Parse(name);
		}
		Stat stat;
		// An unknown stat counts as 0.
		return _stats.TryGetValue(name, out stat) ? stat.value : 0;
	}
	#endregion
}
