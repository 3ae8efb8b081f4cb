/*
 * Shows a rotating, lit 3D character on the main menu, or in the web player sometimes a promo
 * image instead. OnEnable resets state and rolls whether the promo shows. OnScreenActivated picks
 * the mode from "mainMenuMode", or on reactivation rechecks purchase visibility. Update waits for
 * the 3D rig and the pool bundle, then loads one character per enable: it spawns the model, fills
 * the labels and the buy controls, and afterwards spins and lights it each frame while flagging
 * that the exit transition may run. OnDisable returns the model to the pool and destroys the rig,
 * so the next enable starts fresh.
 */
using UnityEngine;
using LitJson;
using Pooling;

public class MainMenu : MechScreenBase3D 
{
	/// <summary>
	/// The promo chance grows by this much each time a character is shown. After ten shows it is
	/// 0.2, a 20% chance.
	/// </summary>
	private const float _cShowWebPromoPropDelta	= 0.02f;
	
	public GUIEd_Object _normalContent;
	public GUIEd_Object _titlePromoContent;
	public GUIEd_Object _newLabel;
	public GUIEd_Object _tagline;
	public GUIEd_Object _characterName;
	public GUIEd_Object _unlockedTxt;
	public GUIEd_Object _webPromoImages;

	public GUIEd_Object[] _purchaseObjects;
	public string poolBundleName;
	
	public CurrencyButton				_buyCharacterButton;
	
	private GUI3DRig					_rig;
	
	public GUIEd_Object[] _sonyExclusiveElems;
	
	/// <summary>
	/// -1 leaves the buy button's id and cost as they were.
	/// </summary>
	private int							_characterUid								= 0;
	private bool						_canBuy										= false;

	private GameObject					_currentLoadedCharacterRef					= null;
	private float						_rotationTime								= 0.0f;

	private float						_showWebPromoProb							= 0.0f;
	private enum Mode { TitleScreenPromo, Normal, None };

	private	bool _showingCharacter		= true;

	/// <summary>
	/// Seconds per full turn of the displayed character.
	/// </summary>
	private	float 						_rotationDuration							= 25.0f;

	private Mode _mode = Mode.None;

	/// <summary>
	/// Set on the first activation and never cleared in this class.
	/// </summary>
	private static bool _hasShownMainMenu = false;
	public static bool HasShownMainMenu{
		get{ return _hasShownMainMenu; }
	}
	
	protected override void Awake()
	{
		if(Facades<FidelityManager>.Instance != null
		&&Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
		{
			// Low fidelity uses a separate bundle. The name must be final before Update checks
			// whether the bundle is registered.
			poolBundleName += "_Low";
		}
		
		base.Awake();
		screen.onScreenActivated = OnScreenActivated;
		
		if(_buyCharacterButton != null)
		{
			_buyCharacterButton.onPurchaseCallback = OnBuyClicked;
		}
	}

	protected override void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		_hasShownMainMenu = true;

		base.OnScreenActivated(locationData, link, linkData);
		
		_isReadyToExitTransition				= false;

		// A null character info means this enable has not loaded a character yet, so the mode can
		// still be chosen. Otherwise the screen is being reactivated over an already loaded
		// character.
		if(_currentLoadedCharacterInfo == null)
		{
			JsonData menuMode = locationData.TryGet("mainMenuMode");
			
			if(menuMode is JsonData)
			{
				switch((string)menuMode)
				{
				// Unknown mode strings fall through to Normal. A missing key sets Normal without
				// touching any visibility.
				default:
				case "Normal":
					_mode = Mode.Normal;

					_normalContent.visible				= _showingCharacter;
					
					_webPromoImages.visible				= !_showingCharacter;
					
					_titlePromoContent.visible			= false;
					
					break;	
				case "TitleScreenPromo":
					_mode = Mode.TitleScreenPromo;
					
					_normalContent.visible				= false;
					
					_titlePromoContent.visible			= true;
					
					_webPromoImages.visible				= false;
					
					break;	
				}
			}
			else
			{
				_mode = Mode.Normal;
			}
		}
		else
		{
			if(_showingCharacter == false)
			{
				// The promo is showing in place of a character, so there is nothing left to wait
				// for.
				_isReadyToExitTransition = true;
			}
			else if(_buyCharacterButton != null)
			{
				// Buying stays hidden on the "TitleScreen_Full_SpendNotice" location even when the
				// character could be bought.
				var beingDisplayed = _canBuy
									&& Facades<FlowFacade>.Instance.CurrentLocation != "TitleScreen_Full_SpendNotice";
				
				if(_purchaseObjects != null && _purchaseObjects.Length > 0)
				{
					for(int index = 0; index < _purchaseObjects.Length; index++)
					{
						if(_purchaseObjects[index] == null) continue;
						
						_purchaseObjects[index].visible = beingDisplayed;
					}
				}

				if(_unlockedTxt != null)
				{
					_unlockedTxt.visible			= (_buyCharacterButton._pVisible == false && beingDisplayed);
				}

				if(beingDisplayed == false)
				{
					_buyCharacterButton._pInUse		= false;
				}
			}
		}
		
		if(_sonyExclusiveElems != null)
		{
			// These elements stay visible only when the device flag is set and the mode is
			// TitleScreenPromo. In every other case they are hidden and refreshed.
			if(GlobalInGameData._pIsSonyDevice == false || _mode != Mode.TitleScreenPromo)
			{
				int count = _sonyExclusiveElems.Length;
				
				for(int index = 0; index < count; index++)
				{
					if(_sonyExclusiveElems[index] == null) continue;
					
					_sonyExclusiveElems[index].SetVisible(false);
					_sonyExclusiveElems[index].Refresh(true);
				}
			}
		}
	}
	
	private void OnEnable()
	{
		Debug.Log("MainMenu Mode = " + _mode);
		
		_characterName.textid					= " ";
		_tagline.textid							= " ";
		_newLabel.visible						= false;
		
		_canBuy									= false;
		
		_currentLoadedCharacterInfo				= null;	

		_showingCharacter						= true;
		
		if(Application.isWebPlayer)
		{
			// The character shows when the roll beats 100 × probability. At 0.1, that is about a
			// 90% chance.
			_showingCharacter					= Random.Range(0f, 100f) > (100 * _showWebPromoProb);
			
			//Even though not yet displayed we increment the show prob in order
			//to get some clean rotation. This means that the image promo
			//could actually be shown before cycling through the last predefined
			//number of iterations.
			_showWebPromoProb					= _showingCharacter ? _showWebPromoProb + _cShowWebPromoPropDelta: 0.0f;
		}
	}

	private CharacterInfo _currentLoadedCharacterInfo		= null;
	
	private void Update()
	{
		if(_rig == null)
		{
			_rig						= GUI3DRig._pInstance;
		}
		
		if (_rig == null) return;
		// Nothing loads until both the rig and the pool bundle exist, so loading can slip by
		// several frames.
		if (ObjectPool._pInstance.IsBundleRegistered(poolBundleName) == false) return;
		
		if (_currentLoadedCharacterInfo == null)
        {
			Debug.Log("Loading Character Info...");
			
			// Buying is allowed unless the mode is title promo or the character's status is
			// "coming".
			_canBuy	= true;
			
			switch(_mode)
			{
			case Mode.Normal:
			default:
				_currentLoadedCharacterInfo = PointsAndUpgrades.Instance.GetRandomCharacterInfoFromMainMenuList();
				break;
			case Mode.TitleScreenPromo:
				_currentLoadedCharacterInfo = PointsAndUpgrades.Instance.GetCharacterInfoForTitlePromo();
				_canBuy						= false;
				break;
			}

			Debug.Log("Got Character Info...");

			if(_showingCharacter == false)
			{
				if(_buyCharacterButton != null)
				{
					_buyCharacterButton._pInUse		= false;
				}
				
				// Info stays non-null, so this block does not run again and no model is spawned
				// this enable.
				_isReadyToExitTransition			= true;
				
				Debug.Log("Bailed @ 220...");
				
				return;
			}
			
			Debug.Log("Chosen Character: " + _currentLoadedCharacterInfo.ToString());
			
            // Spawns the model at the rig's first root position.
            _currentLoadedCharacterRef	= ObjectPool.Instantiate(_currentLoadedCharacterInfo._menuName,
				GUI3DRig._pInstance.rootPositions[0].transform.position,
				GUI3DRig._pInstance.rootPositions[0].transform.rotation);
			
			// "new" and "coming" get their own labels. Other statuses get "TRYME_LABEL" only while
			// the character is locked. No label shows in title promo mode.
			switch(_currentLoadedCharacterInfo._status)
			{
			case "new":
				
				_newLabel.textid					= "NEW_LABEL";
				_newLabel.visible					= (_mode != Mode.TitleScreenPromo);
				
				break;
			case "coming":
				
				_newLabel.textid					= "COMINGSOON_LABEL";
				_newLabel.visible					= (_mode != Mode.TitleScreenPromo);
			
				_canBuy								= false;
				
				break;
			default:
				
				if(PointsAndUpgrades.Instance.IsCharacterUnlocked(_currentLoadedCharacterInfo._uniqueId) == false)
				{
					_newLabel.textid				= "TRYME_LABEL";
					_newLabel.visible					= (_mode != Mode.TitleScreenPromo);
				}
				else
				{
					_newLabel.visible				= false;
				}
				
				break;					
			}
			
			if(_characterName != null)
			{
				_characterName.textid				= _currentLoadedCharacterInfo != null
													&& _currentLoadedCharacterInfo._menuName != null
													? _currentLoadedCharacterInfo._menuName.ToUpper() : " ";
	
				_characterName.PollTextProperties();

				Debug.Log("MainMenu: Charachter name set to [" + _characterName.textid + "]");
			}
			
			if(_tagline != null)
			{
				if(_currentLoadedCharacterInfo != null
				&& _currentLoadedCharacterInfo._tagline != null)
				{
					// A tagline with exactly one dot is split into a localisation root and a text
					// id, so "Menu.Line1" gives root "Menu" and id "Line1". Any other form is used
					// whole with no custom root.
					var splitTagline	= _currentLoadedCharacterInfo._tagline.Split(new char[] {'.'});
					
					if(splitTagline.Length == 2)
					{
						_tagline.customLocalisationRoot	= splitTagline[0];
						_tagline.textid					= splitTagline[1];
						
						_tagline.PollTextProperties();
					}
					else
					{
						_tagline.customLocalisationRoot = null;
						_tagline.textid					= _currentLoadedCharacterInfo._tagline;
					}
				}
				else
				{
					_tagline.textid						= " ";
					_tagline.PollTextProperties();
				}

				Debug.Log("MainMenu: Tagline set to [" + _tagline.textid + "]");
			}
			
			if(PointsAndUpgrades.Instance != null)
			{
				_characterUid								= _currentLoadedCharacterInfo._uniqueId;
				
				if(_buyCharacterButton != null)
				{
					if(_characterUid != -1)
					{
						_buyCharacterButton._pUniqueId		= _characterUid;
						_buyCharacterButton._pCost			= _currentLoadedCharacterInfo._cost;
					}
					
					if(_purchaseObjects != null && _purchaseObjects.Length > 0)
					{
						for(int index = 0; index < _purchaseObjects.Length; index++)
						{
							if(_purchaseObjects[index] == null) continue;
							
							_purchaseObjects[index].visible = _canBuy;
						}
					}
					
					// The button is active only for a buyable character the player does not own.
					// The unlocked text shows when buying is allowed but the button is inactive.
					_buyCharacterButton._pInUse				= (_buyCharacterButton._pOwned == false && _canBuy);
					
					if(_unlockedTxt != null)
					{
						_unlockedTxt.visible				= (_buyCharacterButton._pInUse == false && _canBuy);
					}
				}
			}

			if(_currentLoadedCharacterRef != null)
			{
				// Hides only the first child whose name starts with "menuDiorama_".
				foreach(Transform child	in _currentLoadedCharacterRef.transform)
	            {
					if (child.gameObject.name.StartsWith("menuDiorama_"))
	                {
						child.gameObject.SetActive(false);
	                    break;
	                }
	            }
			}
		}
		
		if(_currentLoadedCharacterRef != null
		&& _rig != null)
		{
			LightCharacter(_currentLoadedCharacterRef);
			
			_rotationTime += Time.deltaTime;
			
			// Wraps the time so the angle stays within one turn. For example, 5 s gives 360 × 5 /
			// 25 = 72°.
			if(_rotationTime > _rotationDuration)
			{
				_rotationTime	-= _rotationDuration;
			}
			
			_currentLoadedCharacterRef.transform.rotation = Quaternion.Euler(0.0f,  360.0f * _rotationTime / _rotationDuration, 0.0f);
			
			// Lighting is reapplied every frame, and the exit transition is allowed once the model
			// is on screen.
			_isReadyToExitTransition							= true;
		}
	}

	private void OnDisable()
	{
		if(_currentLoadedCharacterRef != null)
		{
			ObjectPool.DestroyObject(_currentLoadedCharacterRef);
			
			_currentLoadedCharacterRef	= null;
		}

		_currentLoadedCharacterInfo	= null;

		_showingCharacter			= true;

		if(_rig != null)
		{
			Destroy(_rig.gameObject);
			_rig						= null;
		}
		
		_rotationTime				= 0.0f;
	}
	
	private void OnBuyClicked(int uidOfChar)
	{
		// Only a purchase of the character currently displayed shows the unlocked text.
		if(uidOfChar == _characterUid)
		{
			if(_unlockedTxt != null)
			{
				_unlockedTxt.visible	= true;
			}
		}
	}
}
