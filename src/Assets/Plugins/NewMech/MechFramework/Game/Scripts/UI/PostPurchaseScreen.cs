/*
 * Purchase flow screen whose state comes from the part of the current flow location after '_':
 * Confirm, HoldPadlock, WaitingForStore, PurchaseSuccess or PurchaseFail. Entering WaitingForStore
 * starts the purchase of PURCHASE_ID, and PurchaseFacade's result events move the flow to the
 * success or fail location. In HoldPadlock the pin slides open while the padlock is held, and a
 * hold of PADLOCK_PRESS_TIME follows "Accept" once.
 */
using UnityEngine;

public class PostPurchaseScreen : MechScreenBase 
{
	public GUIEd_Object leftBox;
	public GUIEd_Object centerBox;
    public GUIEd_Object centerLabel;
	public GUIEd_Object rightLabel;

	public static string PURCHASE_ID; // set this Before the flow of this screen. So when it continues, it has the right Id to purchase

	public GUIEd_Object padlockPin;
	public Transform padlockPinClosedPos;
	
	private EPostPurchaseState _currentState = EPostPurchaseState.UNKNOWN;
	
	/// <summary>
	/// Seconds of continuous holding needed; after 2 seconds the fraction is 0.5 and the pin is
	/// halfway open.
	/// </summary>
	private const float PADLOCK_PRESS_TIME = 4f;
	private float _padlockPressTime = 0f;
	private bool _hasUnlocked = false;

	private Vector3 _desiredPadlockLocalPos;
	
	private Vector3 _padlockPinOpenPos;

	void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy, so purchase results are handled for the
		// object's whole lifetime, not only while it is enabled.
		screen.onScreenActivated += onScreenActivated;
		PurchaseFacade.purchaseFailedEvent += onPurchaseFailed;
		PurchaseFacade.purchaseSuccessfulEvent += onPurchaseSucceeded;
	}
	
	void OnDestroy()
	{
		PurchaseFacade.purchaseFailedEvent -= onPurchaseFailed;
		PurchaseFacade.purchaseSuccessfulEvent -= onPurchaseSucceeded;
	}
	
	void LateUpdate()
	{
		// Written every LateUpdate, so the pin stays where UpdatePadlockVisual last put it.
		padlockPin.transform.localPosition = _desiredPadlockLocalPos;
	}
	
	private void onPurchaseFailed()
	{
	     Facades<FlowFacade>.Instance.FollowLink("PostPurchaseScreen_PurchaseFail");
	}
	
	private void onPurchaseSucceeded()
	{
        Facades<FlowFacade>.Instance.FollowLink("PostPurchaseScreen_PurchaseSuccess");
	}
	
	private void onPadlockHeld()
	{
		if ( _currentState != EPostPurchaseState.HOLD_PADLOCK )
		{
			return;
		}
		
		// Adds one frame's time per call, so the total only grows while the hold keeps firing.
		_padlockPressTime += Time.deltaTime;
		
		UpdatePadlockVisual();
	}

	private void onPadlockLeave()
	{
		if ( _currentState != EPostPurchaseState.HOLD_PADLOCK )
		{
			return;
		}
		
		// Leaving, releasing and pressing all reset the time to zero, so the unlock needs one
		// unbroken hold starting from a press.
		_padlockPressTime = 0f;
		
		UpdatePadlockVisual();
	}

	private void onPadlockRelease()
	{
		if ( _currentState != EPostPurchaseState.HOLD_PADLOCK )
		{
			return;
		}
		
		_padlockPressTime = 0f;
		
		UpdatePadlockVisual();
	}
	
	private void onPadlockPress()
	{
		if ( _currentState != EPostPurchaseState.HOLD_PADLOCK )
		{
			return;
		}
		
		_padlockPressTime = 0f;
		
		UpdatePadlockVisual();
	}
	
	private void UpdatePadlockVisual()
	{
		float fraction = _padlockPressTime / PADLOCK_PRESS_TIME;
		
		// Vector3.Lerp clamps the fraction to 0..1, so the pin stops fully open after 4 seconds.
		_desiredPadlockLocalPos = Vector3.Lerp( padlockPinClosedPos.transform.localPosition, _padlockPinOpenPos, fraction );
		padlockPin.Refresh(true);

		// _hasUnlocked ensures "Accept" is followed only once per activation.
		if ( fraction >= 1f && _hasUnlocked == false )
		{
			_hasUnlocked = true;
			Facades<FlowFacade>.Instance.FollowLink("Accept");
		}
	}

	private void onScreenActivated( LitJson.JsonData locationData, string link, LitJson.JsonData linkData )
	{
	    string currentLocation = Facades<FlowFacade>.Instance.CurrentLocation;
        // Needs exactly one '_': "PostPurchase_Confirm" gives "Confirm", while a location with no
        // '_' or with several is logged and ignored.
        string[] splitLoc = currentLocation.Split('_');
	        
        if (splitLoc.Length != 2)
        {
            Debug.Log("Link error.");
            return;
        }
			
        // The open position scales with screen height; at 1080 pixels it is about 103 units up.
        _padlockPinOpenPos = new Vector3( 0f, 0.0953125f * Facades<GUILayoutFacade>.Instance.ScreenHeight, 0f);

		_desiredPadlockLocalPos = Vector3.zero;

		_padlockPressTime = 0f;
		_hasUnlocked = false;

		// With the time at zero this puts the pin at the closed position before any state is
		// chosen.
		UpdatePadlockVisual();
			
		// A suffix that matches no case changes neither the state nor the visible boxes.
		switch( splitLoc[1] )
		{
			case "Confirm":
				_currentState = EPostPurchaseState.CONFIRM;
				Debug.Log("Confirm State.");
		    	setVisibilityOnObject( leftBox, true );
		    	setVisibilityOnObject( centerBox, false );
		    	setVisibilityOnObject( rightLabel, true );
		    	setLocalTextOnObject( rightLabel, "PURCHASEPOINTS.CONFIRM_PURCHASE" );
				break;
				
			case "HoldPadlock":
				_currentState = EPostPurchaseState.HOLD_PADLOCK;
				Debug.Log("Hold Padlock State.");
				setVisibilityOnObject( leftBox, true );
				setVisibilityOnObject( centerBox, false );
				setVisibilityOnObject( rightLabel, true );
				setLocalTextOnObject( rightLabel, "PURCHASEPOINTS.PARENTAL_GATE_INFO_2" );
				break;
				
			case "WaitingForStore":
				_currentState = EPostPurchaseState.WAITING_FOR_STORE;
				Debug.Log("Waiting State. For purchase [" + PURCHASE_ID + "]");
				setVisibilityOnObject( leftBox, false );
				setVisibilityOnObject( centerBox, true );
				setVisibilityOnObject( rightLabel, false );
				setLocalTextOnObject( centerLabel, "PURCHASEPOINTS.WAITING_FOR_APP_STORE" );
				// The purchase starts as soon as this state is entered, and its outcome arrives
				// through onPurchaseFailed or onPurchaseSucceeded.
				PurchaseFacade.Instance.purchase( PURCHASE_ID, 1 );
				break;
				
			case "PurchaseSuccess":
				_currentState = EPostPurchaseState.PURCHASE_SUCCESS;
				Debug.Log("Success State.");
				setVisibilityOnObject( leftBox, false );
				setVisibilityOnObject( centerBox, true );
				setVisibilityOnObject( rightLabel, false );
				setLocalTextOnObject( centerLabel, "PURCHASEPOINTS.PURCHASE_SUCCESS" );
				break;
				
			case "PurchaseFail":
				_currentState = EPostPurchaseState.PURCHASE_FAIL;
				Debug.Log("Fail State.");
				setVisibilityOnObject( leftBox, true );
				setVisibilityOnObject( centerBox, false );
				setVisibilityOnObject( rightLabel, true );
				setLocalTextOnObject( rightLabel, "PURCHASEPOINTS.PURCHASE_FAILED" );
				break;
		}
	}
	
	/// <summary>
	/// Matches the location suffixes handled in onScreenActivated; UNKNOWN is the value before any
	/// activation.
	/// </summary>
	public enum EPostPurchaseState
	{
		UNKNOWN=0,
		CONFIRM=1,
		HOLD_PADLOCK=2,
		WAITING_FOR_STORE=3,
		PURCHASE_SUCCESS=4,
		PURCHASE_FAIL=5
	}
}
