/*
 * Runs a menu screen where a hero mech and an enemy boss are picked and shown as 3D prefabs,
 * either in battle mode (free choice, with medal times per matchup) or in story mode (fixed to the
 * current game, with a progress bar). OnScreenActivated reads the mode and flow flags, resets
 * state and marks both sides dirty. Update then waits each frame for the rig named by
 * _requiredRigName, builds the hero and enemy lists once from the "levels" JSON, and respawns the
 * pooled prefab for each dirty side. The wrapping index properties set those dirty flags, so the
 * increment and decrement methods only move an index and leave the rebuilding to Update. The
 * chosen pool, mech data and location are written into a GameFlowEntry that battle mode hands to
 * the level loader.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using LitJson;
using Pooling;

public class FreePlayScreen : MechScreenBase3D
{
	// For prefab -- Change this bundle name depending on the fidelity
	public 					string			poolBundleName;

	// labels
	public 					GUIEd_Object	_playerNameObj;		// player nametag
	public 					GUIEd_Object	_enemyNameObj;		// enemy nametag

	public 					GUIEd_Object	_heroPanel;
	public 					GUIEd_Object	_villainPanel;
	public 					GUIEd_Object	_levelName;
	public 					GUIEd_Object	_randomButton;

	// progress bar
	public 					GUIEd_Object	_progressBar;		// board behind the studs

	public					GUIEd_Object	_playerNumberLabel;
	public					GUIEd_Object	_villainNumberLabel;
	public					GUIEd_Object	_newLabelHero;		// "New" label
	public					GUIEd_Object	_newLabelBoss;		// "New" label
	public					GUIEd_Object	_centreSymbolStory;	// centre symbol during story mode
	public					GUIEd_Object	_centreSymbolBattle;// centre symbol during battle mode

	// Buy Hero/Boss buttons
	public					CurrencyButton	_buyHeroBtn;
	public					CurrencyButton	_buyBossBtn;

	// Continue back stage
	public 					GUIEd_Object	_continueStoryPanel;
	public 					CurrencyButton	_continueStoryButton;
	/// <summary>
	/// Credit price shown on the continue button when a story run has no credits left.
	/// </summary>
	private const			int				STORY_RESUME_COST = 25;

	// code for finding the next characters
	private 				int				_indexPlayer		= 0;
	private 				int				_indexEnemy			= 0;
	/// <summary>
	/// Zero-based stud index for the story progress bar, clamped to 0..._progMax-1 in
	/// LookUpProgressData.
	/// </summary>
	private 				int				_progIndex			= 0;
	private 				bool			_battleMode			= true;
	/// <summary>
	/// Set once both lists are filled, so SetUpCharacterLists parses the JSON only one time for the
	/// life of this component.
	/// </summary>
	private 				bool			_listsSetUp			= false;
	/// <summary>
	/// True only while the required rig is present and the lists are ready; prefab creation and
	/// ranking setup wait on it.
	/// </summary>
	private 				bool			_hasUsableDataAndScene	= false;
	/// <summary>
	/// Dirty flags ask Update to respawn that side's prefab; they are set by index changes and
	/// screen activation and cleared in SetMechPrefab and SetEnemyPrefab.
	/// </summary>
	private 				bool			_enemyDirty			= false;
	private 				bool			_playerDirty		= false;
	/// <summary>
	/// Request to jump to the shop, read from a flow condition on activation and consumed at most
	/// once by Update.
	/// </summary>
	private 				bool			_changeToStoreOnUpdate	= false;

	/// <summary>
	/// Number of studs on the progress bar; Awake looks up children mission_1 to mission_9.
	/// </summary>
	private const			int				_progMax			= 9;

	/// <summary>
	/// Flow condition set by UpdateCharacterValidity, true when both shown characters are owned.
	/// </summary>
	private const			string			_flowConditionOwned	= "BattleCharactersOwned";

	/// <summary>
	/// Prepended to mech and boss names to form the pooled prefab name, e.g. "Menu_" + "X" gives
	/// "Menu_X".
	/// </summary>
	private const			string			_prefabPrefix		= "Menu_";
	/// <summary>
	/// The screen treats the scene as its own only while the GUI3DRig instance has this exact
	/// object name.
	/// </summary>
	private const			string			_requiredRigName	= "RIG_DualMech";

	/// <summary>
	/// Collects the selection (mech data, pool and location) and is selected before the level
	/// loader picks its default game.
	/// </summary>
	private					GameFlowEntry	_gameSetup			= new GameFlowEntry("FreePlay");

	/// <summary>
	/// Hero entries come from the JSON "Pools" array and enemy entries from "Locations"; both are
	/// filled in SetUpCharacterLists.
	/// </summary>
	private List<CharacterInfo>				_players			= new List<CharacterInfo> (), 
											_enemys				= new List<CharacterInfo> ();

	// Battle Mode Rankings UI
	public					GUIEd_Object[] allRankingGraphics;
	public					GUIEd_Object[] staticRankingGraphics;
	public					GUIEd_Object[] currentRankingIcons;
	public					GUIEd_Object[] rankingTimeLabels;
	/// <summary>
	/// Remembers the last applied state so EnableDisableSelectionButtons changes the buttons only
	/// on a transition, not every frame.
	/// </summary>
	private					bool		   _buttonsConsideredEnabled = true;
	public					GUIEd_Object[] arrowButtonRoots;
	public					GUIEd_Object[] arrowButtons;

	/// <summary>
	/// Plain record for one selectable character, copied field by field so each list entry is a
	/// separate object.
	/// </summary>
	private class CharacterInfo
	{
		internal bool		_unlocked;
		internal int		_displayPriority, _uniqueId, _cost;
		internal string		_charName, _charPrefabName, _loadData, _textIdForChar;

		internal CharacterInfo()
		{
			Reset();
		}

		/// <summary>
		/// Starts from defaults, then copies initFrom if it is not null; SetUpCharacterLists uses
		/// this to clone its reused scratch entry.
		/// </summary>
		internal CharacterInfo(ref CharacterInfo initFrom)
		{
			Reset();

			if ( initFrom != null )
			{
				Copy(ref initFrom);
			}
		}

		/// <summary>
		/// Defaults mark an unfilled entry: id -1, cost int.MaxValue and "INVALID" strings.
		/// </summary>
		internal void Reset()
		{
			_unlocked			= false;
			_displayPriority	= 0;
			_uniqueId			= -1;
			_cost				= int.MaxValue;
			_charName			= "INVALID";
			_charPrefabName		= "INVALID";
			_loadData			= "INVALID";
			_textIdForChar		= "INVALID";
		}

		/// <summary>
		/// A null source resets this entry instead of copying.
		/// </summary>
		internal void Copy(ref CharacterInfo from)
		{
			if ( from == null )
			{
				Reset();
				return;
			}

			_unlocked			= from._unlocked;
			_displayPriority	= from._displayPriority;
			_uniqueId			= from._uniqueId;
			_cost				= from._cost;
			_charName			= from._charName;
			_charPrefabName		= from._charPrefabName;
			_loadData			= from._loadData;
			_textIdForChar		= from._textIdForChar;
		}
	}

	/// <summary>
	/// Holds the three state graphics of one progress stud, found by name under the progress bar.
	/// </summary>
	internal class ProgressionStuds
	{
		internal				GUIEd_Object			_mission;
	
		internal				GUIEd_Object			_complete;
		internal				GUIEd_Object			_current;
		internal				GUIEd_Object			_incomplete;
	
		internal ProgressionStuds()
		{
			_complete			= null;
			_current			= null;
			_incomplete			= null;
		}
	
		/// <summary>
		/// index is one-based, so index 3 looks up "mission_3" and inside it "complete_3",
		/// "current_3" and "incomplete_3".
		/// </summary>
		internal ProgressionStuds(GUIEd_Object bar, int index)
		{
			_complete			= null;
			_current			= null;
			_incomplete			= null;
	
			Initialise(bar, index);
		}
	
		internal void Initialise(GUIEd_Object bar, int index)
		{
			_mission		= bar.GetGUIObject("mission_"+index.ToString());
	
			// If the mission child is missing, the three state objects stay null and
			// SetProgressBar skips them.
			if ( _mission != null )
			{
				_complete	= _mission.GetGUIObject("complete_" +index.ToString());
				_current	= _mission.GetGUIObject("current_"  +index.ToString());
				_incomplete	= _mission.GetGUIObject("incomplete_" +index.ToString());
			}
		}
	}

	private List<ProgressionStuds> 			_progressionStuds; 

	/// <summary>
	/// Rig whose rootPositions give the spawn points: slot 0 for the hero and slot 1 for the enemy.
	/// </summary>
	private GUI3DRig						_rig			= null;
	private GameObject						_currentMech	= null;
	private GameObject						_currentEnemy	= null;

	/// <summary>
	/// Reading heals an out-of-range index to 0 so callers can index _players directly whenever the
	/// list is non-empty.
	/// </summary>
	private int _pIndexPlayer
	{
		get
		{
			if ( _players == null || _players.Count == 0 )
			{
				_indexPlayer	= 0;
			}
			else if ( _indexPlayer < 0 || _indexPlayer >= _players.Count )
			{
				_indexPlayer	= 0;
			}
			return _indexPlayer;
		}
		set
		{
			// Writing wraps instead of clamping: with 5 heroes, writing 5 gives 0, and any
			// negative value gives 4.
			int oldIndex	= _indexPlayer;
			_indexPlayer	= value;
			
			if ( _players == null || _players.Count == 0 )
			{
				_indexPlayer	= 0;
			}
			else if ( _indexPlayer < 0 )
			{
				_indexPlayer	= _players.Count-1;	
			}
			else if ( _indexPlayer >= _players.Count )
			{
				_indexPlayer	= 0;
			}

			// Only a real change marks the hero dirty, so setting the same index does not respawn
			// the prefab.
			if ( oldIndex != _indexPlayer )
			{
				_playerDirty = true;
			}

			// In battle mode every write refreshes the medal times, including each step of the
			// walk in FindNearestValidCharacters.
			if ( _battleMode )
			{
				UpdatePrepareBattleModeRanking();
			}
		}
	}

	/// <summary>
	/// Same wrapping and dirty rules as _pIndexPlayer, applied to the enemy list.
	/// </summary>
	private int _pIndexEnemy
	{
		get
		{
			if ( _enemys == null || _enemys.Count == 0 )
			{
				_indexEnemy	= 0;
			}
			else if ( _indexEnemy < 0 || _indexEnemy >= _enemys.Count )
			{
				_indexEnemy	= 0;
			}
			return _indexEnemy;
		}
		set
		{
			int oldIndex	= _indexEnemy;
			_indexEnemy	= value;
			
			if ( _enemys == null || _enemys.Count == 0 )
			{
				_indexEnemy	= 0;
			}
			else if ( _indexEnemy < 0 )
			{
				_indexEnemy	= _enemys.Count-1;	
			}
			else if ( _indexEnemy >= _enemys.Count )
			{
				_indexEnemy	= 0;
			}

			if ( oldIndex != _indexEnemy )
			{
				_enemyDirty = true;
			}

			if ( _battleMode )
			{
				UpdatePrepareBattleModeRanking();
			}
		}
	}

	/// <summary>
	/// False only while the flow sits at "BattleMode_Message"; the index-changing methods and the
	/// button fade check it.
	/// </summary>
	public bool _pButtonsCanBePressed
	{
		get
		{
			if ( Facades<FlowFacade>.Instance.CurrentLocation == "BattleMode_Message" )
			{
				return false;
			}

			return true;
		}
	}

	protected override void Awake()
	{
		// The low-fidelity suffix must be added before anything checks the pool registration,
		// since UpdateBattleMode looks up the bundle by this name.
		if ( Facades<FidelityManager>.Instance != null &&
		     Facades<FidelityManager>.Instance.fidelity == Fidelity.Low )
		{
			poolBundleName += "_Low";
		}

		base.Awake ();

		screen.onScreenActivated = OnScreenActivated;
		// setup list of progression studs
		if ( _progressionStuds == null && _progressBar != null )
		{
			// Builds the studs once, and only when a progress bar is assigned; SetProgressBar
			// tolerates a null list.
			_progressionStuds = new List<ProgressionStuds> (_progMax);
			ProgressionStuds newStud	= null;
			for ( int index = 0; index < _progMax; index++ )
			{
				newStud = new ProgressionStuds (_progressBar, index+1);
				_progressionStuds.Add (newStud);
			}
			newStud	= null;
		}

		// set up stuff about the continue button
		_continueStoryButton._pVisible	= false;
		_continueStoryButton._pCost		= STORY_RESUME_COST;
		_continueStoryButton._pUniqueId	= -1;
		// A purchase raises the credit cap by one and follows the "Continue" link out of the
		// no-credit state.
		_continueStoryButton.onPurchaseCallback	= (int id)	=>	{
																	PointsAndUpgrades.Instance.creditCap++;
																	Facades<FlowFacade>.Instance.FollowLink("Continue");
																};
	}

	protected override void OnScreenActivated (JsonData locationData, string link, JsonData linkData)
	{
		// Runs before the base activation so unlock states and the stud index are current when
		// this method configures the screen.
		LookUpProgressData();

		base.OnScreenActivated (locationData, link, linkData);

		// Clearing these flags makes Update find the rig and rebuild from scratch after every
		// activation, and marking both sides dirty forces both prefabs to respawn.
		_isReadyToExitTransition 	= false;
		_hasUsableDataAndScene		= false;
		_changeToStoreOnUpdate		= false;
		_playerDirty			= true;
		_enemyDirty				= true;

		// Are we supposed to check if we should change to the marketing promo screen?
		if ( Facades<FlowFacade>.Instance != null )
		{
			// The shop request is read and cleared at once, so it acts on this activation only.
			_changeToStoreOnUpdate	= Facades<FlowFacade>.Instance.GetFlowCondition("ChangeToStoreWhenPoss");
			Facades<FlowFacade>.Instance.SetFlowCondition("ChangeToStoreWhenPoss",	false);
		}
		
		if ( Facades<FlowFacade>.Instance != null && 
		     Facades<FlowFacade>.Instance.GetFlowCondition("ChangeToValidCharsWhenPoss") )
		{
			FindNearestValidCharacters();

			Facades<FlowFacade>.Instance.SetFlowCondition("ChangeToValidCharsWhenPoss",	false);
		}

		// The same reselection can also be requested through the link data of the navigation.
		if ( linkData != null && linkData.TryGet ("ChangeToValidCharsWhenPoss") != null )
		{
			FindNearestValidCharacters();
		}

		// find out the screen mode (battle or story)
		JsonData screenMode	= locationData.TryGet ("FreePlayScreenMode");
		if ( screenMode == null )
		{
			Debug.LogWarning ("FreePlayScreen::OnScreenActivated - The freeplay screen should have a mode set");
			// Without a mode the method stops here, so _battleMode keeps its value from the last
			// activation and the panels are not reconfigured.
			return;
		}
		// Any value other than "battle", including "story", selects story mode.
		switch ( (string) screenMode )
		{
			case "battle":
				_battleMode	= true;
				break;
			case "story":
			default:
				_battleMode	= false;
				break;
		}

		// set up progress bar graphics
		SetProgressBar();

		if ( _battleMode )
		{
			ConfigureForBattle();

			UpdatePrepareBattleModeRanking();
		}
		else
		{
			// Leaves the no-credit location as soon as credits are above zero; UpdateStoryMode
			// repeats this check every frame.
			if(PointsAndUpgrades.Instance.credits != 0 && Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.CurrentLocation == "StoryMode_NoCredit")
			{
				Facades<FlowFacade>.Instance.FollowLink ("NowHaveCredits");
			}
			ConfigureForStory();
		}

		UpdateCharacterValidity();
	}

	/// <summary>
	/// Fades the arrow buttons to 20% alpha and turns off input on their roots while selection is
	/// blocked, and restores full alpha and input once it is allowed again.
	/// </summary>
	private void EnableDisableSelectionButtons()
	{
		// If I can't press the buttons anymore we have to disable them
		if (!_pButtonsCanBePressed && _buttonsConsideredEnabled) {
			// disable the button roots
			for (int i = 0; i < arrowButtonRoots.Length; ++i) {
				arrowButtonRoots[i].isInteractive = false;
			}
			// change play/duel button alpha and reload them!
			for (int i = 0; i < arrowButtons.Length; ++i) {
				arrowButtons[i].uniformColor = new Color(1,1,1,0.2f);
				arrowButtons[i].Refresh(true);
			}
			_buttonsConsideredEnabled = false;
		}
		// If I can, we need to enable them again.
		else if (_pButtonsCanBePressed && !_buttonsConsideredEnabled) {
			// enable the roots
			for (int i = 0; i < arrowButtonRoots.Length; ++i) {
				arrowButtonRoots[i].isInteractive = true;
			}
			// change play/duel button alpha and reload them!
			for (int i = 0; i < arrowButtons.Length; ++i) {
				arrowButtons[i].uniformColor = new Color(1,1,1,1);
				arrowButtons[i].Refresh(true);
			}
			_buttonsConsideredEnabled = true;
		}
	}

	/// <summary>
	/// Called once the battle scene is usable: resets both indices, shows the medal table, then
	/// moves to the highest-priority unlocked characters.
	/// </summary>
	private void InitialPrepareBattleModeForRanking()
	{
		_pIndexPlayer = 0;
		_pIndexEnemy = 0;

		int count	= staticRankingGraphics.Length;
		for ( int i = 0; i < count; i++ )
		{
			staticRankingGraphics[i].SetVisible(true);
			staticRankingGraphics[i].Refresh(true);
		}
		
		count	= rankingTimeLabels.Length;
		for ( int i = 0; i < count; i++ )
		{
			rankingTimeLabels[i].SetVisible(true);
			rankingTimeLabels[i].Refresh(true);
		}

		// Select closest characters that are unlocked
		FindNearestValidCharacters();
	}

	private void HideAllBattleModeRankingGraphics()
	{
		int count	= allRankingGraphics.Length;
		for ( int i = 0; i < count; i++ )
		{
			allRankingGraphics[i].SetVisible(false);
			allRankingGraphics[i].Refresh(true);
		}
	}

	/// <summary>
	/// Gets the medal times for the current hero and enemy pair and shows them as mm:ss, then
	/// lights the single icon for the best medal already earned.
	/// </summary>
	private void UpdatePrepareBattleModeRanking()
	{
		// If the ranking System doesn't exist, don't attempt setting anything
		if (Facades<BattleModeRankingSystem>.Instance == null)
		{
			return;
		}

		// check enemy and player index validity.
		if ( _enemys == null )
		{
			Debug.LogError("Enemies do not exist");
			return;
		}
		if( _players == null )
		{
			Debug.LogError("Players do not exist");
			return;
		}
		// The index getters keep the index below Count, so these checks mainly catch empty lists.
		if ( _pIndexEnemy >= _enemys.Count )
		{
			Debug.LogError("Enemy Index greater than Enemy count (" + _pIndexEnemy + " >= " + _enemys.Count + ")");
			return;
		}
		if ( _pIndexPlayer >= _players.Count )
		{
			Debug.LogError("Player Index greater than Enemy count (" + _pIndexPlayer + " >= " + _players.Count + ")");
			return;
		}

		// Determine characters
		string enemyName 	= _enemys[_pIndexEnemy]._charName;
		string playerName 	= _players[_pIndexPlayer]._charName;

		BattleModeRankingSystem rankingSystem = Facades<BattleModeRankingSystem>.Instance;
		// PrepareNewMatch must run first, since _pCurrentMatchup is read right after it.
		rankingSystem.PrepareNewMatch(playerName, enemyName);

		// Retrieve relavent data
		BattleModeRankingSystem.MatchupData matchup = rankingSystem._pCurrentMatchup;
		TimeSpan bronzeReward = TimeSpan.FromSeconds(matchup.bronzeTime);
		TimeSpan silverReward = TimeSpan.FromSeconds(matchup.silverTime);
		TimeSpan goldReward = TimeSpan.FromSeconds(matchup.goldTime);
		// The Minutes and Seconds parts are used, e.g. 95 seconds gives "01:35".
		string strBronze = string.Format("{0:D2}:{1:D2}", bronzeReward.Minutes, bronzeReward.Seconds);
		string strSilver = string.Format("{0:D2}:{1:D2}", silverReward.Minutes, silverReward.Seconds);
		string strGold = string.Format("{0:D2}:{1:D2}", goldReward.Minutes, goldReward.Seconds);

		// Table of rewards reward times
		ScreenBase.setTextOnObject(rankingTimeLabels[0], strBronze);
		ScreenBase.setTextOnObject(rankingTimeLabels[1], strSilver);
		ScreenBase.setTextOnObject(rankingTimeLabels[2], strGold);
		
		// Current ranking based on current best time
		float bestTime = matchup._pCurrentBestTime;
		// A best time of exactly zero counts as never played, so no medal icon is shown.
		bool wasNeverPlayed = bestTime == 0.0f;
		// Lower times are better, so gold is tested first: with gold 60, silver 90, bronze 120 and
		// a best of 75, only the silver icon shows.
		if(bestTime <= matchup.goldTime && !wasNeverPlayed)
		{
			currentRankingIcons[0].SetVisible(false);
			currentRankingIcons[1].SetVisible(false);
			currentRankingIcons[2].SetVisible(true);
		}
		else if(bestTime <= matchup.silverTime && !wasNeverPlayed)
		{
			currentRankingIcons[0].SetVisible(false);
			currentRankingIcons[1].SetVisible(true);
			currentRankingIcons[2].SetVisible(false);
		}
		else if(bestTime <= matchup.bronzeTime && !wasNeverPlayed)
		{
			currentRankingIcons[0].SetVisible(true);
			currentRankingIcons[1].SetVisible(false);
			currentRankingIcons[2].SetVisible(false);
		}
		else
		{
			currentRankingIcons[0].SetVisible(false);
			currentRankingIcons[1].SetVisible(false);
			currentRankingIcons[2].SetVisible(false);
		}
	
		// The icons are refreshed after all three are set so the change in visibility is drawn.
		currentRankingIcons[0].Refresh(true);
		currentRankingIcons[1].Refresh(true);
		currentRankingIcons[2].Refresh(true);
	}

	/// <summary>
	/// Reselects unlocked characters each time the component is enabled; with fewer than two
	/// entries in a list, that list is left alone.
	/// </summary>
	private void OnEnable()
	{
		// Find the nearest valid character for the screen
		FindNearestValidCharacters();
	}

	private void Update()
	{
		EnableDisableSelectionButtons();

		// The mode update runs first because it sets _hasUsableDataAndScene and the dirty flags
		// that the prefab rebuild below depends on.
		if ( _battleMode )
		{
			UpdateBattleMode();
		}
		else
		{
			UpdateStoryMode();		
		}

		bool setup				= false;
		// setup becomes true whenever a dirty side has a non-empty list, whether or not the prefab
		// call gets as far as spawning.
		if ( _playerDirty && _players != null && _players.Count > 0 )
		{
			SetMechPrefab();
			setup = true;
		}

		if ( _enemyDirty && _enemys != null && _enemys.Count > 0 )
		{
			SetEnemyPrefab();
			setup = true;
		}

		if ( _battleMode && setup )
		{
			// In battle mode the selection is pushed to the loader, which gets the chosen location
			// plus "_DefaultGame".
			_gameSetup.Select();
			LevelLoader.Instance.SelectGame(_gameSetup.location + "_DefaultGame");
		}

		if ( _changeToStoreOnUpdate )
		{
			// Cleared before the check, so the shop jump is tried once even if nothing is left to
			// buy.
			_changeToStoreOnUpdate = false;
			
			// if there's stuff to purchase, head to the marketing promo screen
			if(NewShopScreen.isAnythingLeftToPurchase)
			{
				Facades<FlowFacade>.Instance.FollowGlobalLink ("NewShopScreen");
			}			
		}
		return;

	}

	private void UpdateBattleMode()
	{
		// On the first visit to the battle location the message screen is shown first, and this
		// frame does nothing more.
		if ( GameFlow.Instance != null && 
		     Facades<FlowFacade>.Instance != null && 
		     GameFlow.Instance._firstVisitToBattleMode &&
		     Facades<FlowFacade>.Instance.CurrentLocation == "BattleMode" )
		{
			GameFlow.Instance._firstVisitToBattleMode = false;
			
			// show the battle mode message first
			if ( Facades<FlowFacade>.Instance != null )
			{
				Facades<FlowFacade>.Instance.FollowLink ("BattleMode_Message");
				return;
			}
		}
	
		if ( !_hasUsableDataAndScene )
		{
			// check if it's our scene
			if ( GUI3DRig._pInstance != null && 
			     GUI3DRig._pInstance.gameObject.name == _requiredRigName && 
			     ObjectPool._pInstance.IsBundleRegistered(poolBundleName) )
			{
				// show the screen transition
				_isReadyToExitTransition	= true;

				// setup characters
				_rig					= GUI3DRig._pInstance;
				// The scene counts as usable only when the character lists load; the dirty flags
				// follow it, so prefabs are built on the same frame.
				_hasUsableDataAndScene	= SetUpCharacterLists();
				_playerDirty			= _hasUsableDataAndScene;
				_enemyDirty				= _hasUsableDataAndScene;

				if ( _hasUsableDataAndScene )
				{
					InitialPrepareBattleModeForRanking();
				}
			}
		}
		else
		{
			// check if it's our scene and that level loading is done
			if ( GUI3DRig._pInstance == null || 
			     !ObjectPool._pInstance.IsBundleRegistered(poolBundleName) ||
			     LevelLoader.Instance == null ||
			     !LevelLoader.Instance._hasBeenLoaded ||
			     _rig == null ||
			     GUI3DRig._pInstance.gameObject.name != _requiredRigName )
			{
				// Losing the rig, the pool bundle or the loaded level drops back to waiting, and
				// the next good frame sets everything up again.
				_rig					= null;
				_hasUsableDataAndScene	= false;
			}
			else
			{
				// While the scene stays usable, the owned flag is re-published every frame.
				UpdateCharacterValidity();
			}
		}
	}

	private void UpdateStoryMode()
	{
		if(PointsAndUpgrades.Instance.credits != 0 && Facades<FlowFacade>.Instance != null && Facades<FlowFacade>.Instance.CurrentLocation == "StoryMode_NoCredit")
		{
			Facades<FlowFacade>.Instance.FollowLink ("NowHaveCredits");
		}

		if ( !_hasUsableDataAndScene )
		{
			// check if it's our scene
			if ( GUI3DRig._pInstance != null && 
			     GUI3DRig._pInstance.gameObject.name == _requiredRigName )
			{
				// show the screen transition
				_isReadyToExitTransition	= true;

				// setup characters
				_rig					= GUI3DRig._pInstance;
				
				// Story mode also needs SetCurrentGameCharacters to succeed, so both prefabs match
				// the current game before the screen counts as usable.
				if ( SetUpCharacterLists() )
				{
					_hasUsableDataAndScene	= SetCurrentGameCharacters();
					_playerDirty			= _hasUsableDataAndScene;
					_enemyDirty				= _hasUsableDataAndScene;

					if ( _hasUsableDataAndScene )
					{
						HideAllBattleModeRankingGraphics();
					}
				}
			}
		}
		else
		{
			// check if it's still our scene
			if ( GUI3DRig._pInstance == null || 
			     GUI3DRig._pInstance.gameObject.name != _requiredRigName )
			{
				// destroy character prefabs
				_rig					= null;
				// The rig reference is already null here, so DestroyCharacters(false) removes only
				// the two character prefabs.
				_hasUsableDataAndScene	= false;
				DestroyCharacters(false);
			}
			else
			{
				if ( _changeToStoreOnUpdate )
				{
					// Once the story scene is usable this clears any pending shop request, and
					// Update runs its shop check after this, so the jump can only happen on frames
					// before that point.
					_changeToStoreOnUpdate = false;
				}
			}
		}
	}

	/// <summary>
	/// Publishes whether both shown characters are owned; if either buy button is not assigned, the
	/// condition is simply true.
	/// </summary>
	private void UpdateCharacterValidity()
	{
		bool status	= true;
		if ( _buyHeroBtn != null && _buyBossBtn != null )
		{
			status	= _buyHeroBtn._pOwned && _buyBossBtn._pOwned;
		}

		if ( Facades<FlowFacade>.Instance != null )
		{
			Facades<FlowFacade>.Instance.SetFlowCondition (_flowConditionOwned, status);
		}
	}

	/// <summary>
	/// For each list with more than one entry, steps down from the current index with wrapping,
	/// visiting Count+1 slots, and keeps the unlocked entry with the highest display priority.
	/// </summary>
	private void FindNearestValidCharacters()
	{
		// If the PointsAndUpgrades system doesn't exist, don't worry about it
		if(PointsAndUpgrades.Instance == null) { return; }

		// Select the unlocked player with the highest display priority
		if (_players != null && _players.Count > 1) {

			// walk down through the list, wrapping around
			int max 				= -1;
			int index				= _pIndexPlayer;
			// With 3 heroes and a start index of 1 the walk visits 1, 0, 2 and 1; the strict
			// comparison keeps the first one met when priorities are equal.
			for(int i=0; i<=_players.Count; ++i){

				if ( _players[_pIndexPlayer] == null )
				{
					continue;
				}

				if ( PointsAndUpgrades.Instance.IsCharacterUnlocked(_players[_pIndexPlayer]._uniqueId) &&
				     _players[_pIndexPlayer]._displayPriority > max )
				{
					index = _pIndexPlayer;
					max = _players[_pIndexPlayer]._displayPriority;
				}
				
				// decrement the index
				_pIndexPlayer--;
			}
			// The last write puts the index back on the best match, or on the start index if none
			// is unlocked; the property marks the hero dirty if this differs from where the walk
			// ended.
			_pIndexPlayer = index;
		}
		// Select the unlocked enemy with the highest display priority
		if ( _enemys != null && _enemys.Count > 1 ) {
			// walk down through the list, wrapping around
			int max 				= -1;
			int index				= _pIndexEnemy;
			for(int i=0; i<=_enemys.Count; ++i){

				if ( _enemys[_pIndexEnemy] == null )
				{
					continue;
				}

				if ( PointsAndUpgrades.Instance.IsCharacterUnlocked(_enemys[_pIndexEnemy]._uniqueId) &&
				     _enemys[_pIndexEnemy]._displayPriority > max )
				{
					index = _pIndexEnemy;
					max = _enemys[_pIndexEnemy]._displayPriority;
				}
				
				// decrement the index
				_pIndexEnemy--;
			}
			_pIndexEnemy = index;
		}
	}

	/// <summary>
	/// Disabling also destroys the rig itself, which the story-mode scene loss does not do.
	/// </summary>
	private void OnDisable()
	{
		DestroyCharacters(true);
	}

	private void DestroyCharacters(bool includingRig = true)
	{
		DestroyPlayer();
		DestroyEnemy();
		
		// Destroy the rig in the scene too
		if ( includingRig && _rig != null )
		{
			Destroy (_rig.gameObject);
			_rig = null;
		}
	}

	/// <summary>
	/// Replaces any current hero with a pooled instance of the selected prefab at rig slot 0;
	/// returns false if the pool gives nothing back.
	/// </summary>
	private bool CreatePlayer()
	{
		if ( _currentMech != null )
		{
			DestroyPlayer();
		}
		
		// Instantiate the prefab
		_currentMech		= ObjectPool.Instantiate(_players[_pIndexPlayer]._charPrefabName, _rig.rootPositions[0].transform.position, _rig.rootPositions[0].transform.rotation);
		
		return _currentMech != null;
	}

	private void DestroyPlayer()
	{
		if ( _currentMech != null )
		{
			ObjectPool.DestroyObject(_currentMech);
			_currentMech = null;
		}
	}

	/// <summary>
	/// Same as CreatePlayer for the enemy, using rig slot 1.
	/// </summary>
	private bool CreateEnemy()
	{
		if ( _currentEnemy != null )
		{
			DestroyEnemy();
		}
		
		// Instantiate the prefab
		_currentEnemy		= ObjectPool.Instantiate(_enemys[_pIndexEnemy]._charPrefabName, _rig.rootPositions[1].transform.position, _rig.rootPositions[1].transform.rotation);
	
		return _currentEnemy != null;
	}

	private void DestroyEnemy()
	{
		if ( _currentEnemy != null )
		{
			ObjectPool.DestroyObject(_currentEnemy);
			_currentEnemy = null;
		}
	}

	/// <summary>
	/// Battle layout: both panels, nametags and the random button are shown, the "New" labels and
	/// the continue panel are hidden, and the battle centre symbol appears only when no continue
	/// panel is showing.
	/// </summary>
	private void ConfigureForBattle()
	{
		if (_heroPanel != null)
			_heroPanel.visible	= true;
		if (_villainPanel != null)
			_villainPanel.visible = true;
	
		// nametags
		if ( _playerNameObj != null )
		{
			_playerNameObj.visible				= true;
		}
		if ( _enemyNameObj != null )
		{
			_enemyNameObj.visible				= true;
		}

		// Buttons
		if ( _randomButton != null )
		{
			_randomButton.visible				= true;
		}
		if (_newLabelHero != null)
			_newLabelHero.visible 				= false;
		if (_newLabelBoss != null)
			_newLabelBoss.visible 				= false;
		if ( _buyHeroBtn != null )
		{
			_buyHeroBtn._pInUse					= true;
			// Random.Range with ints excludes the upper bound, so this gives 5 to 115 in steps of
			// 5 until SetMechPrefab writes the hero's real price.
			_buyHeroBtn._pCost					= UnityEngine.Random.Range(1,24) * 5;
		}
		if ( _buyBossBtn != null )
		{
			_buyBossBtn._pInUse					= true;
			_buyBossBtn._pCost					= UnityEngine.Random.Range(1,24) * 5;
		}

		// Continue button
		if (_continueStoryPanel != null)
			_continueStoryPanel.visible			= false;
		if ( _continueStoryButton != null )
		{
			_continueStoryButton._pVisible		= false;
		}

		// miscellaneous
		if(_centreSymbolStory != null)
			_centreSymbolStory.visible			= false;
		if(_centreSymbolBattle != null)
			_centreSymbolBattle.visible			= _continueStoryPanel == null || !_continueStoryPanel.visible;
	}
	
	/// <summary>
	/// Story layout: the nametags show the current game's machine and boss, buying is turned off,
	/// and the continue panel appears only at zero credits, in place of the story centre symbol.
	/// </summary>
	private void ConfigureForStory()
	{
		if (_heroPanel != null)
			_heroPanel.visible	= false;
		if (_villainPanel != null)
			_villainPanel.visible = false;

		// nametags
		if ( _playerNameObj != null )
		{
			_playerNameObj.visible				= true;
			_playerNameObj.textid				= GameFlow.Instance.currentGame.machine;
		}
		if ( _enemyNameObj != null )
		{
			_enemyNameObj.visible				= true;
			_enemyNameObj.textid				= GameFlow.Instance.currentGame.boss;
		}

		// Buttons
		if ( _randomButton != null )
		{
			_randomButton.visible				= false;
		}
		if ( _buyHeroBtn != null )
		{
			_buyHeroBtn._pInUse					= false;
		}
		if ( _buyBossBtn != null )
		{
			_buyBossBtn._pInUse					= false;
		}

		// Continue button
		if ( _continueStoryPanel != null )
		{
			_continueStoryPanel.visible = PointsAndUpgrades.Instance.credits == 0;
			if ( _continueStoryButton != null )
			{
				_continueStoryButton._pVisible		= _continueStoryPanel.visible;
			}
		}

		// miscellaneous
		if(_centreSymbolStory != null)
			_centreSymbolStory.visible			= !_continueStoryPanel.visible;
		if(_centreSymbolBattle != null)
			_centreSymbolBattle.visible			= false;
	}

	/// <summary>
	/// Battle mode hides the bar; story mode shows it and sets each stud from _progIndex.
	/// </summary>
	private void SetProgressBar()
	{
		if ( _battleMode )
		{
			if ( _progressBar != null )
			{
				_progressBar.visible				= false;
			}
			return;
		}
		
		if ( _progressBar != null )
		{
			_progressBar.visible				= true;
		}

		if ( _progressionStuds == null )
		{
			return;
		}
		if ( _progressionStuds.Count == 0 )
		{
			return;
		}
		
		for ( int i = 0; i < _progressionStuds.Count; i++ )
		{
			if ( _progressionStuds == null )
			{
				continue;
			}

			if ( _progressionStuds[i]._complete != null )
			{
				// With _progIndex 2, studs 0 and 1 show complete, stud 2 shows current and studs 3
				// to 8 show incomplete.
				_progressionStuds[i]._complete.visible		= i < _progIndex;
			}
			if ( _progressionStuds[i]._current != null )
			{
				_progressionStuds[i]._current.visible		= i == _progIndex;
			}
			if ( _progressionStuds[i]._incomplete != null )
			{
				_progressionStuds[i]._incomplete.visible	= i > _progIndex;
			}
		}
	}

	/// <summary>
	/// Does nothing until the hero is dirty and the scene is usable, then spawns and lights the
	/// hero and pushes its name, price and load data to the UI and the game setup.
	/// </summary>
	private void SetMechPrefab()
	{
		if ( !_playerDirty )
		{
			// not dirty - don't bother updating the player
			return;
		}
		if ( !_hasUsableDataAndScene )
		{
			// don't have the needed data yet
			return;
		}
		// The flag is cleared before spawning, so a failed spawn is not retried every frame; the
		// next index change or activation retries.
		_playerDirty					= false;

		// Setup the instance of selected player
		if ( !CreatePlayer( ) )
		{
			return;
		}
		
		// light it up now
		LightCharacter(_currentMech);

		// Name tag and blurb
		if ( _playerNameObj != null )
		{
			_playerNameObj.textid							= _players[_pIndexPlayer]._textIdForChar;
		}

		// buynowbutton
		if ( _buyHeroBtn != null )
		{
			_buyHeroBtn._pUniqueId							= _players[_pIndexPlayer]._uniqueId;
			_buyHeroBtn._pCost								= _players[_pIndexPlayer]._cost;
		}

		// set game for Play button
		_gameSetup.miniRobot								= _players[_pIndexPlayer]._loadData;
		_gameSetup.pool										= _players[_pIndexPlayer]._charName;

		// Label
		_playerNumberLabel.textid							= (_pIndexPlayer+1).ToString()+"/"+_players.Count.ToString();
		
		UpdateCharacterValidity();
	}

	/// <summary>
	/// Enemy counterpart of SetMechPrefab; it also sets the game location and level name from the
	/// entry's load data.
	/// </summary>
	private void SetEnemyPrefab()
	{
		if ( !_enemyDirty )
		{
			// not dirty - don't bother updating the enemy
			return;
		}
		if ( !_hasUsableDataAndScene )
		{
			// don't have the needed data yet
			return;
		}
		
		_enemyDirty						    = false;

		// Setup the instance of selected enemy
		if ( !CreateEnemy( ) )
		{
			return;
		}

		if( _currentEnemy )
		{
			// Turns on the first child whose name starts with "menuDiorama_", so only one diorama
			// shows.
			foreach(Transform child in _currentEnemy.transform)
			{
				if( child.gameObject.name.StartsWith("menuDiorama_") )
				{
					child.gameObject.SetActive(true);
					break;
				}	
			}
		}

		// Light it up now
		LightCharacter(_currentEnemy);

		// Name tag and blurb

		if ( _enemyNameObj != null )
		{
			_enemyNameObj.textid							= _enemys[_pIndexEnemy]._textIdForChar;
		}

		// buy now button
		if ( _buyBossBtn )
		{
			_buyBossBtn._pUniqueId							= _enemys[_pIndexEnemy]._uniqueId;
			_buyBossBtn._pCost								= _enemys[_pIndexEnemy]._cost;
		}

		// set game for Play button
		_gameSetup.location									= _enemys[_pIndexEnemy]._loadData;
		if ( _levelName != null )
		{
			_levelName.textid								= LevelLoader.Instance.GetLocationStringId (_enemys[_pIndexEnemy]._loadData);
		}

		// Label
		_villainNumberLabel.textid							= (_pIndexEnemy+1).ToString()+"/"+_enemys.Count.ToString();
		
		UpdateCharacterValidity();
	}

	/// <summary>
	/// The four stepping methods rely on the index setters for wrapping, dirty flags and ranking
	/// refresh.
	/// </summary>
	private void IncrementEnemy()
	{
		if ( !_pButtonsCanBePressed )
		{
			return;
		}
		_pIndexEnemy++;
	}
	private void DecrementEnemy()
	{
		if ( !_pButtonsCanBePressed )
		{
			return;
		}
		_pIndexEnemy--;
	}

	private void IncrementPlayer()
	{
		if ( !_pButtonsCanBePressed )
		{
			return;
		}
		_pIndexPlayer++;
	}
	private void DecrementPlayer()
	{
		if ( !_pButtonsCanBePressed )
		{
			return;
		}
		_pIndexPlayer--;
	}

	/// <summary>
	/// Points both indices at the current game's characters: a hero whose load data equals
	/// currentGame.pool and an enemy whose load data equals currentGame.location.
	/// </summary>
	private bool SetCurrentGameCharacters()
	{
		if ( !_listsSetUp )
		{
			// init sequence failed
			return false;
		}

		if ( _players == null )
		{
			// no players found
			return false;
		}
		if ( _enemys == null )
		{
			// no enemies found
			return false;
		}

		for ( int index = 0; index < _players.Count; index++ )
		{
			if ( _players[index] == null )
			{
				continue;
			}

			// If nothing matches, the index keeps its old value and the method still returns true.
			if (_players[index]._loadData == GameFlow.Instance.currentGame.pool)
			{
				_pIndexPlayer	= index;
				break;
			}

		}
		for ( int index = 0; index < _enemys.Count; index++ )
		{
			if ( _enemys[index] == null )
			{
				continue;
			}

			if (_enemys[index]._loadData == GameFlow.Instance.currentGame.location)
			{
				_pIndexEnemy = index;
				break;
			}

		}

		// set up completed
		return true;
	}

	/// <summary>
	/// Parses the "levels" JSON into the enemy list (from "Locations") and the hero list (from
	/// "Pools"); returns false and leaves _listsSetUp false if the loader, its data or either array
	/// is missing, so the next frame tries again.
	/// </summary>
	private bool SetUpCharacterLists()
	{
		Debug.Log ("<color=#FFA319>SetUpCharacterLists()</color>");
		// only populate the list if it is empty
		if ( _listsSetUp )
		{
			return true;
		}
		
		// does it exist?
		if ( LevelLoader.Instance == null )
		{
			return false;
		}
		if ( !LevelLoader.Instance._hasBeenLoaded )
		{
			return false;
		}

		// does the level data exist?
		JsonData data			= JsonLoader.data ("levels");
		if ( data == null )
		{
			return false;
		}

		// Both lists are cleared first, so a retry after an earlier partial run starts empty.
		_enemys.Clear ();
		_players.Clear ();

		// One scratch entry is reset for each JSON item and cloned on add, so the lists never
		// share objects.
		CharacterInfo newEntry	= new CharacterInfo ();

		// set up the locations list
		JsonData lists			= data["Locations"];
		if ( lists == null )
		{
			return false;
		}
		if ( lists.Count > 0 )
		{
			for ( int index = 0; index < lists.Count; index++ )
			{
				if ( lists[index] == null )
				{
					continue;
				}
				newEntry.Reset ();

				// An enemy is named after its location's boss; a boss already in the list is
				// skipped, and so is any entry whose prefab name contains "INVALID".
				newEntry._displayPriority	= (int) lists[index]["displayPriority"];

				// - character name
				newEntry._charName			= (string) lists[index]["boss"];
				
				// - machine name
				newEntry._charPrefabName	= (_prefabPrefix + newEntry._charName);
				
				// check for duplicates
				if ( HaveEntryForEnemy(ref newEntry._charName) )
				{
					continue;
				}
				
				// check for invalid
				if ( newEntry._charPrefabName.Contains ("INVALID") )
				{
					continue;
				}
				
				// - load game data name
				newEntry._loadData	= (string) lists[index]["name"];
				
				// - name of nametag
				newEntry._textIdForChar	= "NAME_" + newEntry._charName;
				// The whole text id is upper-cased, e.g. boss "Rex" gives "NAME_REX".
				newEntry._textIdForChar	= newEntry._textIdForChar.ToUpper();
				
				// ownership & cost if PointsAndUpgrades exists
				if ( PointsAndUpgrades.Instance != null )
				{
					newEntry._uniqueId	= PointsAndUpgrades.Instance.GetCharacterUniqueIdFromName(newEntry._charName);
                    // Characters not valid for public use are left out of the list altogether.
                    if(!PointsAndUpgrades.Instance.IsCharacterValidForPublicUse(newEntry._uniqueId))
                    {
                        continue;
                    }
					// Without PointsAndUpgrades, the entry keeps id -1, cost int.MaxValue and
					// locked.
					newEntry._cost 		= PointsAndUpgrades.Instance.GetCharacterPrice(newEntry._uniqueId);
					newEntry._unlocked	= PointsAndUpgrades.Instance.IsCharacterUnlocked(newEntry._uniqueId);
				}
				
				// add the entry to the list
				CharacterInfo entryCopy	= new CharacterInfo (ref newEntry);
				_enemys.Add (entryCopy);
			}
		}

		lists					= data["Pools"];
		if ( lists == null )
		{
			return false;
		}
		if ( lists.Count > 0 )
		{
			for ( int index = 0; index < lists.Count; index++ )
			{
				if ( lists[index] == null )
				{
					continue;
				}
				newEntry.Reset ();
				
				newEntry._displayPriority	= (int) lists[index]["displayPriority"];

				// - character name
				newEntry._charName			= (string) lists[index]["character"];
			
				// - machine name
				newEntry._charPrefabName	= (_prefabPrefix + (string) lists[index]["mech"]);

				// - load game data name
				newEntry._loadData			= (string) lists[index]["name"];
				// Drops the leading five characters of "Pool_", so "Pool_Alpha" gives "Alpha";
				// SetCurrentGameCharacters compares this trimmed value with currentGame.pool.
				newEntry._loadData			= newEntry._loadData.Substring (("Pool_").Length);
				
				// - name of nametag
				newEntry._textIdForChar		= "NAME_" + newEntry._charName.ToUpper ();

				// ownership & cost if PointsAndUpgrades exists
				if ( PointsAndUpgrades.Instance != null )
				{
					newEntry._uniqueId	= PointsAndUpgrades.Instance.GetCharacterUniqueIdFromName(newEntry._charName);
					if(!PointsAndUpgrades.Instance.IsCharacterValidForPublicUse(newEntry._uniqueId))
					{
						continue;
					}
					newEntry._cost 		= PointsAndUpgrades.Instance.GetCharacterPrice(newEntry._uniqueId);
					newEntry._unlocked	= PointsAndUpgrades.Instance.IsCharacterUnlocked(newEntry._uniqueId);
				}
				
				// add the entry to the list
				CharacterInfo entryCopy	= new CharacterInfo (ref newEntry);
				_players.Add (entryCopy);
			}
		}

		_listsSetUp		= true;
		newEntry		= null;

		return true;
	}

	/// <summary>
	/// Linear search by boss name, used to skip bosses that appear at more than one location.
	/// </summary>
	private bool HaveEntryForEnemy(ref string enemyName)
	{
		if ( _enemys == null )
		{
			return false;
		}
		if ( _enemys.Count == 0 )
		{
			return false;
		}

		for ( int index = 0; index < _enemys.Count; index++ )
		{
			if ( _enemys[index] == null )
			{
				continue;
			}

			if ( _enemys[index]._charName == enemyName )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the stud index and refreshes unlock states; an entry already unlocked is never looked
	/// up again.
	/// </summary>
	private void LookUpProgressData()
	{
		if ( GameFlow.Instance == null )
		{
			return;
		}

		// currentGameIndex is one-based here: game 1 maps to stud 0, and values above 9 stay at
		// stud 8.
		_progIndex			= Mathf.Clamp(GameFlow.Instance.currentGameIndex-1, 0, (_progMax-1));
		
		if ( _enemys != null && _enemys.Count > 0 )
		{
			for ( int index = 0; index < _enemys.Count; index++ )
			{
				if ( _enemys[index] == null )
				{
					continue;
				}

				if ( _enemys[index]._unlocked )
				{
					continue;
				}
				
				_enemys[index]._unlocked	= PointsAndUpgrades.Instance.IsCharacterUnlocked(_enemys[index]._uniqueId);
			}
		}
		if ( _players != null && _players.Count > 0 )
		{
			for ( int index = 0; index < _players.Count; index++ )
			{
				if ( _players[index] == null )
				{
					continue;
				}
				
				if ( _players[index]._unlocked )
				{
					continue;
				}
				
				_players[index]._unlocked	= PointsAndUpgrades.Instance.IsCharacterUnlocked(_players[index]._uniqueId);
			}
		}
	}
}
