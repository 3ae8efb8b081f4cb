using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

// Achievements, their categories and the statistics they are measured against, read from Resources/achievements.json.
// A change of stat re-checks the achievements that use it; listeners hear of stat changes, progress and completions.
// The stats and the completed achievements are saved (key "achievements") and come back without notifications.
public class AchievementSystem : PersistentBehaviour
{
	public interface IAchievementListener
	{
		void OnStatChanged(string statName);
		void OnAchievementChanged(string achievementName, Achievement achi);
		void OnAchievementCompleted(string achievementName, Achievement achi);
		bool HasGameObject();
	}

	public class Category
	{
		public string categoryName;
	}

	private static AchievementSystem _instance;

	// Made on first use, on its own object that survives level loads (Game, the badge screens and the stats setters dereference it unchecked).
	public static AchievementSystem Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("AchievementSystem");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<AchievementSystem>();
			}
			return _instance;
		}
	}

	public Category[] categories;
	public Achievement[] achievements;
	public Statistics stats;

	private bool _hasInitialised = false;	// set once its save is loaded: BadgesScreen waits for it to draw the badges
	public bool _pHasInitialised
	{
		get { return _hasInitialised; }
	}

	private List<IAchievementListener> _listeners = new List<IAchievementListener>();

	#region Data
	// before PersistentBehaviour's OnEnable hands it its save
	void Awake()
	{
		Initialise();
	}

	private void Initialise()
	{
		JsonData data = JsonMapper.ToObject(Resources.Load<TextAsset>("achievements").text);

		stats = new Statistics();
		JsonData statData = data["stats"];
		foreach (string name in statData.Keys)
		{
			stats.AddStat(name, (Statistics.STAT_TYPE)Enum.Parse(typeof(Statistics.STAT_TYPE), (string)statData[name]));
		}
		stats.onStatChanged = OnStatChanged;

		JsonData categoryData = data["categories"];
		categories = new Category[categoryData.Count];
		for (int i = 0; i < categories.Length; i++)
		{
			categories[i] = new Category();
			categories[i].categoryName = (string)categoryData[i];
		}

		JsonData achievementData = data["achievements"];
		achievements = new Achievement[achievementData.Count];
		for (int i = 0; i < achievements.Length; i++)
		{
			JsonData entry = achievementData[i];
			Achievement achi = new Achievement();
			achi.achievementName = (string)entry["name"];
			achi.category = (string)entry["category"];
			foreach (string key in entry["meta"].Keys)
			{
				achi.SetMetaString(key, (string)entry["meta"][key]);
			}
			// each rule: [ valAName, RULE, valBName ]; a name that isn't a stat is a constant
			JsonData ruleData = entry["rules"];
			achi.rules = new StatisticRulePair[ruleData.Count];
			for (int r = 0; r < ruleData.Count; r++)
			{
				StatisticRulePair pair = new StatisticRulePair();
				pair.valAName = (string)ruleData[r][0];
				pair.valAType = stats.GetStatType(pair.valAName.Split(',')[0]);
				pair.rule = (StatisticRulePair.RULE)Enum.Parse(typeof(StatisticRulePair.RULE), (string)ruleData[r][1]);
				pair.valBName = (string)ruleData[r][2];
				pair.valBType = stats.GetStatType(pair.valBName);
				achi.rules[r] = pair;
			}
			achievements[i] = achi;
		}

		Debug.Log("AchievementSystem: " + achievements.Length + " achievements in " + categories.Length + " categories");
	}

	public Achievement GetAchievement(string achievementName)
	{
		for (int i = 0; i < achievements.Length; i++)
		{
			if (achievements[i].achievementName == achievementName)
			{
				return achievements[i];
			}
		}
		return null;
	}

	// Indexes into achievements; null for an unknown category.
	public int[] GetAchievementIndexesInCategory(string categoryName)
	{
		if (Array.Find(categories, c => c.categoryName == categoryName) == null)
		{
			return null;
		}
		List<int> indexes = new List<int>();
		for (int i = 0; i < achievements.Length; i++)
		{
			if (achievements[i].category == categoryName)
			{
				indexes.Add(i);
			}
		}
		return indexes.ToArray();
	}
	#endregion

	#region PersistentBehaviour
	public override bool isGlobal { get { return false; } }
	public override string persistenceKey { get { return "achievements"; } }

	private JsonData _freshStart;	// what this run set before the saves loaded (the free machines' unlock stats)

	// With no save (a first play, or cleared saves), the stats and badges go back to the fresh start's.
	public override void Load(JsonData data)
	{
		if (_freshStart == null)
		{
			_freshStart = Extensions.LoadJson(Save());
		}
		if (data == null)
		{
			data = _freshStart;
		}
		for (int i = 0; i < achievements.Length; i++)
		{
			achievements[i].completed = false;
		}
		stats.Load(data["stats"]);
		JsonData completed = data["completed"];
		for (int i = 0; i < completed.Count; i++)
		{
			GetAchievement((string)completed[i]).completed = true;
		}
		_hasInitialised = true;
	}

	public override string Save()
	{
		JsonWriter writer = Extensions.BeginJson();
		stats.Save(writer);
		List<string> completed = new List<string>();
		for (int i = 0; i < achievements.Length; i++)
		{
			if (achievements[i].completed)
			{
				completed.Add(achievements[i].achievementName);
			}
		}
		writer.WriteList("completed", completed);
		return Extensions.EndJson();
	}
	#endregion

	#region Notifications
	public void RegisterForNotifications(IAchievementListener listener)
	{
		if (!_listeners.Contains(listener))
		{
			_listeners.Add(listener);
		}
	}

	public void UnregisterForNotifications(IAchievementListener listener)
	{
		_listeners.Remove(listener);
	}

	private void OnStatChanged(string statName)
	{
		_markedForSave = true;
		Notify(delegate(IAchievementListener l) { l.OnStatChanged(statName); });

		for (int i = 0; i < achievements.Length; i++)
		{
			Achievement achi = achievements[i];
			if (achi.completed || !achi.UsesStat(statName))
			{
				continue;
			}
			Notify(delegate(IAchievementListener l) { l.OnAchievementChanged(achi.achievementName, achi); });
			if (achi.AreRulesMet(stats))
			{
				achi.completed = true;
				Debug.Log("AchievementSystem: achievement completed " + achi.achievementName);
				Notify(delegate(IAchievementListener l) { l.OnAchievementCompleted(achi.achievementName, achi); });
			}
		}
	}

	// Listeners whose object is gone are dropped.
	private void Notify(Action<IAchievementListener> call)
	{
		foreach (IAchievementListener listener in _listeners.ToArray())
		{
			UnityEngine.Object obj = listener as UnityEngine.Object;
			bool destroyed = (object)obj != null && obj == null;
			if (destroyed || !listener.HasGameObject())
			{
				_listeners.Remove(listener);
				continue;
			}
			call(listener);
		}
	}
	#endregion
}
