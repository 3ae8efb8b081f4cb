using UnityEngine;

// Starts the program once the first scene's objects are awake: GUIEd_Layout.Start hands it the layout.
// 1. Initialise: the GUI layout refreshes (facades, localisation, every screen woken and refreshed).
// 2. OnGUIInitialised (the layout's onGUIInitialisedSignals): the saves are loaded, then the flow goes to its start.
// 3. Once the start location's screen is showing, onDataLoaded tells LevelLoader and DevScreen "OnLoaded" (GameFlow has it from the Init scene).
public class GameSceneInitialise : MonoBehaviour
{
	public SignalSender onDataLoaded;

	private bool _flowStarted;
	private bool _dataLoadedSent;

	#region Boot
	public static void InitialiseGUI(GUIEd_Layout layout)
	{
		Debug.Log("GameSceneInitialise: initialising the GUI");
		layout.Refresh();
	}

	public void Initialise(GUIEd_Layout layout)
	{
		InitialiseGUI(layout);
	}

	void OnGUIInitialised()
	{
		Facades<SaveDataFacade>.Instance.LoadAll(delegate()
		{
			Debug.Log("GameSceneInitialise: save data loaded, starting the flow");
			_flowStarted = true;
			Facades<FlowFacade>.Instance.Begin();
		}, Encryption.ExecutionMode.Synchronous);
	}

	void Update()
	{
		if (!_flowStarted || _dataLoadedSent)
		{
			return;
		}

		// SendMessage does not reach inactive objects: wait until the first screen is up
		GUILayoutFacade layout = Facades<GUILayoutFacade>.Instance;
		if (layout != null && (layout.currentScreen == null || !layout.currentScreen.gameObject.activeInHierarchy))
		{
			return;
		}

		_dataLoadedSent = true;
		Debug.Log("GameSceneInitialise: sending OnLoaded");
		onDataLoaded.SendSignals(this);
	}
	#endregion
}
