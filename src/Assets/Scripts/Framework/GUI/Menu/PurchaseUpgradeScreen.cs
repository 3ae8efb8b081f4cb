/*
 * Drives a menu screen that offers one upgrade at a chosen level, showing its icon, text, buy
 * button and a matching animation and particle effect on a shared 3D character rig. Callers set
 * the type, level and cost through the write-only properties, and activation then runs a full
 * refresh that reads the owned level and currency. Rig lookup can fail while the rig is not yet
 * loaded, so Update retries it every frame and exit transitions stay blocked until it succeeds.
 * Buying deducts currency, stores the level, redraws, and reports tracking metrics. An optional
 * tutorial mode shows highlights and a bobbing arrow on objects configured per state.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;


// Handles display and logic of the purcahse upgrade screen.
public class PurchaseUpgradeScreen : MechScreenBase3D
{	
										// 	flow control
	public enum TUT_STATE
	{
		TUT_PURCASE,
		TUT_WAIT,
		TUT_NONE,
		/// <summary>
		/// Equals TUT_NONE, so the per-state object array gets slots only for TUT_PURCASE and
		/// TUT_WAIT; ChangeToTutorialState returns before indexing when the state is TUT_NONE.
		/// </summary>
		NUM_TUT_STATES = TUT_NONE,
	}
	
	
	public GUIEd_Object 		_tutorialArrow;


	public GUIEd_Object			_description;
	public GUIEd_Object			_title;
    /// <summary>
    /// Each category array is indexed by TranslateLevelToIndex, so index 0, 1 and 2 map to the low,
    /// middle and high level bands; SetIcon checks Length, so a shorter array set in the inspector
    /// is tolerated.
    /// </summary>
    public GUIEd_Object[]      	_healthIcons = new GUIEd_Object[_cNumIcons];
    public GUIEd_Object[]     	_speedIcons = new GUIEd_Object[_cNumIcons];
    public GUIEd_Object[]      	_jumpIcons = new GUIEd_Object[_cNumIcons];
    public GUIEd_Object[]     	_meleeIcons = new GUIEd_Object[_cNumIcons];
    public GUIEd_Object[]     	_rangedIcons = new GUIEd_Object[_cNumIcons];

    public GUIEd_Object 		_activated;
    public CurrencyButton 		_buyButton;
	
	/// <summary>
	/// Entries are looked up by casting a TUT_STATE to int.
	/// </summary>
	[SerializeField]
	TutorialObjects[]			_tutorialObjects = new TutorialObjects[(int)TUT_STATE.NUM_TUT_STATES];
	
	
    /// <summary>
    /// "INVALID" is the sentinel for no animator bool having been switched on; deactivation
    /// compares against it before clearing.
    /// </summary>
    string 				_currentAnim = "INVALID";

    int 				_upgradeCost = 0;
    /// <summary>
    /// The level this screen offers, as opposed to _upgradeLevelCurrent, which is the level the
    /// player already holds.
    /// </summary>
    int 				_upgradeLevelShown = 0;
    int 				_upgradeLevelCurrent = 0;

    bool 				_owned = false;
    bool 				_affordable = false;
    bool 				_rigFound = false;
    
    
    const int			_cNumIcons				= 3;			//	per category
    const string 		_cSpeedName     		= "Run";
    /// <summary>
    /// Animator bool parameter names; the health animation is the one named "Idle", and it is also
    /// the fallback for any type without its own case.
    /// </summary>
    const string 		_cHealthName    		= "Idle";
    const string 		_cRangedName    		= "Fire";
    const string 		_cJumpName      		= "Jump";
    const string 		_cMeleeName     		= "Melee";
	
	
	GameDefines.UPGRADE _upgradeType 			= GameDefines.UPGRADE.INVALID_TYPE;	
	TUT_STATE 			_tutState 				= TUT_STATE.TUT_NONE;
	List<Highlight> 	_activeHighlights 		= new List<Highlight>();
	/// <summary>
	/// A value of zero means there is no arrow target, so UpdateTutorialArrow does nothing; a
	/// target that lands exactly on the screen origin is treated the same way.
	/// </summary>
	UnityEngine.Vector2	_arrowTarget			= UnityEngine.Vector2.zero;
	
    bool 				_tutorial 				= false;
    float 				_effectTimer 			= 0;
    float 				_effectParametric 		= 0;

	
	JsonData 			_tutorialData				= null;
	AssistantLayer 		_assistantLayer 		= null;
	ParticleSystem		_currentParticle		= null;
	
	
	
	/// <summary>
	/// These setters must be called before the screen activates, because activation reads them in
	/// FullyRefreshScreenElements.
	/// </summary>
	public int 			_pUpgradeCost 
    {
        set { _upgradeCost = value; }
    }
    
    public int 			_pUpgradeLevel 
    {
        set { _upgradeLevelShown = value; }
    }
	
	public GameDefines.UPGRADE _pUpgradeType
	{
		set		{ _upgradeType = value; }
	}
	

	bool _pIsInTutorialMode
	{
		// Tutorial mode needs all three: tutorial data was present on activation,
		// ChangeToTutorialState set a real state, and the assistant layer was found.
		get { return (_tutorial && _tutState != TUT_STATE.TUT_NONE && _assistantLayer != null); }
	}
    
    protected override void	Awake()
    {
		// Assigned before base.Awake so the base class sees these handlers when it initialises.
		screen.onScreenActivated 	= OnScreenActivated;
        screen.onScreenDeactivated 	= OnScreenDeactivated;

		Facades<PurchaseUpgradeScreen>.Register(this);
		
		base.Awake();
    }
	
	protected override void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
        base.OnScreenActivated( locationData, link, linkData );
		
		// Exit transitions stay blocked until FindRigAndPlayEffects finds a rig mesh and sets this
		// back to true.
		_isReadyToExitTransition = false;
		if(_tutorialArrow != null)
		{
			_tutorialArrow.visible = false;
		}

        _tutorial = false;
		
		if( DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.UPGRADE_SCREEN) ) 
		{
			Debug.Log( "PurchaseUpgradeScreen::OnScreenActivated"+
						" - UPGRADE: " + _upgradeType.ToString() +
						"  - LEVEL: " + _upgradeLevelShown.ToString() +
						"  - COST: " + _upgradeCost.ToString()
			);
		}

        // Only the presence of the "tutorial" entry matters; the data is cleared straight after.
        // The assistant layer is fetched once and kept until deactivation clears it.
        if (linkData != null)
		{
			_tutorialData = locationData.TryGet("tutorial");
			
			if(_tutorialData != null)
			{
				_tutorial = true;
				if(_assistantLayer == null)
				{
					_assistantLayer = Facades<GUILayoutFacade>.Instance.GetScreen("assistantHologram").GetComponent<AssistantLayer>();
				}
				_tutorialData = null;
			}
        }
		
		FullyRefreshScreenElements();
	}

	void DeactivateAllAnims()
	{
        // The rig may not exist yet, so the method returns quietly rather than touching a missing
        // animator.
        if (GUI3DRig._pInstance == null) return;
        if (GUI3DRig._pInstance._animator == null) return;

		GUI3DRig._pInstance._animator.SetBool( _cRangedName, false );
        GUI3DRig._pInstance._animator.SetBool( _cSpeedName, false ); 
        GUI3DRig._pInstance._animator.SetBool( _cJumpName, false ); 
        GUI3DRig._pInstance._animator.SetBool( _cHealthName, false );
        GUI3DRig._pInstance._animator.SetBool(_cMeleeName, false);
	}

    void OnScreenDeactivated()
    {
        // The animation and particle are only switched off if this screen actually started them on
        // a found rig.
        if(_rigFound && GUI3DRig._pInstance != null)
        {
            if(_currentAnim != "INVALID" && GUI3DRig._pInstance._animator != null)
            {
                GUI3DRig._pInstance._animator.SetBool(_currentAnim, false);
            }
            if(_currentParticle != null)
            {
                _currentParticle.enableEmission = false;
            }

        }
        _currentAnim = "INVALID";
		_currentParticle = null;
        StopHighlights();
		
		// Clearing the layer means the next activation fetches it again and tutorial mode stays
		// off until then.
		_assistantLayer = null;
        _rigFound = false;
    }

    void OnDisable()
    {}
	
	void StopHighlights()
	{
        _arrowTarget = UnityEngine.Vector2.zero;
		
		if(_activeHighlights.Count > 0)
		{
			for(int i = 0; i < _activeHighlights.Count; ++i)
			{
				if(_activeHighlights[i] == null) continue;
				_activeHighlights[i].Hide();
			}
			
			_activeHighlights.Clear();
		}
	}

    void Update()
    {
		// Retries each frame until the rig and its skinned mesh exist; once found, the call
		// returns immediately.
		if(_rigFound == false)
		{
			FindRigAndPlayEffects();
		}

        _effectTimer += Time.deltaTime;
        // The angle wraps every second within 0 to 180 degrees, so the value runs 0.5 up to 1 and
        // back. For example, at 0.5 s the angle is 90 degrees and the value is 1.0; at 1.0 s the
        // angle wraps to 0 and the value is 0.5.
        _effectParametric = 0.5f + Mathf.Sin(_effectTimer * 180 % 180 * Mathf.Deg2Rad) * 0.5f;
        
		UpdateTutorialArrow();		
    }

    void UpdateTutorialArrow()
    {
		//	kick out early
        if( _pIsInTutorialMode == false ) return;
		if(_arrowTarget == UnityEngine.Vector2.zero) return;
        if(_tutorialArrow == null) return;
		
		
        _tutorialArrow.isVisible = true;

        // Centres the arrow horizontally on the target and bobs it vertically by between half and
        // a full arrow height.
        _tutorialArrow.pixelOffsetX	= _arrowTarget.x - _tutorialArrow.pixelWidth * 0.5f;
        _tutorialArrow.pixelOffsetY	= _arrowTarget.y + _tutorialArrow.pixelHeight * _effectParametric;
    }

	void FullyRefreshScreenElements()
	{
        // Reset so the rig effects are applied again for the new upgrade type, even if a rig was
        // found on an earlier activation.
        _rigFound = false;
        
		// LookUpData must run first, because ShowCorrectButtons depends on the _owned value it
		// computes.
		LookUpData();
		SetIcon();
		AssembleAndSetTextId();
		ShowCorrectButtons();
		FindRigAndPlayEffects();		
	}
	
	void LookUpData()
	{
        _upgradeLevelCurrent	= GlobalInGameData.GetUpgadeLevelOfType(_upgradeType, false);
        // Example: if the player holds level 4, a shown level of 3 counts as owned and a shown
        // level of 5 does not.
        _owned 					= _upgradeLevelCurrent >= _upgradeLevelShown;
		_affordable				= GlobalInGameData._pCurrency >= _upgradeCost;
	}

    void AssembleAndSetTextId()
    {
        // The key is the enum name followed by the level, for example JUMP with level 2 gives
        // "JUMP2". Both text ids always use the AFFORDABLE prefix, whatever _affordable says.
        string upgradeKey 			= _upgradeType.ToString() + _upgradeLevelShown;

		if(_description != null)
		{
			_description.textid = "UPGRADE_AFFORDABLE_" + upgradeKey;
			_description.visible = true;
		}
		
		if(_title != null)
		{
			_title.textid =  "UPGRADE_TITLE_AFFORDABLE_" + upgradeKey;
			_title.visible = true;
		}
    }
	
	void ShowCorrectButtons()
	{
		if(_buyButton != null)
		{
			// The button is only in use while the upgrade is not owned; an owned upgrade shows the
			// activated marker instead.
			_buyButton._pInUse = !_owned;
			
			//	buy button is not used when we own it only visualization 
			if(_owned)
			{
				if(_activated != null)
				{
					_activated.visible = true;
				}
			}
			else
			{
				_buyButton._pCost = _upgradeCost;
				if(_activated != null)
				{
					_activated.visible = false;
				}
			}
		}
	}

	void FindRigAndPlayEffects()
	{
        if(_rigFound)
        {
            return;
        }
        
        if (GUI3DRig._pInstance == null)
        {
            return;
        }

		// The first skinned mesh under the rig is lit; without one the rig counts as not ready and
		// Update retries.
		SkinnedMeshRenderer foundMesh = GUI3DRig._pInstance.GetComponentInChildren<SkinnedMeshRenderer>();
		if (foundMesh != null)
		{
			LightCharacter(foundMesh.gameObject);
		}
		else 
		{ 
			return; 
		}
		
		_rigFound = true;
		_isReadyToExitTransition = true;

        // Clears every upgrade animation bool first, so only the one chosen below stays on.
        DeactivateAllAnims();
		// JUMP, MELEE and RANGED get only an animation. SPEED and every other type, including
		// HEALTH, also pick a particle system by level band.
		switch( _upgradeType )
		{
		case GameDefines.UPGRADE.JUMP:
			_currentAnim = _cJumpName;
			break;
            
		case GameDefines.UPGRADE.MELEE:
			_currentAnim = _cMeleeName;
			break;
            
		case GameDefines.UPGRADE.RANGED:
			_currentAnim = _cRangedName;
			break;
            
		case GameDefines.UPGRADE.SPEED:
			_currentAnim = _cSpeedName;
            if(GUI3DRig._pInstance._upgradeEffects!=null && GUI3DRig._pInstance._upgradeEffects._particlesSpeed!=null)
            {
                int upgradeLevelIndex = TranslateLevelToIndex();
                // Length is checked before indexing, so a short particle array leaves
                // _currentParticle unset instead of throwing.
                if(GUI3DRig._pInstance._upgradeEffects._particlesSpeed.Length > upgradeLevelIndex && GUI3DRig._pInstance._upgradeEffects._particlesSpeed[upgradeLevelIndex] != null)
                {
                    _currentParticle = GUI3DRig._pInstance._upgradeEffects._particlesSpeed[upgradeLevelIndex];
                }    
            }
            
			break;
			
		default:
			_currentAnim = _cHealthName;
            if(GUI3DRig._pInstance._upgradeEffects!=null && GUI3DRig._pInstance._upgradeEffects._particlesHealth!=null)
            {
                int upgradeLevelIndex = TranslateLevelToIndex();
                if(GUI3DRig._pInstance._upgradeEffects._particlesHealth.Length > upgradeLevelIndex && GUI3DRig._pInstance._upgradeEffects._particlesHealth[upgradeLevelIndex] != null)
                {
                    _currentParticle = GUI3DRig._pInstance._upgradeEffects._particlesHealth[upgradeLevelIndex];
                }
            }
			break;
		}   

		if(GUI3DRig._pInstance._animator != null)
		{
			GUI3DRig._pInstance._animator.SetBool(_currentAnim, true);
		} 
        	
        if(_currentParticle != null)
        {
            _currentParticle.enableEmission = true;
        }
	}


	//	change screen to the 'buy studs' one
	void OnPurchaseStuds()
    {
		// Sending the player to buy currency is blocked during the tutorial. It is also blocked
		// when the cached flags show the upgrade is owned or affordable; those flags are computed
		// in LookUpData.
		if( _pIsInTutorialMode )
		{
			return;
		}

		if( (_owned == true) || (_affordable == true) )
		{
			return;
		}

		if( Facades<FlowFacade>.Instance != null )
		{
			Facades<FlowFacade>.Instance.FollowLink("PurchasePoints");
		}
    }

	//	actually buy an upgrade
    void OnUpgrade()
    {
		if( _owned )
		{
			return;
		}
		if( _upgradeLevelCurrent >= 10 )
		{
			return;
		}

		// Checks the live currency instead of the cached _affordable, because the balance may have
		// changed since the last refresh.
		if( GlobalInGameData._pCurrency < _upgradeCost )
		{
			return;
		}
		
		GlobalInGameData._pCurrency -= _upgradeCost;
		// Stores the shown level directly rather than adding one to the held level.
		GlobalInGameData.SetUpgadeLevelOfType(_upgradeType, _upgradeLevelShown);	

		// Only data, text and buttons are refreshed; the icon and rig effects depend on type and
		// shown level, which a purchase does not change.
		LookUpData();		
		AssembleAndSetTextId();
		ShowCorrectButtons();

		Facades<TrackingFacade>.Instance.setMetricData("upgrade", _upgradeType.ToString() + _upgradeLevelShown);
		Facades<TrackingFacade>.Instance.LogCustomMetric("Upgrades");
		Facades<TrackingFacade>.Instance.LogMetric(_upgradeType.ToString() + _upgradeLevelShown, "Upgrade", false);
		
		// In the tutorial, a purchase also advances the assistant.
		if( _pIsInTutorialMode )
		{
			_assistantLayer.OnButton();
			return;
		}
    }    

    void SetIcon()
    {
        //  disable any previously active icons
        for(int i = 0; i < _cNumIcons; ++i) 
        {   
            // Hides icons in every category, not just the current type, so an icon left over from
            // a previous upgrade type cannot stay visible.
            if(_healthIcons.Length > i && _healthIcons[i] != null && _healthIcons[i].visible == true)
            {
                _healthIcons[i].visible = false;
            }
            
            if(_speedIcons.Length > i && _speedIcons[i] != null && _speedIcons[i].visible == true)
            {
                _speedIcons[i].visible = false;
            }
            
            if(_jumpIcons.Length > i && _jumpIcons[i] != null && _jumpIcons[i].visible == true)
            {
                _jumpIcons[i].visible = false;
            }
            
            if(_meleeIcons.Length > i && _meleeIcons[i] != null && _meleeIcons[i].visible == true)
            {
                _meleeIcons[i].visible = false;
            }
            
            if(_rangedIcons.Length > i && _rangedIcons[i] != null && _rangedIcons[i].visible == true)
            {
                _rangedIcons[i].visible = false;
            }
        }

        //  now enable the correct one
        int index = TranslateLevelToIndex();

		switch( _upgradeType )
		{
		case GameDefines.UPGRADE.HEALTH:
		    if(_healthIcons.Length > index && _healthIcons[index] != null) _healthIcons[index].visible = true;
            break;
            
        case GameDefines.UPGRADE.JUMP:
		    if(_jumpIcons.Length > index && _jumpIcons[index] != null) _jumpIcons[index].visible = true;
            break;
            
        case GameDefines.UPGRADE.MELEE:
		    if(_meleeIcons.Length > index && _meleeIcons[index] != null) _meleeIcons[index].visible = true;
            break;
            
        case GameDefines.UPGRADE.RANGED:
		    if(_rangedIcons.Length > index && _rangedIcons[index] != null) _rangedIcons[index].visible = true;
            break;
            
        // SPEED and any type without its own case fall through to the speed icons.
        default:
            if(_speedIcons.Length > index && _speedIcons[index] != null) _speedIcons[index].visible = true;
            break;
		}
    }
	
	//	translate an upgrade level to an index used for icons to use
    int TranslateLevelToIndex()
    {
        // Levels up to 3 give 0, levels 4 to 6 give 1, and anything higher gives 2. For example,
        // level 5 gives index 1, and level 0 or below gives 0.
        if(_upgradeLevelShown <= 3) return 0;
        if(_upgradeLevelShown <= 6) return 1;
        return 2;
    }



	//	tutorial state displays
	public void ChangeToTutorialState(TUT_STATE state)
	{
		// Earlier highlights and the arrow are cleared before the new state is stored, so
		// switching to TUT_NONE leaves nothing showing.
		StopHighlights();
		
		if(_tutorialArrow != null) _tutorialArrow.visible = false;

		_tutState = state;
		
		if(_tutState == TUT_STATE.TUT_NONE) return;
		if(_tutorialObjects == null) return;
		if(_tutorialObjects[(int)state] == null) return;
		if(_tutorialObjects[(int)state]._obj == null) return;
		if(_tutorialObjects[(int)state]._obj.Length == 0) return;
		
		for(int i = 0; i < _tutorialObjects[(int)state]._obj.Length; ++i)
		{
			if(_tutorialObjects[(int)state]._obj[i] == null)
			{
				continue;
			}
			if(_tutorialObjects[(int)state]._obj[i]._guiObj == null)
			{
				continue;
			}
			
			if(_tutorialObjects[(int)state]._obj[i]._hasArrow)
			{
				if(_tutorialArrow != null && _tutorialArrow.GuiCamera != null)
				{
					GUIEd_Object obj 	= _tutorialObjects[(int)state]._obj[i]._guiObj;
					// The target is the screen point of the object's centre, moved down by one and
					// a half object heights. If several entries want an arrow, the last one wins.
					_arrowTarget 		= _tutorialArrow.GuiCamera.WorldToScreenPoint( obj.GetWorldSpaceRect().center );

					_arrowTarget.y		-= obj.screenBounds.height * 1.5f;

					_tutorialArrow.pixelOffsetX		= _arrowTarget.x - _tutorialArrow.pixelWidth * 0.5f;
					// Places the arrow straight away at the midpoint of its bob;
					// UpdateTutorialArrow then animates it each frame while in tutorial mode.
					_tutorialArrow.pixelOffsetY		= _arrowTarget.y + _tutorialArrow.pixelHeight * 0.5f;
				}
			}
			
			if(_tutorialObjects[(int)state]._obj[i]._shouldHighlight)
			{
				// Highlights that are shown here are recorded, so StopHighlights can hide them on
				// the next state change or on deactivation.
				Highlight highlight = _tutorialObjects[(int)state]._obj[i]._guiObj.GetComponentInChildren<Highlight>();
				if(highlight != null)
				{
					highlight.Show();
					_activeHighlights.Add(highlight);
				}
			}
		}
	}

}
