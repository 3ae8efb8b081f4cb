/*
 * Runs an upgrade-buying screen. On activation each UpgradeBar reads its saved level from
 * GlobalInGameData. A buy press spends currency through IncrementBar, writes the new level back
 * and redraws every bar, because one purchase changes what all of them can afford. A pip click
 * instead works out the cumulative cost to a tier of 3, 6 or 9, hands type, level and cost to
 * PurchaseUpgradeScreen and follows a flow link. Currency at activation is kept so a reset can
 * restore it along with each bar's starting level, while a tutorial mode filters presses against
 * per-step TutorialObjects and drives highlights and a bobbing arrow from Update.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using System.Text.RegularExpressions;

public class UpgradeScreen : ScreenBase 
{
	#region Types
	/// <summary>
	/// Holds the three state variants of one pip, found under the bar's pip child; SetBarElements
	/// makes exactly one of the variants that exist visible for each pip.
	/// </summary>
	[System.Serializable]
	public class UpgradePips
	{
		public GUIEd_Object	_button;
		public GUIEd_Object	_default;
		public GUIEd_Object	_canBuy;
		public GUIEd_Object	_bought;

		/// <summary>
		/// index is zero-based, so index 0 looks up "pip_1". Each variant found gets a
		/// non-exclusive input that ignores the click delay; when the pip itself is missing, all
		/// three references are nulled so SetBarElements skips them.
		/// </summary>
		public void Initialise(GUIEd_Object bar, int index) 
		{
			this._button = bar.GetGUIObject("pip_"+(index+1));
			if(this._button != null)
			{
				GUIEd_Input buttonInput = null;
				this._default = this._button.GetGUIObject("default");
				if(this._default != null && this._default.GetComponent<GUIEd_Input>() != null)
				{
					buttonInput = this._default.GetComponent<GUIEd_Input>();
					buttonInput.exclusive = false;
					buttonInput.doIgnoreClickDelay = true;
				}
				this._canBuy = this._button.GetGUIObject("canPurchase");
				if(this._canBuy != null && this._canBuy.GetComponent<GUIEd_Input>() != null)
				{
					buttonInput = this._canBuy.GetComponent<GUIEd_Input>();
					buttonInput.exclusive = false;
					buttonInput.doIgnoreClickDelay = true;
				}
				this._bought = this._button.GetGUIObject("purchased");
				if(this._bought != null && this._bought.GetComponent<GUIEd_Input>() != null)
				{
					buttonInput = this._bought.GetComponent<GUIEd_Input>();
					buttonInput.exclusive = false;
					buttonInput.doIgnoreClickDelay = true;
				}
			}
			else
			{
				this._default = null;
				this._canBuy = null;
				this._bought = null;
			}
		}
	}
	
	/// <summary>
	/// One upgrade type's row: a BUY button with cost text and icon, a can't-afford button and a
	/// pip per level. _initialValue is the level at activation, used by ResetBar; _currentValue is
	/// the live level from 0 to 9 and indexes _costOverrides as the price of the next level.
	/// </summary>
	[System.Serializable]
	public class UpgradeBar
	{
		public GUIEd_Object	_bar;
		[HideInInspector] public GUIEd_Object	_buyButton;
		[HideInInspector] public GUIEd_Object	_cantAfford;
		[HideInInspector] public GUIEd_Object	_cost;
		[HideInInspector] public GUIEd_Object _image;
		public GameDefines.UPGRADE _upgradeType = GameDefines.UPGRADE.INVALID_TYPE;
		[HideInInspector] public UpgradePips[] _pips = new UpgradePips[9];
		
		internal int _initialValue;
		internal int _currentValue;
		
		/// <summary>
		/// Shared by every bar: entry n is the price of going from level n to n+1, so reaching
		/// level 3 from 0 costs 1+5+10 = 16.
		/// </summary>
		public static int[] _costOverrides = new int[9] { 1, 5, 10, 15, 25, 35, 50, 65, 80 };

		/// <summary>
		/// Needs _bar and _upgradeType already set; finds children by name, then seeds both levels
		/// from the saved level so ResetBar returns here.
		/// </summary>
		internal void Initialise() 
		{
			this._buyButton = this._bar.GetGUIObject("BUY");
			this._cost = this._buyButton.GetGUIObject("value");
			this._image = this._buyButton.GetGUIObject("studIcon");
			this._cantAfford = this._bar.GetGUIObject("CANT_AFFORD");
			for(int i=0; i<_pips.Length; ++i) { this._pips[i].Initialise(this._bar, i); }
			
			this._initialValue = GlobalInGameData.GetUpgadeLevelOfType(this._upgradeType, false);
			this._currentValue = _initialValue;
			this.SetBarElements();
		}

		/// <summary>
		/// Buys exactly one level: it refuses at level 9 or when currency is below the next price,
		/// otherwise it deducts, persists the incremented level and redraws this bar only. E.g. at
		/// level 2 with 12 currency it charges 10, leaving 2 and level 3.
		/// </summary>
		internal bool IncrementBar() 
		{
			if(this._currentValue >= 9) { return false; }
			if(GlobalInGameData._pCurrency < _costOverrides[this._currentValue]) { return false; }
			GlobalInGameData._pCurrency -= _costOverrides[this._currentValue];
			GlobalInGameData.SetUpgadeLevelOfType(this._upgradeType, ++this._currentValue);
			this.SetBarElements();
			return true;
		}

		/// <summary>
		/// Restores and persists the activation level; OnResetPressed restores currency before
		/// calling this, so the redraw sees the restored amount.
		/// </summary>
		internal void ResetBar() 
		{
			this._currentValue = this._initialValue;
			GlobalInGameData.SetUpgadeLevelOfType(this._upgradeType, this._currentValue);
			this.SetBarElements();
		}

		/// <summary>
		/// currentCost builds the cumulative price from the current level up to pip i, so a pip
		/// shows can-buy only if every level up to it is affordable. E.g. at level 1 with 20
		/// currency the totals are 5, 15 and 30, so pips 1 and 2 show can-buy and pip 3 onward show
		/// default.
		/// </summary>
		internal void SetBarElements()
		{
			if(this._pips == null) { return; }
			int currentMoney = GlobalInGameData._pCurrency;
			int currentCost = 0;
			bool foundNextUpgrade = false;
			for(int i = 0; i < this._pips.Length; ++i)
			{
				// Added before the null check so a missing pip still counts toward later pips'
				// totals.
				if(i >= this._currentValue) { currentCost += _costOverrides[i]; }
				if(this._pips[i] == null) { continue; }
				
				if(this._pips[i]._bought != null)  
				{
					this._pips[i]._bought.visible = i < this._currentValue;
					this._pips[i]._bought.isInteractive = i < this._currentValue;
				}
				if(this._pips[i]._canBuy != null) 
				{
					this._pips[i]._canBuy.visible = (i >= this._currentValue && currentMoney >= currentCost);
					this._pips[i]._canBuy.isInteractive = (i >= this._currentValue && currentMoney >= currentCost);
					// Set by the first visible can-buy pip; it decides below whether BUY or
					// can't-afford is shown.
					if(foundNextUpgrade == false) { foundNextUpgrade = this._pips[i]._canBuy.visible; }
				}
				if(this._pips[i]._default != null) 
				{
					this._pips[i]._default.visible = (i >= this._currentValue && currentMoney < currentCost);
					this._pips[i]._default.isInteractive = (i >= this._currentValue && currentMoney < currentCost);
				}
			}
			
			// At the top level neither button shows, and the cost text is blanked because
			// _costOverrides has no tenth entry.
			bool purchasedAll = this._currentValue >= 9;
			if(_cantAfford != null) 
			{
				this._cantAfford.visible = !purchasedAll && !foundNextUpgrade;
				this._cantAfford.isInteractive = !purchasedAll && !foundNextUpgrade;
			}
			if(this._buyButton != null) 
			{
				this._buyButton.visible = !purchasedAll && foundNextUpgrade;
				this._buyButton.isInteractive = !purchasedAll && foundNextUpgrade;
			}
			if(this._cost != null) 
			{
				// Shows the single next-level price, which is what IncrementBar charges, not the
				// cumulative pip total.
				this._cost.guiText = (this._currentValue >= 9) ? string.Empty : _costOverrides[this._currentValue].ToString();
				this._cost.visible = true;
			}
			if(this._image != null)
			{
				this._image.visible = !purchasedAll;
			}
		}

		/// <summary>
		/// Sums prices from the current level up to, but not including, index level, giving the
		/// cost to reach that level. It returns 0 when level exceeds the pip count, when the bar is
		/// at 9, or when the bar is already at or past level. E.g. current 4 and level 6 gives
		/// 25+35 = 60.
		/// </summary>
		internal int GetCumulativeCostForLevel(int level) 
		{
			int cost = 0;
			if(this._pips == null) { return cost; }
			if(level > this._pips.Length) { return cost; }
			if(this._currentValue >= 9) { return cost; }
			for(int i = this._currentValue; i < level; ++i) { cost += _costOverrides[i]; }
			return cost;
		}

		/// <summary>
		/// True at the same tiers that _pLevelPressed rounds to; OnAddPressed uses it to open the
		/// purchase screen on reaching one.
		/// </summary>
		internal bool IsOnMilestoneLevel() 
		{
			return (this._currentValue == 3 || this._currentValue == 6 || this._currentValue == 9);
		}
	}

	/// <summary>
	/// Values index _tutorialObjects; NUM_TUT_STATES equals TUT_NONE, so TUT_NONE gets no slot.
	/// </summary>
	public enum TUT_STATE
	{
		TUT_INTRO,
		TUT_HEALTH1,
		TUT_HEALTH2,
		TUT_HEALTH3,
		TUT_OTHER_SPEND,
		TUT_FIGHT,
		TUT_NONE,
		NUM_TUT_STATES = TUT_NONE
	}
	#endregion

	#region Variables
	public GUIEd_Object _tutorialArrow;

	// local private variables
	private const float _cMinPulseAlpha = 0.25f;
	/// <summary>
	/// Currency floor applied when the intro tutorial starts, after all levels are zeroed.
	/// </summary>
	private const int _cTutorialMinCurrency = 17;
	/// <summary>
	/// Currency captured at activation; OnResetPressed puts it back.
	/// </summary>
	private int _initalCurrency;
	/// <summary>
	/// Bar index from the last pip click, -1 when no bar matched.
	/// </summary>
	private int _upgradeIndex = -1;
	private int _upgradeCost;
	private int _levelPressed;
	/// <summary>
	/// Screen position the tutorial arrow aims at; Vector2.zero means no target and stops
	/// UpdateTutorialArrow.
	/// </summary>
	private Vector2 _arrowTarget = Vector2.zero;
	/// <summary>
	/// Set when a validated tutorial button continues the flow, and consumed by the next Update,
	/// deferring the advance by one frame.
	/// </summary>
	private bool _conintueOnNextUpdate;
	private float _effectTimer;
	/// <summary>
	/// Oscillates between 0.5 and 1 to bob the arrow.
	/// </summary>
	private float _effectParametric;
	private float _lastAddButtonPressTime;
	private GameDefines.UPGRADE _upgradeType = GameDefines.UPGRADE.INVALID_TYPE;
	private LitJson.JsonData _tutorialData;
	private AssistantLayer _assistantLayer;
	private PurchaseUpgradeScreen _upgradeScreen;
	/// <summary>
	/// Scratch buffer for pip-argument parsing, replaced by each Split.
	/// </summary>
	private string[] _dummyStringArray = new string[2];
	private UpgradeScreen.TUT_STATE _tutState = UpgradeScreen.TUT_STATE.TUT_NONE;
	private List<Highlight> _activeHighlights = new List<Highlight>();

	// intentionally parsed/serialised variables
	[SerializeField] private UpgradeScreen.UpgradeBar[] _upgradeBars = new UpgradeScreen.UpgradeBar[5];
	/// <summary>
	/// One entry per tutorial step, indexed by (int)TUT_STATE.
	/// </summary>
	[SerializeField] private TutorialObjects[] _tutorialObjects = new TutorialObjects[(int)TUT_STATE.NUM_TUT_STATES];

	/// <summary>
	/// Pool of assistant messages; one is picked at random after a loss.
	/// </summary>
	public static string[] hintMessageIds = new string[21] {	"hints/assistant_motivators1",
																"hints/assistant_motivators2",
																"hints/assistant_motivators3",
																"hints/assistant_motivators4",
																"hints/assistant_motivators5",
																"hints/assistant_motivators6",
																"hints/assistant_upgrade_to_win1",
																"hints/assistant_upgrade_to_win2",
																"hints/assistant_upgrade_to_win3",
																"hints/assistant_upgrade_to_win4",
																"hints/assistant_upgrade_to_win5",
																"hints/health_icon_upgrades_can1",
																"hints/health_icon_upgrades_can2",
																"hints/jump_icon_upgrades_can1",
																"hints/jump_icon_upgrades_can2",
																"hints/melee_icon_upgrades_can1",
																"hints/melee_icon_upgrades_can2",
																"hints/range_icon_upgrades_can1",
																"hints/range_icon_upgrades_can2",
																"hints/speed_icon_upgrades_can1",
																"hints/speed_icon_upgrades_can2"
	};

	#endregion

	#region Properties - Custom
	/// <summary>
	/// Rounds any level to a tier: 3 or below (including 0 or negatives) gives 3, 4 to 6 gives 6,
	/// anything higher gives 9.
	/// </summary>
	private int _pLevelPressed
	{
		get { return this._levelPressed; }
		set 
		{ 
			if(value <= 3) { this._levelPressed = 3; }
			else if(value <= 6) { this._levelPressed = 6; }			
			else { this._levelPressed = 9; }
		}
	}

	/// <summary>
	/// Static, so it reflects the last activation of any instance; cleared on each activation and
	/// set when location data has a tutorial key.
	/// </summary>
	internal static bool _tutorial = false;

	/// <summary>
	/// Needs all three: the flag, a step other than TUT_NONE, and the assistant layer found at
	/// activation; OnScreenDeactivated drops the layer, which ends tutorial mode.
	/// </summary>
	private bool _pIsInTutorialMode 
	{
		get 
		{
			return (_tutorial && this._tutState != UpgradeScreen.TUT_STATE.TUT_NONE && this._assistantLayer != null);
		}
	}
	#endregion

	#region Methods - UnityEngine
	/// <summary>
	/// Hooks the screen callbacks and registers this instance with Facades&lt;UpgradeScreen&gt;.
	/// </summary>
	private void Awake()
	{
		if(base.screen != null)
		{
			base.screen.onScreenActivated		= OnScreenActivated;
			base.screen.onScreenDeactivated	= OnScreenDeactivated;
		}
		Facades<UpgradeScreen>.Register(this);
	}

	/// <summary>
	/// Order matters: tutorial setup may zero levels and raise currency, and only afterwards are
	/// _initalCurrency captured and bars initialised, so reset returns to that starting point and
	/// bars draw the zeroed levels.
	/// </summary>
	private void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		this._effectTimer = 0.0f;
		_tutorial = false;

		// Retreieve falling case for determining of we're presenting hints
		bool didLose = false;
		if(Facades<FlowFacade>.Instance != null)
		{
			Facades<FlowFacade>.Instance.SetFlowCondition("firstVisitToMBU", false);
			// Read and then cleared so a hint is offered once per loss.
			didLose = Facades<FlowFacade>.Instance.GetFlowCondition("didLose");
			Facades<FlowFacade>.Instance.SetFlowCondition("didLose", false);
		}
		
		if(this._tutorialArrow != null) 
		{
			this._tutorialArrow.visible = false;
		}

		if(locationData != null)
		{
			this._tutorialData = locationData.TryGet("tutorial");
			if(this._tutorialData != null) 
			{
				_tutorial = true;
				// The intro step sets every upgrade type from JUMP up to NUM_TYPES back to level
				// 0.
				if(this._tutorialData.ToString() == TUT_STATE.TUT_INTRO.ToString())
				{
					for(GameDefines.UPGRADE upgrade=GameDefines.UPGRADE.JUMP; upgrade<GameDefines.UPGRADE.NUM_TYPES; ++upgrade) // just initialised to 0
					{
						GlobalInGameData.SetUpgadeLevelOfType(upgrade, 0);
					}
					if(GlobalInGameData._pCurrency < _cTutorialMinCurrency) { GlobalInGameData._pCurrency = _cTutorialMinCurrency; }
				}
				// The assistant layer is looked up only in tutorial, so outside it
				// _pIsInTutorialMode stays false.
				if(this._assistantLayer == null) 
				{
					this._assistantLayer = Facades<GUILayoutFacade>.Instance.GetScreen("assistantHologram").GetComponent<AssistantLayer>();
				}
				this._tutorialData = null;
			}
		}

		this._initalCurrency = GlobalInGameData._pCurrency;
		this._upgradeScreen	= Facades<PurchaseUpgradeScreen>.Instance;
		if(this._upgradeBars == null) { return; }
		for(int i = 0; i < this._upgradeBars.Length; ++i)
		{
			if(this._upgradeBars[i] == null) { continue; }
			this._upgradeBars[i].Initialise();
		}

		Debug.Log("UpgradeScreen: Did lose? ["+didLose+"]. Is tutorial? ["+_tutorial+"]");		
		if(didLose && !_tutorial)
		{
			Debug.Log("<color=red>Starting Coroutine</color>");
			// A hint is shown only after a loss outside the tutorial.
			StartCoroutine(waitToShowTutorialHint(locationData));
		}
	}

	/// <summary>
	/// Waits for the end of the frame, then shows one random hint; integer Random.Range excludes
	/// its upper bound, so indices 0 to 20 are possible.
	/// </summary>
	private System.Collections.IEnumerator waitToShowTutorialHint(JsonData locationData)
	{
		yield return new WaitForEndOfFrame();

		NavigationLayer nav = Facades<NavigationLayer>.Instance;
		
		List<string> messagesQueue = new List<string>();
		messagesQueue.Add(hintMessageIds[UnityEngine.Random.Range(0,hintMessageIds.Length)]);
		nav.ShowAssistant(messagesQueue, true, false, locationData);
	}

	/// <summary>
	/// Clearing the assistant layer ends tutorial mode until the next activation looks it up again.
	/// </summary>
	private void OnScreenDeactivated() 
	{
		this.StopHighlights();
		this._assistantLayer = null;
	}

	/// <summary>
	/// Zeroing _arrowTarget stops arrow repositioning; each tracked highlight is hidden and the
	/// list emptied.
	/// </summary>
	private void StopHighlights() 
	{
		this._arrowTarget = Vector2.zero;
		if(this._activeHighlights.Count > 0) 
		{
			for(int i=0; i<this._activeHighlights.Count; ++i) 
			{
				if(this._activeHighlights[i] == null) { continue; }
				this._activeHighlights[i].Hide();
			}
			this._activeHighlights.Clear();
		}
	}
	
	/// <summary>
	/// A pending continue is handled first and returns early, so that frame skips the arrow update;
	/// in tutorial mode it advances the assistant, otherwise it follows Continue.
	/// </summary>
	private void Update()
	{
        if (this._conintueOnNextUpdate) 
		{
			this._conintueOnNextUpdate = false;
			if(this._pIsInTutorialMode) 
			{
				this._assistantLayer.OnButton();
				return; 
			}
			if(Facades<FlowFacade>.Instance != null)
			{
				Facades<FlowFacade>.Instance.FollowLink("Continue");
				return;
			}
		}

		this._effectTimer 		+= Time.deltaTime;
		// The angle (t*180) mod 180 degrees repeats every second, so the sine runs 0 to 1 to 0 and
		// the value runs 0.5 to 1 to 0.5.
		this._effectParametric 	= 0.5f + Mathf.Sin((this._effectTimer * 180f) % 180f * Mathf.Deg2Rad) * 0.5f;

		this.UpdateTutorialArrow();
	}
	
	/// <summary>
	/// Centres the arrow horizontally on the target and lifts it by half to all of its height as
	/// _effectParametric moves.
	/// </summary>
	void UpdateTutorialArrow()
	{
		if(this._pIsInTutorialMode == false) { return; }
		
		if(_arrowTarget == Vector2.zero) { return; }

		if(this._tutorialArrow == null) { return; }
		this._tutorialArrow.isVisible   = true;
		this._tutorialArrow.pixelOffsetX = this._arrowTarget.x - (this._tutorialArrow.pixelWidth * 0.5f);
		this._tutorialArrow.pixelOffsetY = this._arrowTarget.y + (this._tutorialArrow.pixelHeight * this._effectParametric);
	}
	#endregion

	#region Methods - Custom
	/// <summary>
	/// Ignored in tutorial mode. Logs a shop-access metric for the bar whose can't-afford button
	/// was pressed, then follows PurchasePoints even if no bar matched.
	/// </summary>
	private void OnAddPressed_NoPoints(GUIEd_Object btnPressed) 
	{
		if(this._pIsInTutorialMode) { return; }
		
		if(btnPressed != null && this._upgradeBars != null)
		{
			for(int i = 0; i < this._upgradeBars.Length; ++i)
			{
				if(this._upgradeBars[i] == null) { continue; }
				if(this._upgradeBars[i]._cantAfford == null) { continue; }
				if(this._upgradeBars[i]._cantAfford != btnPressed) { continue; }
				Facades<TrackingFacade>.Instance.setMetricData("shopAccessButton", "MBU: "+this._upgradeBars[i]._upgradeType);
				Facades<TrackingFacade>.Instance.LogCustomMetric("ShopAccessButton");
			}
		}
		
		Facades<FlowFacade>.Instance.FollowLink("PurchasePoints");
	}

	private void OnAddPressed(GUIEd_Object btnPressed) 
	{
        // Presses within one real-time second of the last accepted one are dropped.
        if (Time.realtimeSinceStartup < this._lastAddButtonPressTime + 1f) { return; }
        this._lastAddButtonPressTime = Time.realtimeSinceStartup;

        Debug.Log("OnAddPressed");
		// In tutorial mode only objects allowed by the current step pass, and validation may queue
		// a continue.
		if(this._pIsInTutorialMode && !this.ValidateButtonForTutorial(ref btnPressed)) { return; }
		if(btnPressed == null) { return; }
		if(this._upgradeBars == null) { return; }
		for(int i = 0; i < this._upgradeBars.Length; ++i)
		{
			if(this._upgradeBars[i] == null) { continue; }
			if(this._upgradeBars[i]._buyButton == null) { continue; }
			if(this._upgradeBars[i]._buyButton != btnPressed) { continue; }
			// A refused purchase leaves state unchanged and moves on to the next bar.
			if(this._upgradeBars[i].IncrementBar() == false) { continue; }
			// Every bar is redrawn because the spent currency changes affordability on all of
			// them.
			RefreshAllBars();
			// Reaching level 3, 6 or 9 opens the purchase screen for that tier and stops the loop.
			if(this._upgradeBars[i].IsOnMilestoneLevel()) 
			{	
				UpgradeMilestoneBought(this._upgradeBars[i]._upgradeType, this._upgradeBars[i]._currentValue);
				return;
			} 
		}
	}

	/// <summary>
	/// Bars without a BUY button are skipped.
	/// </summary>
	private void RefreshAllBars()
	{
		if(this._upgradeBars == null) { return; }
		for(int i = 0; i < this._upgradeBars.Length; ++i)
		{
			if(this._upgradeBars[i] == null) { continue; }
			if(this._upgradeBars[i]._buyButton == null) { continue; }
			this._upgradeBars[i].SetBarElements();
		}
	}
	
	/// <summary>
	/// Undoes purchases since activation: currency is restored first, then each bar restores,
	/// persists and redraws its activation level.
	/// </summary>
	private void OnResetPressed() 
	{
		if(this._upgradeBars == null) { return; }
		GlobalInGameData._pCurrency = this._initalCurrency;
		for(int i = 0; i < this._upgradeBars.Length; ++i)
		{
			if(this._upgradeBars[i] == null) { continue; }
			this._upgradeBars[i].ResetBar();
		}	
	}

	/// <summary>
	/// The argument is a type name and a number joined by an underscore; in tutorial mode any
	/// "_TUT_" suffix is stripped first. E.g. name_2 becomes "name 2", splits into name and "2",
	/// and 2*3 gives tier 6 with the cost from the current level to 6.
	/// </summary>
	private void UpgradePipClicked(string typeAndLevel) 
	{
		if(this._pIsInTutorialMode && this.ValidatePipForTutorial(ref typeAndLevel) == false) { return; }
		if(DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.UPGRADE_SCREEN)) 
		{ Debug.Log("UpgadeScreen::UpgradePipClicked - Click Registered but unvalidated"); }

		if(this._upgradeBars == null) { return; }
		typeAndLevel = typeAndLevel.Replace('_',' ');
		this._dummyStringArray = typeAndLevel.Split(' ');
		if(this._dummyStringArray.Length <= 1) { return; }
		if(this._dummyStringArray[0] == null) { return; }
		this._upgradeType = GameDefines.GlobalDefines.GetUpgradeByName(this._dummyStringArray[0]);
		this._upgradeIndex = GetUpgradeBarIndexByType(this._upgradeType);
		if(this._upgradeIndex == -1) { return; }
		if(this._upgradeIndex >= this._upgradeBars.Length) { return; }
		if(this._upgradeBars[this._upgradeIndex] == null) { return; }
		if(this._dummyStringArray[1] == null) { return; }
		// Convert.ToInt32 throws on text that is not numeric.
		this._pLevelPressed = System.Convert.ToInt32(this._dummyStringArray[1])*3;
		this._upgradeCost	= this._upgradeBars[this._upgradeIndex].GetCumulativeCostForLevel(this._pLevelPressed);
		if(DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.UPGRADE_SCREEN)) 
		{
			Debug.Log("UpgadeScreen::UpgradePipClicked - ARGUMENT: "+typeAndLevel+"  - TYPE: "+this._upgradeType.ToString()+"  - LEVEL: "+this._pLevelPressed.ToString()+"  - COST: "+this._upgradeCost.ToString());
			if(this._upgradeBars[this._upgradeIndex]._currentValue >= this._pLevelPressed)
				Debug.Log("UpgadeScreen::UpgradePipClicked - UPGRADE ALREADY OWNED");
			else if(this._upgradeCost <= GlobalInGameData._pCurrency)
				Debug.Log("UpgadeScreen::UpgradePipClickedAffordable - UPGRADE AFFORDABLE");
			else
				Debug.Log("UpgadeScreen::UpgradePipClickedCantAfford - UPGRADE UN-AFFORDABLE");
		}
		// Nothing is handed on without the purchase screen; in tutorial mode the assistant
		// advances instead of following PurchaseUpgrade.
		if(this._upgradeScreen != null)
		{
			this._upgradeScreen._pUpgradeCost	= this._upgradeCost;
			this._upgradeScreen._pUpgradeType	= this._upgradeType;
			this._upgradeScreen._pUpgradeLevel	= this._pLevelPressed;
			if(this._pIsInTutorialMode) 
			{
				this._assistantLayer.OnButton();
				return; 
			}
			if(Facades<FlowFacade>.Instance != null)
			{
				Facades<FlowFacade>.Instance.FollowLink("PurchaseUpgrade");
				return;
			}
		}
	}

	/// <summary>
	/// Hands type and tier to the purchase screen after a milestone purchase, leaving _pUpgradeCost
	/// as it was; 3, 6 and 9 pass through _pLevelPressed unchanged.
	/// </summary>
	private void UpgradeMilestoneBought(GameDefines.UPGRADE type, int level)
	{
		if(this._upgradeBars == null) { return; }
		this._upgradeType = type;
		this._pLevelPressed = level;

		if(this._upgradeScreen != null)
		{
			this._upgradeScreen._pUpgradeType	= this._upgradeType;
			this._upgradeScreen._pUpgradeLevel	= this._pLevelPressed;
			Facades<FlowFacade>.Instance.FollowLink("PurchaseUpgrade");
			return;
		}
	}
	
	/// <summary>
	/// Returns the first bar with that type, or -1 for INVALID_TYPE, no bars or no match.
	/// </summary>
	private int GetUpgradeBarIndexByType(GameDefines.UPGRADE upgradeType) 
	{
		int index = -1;
		if(upgradeType == GameDefines.UPGRADE.INVALID_TYPE) { return index; }
		if(this._upgradeBars == null) { return index; }
		for(int i = 0; i < this._upgradeBars.Length; ++i)
		{
			if(this._upgradeBars[i] == null) { continue; }
			if(this._upgradeBars[i]._upgradeType != upgradeType) { continue; }
			index = i;
			break;
		}
		return index;
	}

	/// <summary>
	/// Clears old highlights and the arrow, then for the new step aims the arrow and shows
	/// highlights from its objects; TUT_NONE only clears.
	/// </summary>
	public void ChangeToTutorialState(TUT_STATE state) 
	{
		this.StopHighlights();
		if(this._tutorialArrow != null) 
		{
			this._tutorialArrow.visible = false;
		}

		this._tutState 	= state;
		if(this._tutState == UpgradeScreen.TUT_STATE.TUT_NONE) { return; }

		if(this._tutorialObjects == null) { return; }
		if(this._tutorialObjects[(int)state] == null) { return; }
		if(this._tutorialObjects[(int)state]._obj == null) { return; } 
		if(this._tutorialObjects[(int)state]._obj.Length == 0) { return; }
		for(int i = 0; i < this._tutorialObjects[(int)state]._obj.Length; ++i)
		{
			if(this._tutorialObjects[(int)state]._obj[i] == null) { continue; } 
			if(this._tutorialObjects[(int)state]._obj[i]._guiObj == null) { continue; }
			// In TUT_INTRO every object aims the arrow, but at the assistant's okBtn rather than
			// at itself; with several arrowed objects, the last one wins.
			if(this._tutorialObjects[(int)state]._obj[i]._hasArrow || this._tutState == UpgradeScreen.TUT_STATE.TUT_INTRO)
			{
				if((this._tutorialArrow != null) && (this._tutorialArrow.GuiCamera != null))
				{
					GUIEd_Object target = (this._tutState == UpgradeScreen.TUT_STATE.TUT_INTRO) ? Facades<GUILayoutFacade>.Instance.GetScreen("assistantHologram").GetGUIObject("okBtn") : this._tutorialObjects[(int)state]._obj[i]._guiObj;
					this._arrowTarget				= this._tutorialArrow.GuiCamera.WorldToScreenPoint(target.GetWorldSpaceRect().center);
					// Lowers the target point by three quarters of the target's height; for the
					// intro it is also raised by 40% of the screen height.
					this._arrowTarget.y                 -= (target.screenBounds.height * 0.75f) - ((this._tutState == UpgradeScreen.TUT_STATE.TUT_INTRO) ? Screen.height * 0.4f : 0.0f);
					this._tutorialArrow.pixelOffsetX 	= this._arrowTarget.x - (this._tutorialArrow.pixelWidth * 0.5f);
					this._tutorialArrow.pixelOffsetY 	= this._arrowTarget.y + (this._tutorialArrow.pixelHeight * 0.5f);
				}
			}
			if(this._tutorialObjects[(int)state]._obj[i]._shouldHighlight)
			{
				// Highlights are tracked so StopHighlights can hide them on the next step or on
				// deactivation.
				Highlight newHighlightEnabler = this._tutorialObjects[(int)state]._obj[i]._guiObj.GetComponentInChildren<Highlight>();
				if(newHighlightEnabler != null) 
				{
					newHighlightEnabler.Show();
					this._activeHighlights.Add(newHighlightEnabler);
				}
			}
		}
	}

	/// <summary>
	/// Accepts only a listed object for the current step that has _allowsInteraction; its
	/// _continuesFlow queues the next-Update continue. Missing or empty lists reject the press.
	/// </summary>
	private bool ValidateButtonForTutorial(ref GUIEd_Object btnPressed) 
	{
		if(this._pIsInTutorialMode == false) { return true; }
		if(this._tutorialObjects == null) { return false; }
		if(this._tutorialObjects[(int)this._tutState] == null) { return false; }
		if(this._tutorialObjects[(int)this._tutState]._obj == null) { return false; } 
		if(this._tutorialObjects[(int)this._tutState]._obj.Length == 0) { return false; }
		
		for(int i = 0; i < this._tutorialObjects[(int)this._tutState]._obj.Length; ++i)
		{
			if(this._tutorialObjects[(int)this._tutState]._obj[i]._allowsInteraction == false) { continue; }
			if(this._tutorialObjects[(int)this._tutState]._obj[i]._guiObj != btnPressed) { continue; }
			this._conintueOnNextUpdate = this._tutorialObjects[(int)this._tutState]._obj[i]._continuesFlow;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pip arguments carry a step name after "_TUT_". The press passes only if the first state
	/// whose name contains that suffix is the current step, so a suffix "HEALTH" matches
	/// TUT_HEALTH1.
	/// </summary>
	private bool ValidatePipForTutorial(ref string text) 
	{
		if(this._pIsInTutorialMode == false) { return true; }

        if(!text.Contains("_TUT_")) { return false; }
		this._dummyStringArray = System.Text.RegularExpressions.Regex.Split(text, "_TUT_");
		// Trimmed before the length check, so the caller gets the stripped form even when
		// validation fails.
		text = this._dummyStringArray[0];
		if(this._dummyStringArray.Length <= 1) { return false; }
		bool found = false;
		
		for(int i = 0; i < (int)UpgradeScreen.TUT_STATE.NUM_TUT_STATES; ++i)
		{
			string tutStateString = ((UpgradeScreen.TUT_STATE)i).ToString();
			if(tutStateString.Contains(this._dummyStringArray[1])) 
			{
				found = (i == (int)this._tutState);
				break;
			}
		}
		return found;
	}
	#endregion
}
