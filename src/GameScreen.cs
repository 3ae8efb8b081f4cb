/*
 * Keeps quit input ignored until the screen is activated by a link, then sends quit presses to the
 * HUD pause button; a quit flag pending at activation is cleared and followed as the global "Quit"
 * link.
 */
using UnityEngine;
using GA;

public class GameScreen : MechScreenBase {
    public HUD hud;
    private bool _scriptDisabled = true;

    private void Awake()
    {
        // Update does nothing until the activation callback clears this.
        _scriptDisabled = true;

        screen.onScreenActivated = (locationData,link,linkData) =>
        {
            _scriptDisabled = false;
            Debug.Log("Game Activated By Link " + link);
            if (GameFlow.Instance.quit)
            {
                // Cleared before following the link so a later activation does not quit again.
                GameFlow.Instance.quit = false;
                Facades<FlowFacade>.Instance.FollowGlobalLink("Quit");
            }
        };
    }

    // Update is called once per frame
    void Update () {
	    if (_scriptDisabled)
            return;

        if (Facades <GameUserInputFacade>.Instance.QuitPressed)
            hud.OnPauseButton();
    }
}
