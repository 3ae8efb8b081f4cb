/*
 * Times battle-mode matches and stores the best time for each player/enemy pairing. Pairings come
 * from the serialized matchupData array and are indexed into a two-level dictionary for lookup by
 * name. A match runs as PrepareNewMatch, then BeginMatch, then UpdateTime each frame, then
 * SaveMatchResult or GetCurrentMatchupResult. Medal tiers are derived from each pairing's gold
 * time. Best times persist through Save and Load as a "battlerankings" JSON array; only pairings
 * that have a recorded time are written.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using LitJson;

public class BattleModeRankingSystem : PersistentBehaviour
{
	[Serializable]
	public class MatchupData
	{
        public string playerID;
        public string enemyID;
        public float goldTime;
        private float _currentBestTime;

        /// <summary>
        /// The bronze limit is fixed at 600 and silver is the midpoint between bronze and gold.
        /// Example: goldTime 120 gives a silver limit of 360.
        /// </summary>
        public float bronzeTime { get { return 600.0f; } }
        public float silverTime { get { return (bronzeTime + goldTime) / 2; } }

        /// <summary>
        /// A value of 0 means no best time has been recorded for this pairing yet.
        /// </summary>
        public float _pCurrentBestTime
        {
            get { return _currentBestTime; }
            set { _currentBestTime = value; }
        }
	}
	
	public enum EMedals
	{
		NONE,
		BRONZE,
		SILVER,
		GOLD
	}
	
	public MatchupData[] matchupData;
	
	/// <summary>
	/// Keyed first by player ID, then by enemy ID.
	/// </summary>
	public Dictionary<string, Dictionary<string, MatchupData>> _matchupLookup;
	
	private float _matchStartTime;
	private float _matchEndTime;
	private bool _matchInProgress;
    private MatchupData _currentMatchup;
	
	public float _pGetCurrentMatchLength
	{
		get 
		{
			if (!_matchInProgress) return 0.0f;
			// The start time can run ahead of the clock because UpdateTime pushes it forward, so
			// this case reports 0 rather than a negative length.
			if (Game.Instance._pTime < _matchStartTime) return 0.0f;
			return Game.Instance._pTime - _matchStartTime;
		}

	}

    public MatchupData _pCurrentMatchup
    {
        get { return _currentMatchup; }
    }

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Facades<BattleModeRankingSystem>.Register(this);
		
		GenerateLookup();
	}
	
	public void GenerateLookup()
	{
		_matchupLookup = new Dictionary<string, Dictionary<string, MatchupData>>();
		
		int numMatchups = matchupData.Length;
		
		for (int i = 0; i < numMatchups; i++)
		{
			if (!_matchupLookup.ContainsKey(matchupData[i].playerID))
			{
				_matchupLookup[matchupData[i].playerID] = new Dictionary<string, MatchupData>();
			}
			
			// When the same player/enemy pair appears twice in matchupData, the first entry wins
			// and later ones are skipped.
			if (!_matchupLookup[matchupData[i].playerID].ContainsKey(matchupData[i].enemyID))
			{
				_matchupLookup[matchupData[i].playerID][matchupData[i].enemyID] = matchupData[i];
			}
		}
	}
	
	public override void Load(JsonData data)
	{
		if (data == null)
		{
			Debug.Log("No save data for Battlemode Ranking");
			return;
		}
		
		if (!LookupReady())
		{
			GenerateLookup();
		}
		
		JsonData arrayData = data.TryGet("battlerankings");
		int numItems = arrayData.Count;
		
		for (int i = 0; i < numItems; i++)
		{
			string playerID = (string)arrayData[i]["playername"];
			string enemyID = (string)arrayData[i]["enemyname"];
            // JSON stores the time as a double, so it is narrowed back to float. Each saved pair
            // must exist in matchupData for the dictionary indexers to find it.
            float bestTime = (float)((double)arrayData[i]["besttime"]);
			_matchupLookup[playerID][enemyID]._pCurrentBestTime = bestTime;
		}
	}

    public override string Save()
    {
        int numMatchups = matchupData.Length;
        Debug.Log("<color=#00ff00ff>Saving Ranking System Savedata...</color>");
        JsonData panelData = new JsonData();

        JsonWriter writer = Extensions.BeginJson();

        writer.WritePropertyName("battlerankings");
        writer.WriteArrayStart();

        for (int i = 0; i < numMatchups; i++)
        {
            // Pairings never completed (best time 0) are left out, which keeps them at 0 after a
            // reload.
            if (matchupData[i]._pCurrentBestTime > 0.0f)
            {
                writer.WriteObjectStart();
                writer.WriteValue("playername", matchupData[i].playerID);
                writer.WriteValue("enemyname", matchupData[i].enemyID);
                writer.WriteValue("besttime", (double)matchupData[i]._pCurrentBestTime);
                writer.WriteObjectEnd();
            }

        }

        writer.WriteArrayEnd();

        return Extensions.EndJson();
    }
	
	public override bool isGlobal { get { return false; } }
	public override string persistenceKey { get { return "battleranking"; } }
	
	public float GetCurrentMatchupResult()
	{		
		// Stops the clock first, so calling this mid-match freezes the result at the current time.
		if (_matchInProgress)
		{
			EndMatch();
		}
		
		float matchLength = _matchEndTime - _matchStartTime;
		
		// Also returns 0 after EndMatch outside battle mode, which zeroes both times.
		if (matchLength <= 0.0f || _currentMatchup == null)
		{
			return 0.0f;
		}

        // Tier limits are inclusive: a time exactly equal to goldTime counts as gold. These log
        // checks mirror ConvertToMedal.
        if (matchLength <= _currentMatchup.goldTime)
        {
            Debug.Log("<color=#00ff00ff>Matchup: " + _currentMatchup.playerID + " vs " 
                + _currentMatchup.enemyID + " was GOLD with a time of " + matchLength + "</color>");
        }
        else
        {
            if (matchLength <= _currentMatchup.silverTime)
            {
                Debug.Log("<color=#00ff00ff>Matchup: " + _currentMatchup.playerID + " vs "
                    + _currentMatchup.enemyID + " was SILVER with a time of " + matchLength + "</color>");
            }
            else
            {
                if (matchLength <= _currentMatchup.bronzeTime)
                {
                    Debug.Log("<color=#00ff00ff>Matchup: " + _currentMatchup.playerID + " vs "
                        + _currentMatchup.enemyID + " was BRONZE with a time of " + matchLength + "</color>");
                }
                else
                {
                    Debug.Log("<color=#00ff00ff>Matchup: " + _currentMatchup.playerID + " vs "
                        + _currentMatchup.enemyID + " was UNPLACED with a time of " + matchLength + "</color>");
                }
            }
        }

		return matchLength;	
	}
	
	/// <summary>
	/// Example with goldTime 120: 100 gives GOLD, 300 gives SILVER (at most 360), 500 gives BRONZE
	/// (at most 600), and 700 gives NONE.
	/// </summary>
	public EMedals ConvertToMedal(float matchLength)
	{		
		if (matchLength <= 0.0f)
		{
			return EMedals.NONE;
		}
		
        if (matchLength <= _currentMatchup.goldTime)
		{
		    return EMedals.GOLD;
		}
		
        if (matchLength <= _currentMatchup.silverTime)
		{
		    return EMedals.SILVER;
		}
		
        if (matchLength <= _currentMatchup.bronzeTime)
		{
		    return EMedals.BRONZE;
		}
		
		return EMedals.NONE;
	}
	
	public void SaveMatchResult()
	{
        float matchLength = GetCurrentMatchupResult();

        if (matchLength > 0.0f)
        {

            // An equal time also counts, and a stored 0 (no record yet) always accepts the new
            // time.
            if (matchLength <= _currentMatchup._pCurrentBestTime || _currentMatchup._pCurrentBestTime == 0)
            {
                //If it's our first matchup, or if our new time is better than the just fought matchup
                _currentMatchup._pCurrentBestTime = matchLength;
                // Flags the new best time for the persistence system to write.
                _markedForSave = true;
                if (Facades<TrackingFacade>.Instance != null)
                {
                    Facades<TrackingFacade>.Instance.setMetricData("medal", ConvertToMedal(matchLength).ToString());
                    Facades<TrackingFacade>.Instance.LogCustomMetric("Medals");
                }

            }
        }
	}
	
	public void EndMatch()
	{
		// Outside battle mode the times are cleared, so any later result reads 0.
		if (GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.BATTLE)
		{
			_matchEndTime = 0.0f;
			_matchStartTime = 0.0f;
			_matchInProgress = false;
			return;
		}
		
		if (Game.Instance == null)
		{
			Debug.LogWarning("Couldn't end match, GAME is not ready");
			return;
		}
		
		_matchEndTime = Game.Instance._pTime;

		_matchInProgress = false;
	}
	 
	public void BeginMatch()
	{		
		if (GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.BATTLE)
		{
			return;
		}

		if (Game.Instance == null)
		{
			Debug.LogWarning("Couldn't start match, GAME is not ready");
			return;
		}
		
		// PrepareNewMatch must have set a matchup before the clock can start.
		if (_currentMatchup == null)
		{
			Debug.LogWarning("Couldn't start match, empty matchup");
			return;
		}
		
		_matchStartTime = Game.Instance._pTime;
		_matchInProgress = true;
        Debug.Log("Match Begun");
	}
	
    public void UpdateTime()
    {

        if (!_matchInProgress)
        {
            return;
        }

        // Moving the start forward by the frame time excludes these periods from the match length.
        // Example: a 10 second match with 2 seconds spent playing as mini reports 8.
        if (Game.Instance.playingAsMini || Game.Instance._pInActionSequence)
        {
            _matchStartTime += Time.deltaTime;
        }
    }
	
	public MatchupData LookupMatchup(string heroName, string enemyName)
	{
		// Both names must exist in the lookup; there is no fallback entry.
		return _matchupLookup[heroName][enemyName];
	}
	
	public bool LookupReady()
	{
		return (_matchupLookup != null);
	}
	
	public void PrepareNewMatch(string currentPlayerID, string currentEnemyID)
	{
		// Outside battle mode the previously prepared matchup stays in place.
		if (GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.BATTLE)
		{
			return;
		}
		
		MatchupData newMatch = LookupMatchup(currentPlayerID, currentEnemyID);
		_currentMatchup = newMatch;

        Debug.Log("<color=#00ff00ff>Prepare new match: " + currentPlayerID + " vs " + currentEnemyID + " Bronze = " + newMatch.bronzeTime
            + " Silver = " + newMatch.silverTime
            + " Gold = " + newMatch.goldTime + "</color>");
	}
}
