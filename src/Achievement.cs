using System.Collections.Generic;

// One achievement (badge): completed once all its rules hold (AchievementSystem).
public class Achievement
{
	public string achievementName;
	public string category;
	public bool completed;
	public StatisticRulePair[] rules;

	private Dictionary<string, string> _meta = new Dictionary<string, string>();

	private const string _cInvalidString = "INVALID";

	public void SetMetaString(string key, string value)
	{
		_meta[key] = value;
	}

	// "INVALID" when the achievement has no such meta data (e.g. "ICON").
	public string GetMetaString(string key)
	{
		string value;
		return _meta.TryGetValue(key, out value) ? value : _cInvalidString;
	}

	public bool UsesStat(string statName)
	{
		for (int i = 0; i < rules.Length; i++)
		{
			if (rules[i].valBName == statName || System.Array.IndexOf(rules[i].valAName.Split(','), statName) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	public bool AreRulesMet(Statistics stats)
	{
		for (int i = 0; i < rules.Length; i++)
		{
			if (!stats.IsRuleMet(rules[i]))
			{
				return false;
			}
		}
		return true;
	}
}
