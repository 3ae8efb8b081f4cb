using UnityEngine;
using System.Collections.Generic;
using Pooling;
using System;

public class StorymodeScreen : MechScreenBase3D
{
  #region Nested types

  private class CharacterInfo
  {
    #region Members

    internal int _uniqueId;
    internal int _cost;

    internal string _charName;
    internal string _charPrefabName;
    internal string _loadData;

    internal string _textIdForChar;

    #endregion

    #region Lifetime

    internal CharacterInfo()
    {
      Reset();
    }

    internal CharacterInfo(ref CharacterInfo initFrom)
    {
      Reset();

      if(initFrom != null)
      {
        Copy(ref initFrom);
      }
    }

    #endregion

    #region Funcs

    internal void Reset()
    {
      _uniqueId = -1;
      // int.MaxValue marks the cost as unknown until the price lookup sets it.
      _cost = int.MaxValue;
      _charName = "INVALID";
      _charPrefabName = "INVALID";
      _loadData = "INVALID";
      _textIdForChar = "INVALID";
    }

    internal void Copy(ref CharacterInfo from)
    {
      // A null source resets the fields rather than keeping the old values.
      if(from == null)
      {
        Reset();
        return;
      }

      _uniqueId = from._uniqueId;
      _cost = from._cost;
      _charName = from._charName;
      _charPrefabName = from._charPrefabName;
      _loadData = from._loadData;
      _textIdForChar = from._textIdForChar;
    }

    #endregion
  }

  // nested
  internal class ProgressionStuds
  {
    #region Members

    internal GUIEd_Object _mission;

    internal GUIEd_Object _complete;
    internal GUIEd_Object _current;
    internal GUIEd_Object _incomplete;

    #endregion

    #region Lifetime

    internal ProgressionStuds()
    {
      _complete = null;
      _current = null;
      _incomplete = null;
    }

    internal ProgressionStuds(GUIEd_Object bar, int index)
    {
      _complete = null;
      _current = null;
      _incomplete = null;
      Initialise(bar, index);
    }

    #endregion

    #region Funcs

    internal void Initialise(GUIEd_Object bar, int index)
    {
      // If mission_N is missing, the three stud references stay null and SetProgressBar skips
      // them.
      _mission = bar.GetGUIObject("mission_" + index);
      if(_mission != null)
      {
        _complete = _mission.GetGUIObject("complete_" + index);
        _current = _mission.GetGUIObject("current_" + index);
        _incomplete = _mission.GetGUIObject("incomplete_" + index);
      }
    }

    #endregion
  }

  #endregion

  #region Const - helper system lookup data

  // max number of missions to display progression for
  private const int _progMax = 9;
  // helper system lookup key for pad character prefab name
  private const string _prefabPrefix = "Menu_",
  // helper system lookup key for required pool prefab for the Storymode Screen
                       _requiredRigName = "RIG_PurchaseMech",
  // namespace under which all Storymode Screen localisation data is kept. Useful
  // if the screen is renamed or text tweaked
                       _localisationRoot = "STORYMODE",
  // text id for where the "CREDIT" time is to be shown.
                       _timeTextId = "READY_TIME",
  // text id for where some assorted text is shown.
                       _creditTextId = "INCREASE_INFO";
  #endregion
  
  // serialized override of the name for the pool Prefab used on the Storymode screen
  public string poolBundleName;
  // serialized override of the progress bar on the storymode screen
  public GUIEd_Object _progressBar,
  // serialized refernece to the text which shows teh number of Credits the player is earning right now
                      _timeText,
  // serialized referece to where transient text is shown.
                      _creditText;
  // Serialized refernece to the button which skips the player past the current ST
  public CurrencyButton _continueStoryButton;
  // Localisaion hack - this must be locked while LOcalisation is outside the source tree
  public GUIEd_Object _unlockDescription;

  // #71641
  private const int STORY_RESUME_COST = 25;

  // index into array of progrssion indicatros
  private int _progIndex;
  // number of "CREDIT" seconds shown - set to max int when no creds are awaiting collection
  private int _creditSecondsShown;

  // case 71641
  // scene and active character data has been set up
  private bool _hasUsableDataAndScene,
  // case 71641
  // active character data has been looked up
               _hasLookedUpCharacterData;

  // currently hthe map mech is shown
  private GUI3DRig _rig;
  // current map mech instance
  private GameObject _currentEnemy;
  // Lifetime owned helper data for progress display
  private List<ProgressionStuds> _progressionStuds = null;
  // currently active character data
  private CharacterInfo _selectedCharacter = new CharacterInfo();

  protected override void Awake()
  {
    // Appended before base.Awake(), so anything that reads poolBundleName there sees the
    // low-fidelity name.
    if(Facades<FidelityManager>.Instance != null &&
       Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
    {
      poolBundleName += "_Low";
    }

    base.Awake();
    screen.onScreenActivated = OnScreenActivated;

    // only construct the progress bar display at this point once
    if(_progressionStuds == null &&
       _progressBar != null)
    {
      _progressionStuds = new List<ProgressionStuds>(_progMax);
      ProgressionStuds ps = null;
      for(int i = 0; i < _progMax; i++)
      {
        // Names are 1-based: i = 0 looks up mission_1, complete_1 and so on, up to mission_9.
        ps = new ProgressionStuds(_progressBar, i + 1);
        _progressionStuds.Add(ps);
      }
      ps = null;
    }

    if(_continueStoryButton != null)
    {
      _continueStoryButton._pVisible = true;
      _continueStoryButton._pCost = STORY_RESUME_COST;
      _continueStoryButton._pUniqueId = -1;
      // The purchased id is ignored. A purchase raises the credit cap by one, then leaves through
      // the "Continue" link.
      _continueStoryButton.onPurchaseCallback = (int id)=>{
        PointsAndUpgrades.Instance.creditCap++;
        Facades<FlowFacade>.Instance.FollowLink("Continue");
      };
    }
  }

  protected override void OnScreenActivated(LitJson.JsonData locationData,
                                            string link,
                                            LitJson.JsonData linkData)
  {
    // Always do this - Server may have changed the active ST's since last hit
    _forceLoadScene = true;

    base.OnScreenActivated(locationData, link, linkData);

    // if we want to load the screen we are not ready for the transition
    // *before* loading.
    _isReadyToExitTransition = false;
    // Both stages restart, so Update must find the rig and look up the character again for the new
    // location.
    _hasUsableDataAndScene = false;
    _hasLookedUpCharacterData = false;
    // we are not ready to exit transition until the rig themed to this
    // storymode is set up.
    // reset the character after a successful screen transition. It will
    // be filled with valid data on successfully finding the loaded rig.
    _selectedCharacter.Reset();
    _creditSecondsShown = 0;

    setLocalTextOnObject(_unlockDescription, "MISSION.PROGRESS_UNLOCK");

    // force-follow new link path to continue in another screen now #71916
    if(PointsAndUpgrades.Instance.credits != 0 &&
       Facades<FlowFacade>.Instance != null)
    {
      // Leaving here skips the progress and GUI setup. Update keeps following the same link while
      // credits are non-zero.
      Facades<FlowFacade>.Instance.FollowLink("NowHaveCredits");
      return;
    }

    // only refresh the dispaly GUIs having got for-sure not-nuked data
    LookUpProgressData();
    SetGuiElements();
  }

  private void OnEnable()
  {
  }

  private void OnDisable()
  {
    // Unlike the reset in Update, disabling also destroys the rig object.
    DestroyCurrentGameCharacter(true);
  }

  private void OnByPointsPressed()
  {
    // With nothing left to buy, the button does nothing.
    if(!NewShopScreen.isAnythingLeftToPurchase)
    {
      return;
    }

    // bargain button: credits cap raise
    if(Facades<FlowFacade>.Instance != null)
    {
      Facades<FlowFacade>.Instance.FollowLink("PurchasePoints");
      return;
    }
  }

  /// <summary>
  /// Screen state machine is driven from Update()
  /// </summary>
  private void Update()
  {
    // Cater for the rare case of Screen instaces being shared in the flow
    // to avoud the rig being nulled when currency becomes available from
    // outside the loaded AssetBundle.
    if(PointsAndUpgrades.Instance.credits != 0 &&
       Facades<FlowFacade>.Instance != null)
    {
      Facades<FlowFacade>.Instance.FollowLink("NowHaveCredits");
      return;
    }

    // #71641 with the need to determine if the Rig needs resetting it's a good
    // idea to have two stage ready set up and ready checks
    // if _hasUsableDataAndScene is true the rig's sound and graphics setup and
    // the report data for the ST exists
    // if _hasLookedUpCharacterData is tru the screen is set up for the current
    // active ST.
    if(!_hasUsableDataAndScene)
    {
      if(GUI3DRig._pInstance != null &&
         GUI3DRig._pInstance.gameObject.name == _requiredRigName)
      {
        // The transition may end as soon as the required rig exists, even if the character lookup
        // below fails and is retried each frame.
        _isReadyToExitTransition = true;
        _rig = GUI3DRig._pInstance;
        // A true result here only finishes the first stage; the next frame repeats the lookup in
        // the second stage and only then spawns the enemy.
        _hasUsableDataAndScene = LookUpCharcterData();
      }
      return;
    }

    // sanity check - if the screen is loaded but the rig has nuked the
    // reset the state machine and try again.
    if(_rig == null ||
       GUI3DRig._pInstance == null ||
       GUI3DRig._pInstance.gameObject.name != _requiredRigName)
    {
      // Rig lost or replaced: clear both stages so the rig search starts again. Only the enemy is
      // destroyed here, not the rig object.
      _rig = null;
      _hasUsableDataAndScene = false;
      _hasLookedUpCharacterData = false;
      DestroyCurrentGameCharacter(false);
      return;
    }

    // Whne we get here the Scene and Rig are set up. When teh active ST report is set
    // up we are initialised.
    if(_hasUsableDataAndScene && !_hasLookedUpCharacterData)
    {
      _hasLookedUpCharacterData = LookUpCharcterData();
      if(_hasLookedUpCharacterData)
      {
        CreateEnemy();
      }
    }
    UpdateCreditTime();
  }

  /// <summary>
  /// Updates the displayed time remaining until credits are replenished.
  /// </summary>
  private void UpdateCreditTime()
  {
    // bail out if no suitable data is set up
    if(_timeText == null)
    {
      return;
    }
    if(Facades<LocalisationFacade>.Instance == null)
    {
      return;
    }

    // only update the UI if the display has changed
    float timeRemaining = PointsAndUpgrades.Instance.replenishTimeRemaining;
    // Compared in whole seconds: 12.9 and 12.1 both give 12, so the text is rebuilt at most once
    // per second.
    if(_creditSecondsShown != (int)timeRemaining) // #48940
    {
      string txt = Facades<LocalisationFacade>.Instance.GetNode(_localisationRoot).GetString(_timeTextId);
      if(txt == null)
      {
        return;
      }
      if(txt.Contains("[CREDIT_TIME]"))
      {
        txt = txt.Replace("[CREDIT_TIME]", timeRemaining.AsTime());
      }

      _creditSecondsShown = (int)timeRemaining;
      _timeText.guiText = txt;
    }
  }

  /// <summary>
  /// Shared helper for Rig and pool nuking, fron OnDisable() and
  /// Update() early exit
  /// </summary>
  private void DestroyCurrentGameCharacter(bool includingRig = true)
  {
    if(_currentEnemy != null)
    {
      // Released through ObjectPool because CreateEnemy obtains it from ObjectPool.Instantiate.
      ObjectPool.DestroyObject(_currentEnemy);
      _currentEnemy = null;
    }

    if(includingRig &&
       _rig != null)
    {
      // The rig is removed with a plain Destroy, not through ObjectPool.
      Destroy(_rig.gameObject);
      _rig = null;
    }
  }

  /// <summary>
  /// Create a basic Mech asset in the Storymode Screen - first ensure
  /// that there are intermdeiate Mechs destroyed to prevent multiple
  /// instance issues.
  /// </summary>
  private bool CreateEnemy()
  {
    // destroy any existing mech first
    if(_currentEnemy != null)
    {
      // Passing false keeps the rig, which supplies the spawn transform below.
      DestroyCurrentGameCharacter(false);
    }

    // instantiate at the right rot and pos
    _currentEnemy = ObjectPool.Instantiate(_selectedCharacter._charPrefabName,
                                           _rig.rootPositions[0].transform.position,
                                           _rig.rootPositions[0].transform.rotation);
    if(_currentEnemy != null)
    {
      // ensure proper visibility of Mech
      foreach(Transform child in _currentEnemy.transform)
      {
        // Only the first child whose name starts with "menuDiorama_" is activated. Other children
        // are left as they are.
        if(child.gameObject.name.StartsWith("menuDiorama_"))
        {
          child.gameObject.SetActive(true);
          break;
        }
      }
      // Flare-ify the pad character
      LightCharacter(_currentEnemy);
    }
    return _currentEnemy != null;
  }

  /// <summary>
  /// Called whenever the player UI (meta) data is known good/valid to set up
  /// the GUIs.
  /// </summary>
  private void SetGuiElements()
  {
    if(_creditText != null)
    {
      _creditText.CheckForTextData(true);
    }
    SetProgressBar();
  }

  /// <summary>
  /// Display a limited preview of the upcoming ST for the player.
  /// </summary>
  private void SetProgressBar()
  {
    if(_progressBar != null)
    {
      _progressBar.visible = true;
    }
    if(_progressionStuds == null)
    {
      return;
    }

    if(_progressionStuds.Count == 0)
    {
      return;
    }

    for(int i = 0; i < _progressionStuds.Count; i++)
    {
      if(_progressionStuds == null)
      {
        continue;
      }

      if(_progressionStuds[i]._complete != null)
      {
        // With _progIndex 3, studs 0-2 show complete, 3 shows current and 4-8 show incomplete.
        _progressionStuds[i]._complete.visible = i < _progIndex;
      }
      if(_progressionStuds[i]._current != null)
      {
        _progressionStuds[i]._current.visible = i == _progIndex;
      }
      if(_progressionStuds[i]._incomplete != null)
      {
        _progressionStuds[i]._incomplete.visible = i > _progIndex;
      }
    }
  }

  /// <summary>
  /// Finds the current game location in the levels data and fills in the
  /// map character data for it.
  /// </summary>
  private bool LookUpCharcterData()
  {
    // bail out if no game levels data available
    if(LevelLoader.Instance == null)
    {
      return false;
    }

    // have to bail out if the game levels data is nulled
    if(!LevelLoader.Instance._hasBeenLoaded)
    {
      return false;
    }
    LitJson.JsonData locationsJSON = JsonLoader.data("levels");
    // Any missing stage of the levels data gives false, so Update tries again next frame.
    if(locationsJSON == null)
    {
      return false;
    }

    // have to bail out if the game levels data has nil or empty Locations
    LitJson.JsonData locations = locationsJSON["Locations"];
    if(locations == null)
    {
      return false;
    }

    // looking good - proceed
    if(locations.Count > 0)
    {
      for(int i = 0; i < locations.Count; i++)
      {
        if(locations[i] == null)
        {
          continue;
        }

        // extra sanity check - all ST's should have name and boss label IDs
        _selectedCharacter._charName = (string)locations[i]["boss"];
        _selectedCharacter._charPrefabName = _prefabPrefix + _selectedCharacter._charName;
        // Entries whose boss name yields a prefab name containing "INVALID" are skipped even if
        // they are the current location.
        if(_selectedCharacter._charPrefabName.Contains("INVALID"))
        {
          continue;
        }

        // once the current location is found use its name and boss prefab name
        if(GameFlow.Instance.currentGame.location == (string)locations[i]["name"])
        {
          _selectedCharacter._loadData = (string)locations[i]["name"];
          _selectedCharacter._textIdForChar = "NAME_" + _selectedCharacter._charName;
          // Boss "abc" gives the text id "NAME_ABC".
          _selectedCharacter._textIdForChar = _selectedCharacter._textIdForChar.ToUpper();

          // Use the name of the ST model to work out its unique id and price
          if(PointsAndUpgrades.Instance != null)
          {
            // Without PointsAndUpgrades, id and cost keep the values from the last Reset(): -1 and
            // int.MaxValue.
            _selectedCharacter._uniqueId = PointsAndUpgrades.Instance.GetCharacterUniqueIdFromName(_selectedCharacter._charName);
            _selectedCharacter._cost = PointsAndUpgrades.Instance.GetCharacterPrice(_selectedCharacter._uniqueId);
          }
          return true;
        }
      }
    }
    return false;
 }

  /// <summary>
  /// Gets the index of the current game to tell the UI the ST we are in.
  /// </summary>
  private void LookUpProgressData()
  {
    if(GameFlow.Instance == null)
    {
      return;
    }

    // force displayable in-range, snap to closest value if out of range
    _progIndex = Mathf.Clamp(GameFlow.Instance.currentGameIndex - 1, 0, _progMax - 1);
  }
}
