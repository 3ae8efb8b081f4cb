/*
 * Runs the shop screen: it works out which packs the player can still buy, picks which one to show
 * first, and lets the player page through them. The navigation flow calls the static
 * doHijackNavigationAtThisTime to ask whether a location/link pair should be sent here instead.
 * That call sets static flags that onActivated and onCancelButtonPressed later read and clear.
 * getValidPanelNames builds the offer list from product ownership in PurchaseFacade, and
 * onActivated narrows panelDefinitions to that list and chooses the opening panel. showPanel fills
 * in texts, price and the buy button, and the purchase and restore events call it again on
 * currentPanel so ownership changes show at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewShopScreen : MechScreenBase 
{    
    public GUIEd_Object restorePurchasesButton;
    public GUIEd_Object purchasesButton;
    public GUIEd_Object bannerImage;
    public GUIEd_Object bannerOneLabel;
	public GUIEd_Object	bannerTwoLabel;
	public GUIEd_Object bannerThreeLabel;
	public GUIEd_Object leftButton;
	public GUIEd_Object rightButton;
	public GUIEd_Object titleLabel;
	public GUIEd_Object subTitleLabel;
	public GUIEd_Object featureOneLabel;
	public GUIEd_Object featureTwoLabel;
	public GUIEd_Object featureThreeLabel;
	public GUIEd_Object combiOneLabel;
	public GUIEd_Object combiTwoLabel;
	public GUIEd_Object newOneLabel;
	public GUIEd_Object newTwoLabel;
	public GUIEd_Object newThreeLabel;
	public GUIEd_Object priceLabel;
	
	/// <summary>
	/// The order set here fixes the order of validPanelDefinitions, so it decides the left/right
	/// paging order and which panel index 0 falls back to.
	/// </summary>
	public ShopPanelDefinition[] panelDefinitions;
	
	/// <summary>
	/// Rebuilt on each activation with only the definitions whose name getValidPanelNames returned,
	/// kept in panelDefinitions order.
	/// </summary>
	private List< ShopPanelDefinition > validPanelDefinitions;
	
	/// <summary>
	/// Panel last passed to showPanel; refreshPanel and the paging buttons both start from it.
	/// </summary>
	private ShopPanelDefinition currentPanel;
	
	/// <summary>
	/// Marker value for newPackName in onActivated meaning no panel has been chosen yet.
	/// </summary>
	public const string NOT_SET = "NotSet";
	
	/// <summary>
	/// Panel ids are matched against ShopPanelDefinition.name; SUPER_PANEL_ID is also passed to
	/// getProduct as a product id.
	/// </summary>
	public const string PONTS_PANEL_ID = "HeroPoints";
	public const string HYDRA_PANEL_ID = "HydraPack";
	public const string BATTLE_MACHINES_PANEL_ID = "BattleMachines";
	public const string SCORPION_PANEL_ID = "ScorpionPack";
	public const string MEGA_PANEL_ID = "MegaPack";
    public const string SUPER_PANEL_ID = "SuperBattlePack";

    public const string HACK_SCREEN_NAME = "NewShopScreen";

    public const string LOC_BATTLEMODE = "BattleMode";
    public const string LOC_MBU = "MBU";
    public const string LOC_MBU_BATTLE = "MBU_Battle";
    public const string LOC_STORYMODE_NOCRED = "StoryMode_NoCredit";
    public const string LOC_TITLESCREEN_FIRSTPLAY = "TitleScreen_FirstPlay";
    
    public const string LINK_BATTLE = "Battle";
    public const string LINK_PURCHASE_POINTS = "PurchasePoints";
    public const string LINK_MBU_BATTLE = "MBU_Battle";
    public const string LINK_LOAD_COMPLETE = "LoadComplete";
    public const string LINK_STORYMODE_NOCRED = "StoryNoCredits";
    public const string LINK_VIDEO_COMPLETE = "VideoComplete";
	/// <summary>
	/// Read by onActivated and onCancelButtonPressed; within this class only
	/// WAS_NAVIGATIONAL_HIJACK and PRODUCT_UID_TO_DISPLAY are reset here.
	/// </summary>
	public static bool WAS_NAVIGATIONAL_HIJACK;
    public static string PREVIOUS_SCREEN = string.Empty;
    public static string HIJACKED_LINK = string.Empty;
    /// <summary>
    /// -1 means no specific product was requested; onActivated reads it and sets it back to -1, so
    /// a request applies to one activation only.
    /// </summary>
    public static int PRODUCT_UID_TO_DISPLAY = -1;
	
    private const bool DO_ENABLE_SECOND_HALF_SHOP_ITEMS = true;
    
    private SceneLoader _sceneLoaderRef;

    /// <summary>
    /// Returns true when the flow should come here instead of following the link. The flags below
    /// are updated before the purchase check, so they change even when the answer is false.
    /// </summary>
    public static bool doHijackNavigationAtThisTime(string location, string linkName, LitJson.JsonData linkData)
    {
    	if ( linkName == LINK_VIDEO_COMPLETE )
    	{
			// Once set it is never cleared here; showPanel draws nothing until it is true.
			_hasGameGotPastFirstVideo = true;
		}
    	
        if (linkName == LINK_LOAD_COMPLETE)
        {
        	Debug.Log("<color=#FF0000><b>HIJACK: </b></color>" + location + "/" + linkName);
            // Lets onCancelButtonPressed return through "FollowBookmark" rather than "Back".
            _hijackedAfterLoad = true;
        }
        else
        {	_hijackedAfterLoad = false;
        	Debug.Log ("<color=#FFA319><b>HIJACK: </b></color>" + location + "/" + linkName);
        }
	
        //if there is nothing the player can buy (due to having bought all character packs with premium currency), allow them to flow as they were going to.
        if (isAnythingLeftToPurchase == false)
            return false;
        
        if (location == LOC_MBU && linkName == LINK_PURCHASE_POINTS)
        {
        	//wait until this screen is successfully purchase, THEN display the correct pane
        	return true;
        }
        else
        if (location == LOC_BATTLEMODE && linkName == LINK_BATTLE)
        {
            string[] validPanelNames = getValidPanelNames();
            // Only a lone HeroPoints offer keeps the player on their way: ["HeroPoints"] gives
            // false, while ["HydraPack","HeroPoints"] gives true.
            bool showBecauseNoHeroPoints = (validPanelNames.Length != 1 || validPanelNames[0] != PONTS_PANEL_ID);
            
            return showBecauseNoHeroPoints;
        }
        else
        if (location == LOC_MBU_BATTLE && linkName == LINK_MBU_BATTLE)
        {
            return true;
        }
        else
        if (location == LOC_STORYMODE_NOCRED && linkName == LINK_STORYMODE_NOCRED)
        {
            // Stays set until the next onActivated clears it, and it makes that activation pick a
            // random character pack.
            _linkWantsRandomPackOnly = true;
            return true;
        }
		// Any other location/link pair keeps its normal route.
		return false;
    }
    
    static bool _hijackedAfterLoad = false;
    static bool _linkWantsRandomPackOnly = false;
	private static bool _hasGameGotPastFirstVideo = false;
    
    
    /// <summary>
    /// Rebuilds the whole offer list from PurchaseFacade on each read, and is false when that list
    /// is empty.
    /// </summary>
    public static bool isAnythingLeftToPurchase
    {
		get
		{
			return getValidPanelNames().Length > 0;
		}
    }
    
	/// <summary>
	/// Builds a SceneLoader at runtime that loads the "Empty" level additively, even when it is
	/// already loaded, and on completion sends "OnEmptyScreenLoaded" to this game object.
	/// </summary>
	void Awake()
	{
		screen.onScreenActivated += onActivated;

        if (_sceneLoaderRef == null)
        {
            _sceneLoaderRef = this.gameObject.AddComponent<SceneLoader>();
            _sceneLoaderRef.loadAdditively = true;
            _sceneLoaderRef.forceLoadIfAlreadyLoaded = true;
            _sceneLoaderRef.levelName = "Empty";// this is in the change mech UI folder.
            
            _sceneLoaderRef.onLoadComplete = new SignalSender();
            _sceneLoaderRef.onLoadComplete.receivers = new ReceiverItem[1];
            _sceneLoaderRef.onLoadComplete.receivers[0] = new ReceiverItem(this.gameObject, "OnEmptyScreenLoaded");// send signal to the newly loaded level
        }
	}

	void OnEnable()
	{
		// Purchase and restore results reach this screen only while it is enabled; OnDisable
		// removes the same handlers from these static events.
		PurchaseFacade.purchaseSuccessfulEvent += onPurchaseSuccess;
		PurchaseFacade.purchaseFailedEvent += onPurchaseFail;
		PurchaseFacade.restoreTransactionsSuccessfulEvent += refreshPanel;
		PurchaseFacade.restoreTransactionsFailedEvent += refreshPanel;
	}

	void OnDisable()
	{
		PurchaseFacade.purchaseSuccessfulEvent -= onPurchaseSuccess;
		PurchaseFacade.purchaseFailedEvent -= onPurchaseFail;
		PurchaseFacade.restoreTransactionsSuccessfulEvent -= refreshPanel;
		PurchaseFacade.restoreTransactionsFailedEvent -= refreshPanel;
	}
	
	private void onActivated( LitJson.JsonData loc, string linkName, LitJson.JsonData link )
	{
        Debug.Log("<color=#FF0000><b>NewShopScreen: </b></color>: Link [" + HIJACKED_LINK + "]. _linkWantsRandomPackOnly [" + _linkWantsRandomPackOnly + "]. Previous location [" + PREVIOUS_SCREEN + "]");
 
        //if _displayProductWithId != -1 then check the purchased ID and show the correct screen
        int itemID = PRODUCT_UID_TO_DISPLAY;
        // Consumed here, so the product request does not carry over to a later visit.
        PRODUCT_UID_TO_DISPLAY = -1;
        
        validPanelDefinitions = new List< ShopPanelDefinition >();
        
		string[] validPanelNames = getValidPanelNames();
		
		int numPanels = validPanelNames.Length;
		
		// The paging arrows are only useful with two or more panels.
		bool showShopAllOptionNavButtons = numPanels > 1;
		
		leftButton.gameObject.SetActive( showShopAllOptionNavButtons );
		rightButton.gameObject.SetActive( showShopAllOptionNavButtons );
        
		//get a list of available, non purchased character packs
		List<string> onlyNonOwnedChracterPacksFromValidPanels = new List<string>();
		// Character packs are every valid panel except HeroPoints; the random-pack choices below
		// draw only from this list.
		for ( int i = 0; i < numPanels; ++i )
        {
        	if ( validPanelNames[i] != PONTS_PANEL_ID )
        	{
        		onlyNonOwnedChracterPacksFromValidPanels.Add( validPanelNames[i] );
        	}
        }
		
		// With nothing to buy the screen leaves at once through the same routing as cancel.
		if (validPanelNames == null || validPanelNames.Length == 0)
        {
            onCancelButtonPressed();
            return;
        }
		Facades<TutorialFlow>.Instance.HideFrontEndTutorialMessage();

		//We need to be sure that we have force unloaded any screens so they aren't active when we come back to this screen.
		if (_sceneLoaderRef != null)
        {
            // Reloads the "Empty" level on every activation.
            _sceneLoaderRef.AttemptLoadLevel();// the OnEmptyScreenLoaded event is called when this Level has loaded.
        }
        
        // Each definition is added at most once, in panelDefinitions order; valid names with no
        // matching definition are dropped.
        for( int i = 0; i < panelDefinitions.Length; i++ )
		{
			for( int j = 0; j < validPanelNames.Length; j++ )
			{
				if( panelDefinitions[i].name != validPanelNames[j] )
				{
					continue;
				}
				
				validPanelDefinitions.Add( panelDefinitions[i] );
				break;		
			}
		}
		
		string newPackName = NOT_SET;

        Debug.Log("<color=#FFA319><b>HIJACK PREV: </b></color>" + PREVIOUS_SCREEN);

        // Records which screen led here as a tracking metric.
        Facades<TrackingFacade>.Instance.setMetricData("shopAccessScreen", PREVIOUS_SCREEN);
        Facades<TrackingFacade>.Instance.LogCustomMetric("ShopAccessScreen");

        // Specific product uids map directly to a pack panel; any other uid leaves newPackName as
        // NOT_SET.
        if (itemID != -1)
        {
            switch(itemID)
            {
                case 9:
                case 10:
                case 11:
                    newPackName = BATTLE_MACHINES_PANEL_ID;
                    break;
                
                case 17:
                    newPackName = HYDRA_PANEL_ID;
                    break;
                
                case 18:
                    newPackName = SCORPION_PANEL_ID;
                    break;
            }
        }
		
		if ( newPackName == NOT_SET )// if its still not set, try these next items in order
		{
			if ( _linkWantsRandomPackOnly == false )
			{
				// PREVIOUS_SCREEN picks the opening pack: a random character pack for
				// TitleScreen_Full_Normal after a hijacked Battle link, HeroPoints for that screen
				// otherwise and for the listed screens, and a random valid panel for anything
				// else.
				switch( PREVIOUS_SCREEN )
				{
					case "TitleScreen_Full_Normal":
						if ( WAS_NAVIGATIONAL_HIJACK && PREVIOUS_SCREEN == "TitleScreen_Full_Normal" && HIJACKED_LINK == LINK_BATTLE )
						{
							newPackName = onlyNonOwnedChracterPacksFromValidPanels[ UnityEngine.Random.Range( 0, onlyNonOwnedChracterPacksFromValidPanels.Count ) ];
						}
						else
						{
							newPackName = PONTS_PANEL_ID;
						}
						break;
						
					case LOC_STORYMODE_NOCRED:
					case "PurchaseUpgradeScreen":
					case "Loading_To_PointsUpgrade":
					case "PreMBU":
					case LOC_BATTLEMODE:
						newPackName = PONTS_PANEL_ID;
						break;
						
					default:		
						// Random.Range with ints excludes the upper bound, so the index runs from
						// 0 to Length-1, and HeroPoints can be drawn here.
						int randomNonOwnedPackIndex = UnityEngine.Random.Range( 0, validPanelNames.Length );
						newPackName = validPanelNames[ randomNonOwnedPackIndex ];
						break;
				}
			}
			else
			{
				int randomNonOwnedPackIndex = UnityEngine.Random.Range( 0, onlyNonOwnedChracterPacksFromValidPanels.Count );
				newPackName = onlyNonOwnedChracterPacksFromValidPanels[ randomNonOwnedPackIndex ];
			}
		}
		
		_linkWantsRandomPackOnly = false; // reset sticky
		
		// Reached when a product uid had no mapping.
		if ( newPackName == NOT_SET )
		{
			newPackName = BATTLE_MACHINES_PANEL_ID;
		}
		
		// A chosen name may not be among the valid definitions; for example "PreMBU" picks
		// HeroPoints, and if HeroPoints is not offered the loop finds nothing and index 0 is
		// shown.
		for( int i = 0; i < validPanelDefinitions.Count; i++ )
		{
			if( newPackName == validPanelDefinitions[i].name )
			{
				showPanel( validPanelDefinitions[i] );
				return;
			}
		}
		
		showPanel( validPanelDefinitions[0] );
	}

	/// <summary>
	/// Find out which panels are valid (and thus which packs can be bought)
	/// </summary>
	/// <returns></returns>
	private static string[] getValidPanelNames()
	{
		// Adds ids in the fixed order Mega, Super, Hydra, BattleMachines, Scorpion, HeroPoints,
		// and each one needs its product's hasExternalData. Returns an empty array when there is
		// no PurchaseFacade instance.
		List< string > myList = new List< string >();

		if (PurchaseFacade.Instance == null)
            return myList.ToArray();
        
		ProductInformation megaProdInfo = PurchaseFacade.Instance.getProduct( "MegaBattlePack" );
		ProductInformation hydraProdInfo = PurchaseFacade.Instance.getProduct( "HydraBattlePack" );
		ProductInformation battleMachinesProdInfo = PurchaseFacade.Instance.getProduct( "BattleMachinePack" );
		ProductInformation scorpionProdInfo = PurchaseFacade.Instance.getProduct( "ScorpionBattlePack" );
		ProductInformation heroPointsProdInfo = PurchaseFacade.Instance.getProduct( "HeroPointsPowerPack" );
		ProductInformation superBattleProdInfo = PurchaseFacade.Instance.getProduct(SUPER_PANEL_ID);
		
		// Mega is offered only while fewer than two of Hydra, BattleMachines and Scorpion are
		// owned; owning Hydra and Scorpion gives a count of 2, so Mega is hidden.
		int boughtPacksCount = (hydraProdInfo.isOwned ? 1 : 0) + (battleMachinesProdInfo.isOwned ? 1 : 0) + (scorpionProdInfo.isOwned ? 1 : 0);

        //If user can buy mega battle pack at current time.
        if (megaProdInfo.isOwned == false
         && superBattleProdInfo.isOwned == false
         && megaProdInfo.hasExternalData == true
         && boughtPacksCount < 2)
        {
			myList.Add( MEGA_PANEL_ID );
		}

		// Recounted without Scorpion, so Super is offered only when neither Hydra nor
		// BattleMachines is owned, whether or not Scorpion is.
		boughtPacksCount = (hydraProdInfo.isOwned ? 1 : 0) + (battleMachinesProdInfo.isOwned ? 1 : 0);

        if (megaProdInfo.isOwned == false
         && superBattleProdInfo.isOwned == false
         && superBattleProdInfo.hasExternalData == true
         && boughtPacksCount == 0)
        {
			myList.Add(SUPER_PANEL_ID);
		}
        //MEGA or SUPER battle pack can be bought.
		
        if (megaProdInfo.isOwned == false
         && superBattleProdInfo.isOwned == false
         && hydraProdInfo.isOwned == false
         && hydraProdInfo.hasExternalData == true)
        {
            myList.Add(HYDRA_PANEL_ID);
		}
        //HYDRA, MEGA or SUPER battle pack can be bought.		
        							
        if (megaProdInfo.isOwned == false
         && superBattleProdInfo.isOwned == false
         && battleMachinesProdInfo.isOwned == false
         && battleMachinesProdInfo.hasExternalData == true)
        {
			myList.Add( BATTLE_MACHINES_PANEL_ID );
		}
        //BATTLE MACHINE, MEGA or SUPER battle pack can be bought.
        if (megaProdInfo.isOwned == false
         && scorpionProdInfo.isOwned == false
         && scorpionProdInfo.hasExternalData == true)
        {
			myList.Add( SCORPION_PANEL_ID );
		}
        //SCORPION machine or MEGA battle pack can be bought.
		
		if ( PurchaseFacade.Instance.SpendingPointsRemaining > heroPointsProdInfo.spendingPoints// the player has more hero points that the cost of this spendingPointsRequired
			&& heroPointsProdInfo.hasExternalData == true
			&& PointsAndUpgrades.Instance.GetNumberOfPointsRequiredToBuyAllUnPurchasedUpgradesAndCharacters() > heroPointsProdInfo.spendingPoints )
        {
			myList.Add( PONTS_PANEL_ID );
		}
        
		return myList.ToArray();
	}
	
	private void showPanelByIndex( int newIndex )
	{
		// Passes the index through Wrap with bounds 0 and Count-1, so the arrow buttons can pass
		// -1 or Count.
		showPanel( validPanelDefinitions[Wrap( newIndex, 0, validPanelDefinitions.Count - 1 )] );
	}
	
	private void showPanel( ShopPanelDefinition nextPanel )// probably a better way to link these, but I need to transition in a menu edit way instead of programming way, and I need to change title bg color.
	{
		// we don't want to allow the player to see the menu until after the loading screen has moved.
		if ( _hasGameGotPastFirstVideo == false )
		{
            return;
        }

        Debug.Log("<color=#FFA319>SHOWING THE PANEL OF THE NEW SHOP SCREEN!!!!!!!!!!!</color>");

		currentPanel = nextPanel;

        Facades<TrackingFacade>.Instance.setMetricData("shopPanel", currentPanel.name);
        Facades<TrackingFacade>.Instance.LogCustomMetric("ShopPanel");

        // Every localisation key in the panel definition is prefixed with this root.
        const string interfaceRootKey = "SHOP.";
        
		changeGUIObjectTexture( bannerImage, nextPanel.bannerResourcesName );
		setLocalTextOnObject( titleLabel, interfaceRootKey +  nextPanel.titleTextLocalKey );
		setLocalTextOnObject( subTitleLabel, interfaceRootKey + nextPanel.subTitleTextLocalKey );
		setLocalTextOnObject( bannerOneLabel, interfaceRootKey + nextPanel.bannerTextOneLocalKey );
		setLocalTextOnObject( bannerTwoLabel, interfaceRootKey + nextPanel.bannerTextTwoLocalKey );
		setLocalTextOnObject( bannerThreeLabel, interfaceRootKey + nextPanel.bannerTextThreeLocalKey );
		setLocalTextOnObject( combiOneLabel, interfaceRootKey + nextPanel.combiTextOneLocalKey );
		setLocalTextOnObject( combiTwoLabel, interfaceRootKey + nextPanel.combiTextTwoLocalKey );
		
		setLocalTextOnObject( featureOneLabel, interfaceRootKey + nextPanel.featuresOneLocalKey );
		// Reads featureOneLabel.textid after setLocalTextOnObject has run, so the "new" badge
		// shows only when that text id is not blank and the panel enables it.
		setVisibilityOnObject( newOneLabel, !isNullEmptyOrBlank(featureOneLabel.textid) && nextPanel.showNewOne );

		setLocalTextOnObject( featureTwoLabel, interfaceRootKey + nextPanel.featuresTwoLocalKey );
		setVisibilityOnObject( newTwoLabel, !isNullEmptyOrBlank(featureTwoLabel.textid) && nextPanel.showNewTwo );
		
		setLocalTextOnObject( featureThreeLabel, interfaceRootKey + nextPanel.featuresThreeLocalKey );
		setVisibilityOnObject( newThreeLabel, !isNullEmptyOrBlank(featureThreeLabel.textid) && nextPanel.showNewThree );
		
		ProductInformation productInfo = PurchaseFacade.Instance.getProduct( nextPanel.internalPurchaseID );
		
		if ( productInfo != null )
		{
			setTextOnObject( priceLabel, productInfo.price + " " + productInfo.currencyCode);
			// A consumable product never counts as owned.
			bool isOwnedAlready = productInfo.isConsumable == false && productInfo.isOwned == true;
			
			// These ownership rules match getValidPanelNames, so the buy button hides for bundles
			// that overlap packs the player already owns.
			if ( productInfo.internalProductId == SUPER_PANEL_ID )
			{
				ProductInformation hydraProdInfo = PurchaseFacade.Instance.getProduct("HydraBattlePack");
				ProductInformation battleMachinesProdInfo = PurchaseFacade.Instance.getProduct("BattleMachinePack");
				
				isOwnedAlready = isOwnedAlready || hydraProdInfo.isOwned == true || battleMachinesProdInfo.isOwned == true;
			}
			else
			if ( productInfo.internalProductId == "MegaBattlePack" )
			{
				ProductInformation hydraProdInfo = PurchaseFacade.Instance.getProduct("HydraBattlePack");
				ProductInformation battleMachinesProdInfo = PurchaseFacade.Instance.getProduct("BattleMachinePack");
				ProductInformation scorpionProdInfo = PurchaseFacade.Instance.getProduct("ScorpionBattlePack");
                ProductInformation superBattleProdInfo = PurchaseFacade.Instance.getProduct(SUPER_PANEL_ID);

                int boughtPacksCount = (hydraProdInfo.isOwned ? 1 : 0) + (battleMachinesProdInfo.isOwned ? 1 : 0) + (scorpionProdInfo.isOwned ? 1 : 0);

				isOwnedAlready = isOwnedAlready || superBattleProdInfo.isOwned==true || boughtPacksCount >= 2;
			}
			setVisibilityOnObject(purchasesButton, !isOwnedAlready);
		}
		else
		{
			Debug.Log("Unable to find product information for [" + nextPanel.internalPurchaseID + "]");
		}
		
		// The restore button is hidden whatever panel is shown.
		setVisibilityOnObject(restorePurchasesButton, false);
	}
	
	bool isNullEmptyOrBlank(string checkString)
	{
		// A single space counts as blank; other whitespace does not.
		return string.IsNullOrEmpty(checkString) || checkString == " ";	
	}

	private int getCurrentIndex()
	{
		// Returns 0 when there is no list or currentPanel is not in it, so paging then starts from
		// the first panel.
		if (validPanelDefinitions == null)
            return 0;

        for (int i = 0; i < validPanelDefinitions.Count; ++i)
        {
            if (currentPanel == validPanelDefinitions[i])
                return i;
        }
        return 0;
	}

	private void onRightButtonPressed()
	{
		showPanelByIndex( getCurrentIndex() + 1 );
	}
	
	private void onLeftButtonPressed()
	{
		showPanelByIndex( getCurrentIndex() - 1 );
	}
	
	private void onRestoreButtonPressed()
	{
		Debug.Log( "onRestoreButtonPressed." );
		// The result comes back through the restore events, which call refreshPanel.
		PurchaseFacade.Instance.restoreTransactions();
	}
	
	private void onPurchaseButtonPressed()
	{
		Debug.Log( "onPurchaseButtonPressed" );

        Facades<TrackingFacade>.Instance.LogCustomMetric("ShopBuyButton");

        // PostPurchaseScreen reads this id when it reaches its WaitingForStore state after the
        // "Purchase" link.
        PostPurchaseScreen.PURCHASE_ID = currentPanel.internalPurchaseID;
		
		Facades<FlowFacade>.Instance.FollowLink("Purchase");
	}
	
	private void onPurchaseSuccess()
	{
		refreshPanel();
	}
	
	private void onPurchaseFail()
	{
		refreshPanel();
	}
	
	private void refreshPanel()
	{
		showPanel( currentPanel );
	}

	private void onCancelButtonPressed()
	{
		// Checked in priority order: a navigation hijack resumes the interrupted navigation, a
		// hijack after loading follows the bookmark, and otherwise the screen goes back; each path
		// clears the flags it used.
		if (WAS_NAVIGATIONAL_HIJACK == true)
		{
			WAS_NAVIGATIONAL_HIJACK = false;
            _hijackedAfterLoad = false;

			Facades<FlowFacade>.Instance.continueNavigation();
		}
		else
		if (_hijackedAfterLoad==true )
		{
            _hijackedAfterLoad = false;
			Facades<FlowFacade>.Instance.FollowLink("FollowBookmark");
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink("Back");	
		}
	}
}
