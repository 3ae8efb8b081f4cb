/*
 * Builds two scrollable lists from the "levels" JSON, characters from "Pools" and locations from
 * "Locations", and starts a level with the selected pair. OnLoaded fills the lists and OnRefresh
 * wraps them in ScrollableList objects. These two can run in either order, so two flags make
 * whichever runs second build the scrolling. SetupList reads each entry through a callback that
 * writes the shared fields _listEntryName and _includeEntry. StartDebug turns the selected indices
 * into a GameFlowEntry and follows "LoadSelectedLevel".
 */
using UnityEngine;
using LitJson;

// This screen is a Debug option and a means to quickly start the game - useful for level design or to focus on a particular feature during development
// The list of locations to choose from is defined in the file: levels.txt
// The list of characters to choose from is defined in the file: levels.txt

//----------------------------------------------
public class DevScreen : MechScreenBase
{
  private static DevScreen _instance;
  public static DevScreen _pInstance
  {
    get {return _instance;}
  }
  public GUIEd_Object   characterTextPrefab;
  public GUIEd_Object   locationTextPrefab;
  public GUIEd_Object   version;  
  public GUIEd_Object   flowDebugLabel;
  public LevelLoader    levelLoader;
  public FlowDebug      flowDebug;
  public GUIEd_DragArea characterDragArea;
  public GUIEd_DragArea locationDragArea;
  
  private GameFlowEntry   _gameSetup;

  private GUIEd_Object[] characterObjects;
  private GUIEd_Object[] locationObjects;

  private ScrollableList characterList;
  private ScrollableList locationList;

  private string _listEntryName;
  private bool _includeEntry;
  /// <summary>
  /// Holds the included count from the latest SetupList call, which each call resets.
  /// </summary>
  private int _numEntries;

  /// <summary>
  /// Together with _onLoadedCalled, records which of OnRefresh and OnLoaded has run.
  /// </summary>
  private bool _refreshCalled;
  private bool _onLoadedCalled;

  private int _numCharacters;
  private int _numLocations;

  void Awake()
  {
    screen.onScreenActivated = OnScreenActivated;
    screen.onRefresh         = OnRefresh;
  }

  void Start ()
  {
    // Covers data that loaded before Start when no refresh has happened yet.
    if(_onLoadedCalled && !_refreshCalled)
    {
      OnRefresh();
    }
  }

  private void OnLoaded()
  {
    characterObjects = SetupList(JsonLoader.data("levels")["Pools"], characterDragArea, characterTextPrefab, delegate(JsonData data)
      {
        _listEntryName  = (string)data["character"];
        _includeEntry   = true;
      }
    );

    // Copied at once because the location SetupList below overwrites _numEntries.
    _numCharacters = _numEntries;

    
    locationObjects = SetupList(JsonLoader.data("levels")["Locations"], locationDragArea, locationTextPrefab, delegate(JsonData data)
      {
        _listEntryName  = (string)data["name"];
        // Locations appear only when "game" is true, while every character is included.
        _includeEntry   = (bool)data["game"];
      }
    );
    
    _numLocations = _numEntries;

    // If a refresh already ran without data, it is repeated now so the lists get their scrolling.
    if(_refreshCalled)
    {
      OnRefresh();
    }

    _onLoadedCalled = true;
  }

  private void OnRefresh()
  {
    if(characterObjects != null && _numCharacters > 0)
    {
      // Gets the first row's height and the last index; for example, 5 characters give 4.
      characterList = new ScrollableList(characterDragArea, characterObjects[0].screenBounds.height, _numCharacters - 1);
    }

    if(locationObjects != null && _numLocations > 0)
    {
      locationList  = new ScrollableList(locationDragArea, locationObjects[0].screenBounds.height, _numLocations - 1);  
    }
    
    RefreshToggleFlowDebugLabel();

    // Stays hidden even though its text was just set.
    flowDebugLabel.visible = false;
    _refreshCalled = true;
  }
  
  // generic list handling
  private GUIEd_Object[] SetupList(JsonData entries, GUIEd_DragArea dragArea, GUIEd_Object textPrefab, System.Action<JsonData> processEntry)
  {
    if(entries == null || !entries.IsArray || textPrefab == null)
    {
      Debug.LogWarning("Cannot find data to populate list");
      return null;
    }
  
    GUIEd_Object go;
    float totalHeight = 0.0f;
    float height = 0.0f;
    bool first = true;

    _numEntries = 0;

    // The first pass only counts entries to size the array. The second pass calls processEntry
    // again because the callback describes only the current entry.
    for (int i = 0; i < entries.Count; i++)
    {
      processEntry(entries[i]);
      
      if(_includeEntry)
      {
        _numEntries ++;
      }
    }

    GUIEd_Object[] listObjects = new GUIEd_Object[_numEntries];

    int index = 0;
    
    for (int i = 0; i < entries.Count; i++)
    {
      processEntry(entries[i]);
      
      if(_includeEntry)
      {
        go = dragArea.scrollParent.AddChild(textPrefab, _listEntryName);
        go.textid = _listEntryName;
  
        // The first row's height serves as the row height for all rows. Each later row moves down
        // by the rows before it: with height 20, the third gets yoffset += 40.
        if (first)
        {
          height = go.height;
          first = false;
        }
        else
        {
          go.yoffset += totalHeight;
        }
        totalHeight += height;
  
        listObjects[index ++] = go;
      }
    }
    
    return listObjects;
  }
  
  //------------------------------------------------------------  
  private void OnScreenActivated ( JsonData locationData, string link, JsonData linkData )
  {
    // The instance is assigned on activation, not in Awake.
    _instance = this;
    
    if(Game.Instance != null)
    {
      Game.Instance._pPaused = true;
      // Game is flagged as paused, yet timeScale is set back to 1.
      Time.timeScale = 1.0f; 
    }

    if(version != null)
    {
      version.textid = "build# 8";
    }
  }

  //------------------------------------------------------------
  // start the flow without any game setup specified
  private void StartFlow()
  {
    Facades<FlowFacade>.Instance.FollowLink("Flow");
  }

  // start the specified level with selected game setup (location + character)
  private void StartDebug()
  {

    if(locationObjects == null)
    {
      Debug.LogWarning("no locations");
    }
    else
    {
      Debug.Log("locations: " + locationObjects.Length);
    }
    if(characterObjects == null)
    {
      Debug.LogWarning("no characters");
    }
    else
    {
      Debug.Log("characters: " + characterObjects.Length);
    }
    // The lists exist only after OnRefresh has run with loaded data, so nothing starts before
    // that.
    if(locationList == null || characterList == null)
    {
      return;
    }
  
    Debug.Log("selected location: " + locationList.index);
    Debug.Log("selected character: " + characterList.index);

    // The list index picks the object whose name serves as the location or character key.
    string location  = locationObjects[locationList.index].name;
    string character = characterObjects[characterList.index].name;
    Debug.Log("Playing [" + character + "] in [" + location + "]");

    levelLoader.SelectLocation(location);
    // The game name is the location plus "_DefaultGame", for example "Dock" gives
    // "Dock_DefaultGame".
    levelLoader.SelectGame(location + "_DefaultGame");

    // Checked only after both selections, so an unknown location stops before any flow data is
    // set.
    if(levelLoader.currentlySelectedLevel == null)
    {
      Debug.Log("Unknown location: " + location);
      return;
    }

    // The same character string fills both the second and last arguments, and the two middle
    // arguments are empty.
    _gameSetup = new GameFlowEntry(levelLoader.currentlySelectedLevel, character, string.Empty, string.Empty, character);
    GlobalInGameData.SetCurrentGameFlowData(_gameSetup);
    
    Facades<FlowFacade>.Instance.FollowLink("LoadSelectedLevel");
  }
  
  //------------------------------------------------------------

  
  // enable/disable the flow debugger
  private void ToggleFlowDebug()
  {
    if(flowDebug != null)
    {
      flowDebug.enabled = !flowDebug.enabled;
      // The label is refreshed after the toggle so it shows the new state.
      RefreshToggleFlowDebugLabel();
    }
  }
  
    // update the flow debugger label text
  private void RefreshToggleFlowDebugLabel()
  {
    if(flowDebugLabel != null && flowDebug != null)
    {
      flowDebugLabel.textid = "FLOW DEBUG " + (flowDebug.enabled ? "ON" : "OFF");
    }
  }
  
  // clear all save data
  private void ClearSaveData()
  {
    // Saves are cleared first, then everything is reloaded in Synchronous mode, and the callback
    // only logs.
    ExternalMessageHandler.Instance.ClearAllSaves();
  
    // reload all save data
    Facades<SaveDataFacade>.Instance.LoadAll(
      delegate()
      {
        Debug.Log("Reloaded after save cleared");
      },
      Encryption.ExecutionMode.Synchronous
    );
  }
}
