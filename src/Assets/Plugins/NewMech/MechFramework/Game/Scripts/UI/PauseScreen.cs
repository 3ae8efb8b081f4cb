/*
 * Pause menu: once activated, Update maps controller buttons to the "Continue" and "Quit" links
 * and continues automatically when GameFlow has flagged a quit. GlobalInGameData.pauseActive is
 * set only after the screen has been up for pauseOnDelay seconds, and OnDisable clears it and
 * restarts that timer.
 */
using UnityEngine;
using LitJson;

public class PauseScreen : MechScreenBase 
{
	public GUIEd_Object _termsButton;
	public GUIEd_Object _quitButton;
	public GUIEd_Object _cookieButton;
	public GUIEd_Object _privacyButton;

	public GUIEd_Object _versionInfo;

	private bool quit = false;
	
	private float pauseOnTimer = 0f;
	
	/// <summary>
	/// Update does nothing until the activation handler clears this.
	/// </summary>
	private  bool _scriptDisabled = true;
	private float pauseOnDelay = 1f;
	void Awake()
	{
		_scriptDisabled = true;
		// Assigning with = replaces any handler already on onScreenActivated.
		screen.onScreenActivated = (locationData,link,linkData) => 
		{
			_scriptDisabled = false;
			Debug.Log("Pause Activated By Link " + link);
			
			if ( GameFlow.Instance.quit )
			{
				quit = true;
			}

			// The quit button is hidden while either of the two named tutorial games is running.
			bool enableQuitButton = GlobalInGameData.currentGameId != "Stormer Tutorial 1" && GlobalInGameData.currentGameId != "Stormer Tutorial 2";
			
			if ( _quitButton != null )
			{
				_quitButton.visible = enableQuitButton;
			}
					
			// The web player build hides the terms, cookie and privacy buttons.
			if ( Application.isWebPlayer )
			{
				if ( _termsButton != null )
					_termsButton.visible=false;
				if ( _cookieButton != null )
					_cookieButton.visible=false;
				if ( _privacyButton != null )
					_privacyButton.visible=false;
			}
			_versionInfo.textid = "8";
		};
	}

	void Update()
	{
		if( _scriptDisabled )
		{
			return;
		}

	  // Buttons 7, 9 and 10 continue and 6, 8 and 11 quit; because of the else-if, continue wins
	  // when both are pressed in one frame.
	  if ( Input.GetKeyDown("joystick button 7")|| Input.GetKeyDown("joystick button 9")|| Input.GetKeyDown("joystick button 10"))
	  {
	   Facades<FlowFacade>.Instance.FollowLink("Continue");
	  }
	  else if(Input.GetKeyDown("joystick button 6")|| Input.GetKeyDown("joystick button 8")|| Input.GetKeyDown("joystick button 11"))
	 	{
	  Facades<FlowFacade>.Instance.FollowLink("Quit");
	  }

		// A quit flagged at activation is turned into one "Continue" link, then cleared.
		if ( quit )
		{
			Facades<FlowFacade>.Instance.FollowLink("Continue");
			quit = false;
		}

        // With a 1-second delay at 60 frames per second this takes about 60 frames; after that the
        // timer stops until OnDisable resets it.
        if (pauseOnTimer < pauseOnDelay)
        {
            pauseOnTimer += Time.deltaTime;
            if (pauseOnTimer >= pauseOnDelay)
            {
                GlobalInGameData.pauseActive = true;
            }
        }
	}
	
	void OnDisable()
	{
		GlobalInGameData.pauseActive = false;
		pauseOnTimer = 0f;
	}
	
	private void OnTermsPressed()
	{
		Facades<TermsAndConditionsFacade>.Instance.showPage();
	}

	private void OnCookiePressed()
	{
		// The policy addresses come from localised strings.
		Application.OpenURL(Facades<LocalisationFacade>.Instance.GetString("Url.CookiePolicyURL"));
	}

	private void OnPrivacyPressed()
	{
		Application.OpenURL(Facades<LocalisationFacade>.Instance.GetString("Url.PrivacyPolicyURL"));
	}
}
