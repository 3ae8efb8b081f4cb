/*
 * Gives a currency reward on at most five returning visits, with each reward needing more than a
 * day since the last. Load restores the saved state and calls CheckDay, which decides whether an
 * award is due. OnScreenActivated pays it, advances the day and marks the state for saving. Update
 * reveals the new pip and re-enables the button after showRewardDelay. Progress is persisted
 * through the IPersistent members under the key "dailyrewards".
 */
using UnityEngine;
using LitJson;
using System;

public class DailyReward : MechScreenBase, IPersistent
{
	const int _maxDay = 5;
	public MirevexEncryption _encryption;
	
	public int[] rewardValues;
	public GUIEd_Object[] rewardValueText;
	public GUIEd_Object[] rewardValuePip;
	public GUIEd_Object button;
	
	public SaveDataFacade saveDataFacade;
	
	private bool _markedForSave;
	private bool _hasBeenAccessed = false;
	private DateTime _lastTimeAccessed;
	private int _currentlyAwardedDay = 0;
	private bool _finished = false;
	
	private DateTime _thisTimeAccessed;
	
	Vector3 _hiddenPipPos = new Vector3(0.0f,0.0f,10.0f);
	Vector3 _shownPipPos = Vector3.zero;
	
	bool _doAward = false;
	
	public float showRewardDelay = 1.5f;
	float _showAwardTime = 0.0f;
	bool _showAward = false;
	
	static DailyReward _instance;
	
	void Awake()
	{
		screen.onScreenActivated = OnScreenActivated;
		
		// All three arrays must hold exactly _maxDay entries; otherwise setup stops here, so
		// _instance is not set, nothing is registered for saving, and finished reports true.
		if (rewardValueText.Length != _maxDay || rewardValues.Length != _maxDay || rewardValuePip.Length != _maxDay)
		{
			Debug.LogError("Daily Reward screen value/text array mismatch, both should be length: " + _maxDay);
			return;
		}
		
		_thisTimeAccessed = DateTime.Now;
		
		_instance = this;
		
		Debug.LogWarning("Registering Daily Reward Save!");
		saveDataFacade.Register(this);
		
		// set texts
		for (int i = 0; i < _maxDay; ++i)
			rewardValueText[i].textid = rewardValues[i].ToString();
	}
	
	private void Reset()
	{
		_hasBeenAccessed = false;
		_lastTimeAccessed = DateTime.MinValue;
		_currentlyAwardedDay = 0;
		_finished = false;
	}
	
	private void CheckDay()
	{
		Debug.Log("Daily Reward: Check Day");
		if (_finished)
			return;
		
		Debug.Log("Daily Reward: Not Finished");
		// The first access only records the time; no reward is given.
		if (!_hasBeenAccessed)
		{
			Debug.Log("Daily Reward: First Access");
			_hasBeenAccessed = true;
			_lastTimeAccessed = _thisTimeAccessed;
		}
		else
		{
			Debug.Log("Daily Reward: Subsequent Access");
			TimeSpan span = _thisTimeAccessed.Subtract(_lastTimeAccessed);
			Debug.Log("daily reward span: " + span);
			// More than one full day is needed: 25 hours gives TotalDays about 1.04 and awards,
			// while 23 hours does not. The stored time moves forward only when an award is due.
			if (span.TotalDays > 1)
			{
				_doAward = true;
				_lastTimeAccessed = _thisTimeAccessed;
			}
			
			if (_doAward)
			{
				// The stat receives the day number about to be paid, one more than the days
				// awarded so far, because OnScreenActivated increments it afterwards.
				AchievementSystem.Instance.stats.SetStatInteger("UNINTERRUPTED_DAILY_RETURNS", _currentlyAwardedDay + 1);
				Facades<TrackingFacade>.Instance.setMetricData("returns", "" + (_currentlyAwardedDay + 1));
				Facades<TrackingFacade>.Instance.LogCustomMetric("DailyReward");
			}
		}
		
		_markedForSave = true;
	}
	
	void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		for (int i = 0; i < _maxDay; ++i)
		{
			GUIEd_Object valueText = rewardValueText[i];
			GUIEd_Object pip = rewardValuePip[i];
					
			// Days already awarded use the shown position and the rest use the hidden one. For
			// example, with 2 awarded, indexes 0 and 1 are shown and 2 to 4 are hidden.
			if (valueText != null) valueText.transform.localPosition = (i<_currentlyAwardedDay?_shownPipPos:_hiddenPipPos);
			if (pip != null) pip.transform.localPosition = (i<_currentlyAwardedDay?_shownPipPos:_hiddenPipPos);
		}
			
		if (_doAward)
		{
			_doAward = false;
			// Pays the value for the next day, then advances. With 2 awarded, this adds
			// rewardValues[2] and sets the count to 3; reaching 5 marks the reward finished.
			GlobalInGameData._pCurrency += rewardValues[_currentlyAwardedDay];
			_currentlyAwardedDay ++;
			if (_currentlyAwardedDay == _maxDay)
				_finished = true;
			
			_markedForSave = true;
			
			_showAward = true;
			
			button.visible = false;
			
			_showAwardTime = Time.time + showRewardDelay;
		}
	}
	
	void Update()
	{
		if (_showAward)
		{
			if (Time.time > _showAwardTime)
			{
				_showAward = false;
				
				// Index count-1 is the day just paid, so its pip is moved to the shown position
				// only after the delay.
				GUIEd_Object valueText = rewardValueText[_currentlyAwardedDay-1];
				GUIEd_Object pip = rewardValuePip[_currentlyAwardedDay-1];
				valueText.transform.localPosition = _shownPipPos;
				pip.transform.localPosition = _shownPipPos;
				
				button.visible = true;
			}
		}
	}
	
	
	public static bool finished
	{
		get
		{
			// With no instance, for example when Awake stopped on an array mismatch, the reward is
			// treated as finished.
			if (_instance == null)
			{
				Debug.LogError("There is no daily reward singleton!!");
				return true;
			}
			
			return _instance._finished;
		}
	}
	
	// ============= datafacade functionality =========	
	public void Load(JsonData data)
	{
		Debug.Log("Load Daily Reward");
		// Null data means nothing was saved, so the state is reset before the day check.
		if (data == null)
		{
			Reset();
		}
		else
		{
			_hasBeenAccessed = (bool)data["hasBeenAccessed"];
			_lastTimeAccessed = ((string)data["lastTimeAccessed"]).DateTimeFromString();
			_currentlyAwardedDay = (int)data["currentlyAwardedDay"];
			_finished = (bool)data["finished"];
		}
		
		CheckDay();
	}
	
	public string Save()
	{
		JsonWriter writer = Extensions.BeginJson();
		
		writer.WriteValue("hasBeenAccessed", _hasBeenAccessed);
		writer.WriteValue("lastTimeAccessed", _lastTimeAccessed.DateTimeToString());
		writer.WriteValue("currentlyAwardedDay", _currentlyAwardedDay);
		writer.WriteValue("finished", _finished);
		
		return Extensions.EndJson();
	}
	
	public MirevexEncryption encryption { get { return _encryption; } }
	public bool isGlobal { get { return false; } }	
	public string persistenceKey { get { return "dailyrewards"; } }
	public bool markedForSave { get { return _markedForSave; } set { _markedForSave = value;} }
}
