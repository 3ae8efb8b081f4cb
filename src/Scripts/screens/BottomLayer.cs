/*
 * Routes logo and main-button presses through the flow: from "Main" the logo enters the game,
 * signalling the game scene loader only on the first entry, and from anywhere else it follows
 * "QuitToDev".
 */
using UnityEngine;

public class BottomLayer : MonoBehaviour
{
	public SceneLoader gameSceneLoader;
	private bool _gameSceneLoaded;
	
	private void OnPressedLogo()
	{
		Debug.Log("logo pressed, location is: "+Facades<FlowFacade>.Instance.CurrentLocation);
		if (Facades<FlowFacade>.Instance.CurrentLocation == "Main")
			OnFrontEndToGame();
		else
			OnGameToFrontEnd();
	}
	
	private void OnFrontEndToGame()
	{
		// The loader gets "OnSignal" at most once; the flag is set even when no loader is
		// assigned.
		if (!_gameSceneLoaded)
		{
			if (gameSceneLoader != null)
				gameSceneLoader.SendMessage("OnSignal");
			_gameSceneLoaded = true;
		}

		Facades<FlowFacade>.Instance.FollowLink("Game");
	}
	
	private void OnGameToFrontEnd()
	{
		Facades<FlowFacade>.Instance.FollowLink("QuitToDev");
	}
	
	private void OnButtonMain()
	{
		Facades<FlowFacade>.Instance.FollowLink("ButtonMain");
	}
}
