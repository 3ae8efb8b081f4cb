/*
 * Runs a points-purchase screen as a state machine. Enabling it resets its state and starts an
 * internet test, which asks PurchaseFacade for product data and moves to a buy layout once data
 * arrives; that layout is either text-only or shows a 3D character model. A purchase goes from buy
 * to confirm, then through a padlock that must be held, then to a store call whose success or
 * failure event sets the final state. SwitchToState hides the old state's objects, shows the new
 * state's objects and runs each state's entry actions. Update runs a per-state poll that mostly
 * watches FlowFacade.CurrentLocation to return to the buy state, and animates spinner bars and a
 * padlock pin from elapsed time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Purchase points screen.
/// </summary>
public class PurchasePointsScreen : MechScreenBase3D
{
    /// <summary>
    /// Serialized holder for the objects shown in one state; the outer array is indexed by the
    /// STATE value.
    /// </summary>
    [System.Serializable]
    public class StateVisibleObjects
    {
        public List<GUIEd_Object> _objects = new List<GUIEd_Object>();
    }

    /// <summary>
    /// Grace period after entering a state. The confirm, padlock-confirm, success, fail and
    /// tutorial polls do not read the flow location until _timeInState reaches it, and the internet
    /// test shears the flow stack only during it.
    /// </summary>
    private const float _cDebounceTime = 0.5f;
    /// <summary>
    /// Once _timeInState reaches this in INTERNET_TEST, the poll switches to INTERNET_FAIL; product
    /// callbacks that arrive later are then ignored by their state check.
    /// </summary>
    private const float _cInternetTestTimeout = 10.0f; // seconds (constant)

    /// <summary>
    /// Child paths looked up under each purchase row in Awake; the path with a slash names a label
    /// nested inside the button.
    /// </summary>
    private const string POINTS_AMOUNT_LABEL = "pointsAmountLbl";
    private const string PURCHASE_BUTTON_LABEL = "purchaseBtn/costLbl";
    private const string PURCHASE_BUTTON = "purchaseBtn";
    private const string CREDITS_ICON = "creditsIcon";

    //Body copy text ids
    private const string PARENTAL_GATE_1 = "PARENTAL_GATE_INFO";
    /// <summary>
    /// Localisation ids written to _textBoxRight.textid when the matching state is entered.
    /// </summary>
    private const string PARENTAL_GATE_2 = "PARENTAL_GATE_INFO_2";
    private const string CONFIRM_PURCHASE = "CONFIRM_PURCHASE";
    private const string WAITING_FOR_STORE = "WAITING_FOR_APP_STORE";
    private const string PURCHASE_SUCCESS = "PURCHASE_SUCCESS";
    private const string PURCHASE_FAIL = "PURCHASE_FAILED";
    private const string TRYING_TO_CONNECT = "CONNECTION_TEST";
    private const string CONNECTION_FAIL = "CONNECTION_FAIL";

    //PURCHASE STATES
    enum STATE : int
    {
        /// <summary>
        /// Values double as indexes into _visibleObjects, so their order must match the serialized
        /// array; NUM_STATES sizes that array and also serves as the "no state yet" value.
        /// </summary>
        PADLOCK_INIT = 0,
        BUY_TEXT, //FROM FLOWCHART (Classic Version, no model)
        CONFIRM,
        PADLOCK_CONFIRM,
        SPINNER,
        PURCHASE_SUCCESS,
        PURCHASE_FAIL,
        TUTORIAL,
        INTERNET_TEST,
        INTERNET_FAIL,
        BUY_MODEL,

        NUM_STATES,
        INVALID = NUM_STATES
    }

    /// <summary>
    /// Handles for one purchase row; row i is filled from product i in LookUpAndSetProductData.
    /// </summary>
    internal class Row
    {
        internal GUIEd_Object _points;
        internal GUIEd_Object _cost;
        internal GUIEd_Object _button;
        internal GUIEd_Object _creditsIcon;

        /// <summary>
        /// Stays at this placeholder until LookUpAndSetProductData copies a product id into it.
        /// </summary>
        internal string _productKey = "INVALID";
    }

    /// <summary>
    /// Starting at NUM_STATES makes the hide step of the first SwitchToState return early, since
    /// HideOrShowItemsInState rejects values at or past NUM_STATES.
    /// </summary>
    private STATE _stateCurrent = STATE.NUM_STATES;
    private STATE _statePrevious = STATE.NUM_STATES;

    public string _poolBundleName;
    /// <summary>
    /// Seconds the padlock must be held to pass a gate, and also the cycle length of the waiting
    /// animations.
    /// </summary>
    public float _timeGate = 4.0f;
    public GUIEd_Object _padlockPinToMove;
    public GUIEd_Object _spinner;
    public GUIEd_Object _textBoxRight;
    public GUIEd_Object _backGroundLeft;

    public GUIEd_Object _charName;
    public GUIEd_Object _charDesctiption;
    public GUIEd_Object _charPrice;
    public GUIEd_Object _padlockButton;

    //Body Copy
    public StateVisibleObjects[] _visibleObjects = new StateVisibleObjects[(int)STATE.NUM_STATES];

    //Button Stuff
    public GUIEd_Object[] _purchaseRows;

    /// <summary>
    /// Built in Awake with one entry per _purchaseRows element; stays null if no rows are assigned.
    /// </summary>
    private Row[] _rows;

    /// <summary>
    /// Set by OnLockPressed and cleared on release or when a gate completes. _lockPressedTime holds
    /// realtimeSinceStartup at the press, so the hold timer ignores time scale.
    /// </summary>
    private bool _lockedHeld = false;
    private float _lockPressedTime = 0;
    /// <summary>
    /// Seconds since the last SwitchToState, advanced in Update; it drives the debounce checks and
    /// the waiting animations.
    /// </summary>
    private float _timeInState = 0;
    private string _currentProductKey;

    private Vector3 _unlockedPinPosition;
    private Vector3 _lockedPinPosition;

    /// <summary>
    /// Bars revealed in order to show progress; the bar maths is the same in RefreshSpinner and in
    /// both waiting polls.
    /// </summary>
    public GUIEd_Object[] _unlockingProgress;

    /// <summary>
    /// True for the layout with a 3D character (BUY_MODEL), false for the text layout (BUY_TEXT);
    /// SetUpCharacter clears it when no character can be shown.
    /// </summary>
    private bool _displayModel = false;

    /// <summary>
    /// Set only once a character has been instantiated, so Update keeps retrying SetUpCharacter
    /// every frame until then.
    /// </summary>
    private bool _characterSetUp = false;

    private GUI3DRig _rig;

    private GameObject _currentLoadedCharacterRef;

    private CharacterInfo _selectedCharacter;

    /// <summary>
    /// Gates the write of _pHasMadeAllPurchases so that flag is only written after product data has
    /// been received.
    /// </summary>
    private bool _internetTestPassed;

    /// <summary>
    /// Scratch reference used inside ShearFlowStack and cleared at the end of it.
    /// </summary>
    private Stack<string> _locations;

    /// <summary>
    /// Scratch reference to one state's object list, reused by HideOrShowItemsInState and
    /// SetUpCharacter.
    /// </summary>
    private List<GUIEd_Object> _dummyObjList;

    protected override void  Awake()
    {
        // The suffix is added before base.Awake runs; SetUpCharacter later checks the adjusted
        // name against the pool.
        if (Facades<FidelityManager>.Instance != null && Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
        {
            _poolBundleName += "_Low";
        }

        base.Awake();

        _internetTestPassed = false;

        // Row lookups run only here, once, so rows and children added later are not cached.
        if (_purchaseRows != null && _purchaseRows.Length > 0)
        {
            _rows = new Row[_purchaseRows.Length];
            for (int i = 0; i < _purchaseRows.Length; i++)
            {
                //Create a row
                _rows[i] = new Row();
                _rows[i]._points = _purchaseRows[i].GetGUIObject(POINTS_AMOUNT_LABEL);
                _rows[i]._cost = _purchaseRows[i].GetGUIObject(PURCHASE_BUTTON_LABEL);
                _rows[i]._button = _purchaseRows[i].GetGUIObject(PURCHASE_BUTTON);
                _rows[i]._creditsIcon = _purchaseRows[i].GetGUIObject(CREDITS_ICON);
            }
        }
    }

    void OnEnable()
    {
        // Without the purchase facade the method returns before any reset, so neither the reset
        // nor the internet test runs.
        if (PurchaseFacade.Instance == null)
        {
            Debug.LogWarning("Purchase Facade is NULL in the PurchasePointsScreen -- probably should be accessed in OnEnable");
            return;
        }

        _lockedHeld = false;
        _characterSetUp = false;

        // The pin target is a fraction of screen height on the y axis; a 640-high screen gives y =
        // 61. The locked position is the pin's current world position, or this same target when no
        // pin is assigned.
        _unlockedPinPosition = new Vector3(0, 0.0953125f * Facades<GUILayoutFacade>.Instance.ScreenHeight, 0);
        if (_padlockPinToMove != null) _lockedPinPosition = _padlockPinToMove.transform.position;
        else _lockedPinPosition = _unlockedPinPosition;

        if (GameFlow.Instance != null)
        {
            // Reading the flag and writing back its negation flips it on every enable, so the
            // model and text layouts alternate between visits. For example, a stored false gives
            // the model layout now and the text layout next time.
            _displayModel = !GameFlow.Instance._displayTextInPurchaseScreen;
            GameFlow.Instance._displayTextInPurchaseScreen = _displayModel;
        }

        // All state objects are hidden before the first SwitchToState, because that call's hide
        // step does nothing for the initial NUM_STATES value.
        HideEverything();

        SwitchToState(STATE.INTERNET_TEST);
    }

    void OnDisable()
    {
        // Removes the product-list handlers in case the screen closes while the internet test is
        // still waiting.
        PurchaseFacade.productListReceivedEvent -= OnInternetTestPassed;
        PurchaseFacade.productListRequestFailedEvent -= OnInternetTestFailed;

        // The character is released through Pooling.ObjectPool and the rig destroyed, and both
        // references are cleared, so the next enable loads a character again.
        if (_currentLoadedCharacterRef != null)
        {
            Pooling.ObjectPool.DestroyObject(_currentLoadedCharacterRef);
            _currentLoadedCharacterRef = null;
        }

        if (_rig != null)
        {
            Object.Destroy(_rig.gameObject);
            _rig = null;
        }

        _selectedCharacter = null;
    }

    protected override void OnScreenActivated(LitJson.JsonData locationData, string link, LitJson.JsonData linkData)
    {
        //For this screen to prevent issues because of the event driven UI backend. 
        _forceLoadScene = true;
        // _forceLoadScene is set before the base call so the value is already in place when the
        // base handler runs.
        base.OnScreenActivated(locationData, link, linkData);
    }

    private void HideEverything()
    {
        if (_visibleObjects == null) return;
        if (_visibleObjects.Length == 0) return;

        // Hides each state's list in turn; entries left null in the array are skipped.
        for (int index = 0; index < _visibleObjects.Length; index++)
        {
            if (_visibleObjects[index] == null) continue;

            HideOrShowItemsInState((STATE)index, false);
        }
    }


    private void HideOrShowItemsInState(STATE state, bool show)
    {
        // These guards reject out-of-range states and missing lists, and they also skip the row
        // reset below in those cases.
        if ((int)state >= (int) STATE.NUM_STATES) return;
        if (_visibleObjects == null) return;
        if (_visibleObjects.Length < (int)state + 1) return;
        if (_visibleObjects[(int)state] == null) return;

        _dummyObjList = _visibleObjects[(int)state]._objects;
        if (_dummyObjList == null) return;
        if (_dummyObjList.Count == 0) return;

        for (int index = 0; index < _dummyObjList.Count; index++)
        {
            //HACK to deal with null objects!
            if (_dummyObjList[index] == null) continue;

            // Each object's input is reset on both show and hide.
            if (_dummyObjList[index].input != null)
                _dummyObjList[index].input.ResetState();

            // The object with this name gets the localised BUY text; its visibility is then set on
            // the next line like every other entry.
            if (_dummyObjList[index].name == "CharacterText3")
            {
                _dummyObjList[index].visible = true;
                _dummyObjList[index].textid = Facades<LocalisationFacade>.Instance.GetString("MAINMENU/BUY");
                _dummyObjList[index].PollTextProperties();
            }

            _dummyObjList[index].visible = show;
        }

        _dummyObjList = null;

        //Disable all the rows
        for (int index = 0; index < _rows.Length; index++)
        {
            // All row buttons and credit icons are hidden on every call, whether showing or
            // hiding. Only the buy branch below turns them back on. So when leaving a buy state
            // for CONFIRM, they end up hidden, because the show step for CONFIRM runs this loop
            // again.
            if (_rows[index] == null) continue;
            if (_rows[index]._button != null)
                _rows[index]._button.visible = false;

            if (_rows[index]._creditsIcon != null)
                _rows[index]._creditsIcon.visible = false;
        }

        // Runs for the buy states on both show and hide, recomputing which rows can be bought.
        if (state == STATE.BUY_MODEL || state == STATE.BUY_TEXT)
        {
            //Check if "point-able" products are available - and if they are chuck their names in the points lbl!
            List<ProductInformation> products = PurchaseFacade.Instance.getProducts(true);
            int numProducts = 0;
            if (products != null) numProducts = products.Count;

            LocalisationNode locNode = Facades<LocalisationFacade>.Instance.GetNode("PURCHASEPOINTS");
            string soldOutText = null;
            if (locNode != null) soldOutText = locNode.GetString("SOLD_OUT");

            bool atLeastOneButtonEnabled = false;
            // The shortfall is the points still needed to own everything; for example, needing
            // 1000 with 300 held gives 700.
            int enoughPointsForAnUpgradeOrCharacterToGetAccessToAllOfThem = PointsAndUpgrades.Instance.GetNumberOfPointsRequiredToBuyAllUnPurchasedUpgradesAndCharacters();
            int currentPoints = PointsAndUpgrades.Instance.points;
            int shortfallInPointsForUnlockingAllUpgradesAndCharacters = enoughPointsForAnUpgradeOrCharacterToGetAccessToAllOfThem - currentPoints;
            for (int index = 0; index < numProducts; index++)
            {
                if (products[index] == null) continue;
                int cost = products[index].getAdditionalPropertyInt("points");
                //if you dont have enough points to buy it
                bool enoughPointsToBuyFromPurchasingLimit = products[index].spendingPoints < PurchaseFacade.Instance.SpendingPointsRemaining;
                // Both limits use strict less-than. With a 700 shortfall a 500-point product is
                // enabled, but a 700- or 800-point one is not. spendingPoints must also be below
                // the remaining spend allowance.
                bool enoughPointsToBuyAnythingElse = cost < shortfallInPointsForUnlockingAllUpgradesAndCharacters;

                bool enable = enoughPointsToBuyFromPurchasingLimit && enoughPointsToBuyAnythingElse;

                // This is counted before the sold-out checks below, so a row already labelled sold
                // out still counts toward atLeastOneButtonEnabled when its limits pass.
                atLeastOneButtonEnabled |= enable;

                // A row whose label already reads the sold-out text or the "-!-" fallback stays
                // disabled. That marking persists across calls until LookUpAndSetProductData
                // rewrites the label.
                if (soldOutText != null && _rows[index]._points.textid == soldOutText) enable = false;
                if (_rows[index]._points.textid == "-!-") enable = false;

                if (_rows[index]._button != null)
                    _rows[index]._button.visible = enable;
                if (_rows[index]._creditsIcon != null)
                    _rows[index]._creditsIcon.visible = enable;

                // Disabled rows get the sold-out text, or "-!-" if the node returns none.
                if (!enable && _rows[index]._points != null && locNode != null)
                    _rows[index]._points.textid = locNode.GetString("SOLD_OUT") ?? "-!-";
            }

            // When no row could be enabled, the player is flagged as having made all purchases.
            if (_internetTestPassed && PointsAndUpgrades.Instance != null)
                PointsAndUpgrades.Instance._pHasMadeAllPurchases = !atLeastOneButtonEnabled;
        }
    }

    private void SwitchToState(STATE state)
    {
        // The left background and the padlock are reset for every state; the cases below turn them
        // off again where needed.
        if (_backGroundLeft != null) _backGroundLeft.visible = true;
        if (_currentLoadedCharacterRef != null) _currentLoadedCharacterRef.SetActive(false);
        //Make the padlock interactive again, incase we are exiting 'Are you sure' dialog.
        if (_padlockButton != null) _padlockButton.isInteractive = true;

        // Order matters here. The old state's objects are hidden while _stateCurrent still names
        // that state. Then the new state is recorded, its timer restarted and its objects shown.
        HideOrShowItemsInState(_stateCurrent, false);
        _statePrevious = _stateCurrent;
        _stateCurrent = state;
        _timeInState = 0;
        HideOrShowItemsInState(_stateCurrent, true);

        //Turn off spinner unless otherwise specified
        if (_spinner != null) _spinner.visible = false;

        //Reset pin
        if (_padlockPinToMove != null) _padlockPinToMove.transform.position = _lockedPinPosition;

        // Entry actions per state; INTERNET_FAIL only sets its text and has no poll in Update.
        switch (_stateCurrent)
        {
            case STATE.INTERNET_TEST:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = TRYING_TO_CONNECT;
                //Turn on spinner
                if (_spinner != null) _spinner.visible = true;

                if (PurchaseFacade.Instance != null)
                {
                    // With cached product data the test passes at once. OnInternetTestPassed
                    // switches state itself, and returning ends this call after that nested
                    // switch.
                    if (PurchaseFacade.Instance.HasGotProductData)
                    {
                        OnInternetTestPassed();
                        return;
                    }
                    else
                    {
                        // Handlers are attached before the request, so a result raised during
                        // makeProductInfoRequest is still caught; each handler detaches both
                        // events.
                        PurchaseFacade.productListReceivedEvent += OnInternetTestPassed;
                        PurchaseFacade.productListRequestFailedEvent += OnInternetTestFailed;

                        PurchaseFacade.Instance.makeProductInfoRequest();
                    }
                }
                else
                {
                    Debug.LogError("PurchasePoinstScreen::SwitchToState - we dont have a purchase facade, cant attempt internet test");
                }
                break;
            case STATE.PADLOCK_INIT:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = PARENTAL_GATE_1;
                break;
            case STATE.BUY_TEXT:
                // The buy states rebuild the flow stack so it ends with one plain
                // PointsUpgradeScreen entry on top.
                ShearFlowStack();
                break;
            case STATE.BUY_MODEL:
                ShearFlowStack();
                if (_backGroundLeft != null) _backGroundLeft.visible = false;
                // The model layout reshows the character that the start of SwitchToState hid.
                if (_currentLoadedCharacterRef != null) _currentLoadedCharacterRef.SetActive(true);
                break;
            // Confirm disables the padlock and moves the flow to its confirm location;
            // UpdateStateConfirm then reads whichever location the flow ends up at.
            case STATE.CONFIRM:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = CONFIRM_PURCHASE;

                //Deactivate padlock button while we are here
                if (_padlockButton != null) _padlockButton.isInteractive = false;

                //Trigger flow chart
                if (Facades<FlowFacade>.Instance != null)
                    Facades<FlowFacade>.Instance.FollowLink("PointsUpgradeScreen_Confirm");
                break;
            case STATE.PADLOCK_CONFIRM:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = PARENTAL_GATE_2;
                break;
            case STATE.SPINNER:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = WAITING_FOR_STORE;

                //Turn on spinner
                if (_spinner != null) _spinner.visible = true;

                //Trigger flow chart
                if (Facades<FlowFacade>.Instance != null)
                    Facades<FlowFacade>.Instance.FollowLink("PointsUpgradeScreen_WaitingForStore");

                //Make the call
                if (PurchaseFacade.Instance != null)
                {
                    // Subscribing before the purchase call means an immediate callback is still
                    // handled. Each handler detaches both events and ignores calls that arrive
                    // outside SPINNER.
                    PurchaseFacade.purchaseFailedEvent += OnPurchaseFail;
                    PurchaseFacade.purchaseSuccessfulEvent += OnPurchaseSuccess;

                    // Buys one unit of the product chosen in OnPurchase. The returned result is
                    // only logged; the state changes only through the events.
                    PurchaseRequestResult result = PurchaseFacade.Instance.purchase(_currentProductKey, 1);
                    Debug.Log("PurchasePointsScreen: Purchase attempt returned [" + result + "]");
                }
                break;
            // Sets the static purchase flag before showing the success text and moving the flow to
            // the success location.
            case STATE.PURCHASE_SUCCESS:
                //Set static
                GlobalInGameData._hasMadeAPurchase = true;

                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = PURCHASE_SUCCESS;

                if (_backGroundLeft != null) _backGroundLeft.visible = false;

                //Trigger flow chart
                if (Facades<FlowFacade>.Instance != null)
                    Facades<FlowFacade>.Instance.FollowLink("PointsUpgradeScreen_PurchaseSuccess");
                break;
            case STATE.PURCHASE_FAIL:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = PURCHASE_FAIL;

                //Deactivate padlock button while we are here
                if (_padlockButton != null) _padlockButton.isInteractive = false;

                //Trigger flow chart
                if (Facades<FlowFacade>.Instance != null)
                    Facades<FlowFacade>.Instance.FollowLink("PointsUpgradeScreen_PurchaseFail");
                break;
            case STATE.INTERNET_FAIL:
                //Body copy
                if (_textBoxRight != null)
                    _textBoxRight.textid = CONNECTION_FAIL;
                break;
            // The tutorial shows a flow message; UpdateTutorial returns to buying once the flow
            // leaves that location.
            case STATE.TUTORIAL:
                if (Facades<FlowFacade>.Instance != null)
                    Facades<FlowFacade>.Instance.FollowLink("PointsUpgradeScreen_Message");
                break;
        }
    }

    void Update()
    {
        // This timer runs on scaled deltaTime, unlike the padlock hold, which uses
        // realtimeSinceStartup.
        _timeInState += Time.deltaTime;

        // Character loading is retried every frame, in any state, while the model layout is wanted
        // and nothing has loaded yet.
        if (_displayModel && !_characterSetUp)
        {
            SetUpCharacter();
        }

        switch (_stateCurrent)
        {
            case STATE.PADLOCK_INIT:
                UpdateStatePadlockInit();
                break;
            case STATE.INTERNET_TEST:
                UpdateStateInternetTest();
                break;
            case STATE.BUY_MODEL:
            case STATE.BUY_TEXT:
                UpdateStateBuy();
                break;
            case STATE.CONFIRM:
                UpdateStateConfirm();
                break;
            case STATE.PADLOCK_CONFIRM:
                UpdateStatePadlockConfirm();
                break;
            case STATE.SPINNER:
                UpdateStateSpinner();
                break;
            case STATE.PURCHASE_SUCCESS:
                UpdateStateSuccess();
                break;
            case STATE.PURCHASE_FAIL:
                UpdateStateFail();
                break;
            case STATE.TUTORIAL:
                UpdateTutorial();
                break;
        }
    }

    /// <summary>
    /// First padlock gate: holding it moves to the buy layout that matches _displayModel, and the
    /// spinner shows only while held.
    /// </summary>
    private void UpdateStatePadlockInit()
    {
        if (_lockedHeld)
        {
            //Activate spinner
            if (_spinner != null) _spinner.visible = true;
            RefreshSpinner();

            // The gate passes after the padlock is held for longer than _timeGate real seconds.
            // With a 4 s gate, a press at t=10 passes on the first frame after t=14.
            if (Time.realtimeSinceStartup - _lockPressedTime > _timeGate)
            {
                _lockedHeld = false;
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
            }
        }
        else
        {
            //Deactivate spinner
            if (_spinner != null) _spinner.visible = false;
        }
    }

    private void UpdateStateInternetTest()
    {
        //Internet test will fail & give up after a certain period of time
        if (_timeInState <= _cDebounceTime)
        {
            // During the first debounce period the flow stack is sheared every frame.
            ShearFlowStack();
        }

        //TEMP animation while we are waiting for the products
        float progress = _timeInState <= _timeGate ? _timeInState : _timeInState % _timeGate;
        // Progress wraps every _timeGate seconds; with a 4 s gate, both 2 s and 6 s give 0.5.
        progress = progress / _timeGate; // normalize our progress -- Between 0 and 1

        //Animate spinner
        if (_unlockingProgress != null)
        {
            int numBars = _unlockingProgress.Length;
            // Progress is scaled to numBars + 1 and shifted back by half a bar. With 5 bars,
            // progress 0.5 becomes 2.5, which shows bars 0 to 2; full progress gives 5.5 and shows
            // all five.
            progress *= (numBars + 1);
            progress -= 0.5f;

            for (int index = 0; index < numBars; index++)
            {
                if (_unlockingProgress[index] == null) continue;
                _unlockingProgress[index].visible = index < progress;
            }
        }

        // On timeout the screen moves to INTERNET_FAIL, which shows the connection-failed text.
        if(_timeInState >= _cInternetTestTimeout)
        {
            SwitchToState(STATE.INTERNET_FAIL);
        }
    }

    private void UpdateStateBuy()
    {
        // The tutorial shows once: the first-visit flag is cleared before switching, and
        // UpdateTutorial later comes back to a buy state.
        if (GameFlow.Instance != null && GameFlow.Instance._firstVisitToPurchaseScreen)
        {
            GameFlow.Instance._firstVisitToPurchaseScreen = false;
            SwitchToState(STATE.TUTORIAL);
        }
        else
        {
            if (_stateCurrent == STATE.BUY_MODEL)
            {
                // If the character is still missing, the load is retried; if it has been
                // deactivated, it is shown again.
                if (_currentLoadedCharacterRef == null)
                {
                    SetUpCharacter();
                }
                else if (!_currentLoadedCharacterRef.activeInHierarchy)
                {
                    _currentLoadedCharacterRef.SetActive(true);
                }
            }
        }
    }

    private void UpdateStateConfirm()
    {
        // The flow location is not read during the first _cDebounceTime seconds in this state.
        if (_timeInState < _cDebounceTime)
        {
            return;
        }

        if (Facades<FlowFacade>.Instance != null)
        {
            // If the flow moves to the padlock location, the purchase advances; if it returns to
            // the plain screen location, the screen goes back to buying. Any other location keeps
            // waiting.
            if (Facades<FlowFacade>.Instance.CurrentLocation == "PointsUpgradeScreen_ConfirmPadlock")
            {
                SwitchToState(STATE.PADLOCK_CONFIRM);
            }
            else if (Facades<FlowFacade>.Instance.CurrentLocation == "PointsUpgradeScreen")
            {
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
            }
        }
    }

    private void UpdateStatePadlockConfirm()
    {
        if (Facades<FlowFacade>.Instance != null)
        {
            if (_timeInState < _cDebounceTime)
            {
                return;
            }

            // Leaving the padlock location after the debounce cancels back to buying.
            if (Facades<FlowFacade>.Instance.CurrentLocation != "PointsUpgradeScreen_ConfirmPadlock")
            {
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
                return;
            }
        }

        // Holding the padlock past _timeGate starts payment: SPINNER when the purchase facade
        // exists, otherwise straight to PURCHASE_FAIL.
        if (_lockedHeld)
        {
            //Activate spinner
            if (_spinner != null) _spinner.visible = true;
            RefreshSpinner();

            if (Time.realtimeSinceStartup - _lockPressedTime > _timeGate)
            {
                _lockedHeld = false;
                //Trigger Payment
                if (PurchaseFacade.Instance != null)
                {
                    SwitchToState(STATE.SPINNER);
                }
                else
                {
                    SwitchToState(STATE.PURCHASE_FAIL);
                }
            }
        }
        else
        {
            //Deactivate spinner
            if (_spinner != null) _spinner.visible = false;
        }
    }

    private void UpdateStateSpinner()
    {
        //TEMP animation while we are waiting for the store
        float progress = _timeInState <= _timeGate ? _timeInState : _timeInState % _timeGate;
        // Uses the same wrapped progress as the internet test, driving both the pin and the bars
        // while the store call is pending.
        progress = progress / _timeGate; // normalize our progress -- Between 0 and 1

        if (_padlockPinToMove != null)
        {
            // The pin's local position is eased from progress, with Vector3.zero and
            // _unlockedPinPosition as the easing endpoints.
            _padlockPinToMove.transform.localPosition = Easing.Ease(Easing.EaseType.easeOutSine, progress, 1.0f, Vector3.zero, _unlockedPinPosition);
        }

        //Animate spinner
        if (_unlockingProgress != null)
        {
            int numBars = _unlockingProgress.Length;
            progress *= (numBars + 1);
            progress -= 0.5f;

            for (int index = 0; index < numBars; index++)
            {
                if (_unlockingProgress[index] == null) continue;
                _unlockingProgress[index].visible = index < progress;
            }
        }
    }

    private void UpdateStateSuccess()
    {
        if (_timeInState < _cDebounceTime)
        {
            return;
        }

        if (Facades<FlowFacade>.Instance != null)
        {
            // Returns to buying once the flow leaves the success location.
            if (Facades<FlowFacade>.Instance.CurrentLocation != "PointsUpgradeScreen_PurchaseSuccess")
            {
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
            }
        }
    }

    private void UpdateStateFail()
    {
        if (_timeInState < _cDebounceTime)
        {
            return;
        }

        if (Facades<FlowFacade>.Instance != null)
        {
            // Returns to buying once the flow leaves the fail location.
            if (Facades<FlowFacade>.Instance.CurrentLocation != "PointsUpgradeScreen_PurchaseFail")
            {
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
            }
        }
    }

    private void UpdateTutorial()
    {
        if (_timeInState < _cDebounceTime)
        {
            return;
        }

        if (Facades<FlowFacade>.Instance != null)
        {
            if (Facades<FlowFacade>.Instance.CurrentLocation != "PointsUpgradeScreen_Message")
            {
                SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
            }
        }
    }

    //To be called by a pressed or clicked button
    private void OnPurchase(string indexStr)
    {
        // Purchases start only from a buy state. The argument is the row index as text; for
        // example, "2" picks _rows[2] and its product key.
        if (_stateCurrent != STATE.BUY_MODEL && _stateCurrent != STATE.BUY_TEXT) return;

        int index;
        if (!int.TryParse(indexStr, out index))
        {
            Debug.LogError("PurchasePointsScreen::OnPurchase - Purchase button set up wrong: should have an integer index argument to reference product key");
            return;
        }

        if (_rows == null) return;
        if (index >= _rows.Length) return;
        if (_rows[index] == null) return;

        // The key is kept for the SPINNER entry, which passes it to the purchase call after the
        // confirm and padlock steps.
        _currentProductKey = _rows[index]._productKey;

        SwitchToState(STATE.CONFIRM);
    }

    private void OnPurchaseSuccess()
    {
        //Unregister from event listeners
        PurchaseFacade.purchaseFailedEvent -= OnPurchaseFail;
        PurchaseFacade.purchaseSuccessfulEvent -= OnPurchaseSuccess;

        // The handlers detach first, then ignore any callback that arrives outside SPINNER.
        if (_stateCurrent != STATE.SPINNER)
        {
            Debug.LogError("PurchasePointsScreen::OnPurchaseSuccess - We got a purchase callback but are not in the waiting state!! Current State = " + _stateCurrent.ToString());
            return;
        }

        SwitchToState(STATE.PURCHASE_SUCCESS);

        //Update the product data -- need to get new points numbers in
        //Update the product data because some become non-purchasible, but dont exit the screen
        LookUpAndSetProductData();
    }

    private void OnPurchaseFail()
    {
        //Unregister from event listeners
        PurchaseFacade.purchaseFailedEvent -= OnPurchaseFail;
        PurchaseFacade.purchaseSuccessfulEvent -= OnPurchaseSuccess;

        if (_stateCurrent != STATE.SPINNER)
        {
            Debug.LogError("PurchasePointsScreen::OnPurchaseFail - We got a purchase callback but are not in the waiting state!! Current State = " + _stateCurrent.ToString());
            return;
        }

        SwitchToState(STATE.PURCHASE_FAIL);
    }

    private void RefreshSpinner()
    {
        // Progress is real seconds since the press divided by _timeGate, and it is not wrapped, so
        // it keeps growing past 1 while held. For example, 2 s into a 4 s gate gives 0.5.
        float progress = (Time.realtimeSinceStartup - _lockPressedTime) / _timeGate;

        if (_padlockPinToMove != null)
        {
            _padlockPinToMove.transform.localPosition = Easing.Ease(Easing.EaseType.easeOutSine, progress, 1.0f, Vector3.zero, _unlockedPinPosition);
        }

        //Animate spinner
        if (_unlockingProgress != null)
        {
            int numBars = _unlockingProgress.Length;
            progress *= (numBars + 1);
            progress -= 0.5f;

            for (int index = 0; index < numBars; index++)
            {
                if (_unlockingProgress[index] == null) continue;
                _unlockingProgress[index].visible = index < progress;
            }
        }
    }

    private void OnLockPressed()
    {
		// Presses are ignored in CONFIRM and PURCHASE_FAIL, where the padlock is also made
		// non-interactive. In other states the press time is recorded and the first frame of the
		// animation is drawn.
		if (_stateCurrent == STATE.CONFIRM || _stateCurrent == STATE.PURCHASE_FAIL)
        {
            return;
        }
        else
        {
            _lockedHeld = true;
            _lockPressedTime = Time.realtimeSinceStartup;
            RefreshSpinner();
        }
    }

    private void OnLockReleased()
    {
        _lockedHeld = false;
    }

    private void OnInternetTestPassed()
    {
        // The test is marked passed even when the state has moved on, which still lets
        // HideOrShowItemsInState write the all-purchases flag later.
        _internetTestPassed = true;

        //Unregister from event listeners
        PurchaseFacade.productListReceivedEvent -= OnInternetTestPassed;
        PurchaseFacade.productListRequestFailedEvent -= OnInternetTestFailed;

        // Only acts while still testing, so a late answer after a timeout does not pull the screen
        // out of INTERNET_FAIL.
        if (_stateCurrent == STATE.INTERNET_TEST)
        {
            // Rows are filled before switching, because entering a buy state runs the enable check
            // against their labels.
            LookUpAndSetProductData();

            SwitchToState(_displayModel ? STATE.BUY_MODEL : STATE.BUY_TEXT);
        }
    }

    private void OnInternetTestFailed()
    {
        //Unregister from event listeners
        PurchaseFacade.productListReceivedEvent -= OnInternetTestPassed;
        PurchaseFacade.productListRequestFailedEvent -= OnInternetTestFailed;

        Debug.LogError("PurchasePointsScreen::OnInternetTestFailed - TEST FAILED");

        if (_stateCurrent == STATE.INTERNET_TEST)
        {
            SwitchToState(STATE.INTERNET_FAIL);
        }
    }

    /// <summary>
    /// Copies product i into row i. The points label gets the points value, or "---" if it is
    /// missing. The cost label gets the currency code followed by the price; for example, "GBP" and
    /// 1.99 give "GBP1.99". The product key gets the product id that OnPurchase later reads.
    /// </summary>
    private void LookUpAndSetProductData()
    {
        if (PurchaseFacade.Instance == null) return;

        //Grab data from purchase facade - show info on the screen
        List<ProductInformation> products = PurchaseFacade.Instance.getProducts(true);
        if (products != null)
        {
            if (products.Count == 0)
            {
                Debug.LogError("PurchasePointsScreen::LookUpAndSetProducts - product data found, but no products.");
            }

            for (int index = 0; index < products.Count; index++)
            {
                if (products[index] == null) continue;

                //Set points
                if (_rows[index]._points != null)
                {
                    _rows[index]._points.textid = products[index].getAdditionalProperty("points") ?? "---";
                }

                //Set cost
                if (_rows[index]._cost != null)
                {
                    _rows[index]._cost.textid = products[index].currencyCode + products[index].price;
                }

                //Set product key
                _rows[index]._productKey = products[index].internalProductId;
            }
        }
        else
        {
            Debug.LogError("PurchasePointsScreen::LookUpAndSetProducts - no product data found");
        }
    }

    private void SetUpCharacter()
    {
        // Nothing loads until the pooled bundle is registered; Update keeps retrying each frame
        // meanwhile.
        if (!Pooling.ObjectPool._pInstance.IsBundleRegistered(_poolBundleName)) return;

        if (GUI3DRig._pInstance == null)
        {
            _rig = GUI3DRig._pInstance;
            if (GUI3DRig._pInstance == null) return;
        }

        if (_currentLoadedCharacterRef == null)
        {
            //Trying to find a character that is not owned AND is playable
            if (!PointsAndUpgrades.Instance.GetRandomCharacterInfoFromMainMenuListUNOWNEDAndPlayable(ref _selectedCharacter, true))
            {
                // With no unowned playable character the model cannot be shown, so the screen
                // falls back to the text layout and Update stops retrying.
                _displayModel = false;
                return;
            }

            // The character is spawned at the rig's first root position and rotation.
            _currentLoadedCharacterRef = Pooling.ObjectPool.Instantiate(_selectedCharacter._menuName
                                                                        , GUI3DRig._pInstance.rootPositions[0].transform.position
                                                                        , GUI3DRig._pInstance.rootPositions[0].transform.rotation
                                                                   );

            LightCharacter(_currentLoadedCharacterRef);

            if (_charName != null)
            {
                _charName.customLocalisationRoot = "MAINMENU"; // CHARACTER NAME MENU ENTRIES ARE LOCATED IN THE MAINMENU TABLE
                // The name text is the menu name upper-cased, looked up in the MAINMENU table.
                _charName.textid = _selectedCharacter._menuName.ToUpper();
            }
            if (_charDesctiption != null)
            {
                // A tagline of the form "ROOT.KEY" sets the localisation root to ROOT and the id
                // to KEY; any other number of dots uses the whole tagline with no custom root.
                string[] taglineBreakdown = _selectedCharacter._tagline.Split('.');
                if (taglineBreakdown.Length == 2)
                {
                    _charDesctiption.customLocalisationRoot = taglineBreakdown[0];
                    _charDesctiption.textid = taglineBreakdown[1];
                }
                else
                {
                    _charDesctiption.customLocalisationRoot = null;
                    _charDesctiption.textid = _selectedCharacter._tagline;
                }
            }
            if (_charPrice != null) _charPrice.guiText = _selectedCharacter._cost.ToString();

            _characterSetUp = true;
            // The character is spawned hidden; the BUY_MODEL entry and UpdateStateBuy make it
            // visible.
            _currentLoadedCharacterRef.SetActive(false);

            // For a character marked as coming, the current state's list hides the price and icon
            // and replaces the BUY label with the coming-soon text.
            if (_selectedCharacter._status == "coming")
            {
                if (_visibleObjects == null) return;
                _dummyObjList = _visibleObjects[(int)_stateCurrent]._objects;
                if (_dummyObjList == null) return;
                if (_dummyObjList.Count == 0) return;

                for (int index = 0; index < _dummyObjList.Count; index++)
                {
                    switch (_dummyObjList[index].name)
                    {
                        case "CharacterPrice":
                        case "studIcon":
                            _dummyObjList[index].visible = false;
                            break;
                       case "CharacterText3": //to replace "BUY" with "COMMING SOON"
                            _dummyObjList[index].visible = true;
                            _dummyObjList[index].textid = Facades<LocalisationFacade>.Instance.GetString("MAINMENU/COMINGSOON_LABEL");
                            _dummyObjList[index].PollTextProperties();
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collapses this screen's own entries at the top of the flow stack into one fresh
    /// PointsUpgradeScreen entry.
    /// </summary>
    void ShearFlowStack()
    {
        if (Facades<FlowFacade>.Instance != null)
        {
            _locations = Facades<FlowFacade>.Instance.GetLocationStack();
            if (_locations != null)
            {
                //Shear all /PointsUpgradeScreen* locations top of the stack until the next entry is a different kind of screen:
                while (_locations.Count > 1 && _locations.Peek().Contains("PointsUpgrade"))
                {
                    // Pops only while more than one entry remains, so the bottom entry is never
                    // removed. For example, top-down [PointsUpgradeScreen_Confirm,
                    // PointsUpgradeScreen, Home] becomes [PointsUpgradeScreen, Home] after the
                    // push.
                    _locations.Pop();
                }

                //Push on top a fresh PointsUpgradeScreen entry
                _locations.Push("PointsUpgradeScreen");
                _locations = null;
            }
        }
    }
}
