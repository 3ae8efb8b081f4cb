/*
 * Loads Unity scenes for game flow locations, then optionally an additive game setup scene, then
 * follows the flow links configured for the location change. Level, pool and game setup
 * definitions come from the "levels" JSON and are indexed by name. ChangeLocation picks the level
 * data, stores the links, then selects and loads. LoadLevel starts the main loader, whose
 * completion chains into the additive loader and finally into OnAdditiveLoadComplete. That method
 * follows the stored links at once, or defers them to Update until a named screen is showing.
 * Pools load separately through LoadPool, which reports back through a caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class LevelLoader : MonoBehaviour, ILocationHandler
{
    private SceneLoader sceneLoader;
    private SceneLoader additiveSceneLoader;
    private SceneLoader poolLoader;

    public bool _specialTest;
    public bool _hasBeenLoaded;

    private string _selectedGame;
    private string _selectedPool;

    private Action<string> _poolLoadCallback;
    private string _onLoadLink;
    private string _onAlreadyLoadedLink;
    private string _followLinksOnScreenLoaded;
    private bool _wasAlreadyLoaded;

    /// <summary>
    /// Set in Awake, so a later instance overwrites it.
    /// </summary>
    private static LevelLoader _instance;

    private Dictionary<string, JsonData> _locations;
    private Dictionary<string, JsonData> _pools;
    private Dictionary<string, JsonData> _gameSetups;

    /// <summary>
    /// The level chosen by SelectLocation; LoadLevel reads it and compares it with
    /// SceneLoader._lastLevelLoaded.
    /// </summary>
    private string _selectedLevel = "BuildSite";

    #region Public methods

    public static LevelLoader Instance
    {
        get { return _instance; }
    }

    #endregion
    #region Inherited methods

    /// <summary>
    /// Creates three child SceneLoaders: one that replaces the scene for levels, one additive for
    /// game setups and one additive for pools. Each sends its completion to a different method on
    /// this object, with onlyOnce false so every later load notifies again.
    /// </summary>
    private void Awake()
    {
        GameObject sceneLoaderObject = new GameObject("SceneLoader");
        sceneLoaderObject.transform.parent = transform;
        sceneLoader = sceneLoaderObject.AddComponent<SceneLoader>();
        sceneLoader.loadAdditively = false;
        sceneLoader.onLoadComplete = new SignalSender();
        sceneLoader.onLoadComplete.onlyOnce = false;

        sceneLoader.onLoadComplete.receivers = new ReceiverItem[] {
					new ReceiverItem(gameObject, "OnLoadComplete", 0, false, ReceiverItem.ArgType.None, null)
				};

        GameObject additiveSceneLoaderObject = new GameObject("AdditiveSceneLoader");
        additiveSceneLoaderObject.transform.parent = transform;
        additiveSceneLoader = additiveSceneLoaderObject.AddComponent<SceneLoader>();
        additiveSceneLoader.loadAdditively = true;
        additiveSceneLoader.onLoadComplete = new SignalSender();
        additiveSceneLoader.onLoadComplete.onlyOnce = false;

        additiveSceneLoader.onLoadComplete.receivers = new ReceiverItem[] {
					new ReceiverItem(gameObject, "OnAdditiveLoadComplete", 0, false, ReceiverItem.ArgType.None, null)
				};

        GameObject poolSceneLoaderObject = new GameObject("PoolLoader");
        poolSceneLoaderObject.transform.parent = transform;
        poolLoader = poolSceneLoaderObject.AddComponent<SceneLoader>();
        poolLoader.loadAdditively = true;
        poolLoader.onLoadComplete = new SignalSender();
        poolLoader.onLoadComplete.onlyOnce = false;

        poolLoader.onLoadComplete.receivers = new ReceiverItem[] {
					new ReceiverItem(gameObject, "OnPoolLoadComplete", 0, false, ReceiverItem.ArgType.None, null)
				};

        FlowFacade.AddLocationHandler(this);

        // Keeping this object across scene loads keeps the child loaders and the singleton alive
        // when the level scene is replaced.
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    private void OnLoaded()
    {
        Debug.Log("Initialising level data");
        JsonData levelData = JsonLoader.data("levels");
        // Without the levels data the dictionaries stay null and _hasBeenLoaded stays false.
        if (levelData == null)
        {
            Debug.LogError("Could not find levels json data");
            return;
        }

        _locations = MakeDictionaryFromJsonArray(levelData, "name", "Locations");
        _pools = MakeDictionaryFromJsonArray(levelData, "name", "Pools");
        _gameSetups = MakeDictionaryFromJsonArray(levelData, "name", "GameSetups");

        _hasBeenLoaded = true;

    }

    Dictionary<string, JsonData> MakeDictionaryFromJsonArray(JsonData root, string key, string arrayName)
    {
        JsonData array = root[arrayName];
        if (array == null || !array.IsArray)
        {
            Debug.LogError("Could not find [" + arrayName + "] in levels json data");
            return null;
        }

        Dictionary<string, JsonData> dict = new Dictionary<string, JsonData>();
        for (int i = 0; i < array.Count; ++i)
        {
            JsonData data = array[i];
            // Dictionary.Add throws if two entries share a name, so names must be unique within
            // each array.
            dict.Add((string)data[key], data);
        }

        return dict;
    }

    #endregion
    #region ILocationHandler

    public string GetLocationStringId(string location)
    {
        return (string)_locations[location]["stringId"];
    }

    /// <summary>
    /// Level data is looked up in this order: a link-count conditional resolved by GameFlow, then
    /// the link's own "level", then the current location's "level". If none is found nothing
    /// changes.
    /// </summary>
    public void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData)
    {
        Debug.Log("Level Loader Change Location");
        JsonData data = null;
        JsonData attemptConditionalLoadData = linkData.TryGet("locationOnLinkCount");
        if (attemptConditionalLoadData != null)
        {
            data = GameFlow.Instance.ResolveConditionalLevelLoadData(linkName, attemptConditionalLoadData);
        }
        if (data == null)
        {
            data = linkData.TryGet("level");
        }
        if (data == null)
        {
            data = currentLocationData.TryGet("level");
        }
        if (data == null)
        {
            return;
        }

        Debug.Log("Level Loader Change Location FOUND DATA!! ***");

        JsonData load = data.TryGet("load");
        JsonData select = data.TryGet("select");
        JsonData onLoadLink = data.TryGet("setOnLoadLink");
        JsonData onAlreadyLoadedLink = data.TryGet("setOnAlreadyLoadedLink");
        JsonData followLinksOnScreenLoaded = data.TryGet("followLinksOnScreenLoaded");

        // Each link field is overwritten on every change and set to null when absent, so links
        // from an earlier location are not followed again.
        if (followLinksOnScreenLoaded != null) { _followLinksOnScreenLoaded = (string)followLinksOnScreenLoaded; }
        else { _followLinksOnScreenLoaded = null; }

        if (onAlreadyLoadedLink != null) { _onAlreadyLoadedLink = (string)onAlreadyLoadedLink; }
        else { _onAlreadyLoadedLink = null; }

        if (onLoadLink != null) { _onLoadLink = (string)onLoadLink; }
        else { _onLoadLink = null; }

        // Select runs before load so LoadLevel uses the new level; selecting also clears any
        // pending game.
        if (select != null) { HandleSelectCommand((string)select); }
        if (load != null && (bool)load) { HandleLoadLevelCommand(); }
    }
    public int locationChangePriority
    {
        get { return 50; }
    }

    #endregion
    #region Handy methods

    private void HandleSelectCommand(string arg)
    {
        SelectLocation(arg);
    }

    private void HandleLoadLevelCommand()
    {
        // The time scale goes back to 1 before loading, so a pause or slow motion set earlier does
        // not carry into the new level.
        Time.timeScale = 1.0f;
        LoadLevel();
    }

    public void SelectLocation(string level)
    {
        _selectedLevel = level;
        _selectedGame = null;
    }

    public void SelectGame(string gameName)
    {
        _selectedGame = gameName;
    }

    public string currentlyLoadedLevel
    {
        get { return SceneLoader._lastLevelLoaded; }
    }

    public string currentlySelectedLevel
    {
        get { return _selectedLevel; }
    }

    /// <summary>
    /// Compares by name, so selecting the level that is already loaded skips the scene load.
    /// </summary>
    public bool currentlySelectedLevelIsLoaded
    {
        get { return SceneLoader._lastLevelLoaded == _selectedLevel; }
    }

    public void LoadLevel(string level)
    {
        SelectLocation(level);
        LoadLevel();
    }

    public void LoadLevel()
    {
        if (_selectedLevel == null)
        {
            Debug.LogWarning("No level selected");
            return;
        }

        Debug.Log("Loading Level [" + _selectedLevel + "]");
        // An already-loaded level is not reloaded. OnLoadComplete(true) runs at once, so the game
        // setup still loads and the already-loaded link can be chosen.
        if (currentlySelectedLevelIsLoaded == false)
        {
            LoadScene(sceneLoader, _locations, _selectedLevel);
            // The last-loaded name changes only for known levels; for an unknown one LoadScene
            // reports completion at once without loading anything.
            if (_locations.ContainsKey(_selectedLevel))
            {
                SceneLoader._lastLevelLoaded = _selectedLevel;
            }
        }
        else
        { 
            Debug.Log("<color=#0000ffff>LevelLoader already loaded: " + _selectedLevel + "</color>");
            OnLoadComplete(true);
        }

    }
    private void LoadScene(SceneLoader loader, Dictionary<string, JsonData> entries, string itemKey)
    {
        JsonData item;
        // A missing entry completes the matching callback straight away so the chain does not
        // stall. Pool loads go to OnPoolLoadComplete; everything else, the main loader included,
        // goes to OnAdditiveLoadComplete.
        entries.TryGetValue(itemKey, out item);
        if (item == null)
        {
            Debug.LogError("Could not find item [" + itemKey + "] in dictionary");
            if (loader == poolLoader)
            {
                OnPoolLoadComplete();
            }
            else
            {
                OnAdditiveLoadComplete();
            }
            return;
        }

        JsonData scene = item.TryGet("scene");
        string sceneName = null;
        if (scene != null)
        {
            sceneName = (string)scene;
            // On low fidelity, pool scenes switch to their low variant, so "Pool_A" becomes
            // "Pool_A_Low"; names already containing "_Low" are left alone.
            if (Facades<FidelityManager>.Instance.fidelity == Fidelity.Low &&
                sceneName.Contains("Pool_") && !sceneName.Contains("_Low"))
            {
                sceneName += "_Low";
            }
        }
        
        // Entries without a "scene" name load from an asset bundle named by "assetKey".
        if (scene == null)
        {
            loader.levelName = (string)item["assetKey"];
            loader.assetbundle = true;
        }
        else
        {
            loader.levelName = sceneName;
            loader.assetbundle = false;
        }
        loader.AttemptLoadLevel();
    }

    /// <summary>
    /// This parameterless overload is the one the main loader's signal calls, since its receiver
    /// passes no argument.
    /// </summary>
    private void OnLoadComplete()
    {
        OnLoadComplete(false);
    }
    
    private void OnLoadComplete(bool wasAlreadyLoaded = false)
    {
        Debug.Log("<color=#0000ffff>Selected Game is Null? " + (_selectedGame == null).ToString() + "</color>");
        // A selected game is loaded additively and then cleared. Its completion therefore goes to
        // OnAdditiveLoadComplete with wasAlreadyLoaded false, rather than coming back here.
        if (_selectedGame != null)
        {
            LoadScene(additiveSceneLoader, _gameSetups, _selectedGame);
            _selectedGame = null;
            return;
        }

        OnAdditiveLoadComplete(wasAlreadyLoaded);
    }

    private void OnAdditiveLoadComplete()
    {
        OnAdditiveLoadComplete(false);
    }

    private void OnAdditiveLoadComplete(bool wasAlreadyLoaded)
    {
        Debug.Log("<color=#0000ffff>AlreadyLoadedLink =  " + _onAlreadyLoadedLink + "</color>");
        _wasAlreadyLoaded = wasAlreadyLoaded;

        // When a screen to wait for is set, link following is left to Update, which uses the flag
        // saved just above.
        if (_followLinksOnScreenLoaded != null)
            return;

        // With an already-loaded link set, a reused level follows that link and a fresh load
        // follows the on-load link; without one, only the on-load link is followed.
        if (_onAlreadyLoadedLink != null)
        {
            if (wasAlreadyLoaded)
            {
                Facades<FlowFacade>.Instance.FollowLink(_onAlreadyLoadedLink);
            }
            else
            {
                Facades<FlowFacade>.Instance.FollowLink(_onLoadLink);
            }
        }
        else if (_onLoadLink != null)
        {
            Facades<FlowFacade>.Instance.FollowLink(_onLoadLink);
        }
    }

    private void Update()
    {
        // Polls the current screen name every frame. The name is cleared before any link is
        // followed, so the links fire only once.
        if (_followLinksOnScreenLoaded != null && Facades<GUILayoutFacade>.Instance.currentScreen.name == _followLinksOnScreenLoaded)
        {
            _followLinksOnScreenLoaded = null;
            if (_onAlreadyLoadedLink != null)
            {
                if (_wasAlreadyLoaded)
                {
                    Facades<FlowFacade>.Instance.FollowLink(_onAlreadyLoadedLink);
                }
                else
                {
                    Facades<FlowFacade>.Instance.FollowLink(_onLoadLink);
                }
            }
            else if (_onLoadLink != null)
            {
                Facades<FlowFacade>.Instance.FollowLink(_onLoadLink);
            }
        }
    }

    /// <summary>
    /// A null name returns without ever calling onComplete. A second call before completion
    /// replaces the stored callback and pool name.
    /// </summary>
    public void LoadPool(string name, Action<string> onComplete)
	{
		if (name == null)
		{
			Debug.LogWarning("No pool selected");
			return;
		}
		
		Debug.Log("Loading Pool [" + name + "]");

		_poolLoadCallback = onComplete;
        _selectedPool = name;

        LoadScene(poolLoader, _pools, _selectedPool);
	}

	private void OnPoolLoadComplete()
	{
		// The callback gets the pool name that was requested, even when that pool was not found in
		// the data.
		if (_poolLoadCallback != null)
        {
            _poolLoadCallback(_selectedPool);
        }
        else
        {
            Debug.LogWarning("Pool [" + _selectedPool + "] load complete, but no callback provided");
        }
	}

    #endregion
}
