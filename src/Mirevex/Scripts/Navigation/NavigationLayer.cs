/*
 * Drives five navigation button slots from JSON data. When the screen activates, it reads a
 * navigationLayer object and picks which slots are visible from a layout number. It then gives
 * each slot an icon, a link, an optional incentive badge and an optional credit badge, and shows
 * or hides the tutorial assistant. SetButtonInfo relies on OnRefresh having already filled each
 * slot's child objects, highlight and icon position. Pressing a slot grants its incentive points
 * once and follows either the credit link or the normal link through the flow facade. The ids of
 * claimed incentives are persisted through the save data facade with Load and Save.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

[ExecuteInEditMode]
public class NavigationLayer : MechScreenBase, IPersistent
{
	/// <summary>
	/// Each member's ordinal is used directly as an index into buttons, and Count sizes that array.
	/// </summary>
	public enum ButtonLayout { One, Two, Three, Four, None };
	public enum Buttons{ left, right, middleRight, middleLeft, middle, Count};

	[Serializable]
	public class Icon
	{
		public string name;
		public GUIEd_Object icon;
		public GUIEd_Object off;
		public GUIEd_Object on;

		/// <summary>
		/// Fills on and off from the icon's children named "_on" and "_off"; OnButtonStateChange
		/// toggles exactly these two.
		/// </summary>
		public void Init()
		{
			on = icon.GetGUIObject("_on");
			off = icon.GetGUIObject("_off");
		}
	}
	/// <summary>
	/// Runtime state for one slot, built in Setup, filled with child objects in OnRefresh and with
	/// JSON data in SetButtonInfo.
	/// </summary>
	public class Button
	{
		public Icon icon;
		public GUIEd_Object button;

		public GUIEd_Object debugTitle;
		public GUIEd_Object incentiveTag;
		public GUIEd_Object incentiveValue;		//incentive value points being given (ie 100 or 500 etc)
		public GUIEd_Object creditTag;
		public GUIEd_Object creditValue;
		public GUIEd_Object noCreditTag;
		public GUIEd_Object noCreditValue;		//number of credits the player has (should always show 0 btw)
		public string creditLink;
		
		/// <summary>
		/// Only x is ever set, in OnRefresh; SetButtonInfo copies the whole vector into the chosen
		/// icon's local position.
		/// </summary>
		public Vector3 iconPosition = Vector3.zero;

		public string link = String.Empty;

		/// <summary>
		/// Starts at -1, the same sentinel id that Load puts into the used list, so a slot with no
		/// incentive id counts as used.
		/// </summary>
		public int incentiveId = -1;
		public int incentivePoints;
		
		public Highlight highlight;
	};

	public MirevexEncryption _encryption;
	public HeaderLayer headerLayer;
	public SaveDataFacade saveDataFacade;
	public TextAsset flow;
	private bool showDebugLinks;

	public GUIEd_Object left;
	public GUIEd_Object right;
	public GUIEd_Object middleLeft;
	public GUIEd_Object middleRight;
	public GUIEd_Object middle;

	public Icon[] icons;

	[HideInInspector]
	public ButtonLayout buttonLayout;

	Button[] buttons;

	/// <summary>
	/// Maps each icon's name to its Icon so that JSON can pick icons by name.
	/// </summary>
	private Dictionary<string,Icon> _iconDictionary;
	/// <summary>
	/// Incentive ids already claimed. Load creates this list, IncentiveIdUsed and OnButton read and
	/// extend it, and Save writes it out.
	/// </summary>
	private List<int> _incentiveUsedList;
	private bool _markedForSave = false;
	/// <summary>
	/// Navigation JSON handed to ShowAssistant, replayed later by
	/// InitialiseFromCachedNavigationSettings.
	/// </summary>
	private JsonData _navigationSettingsPreAssistant = null;

	void Awake()
	{
		// Hooks, registration and button setup happen only in play mode, although the class also
		// runs in the editor.
		if (Application.isPlaying)
		{
			showDebugLinks &= Debug.isDebugBuild;

			screen.onLayerActivated = OnLayerActivated;
			screen.onRefresh = OnRefresh;

			Setup();

			saveDataFacade.Register(this);

			Facades<NavigationLayer>.Register(this);
		}

		showDebugLinks = false;
	}

	/// <summary>
	/// Creates one empty Button per slot before OnRefresh fills them in; the icon dictionary is
	/// built here as well.
	/// </summary>
	void Setup()
	{
		buttons = new Button[(int)(Buttons.Count)];

		buttons[(int)Buttons.left] = new Button();
		buttons[(int)Buttons.right] = new Button();
		buttons[(int)Buttons.middleLeft] = new Button();
		buttons[(int)Buttons.middleRight] = new Button();
		buttons[(int)Buttons.middle] = new Button();

		EnsureIconDictionary();
	}

	void OnRefresh()
	{
		Debug.Log("Calculating icon positions for navigation layer on screen refresh");

		// Every slot uses the first icon's width, so all icons are assumed to be that wide. For
		// example, a container at x 300 with an icon 40 wide gives an icon x of 260.
		float iconWidth = icons[0].icon.screenBounds.x;

		buttons[(int)Buttons.left].iconPosition.x = left.GetGUIObject("Icon_Container").screenBounds.x - iconWidth;
		buttons[(int)Buttons.left].debugTitle = left.GetGUIObject("DebugTitle");

		buttons[(int)Buttons.left].highlight = left.GetGUIObject("highlight").GetComponent<Highlight>();

		buttons[(int)Buttons.left].incentiveTag = left.GetGUIObject("incentiveTag");
		// Incentive, credit and no-credit tags are optional per slot, so their value children are
		// looked up only when the tag exists.
		if (buttons[(int)Buttons.left].incentiveTag != null)
			buttons[(int)Buttons.left].incentiveValue = buttons[(int)Buttons.left].incentiveTag.GetGUIObject("incentiveValue");

		buttons[(int)Buttons.left].creditTag = left.GetGUIObject("creditTag");
		if (buttons[(int)Buttons.left].creditTag != null)
			buttons[(int)Buttons.left].creditValue = buttons[(int)Buttons.left].creditTag.GetGUIObject("creditValue");

		buttons[(int)Buttons.left].noCreditTag = left.GetGUIObject("noCreditTag");
		if (buttons[(int)Buttons.left].noCreditTag != null)
			buttons[(int)Buttons.left].noCreditValue = buttons[(int)Buttons.left].noCreditTag.GetGUIObject("noCreditValue");

		buttons[(int)Buttons.left].button = left;

		buttons[(int)Buttons.right].iconPosition.x = right.GetGUIObject("Icon_Container").screenBounds.x - iconWidth;
		buttons[(int)Buttons.right].debugTitle = right.GetGUIObject("DebugTitle");

		buttons[(int)Buttons.right].highlight = right.GetGUIObject("highlight").GetComponent<Highlight>();

		buttons[(int)Buttons.right].incentiveTag = right.GetGUIObject("incentiveTag");
		if (buttons[(int)Buttons.right].incentiveTag != null)
			buttons[(int)Buttons.right].incentiveValue = buttons[(int)Buttons.right].incentiveTag.GetGUIObject("incentiveValue");

		buttons[(int)Buttons.right].creditTag = right.GetGUIObject("creditTag");
		if (buttons[(int)Buttons.right].creditTag != null)
			buttons[(int)Buttons.right].creditValue = buttons[(int)Buttons.right].creditTag.GetGUIObject("creditValue");

		buttons[(int)Buttons.right].noCreditTag = right.GetGUIObject("noCreditTag");
		if (buttons[(int)Buttons.right].noCreditTag != null)
			buttons[(int)Buttons.right].noCreditValue = buttons[(int)Buttons.right].noCreditTag.GetGUIObject("noCreditValue");

		buttons[(int)Buttons.right].button = right;

		buttons[(int)Buttons.middleRight].iconPosition.x = middleRight.GetGUIObject("Icon_Container").screenBounds.x - iconWidth;
		buttons[(int)Buttons.middleRight].debugTitle = middleRight.GetGUIObject("DebugTitle");

		buttons[(int)Buttons.middleRight].highlight = middleRight.GetGUIObject("highlight").GetComponent<Highlight>();

		buttons[(int)Buttons.middleRight].incentiveTag = middleRight.GetGUIObject("incentiveTag");
		if (buttons[(int)Buttons.middleRight].incentiveTag != null)
			buttons[(int)Buttons.middleRight].incentiveValue = buttons[(int)Buttons.middleRight].incentiveTag.GetGUIObject("incentiveValue");

		buttons[(int)Buttons.middleRight].creditTag = middleRight.GetGUIObject("creditTag");
		if (buttons[(int)Buttons.middleRight].creditTag != null)
			buttons[(int)Buttons.middleRight].creditValue = buttons[(int)Buttons.middleRight].creditTag.GetGUIObject("creditValue");

		buttons[(int)Buttons.middleRight].noCreditTag = middleRight.GetGUIObject("noCreditTag");
		if (buttons[(int)Buttons.middleRight].noCreditTag != null)
			buttons[(int)Buttons.middleRight].noCreditValue = buttons[(int)Buttons.middleRight].noCreditTag.GetGUIObject("noCreditValue");

		buttons[(int)Buttons.middleRight].button = middleRight;

		buttons[(int)Buttons.middleLeft].iconPosition.x = middleLeft.GetGUIObject("Icon_Container").screenBounds.x - iconWidth;
		buttons[(int)Buttons.middleLeft].debugTitle = middleLeft.GetGUIObject("DebugTitle");

		buttons[(int)Buttons.middleLeft].highlight = middleLeft.GetGUIObject("highlight").GetComponent<Highlight>();

		buttons[(int)Buttons.middleLeft].incentiveTag = middleLeft.GetGUIObject("incentiveTag");
		if (buttons[(int)Buttons.middleLeft].incentiveTag != null)
			buttons[(int)Buttons.middleLeft].incentiveValue = buttons[(int)Buttons.middleLeft].incentiveTag.GetGUIObject("incentiveValue");

		buttons[(int)Buttons.middleLeft].creditTag = middleLeft.GetGUIObject("creditTag");
		if (buttons[(int)Buttons.middleLeft].creditTag != null)
			buttons[(int)Buttons.middleLeft].creditValue = buttons[(int)Buttons.middleLeft].creditTag.GetGUIObject("creditValue");

		buttons[(int)Buttons.middleLeft].noCreditTag = middleLeft.GetGUIObject("noCreditTag");
		if (buttons[(int)Buttons.middleLeft].noCreditTag != null)
			buttons[(int)Buttons.middleLeft].noCreditValue = buttons[(int)Buttons.middleLeft].noCreditTag.GetGUIObject("noCreditValue");

		buttons[(int)Buttons.middleLeft].button = middleLeft;

		buttons[(int)Buttons.middle].iconPosition.x = middle.GetGUIObject("Icon_Container").screenBounds.x - iconWidth;
		buttons[(int)Buttons.middle].debugTitle = middle.GetGUIObject("DebugTitle");

		buttons[(int)Buttons.middle].highlight = middle.GetGUIObject("highlight").GetComponent<Highlight>();

		buttons[(int)Buttons.middle].incentiveTag = middle.GetGUIObject("incentiveTag");
		if (buttons[(int)Buttons.middle].incentiveTag != null)
			buttons[(int)Buttons.middle].incentiveValue = buttons[(int)Buttons.middle].incentiveTag.GetGUIObject("incentiveValue");

		buttons[(int)Buttons.middle].creditTag = middle.GetGUIObject("creditTag");
		if (buttons[(int)Buttons.middle].creditTag != null)
			buttons[(int)Buttons.middle].creditValue = buttons[(int)Buttons.middle].creditTag.GetGUIObject("creditValue");

		buttons[(int)Buttons.middle].noCreditTag = middle.GetGUIObject("noCreditTag");
		if (buttons[(int)Buttons.middle].noCreditTag != null)
			buttons[(int)Buttons.middle].noCreditValue = buttons[(int)Buttons.middle].noCreditTag.GetGUIObject("noCreditValue");

		buttons[(int)Buttons.middle].button = middle;
	}

	void EnsureIconDictionary()
	{
		// During play the dictionary is built once. In the editor it is rebuilt on every call so
		// that edits to icons show up. A duplicate icon name makes Dictionary.Add throw.
		if (_iconDictionary != null && Application.isPlaying)
			return;

		_iconDictionary = new Dictionary<string, Icon>();
		foreach (Icon i in icons)
			_iconDictionary.Add(i.name, i);
	}

	/// <summary>
	/// Hides everything, then shows and resets only the slots for the current layout. The None
	/// layout leaves all five hidden.
	/// </summary>
	public void RefreshButtonLayout()
	{
		HideAllButtons();

		// Removes handlers from earlier data. SetButtonInfo attaches them again, which is why
		// ParseLayout must run before ParseButtons in OnLayerActivated.
		left.input.onStateChange = null;
		right.input.onStateChange = null;
		middleLeft.input.onStateChange = null;
		middleRight.input.onStateChange = null;
		middle.input.onStateChange = null;

		switch (buttonLayout)
		{
			
		
			case NavigationLayer.ButtonLayout.One:
				middle.visible = true;
				middle.input.ResetState();
				changeIconVisibility(Buttons.middle, true);

				break;
			case NavigationLayer.ButtonLayout.Two:
				
				middleLeft.visible = true;
				middleRight.visible = true;

				middleLeft.input.ResetState();
				middleRight.input.ResetState();
				changeIconVisibility(Buttons.middleLeft, true);
				changeIconVisibility(Buttons.middleRight, true);

				break;
			case NavigationLayer.ButtonLayout.Three:
				
				left.visible = true;
				middle.visible = true;
				right.visible = true;

				left.input.ResetState();
				middle.input.ResetState();
				right.input.ResetState();
				changeIconVisibility(Buttons.left, true);
				changeIconVisibility(Buttons.middle, true);
				changeIconVisibility(Buttons.right, true);

				break;
			case NavigationLayer.ButtonLayout.Four:
				
				left.visible = true;
				middleLeft.visible = true;
				middleRight.visible = true;
				right.visible = true;

				left.input.ResetState();
				middleLeft.input.ResetState();
				middleRight.input.ResetState();
				right.input.ResetState();
				changeIconVisibility(Buttons.left, true);
				changeIconVisibility(Buttons.middleLeft, true);
				changeIconVisibility(Buttons.middleRight, true);
				changeIconVisibility(Buttons.right, true);

				break;
		}
	}

	public void HideAllButtons()
	{
		left.visible = false;
		right.visible = false;
		middleLeft.visible = false;
		middleRight.visible = false;
		middle.visible = false;
	}

	/// <summary>
	/// Stores the navigation settings to restore later, then replaces the buttons and icons with
	/// the given tutorial message.
	/// </summary>
	public void ShowAssistant(List<string> _texts, bool showButton, bool highlightButton, JsonData navigationSettingsPreAssistant = null)
	{
		_navigationSettingsPreAssistant = navigationSettingsPreAssistant;
		ClearIcons();
		HideAllButtons();
		Facades<TutorialFlow>.Instance.ShowFrontEndTutorialMessage(_texts, showButton, highlightButton);
	}

	/// <summary>
	/// Re-applies the cached settings as if the layer had just been activated with them as location
	/// data; it does nothing if no settings were cached.
	/// </summary>
	public void InitialiseFromCachedNavigationSettings()
	{
		if(_navigationSettingsPreAssistant == null) return;
		OnLayerActivated(_navigationSettingsPreAssistant, null, null);
	}

	void ParseAssistant(JsonData navigationData)
	{
		JsonData assistant = navigationData.TryGet("assistant");

		if (assistant != null)
		{
			// "hide": true only closes the message. Any other assistant object hides the icons and
			// is passed whole to the tutorial flow.
			JsonData hide = assistant.TryGet("hide");
			if (hide != null && (bool)hide)
			{
				Facades<TutorialFlow>.Instance.HideFrontEndTutorialMessage();
			}
			else
			{
				ClearIcons();
				Facades<TutorialFlow>.Instance.ShowFrontEndTutorialMessage(assistant);
			}
		}
	}

	void ParseLayout(JsonData navigationData)
	{
		JsonData layout = navigationData.TryGet("layout");
		if(layout != null)
		{
			// Layout numbers 1 to 4 map to the matching layout. Any other number gives None, which
			// hides every slot, for example layout 3 shows left, middle and right.
			switch((int)layout)
			{
				case 1:
					buttonLayout = ButtonLayout.One;
					break;
				case 2:
					buttonLayout = ButtonLayout.Two;
					break;
				case 3:
					buttonLayout = ButtonLayout.Three;
					break;
				case 4:
					buttonLayout = ButtonLayout.Four;
					break;
				default:
					buttonLayout = ButtonLayout.None;
					break;
			}

			RefreshButtonLayout();
		}
	}

	void changeIconVisibility(Buttons buttonIcon, bool isVisible)
	{
		int buttonIndex = (int)buttonIcon;

		// Skips slots whose icon has not been assigned yet, which is the case before SetButtonInfo
		// has run for that slot.
		if (buttonIndex < 0 || buttonIndex > buttons.Length - 1 || buttons[buttonIndex] == null || buttons[buttonIndex].icon == null || buttons[buttonIndex].icon.icon == null)
		{
			return;
		}

		buttons[buttonIndex].icon.icon.visible = isVisible;
	}

	public void ClearIcons()
	{
		foreach (Icon i in icons)
			i.icon.visible = false;
	}

	/// <summary>
	/// Hides every icon first, so an icon not named by this data stays hidden. Slots missing from
	/// "buttons" keep their earlier link and incentive state.
	/// </summary>
	void ParseButtons(JsonData navigationData)
	{
		ClearIcons();
		EnsureIconDictionary();
		JsonData buttonData = navigationData.TryGet("buttons");

		if(buttonData != null)
		{
			SetButtonInfo(buttonData, "left", (int)Buttons.left);
			SetButtonInfo(buttonData, "right", (int)Buttons.right);
			SetButtonInfo(buttonData, "middleLeft", (int)Buttons.middleLeft);
			SetButtonInfo(buttonData, "middleRight", (int)Buttons.middleRight);
			SetButtonInfo(buttonData, "middle", (int)Buttons.middle);
		}
		else
		{
			Debug.Log("No Button Info");
		}
	}

	void SetButtonInfo(JsonData buttonData, string type, int buttonIndex)
	{
		JsonData button = buttonData.TryGet(type);
		if (button != null)
		{
			// A button needs both "link" and "icon". If either is missing, the slot is left
			// exactly as it was.
			if (button.TryGet("link") == null || button.TryGet("icon") == null)
			{
				Debug.LogError("Button " + type + " has missing info");
				return;
			}

			JsonData link = button.TryGet("link");
			JsonData iconId = button.TryGet("icon");
			JsonData highlight = button.TryGet("highlight");
			JsonData highlightOnNoCredit = button.TryGet("highlightOnNoCredite");

			Button b = buttons[buttonIndex];

			if (b == null) return;

			//setup icon
			string iconName = (string)iconId;
			// If the name is not found, TryGetValue sets b.icon to null.
			if (_iconDictionary.TryGetValue(iconName, out b.icon))
			{
				b.icon.icon.transform.localPosition = b.iconPosition;

				if (b.button != null)
				{
					// The Button is stored in the input's tag so that the shared
					// OnButtonStateChange handler can find its slot. The immediate call matches
					// the on and off images to the input's current state.
					b.button.input.tag = b;
					b.button.input.onStateChange = new Action<GUIEd_Input, GUIEd_Input.ButtonState>(OnButtonStateChange);
					OnButtonStateChange(b.button.input, b.button.input.state);
				}
				else
				{
					Debug.LogWarning("No button set for " + type);
				}
			}
			else
			{
				Debug.LogWarning("Could not find icon called [" + iconName + "]");
			}

			//setup link
			b.link = (string)link;

            if (b.debugTitle != null)
            {
                b.debugTitle.visible = false;
            }

            // Incentive and credit badges depend on save data and global game state, so they are
            // set up only in play mode.
            if (Application.isPlaying)
            {
                // Setup incentive
                SetupButtonIncentive(button.TryGet("incentive"), b);

                // Setup credits
                SetupButtonCredits(button.TryGet("credits"), b);
            }

			// An explicit highlight wins. Otherwise "highlightOnNoCredite" lights the button only
			// when the player uses credits and has zero or fewer of them.
			if(highlight != null && (bool)highlight == true)
			{
				b.highlight.Show();
			}
			else if(highlightOnNoCredit != null && (bool)highlightOnNoCredit == true && GlobalInGameData._pCredits <= 0 && GlobalInGameData._pIsUsingCredits)
			{
				b.highlight.Show();
			}
			else
			{
				b.highlight.Hide();
			}
		}
	}

	void SetupButtonCredits(JsonData credits, Button b)
	{
		// Clears any link and badges from earlier data first, so a button without "credits" shows
		// no credit state.
		b.creditLink = null;
		if (b.creditTag != null)	//any hard coded graphics for the credits
		{
			b.creditTag.visible = false;
		}
		if(b.noCreditTag != null)
		{
			b.noCreditTag.visible = false;
		}

		if(credits == null) return;

		// Credit badges appear only in game mode 0 and when credits are in use.
		if(GlobalInGameData._pGameMode != 0) return;

		if(!GlobalInGameData._pIsUsingCredits) return;		

		// With 3 credits, the credit tag shows "3" and the no-credit tag is hidden. With 0
		// credits, the reverse happens.
		bool creditsAvailable = (GlobalInGameData._pCredits != 0);	//do you actually have credits?
		
		if(b.creditTag != null)
		{
			b.creditTag.visible = creditsAvailable;
			if(b.creditValue != null && creditsAvailable)
			{
				b.creditValue.guiText = GlobalInGameData._pCredits.ToString();
			}
			
			b.creditTag.Activate();						//pop it in B)
		}
		else
		{
			Debug.LogWarning("credit requested on a button that has no credit graphic");
			return;
		}


		if(b.noCreditTag != null)
		{
			b.noCreditTag.visible = !creditsAvailable;
			if(b.noCreditValue != null && !creditsAvailable)
			{
				b.noCreditValue.guiText = GlobalInGameData._pCredits.ToString();	//the player has 0 credits remaining
			}

			b.noCreditTag.Activate();
		}
		else
		{
			Debug.LogWarning("credit requested on a button that has no noCredit graphic");
			return;
		}

		// The no-credit link is stored only when both tags exist. OnButton follows it instead of
		// the normal link when credits are exactly 0.
		b.creditLink = (string)credits["noCreditLink"];
	}
	
	void SetupButtonIncentive(JsonData incentive, Button b)
	{
		//disable incentive
		b.incentivePoints = 0;
		if (b.incentiveTag != null)
			b.incentiveTag.visible = false;

		//bug out if we're not using incentives
		if (incentive == null) return;
		
		if (b.incentiveTag == null)
		{
			Debug.LogWarning("incentive requested on a button that has no incentive graphic");
			return;
		}
		
		b.incentiveId = (int)incentive["id"];
		
		//make sure the incentive has not already been used
		if (IncentiveIdUsed(b.incentiveId))
		{			
			b.incentivePoints = 0;
			b.incentiveTag.visible = false;
		}
		else
		{
			b.incentivePoints = (int)incentive["points"];
			b.incentiveTag.visible = true;
			
			// For 100 points, the value text becomes "+100".
			b.incentiveValue.textid = "+" + b.incentivePoints;
			
			b.incentiveTag.Activate();
		}
	}
	
	/// <summary>
	/// Linear search of the claimed ids; it relies on Load having created the list.
	/// </summary>
	bool IncentiveIdUsed(int id)
	{
		foreach (int i in _incentiveUsedList)
		{
			if (id == i)
				return true;
		}
		
		return false;
	}

	void OnButtonStateChange(GUIEd_Input input, GUIEd_Input.ButtonState state)
	{
		// The tag set in SetButtonInfo gives back the pressed slot's Button.
		Button b = input.tag as Button;

		switch (state)
		{
			// Press and Held show the "on" image; every other state shows the "off" image.
			case GUIEd_Input.ButtonState.Press:
			case GUIEd_Input.ButtonState.Held:
				b.icon.off.visible = false;
				b.icon.on.visible = true;
				break;
			default:
				b.icon.off.visible = true;
				b.icon.on.visible = false;
				break;
		}

		
	}

	void OnLayerActivated(JsonData locationData, string link, JsonData linkData)
	{
		// The location's navigationLayer takes precedence. The link data is checked only when the
		// location has none, and with neither the layer is left untouched.
		JsonData navigationData = null;

		if (locationData != null)
		{
			navigationData = locationData.TryGet("navigationLayer");
		}

		if (navigationData == null)
		{
			if (linkData != null)
			{
				navigationData = linkData.TryGet("navigationLayer");

			}
		}
		
		if (navigationData == null)
			return;

		// Order matters: the layout resets handlers that the buttons then attach, and the
		// assistant may then hide icons again.
		ParseLayout(navigationData);

		ParseButtons(navigationData);

		ParseAssistant(navigationData);

		if (!showDebugLinks)
		{
			// Debug titles are hidden on every slot unless showDebugLinks is set. Every slot needs
			// a DebugTitle object for this.
			buttons[(int)Buttons.left].debugTitle.visible = false;
			buttons[(int)Buttons.right].debugTitle.visible = false;
			buttons[(int)Buttons.middleRight].debugTitle.visible = false;
			buttons[(int)Buttons.middleLeft].debugTitle.visible = false;
			buttons[(int)Buttons.middle].debugTitle.visible = false;
		}
	}

	void OnButton(int buttonIndex)
	{
		// A pending incentive is granted once. Its id is recorded, the points are added to
		// currency, a save is requested and the badge is cleared, so a second press gives nothing.
		if(buttons[buttonIndex].incentivePoints > 0)
		{
			_incentiveUsedList.Add(buttons[buttonIndex].incentiveId);

			GlobalInGameData._pCurrency += buttons[buttonIndex].incentivePoints;

			_markedForSave = true;
			
			buttons[buttonIndex].incentiveTag.visible = false;
			buttons[buttonIndex].incentivePoints = 0;
		}

		// The credit link is taken only when one was set up and credits are exactly 0. Otherwise
		// the button's normal link is followed.
		if (buttons[buttonIndex].creditLink != null && GlobalInGameData._pCredits == 0)
		{
			Facades<FlowFacade>.Instance.FollowLink(buttons[buttonIndex].creditLink);
		}
		else
		{
			Facades<FlowFacade>.Instance.FollowLink(buttons[buttonIndex].link);
		}
	}

	/// <summary>
	/// Each of these handlers passes one fixed slot index to OnButton.
	/// </summary>
	void OnButtonLeft()
	{
		OnButton((int)Buttons.left);
	}

	void OnButtonRight()
	{
		OnButton((int)Buttons.right);
	}

	void OnButtonMiddleLeft()
	{
		OnButton((int)Buttons.middleLeft);
	}

	void OnButtonMiddleRight()
	{
		OnButton((int)Buttons.middleRight);
	}

	public void OnButtonMiddle()
	{
		OnButton((int)Buttons.middle);
	}
	
	void SetFlowLocation(string location)
	{
	}

	public MirevexEncryption encryption
	{
		get { return _encryption; }
	}
	
	/// <summary>
	/// Persistence settings: the data is not global and is stored under the key "navigationLayer".
	/// </summary>
	public bool isGlobal
	{
		get { return false; }
	}
	
	public string persistenceKey
	{
		get { return "navigationLayer"; }
	}
	
	/// <summary>
	/// OnButton sets this to true after granting an incentive.
	/// </summary>
	public bool markedForSave
	{
		set { _markedForSave = value; }
		get { return _markedForSave; }
	}
	
	public void Load(JsonData data)
	{
		Debug.Log("Load Navigation Layer");

		// Seeds the list with -1 so that slots keeping the default incentive id count as already
		// used. This happens even when there is no saved data.
		_incentiveUsedList = new List<int>();

		_incentiveUsedList.Add(-1);

		if(data == null) return;
		
		JsonData usedIncentives = data["usedIncentives"];
		
		if(usedIncentives.Count > 0)
		{
			for(int i = 0; i < usedIncentives.Count; ++i)
			{
				// Duplicate saved ids are skipped. Saved data must contain "usedIncentives".
				if (_incentiveUsedList.Contains((int)usedIncentives[i]) == false) _incentiveUsedList.Add((int)usedIncentives[i]);
			}
		}
	}
	
	public string Save()
	{
		Debug.Log("Save Navigation Layer");
		
		JsonWriter writer = Extensions.BeginJson();
		
		if(this._incentiveUsedList == null)
		{
			Debug.LogWarning("No incentives to save from the navigation layer");
			return Extensions.EndJson();
		}
		
		// The written list includes the -1 sentinel, which Load then skips as a duplicate.
		writer.WriteList("usedIncentives", this._incentiveUsedList);
		
		return Extensions.EndJson();
	}
}
