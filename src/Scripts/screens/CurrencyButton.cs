/*
 * Purchase button for an unlockable character, re-evaluated on every frame. Evaluate reads
 * ownership from PointsAndUpgrades, hides the button when the character is owned or the button is
 * not in use, and otherwise shows either the afford or the cantAfford state against the current
 * currency. A cost of -1 turns it into a shop-link button that shows localised text and opens the
 * shop instead of buying.
 */
using UnityEngine;
using System;

public class CurrencyButton : MonoBehaviour
{
	const float CLICK_DELAY = 0.5f;
	
	public GUIEd_Object afford;
	public GUIEd_Object cantAfford;
	public GUIEd_Object costLabel;
	public GUIEd_Object _shimmer;
	public Action<int> onPurchaseCallback;
	
	private int _cost;
	public int _pCost
	{
		get { return _cost; }
		// A cost of -1 shows the localised "shop.buy_button" text instead of a number; any other
		// value is shown as digits.
		set
		{
			_cost = value;
			if (costLabel != null)
			{
				if (costLabel.textData != null) costLabel.textData.IgnoreLocalisation = true;
				if (_cost != -1)
				{
					costLabel.textid = _cost.ToString();				
				}
				else
				{
					ScreenBase.setLocalTextOnObject(costLabel, "shop.buy_button");
					costLabel.OnChange(GUIEd_Object.ChangeFlag.TextOutlines);
					costLabel.Refresh(true);
				}
			}
			Evaluate();
		}
	}
	
	private int _uidOfCharacter = -1;
	
	public int _pUniqueId
	{
		get { return _uidOfCharacter; }
		set
		{
			_uidOfCharacter = value;
			Evaluate();
		}
	}
	
	private bool _owned = true;
	public bool _pOwned
	{
		get { return _owned; }
	}
	
	public bool _pCanAfford
	{
		// Compares against the current currency on each read; a cost of -1 counts as affordable
		// whenever the currency is at least -1.
		get { return _cost <= GlobalInGameData._pCurrency; }
	}
	
	private bool _inUse = true;
	public bool _pInUse
	{
		get { return _inUse; }
		set
		{
			_inUse = value;
			// Making the button not in use also hides it; Evaluate then keeps it hidden while
			// _inUse is false.
			_pVisible = _inUse;
			Evaluate(true);
		}
	}
	
	private GUIEd_Object _object;
	private bool _visible = true;
	public bool _pVisible
	{
		get { return _object==null?_visible:_visible; }
		set
		{
			_visible = value;
			if (_object == null)
				_object = gameObject.GetComponent<GUIEd_Object>(); 
			if (_object != null)
			{
				_object.visible = _visible;
				// Re-applying the cost refreshes the label and calls Evaluate again; that nested
				// call sees _visible already true, so it does not set visibility again.
				if (_visible)
					_pCost = _cost;
			}
		}
	}
	
	void Start()
	{
		_object = gameObject.GetComponent<GUIEd_Object>();
		_pCost = _cost;
	}
	
	private Highlight _highlight;
	
	void OnEnable()
	{
		if (_shimmer != null)
			_highlight = _shimmer.GetComponent<Highlight>();
		
		Evaluate(true);
		// Clicks within 0.5 s of enabling are ignored by OnPurchase.
		_clickDelay = CLICK_DELAY;
	}
	
	private float _clickDelay;
	
	void Update()
	{
		if (_clickDelay > 0)
			_clickDelay -= Time.deltaTime;
		// Runs on every frame so that the afford and cantAfford states follow currency changes
		// made elsewhere.
		Evaluate();
	}	
	
	private void Evaluate(bool resetStates = false)
	{
		// Ownership is recomputed on each call and stays false when no character id is set (-1) or
		// PointsAndUpgrades is missing.
		_owned = false;
		
		if (_uidOfCharacter != -1 && PointsAndUpgrades.Instance != null)
			_owned = PointsAndUpgrades.Instance.IsCharacterUnlocked(_uidOfCharacter);
		
		if (_object != null)
		{
			if (_owned == true || _inUse == false)
			{
				if (_pVisible || _object.visible)
					_pVisible = false;
			}
		}
		
		// Owned or unused buttons stop here, so the afford states, shimmer and input reset are
		// skipped.
		if (_owned == true || _inUse == false)
			return;
		
		// A button tied to a character that is not owned is shown again, for example after being
		// hidden while it was out of use.
		if (_uidOfCharacter != -1 && _pVisible == false)
			_pVisible = true;
		
		if (afford != null)
			afford.visible = (_pCanAfford && _pVisible);
		if (cantAfford != null)
			cantAfford.visible = (!_pCanAfford && _pVisible);
		
		// turn shimmer on
		if (_highlight != null)
		{
			if (_highlight.visible == false && (Application.isWebPlayer == false))
				_highlight.Show();
		}
		
		// reset GUIEd_Button states to solve a problem with buttons not reacting to mouse hover
		// when this one is resuse from another screen
		// It trigger the character looking like as if it is still bought even if it is not
		if (resetStates)
		{
			GUIEd_Input[] buttons = GetComponentsInChildren<GUIEd_Input>();
			if (buttons != null && buttons.Length > 0)
			{
				for (int ia = 0; ia < buttons.Length; ++ia)
				{
					if (buttons[ia] == null)
						continue;
	
					buttons[ia].ResetState();
				}
			}
		}
	}
	
	
	private void OnPurchase()
	{
		if (_clickDelay > 0) return;
		
		if (GlobalInGameData._pCurrency < _cost)
			return;
		
		if (PointsAndUpgrades.Instance == null)
			return;
		
		// Cost -1 logs the shop-access metric and sets the product to display; it opens
		// NewShopScreen only if something is left to buy, and no currency is spent.
		if (_cost == -1)
		{
			Facades<TrackingFacade>.Instance.setMetricData("shopAccessButton", Facades<FlowFacade>.Instance.CurrentLocation + ": " + PointsAndUpgrades.Instance.GetCharacterNameFromUniqueId(_uidOfCharacter));
			Facades<TrackingFacade>.Instance.LogCustomMetric("ShopAccessButton");
			
			NewShopScreen.PRODUCT_UID_TO_DISPLAY = _uidOfCharacter;
			if(NewShopScreen.isAnythingLeftToPurchase == true)
			{
				Facades<FlowFacade>.Instance.FollowGlobalLink("NewShopScreen");	
			}
			return;
		}
		
		// cost is not -1
		if (_uidOfCharacter != -1)
			PointsAndUpgrades.Instance.RegisterCharacterUnlock(_uidOfCharacter, true);
		
		// Currency is deducted after the unlock is registered, and Evaluate(true) then re-reads
		// ownership and resets child button states.
		GlobalInGameData._pCurrency -= _cost;
				
		Evaluate(true);	
		
		if (onPurchaseCallback != null)
			onPurchaseCallback(_uidOfCharacter);
	}
	
	private void PurchasePoints(string screen)
	{
		if(NewShopScreen.isAnythingLeftToPurchase == false)
			return;
		
		Facades<TrackingFacade>.Instance.setMetricData("shopAccessButton", screen + ": " + PointsAndUpgrades.Instance.GetCharacterNameFromUniqueId(_uidOfCharacter));
		Facades<TrackingFacade>.Instance.LogCustomMetric("ShopAccessButton");
		
		Facades<FlowFacade>.Instance.FollowGlobalLink("NewShopScreen");
	}
}
