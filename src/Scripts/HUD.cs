/*
 * Drives the in-game heads-up display: health pips, boost and pickup icons, currency, a sliding
 * mission progress panel, floating damage numbers, tutorial arrows, on-screen controls and a
 * typed-out instruction bar. Awake builds lookups and hooks the screen's lifecycle callbacks, and
 * OnLayerActivated resets every element. Update then advances several per-frame state machines:
 * the instruction bar, tutorial or normal controls, the top bar and the mission panel. Most of
 * them time themselves with real delta time, so they keep moving while the game is paused.
 * Tutorial messages chain through completion callbacks stored by name in a shared dictionary and
 * fired when a transition finishes.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

/// <summary>
/// The first instance to wake becomes Instance; most per-frame methods return early while
/// Game.Instance is null.
/// </summary>
public class HUD : MechScreenBase
{
	public const string _cHudIconHealth = "health";
	public const string _cHudIconJump = "jump";
	public const string _cHudIconMelee = "melee";
	public const string _cHudIconRanged = "ranged";
	public const string _cHudIconSpeed = "speed";

	/// <summary>
	/// Key under which WaitForCutSceneToEnd stores its deferred callback in _callbackDictionary;
	/// UpdateWaitingForCutScene fires it through OnEndCallback with the same key.
	/// </summary>
	private const string _cCallBackKeyWaitForCutScene = "WaitForCutScene";

	/// <summary>
	/// Fractions of screen size used to park elements off screen: the instruction button holder
	/// moves along X by this fraction of ScreenWidth, and the top bar and mission panel move by 16%
	/// of ScreenHeight along positive local Y.
	/// </summary>
	private const float _instructionBarButtonHideXPerc = -0.119791664f;
	private const float _topBarHideYPerc = 0.16f;
	private const float _missionBarHideYPerc = 0.16f;

	/// <summary>
	/// Mission panel timeline in seconds of real time: it slides in during 0–1 s, holds until 11 s,
	/// slides out from 11 to 12 s, then hides. UpdateMissionBar compares the elapsed time against
	/// these values.
	/// </summary>
	private const float MISSION_PANEL_WAIT_TIME = 10.0f;
	private const float MISSION_PANEL_TRANSITION_TIME = 1.0f;
	private const float MISSION_PANEL_ENDWAIT_TIME = 11.0f;
	private const float MISSION_PANEL_END_TIME = 12.0f;

	/// <summary>
	/// Four on-screen controls. The TUT_CTRL_* values index onScreenControls and controlsHelp, and
	/// the tutorial teaches the controls in that numeric order.
	/// </summary>
	private const int NUM_CONTROLS = 4;
	private const float TUTORIAL_CONTROL_DURATION = 1.0f;

	private const int TUT_CTRL_LEFT = 0;
	private const int TUT_CTRL_RIGHT = 1;
	private const int TUT_CTRL_JUMP = 2;
	private const int TUT_CTRL_ATTACK = 3;

	/// <summary>
	/// Normal show and hide animation: each control eases for 0.75 s and starts 0.05625 s per index
	/// later, so the whole sequence lasts 0.75 + 4 × 0.05625 = 0.975 s.
	/// </summary>
	private const float NORMAL_CONTROL_DURATION = 0.75f;
	private const float NORMAL_CONTROL_DURATION_PART = 0.05625f;

	private const float TOP_BAR_TRANSITION_DURATION = 1.0f;

	/// <summary>
	/// Hidden controls sit 65% of ScreenHeight below their resting position.
	/// </summary>
	private const float OFF_SCREEN_CONTROLS = 0.65f;

	/// <summary>
	/// Instruction bar timings: the bar slides for 0.85 s and the button for 0.75 s, and one
	/// character is revealed every 0.02 s, so a 50-character message types out in about one second.
	/// </summary>
	private const float INSTRUCTION_BAR_TRANSITION_TIME = 0.85f;
	private const float INSTRUCTION_BAR_BUTTON_TRANSITION_TIME = 0.75f;
	private const float INSTRUCTION_BAR_MESSAGE_CHAR_DELAY_TIME = 0.02f;

	private static HUD _instance;

	public GUIEd_Object keyboardInstructions;
	public GUIEd_Object motion;
	public GUIEd_Object attackJump;
	public GUIEd_Object controlLeft;
	public GUIEd_Object controlRight;
	public GUIEd_Object controlAttack;
	public GUIEd_Object controlJump;
	/// <summary>
	/// Controls indexed by the TUT_CTRL_* constants and filled by InitControls. controlsHelp holds
	/// each control's child named help, the hint that slides away once the tutorial key is pressed.
	/// </summary>
	private GUIEd_Object[] onScreenControls;
	private GUIEd_Object[] controlsHelp;

	//NEW Health Bar
	public HealthPip[] healthPips;

	//Currency
	public GUIEd_Object currency;

	//Mission Icons
	public GUIEd_Object missionCounterText;
	/// <summary>
	/// Mission icons whose GameObject names become the mission keys in Awake.
	/// </summary>
	public GUIEd_Object[] missionIcons;
	public ProgressBar missionProgressBar;
	public GUIEd_Object missionPanel;
	/// <summary>
	/// Name of the mission whose icon is currently shown, or empty before any is shown.
	/// SetMissionPanelVisible indexes _missionIconLookup with it directly, so it only ever holds a
	/// key of that dictionary.
	/// </summary>
	private string _lastDisplayedMissionProgress = string.Empty;
	/// <summary>
	/// Mission icons keyed by GameObject name. Mission names passed to RequestMissionUpdate must
	/// match those names; unknown names are ignored.
	/// </summary>
	private Dictionary<string, GUIEd_Object> _missionIconLookup = new Dictionary<string, GUIEd_Object>();

	//Boost Icons
	public PowerUpIcon[] powerUpIcons;
	public PickUpIcon[] pickupIcons;
	public GUIEd_Object powerupHolder;
	public GUIEd_Object pickupHolder;

	public GUIEd_Object instructionBar;
	public Assistant assistant;
	public GUIEd_Object instructionText;

	/// <summary>
	/// Tutorial message id to display next. RequestTutorialMessage and ShowEncouragementMessage set
	/// it; ShowTutorialMessage, OnInstructionDismiss and UnpauseInstructionsImmediately read it.
	/// </summary>
	private string _messageId = string.Empty;

	private GUIEd_Object _instructionButton;
	public GUIEd_Object upArrow;
	public GUIEd_Object downArrow;

	private GUIEd_Object keys_JUMP;
	private GUIEd_Object keys_LEFT;
	private GUIEd_Object keys_RIGHT;
	private GUIEd_Object keys_SHOOT;

	private GUIEd_Object _instructionBarButtonHolder;
	public GUIEd_Object topBar;
	private bool _topBarActive;

	public DamageNumbers damageNumbers;

	/// <summary>
	/// Pixel point the up arrow bounces above: the horizontal centre and pixelOffsetY of the
	/// targeted HUD element.
	/// </summary>
	private Vector2 _hudTutorialTarget = Vector2.zero;

	public GUIEd_Object _battleModeTimer;

	public GUIEd_Object[] _allTimerGraphics;

	/// <summary>
	/// Held flags for the touch regions. The press handlers set them and each UpdateInput call
	/// polls them to keep simulating held keys.
	/// </summary>
	private bool jumpHeld = false;
	private bool fireHeld = false;
	private bool motionHeld = false;

	/// <summary>
	/// True while a callback waits for cutscenes and action sequences to end; Update then polls
	/// UpdateWaitingForCutScene each frame.
	/// </summary>
	private bool _waitingForCutScene = false;

	private Transform _tutorialObjectTracked;
	private float _tutorialArrowBounceTimer;
	private bool _doShowHUDTutorialArrow;

	/// <summary>
	/// Fraction of the motion area's height above which the touch counts as crouch.
	/// </summary>
	public float crouchPercentage = 0.65f;

	/// <summary>
	/// Half-width of the neutral band around the centre of the motion area: with 0.15, left is
	/// below 0.35 and right is above 0.65 of the width.
	/// </summary>
	public float horizontalDeadZone = 0.15f;

	/// <summary>
	/// Mission update waiting to be applied on the next UpdateMissionBar frame; an empty mission
	/// name means nothing is pending.
	/// </summary>
	private float _nextUpdatePercent = 0.0f;

	private string _nextUpdateMission = string.Empty;
	
	/// <summary>
	/// Real-time stamp the mission panel timeline is measured from; missionPanelTweenTime reads and
	/// writes it.
	/// </summary>
	private float _startMissionPanelTweenTime = 0.0f;

	/// <summary>
	/// True for the whole 12 s panel timeline; _showingMissionBar below turns true once the pending
	/// mission has been applied at the start of it.
	/// </summary>
	private bool _tweeningMissionBar = false;

	private bool _showingMissionBar = false;

	/// <summary>
	/// Set on layer activation so that the next Update, which runs with Game.Instance available,
	/// refreshes the battle timer graphics once.
	/// </summary>
	private bool _wantBattleTimerVisibilityUpdate = false;

	/// <summary>
	/// Reused builder for the mission counter text, cleared by setting Length to 0 before each use.
	/// </summary>
	private System.Text.StringBuilder _sb;

	private int _tutorialCurrentControl;
	private float _tutorialControlTransitionTime;
	private TutorialControlState _tutorialControlState;
	private bool _registeredForGameInput;

	private NormalControlState _normalControlState;
	private bool _normalControls;
	private float _normalControlAnimTime;
	/// <summary>
	/// Order in which the normal animation loops over the controls. The delay comes from each
	/// control's index, not its loop position, so left starts first, then right, jump and attack.
	/// </summary>
	private int[] CTRL_ORDER = new int[] { TUT_CTRL_LEFT, TUT_CTRL_RIGHT, TUT_CTRL_ATTACK, TUT_CTRL_JUMP };

	/// <summary>
	/// Top bar tween endpoints. UpdateTopBar treats a start of Vector3.zero as a hide and disables
	/// the bar when that tween ends.
	/// </summary>
	private float _topBarAnimTime;
	private Vector3 _topBarStart;
	private Vector3 _topBarEnd;

	/// <summary>
	/// Instruction bar state machine data: the current stage, one timer shared by all stages and
	/// reset at each stage change, and the number of characters to reveal.
	/// </summary>
	private InstructionBarState _instructionBarState;
	private float _instructionBarTimer;
	private int _instructionNumChar;
	private Vector3 _instructionBarOffScreen;
	private Vector3 _instructionButtonOffScreen;
	/// <summary>
	/// Resting local position for both the instruction bar and its button holder.
	/// </summary>
	private Vector3 _onScreen = Vector3.zero;

	/// <summary>
	/// True from the moment RequestTutorialMessage defers a message until ShowTutorialMessage runs;
	/// OnInstructionDismiss refuses to dismiss while it is set.
	/// </summary>
	private bool _hasTutorialMessageToShow;

	/// <summary>
	/// Shuffled taunt indices still to show; refilled with a fresh permutation of all eight when
	/// empty.
	/// </summary>
	private Stack<int> _encouragementMessagesToShow = new Stack<int>();

	/// <summary>
	/// Starts true so Update does nothing until OnLayerActivated runs.
	/// </summary>
	private bool _scriptDisabled = true;

	/// <summary>
	/// The first HUD to run Awake; null before that.
	/// </summary>
	public static HUD Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// Only the first HUD claims the singleton. A later one still initialises its own elements
		// but cannot be reached through Instance.
		if(_instance == null)
		{
			Debug.LogWarning("SETTING HUD");
			_instance = this;
		}

		//Fill Mission Icon LookUp
		for(int i = 0, count = missionIcons.Length; i < count; ++i)
		{
			// When two icons share an object name, the later one wins.
			_missionIconLookup[missionIcons[i].gameObject.name] = missionIcons[i];
		}

		//Initialise Boost Icons
		foreach(PowerUpIcon powerUpIcon in powerUpIcons)
		{
			powerUpIcon.Initialise();
		}

		foreach(PickUpIcon pickupIcon in pickupIcons)
		{
			pickupIcon.Initialise();
		}

		foreach(HealthPip pip in healthPips)
		{
			pip.Initialise();
		}

		// The currency label shows the stored amount at load; UpdateCurrency refreshes it later.
		currency.textid = GlobalInGameData._pCurrency.ToString();

		// Screen lifecycle hooks. Layer activation resets and shows the HUD, and deactivation
		// parks the controls off screen.
		screen.onLayerActivated = OnLayerActivated;
		screen.onScreenDeactivated = OnScreenDeactivated;
		screen.onScreenActivated = OnScreenActivated;

		_sb = new System.Text.StringBuilder();

		// Must run before anything that indexes onScreenControls or controlsHelp, including
		// OnLayerActivated and OnScreenDeactivated.
		InitControls();

		// ResetInstructionBar moves these two objects, so they are looked up before it is called.
		_instructionBarButtonHolder = instructionBar.GetGUIObject("btnContainer");
		_instructionButton = _instructionBarButtonHolder.GetGUIObject("acceptBtn");

		_registeredForGameInput = false;

		_normalControlState = NormalControlState.None;

		ResetInstructionBar();

		damageNumbers.Initialise();

		_pauseMenuActive = false;

		_scriptDisabled = true;
	}

	private void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
	}

	// Update is called once per frame
	void Update()
	{
		// Nothing updates while the pause menu is up or before the first layer activation.
		if(_pauseMenuActive || _scriptDisabled)
		{
			return;
		}
		
		// Any of three joystick buttons opens the pause flow.
		if(Input.GetKeyDown("joystick button 7") || Input.GetKeyDown("joystick button 9") || Input.GetKeyDown("joystick button 10"))
		{
			OnPauseButton();
		}
		
		// During a delayed unpause only the control and instruction bar animations advance. This
		// lets the dismissed bar finish sliding away while the rest of the HUD stays frozen.
		if(Game.Instance._pWaitingForDelayedUnpause)
		{
			if(_normalControls)
			{
				UpdateNormalControls();
			}
			else
			{
				UpdateTutorialControls();
			}

			UpdateInstructionBar();
			return;
		}

		if(_waitingForCutScene)
		{
			UpdateWaitingForCutScene();
		}

		UpdateMissionBar();

		UpdateBoostIcons();

		UpdateHealth();

		UpdateTutorialArrows();

		if(_normalControls)
		{
			UpdateNormalControls();
		}
		else
		{
			UpdateTutorialControls();
		}

		UpdateTopBar();

		UpdateInstructionBar();

		damageNumbers.Update();

		// Critical colouring and blinking apply to the first pip only; _healthCritical comes from
		// UpdateHealth earlier in the same frame.
		if(_healthCritical)
		{
			healthPips[0].SetHealthCritical();
		}
		else
		{
			healthPips[0].SetHealthNormal();
		}

		healthPips[0].UpdateBlink();

		if(Game.Instance != null)
		{
			// Winning drops any deferred after3Kills message.
			if(Game.Instance._pGameWon)
			{
				_queuedSpecialMessage = false;
			}

			// Retries the deferred message each frame until the player is in mech form, on the
			// ground and outside an action sequence.
			if(_queuedSpecialMessage && Game.Instance.player._pPhysicsBody.IsOnGround && Game.Instance.player.isMech && Game.Instance._pInActionSequence == false)
			{
				_queuedSpecialMessage = false;
				Debug.LogWarning("Firing Queued Special Message: " + _queuedTutorialID);
				RequestTutorialMessage(_queuedTutorialID, _queuedAction);
			}

			if (_wantBattleTimerVisibilityUpdate)
			{
				UpdateBattleTimerVisibility();
				_wantBattleTimerVisibilityUpdate = false;
			}

			// The battle timer shows minutes, seconds and the first two digits of the
			// milliseconds. For example, 75.456 s becomes 1 min 15 s 456 ms and is formatted as
			// 01:15:45. The D3 format pads 7 ms to 007 before the cut, so it shows 00.
			if (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.BATTLE && Facades<BattleModeRankingSystem>.Instance != null)
			{
				float currentTime = Facades<BattleModeRankingSystem>.Instance._pGetCurrentMatchLength;
				System.TimeSpan matchTime = System.TimeSpan.FromSeconds(currentTime);
				string milliseconds = string.Format("{0:D3}", matchTime.Milliseconds);
				milliseconds = milliseconds.Substring(0, 2);
				string result = string.Format("{0:D2}:{1:D2}:", matchTime.Minutes, matchTime.Seconds) + milliseconds;
				
				_battleModeTimer.textid = result;
			}
		}
	}

	/// <summary>
	/// Timer graphics are visible only in battle mode; each one is refreshed right after its
	/// visibility changes.
	/// </summary>
	private void UpdateBattleTimerVisibility()
	{
		bool show = GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.BATTLE;
		int allLen = _allTimerGraphics.Length;

		Debug.Log("<color=#00ff00ff>Setting Timer Elements visible = " + show + "</color>");

		for (int i = 0; i < allLen; i++)
		{
			_allTimerGraphics[i].SetVisible(show);
			_allTimerGraphics[i].Refresh();
		}
	}

	/// <summary>
	/// Copies the public control objects into arrays indexed by TUT_CTRL_*. Each control is
	/// expected to contain a child named help.
	/// </summary>
	private void InitControls()
	{
		onScreenControls = new GUIEd_Object[NUM_CONTROLS];
		onScreenControls[TUT_CTRL_LEFT] = controlLeft;
		onScreenControls[TUT_CTRL_RIGHT] = controlRight;
		onScreenControls[TUT_CTRL_JUMP] = controlJump;
		onScreenControls[TUT_CTRL_ATTACK] = controlAttack;

		controlsHelp = new GUIEd_Object[NUM_CONTROLS];
		controlsHelp[TUT_CTRL_LEFT] = onScreenControls[TUT_CTRL_LEFT].GetGUIObject("help");
		controlsHelp[TUT_CTRL_RIGHT] = onScreenControls[TUT_CTRL_RIGHT].GetGUIObject("help");
		controlsHelp[TUT_CTRL_JUMP] = onScreenControls[TUT_CTRL_JUMP].GetGUIObject("help");
		controlsHelp[TUT_CTRL_ATTACK] = onScreenControls[TUT_CTRL_ATTACK].GetGUIObject("help");
	}

	/// <summary>
	/// Resets the whole HUD each time its layer becomes active and re-enables Update.
	/// </summary>
	private void OnLayerActivated( JsonData locationData, string link, JsonData linkData )
	{
		_scriptDisabled = false;
		
		if(_pauseMenuActive)
		{
			_pauseMenuActive = false;
		}

		// Deferred to Update so it runs once Game.Instance is in place.
		_wantBattleTimerVisibilityUpdate = true;

		UpdateHealth();
		ClearMissionIcons();
		UpdateBoostIcons();
		SetMissionPanelVisible(false);
		// Chooses tutorial or normal controls before anything tries to show them.
		SetupControls();
		
		//HIDE TOP BAR
		DisableTopBar();
		hideAllTutorialArrows();
		ResetInstructionBar();

		ShowTopBar();

		if(Game.Instance != null && Game.Instance.player != null)
		{
			// Controls slide in only when the player is free to act; otherwise they stay parked
			// off screen.
			if(Game.Instance.player._pCutsceneControlled == false && Game.Instance._pInActionSequence == false)
			{
				ShowControls();
			}
		}
		
		damageNumbers.Clear();
		
		if(Facades<FlowFacade>.Instance != null)
		{
			Facades<FlowFacade>.Instance.SetFlowCondition("BossKilledThisGame", false);
		}

	}

	/// <summary>
	/// Parks all controls off screen and stops the normal animation, so the next activation starts
	/// from a known state.
	/// </summary>
	private void OnScreenDeactivated()
	{
		float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight * OFF_SCREEN_CONTROLS;
		Vector3 offScreen = new Vector3(0, -controlOffscreen, 0);

		_normalControlState = NormalControlState.None;
		_normalControlAnimTime = 0;
		
		for(int i = 0; i < NUM_CONTROLS; i++)
		{
			this.onScreenControls[i].transform.localPosition = offScreen;
		}
	}

	/// <summary>
	/// Hides both arrows and shifts each one left by its own width, then calls PollBounds after the
	/// offset change.
	/// </summary>
	private void hideAllTutorialArrows()
	{
		if(upArrow != null)
		{
			upArrow.visible = false;
			upArrow.pixelOffsetX = -upArrow.pixelWidth;
			upArrow.PollBounds();
		}
		
		if(downArrow != null)
		{
			downArrow.visible = false;
			downArrow.pixelOffsetX = -downArrow.pixelWidth;
			downArrow.PollBounds();
		}
	}

	/// <summary>
	/// firstPlayForHUD selects the key-by-key tutorial; OnEndTutorialControls clears it once all
	/// four keys have been taught.
	/// </summary>
	private void SetupControls()
	{
		if(GameFlow.Instance.firstPlayForHUD)
		{
			SetupControls_Tutorial();
			_normalControls = false;
		}
		else
		{
			SetupControls_Normal();
			_normalControls = true;
		}
	}

	/// <summary>
	/// Recomputes the hidden positions from the current screen size: the bar goes 33% of
	/// ScreenHeight below rest and the button holder moves along X by a fixed fraction of
	/// ScreenWidth. It also hides the bar, disables the button, returns the state to None and
	/// disables the assistant. Calling it mid-animation therefore abandons that animation.
	/// </summary>
	private void ResetInstructionBar()
	{
		float buttonOffscreenX = Facades<GUILayoutFacade>.Instance.ScreenWidth * _instructionBarButtonHideXPerc;
		float topOffscreenY = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.33f;
		
		_instructionBarOffScreen = new Vector3(0, -topOffscreenY, 0);
		_instructionButtonOffScreen = new Vector3(buttonOffscreenX, 0, 0);

		instructionBar.transform.localPosition = _instructionBarOffScreen;
		_instructionBarButtonHolder.transform.localPosition = _instructionButtonOffScreen;

		instructionBar.visible = false;
		_instructionButton.isInteractive = false;
		
		_instructionBarState = InstructionBarState.None;

		assistant.Disable();
	}

	public void doRefreshHUD()
	{
		_pauseMenuActive = false;
	}

	/// <summary>
	/// Entry point for tutorial messages. Messages are dropped while the pause screen is up.
	/// after3Kills is parked in the _queued fields until Update finds the player in mech form,
	/// grounded and outside an action sequence. Otherwise doRushMessage decides between two paths:
	/// show now through doTutorialMessage, or flag the message as pending and hand onComplete to
	/// SpecialGlobalPersistantMono.
	/// </summary>
	public void RequestTutorialMessage(string tutorialId, System.Action onComplete = null)
	{
		if(Game.Instance != null && Game.Instance._pPausedByPauseScreen)
		{
			return;
		}

		if(tutorialId == "after3Kills")
		{
			// A newer after3Kills request overwrites any queued one, including its callback.
			if(Game.Instance.player.isMech == false || Game.Instance._pInActionSequence || (Game.Instance.player._pPhysicsBody.IsOnGround == false))
			{
				_queuedSpecialMessage = true;
				_queuedTutorialID = tutorialId;
				_queuedAction = onComplete;
				return;
			}
		}

		_messageId = tutorialId;

		if(TutorialSpecialAction.doRushMessage(tutorialId))
		{
			doTutorialMessage(onComplete);
		}
		else
		{
			_hasTutorialMessageToShow = true;
			SpecialGlobalPersistantMono._pInstance.WaitFrameForActionSequencetoStartIfItsGoingTo(onComplete);
		}
	}

	private bool _queuedSpecialMessage = false;
	private string _queuedTutorialID = string.Empty;
	private System.Action _queuedAction;

	/// <summary>
	/// Message ids that ShowEncouragementMessage picks from; the shuffle stack holds indices into
	/// this array.
	/// </summary>
	private readonly string[] _cEncoragementMessages = new string[8]
	{
		"taunt_1","taunt_2","taunt_3","taunt_4","taunt_5","taunt_6","taunt_7","taunt_8"
	};

	private bool _healthCritical = false;

	/// <summary>
	/// Shows the message now if the player is free; otherwise it waits for the cutscene or action
	/// sequence to end. The message shown is whatever _messageId holds when ShowTutorialMessage
	/// finally runs.
	/// </summary>
	public void doTutorialMessage(System.Action onComplete = null)
	{
		if(Game.Instance != null && Game.Instance.player != null && Game.Instance.player._pCutsceneControlled == false && Game.Instance._pInActionSequence == false)
		{
			ShowTutorialMessage(onComplete);
		}
		else{
			WaitForCutSceneToEnd(delegate()
			{
				ShowTutorialMessage(onComplete);
			});
		}
	}

	/// <summary>
	/// Loads the text for _messageId into TutorialFlow. If the normal controls are on screen or
	/// arriving, it hides them first, along with the top bar when the message asks, and shows the
	/// bar once they are gone. Otherwise it shows the bar at once.
	/// </summary>
	public void ShowTutorialMessage(System.Action onComplete = null)
	{
		Facades<TutorialFlow>.Instance.SetTextFromId(_messageId);
		TutorialSpecialAction.checkForSpecialActivityOnActivate(_messageId);


		_hasTutorialMessageToShow = false;

		bool isShowingHud = (_normalControlState == NormalControlState.Showing || _normalControlState == NormalControlState.Appearing);
		if(isShowingHud)
		{
			HideControls(TutorialSpecialAction.doHideTopHUDBar(_messageId),delegate ()
			{
				ShowInstructionBarThenShowControls(onComplete);
			});
		}
		else
		{
			ShowInstructionBarThenShowControls(onComplete);
		}
	}

	/// <summary>
	/// Chains the bar and then the controls; onComplete can fire only after the bar has been
	/// dismissed and the controls have finished sliding back in.
	/// </summary>
	private void ShowInstructionBarThenShowControls(System.Action onComplete)
	{	
		ShowInstructionBar(delegate() 
		{ 
			ShowControls(delegate() 
			{
				if (onComplete != null)
				{
					onComplete();
				}
			});
		});
	}

	/// <summary>
	/// Resets and shows the bar, works out the message text and its length for the typewriter
	/// effect, stores the end callback and pauses the game. UpdateInstructionBar then runs the
	/// stages.
	/// </summary>
	private void ShowInstructionBar( System.Action onEndInstructions = null)
	{
		string currentText = Facades<TutorialFlow>.Instance.currentText;
		
		ResetInstructionBar();
		instructionBar.visible = true;

		instructionText.textid = currentText;
		instructionText.textMaxChars = 0;

		_instructionBarState = InstructionBarState.Appearing;
		_instructionBarTimer = 0;

		string messageString = null;

		// An id with a slash is node/key, so outros/drill reads key drill from node outros and
		// displays the resolved string. An id with more than one slash resolves nothing.
		if (currentText.IndexOf('/') != -1)
		{
			string[] pathParts = currentText.Split('/');

			if (pathParts.Length == 2)
			{
				ILocalisationProvider rootLocalisationProvider = Facades<LocalisationFacade>.Instance.GetNode(pathParts[0]);
				
				if(rootLocalisationProvider != null)
				{
					messageString = rootLocalisationProvider.GetString(pathParts[1]);
				
					if(messageString != null)
					{
						_instructionNumChar = messageString.Length;
					
						instructionText.textid = messageString;
					}
				
				}
			}
		}
		else
		{
			// A plain id is looked up in the hud node, and the label keeps the id itself as its
			// textid.
			ILocalisationProvider rootLocalisationProvider = Facades<LocalisationFacade>.Instance.GetNode("hud");
			
			if(rootLocalisationProvider != null)
			{
				messageString = rootLocalisationProvider.GetString(currentText);
				
				_instructionNumChar = ((messageString == null) ? 0 : messageString.Length);
			}
		}

		//Check that a message found, security check or just for debug purpose
		if(messageString == null)
		{
			Debug.LogWarning("Could not find message [" + currentText + "] in localisation");
			_instructionNumChar = currentText.Length;
		}

		// Replaces any earlier callback stored under this key; it fires at the end of the
		// Disappearing stage.
		_callbackDictionary["ShowInstructionBar"] = onEndInstructions;

		if(Game.Instance != null)
		{
			// Because the game is paused here, every instruction bar stage advances with
			// _pRealDeltaTime.
			Game.Instance._pPaused = true;
		}
	}


	/// <summary>
	/// Stores only a non-null callback; with null there is nothing to wait for and no polling
	/// starts.
	/// </summary>
	private void WaitForCutSceneToEnd(System.Action onEndInstructions = null)
	{
		if(onEndInstructions != null)
		{
			_callbackDictionary[_cCallBackKeyWaitForCutScene] = onEndInstructions;
			_waitingForCutScene = true;
		}
	}

	/// <summary>
	/// Fires the stored callback once the player is no longer cutscene-controlled and no action
	/// sequence runs. If the key has already left the dictionary, the wait simply ends.
	/// </summary>
	private void UpdateWaitingForCutScene(System.Action onEndInstructions = null)
	{
		if(!_waitingForCutScene)
		{
			return;
		}
		
		if(_callbackDictionary.ContainsKey(_cCallBackKeyWaitForCutScene))
		{
			if(Game.Instance != null && Game.Instance.player != null)
			{
				if(Game.Instance.player._pCutsceneControlled == false && Game.Instance._pInActionSequence == false)
				{
					OnEndCallback(_cCallBackKeyWaitForCutScene);
					_waitingForCutScene = false;
				}
			}
		}
		else
		{
			_waitingForCutScene = false;
		}
	}

	/// <summary>
	/// Accepts dismissal only while the bar is fully shown and no message is pending. It starts the
	/// button slide-out, hides the assistant and unpauses the game. Ids listed in
	/// UnpauseInstructionsImmediately unpause at once; all others unpause after 2 s.
	/// </summary>
	private void OnInstructionDismiss()
	{
		if(_hasTutorialMessageToShow || _instructionBarState != InstructionBarState.Showing)
		{
			Debug.LogError("HUD: Programmer error in tutorial instruction bar code");
			return;
		}

		TutorialSpecialAction.checkForSpecialActivityOnDeactivate(_messageId);
		
		_instructionBarState = InstructionBarState.ButtonDisappearing;
		_instructionBarTimer = 0;

		_instructionButton.isInteractive = false;
		assistant.Hide();
		
		if(Game.Instance != null)
		{
			Debug.Log ("_messageId: " + _messageId);
			if(UnpauseInstructionsImmediately())
			{
				Game.Instance._pPaused = false;
			}
			else
			{
				Game.Instance.UnpauseDelayed(2.0f);
			}
		}
	}

	/// <summary>
	/// Message ids after which play resumes with no delay.
	/// </summary>
	private bool UnpauseInstructionsImmediately()
	{
		switch(_messageId)
		{
		case "outros/stealth_machine":
		case "outros/jet_machine":
		case "outros/xl_machine":
		case "outros/crawler":
		case "outros/drill":
		case "outros/combiner":
		case "outros/flea":
		case "outros/spider":
		case "tutorial_jawbeastEscaped":
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Moves the bouncing arrows each frame. The bounce term sin(((t·180) mod 180)°) rises from 0
	/// to 1 and back every second, so the arrow's offset from its target swings between half and
	/// one full arrow height. At t = 0.5 s the angle is 90° and the offset is the full height. The
	/// down arrow follows the tracked transform through the game camera and subtracts the same
	/// offset.
	/// </summary>
	private void UpdateTutorialArrows()
	{
		if(Game.Instance == null)
		{
			return;
		}

		// no need to update if we dont have anywhere to update!
		if(!_doShowHUDTutorialArrow && _tutorialObjectTracked == null)
		{
			return;
		}

		_tutorialArrowBounceTimer += Time.deltaTime;

		if(_doShowHUDTutorialArrow && upArrow != null)
		{
			upArrow.pixelOffsetX = _hudTutorialTarget.x - (upArrow.pixelWidth * 0.5f);
			upArrow.pixelOffsetY = _hudTutorialTarget.y + (upArrow.pixelHeight * (0.5f + (Mathf.Sin(((_tutorialArrowBounceTimer * 180.0f) % 180.0f) * Mathf.Deg2Rad) * 0.5f)));
		}

		if(_tutorialObjectTracked != null && downArrow != null)
		{
			Vector3 screenPos = Game.Instance.gameCamera._pCamera.WorldToScreenPoint(_tutorialObjectTracked.position);

			downArrow.pixelOffsetX = screenPos.x - (downArrow.pixelWidth * 0.5f);
			downArrow.pixelOffsetY = screenPos.y - (downArrow.pixelHeight * (0.5f + (Mathf.Sin(((_tutorialArrowBounceTimer * 180.0f) % 180.0f) * Mathf.Deg2Rad) * 0.5f)));
		}
	}

	/// <summary>
	/// Instruction bar stages: the bar slides in, the text types out, the button slides in, then it
	/// waits for fire or quit. After that the button slides out, the bar slides out, and the
	/// ShowInstructionBar callback fires.
	/// </summary>
	private void UpdateInstructionBar()
	{
		if(Game.Instance == null)
		{
			return;
		}

		switch(_instructionBarState)
		{
		case InstructionBarState.None:
			break;
		case InstructionBarState.Appearing:
			UpdateInstructionAnim(instructionBar, _instructionBarOffScreen, _onScreen, INSTRUCTION_BAR_TRANSITION_TIME, Easing.EaseType.OutQuad, InstructionBarState.TextAppearing, delegate()
			{
				assistant.Show();
			});
			break;
		case InstructionBarState.TextAppearing:
			_instructionBarTimer += Game.Instance._pRealDeltaTime;
			// Reveals one character per 0.02 s of real time and catches up on long frames: a 0.05
			// s frame reveals two characters and carries 0.01 s over. Mathf.Min caps the count at
			// the message length, so a zero-length message moves on at once.
			while(_instructionBarTimer > INSTRUCTION_BAR_MESSAGE_CHAR_DELAY_TIME)
			{
				instructionText.textMaxChars = Mathf.Min(instructionText.textMaxChars + 1, _instructionNumChar);
				_instructionBarTimer -= INSTRUCTION_BAR_MESSAGE_CHAR_DELAY_TIME;
			}
			if(instructionText.textMaxChars == _instructionNumChar)
			{
				_instructionBarTimer = 0;
				_instructionBarState = InstructionBarState.ButtonAppearing;
			}
			break;
		case InstructionBarState.ButtonAppearing:
			UpdateInstructionAnim(_instructionBarButtonHolder, _instructionButtonOffScreen, _onScreen, INSTRUCTION_BAR_BUTTON_TRANSITION_TIME, Easing.EaseType.BackEaseOut, InstructionBarState.Showing, delegate()
			{
				// The button becomes clickable only once it is fully in place.
				_instructionButton.isInteractive = true;
			});
			break;
		case InstructionBarState.Showing:
			// Fire or quit input dismisses the bar.
			if(Facades<GameUserInputFacade>.Instance.FirePressed || Facades<GameUserInputFacade>.Instance.QuitPressed)
			{
				OnInstructionDismiss();
			}
			break;
		case InstructionBarState.ButtonDisappearing:
			UpdateInstructionAnim(_instructionBarButtonHolder, _onScreen, _instructionButtonOffScreen, INSTRUCTION_BAR_BUTTON_TRANSITION_TIME, Easing.EaseType.BackEaseIn, InstructionBarState.Disappearing, null);
			break;
		case InstructionBarState.Disappearing:
			UpdateInstructionAnim(instructionBar, _onScreen, _instructionBarOffScreen, INSTRUCTION_BAR_TRANSITION_TIME, Easing.EaseType.InQuad, InstructionBarState.None, delegate()
			{
				OnEndCallback("ShowInstructionBar");
			});
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Shared tween step for the bar stages. It advances the shared timer and eases obj from start
	/// to end. On reaching duration it snaps to end, resets the timer and sets the next stage, then
	/// calls onFinished. A callback therefore sees the new stage and can start another transition.
	/// </summary>
	private void UpdateInstructionAnim(GUIEd_Object obj, Vector3 start, Vector3 end, float duration, Easing.EaseType ease, InstructionBarState next, System.Action onFinished = null)
	{
		if(Game.Instance == null)
		{
			return;
		}

		_instructionBarTimer += Game.Instance._pRealDeltaTime;

		if(_instructionBarTimer >= duration)
		{
			obj.transform.localPosition = end;
			_instructionBarTimer = 0;
			_instructionBarState = next;
			if(onFinished != null)
			{
				onFinished();
			}
		}
		else
		{
			obj.transform.localPosition = Easing.Ease(ease, _instructionBarTimer, duration, start, end);
		}

	}

	/// <summary>
	/// Sets up the tutorial. It subscribes one key handler for the life of the HUD, enables only
	/// left, and parks every control below the screen with its help hint at rest. The state stays
	/// None until ShowControls starts at the left control. In the first tutorial level it also
	/// wires one-off messages for the first pickup, the minion count of 4 and the first boost.
	/// </summary>
	private void SetupControls_Tutorial()
	{
		GameUserInputFacade inputFacade = Facades<GameUserInputFacade>.Instance;



		if(!_registeredForGameInput)
		{
			// Maps input keys to control ids and ignores all other keys; TutorialControlNext
			// itself ignores presses for anything other than the current control.
			inputFacade.OnKeyPressedEvent += delegate(string key)
			{
				int ctrlId = 0;
				switch(key)
				{
				case "left":
					ctrlId = TUT_CTRL_LEFT;
					break;
				case "right":
					ctrlId = TUT_CTRL_RIGHT;
					break;
				case "fire":
					ctrlId = TUT_CTRL_ATTACK;
					break;
				case "up":
					ctrlId = TUT_CTRL_JUMP;
					break;
				default:
					return;
				}
				TutorialControlNext(ctrlId);
			};
			_registeredForGameInput = true;
		}

		inputFacade.SetEnableKey("left", true);
		inputFacade.SetEnableKey("right", false);
		inputFacade.SetEnableKey("fire", false);
		inputFacade.SetEnableKey("up", false);

		float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight * OFF_SCREEN_CONTROLS;

		for(int i = 0; i < NUM_CONTROLS; i++)
		{
			this.onScreenControls[i].transform.localPosition = new Vector3(0, -controlOffscreen, 0);
			this.controlsHelp[i].transform.localPosition = Vector3.zero;
		}

		keyboardInstructions.visible = false;
		
		_tutorialControlState = TutorialControlState.None;

		// These extra tutorial hooks apply to this one game id only.
		if (GlobalInGameData.currentGameId == "Stormer Tutorial 1")
		{
			pickupIcons[0].onCollected = delegate(int index)
			{
				RequestTutorialMessage("afterFirstPickup");
				// Clears itself so the message fires once.
				pickupIcons[0].onCollected = null;
			};

			Facades<TutorialFlow>.Instance.OnMinionCount(4, delegate()
			{
				Game.Instance.DoCodeTrigger("SpawnPowerUps");
				RequestTutorialMessage("after3Kills");
			});
			
			Facades<TutorialFlow>.Instance.OnBoost(delegate()
			{
				RequestTutorialMessage("afterPowerUp");
			});
		}
	}

	/// <summary>
	/// Enables all four keys, hides the help hints and parks the controls below the screen;
	/// ShowControls later slides them in.
	/// </summary>
	private void SetupControls_Normal()
	{
		GameUserInputFacade inputFacade = Facades<GameUserInputFacade>.Instance;

		_tutorialCurrentControl = -1;
		_tutorialControlState = TutorialControlState.None;
		
		inputFacade.SetEnableKey("left", true);
		inputFacade.SetEnableKey("right", true);
		inputFacade.SetEnableKey("fire", true);
		inputFacade.SetEnableKey("up", true);

		keyboardInstructions.visible = false;

		for(int i = 0; i < NUM_CONTROLS; i++)
		{
			this.controlsHelp[i].visible = false;
		}

		float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight * OFF_SCREEN_CONTROLS;
		for(int i = 0; i < NUM_CONTROLS; i++)
		{
			this.onScreenControls[i].transform.localPosition = new Vector3(0, -controlOffscreen, 0);
		}
	}

	/// <summary>
	/// Points the up arrow at a HUD element found by path; an unknown path is logged and ignored.
	/// The target is the element's horizontal centre at its pixelOffsetY. The arrow starts half its
	/// height away, which is the low end of the bounce.
	/// </summary>
	public void ShowTutorialArrowForHUDElement(string hudElementPath)
	{
		GUIEd_Object element = screen.GetGUIObject(hudElementPath);
		if(element == null)
		{
			Debug.Log("HUD: Unable to find HUD Element [" + hudElementPath + "]. Unable to point an arrow at it.");
			return;
		}

		upArrow.isVisible = true;
		_tutorialArrowBounceTimer = 0;

		_doShowHUDTutorialArrow = true;

		_hudTutorialTarget = new Vector2(element.pixelOffsetX + (element.pixelWidth * 0.5f), element.pixelOffsetY);

		upArrow.pixelOffsetX = _hudTutorialTarget.x - (upArrow.pixelWidth * 0.5f);
		upArrow.pixelOffsetY = _hudTutorialTarget.y + (upArrow.pixelHeight * 0.5f);

		Debug.Log("HUD: Tutorial arrow up width [" + upArrow.pixelWidth + "]");
	}

	/// <summary>
	/// Points the down arrow at a world object, converted to screen pixels with the game camera.
	/// UpdateTutorialArrows keeps following it as long as the transform stays set.
	/// </summary>
	public void ShowTutorialArrowOverTransform(UnityEngine.Transform targetTransform)
	{
		if(targetTransform == null)
		{
			return;
		}
		
		if(Game.Instance == null)
		{
			return;
		}
		
		_tutorialObjectTracked = targetTransform;
		
		downArrow.isVisible = true;
		
		_tutorialArrowBounceTimer = 0;
		
		Vector3 screenPos = Game.Instance.gameCamera._pCamera.WorldToScreenPoint(_tutorialObjectTracked.position);
		
		downArrow.pixelOffsetX = screenPos.x - (downArrow.pixelWidth * 0.5f);
		downArrow.pixelOffsetY = screenPos.y - (downArrow.pixelHeight * 0.5f);
	}

	/// <summary>
	/// Stops tracking for both arrows and moves them away.
	/// </summary>
	public void HideTutorialArrow()
	{
		_tutorialObjectTracked = null;
		_doShowHUDTutorialArrow = false;

		hideAllTutorialArrows();
	}

	/// <summary>
	/// Refused while any instruction bar stage runs. Tutorial mode restarts the key tutorial from
	/// the left control and does not store onEndTransition. Normal mode ignores the call while the
	/// controls are already appearing or shown. Otherwise it stores the callback, shows the top
	/// bar, places the controls a full ScreenHeight down and starts the Appearing animation.
	/// </summary>
	public void ShowControls(System.Action onEndTransition = null)
	{
		if(_instructionBarState != InstructionBarState.None )
		{
			Debug.Log("HUD: Doing a tutorial message, ignoring request to show controls");
			return;
		}

		Debug.Log("HUD: show controls");
		if(!_normalControls)
		{
			this._tutorialCurrentControl = TUT_CTRL_LEFT;
			_tutorialControlState = TutorialControlState.Setup;
		}
		else
		{
			if(_normalControlState == NormalControlState.Appearing || _normalControlState == NormalControlState.Showing)
			{
				return;
			}
			_callbackDictionary["ShowControls"] = onEndTransition;
			ShowTopBar();

			float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight;
			_normalControlState = NormalControlState.Appearing;
			for(int i = 0; i < NUM_CONTROLS; i++)
			{

				this.onScreenControls[i].transform.localPosition = new Vector3(0, -controlOffscreen, 0);
			}
			_normalControlAnimTime = 0;
		}
	}

	/// <summary>
	/// Tutorial mode resets to the tutorial layout and returns. Normal mode ignores the call when
	/// the controls are already hidden or hiding. Otherwise it stores the callback, optionally
	/// hides the top bar, snaps the controls to rest, hides the help hints and starts Disappearing.
	/// </summary>
	public void HideControls(bool doHideTopBar, System.Action onEndTransition = null)
	{
		if(!_normalControls)
		{
			SetupControls_Tutorial();
			return;
		}

		if(_normalControlState == NormalControlState.None || _normalControlState == NormalControlState.Disappearing )
		{
			return;
		}

		Debug.Log("HUD: hide controls");
		_callbackDictionary["HideControls"] = onEndTransition;
		if(doHideTopBar)
		{
			HideTopBar();
		}
		bool wasAppearing = (_normalControlState == NormalControlState.Appearing);
		_normalControlState = NormalControlState.Disappearing;
		for(int i = 0; i < NUM_CONTROLS; i++)
		{
			this.onScreenControls[i].transform.localPosition = Vector3.zero;
			this.controlsHelp[i].transform.localPosition = Vector3.zero;
			this.controlsHelp[i].visible = false;
		}
		// Reversing mid-appear starts the hide at the mirrored point of the 0.975 s sequence. For
		// example, 0.3 s into appearing becomes 0.675 s into disappearing, leaving 0.3 s to
		// finish.
		_normalControlAnimTime = wasAppearing ? (0.975f - _normalControlAnimTime) : 0.0f;
	}

	/// <summary>
	/// Runs the staggered slide for normal controls. Each control's local time is the shared time
	/// minus its index × 0.05625 s, clamped to 0–0.75 s. At 0.2 s, left is 0.2 s in, right 0.14375
	/// s, jump 0.0875 s and attack 0.03125 s. Once the 0.975 s total passes, all controls snap to
	/// the end position and the ShowControls or HideControls callback fires.
	/// </summary>
	private void UpdateNormalControls()
	{
		if(Game.Instance == null)
		{
			return;
		}

		float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight * OFF_SCREEN_CONTROLS;
		Vector3 offScreen = new Vector3(0, -controlOffscreen, 0);
		Vector3 onScreen = Vector3.zero;
		float totalAnimationTime = NORMAL_CONTROL_DURATION + NORMAL_CONTROL_DURATION_PART * 4;
		switch(_normalControlState)
		{
		case NormalControlState.Appearing:
			
			_normalControlAnimTime += Game.Instance._pRealDeltaTime;
			if(_normalControlAnimTime >= totalAnimationTime)
			{
				_normalControlState = NormalControlState.Showing;
				_normalControlAnimTime = 0;
				for(int i = 0; i < NUM_CONTROLS; i++)
				{
					this.onScreenControls[i].transform.localPosition = onScreen;
				}
				OnEndCallback("ShowControls");
				return;
			}
			
			for(int i = 0; i < NUM_CONTROLS; i++)
			{
				int idx = CTRL_ORDER[i];
				this.onScreenControls[idx].transform.localPosition = Easing.Ease(Easing.EaseType.StrongEaseInOut, Mathf.Clamp(_normalControlAnimTime - idx * NORMAL_CONTROL_DURATION_PART, 0, NORMAL_CONTROL_DURATION), NORMAL_CONTROL_DURATION, offScreen, onScreen);
			}
			break;
		case NormalControlState.Disappearing:
			
			_normalControlAnimTime += Game.Instance._pRealDeltaTime;
			if(_normalControlAnimTime >= totalAnimationTime)
			{
				_normalControlState = NormalControlState.None;
				_normalControlAnimTime = 0;
				for(int i = 0; i < NUM_CONTROLS; i++)
				{
					this.onScreenControls[i].transform.localPosition = offScreen;
				}
				OnEndCallback("HideControls");
				return;
			}
			
			for(int i = 0; i < NUM_CONTROLS; i++)
			{
				int idx = CTRL_ORDER[i];
				this.onScreenControls[idx].transform.localPosition = Easing.Ease(Easing.EaseType.StrongEaseOut, Mathf.Clamp(_normalControlAnimTime - idx * NORMAL_CONTROL_DURATION_PART, 0, NORMAL_CONTROL_DURATION), NORMAL_CONTROL_DURATION, onScreen, offScreen);
			}
			break;
		case NormalControlState.None:
		default:
			break;

		}
	}

	/// <summary>
	/// Pending completion callbacks keyed by transition name (ShowInstructionBar, ShowControls,
	/// HideControls, WaitForCutScene). There is one slot per name, so a new request replaces the
	/// old callback.
	/// </summary>
	private Dictionary<string, System.Action> _callbackDictionary = new Dictionary<string, System.Action>();

	/// <summary>
	/// Runs and then removes the callback for key; a stored null or a missing key only logs a
	/// warning. The removal happens after the call returns, so anything the callback stores under
	/// the same key is removed too.
	/// </summary>
	private void OnEndCallback(string key)
	{
		System.Action callback = null;
		if(_callbackDictionary.TryGetValue(key, out callback))
		{
			if(callback != null)
			{
				callback();
			}
			else
			{
				Debug.LogWarning("null action in onEndCallback for : " + key);
			}
			_callbackDictionary.Remove(key);
		}
		else
		{
			Debug.LogWarning("no callback found for: " + key);
		}
	}

	/// <summary>
	/// Hidden position of the top bar: 16% of ScreenHeight along positive local Y, recomputed on
	/// each read so it tracks the current screen size.
	/// </summary>
	private Vector3 topBarOffScreen
	{
		get{
			return new Vector3(0, _topBarHideYPerc * Facades<GUILayoutFacade>.Instance.ScreenHeight, 0);
		}
	}
	/// <summary>
	/// Starts the slide in from off screen; does nothing if the bar is already active.
	/// </summary>
	private void ShowTopBar()
	{
		Debug.Log("HUD: Showing top bar.");
		if(_topBarActive)
		{
			return;
		}
		_topBarAnimTime = 0;
		_topBarStart = topBarOffScreen;
		_topBarEnd = Vector3.zero;
		
		topBar.transform.localPosition = _topBarStart;
		EnableTopBar();
		
		_topBarActive = true;
	}

	/// <summary>
	/// Starts the slide out from rest; does nothing if the bar is not active. The bar stays visible
	/// until UpdateTopBar finishes the tween.
	/// </summary>
	private void HideTopBar()
	{
		Debug.Log("HUD: Hiding top bar.");
		if(!_topBarActive)
		{
			return;
		}
		_topBarAnimTime = 0;
		_topBarStart = Vector3.zero;
		_topBarEnd = topBarOffScreen;
		
		topBar.transform.localPosition = _topBarStart;
		EnableTopBar();
		
		_topBarActive = false;
	}

	/// <summary>
	/// Makes the bar visible and resets its contents: battle timer visibility is refreshed and
	/// every mission icon is hidden.
	/// </summary>
	private void EnableTopBar()
	{
		topBar.visible = true;


		UpdateBattleTimerVisibility();
		ClearMissionIcons();

	}

	/// <summary>
	/// Hides the bar at its off-screen position and marks it inactive.
	/// </summary>
	private void DisableTopBar()
	{
		_topBarActive = false;
		topBar.visible = false;
		topBar.transform.localPosition = topBarOffScreen;
	}

	/// <summary>
	/// Eases the top bar over 1 s of real time with OutQuad. After the tween the bar stays at its
	/// end position. A tween that started at zero was a hide, so the bar is then disabled.
	/// </summary>
	private void UpdateTopBar()
	{
		if(Game.Instance == null)
		{
			return;
		}

		if(!topBar.visible)
		{
			return;
		}
		
		_topBarAnimTime += Game.Instance._pRealDeltaTime;
		
		if(_topBarAnimTime >= TOP_BAR_TRANSITION_DURATION)
		{
			topBar.transform.localPosition = _topBarEnd;
			if(_topBarStart == Vector3.zero)
			{
				DisableTopBar();
			}
			
		}
		else if(_topBarAnimTime <= 0)
		{
			topBar.transform.localPosition = _topBarStart;
		}
		else
		{
			topBar.transform.localPosition = Easing.Ease(Easing.EaseType.OutQuad, _topBarAnimTime, TOP_BAR_TRANSITION_DURATION, _topBarStart, _topBarEnd);
		}

	}

	/// <summary>
	/// Set when the pause button opens the pause flow; cleared on layer activation or by
	/// doRefreshHUD. Update does nothing while it is set.
	/// </summary>
	private bool _pauseMenuActive = false;

	/// <summary>
	/// Key-by-key tutorial. Setup places the current control below the screen and its help hint at
	/// rest. Showing enables only that control's key on its first frame and slides the control in
	/// over 1 s. Wait idles until TutorialControlNext sees the right key. HideHelp slides the hint
	/// sideways over 0.5 s, then moves to the next control; after the fourth it ends the tutorial.
	/// </summary>
	private void UpdateTutorialControls()
	{
		if(Game.Instance == null)
		{
			return;
		}

		float controlOffscreen = Facades<GUILayoutFacade>.Instance.ScreenHeight * OFF_SCREEN_CONTROLS;
		Vector3 offScreen = new Vector3(0, -controlOffscreen, 0);
		Vector3 onScreen = Vector3.zero;
		float xOffset = Facades<GUILayoutFacade>.Instance.ScreenWidth / 2.0f;
		switch(_tutorialControlState)
		{
		case TutorialControlState.None:
		case TutorialControlState.Wait:
		default:
			break;
		case TutorialControlState.Setup:
			GUIEd_Object control = onScreenControls[_tutorialCurrentControl];
			GUIEd_Object help = controlsHelp[_tutorialCurrentControl];
			
			control.transform.localPosition = new Vector3(0, -controlOffscreen, 0);
			help.transform.localPosition = onScreen;
			
			_tutorialControlState = TutorialControlState.Showing;
			this._tutorialControlTransitionTime = 0;
			
			break;
		case TutorialControlState.Showing:

			// A timer of exactly zero, set by Setup, marks the first Showing frame.
			if(_tutorialControlTransitionTime == 0)
			{
				Facades<GameUserInputFacade>.Instance.SetEnableKey("left", false);
				Facades<GameUserInputFacade>.Instance.SetEnableKey("right", false);
				Facades<GameUserInputFacade>.Instance.SetEnableKey("fire", false);
				Facades<GameUserInputFacade>.Instance.SetEnableKey("up", false);
				switch(_tutorialCurrentControl)
				{
				case TUT_CTRL_LEFT:
					Facades<GameUserInputFacade>.Instance.SetEnableKey("left", true);
					break;
				case TUT_CTRL_RIGHT:
					Facades<GameUserInputFacade>.Instance.SetEnableKey("right", true);
					break;
				case TUT_CTRL_ATTACK:
					Facades<GameUserInputFacade>.Instance.SetEnableKey("fire", true);
					break;
				case TUT_CTRL_JUMP:
					Facades<GameUserInputFacade>.Instance.SetEnableKey("up", true);
					break;
				default:
					return;
				}
			}

			this._tutorialControlTransitionTime += Game.Instance._pRealDeltaTime;
			
			control = onScreenControls[_tutorialCurrentControl];
			help = controlsHelp[_tutorialCurrentControl];
			
			if(_tutorialControlTransitionTime >= TUTORIAL_CONTROL_DURATION)
			{
				control.transform.localPosition = onScreen;
				_tutorialControlState = TutorialControlState.Wait;
				this._tutorialControlTransitionTime = 0;
			}
			else
			{
				control.transform.localPosition = Easing.Ease(Easing.EaseType.BackEaseOut, this._tutorialControlTransitionTime, TUTORIAL_CONTROL_DURATION, offScreen, onScreen);
			}
			break;
		case TutorialControlState.HideHelp:

			this._tutorialControlTransitionTime += Game.Instance._pRealDeltaTime;
			
			control = onScreenControls[_tutorialCurrentControl];
			help = controlsHelp[_tutorialCurrentControl];
			
			if(_tutorialControlTransitionTime >= TUTORIAL_CONTROL_DURATION / 2.0f)
			{
				_tutorialCurrentControl++;
				if(_tutorialCurrentControl < NUM_CONTROLS)
				{
					_tutorialControlState = TutorialControlState.Setup;
				}
				else
				{
					_tutorialControlState = TutorialControlState.None;
					// Marks the controls as shown so a later HideControls can hide them in normal
					// mode.
					_normalControlState = NormalControlState.Showing;
					OnEndTutorialControls();
				}
				
				help.transform.localPosition = onScreen;
				help.visible = false;
			}
			else
			{
				// Left and right hints leave toward negative X and jump and attack hints toward
				// positive X, each by half the screen width.
				float xDir = xOffset;
				if(_tutorialCurrentControl == TUT_CTRL_RIGHT || _tutorialCurrentControl == TUT_CTRL_LEFT)
				{
					xDir = -xDir;
				}
				help.transform.localPosition = Easing.Ease(Easing.EaseType.BackEaseIn, this._tutorialControlTransitionTime, TUTORIAL_CONTROL_DURATION / 2.0f, onScreen, new Vector3(xDir, 0, 0));
			}
			break;
		}
	}


	
	/// <summary>
	/// Switches to normal controls for the rest of this game flow, re-enables every key and asks
	/// for the start message.
	/// </summary>
	private void OnEndTutorialControls()
	{
		GameFlow.Instance.firstPlayForHUD = false;
		_normalControls = true;
		Facades<GameUserInputFacade>.Instance.SetEnableKey("left", true);
		Facades<GameUserInputFacade>.Instance.SetEnableKey("right", true);
		Facades<GameUserInputFacade>.Instance.SetEnableKey("fire", true);
		Facades<GameUserInputFacade>.Instance.SetEnableKey("up", true);
		RequestTutorialMessage("start");
	}

	/// <summary>
	/// Advances only when the pressed key matches the current control while it is sliding in or
	/// waiting; the control is snapped to rest first.
	/// </summary>
	private void TutorialControlNext(int ctrlId)
	{
		if(_tutorialControlState == TutorialControlState.Wait || _tutorialControlState == TutorialControlState.Showing)
		{
			if(_tutorialCurrentControl == ctrlId)
			{
				GUIEd_Object control = onScreenControls[_tutorialCurrentControl];
				if(control != null)
				{
					control.transform.localPosition = Vector3.zero;
				}
				_tutorialControlState = TutorialControlState.HideHelp;
			}
		}

	}
	
	//Mission Icons
	private void ClearMissionIcons()
	{
		// Hides every mission icon and skips empty slots.
		for(int i = 0, count = missionIcons.Length; i < count; ++i)
		{
			if(missionIcons[i] != null)
			{
				missionIcons[i].visible = false;
			}
		}
	}
	
	/// <summary>
	/// Hidden position of the mission panel: 16% of ScreenHeight along positive local Y.
	/// </summary>
	private Vector3 missionPanelOffScreen
	{
		get{
			return new Vector3(0, Facades<GUILayoutFacade>.Instance.ScreenHeight * _missionBarHideYPerc, 0);
		}
	}
	
	/// <summary>
	/// Shows or hides the panel, the progress bar and the last mission's icon together; hiding also
	/// moves the panel off screen.
	/// </summary>
	private void SetMissionPanelVisible(bool visible)
	{
		Debug.Log("Mission Panel Visible: " + visible);
		
		missionPanel.visible = visible;
		missionProgressBar.visible = visible;
		
		if(_lastDisplayedMissionProgress != string.Empty)
		{
			_missionIconLookup[_lastDisplayedMissionProgress].visible = visible;
		}
		
		if(!visible)
		{
			missionPanel.transform.localPosition = missionPanelOffScreen;
		}
		
		Debug.Log("~SetMissionPanelVisible()");
	}
	
	public void UpdateCurrency()
	{
		currency.textid = GlobalInGameData._pCurrency.ToString();
	}
	
	/// <summary>
	/// Elapsed real time on the mission panel timeline. The setter moves the start stamp so that
	/// the getter returns the assigned value; assigning 1 makes the timeline read 1 s from then on.
	/// </summary>
	private float missionPanelTweenTime
	{
		get{
			return Game.Instance._pRealTime - this._startMissionPanelTweenTime;
		}
		set{
			_startMissionPanelTweenTime = Game.Instance._pRealTime - value;
		}
	}
	
	/* Call this when a point is added to someone's progress towards the next goal 
	 * percent: percentage reached towards the next goal
	 */
	public void RequestMissionUpdate(string missionName, float percent, int current, int next)
	{
		// Updates the counter text, such as 3/10, for any known mission. An update for the mission
		// already tweening applies at once. If its timeline has passed 1 s, it is pulled back to
		// the start of the hold, so the panel stays up another 10 s. A different mission is stored
		// and restarts the timeline from 0 when nothing is pending or nothing is tweening;
		// otherwise it is dropped.
		if(_missionIconLookup.ContainsKey(missionName))
		{
			_sb.Length = 0;
			_sb.Append(current);
			_sb.Append("/");
			_sb.Append(next);
			
			missionCounterText.textid = _sb.ToString();
			
			if(missionName == _lastDisplayedMissionProgress && _tweeningMissionBar)
			{
				if(missionPanelTweenTime > MISSION_PANEL_TRANSITION_TIME)
				{
					missionPanelTweenTime = MISSION_PANEL_TRANSITION_TIME;
				}
				SwitchMission(missionName, percent);
			}
			else if(_nextUpdateMission == string.Empty || !_tweeningMissionBar)
			{
				_nextUpdatePercent = percent;
				_nextUpdateMission = missionName;
				this.missionPanelTweenTime = 0;
				_tweeningMissionBar = true;
				_showingMissionBar = false;
			}
		}
	}
	
	/// <summary>
	/// Makes the panel visible if needed, shows the icon for missionName, hides the previous icon
	/// and sets the bar to percent.
	/// </summary>
	private void SwitchMission(string missionName, float percent)
	{
		if(_missionIconLookup.ContainsKey(missionName))
		{
			if(!missionPanel.isVisible)
			{
				SetMissionPanelVisible(true);
				ClearMissionIcons();
			}
			_missionIconLookup[missionName].visible = true;
			if(_lastDisplayedMissionProgress != string.Empty && _lastDisplayedMissionProgress != missionName)
			{
				_missionIconLookup[_lastDisplayedMissionProgress].visible = false;
			}
			_lastDisplayedMissionProgress = missionName;
			missionProgressBar.currentAmount = percent;
		}
	}
	
	/// <summary>
	/// Runs the panel timeline. On the first frame under 1 s it snaps the panel to rest, applies
	/// the pending mission and clears it. The panel then eases in from off screen with InQuad and
	/// holds from 1 to 11 s. From 11 to 12 s it eases back out with InOutQuad, using the time minus
	/// 11. After 12 s it hides and the timeline stops.
	/// </summary>
	private void UpdateMissionBar()
	{
		if(_tweeningMissionBar)
		{
			Vector3 start = Vector3.zero;
			Vector3 end = missionPanelOffScreen;
			
			float tweenTime = this.missionPanelTweenTime;
			
			if(tweenTime < MISSION_PANEL_TRANSITION_TIME)
			{
				if(!_showingMissionBar)
				{
					missionPanel.transform.localPosition = Vector3.zero;
					SwitchMission(_nextUpdateMission, _nextUpdatePercent);
					_nextUpdateMission = string.Empty;
					_showingMissionBar = true;	
				}
				missionPanel.transform.localPosition = Easing.Ease(Easing.EaseType.InQuad, tweenTime, MISSION_PANEL_TRANSITION_TIME, end, start);
			}
			else if(tweenTime < MISSION_PANEL_ENDWAIT_TIME)
			{

			}
			else if(tweenTime < MISSION_PANEL_END_TIME)
			{
				tweenTime -= MISSION_PANEL_ENDWAIT_TIME;
				missionPanel.transform.localPosition = Easing.Ease(Easing.EaseType.InOutQuad, tweenTime, MISSION_PANEL_TRANSITION_TIME, start, end);
			}
			else
			{
				SetMissionPanelVisible(false);
				_tweeningMissionBar = false;
				_showingMissionBar = false;
			}
		}
	}
	
	/// <summary>
	/// Mech form shows the power-up icons and other forms show the pickup icons; only the visible
	/// set is updated.
	/// </summary>
	private void UpdateBoostIcons()
	{
		if(Game.Instance == null)
		{
			return;
		}
		
		if(Game.Input == null)
		{
			return;
		}
		
		if(Game.Instance.player == null)
		{
			return;
		}
		
		if(Game.Instance.player.isMech)
		{
			powerupHolder.visible = true;
			pickupHolder.visible = false;
			
			foreach(PowerUpIcon powerUpIcon in powerUpIcons)
			{
				powerUpIcon.Update();
			}
		}
		else
		{
			powerupHolder.visible = false;
			pickupHolder.visible = true;
			
			foreach(PickUpIcon pickupIcon in pickupIcons)
			{
				pickupIcon.Update();
			}
		}
	}
	
	#region STICK_INPUT
	/// <summary>
	/// Polls the held touch regions on each call and turns them into held keys.
	/// </summary>
	public void UpdateInput()
	{
		if(Game.Instance == null)
		{
			return;
		}
		
		if(Game.Input == null)
		{
			return;
		}
		
		if(jumpHeld)
		{
			UpdateJump();
		}
		
		if(fireHeld)
		{
			UpdateFire();
		}
		
		if(motionHeld)
		{
			UpdateMotion();
		}
	}

	/// <summary>
	/// Touch position as a fraction of the area's width or height; the thresholds below compare
	/// these fractions against 0.5.
	/// </summary>
	private float GetLeftRightPercentage()
	{
		return (motion.input.currentInputPosition_Object.x) / motion.screenBounds.width;
	}
	
	private float GetUpDownPercentage()
	{
		return (motion.input.currentInputPosition_Object.y) / motion.screenBounds.height;
	}

	private float GetJumpAttackPercentage()
	{
		return attackJump.input.currentInputPosition_Object.x / attackJump.screenBounds.width;
	}

	/// <summary>
	/// Simulates input for L/R movement (Motion)
	/// Treats any press > 50% of stick control as a DOWN press
	/// so will simulate each press as an individual press
	/// </summary>
	private void OnMotionPressed()
	{
		// Between 0.5 and 0.5 plus the dead zone nothing is pressed, but motionHeld still becomes
		// true so UpdateMotion tracks later movement.
		if(Game.Input == null)
		{
			return;
		}
		
		float leftRightPercentage = GetLeftRightPercentage();
		
		if(leftRightPercentage > 0.5f)
		{
			if(leftRightPercentage > (0.5f + horizontalDeadZone))
			{
				Game.Input.RightPressed = true;
			}
		}
		else if(leftRightPercentage < 0.5f - horizontalDeadZone )
		{
			Game.Input.LeftPressed = true;
		}

		motionHeld = true;
	}
	
	/// <summary>
	/// Simulates the Motion Released
	/// Resets all held inputs to 0
	/// </summary>
	private void OnMotionReleased()
	{
		if(Game.Input == null)
		{
			return;
		}
		
		Game.Input.RightHeld = false;
		Game.Input.LeftHeld = false;
		Game.Input.CrouchHeld = false;
		
		motionHeld = false;
	}
	
	/// <summary>
	/// Simulates input for L/R movement (Motion)
	/// Treats any press > 50% of stick control as a HELD press
	/// Simulates holding down the key
	/// </summary>
	private void UpdateMotion()
	{
		// With a dead zone of 0.15, a fraction of 0.7 holds right, 0.3 holds left and 0.5 holds
		// neither. Crouch is tracked independently from the vertical fraction.
		if(Game.Input == null)
		{
			return;
		}
		
		float leftRightPercentage = GetLeftRightPercentage();
		
		if(leftRightPercentage > 0.5f + horizontalDeadZone)
		{
			Game.Input.RightHeld = true;
			Game.Input.LeftHeld = false;
		}	
		else if(leftRightPercentage < 0.5f - horizontalDeadZone )
		{
			Game.Input.RightHeld = false;
			Game.Input.LeftHeld = true;
		}
		else
		{
			Game.Input.RightHeld = false;
			Game.Input.LeftHeld = false;
		}
		
		Game.Input.CrouchHeld = (GetUpDownPercentage() > crouchPercentage);

	}
	
	/// <summary>
	/// Simulates input for Jump/Attack
	/// &lt;0.5 = Attack
	/// &gt;=0.5 = Jump
	/// Simulates pressing the key
	/// </summary>
	private void OnJumpAttackPressed()
	{
		// A fraction of exactly 0.5 counts as jump.
		if(Game.Input == null)
		{
			return;
		}
		
		if(GetJumpAttackPercentage() < 0.5f )
		{
			fireHeld = true;
			Game.Input.FirePressed = true;
		}
		else
		{
			jumpHeld = true;
			Game.Input.JumpPressed = true;
		}
	}
	
	/// <summary>
	/// Simulates the Jump/Attack being released
	/// Resets all input to false (0)
	/// </summary>
	private void OnJumpAttackReleased()
	{
		if(Game.Input == null)
		{
			return;
		}
		
		Game.Input.FireHeld = false;
		Game.Input.JumpHeld = false;
		
		jumpHeld = false;
		fireHeld = false;
	}

	/// <summary>
	/// Keeps jump held. If fire is also held and the touch is back on the attack half, jumpHeld
	/// clears so UpdateFire can press jump again when the touch crosses over.
	/// </summary>
	private void UpdateJump()
	{
		if(Game.Input == null)
		{
			return;
		}
		
		Game.Input.JumpHeld = true;
		
		if(fireHeld && GetJumpAttackPercentage() < 0.5f)
		{
			jumpHeld = false;
		}
	}

	/// <summary>
	/// Keeps fire held; sliding onto the jump half past 0.5 presses jump once and marks it held.
	/// </summary>
	private void UpdateFire()
	{
		if(Game.Input == null)
		{
			return;
		}
		
		Game.Input.FireHeld = true;
		
		if(!jumpHeld && GetJumpAttackPercentage() > 0.5f)
		{
			Game.Input.JumpPressed = true;
			jumpHeld = true;
		}
	}
	#endregion

	/// <summary>
	/// Opens the pause flow only when input exists and the game is not already paused, so it does
	/// nothing while an instruction bar has paused the game.
	/// </summary>
	public void OnPauseButton()
	{
		if(Game.Input == null)
		{
			return;
		}
		
		if(Game.Instance._pPaused)
		{
			return;
		}
		
		Facades<FlowFacade>.Instance.FollowGlobalLink("Pause");
		_pauseMenuActive = true;
	}

	/// <summary>
	/// In battle mode this also begins the ranking system's match. It then shows the next taunt
	/// from a shuffled stack, through ShowTutorialMessage directly and so without the checks in
	/// RequestTutorialMessage. When the stack is empty, the eight indices are drawn into it without
	/// replacement, so every eight calls show each taunt once in random order.
	/// </summary>
	public void ShowEncouragementMessage()
	{
		if(Facades<BattleModeRankingSystem>.Instance != null && GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.BATTLE)
		{
			Facades<BattleModeRankingSystem>.Instance.BeginMatch();
		}
		
		if(_encouragementMessagesToShow == null)
		{
			_encouragementMessagesToShow = new Stack<int>();
		}
		
		if(_encouragementMessagesToShow.Count <= 0)
		{
			List<int> indices = new List<int>(_cEncoragementMessages.Length);
			for(int i = 0; i < _cEncoragementMessages.Length; i++)
			{
				indices.Add(i);
			}
			
			int pick = 0;
			for(int i = 0; i < _cEncoragementMessages.Length; i++)
			{
				// Random.Range with int arguments excludes its maximum, so with 3 indices left
				// pick is 0, 1 or 2.
				pick = Mathf.Clamp(Random.Range(0, indices.Count), 0, _cEncoragementMessages.Length - 1);
				_encouragementMessagesToShow.Push(indices[pick]);
				indices.RemoveAt(pick);
			}
		}
		
		if(_encouragementMessagesToShow != null && _encouragementMessagesToShow.Count > 0)
		{
			int messageIndex = _encouragementMessagesToShow.Pop();
			_messageId = _cEncoragementMessages[messageIndex];
			ShowTutorialMessage();
		}
	}
	
	//HEALTH
	private void UpdateHealth()
	{
		// Turns player health into pip states. Outside mech form one pip is one health point, and
		// health 1 is critical. In mech form a pip is two points, and an odd remainder lights a
		// half pip. Health 5 with upgrade level 8 gives 4 available pips: 2 full, a half pip at
		// index 2 and index 3 empty. Mech health is critical at 2 (one full pip) or 1 (only the
		// half pip).
		if(Game.Instance == null)
		{
			return;
		}
		
		int upgradedHealth = GlobalInGameData.GetUpgadeLevelOfType(GameDefines.UPGRADE.HEALTH);
		int currentHealth = (int)Game.Instance.player._pCurrentHealth;
		int halfPipPos = -1;
		
		_healthCritical = (currentHealth == 1);
		
		if(Game.Instance != null && Game.Instance.player.isMech)
		{
			upgradedHealth = Mathf.FloorToInt(GlobalInGameData.GetUpgadeLevelOfType(GameDefines.UPGRADE.HEALTH) * 0.5f);
			currentHealth = Mathf.FloorToInt(Game.Instance.player._pCurrentHealth * 0.5f);
			
			bool halfPip = ((Game.Instance.player._pCurrentHealth % 2) != 0);
			
			if(halfPip)
			{
				halfPipPos = currentHealth;
			}
			
			_healthCritical = ((currentHealth == 1 && !halfPip) || (currentHealth == 0 && halfPip));
		}
		
		for(int i = 0; i < healthPips.Length; i++)
		{
			healthPips[i].SetActive((i < currentHealth), (i < upgradedHealth), halfPipPos == i);
		}
	}
	
	#region Helper Classes
	/// <summary>
	/// Base for boost icons: the on and off children of _icon, plus the on child's scalable image
	/// anchors.
	/// </summary>
	[System.Serializable]
	public class AnimatedIcon
	{
		public GUIEd_Object _icon;
		protected GUIEd_Object _on;
		protected GUIEd_Object _off;
		
		protected List<Transform> _onAnchors;
		
		/// <summary>
		/// Collects image anchor, then image anchor outline_0, outline_1 and so on. It stops at the
		/// first missing name or after outline_9, and the icon starts in the off look.
		/// </summary>
		public void Initialise()
		{
			_on = _icon.GetGUIObject("on");
			_off = _icon.GetGUIObject("off");
			
			_onAnchors = new List<Transform>();
			_onAnchors.Add(_on.transform.Find("image anchor"));
			Transform outlineAnchor = null;
			int i = 0;
			do
			{
				outlineAnchor = _on.transform.Find("image anchor outline_" + i);
				if(outlineAnchor != null)
				{
					_onAnchors.Add(outlineAnchor);
				}
				i++;
			}while(outlineAnchor != null && i < 10);
			
			_on.visible = false;
			_off.visible = true;
		}
		
		/// <summary>
		/// Scales every collected anchor equally in X and Y and leaves Z at 1.
		/// </summary>
		protected void SetOnScale(float scale)
		{
			Vector3 scale3 = new Vector3(scale, scale, 1);
			
			foreach(Transform anchor in _onAnchors)
			{
				anchor.localScale = scale3;
			}
		}
	}
	
	/// <summary>
	/// Icon number index lights once more than index parts have been collected.
	/// </summary>
	[System.Serializable]
	public class PickUpIcon : AnimatedIcon
	{
		public int index;
		public System.Action<int> onCollected;

		private bool _available = false;
		
		private float _time;
		private float _duration = -1;
		
		/// <summary>
		/// On the change to available it fires onCollected and starts a 2 s pulse; if the count
		/// drops back to index or below, it turns off. With numPartsCollected at 2, icons 0 and 1
		/// are lit.
		/// </summary>
		public void Update()
		{
			if(Game.Instance == null)
			{
				return;
			}
			
			if(_available)
			{
				if(index >= Game.Instance.numPartsCollected)
				{
					_available = false;
					_duration = -1;
				}
			}
			else
			{
				if(index < Game.Instance.numPartsCollected)
				{
					_available = true;
					_time = 0;
					_duration = 2;
					if(onCollected != null)
					{
						onCollected(index);
					}
				}
			}
			_on.visible = _available;
			if(_available && _duration > 0)
			{
				_time += Game.Instance._pRealDeltaTime;
				Animate(_time, _duration);
			}
		}
		/// <summary>
		/// Pulses the scale between 1 and 1.5 through Easing.Wave, then resets it to 1 and sets
		/// _duration to -1 so Update stops animating.
		/// </summary>
		private void Animate(float time, float duration)
		{
			if(time < duration)
			{
				SetOnScale(Easing.Wave(Easing.EaseType.OutQuad, time, duration, 1.0f, 1.5f, 1, Easing.FadeType.None));
			}
			else
			{
				SetOnScale(1);
				_duration = -1;
			}
		}
	}
	
	/// <summary>
	/// Shows the boost for _upgrade as on while GlobalInGameData reports it active, animating it
	/// from the boost's start time.
	/// </summary>
	[System.Serializable]
	public class PowerUpIcon : AnimatedIcon
	{
		public GameDefines.UPGRADE _upgrade;	
		
		public void Update()
		{
			if(Game.Instance == null)
			{
				return;
			}
			
			bool boostActive = GlobalInGameData.GetPowerUpBoostActive(_upgrade);
			_on.visible = boostActive;
			_off.visible = !boostActive;
			
			if(boostActive)
			{
				float time = Game.Instance._pTime - GlobalInGameData.GetPowerUpBoostTime(_upgrade);
				float duration = GlobalInGameData.GetPowerUpBoostDuration(_upgrade);
				
				Animate(time, duration);
			}
		}
		
		/// <summary>
		/// Splits the boost into phases by fraction of its duration: a scale pulse in the first
		/// 10%, steady scale up to 75%, and on/off blinking in the last 25%. A 20 s boost pulses
		/// for 2 s, holds until 15 s and blinks for 5 s. During the blink, on is shown while the
		/// Easing.Wave value exceeds 0.5.
		/// </summary>
		private void Animate(float time, float duration)
		{
			float fadeTime = duration * 0.75f;
			float fadeDuration = duration - fadeTime;
			float expandTime = duration * 0.1f;
			
			if(time < expandTime)
			{			
				SetOnScale(Easing.Wave(Easing.EaseType.OutQuad, time, expandTime, 1.0f, 1.5f, 1, Easing.FadeType.None));
			}
			else if(time > fadeTime)
			{
				time -= fadeTime;
				bool vis = (Easing.Wave(Easing.EaseType.Linear, time, fadeDuration, 0, 1.0f, 6, Easing.FadeType.None) > 0.5f);
				_on.visible = vis;
				_off.visible = !vis;
			}
			else
			{
				if(!Mathf.Approximately(_onAnchors[0].localScale.x ,1.0f))
				{
					SetOnScale(1);
				}
			}
		}
	}
	
	/// <summary>
	/// One pip with on, off and half children; it remembers whether it is lit or half so the
	/// critical blink can restore them.
	/// </summary>
	[System.Serializable]
	public class HealthPip
	{
		public GUIEd_Object _pip;
		
		private bool _healthIsCritical = false;
		
		private bool _isVisible = false;
		private bool _isHalfPip = false;
		
		private GUIEd_Object _on;
		private GUIEd_Object _off;
		private GUIEd_Object _half;
		
		/// <summary>
		/// Tints on and half red once; repeated calls return early, and SetHealthNormal undoes the
		/// tint the same way.
		/// </summary>
		public void SetHealthCritical()
		{
			if(_healthIsCritical)
			{
				return;
			}
			
			_on.uniformColor = Color.red;
			_half.uniformColor = Color.red;
			
			_healthIsCritical = true;
		}
		
		public void SetHealthNormal()
		{
			if(!_healthIsCritical)
			{
				return;
			}
			
			_on.uniformColor = Color.white;
			_half.uniformColor = Color.white;
			
			_healthIsCritical = false;
		}
		
		public void Initialise()
		{
			_on = _pip.GetGUIObject("on");
			_off = _pip.GetGUIObject("off");
			_half = _pip.GetGUIObject("half");
		}
		
		/// <summary>
		/// Outside the critical state this just reapplies the lit and half flags. When critical,
		/// the pip blinks with a one-second period and is lit for the first half of it. At 3.3 s,
		/// (6.6 mod 2) = 0.6 is under 1, so it is up; at 3.7 s the value is 1.4, so it is down. A
		/// half pip keeps its off layer showing under the blinking half.
		/// </summary>
		public void UpdateBlink()
		{
			if(!_healthIsCritical)
			{
				_on.visible = _isVisible;
				_half.visible = _isHalfPip;
				return;
			}
			
			if(Game.Instance == null)
			{
				return;
			}
			
			float timer = (Game.Instance._pTime * 2.0f) % 2.0f;
			bool isPipUp = (timer < 1.0f);
			
			if(_isVisible)
			{
				_on.visible = isPipUp;
				_off.visible = !isPipUp;
			}
			
			if(_isHalfPip)
			{
				_off.visible = true;
				_half.visible = isPipUp;
			}
		}
		
		/// <summary>
		/// A pip shows lit when active and available, shows off when available but not active, and
		/// is fully hidden beyond the upgrade level; half is set independently.
		/// </summary>
		public void SetActive(bool active, bool available, bool halfPip)
		{
			_on.visible = (active && available);
			_half.visible = halfPip;
			_off.visible = (!active && available);
			
			_isVisible = _on.visible;
			_isHalfPip = halfPip;
		}
		
	}
	
	/// <summary>
	/// Fixed pool of labels, each rising over a world position for 0.5 s.
	/// </summary>
	[System.Serializable]
	public class DamageNumbers
	{
		private const float _cTweenDuration = 0.5f;
		
		public GUIEd_Object[] _dnLabels;
		
		public float xPosRandom = 0.05f;
		public float yHeight = 0.1f;
		
		
		private Transform[] _trackableTransform;
		private bool[] _tweening;
		private float[] _curTime;
		private float[] _xVariance;
		private int _numElems;
		
		/// <summary>
		/// Per-slot arrays sized to the label count; must run before Clear, Update or ShowNumber.
		/// </summary>
		public void Initialise()
		{
			_numElems = _dnLabels.Length;
			_trackableTransform = new Transform[_numElems];
			_tweening = new bool[_numElems];
			_curTime = new float[_numElems];
			_xVariance = new float[_numElems];
		}
		
		public void Clear()
		{
			for(int i = 0; i < _numElems; i++)
			{
				_tweening[i] = false;
				_dnLabels[i].visible = false;
			}

		}
		
		/// <summary>
		/// Each busy slot follows its transform in viewport space, scaled to screen size with a
		/// random X offset. It rises by yHeight of the screen height with an OutQuad ease timed
		/// over 0.375 s. A slot is freed after 0.5 s, or as soon as its transform becomes null.
		/// </summary>
		public void Update()
		{		
			if(Game.Instance == null)
			{
				return;
			}
			
			float screenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight;
			float screenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth;
			
			for(int i = 0; i < _numElems; i++)
			{
				if(_tweening[i])
				{
					if(_trackableTransform[i] != null)
					{
						_curTime[i] += Game.Instance._pRealDeltaTime;
						
						if(_curTime[i] >= _cTweenDuration)
						{
							_tweening[i] = false;
							_dnLabels[i].visible = false;	
						}
						else
						{
							Vector3 pos = Game.Instance.gameCamera._pCamera.WorldToViewportPoint(_trackableTransform[i].position);
							float yPos = Easing.Ease(Easing.EaseType.OutQuad, _curTime[i], 0.375f, 0, yHeight);
							yPos *= screenHeight;
							// y is (viewport y − 1) × screenHeight plus the rise, so viewport y
							// 0.75 on an 800-pixel-high layout gives −200 before the rise.
							_dnLabels[i].transform.position = new Vector3(pos.x * screenWidth + (_xVariance[i] * screenWidth), pos.y * screenHeight - screenHeight + yPos, 0);
						}
					}
					else
					{
						_tweening[i] = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Takes the first idle slot; when every slot is busy, the number is not shown.
		/// </summary>
		public void ShowNumber(Transform tf, int numberToShow)
		{	
			if(Game.Instance == null)
			{
				return;
			}
			
			float screenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight;
			float screenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth;
			
			for(int i = 0; i < _numElems; i++)
			{
				if(!_tweening[i])
				{
					Vector3 pos = Game.Instance.gameCamera._pCamera.WorldToViewportPoint(tf.position);
					_xVariance[i] = Random.Range(-xPosRandom, xPosRandom);
					_trackableTransform[i] = tf;
					_dnLabels[i].textid = numberToShow.ToString();
					_dnLabels[i].visible = true;
					_tweening[i] = true;
					_curTime[i] = 0;
					_dnLabels[i].transform.position = new Vector3(pos.x * screenWidth + (_xVariance[i] * screenWidth), pos.y * screenHeight - screenHeight, 0);
					break;
				}
			}
		}
		
	}

	/// <summary>
	/// Stages in the order they run, returning to None after Disappearing.
	/// </summary>
	private enum InstructionBarState
	{
		None = 0,
		Appearing = 1,
		TextAppearing = 2,
		ButtonAppearing = 3,
		Showing = 4,
		ButtonDisappearing = 5,
		Disappearing = 6,
	}

	/// <summary>
	/// None means hidden off screen and Showing means at rest on screen.
	/// </summary>
	private enum NormalControlState
	{
		None = 0,
		Appearing = 1,
		Showing = 2,
		Disappearing = 3,
	}

	/// <summary>
	/// The numeric values do not follow the run order, which is Setup, Showing, Wait, HideHelp,
	/// then Setup again or None.
	/// </summary>
	private enum TutorialControlState
	{
		None = 0,
		Wait = 1,
		Setup = 2,
		HideHelp = 3,
		Showing = 4,
	}
	#endregion

}
