/*
 * Keeps the game's story progression and first-visit state across scenes, and reacts to flow
 * location changes by running commands read from JSON. OnLoaded builds the progression array of
 * GameFlowEntry from the gameSetups data, and _flowIndex selects the current entry. Each
 * ChangeLocation call, made through the handler registered with FlowFacade in Awake, counts the
 * followed link, applies link credits, then runs the location's and the link's "game" blocks
 * through HandleGameCommands. Those commands may rewrite the destination, move the story index,
 * set flow conditions or request a target switch that LateUpdate carries out. Load and Save map
 * the persisted fields to and from JSON under the "gameflow" key, and the link-follow counts drive
 * the two ResolveConditional methods.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using InControl;

/// <summary>
/// Each Awake overwrites _instance, so Instance returns the most recently woken GameFlow.
/// </summary>
public class GameFlow : PersistentBehaviour, ILocationHandler {
	
	/// <summary>
	/// Fallback bookmark, used when there is no save or the saved storyStartLocation is an empty
	/// string.
	/// </summary>
	private const string DEFAULT_STORY_START_LOCATION = "Video_StormerConstructionSite";
	
	/// <summary>
	/// These first-visit flags start true and are cleared by a "firstVisitTo" command. They are
	/// saved under shorter keys (firstVisitToPurchase, firstVisitToMain, firstVisitToBattle,
	/// firstVisitToAchi), which Load must read back with the same names.
	/// </summary>
	public bool _firstVisitToPurchaseScreen = true;
	public bool _firstVisitToMainMenu = true;
	public bool _firstVisitToBattleMode = true;
	public bool _firstVisitToAchievements = true;
	public bool _displayTextInPurchaseScreen = true;
	/// <summary>
	/// Apart from their initialisers, the two MBU flags are written only through _pFirstVisitToMBU
	/// and _pFirstVisitToMBUEnd, so each change is mirrored to a flow condition.
	/// </summary>
	private bool _firstVisitToMBU = true;
	private bool _firstVisitToMBUEnd = true;
	/// <summary>
	/// Stays empty until Load runs. A null save or an empty saved value replaces it with the
	/// default. A save that lacks the key leaves it empty, and HandleLoadBookmarkCommand then only
	/// logs a warning.
	/// </summary>
	private string _storyStartLocation = string.Empty;
	/// <summary>
	/// One slot per name in the gameSetups Progression array, in that order. A name with no Games
	/// entry leaves its slot null. The array is null until OnLoaded has run.
	/// </summary>
	private GameFlowEntry[] progression;
	private TutorialFlow _tutorialFlow;
	private bool _firstPlay = true;
	private bool _hasHadFirstMiniRobotUpgrade;
	/// <summary>
	/// currentGame indexes progression with this directly, so it must stay within 0 to
	/// progression.Length-1.
	/// </summary>
	private int _flowIndex;
	private float _currentBossHealth;
	private bool _firstPlayForHUD;
	private static GameFlow _instance = null;
	public bool quit = false;
	/// <summary>
	/// Set by a switchTarget command and consumed in LateUpdate rather than inside the handler.
	/// ChangeLocation clears it first, so a request lasts only until the next location change.
	/// </summary>
	private bool _doSwitchTarget = false;
    /// <summary>
    /// Counts how often each link name has been followed. ChangeLocation increments it, and
    /// setLinkCount and unlocks commands overwrite it. Save does not write it, so counts start
    /// empty each time the object is created.
    /// </summary>
    private Dictionary<string, int> _gameLinkFollowCount = new Dictionary<string, int>();

    public bool hasHadFirstMiniRobotUpgrade
    {
        get { return _hasHadFirstMiniRobotUpgrade; }
        set
        {
            _hasHadFirstMiniRobotUpgrade = value;
            // When the facade instance is absent, only the field changes and no condition is
            // pushed.
            if (Facades<FlowFacade>.Instance != null)
            {
                Facades<FlowFacade>.Instance.SetFlowCondition("hasHadFirstMiniRobotUpgrade", _hasHadFirstMiniRobotUpgrade);
            }
        }
    }


	/// <summary>
	/// Assigned in Awake, so it is null until a GameFlow has woken.
	/// </summary>
	public static GameFlow Instance {
		get { return _instance; }
	}
	
	public bool firstPlay {
		get { return _firstPlay;  }
		// The assignment only takes effect while _firstPlay is already false. Outside code can
		// therefore raise it again but cannot lower it; HandleFirstPlayCommand lowers it.
		set { if (!_firstPlay) { _firstPlay = value; }}
	}
	
	public bool _pFirstVisitToMBU {
		get { return _firstVisitToMBU;  }
		set { 
			_firstVisitToMBU = value; 
			// The facade may be missing during early startup, for example when Awake assigns this
			// property, and then only the field is set.
			if (Facades<FlowFacade>.Instance != null) {
				Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitToMBU", value);
			}
		}
	}
	
	public bool _pFirstVisitToMBUEnd
    {
		get { return _firstVisitToMBUEnd;  }
		set { 
			_firstVisitToMBUEnd = value; 
			if (Facades<FlowFacade>.Instance != null) {
				Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitToMBUEnd", value);
			}
		}
	}
	
	/// <summary>
	/// Raised by HandleFirstPlayCommand on the first play and cleared by Load when there is no
	/// save. It is not written by Save.
	/// </summary>
	public bool firstPlayForHUD {
		get { return _firstPlayForHUD;  }
		set { _firstPlayForHUD = value; }
	}

    public float currentBossHealth
    {
		get {  return _currentBossHealth; }
		set {  
            // Outside story mode, assignments are ignored entirely, so battle play never changes
            // or saves boss health.
            if (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY)
            {
                _currentBossHealth = value;
                _markedForSave = true;
                // A value of zero or below counts as a kill. When
                // GlobalInGameData._pGameFlowLocationHasUnlocks is true, it sets
                // BossKilledThisGame and sets GameCompleted to whether the current entry is the
                // last one. For example, with 5 entries only _flowIndex 4 gives true. It then
                // triggers progression unlocks and copies the current unlock message into
                // _pUnlockText.
                if (_currentBossHealth <= 0)
                {
                    // killed a boss and were in story mode
                    if (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY)
                    {
                        if (GlobalInGameData._pGameFlowLocationHasUnlocks)
                        {
                            if (Facades<FlowFacade>.Instance != null)
                                Facades<FlowFacade>.Instance.SetFlowCondition("BossKilledThisGame", true);
                            Facades<FlowFacade>.Instance.SetFlowCondition("GameCompleted", _flowIndex == (progression.Length - 1));
                            if (PointsAndUpgrades.Instance != null)
                                PointsAndUpgrades.Instance.TriggerProgressionUnlocks();
                            GlobalInGameData._pUnlockText = GlobalInGameData.currentUnlockMessage;
                        }
                    }
                }
            } 
		}
    }

    /// <summary>
    /// Writes the field directly, bypassing the setter, so it works in any game mode and the zero
    /// value never runs the kill handling.
    /// </summary>
    public void ResetCurrentBossHealth()
    {
        _currentBossHealth = 0;
        _markedForSave = true;
    }
	
	/// <summary>
	/// Registers this object as a location handler and keeps it across scene loads. Load repeats
	/// the flag resets when there is no save.
	/// </summary>
	void Awake() {
		_instance = this;
		DontDestroyOnLoad(gameObject);
		FlowFacade.AddLocationHandler(this);
		_firstPlay = true;
        _currentBossHealth = 0;
        _firstVisitToPurchaseScreen = true;
		_firstVisitToMainMenu = true;
		_firstVisitToBattleMode = true;
		_firstVisitToAchievements = true;
		// Uses the property so the firstVisitToMBU condition is also pushed when the facade
		// already exists.
		_pFirstVisitToMBU = true;
		_displayTextInPurchaseScreen = true;
		_doSwitchTarget = false;
	}
	
	/// <summary>
	/// Null data means no save exists: every field returns to its starting value and the bookmark
	/// returns to the default. Otherwise each key is applied only if present, so missing keys keep
	/// their current values.
	/// </summary>
	public override void Load(JsonData data) {
		if (data == null) {
			Debug.Log("Resetting Game Flow System");
			_storyStartLocation = DEFAULT_STORY_START_LOCATION;
			_flowIndex = 0;
			_firstPlay = true;
			_firstPlayForHUD = false;
			_currentBossHealth = 0;
			_firstVisitToPurchaseScreen = true;
			_firstVisitToMainMenu = true;
			_firstVisitToBattleMode = true;
			_firstVisitToAchievements = true;
			_pFirstVisitToMBU = true;
			_pFirstVisitToMBUEnd = true;
			_displayTextInPurchaseScreen = true;
			
			hasHadFirstMiniRobotUpgrade = false;
			
			// Requires the facade instance to exist here, since this call is not null-checked.
			Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitToMainMenu", true);
			return;
		}
		
		JsonData value;
		value = data.TryGet("storyStartLocation");
		if (value != null) {
			_storyStartLocation = (string)value;
			// An empty saved location is treated as unset and falls back to the default.
			if( _storyStartLocation == string.Empty ) {
				_storyStartLocation = DEFAULT_STORY_START_LOCATION;
			}
		}
		
		// The index is taken as saved and must match the order of the progression built by
		// OnLoaded.
		value = data.TryGet("flowIndex");
		if (value != null) {
			_flowIndex = (int)value;
		}
		
		value = data.TryGet("firstPlay");
		if (value != null) {
			_firstPlay = (bool)value;
		}
		
		value = data.TryGet("firstVisitToPurchase");
		if (value != null) {
			_firstVisitToPurchaseScreen = (bool)value;
		}
		
		// other variables
		value = data.TryGet("firstVisitToMain");
		if (value != null) {
			_firstVisitToMainMenu = (bool)value;
			// Among the first-visit flags, only this one and the two MBU flags are mirrored to
			// flow conditions on load. The purchase, battle and achievements flags stay local.
			Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitToMainMenu", _firstVisitToMainMenu);
		}
		
		value = data.TryGet("firstVisitToBattle");
		if (value != null) {
			_firstVisitToBattleMode = (bool)value;
		}
		
		value = data.TryGet("firstVisitToAchi");
		if (value != null) {
			_firstVisitToAchievements = (bool)value;
		}
		
		value = data.TryGet("displayPurchaseText");
		if (value != null) {
			_displayTextInPurchaseScreen = (bool)value;
		}
		
		value = data.TryGet("firstVisitToMBU");
		if (value != null) {
			_pFirstVisitToMBU = (bool)value;
		}
		value = data.TryGet("firstVisitToMBUEnd");
		if (value != null) {
			_pFirstVisitToMBUEnd= (bool)value;
		}
		
		value = data.TryGet("isNewGamePlus");
		if (value != null) {
			// New Game Plus is held in GlobalInGameData, not in this object, but it is saved and
			// restored through this record.
			GlobalInGameData._pIsNewGamePlus = (bool)value;
		}
		
		value = data.TryGet("currentBossHealth");
		if(value != null) 
		{
		    // The number is read back as a double and narrowed to float. Save writes it as a
		    // double to match this cast.
		    _currentBossHealth = (float)(double)value;
		}

        value = data.TryGet("hasHadFirstMiniRobotUpgrade");
        if (value != null)
        {
            // Same effect as the property setter, plus a log line.
            _hasHadFirstMiniRobotUpgrade = (bool)value;
            Debug.Log("hasHadFirstMiniRobotUpgrade [" + _hasHadFirstMiniRobotUpgrade + "]");
            if (Facades<FlowFacade>.Instance != null)
            {
                Facades<FlowFacade>.Instance.SetFlowCondition("hasHadFirstMiniRobotUpgrade", _hasHadFirstMiniRobotUpgrade);
            }
        }
		
		// After a load may have changed _flowIndex, the tutorial flow is reset for the matching
		// entry. Before OnLoaded has run, _tutorialFlow is null and this step is skipped.
		if( _tutorialFlow != null ) {
		    _tutorialFlow.Reset(currentGame);
		}
	}
	
	/// <summary>
	/// The key names written here must match the ones Load reads. firstPlayForHUD, the link-follow
	/// counts and quit are not written.
	/// </summary>
	public override string Save () {
		Debug.Log("Game Flow Save");
		JsonWriter j = Extensions.BeginJson();
		
		j.WriteValue("storyStartLocation", _storyStartLocation);
		j.WriteValue("flowIndex", _flowIndex);
		j.WriteValue("firstPlay", _firstPlay);
		j.WriteValue("currentBossHealth", (double)_currentBossHealth);
		j.WriteValue("firstVisitToPurchase", _firstVisitToPurchaseScreen);
		
		j.WriteValue("firstVisitToMain", _firstVisitToMainMenu);
		j.WriteValue("firstVisitToBattle", _firstVisitToBattleMode);
		j.WriteValue("firstVisitToAchi", _firstVisitToAchievements);
		j.WriteValue("firstVisitToMBU", _pFirstVisitToMBU);
		j.WriteValue("firstVisitToMBUEnd", _pFirstVisitToMBUEnd);
		j.WriteValue("hasHadFirstMiniRobotUpgrade", _hasHadFirstMiniRobotUpgrade);
		j.WriteValue("displayPurchaseText", _displayTextInPurchaseScreen);
		j.WriteValue("isNewGamePlus", GlobalInGameData._pIsNewGamePlus);
		
		return Extensions.EndJson();
	}
	
	public override bool isGlobal {
		get { return false; }
	}
	
	public override string persistenceKey {
		get { return "gameflow"; }
	}
	
	/// <summary>
	/// Builds progression from the gameSetups JSON. The Progression array lists setup names in
	/// story order, and each name is looked up in the Games object. If a lookup yields null, the
	/// method logs and returns, leaving progression and _tutorialFlow unset. For example,
	/// Progression ["A","B"] with only A present in Games gives a two-slot array whose slot 1 is
	/// null.
	/// </summary>
	private void OnLoaded() {
		Debug.Log("Initialising game setup data");
		JsonData data = JsonLoader.data("gameSetups");
		if (data == null) {
			Debug.LogError("Error loading gameSetups json");
			return;
		}
		
		JsonData games = data["Games"];
		if (games == null) {
			Debug.LogError("Error finding Games in gameSetups json data");
			return;
		}
		
		JsonData list = data["Progression"];
		if (list == null || list.IsArray == false) {
			Debug.LogError("Error finding Progression array in gameSetups json data");
			return;
		}
		
		progression = new GameFlowEntry[list.Count];
		for(int i = 0; i < list.Count; i++) {
			string setupName = (string)list[i];
			JsonData setupData = games.TryGet(setupName);
			if (setupData == null) {
				Debug.LogError("Could not find game setup: " + setupName);
				continue;
			 }
			
			 progression[i] = new GameFlowEntry(setupName, setupData);
		}
		
		// The tutorial flow is created only after progression exists, because Reset receives
		// currentGame, which reads progression.
		_tutorialFlow = new TutorialFlow();
		_tutorialFlow.Reset(currentGame);
	}
	
	/// <summary>
	/// Before OnLoaded has run, or with _flowIndex out of range, this throws. A slot whose setup
	/// was missing returns null.
	/// </summary>
	public GameFlowEntry currentGame {
		get {
			return progression[_flowIndex];
		}
	}
	
	public int currentGameIndex {
		get { return _flowIndex; }
	}
	
	
	/// <summary>
	/// The count is incremented first, so a link followed for the first time reads 1 here and in
	/// later GetLinkFollowCount calls. The location's game block runs before the link's, so when
	/// both write the same state, the link's value is applied last. Either block can rewrite
	/// current through afterFirstPlay.
	/// </summary>
	public void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData) {
	    // Drops any switch request left from the previous change before this change's commands
	    // run.
	    _doSwitchTarget = false;
        if (!_gameLinkFollowCount.ContainsKey(linkName))
        {
            _gameLinkFollowCount[linkName] = 1;
        }
        else
        {
            _gameLinkFollowCount[linkName]++;
        }
		// Credits are taken only from the link data, not from either game block.
		HandleCreditsCommand(linkData.TryGet("credits"));
        Debug.LogWarning("GameFlow To " + current + ", " + linkName + " followed: " + _gameLinkFollowCount[linkName] + " times");
		HandleGameCommands(currentLocationData.TryGet("game"), ref current);
		HandleGameCommands(linkData.TryGet("game"), ref current);
	}
	
	/// <summary>
	/// Each handler ignores a missing key, so a block may hold any subset of commands, and order
	/// matters. setGameMode runs before story, which checks the mode. set runs before story and
	/// setConditionOnStory, so both see the updated _flowIndex. Returns false only when there is no
	/// block; ChangeLocation ignores the result.
	/// </summary>
	private bool HandleGameCommands(JsonData game, ref string current) {
		if (game == null) {
			return false;
		}

		HandleMenuPoolCommand(game.TryGet("menupool"));
		HandleFirstPlayCommand(game.TryGet("afterFirstPlay"), ref current);
		HandleBookmarkCommand(game.TryGet("bookmark"));
		HandleLoadBookmarkCommand(game.TryGet("loadBookmark"));
		HandleGameModeCommand(game.TryGet("setGameMode"));
		HandleLinkCountSetCommand(game.TryGet("setLinkCount"));
		HandleSetCommand(game.TryGet("set"));
		HandleStoryCommand(game.TryGet("story"));
		HandleSetFlowConditionOnStoryCommand(game.TryGet("setConditionOnStory"));
		HandleSwitchTargetCommand(game.TryGet("switchTarget"));
		HandlePauseCommand(game.TryGet("pause"), game.TryGet("pausedByMenu"));
		HandleQuitCommand(game.TryGet("quit"));
		HandleTutorialCommand(game.TryGet ("showTutorialHUD"));
		HandleUnlockCommand(game.TryGet("unlocks"));
		HandleFirstVisitCommand(game.TryGet("firstVisitTo"));
		
		return true;
	}
	
	/// <summary>
	/// A recognised screen name clears its flag, marks the record for saving, and sets the flow
	/// condition "firstVisitTo" plus that name to false; for example, "MBU" sets firstVisitToMBU.
	/// An unknown name returns before any of that happens.
	/// </summary>
	private void HandleFirstVisitCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		switch((string)data) {
		case "PurchaseScreen" :
			_firstVisitToPurchaseScreen = false;
			break;
		case "MainMenu" :
			_firstVisitToMainMenu = false;
			break;
		case "BattleMode" :
			_firstVisitToBattleMode = false;
			break;
		case "Achievements" :
			_firstVisitToAchievements = false;
			break;
		case "MBU" :
			_pFirstVisitToMBU = false;
			break;
		case "MBUEnd" :
			_pFirstVisitToMBUEnd = false;
			break;
		default :
			return;
		}

		_markedForSave = true;
		Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitTo"+(string)data, false);
	}
	
	/// <summary>
	/// Adds the integer to the global credit balance, so a negative value lowers it.
	/// ResolveConditionalLinkLocation also calls this for a matched option's credits.
	/// </summary>
	private void HandleCreditsCommand(JsonData data) {
		if (data == null) {
			Debug.Log("No credits command in game flow data");
			return;
		}
		
		GlobalInGameData._pCredits += (int)data;
	}
	
	private void HandleMenuPoolCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		string command = (string)data;
		// Only "destroy" is acted on, and only when a MenuPool instance exists. Any other string
		// is ignored.
		if (command == "destroy") {
			if (MenuPool._pInstance != null) {
				Destroy(MenuPool._pInstance.gameObject);
			}
		}
	}
	
	/// <summary>
	/// When showTutorialHUD is given, the named message is requested directly. When it is missing
	/// in story mode, an intro message is chosen from the player's selection. At
	/// Load_MiniRobot_Intro, the player character is paired with the boss. Otherwise, if the
	/// previous location was Video_BossThreat, the player machine is paired with the boss. A pair
	/// with no matching branch requests nothing, and outside story mode a missing value does
	/// nothing.
	/// </summary>
	private void HandleTutorialCommand (JsonData data)
	{
			if (data == null) {
				// Trying to play the first level without TutorialHUD information.
                if (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY)
                {
                    // This location test comes first, so when both tests hold, the character-based
                    // messages win.
                    bool introBossVideoPlayed = (Facades<FlowFacade>.Instance.CurrentLocation == "Load_MiniRobot_Intro");
                    bool mainIntroVideoPlayed = Facades<FlowFacade>.Instance.PreviousLocation == "Video_BossThreat";
                    string bossName = GlobalInGameData.currentPlayerBoss;
                    string heroOrMachineName = "";
                    if (introBossVideoPlayed)
                    {
                        heroOrMachineName = GlobalInGameData.currentPlayerCharacter;
                        if (heroOrMachineName == "Furno" && bossName == "Jaw_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_furno");
                        }
                        else if (heroOrMachineName == "Evo" && bossName == "Splitter_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_evo_antropolis");
                        }
                        else if (heroOrMachineName == "Rocka" && bossName == "Tunnel_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_rocka_crawler");
                        }
                        else if (heroOrMachineName == "Bulk" && bossName == "Crystal_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_bulk");
                        }
                        else if (heroOrMachineName == "Surge" && bossName == "Tunnel_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_surge_and_bulk");
                        }
                        else if (heroOrMachineName == "Breez" && bossName == "Crystal_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_breeze");
                        }
                        else if (heroOrMachineName == "Evo" && bossName == "Queen")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/minifig_evo");
                        }
                    }
                    else if (mainIntroVideoPlayed)
                    {
                        heroOrMachineName = GlobalInGameData.currentPlayerMachine;
                        if (heroOrMachineName == "StealthMachine" && bossName == "Splitter_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/stealth_machine");
                        }
                        else if (heroOrMachineName == "JetMachine" && bossName == "Jaw_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/jet_machine");
                        }
                        else if (heroOrMachineName == "XLMachine" && bossName == "Splitter_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/xl_machine");
                        }
                        else if (heroOrMachineName == "Crawler" && bossName == "Tunnel_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/crawler");
                        }
                        else if (heroOrMachineName == "Drill" && bossName == "Crystal_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/drill");
                        }
                        else if (heroOrMachineName == "Combiner" && bossName == "Tunnel_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/combiner");
                        }
                        else if (heroOrMachineName == "Flea" && bossName == "Crystal_Beast")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/flea");
                        }
                        else if (heroOrMachineName == "Spider" && bossName == "Queen")
                        {
                            HUD.Instance.RequestTutorialMessage("intros/spider");
                        }
                    }                    
                }
				return;
			}
			
			HUD.Instance.RequestTutorialMessage((string)data);
	}
	
	private void HandleQuitCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		// The value must be a JSON boolean, because it is cast twice without a type check.
		Debug.Log("HandleQuitCommand(" + ((bool)data) + ")");
		// Only stores the flag in the public quit field; nothing in this class reads it.
		quit = (bool)data;
	
	}
	
	
	/// <summary>
	/// Does nothing when no Game instance exists or the value is absent. pausedByMenu is consulted
	/// only when pausing. It must be a JSON boolean true to call WasPausedByPauseScreen, and any
	/// other type is skipped instead of failing the cast.
	/// </summary>
	private void HandlePauseCommand(JsonData data, JsonData byMenuData) {
		if (Game.Instance == null) {
			return;
		}
		
		if (data == null) {
			return;
		}
		
		Game.Instance._pPaused = (bool)data;
        if(Game.Instance._pPaused && byMenuData != null && byMenuData.IsBoolean && (bool)byMenuData) {
            Game.Instance.WasPausedByPauseScreen();
        }
		
		Debug.Log(Game.Instance._pPaused ? "G A M E  P A U S E D" : "G A M E  R E S U M E D");
	}
	
	private void HandleLoadBookmarkCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		// Only true acts. The stored story start location is passed to SetBookmark even when
		// empty, after a warning. false does nothing.
		if ((bool)data == true) {
			Debug.Log("Load Story Bookmark: "+_storyStartLocation);
			if(_storyStartLocation == null || _storyStartLocation == string.Empty) {
				Debug.LogWarning("Story start location is empty!");
			}
			Facades<FlowFacade>.Instance.SetBookmark(_storyStartLocation);
			return;
		}
	}
	
	private void HandleBookmarkCommand(JsonData data) {
		if( data == null ) {
			return;
		}

		// Stores the new story start location and marks it for saving, so a later loadBookmark,
		// even after a reload, reapplies this name.
		_storyStartLocation = (string)data;
		_markedForSave = true;
		Facades<FlowFacade>.Instance.SetBookmark(_storyStartLocation);
	}
	
	/// <summary>
	/// On the first play it clears _firstPlay, raises _firstPlayForHUD, and leaves current
	/// unchanged. On later plays it redirects the destination: to butIfDailyRewardIsFinishedGoto
	/// when DailyReward.finished is true, otherwise to changeLocationTo. The key for the branch
	/// taken must be present, since it is read without a check.
	/// </summary>
	private void HandleFirstPlayCommand(JsonData data, ref string current) {
		if (data == null) {
			return;
		}
		
		if (!_firstPlay) {
			Debug.LogWarning("Daily Reward NOT first play");
			if (DailyReward.finished) {
				current = (string)data["butIfDailyRewardIsFinishedGoto"];
				Debug.LogWarning("Daily Reward Finished! changing to:" + current);
			} else {
				current = (string)data["changeLocationTo"];
				Debug.LogWarning("Daily Reward NOT finished! changing to: " + current);
			}
		} else {
			Debug.LogWarning("Daily Reward first play! Not showing");
			_firstPlayForHUD = true;
			_firstPlay = false;
			_markedForSave = true;
		}
	}

    private void HandleGameModeCommand(JsonData data)
    {
        if (data == null)
        {
            return;
        }

        // Recognises "story" and "battle". Any other string leaves the mode unchanged but is still
        // logged.
        switch ((string)data)
        {
            case "story":
                {
                    GlobalInGameData._pGameMode = GlobalInGameData.GAME_MODE.STORY;
                    break;
                }
            case "battle":
                {
                    GlobalInGameData._pGameMode = GlobalInGameData.GAME_MODE.BATTLE;
                    break;
                }
        }
        Debug.LogWarning("Setting Game Mode: " + (string)data);
    }

    /// <summary>
    /// Expects an array of objects with linkName and value. Each entry overwrites that link's
    /// follow count, which the ResolveConditional methods compare against. A value of 0 makes the
    /// link behave as if it had never been followed.
    /// </summary>
    private void HandleLinkCountSetCommand(JsonData data)
    {
        if (data == null)
        {
            return;
        }

        int items = data.Count;
        for (int i = 0; i < items; i++)
        {
            JsonData item = data[i];
            var linkName = (string)item["linkName"];
            if(linkName == null)
            {
                continue;
            }
            var count = (int)item["value"];
            _gameLinkFollowCount[linkName] = count;
            UnityEngine.Debug.LogWarning("Setting Link [" + linkName + "] Count to: " + count);
        }
    }

    /// <summary>
    /// Applies conditions only when story equals the current _flowIndex; for example,
    /// {"story":3,...} does nothing at index 2. conditions may be a single {key,value} object or an
    /// array of them, and null array items are skipped.
    /// </summary>
    private void HandleSetFlowConditionOnStoryCommand(JsonData data)
    {
        if (data == null)
        {
            return;
        }

        JsonData story = data.TryGet("story");
        JsonData dataConditions = data.TryGet("conditions");
		
		// story is required here, since it is cast without a null check.
		if ((int)story == _flowIndex)
		{
			if( dataConditions != null ) {
                if (dataConditions.IsArray)
                {
                    for (int index = 0; index < dataConditions.Count; index++)
                    {
                        if (dataConditions[index] == null)
                        { continue; }

                        Debug.Log("<color=green>Setting Condition: " + dataConditions[index]["key"] + " to " + dataConditions[index]["value"] + " due to story point: " + _flowIndex + "</color>");
                        Facades<FlowFacade>.Instance.SetFlowCondition((string)dataConditions[index]["key"], (bool)dataConditions[index]["value"]);
                    }
                }
                else
                {
                    Debug.Log("<color=green>Setting Condition: " + dataConditions["key"] + " to " + dataConditions["value"] + " due to story point: " + _flowIndex + "</color>");
                    Facades<FlowFacade>.Instance.SetFlowCondition((string)dataConditions["key"], (bool)dataConditions["value"]);
                }
			} else {
				Debug.Log("<color=green>Didn't set condition on sroy point, condition entries were missing</color>");
			}
		}
		else
		{
			Debug.Log("<color=green>Didn't set condition, story point is: " + _flowIndex + ", wanted: " + (int)story + "</color>");
		}
	}
	
	/// <summary>
	/// Makes the entry whose name matches current, calls its Select, and resets the tutorial flow.
	/// Unlike the story command, it does not mark the record for saving and is not limited to story
	/// mode. An unknown name changes nothing.
	/// </summary>
	private void HandleSetCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		string setName = (string)data;
		for(int i = 0; i < progression.Length; i ++) {
			GameFlowEntry flowItem = progression[i];
			if (flowItem.name == setName) {
				_flowIndex = i;
				
				currentGame.Select();
				_tutorialFlow.Reset(currentGame);
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Ignored outside story mode. "start" goes to index 0, "next" advances, and "select"
	/// re-selects the current entry without moving it or marking a save. Each then calls Select on
	/// the entry and resets the tutorial flow.
	/// </summary>
	private void HandleStoryCommand(JsonData data) {
		if (data == null) {
			return;
		}
		
		if( GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.STORY )
		{
		    return;
		}
		
		switch((string)data) {
		case "start" :
			_flowIndex = 0;
			_markedForSave = true;
			Debug.Log("Reset Story");
			currentGame.Select();
			_tutorialFlow.Reset(currentGame);
			break;
		case "next" :
			// At the last entry, "next" sets storyComplete, turns on New Game Plus and wraps to
			// index 2 rather than 0. For example, with 10 entries, index 9 goes to 2 and index 4
			// goes to 5.
			if (_flowIndex == progression.Length-1) {
                Debug.Log("The Story Is Complete! Resetting flow index.");
				Facades<FlowFacade>.Instance.SetFlowCondition("storyComplete", true);
				GlobalInGameData._pIsNewGamePlus = true;
				_flowIndex = 2;
			}
			else {
				_flowIndex += 1;
				Debug.Log("Next Story Point...");
			}
			
			_markedForSave = true;
			currentGame.Select();
			_tutorialFlow.Reset(currentGame);
			break;
		case "select" :
			Debug.Log("Refresh Story Point. Flow index [" + _flowIndex + "]");
			currentGame.Select();
			_tutorialFlow.Reset(currentGame);
			break;
		}
	}
	
	private void HandleSwitchTargetCommand(JsonData data) {
		if( data == null ) {
			return;
		}
		
		// Only true requests a switch. false does not cancel a request already made during this
		// change.
		if( (bool)data == true ) {
			_doSwitchTarget = true;
		}
	}
	
	void Update() {
	    // On Android or in the editor, releasing Escape (which Unity also reports for the Android
	    // back button) asks the facade to take a back link.
	    if(Application.platform == RuntimePlatform.Android || Application.isEditor) {
			if (Input.GetKeyUp(KeyCode.Escape) && Facades<FlowFacade>.Instance != null) {
				Facades<FlowFacade>.Instance.CheckForAndTakeBackLink();
			}
		}
	}
	
	void LateUpdate() {
		if( _doSwitchTarget == true ) {
			// Carries out a requested switch once. OnTransitionComplete is passed as the callback,
			// and if SwitchTarget returns false the facade goes back instead. The flag is cleared
			// either way, so the request never repeats.
			if( Game.Instance.SwitchTarget( OnTransitionComplete ) == false ) {
				Facades<FlowFacade>.Instance.GoBack();
			}
			_doSwitchTarget = false;
		}
	}

    /// <summary>
    /// Reads the same linkName/value array as setLinkCount and writes the follow counts the same
    /// way.
    /// </summary>
    private void HandleUnlockCommand(JsonData data)
    {
        if (data == null)
        {
            return;
        }

        int items = data.Count;
        for (int i = 0; i < items; i++)
        {
            JsonData item = data[i];
            var linkName = (string)item["linkName"];
            if (linkName == null)
            {
                continue;
            }
            var count = (int)item["value"];
            _gameLinkFollowCount[linkName] = count;
            UnityEngine.Debug.LogWarning("Setting Link [" + linkName + "] Count to: " + count);
        }
    }

	/// <summary>
	/// Callback given to SwitchTarget; it follows the TransitionComplete link.
	/// </summary>
	private void OnTransitionComplete() {
		Facades<FlowFacade>.Instance.FollowLink("TransitionComplete");
	}
	
	public int locationChangePriority {
        get { return 100;  }
	}
	
	public override string ToString() {
		// Reads currentGame, so it throws under the same conditions as that property.
		return "[GameFlow: currentGame=" + currentGame + ", currentGameIndex=" + currentGameIndex + "]";
	}

    public int GetLinkFollowCount(string link)
    {
        // A link that has never been followed reports 0 instead of failing the lookup.
        if (!_gameLinkFollowCount.ContainsKey(link))
        {
            return 0;
        }
        
        return _gameLinkFollowCount[link];
    }

    /// <summary>
    /// Returns the first option whose count is at most the follow count plus one and whose
    /// gameMode, if given, equals the current mode string. Because matching is first-wins with
    /// &lt;=, higher thresholds must come first. For example, after two follows the value is 3:
    /// with [{count:3,A},{count:1,B}] A wins, but with the order reversed B always wins.
    /// </summary>
    public string ResolveConditionalLinkLocation(string link, JsonData switchData) // returns name of location to switch to
    {
        int linkFollowCount = GetLinkFollowCount(link);
        linkFollowCount++; // since we ask this BEFORE the link has been completed we need to inc it here to compare in each option below
        int itemsCount = switchData.Count;
        string defaultLocation = string.Empty;
        for (int i = 0; i < itemsCount; i++)
        {
            JsonData dataDefault = switchData[i].TryGet("default");
            if (dataDefault != null)
            {
                defaultLocation = (string)dataDefault;
            }
            JsonData dataCount = switchData[i].TryGet("count");
            JsonData dataGameMode = switchData[i].TryGet("gameMode");
            JsonData dataCredits = switchData[i].TryGet("credits");

            // A matched option's credits are granted before its location is resolved. An option
            // without location is resolved by the facade instead.
            if(dataCount != null && (int)dataCount <= linkFollowCount )
            {
                if(dataGameMode != null && ((string)dataGameMode) != GlobalInGameData._pGameModeStr)
                {
                    continue;
                }
                if (dataCredits != null)
                {
                    HandleCreditsCommand(dataCredits);
                }
                JsonData thisData = switchData[i].TryGet("location");
                if (thisData == null )
                {
                    return Facades<FlowFacade>.Instance.ResolveConditionalLink(switchData[i]);
                }
                return (string)thisData;
            }
        }
        // With no match, the last option carrying default supplies the location; if there is none,
        // an empty string is returned.
        return defaultLocation; 
    }

    /// <summary>
    /// Uses the same first-match rule, but without adding one to the count, and returns the matched
    /// option's level object. For example, after one follow, a count-1 option matches here, while
    /// ResolveConditionalLinkLocation sees 2 at the same moment. A default option supplies its
    /// level when nothing matches, otherwise null is returned, and no credits are granted.
    /// </summary>
    public JsonData ResolveConditionalLevelLoadData(string link, JsonData switchData)
    {
        int linkFollowCount = GetLinkFollowCount(link);
        int itemsCount = switchData.Count;
        JsonData defaultData = null;
        for (int i = 0; i < itemsCount; i++)
        {
            JsonData dataDefaultCheck = switchData[i].TryGet("default");
            if (dataDefaultCheck != null)
            {
                defaultData = switchData[i].TryGet("level");
            }
            JsonData dataCount = switchData[i].TryGet("count");
            JsonData dataGameMode = switchData[i].TryGet("gameMode");


            if (dataCount != null && (int)dataCount <= linkFollowCount)
            {
                if (dataGameMode != null && ((string)dataGameMode) != GlobalInGameData._pGameModeStr)
                {
                    continue;
                }
                return switchData[i].TryGet("level");
            }            
        }
        return defaultData;
    }
}
