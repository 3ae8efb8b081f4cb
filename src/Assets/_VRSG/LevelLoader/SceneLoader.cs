using System.Collections;
using UnityEngine;

// Loads a level by name (replacing the current one, or additively) and then fires onLoadComplete.
// A non-additive load of the level already loaded is skipped unless forced. There is no asset bundle server here:
// an asset bundle key is loaded as a scene of that name.
public class SceneLoader : MonoBehaviour
{
	public static string _lastLevelLoaded;

	public bool loadAdditively;
	public bool assetbundle;
	public bool forceLoadIfAlreadyLoaded;
	public string levelName;
	public SignalSender onLoadComplete;

	#region Public
	// The default message of a SignalSender.
	public void OnSignal()
	{
		AttemptLoadLevel();
	}

	public void AttemptLoadLevel()
	{
		if (string.IsNullOrEmpty(levelName))
		{
			Debug.LogError("SceneLoader: no level name set on " + name);
			return;
		}

		// Additive loads always run. Only a non-additive load of the same name is skipped.
		if (!loadAdditively && !forceLoadIfAlreadyLoaded && _lastLevelLoaded == levelName)
		{
			Debug.Log("SceneLoader: [" + levelName + "] is already loaded");
			// Still signals, one frame later, like a real load does.
			StartCoroutine(Complete(null));
			return;
		}

		if (assetbundle)
		{
			Debug.LogWarning("SceneLoader: no asset bundles here, loading [" + levelName + "] as a scene");
		}

		Debug.Log("SceneLoader: loading [" + levelName + "]" + (loadAdditively ? " additively" : ""));
		AsyncOperation load;
		if (loadAdditively)
		{
			load = Application.LoadLevelAdditiveAsync(levelName);
		}
		else
		{
			load = Application.LoadLevelAsync(levelName);
			// Recorded when the load starts, so a second request for the same level while it loads
			// is skipped too.
			_lastLevelLoaded = levelName;
		}
		StartCoroutine(Complete(load));
	}
	#endregion

	// The signal goes out once the level has loaded (here a level loads at the end of the frame that asked for it, so the
	// signal the frame after), or the next frame for a level already loaded.
	private IEnumerator Complete(AsyncOperation load)
	{
		yield return load;

		if (onLoadComplete != null)
		{
			onLoadComplete.SendSignals(this);
		}
	}
}
