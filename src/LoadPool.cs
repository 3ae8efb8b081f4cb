using UnityEngine;
using Pooling; // import this so we can use ObjectPool (the actual pool) instead of typing out Pooling.ObjectPool - the namespace is just a container

// script that wakes up on a game object, and requests a level to be loaded additively
// The level should contain a number of ObjectPoolBundles  - so this is a way to stage them loading in via code, 
// This can also be called via a signal on a level exit sequence etc. all kinds of options

public class LoadPool : MonoBehaviour
{
    //
    // PUBLIC MEMBERS 
    //
    public string sceneName;
    public string prefabName;
    public SceneLoader sceneLoaderRef;

    public void Load()
    {
        // Cleared first so that a repeated load never keeps the previous result.
        _hasLoaded = false;

        // This checks bundle names, so prefabName must match the name the bundle registered under.
        // An already registered bundle skips the scene load but still runs the completion path.
        if (ObjectPool._pInstance != null && ObjectPool._pInstance.IsBundleRegistered(prefabName)) {
            Debug.LogWarning("Bundle [" + prefabName + "] already registered, skipping");
            OnSceneLoadComplete();
            return;
        }

        Debug.Log("LoadPool: Loading " + sceneName);
        sceneLoaderRef.levelName = sceneName;
        sceneLoaderRef.AttemptLoadLevel();
    }
    /// <summary>
    /// Signals go out even when the bundle is missing, so linked components continue either way.
    /// </summary>
    private void OnSceneLoadComplete()
    {
        Debug.Log("LoadPool: Scene Load Complete!");
        if (ObjectPool._pInstance != null && ObjectPool._pInstance.IsBundleRegistered(prefabName) == true)
        {
            _hasLoaded = true;
        }
        else
        {
            _hasLoaded = false;
            Debug.LogError("Scene load complete but bundle isn't registered! -> proceedomg amyway!: " + prefabName);
        }

        if (onLoadComplete != null && onLoadComplete.receivers != null){
            onLoadComplete.SendSignals(this);
        }// goes through all objects with a signalsender component on it, and triggers them - to continue usually
    }
    public SignalSender onLoadComplete; // SignalSender - if present, this will "wake up" linked components in the default editor scene


    //
    // INTERNAL PRIVATE
    //

    bool _hasLoaded;
}
