/*
 * Holds one game flow step: location, game setup, pool, enemies, videos, unlock ids and tutorial
 * flag, either read from a JSON object or set directly. Select hands the entry to
 * GlobalInGameData, then asks LevelLoader to select its location and then its game. That order is
 * needed because SelectLocation clears any selected game. Properties expose the fields, and
 * location, miniRobot, pool and boss stay writable after construction.
 */
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable 219

public class GameFlowEntry
{
	private string _name;
	private string _location;
	private string _miniRobot;
	private string _machine;
	private string _pool;
	private string _boss;
	private string _gameLevel;
	private string _missionSlot;
	private string _missionSlotBattleMode;
	private string _unlockMessage;

	private int		_bonesRequired;

	private bool	_tutorial;

	private LitJson.JsonData _videos;
	private List<int> _unlocks = new List<int>(2);

	#region Constructors
	/// <summary>
	/// Defaults every string to empty, sets bones to the maximum and sets the unlock message to the
	/// "INVALID" sentinel that _pHasUnlockData tests for.
	/// </summary>
	public GameFlowEntry(string name)
	{
		_name				= name;
		_location			= string.Empty;
		_miniRobot 			= string.Empty;
		_pool				= string.Empty;
		_machine			= string.Empty;
		_boss 				= string.Empty;
		_gameLevel			= string.Empty;
		_videos 			= null;
		_missionSlot		= string.Empty;
		_missionSlotBattleMode = string.Empty;

		_tutorial = false;
		_bonesRequired		= GameDefines.GlobalDefines._cMaxBones;
		_unlocks.Clear();
		_unlockMessage		= "INVALID";
	}

	// Used for debug purposes
	public GameFlowEntry(string location_, string miniRobot_, string machine_, string boss_, string pool_)
	{
		_name				= "debug";
		_location			= location_;
		_miniRobot 			= miniRobot_;
		_machine			= machine_;
		_boss 				= boss_;
		_pool 				= pool_;
		_gameLevel			= "n/a";
		_videos 			= null;
		_missionSlot		= string.Empty;
		_missionSlotBattleMode = string.Empty;

		_tutorial = false;
		_bonesRequired		= GameDefines.GlobalDefines._cMaxBones;
		_unlocks.Clear();
		_unlockMessage		= "INVALID";
	}

	public GameFlowEntry(string name, LitJson.JsonData data)
	{
		_data 		= data;

		_name 		= name;
		// With null data only the name is set: the other strings stay null rather than empty,
		// bonesRequired is 0 and unlockMessage is null.
		if(data == null)
			return;
		_location 	= (string)data["location"];
		_miniRobot 	= (string)data["miniRobot"];
		_machine 	= (string)data["machine"];
		_pool 		= (string)data["pool"];
		_boss 		= (string)data["boss"];
		_gameLevel 	= (string)data["gameLevel"];
		_videos 	= data.TryGet("videos");
		_missionSlot = (string)data["missionSlot"];
		_missionSlotBattleMode = (string)data["missionSlotBattleMode"];

		_tutorial	= (bool)data["tutorial"];
		_bonesRequired 	= (int)data["bonesRequired"];
		_unlocks.Clear();
		_unlockMessage = "INVALID";
		// The player id is added before the enemy id, so with both present unlocks is [player,
		// enemy], but with only an enemy id that id lands at index 0.
		LitJson.JsonData unlocks = data.TryGet("unlocks");
		if(unlocks != null)
		{
			LitJson.JsonData unlock = unlocks.TryGet("player");
			if(unlock != null)
			{
				_unlocks.Add((int)unlock);
			}
			unlock = unlocks.TryGet("enemy");
			if(unlock != null)
			{
				_unlocks.Add((int)unlock);
			}
			unlock = unlocks.TryGet("text");
			if(unlock != null)
			{
				_unlockMessage = (string)unlock;
			}
		}
	}
	#endregion

	#region Public Methods
	public void		Select()
	{
		GlobalInGameData.SetCurrentGameFlowData(this);
		LevelLoader.Instance.SelectLocation(location);
		LevelLoader.Instance.SelectGame(game);
	}

	/// <summary>
	/// Returns -1 both when the entry has no videos object and when the key is absent; otherwise
	/// returns the stored integer.
	/// </summary>
	public int		GetVideo(string key)
	{
		if(_videos == null)
			return -1;
		LitJson.JsonData video = _videos.TryGet(key);
		if(video == null)
			return -1;
		return (int)video;
	}

	public LitJson.JsonData GetCustomData(string key)
	{
		return _data.TryGet(key);
	}

	#endregion

	#region Properties
	public string name				{ get { return _name; } }
	public	string location		{ get { return _location; } set { _location = value; } }
	public	string miniRobot	  { get { return _miniRobot; } set { _miniRobot = value; } }
	public	string machine			{ get { return _machine; } }
	public	string pool			  { get { return _pool; }  set { _pool = value; }}
		public	string boss				{ get { return _boss; } set { _boss = value; }}
	public	string game			  { get { return _gameLevel;} }
	public	string missionSlot			{ get { return _missionSlot; } }
	public	string missionSlotBattleMode		{ get { return _missionSlotBattleMode; } }

	public string unlockMessage		{ get { return _unlockMessage; } }
	public bool		tutorial		  { get { return _tutorial; } }
	/// <summary>
	/// ToArray builds a new array on each call, so callers cannot change the stored list through
	/// it.
	/// </summary>
	public int[]	unlocks			  { get { return _unlocks.ToArray(); } }
	public int		bonesRequired	  { get { return _bonesRequired; } }
	/// <summary>
	/// True only when at least one unlock id was read and a "text" entry replaced the "INVALID"
	/// sentinel.
	/// </summary>
	public bool		_pHasUnlockData	  { get { return _unlocks.Count > 0 && _unlockMessage != "INVALID";  } }

	private LitJson.JsonData _data;

	#endregion

}
