/*
 * Drives the shared navigation layer: when the layer activates, it reads a "navigationLayer"
 * object from the location data, or from the link data if that is absent, and uses it to set the
 * title, the visibility of the header, footer and main panels, and the purchase and exit buttons.
 * The currency label mirrors GlobalInGameData._pCurrency. In play mode it is refreshed whenever
 * pointsAndUpgrades reports loaded points. Button handlers forward presses to global links on the
 * flow facade. Awake stores the static Instance.
 */
using UnityEngine;
using LitJson;

[ExecuteInEditMode]
public class HeaderLayer : MechScreenBase
{
	public GUIEd_Object headerBar;
	public GUIEd_Object footerBar;
	public GUIEd_Object mainPanel;
	
	public GUIEd_Object exitButton;
	
	//Buy Points Button
	public GUIEd_Object purchaseButton;
	public GUIEd_Object purchaseButtonDisabled;
	
	public GUIEd_Object fullScreenButton;
	public GUIEd_Object audioButton;
	
	public GUIEd_Object[] fullScreenIcon;
	public GUIEd_Object[] audioIcon;

	public PointsAndUpgrades	pointsAndUpgrades;
	public GUIEd_Object currencyLabel;
	/// <summary>
	/// Assigned in Awake, so Instance is null until a HeaderLayer has woken, and the most recent
	/// one wins.
	/// </summary>
	static private HeaderLayer _instance;
	
	public static HeaderLayer Instance { get {return _instance;}}
	
	private string _title = string.Empty;
	
	public GUIEd_Object titleObj;
	
	private void Awake()
	{
		_instance = this;
		
		// Awake also runs in the editor because of ExecuteInEditMode, so the points callback is
		// only hooked up while playing.
		if(Application.isPlaying)
		{
			pointsAndUpgrades.onPointsLoaded = ((int points) =>
				{
					GlobalInGameData._pCurrency = points;
					UpdateCurrency();
				});
		}
		
		// Shows whatever currency is already stored, before any points load arrives.
		UpdateCurrency();
		
		screen.onLayerActivated = OnLayerActivated;
	}

	private void OnLayerActivated(JsonData locationData, string link, JsonData linkData)
	{
		// Location data takes priority over link data. If neither holds the key, the current
		// configuration is left untouched.
		JsonData navigationData	= locationData.TryGet("navigationLayer");
		
		if(navigationData is JsonData == false)
		{
			navigationData = linkData.TryGet("navigationLayer");
		}
		
		if(navigationData is JsonData == false)
		{
			return;
		}
		
		Configure(navigationData);
	}
	

	/// <summary>
	/// With no "panels" object, all three panels are shown. The full-screen and audio buttons are
	/// always hidden here, and exit defaults to visible unless "headerIcons.exit" says otherwise.
	/// </summary>
	public void Configure(JsonData navigationData)
	{		
		ParseTitle(navigationData);
		
		JsonData panels	= navigationData.TryGet("panels");
		
		if(panels is JsonData == false)
		{
			headerBar.visible				= true;
			footerBar.visible				= true;
			mainPanel.visible				= true;
		}
		else
		{
			headerBar.visible				= (bool)panels["headerBar"];
			footerBar.visible				= (bool)panels["footerBar"];
			mainPanel.visible				= (bool)panels["mainPanel"];
		}
		
		exitButton.visible		= true;
		
		fullScreenButton.visible = false;
		audioButton.visible		= false;
		
		JsonData headerIcons	= navigationData.TryGet("headerIcons");
		
		if(headerIcons is JsonData == false)
		{
			// With no header icon settings, the purchase button follows whether the shop still has
			// anything to sell.
			EnablePurchaseButton(NewShopScreen.isAnythingLeftToPurchase);
			exitButton.visible		= true;
		}
		else
		{
			JsonData buyPoints	= headerIcons.TryGet("purchase");
			
			if(buyPoints is JsonData)
			{
				EnablePurchaseButton((bool)buyPoints);
			}
			else
			{
				EnablePurchaseButton(NewShopScreen.isAnythingLeftToPurchase);
			}
			
			// The same variable is reused to read the "exit" flag.
			buyPoints	= headerIcons.TryGet("exit");
			
			if(buyPoints is JsonData)
			{
				exitButton.visible		= (bool)buyPoints;
			}
			else
			{
				exitButton.visible		= true;
			}
		}
	}
	
	/// <summary>
	/// The title only changes when "title" is present, so a previous title carries over otherwise.
	/// </summary>
	private void ParseTitle(JsonData navigationData)
	{
		JsonData titleToken	= navigationData.TryGet("title");
		
		if(titleToken is JsonData)
		{
			title	= (string)titleToken;
		}
	}
	
	/// <summary>
	/// Exactly one of purchaseButton and purchaseButtonDisabled ends up visible. When enabling, a
	/// child named "studIcon" is activated if it exists.
	/// </summary>
	private void EnablePurchaseButton(bool value)
    {
		Debug.Log("------------------------------------EnablePurchaseButton: " + value);
		
		purchaseButton.visible			= value;
		
		if(value == true)
		{

			Transform studIconTransform	= purchaseButton.transform.FindChild("studIcon");
			
			if(studIconTransform != null)
			{
				GUIEd_Object		studGUI		= studIconTransform.gameObject.GetComponent<GUIEd_Object>();
				
				studGUI.Activate();
			}
		}
		
		purchaseButtonDisabled.visible	= (value == false);
    }
	
	public string title
	{
		set
		{
			_title			= value;
			// Pushes the new title into the label's text id so it displays immediately.
			titleObj.textid	= _title;
		}
		get
		{
			return _title;
		}
	}
	
	public void UpdateCurrency()
	{
		if (currencyLabel != null)
            currencyLabel.textid = GlobalInGameData._pCurrency.ToString();
	}
	
	// Called by parent when EventButton is pressed
	void OnExitPressed()
	{
		Facades<FlowFacade>.Instance.FollowGlobalLink("Exit");
	}
	
	// Called by parent when EventButton is pressed
	void OnBuyPointsPressed()
	{
		// Matches the disabled button: the press does nothing when the shop has nothing left.
		if (NewShopScreen.isAnythingLeftToPurchase == false) return;
		
		// Records which screen the shop was opened from, with the screen name parts joined by
		// spaces, before navigating.
		Facades<TrackingFacade>.Instance.setMetricData("shopAccessButton", "Menu:" + Facades<GUILayoutFacade>.Instance.currentScreen.GetFullName(' '));
        Facades<TrackingFacade>.Instance.LogCustomMetric("ShopAccessButton");
        
		Facades<FlowFacade>.Instance.FollowGlobalLink("PurchasePoints");
	}
	
	// Called by parent when EventButton is pressed
	void OnFullScreenPressed()
	{
				
	}
	
	// Called by parent when EventButton is pressed
	void OnMutePressed()
	{
		
	}
	
	/// <summary>
	/// Expects at least six entries: even indices show value and odd indices show its opposite, so
	/// true shows 0, 2 and 4 and hides 1, 3 and 5.
	/// </summary>
	void SetIcon(GUIEd_Object[] onOff , bool value)
	{
		onOff[0].visible = value;
		onOff[1].visible = !value;
		onOff[2].visible = value;
		onOff[3].visible = !value;
		onOff[4].visible = value;
		onOff[5].visible = !value;
	}
}
