/*
 * Turns touches on a GUIEd_Object into button interactions each frame. Update checks that the
 * layout facade, the object and its screen are interactive. ProcessInput then asks ProcessTouches
 * for one interaction, switches the visible state object through SetState, and dispatches signals
 * and callbacks through the nested Events class. Touch tracking follows one finger id from press
 * to release, and one-shot results are suppressed while they equal the previous interaction. A
 * static button path shared by every instance lets an exclusive button with events claim input, so
 * other buttons cannot react until it ends. guiObject and the event flags are filled in by Init.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIEd_Input : MonoBehaviour
{
	/// <summary>
	/// Shape used by Contains to test hits; Ellipse narrows a rectangle hit to an inscribed ellipse
	/// scaled by ellipseMaskPercent.
	/// </summary>
	public enum ButtonMask
	{
		Rectangle = 0,
		Ellipse,
	}

	/// <summary>
	/// Visual state; each value selects which state object SetState activates.
	/// </summary>
	public enum ButtonState
	{
		Over = 0,
		Leave = 1,
		Press = 2,
		Release = 3,
		Held = 4,
	}

	/// <summary>
	/// Per-frame result of input processing; ToButtonState maps it to a ButtonState and
	/// Events.Trigger dispatches on it, and neither has a case for Enable or Disable.
	/// </summary>
	public enum InteractionType
	{
		None = 0,
		Press,
		Release,
		Held,
		Over,
		Leave,
		Enable,
		Disable,
	}

	/// <summary>
	/// Button indices passed to the Input mouse queries in ProcessMouse; MOUSE_NONE (-1) means no
	/// button is tracked.
	/// </summary>
	public const int MOUSE_NONE = -1;
	public const int MOUSE_LEFT = 0;
	public const int MOUSE_MIDDLE = 1;
	public const int MOUSE_RIGHT = 2;

	private const string DRAG_ON_HELD_STRING = "dragOnHeld";
	private const string LEAVE_ON_DRAG_STRING = "leaveOnDrag";

	/// <summary>
	/// Inspector values like this one are copied into the underscore fields by Init.
	/// </summary>
	public GUIEd_Input.ButtonMask buttonMask;
	private GUIEd_Input.ButtonMask _buttonMask;
	/// <summary>
	/// Init copies this into _defaultButtonState, which Update then overwrites every frame with
	/// Over or Leave.
	/// </summary>
	public ButtonState defaultButtonState = ButtonState.Leave;
	private ButtonState _defaultButtonState = ButtonState.Leave;

	/// <summary>
	/// Ellipse size as a percentage of the bounds: 100 makes the ellipse touch the rectangle's
	/// edges, and 50 halves both semi-axes.
	/// </summary>
	public float ellipseMaskPercent = 100.0f;
	private float _ellipseMaskPercent;

	/// <summary>
	/// On release the trigger fires only while the facade's canClickButton is true, and this delay
	/// is then passed to setButtonTime; doIgnoreClickDelay bypasses both.
	/// </summary>
	public float buttonClickDelay = 0.25f;
	public bool doIgnoreClickDelay = false;

	/// <summary>
	/// When true and the button has events, it claims the shared button path while interacting,
	/// which blocks other buttons through CanInteract.
	/// </summary>
	public bool exclusive = true;

	/// <summary>
	/// Each state has an inspector foldout flag, a signal sender and an optional object shown while
	/// the button is in that state.
	/// </summary>
	public bool showInteractiveOptions_Over = false;
	public SignalSender onOverSignals;
	public GUIEd_Object onOverState = null;
	public bool showInteractiveOptions_Leave = false;
	public SignalSender onLeaveSignals;
	public GUIEd_Object onLeaveState = null;
	public bool showInteractiveOptions_Press = false;
	public SignalSender onPressSignals;
	public GUIEd_Object onPressState = null;
	public bool showInteractiveOptions_Release = false;
	public SignalSender onReleaseSignals;
	public GUIEd_Object onReleaseState = null;
	public bool showInteractiveOptions_Held = false;
	public SignalSender onHeldSignals;
	public GUIEd_Object onHeldState = null;
	/// <summary>
	/// dragOnHeld moves the object with a held touch via ProcessDrag; otherwise leaveOnDrag cancels
	/// the touch once it moves more than 20 units from the press point.
	/// </summary>
	public bool dragOnHeld = false;
	private bool _dragOnHeld = false;

	public bool leaveOnDrag = true;
	private bool _leaveOnDrag = true;
	public object tag = null;

	public System.Action< GUIEd_Input, ButtonState > onStateChange = null;		//< called when the state of the button changes

	#region Accessible Variables
	/// <summary>
	/// Found by Init on the same GameObject; most members read it without a null check.
	/// </summary>
	public GUIEd_Object guiObject = null;
	/// <summary>
	/// Each flag is set by Init when the matching sender has at least one receiver.
	/// </summary>
	public bool hasOverEvents = false;
	public bool hasLeaveEvents = false;
	public bool hasPressEvents = false;
	public bool hasReleaseEvents = false;
	public bool hasHeldEvents = false;
	/// <summary>
	/// Also set by the Add...Callback methods; it gates dispatch in ProcessInput.
	/// </summary>
	private bool _hasEvents = false;

	public bool hasEvents { get { return _hasEvents; } }

	/// <summary>
	/// _previousInteraction backs OneShotInteraction, so that Press, Release and Leave fire once
	/// per occurrence.
	/// </summary>
	private InteractionType _interaction = InteractionType.None;
	private InteractionType _previousInteraction = InteractionType.None;
	private bool _active = false;
	/// <summary>
	/// _over is set only in ProcessMouse and cleared by EndIfCurrent; Update derives the default
	/// state from it.
	/// </summary>
	private bool _over = false;
	#endregion

	private ButtonState _state = ButtonState.Leave;

	public ButtonState state
	{
		get
		{
			return _state;
		}
	}

	/// <summary>
	/// _fingerId is -1 when no touch is tracked; otherwise it holds the finger that pressed this
	/// button.
	/// </summary>
	private int _mouseButton = MOUSE_NONE;
	private int _fingerId = -1;
	/// <summary>
	/// _touchCancelled marks a touch dragged too far, so it ends with Leave instead of Release;
	/// _touchInside records whether the last FindTouch saw it inside the mask.
	/// </summary>
	private bool _touchCancelled = false;
	private bool _touchInside = false;
	private Vector2 _currentPosition;
	/// <summary>
	/// Captured on Press; ProcessDrag measures the drag from this position and these offsets.
	/// </summary>
	private Vector2 _pressPosition;
	private float _pressXOffset;
	private float _pressYOffset;
	private bool _interactive = true;

	/// <summary>
	/// _releaseOutside is read only by ProcessMouse; isHeldOutsideAllowed keeps a touch held after
	/// it leaves the bounds, and a later lift then counts as Release.
	/// </summary>
	public bool _releaseOutside = false;
	public bool isHeldOutsideAllowed = false;

	// value of how much was dragged past edge of boundaries
	private float dragOverflowX = 0;
	private float dragOverflowY = 0;

	/// <summary>
	/// Created lazily once any event source exists; ProcessInput triggers through it.
	/// </summary>
	private Events _events;

	///////////////////////////////////

	#region Static Utility Functions

	public ButtonState ToButtonState(InteractionType type)
	{
		// None, Leave and any unmapped type such as Enable or Disable all become Leave.
		switch (type)
		{
			case InteractionType.None:
				return ButtonState.Leave;

			case InteractionType.Press:
				return ButtonState.Press;

			case InteractionType.Release:
				return ButtonState.Release;

			case InteractionType.Held:
				return ButtonState.Held;

			case InteractionType.Over:
				return ButtonState.Over;

			case InteractionType.Leave:
				return ButtonState.Leave;

			default:
				return ButtonState.Leave;
		}
	}
	#endregion

	#region State Object functions

	/// <summary>
	/// Skips null and the button's own object, so a state slot pointing at guiObject never
	/// deactivates the button itself.
	/// </summary>
	private void SetStateVis(GUIEd_Object state, bool vis)
	{
		if((state != null) && (state != guiObject))
		{
			if(vis)
			{
				state.Activate();
			}
			else
			{
				state.Deactivate();
			}
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged unless force is set; onStateChange fires only on an
	/// actual change or a forced call.
	/// </summary>
	private void SetState(ButtonState state, bool force = false)
	{
		if ((_state != state) || force)
		{
			// Deactivating every slot first means the slot activated below ends up visible even
			// when several slots share one object.
			SetStateVis( onPressState, false);
			SetStateVis( onReleaseState, false);
			SetStateVis( onHeldState, false);
			SetStateVis( onOverState, false);
			SetStateVis( onLeaveState, false);

			_state = state;

			switch (_state)
			{
				case ButtonState.Press:
					SetStateVis( onPressState, true);
					break;
				case ButtonState.Release:
					SetStateVis( onReleaseState, true);
					break;
				case ButtonState.Held:
					SetStateVis( onHeldState, true);
					break;
				case ButtonState.Over:
					SetStateVis( onOverState, true);
					break;
				case ButtonState.Leave:
					SetStateVis( onLeaveState, true);
					break;
			}

			if(onStateChange != null)
				onStateChange(this,_state);
		}
	}

	/// <summary>
	/// Forces the default state even if it is unchanged, so the state objects are resynced, then
	/// drops any claimed path and clears interaction tracking.
	/// </summary>
	public void ResetState()
	{
		SetState(_defaultButtonState, true);
		EndIfCurrent ();
	}

	/// <summary>
	/// Releases the shared path only if this button holds it, so disabling one button never frees
	/// another button's claim.
	/// </summary>
	private void EndIfCurrent()
	{
		if (IsCurrentButton)
		{
			EndButtonInteraction ();
		}

		// Clearing _previousInteraction lets the next Press or Leave pass OneShotInteraction.
		_interaction = _previousInteraction = InteractionType.None;
		_over = false;
		_touchCancelled = false;
		_touchInside = false;
	}

	#endregion

	#region monobehaviour functions

	public void PostInit()
	{
		ResetState();
	}

	/// <summary>
	/// Re-runs Init only in the editor, so inspector edits show without entering play mode.
	/// </summary>
	public void UpdateNodeValues()
	{
		if(!Application.isPlaying)
			Init();
	}

	/// <summary>
	/// In the editor Init forces the default state visuals; in play it only sets _state and leaves
	/// the state objects to the first SetState or PostInit.
	/// </summary>
	public void Init()
	{
		guiObject = GetComponent<GUIEd_Object>();

		if (guiObject == null)
		{
			Debug.LogWarning ("No GUIEd_Object script -> GUIEd_Input script won't work without one");
		}

		_dragOnHeld = dragOnHeld;
		_leaveOnDrag= leaveOnDrag;
		_buttonMask = buttonMask;
		_ellipseMaskPercent = ellipseMaskPercent;

		// A sender counts only when its receivers array is non-null and non-empty.
		hasOverEvents = onOverSignals != null && onOverSignals.receivers != null && onOverSignals.receivers.Length > 0;
		hasLeaveEvents = onLeaveSignals != null && onLeaveSignals.receivers != null && onLeaveSignals.receivers.Length > 0;
		hasPressEvents = onPressSignals != null && onPressSignals.receivers != null && onPressSignals.receivers.Length > 0;
		hasReleaseEvents = onReleaseSignals != null && onReleaseSignals.receivers != null && onReleaseSignals.receivers.Length > 0;
		hasHeldEvents = onHeldSignals != null && onHeldSignals.receivers != null && onHeldSignals.receivers.Length > 0;

		_hasEvents = hasHeldEvents || hasReleaseEvents || hasPressEvents || hasLeaveEvents || hasOverEvents;

		if (_hasEvents && _events == null)
		{
			_events = new Events(this);
		}

		if ( _defaultButtonState != defaultButtonState )
		{
			_defaultButtonState = defaultButtonState;
		}

		if( !Application.isPlaying )
			ResetState ();
		else
			_state = _defaultButtonState;
	}
	#endregion

	public bool touchInsideBounds { get { return _touchInside; } }

	public Vector2 currentInputPosition_Screen { get { return _currentPosition; } }

	/// <summary>
	/// Input position relative to the x,y corner of the object's screen bounds, in the flipped y
	/// space produced by GetTouchPosition.
	/// </summary>
	public Vector2 currentInputPosition_Object {
		get 
		{ 
			Rect bounds = guiObject.screenBounds;
			return this._currentPosition - new Vector2( bounds.x, bounds.y ); 
		} 
	}

	/// <summary>
	/// Same offset clamped into the bounds' size; e.g. with bounds x 100 and width 50, an input at
	/// x 170 gives 50.
	/// </summary>
	public Vector2 currentInputPosition_Clamped { 
		get 
		{
			Rect bounds = guiObject.screenBounds;
			return new Vector2(
					Mathf.Clamp( this._currentPosition.x - bounds.x, 0, bounds.width ), 
					Mathf.Clamp( this._currentPosition.y - bounds.y, 0, bounds.height )
				); 
		}
	}

	/// <summary>
	/// The clamped offset divided by the bounds' size gives 0 to 1 on each axis; the example above
	/// gives x = 1.
	/// </summary>
	public Vector2 currentInputPosition_Clamped_Normalised { 
		get 
		{
			Rect bounds = guiObject.screenBounds;
			return new Vector2(
				Mathf.Clamp( this._currentPosition.x - bounds.x, 0, bounds.width ) / bounds.width, 
				Mathf.Clamp( this._currentPosition.y - bounds.y, 0, bounds.height ) / bounds.height
			); 
		}
	}

	#region Mono Behaviour Functions

	/// <summary>
	/// Clears the interaction history so the first interaction after re-enabling is not suppressed
	/// as a repeat.
	/// </summary>
	void OnEnable()
	{
		this._interaction = InteractionType.None;
		this._previousInteraction = InteractionType.None;
	}

	/// <summary>
	/// Releases this button's claim on the shared path, if it holds one, and clears touch flags.
	/// </summary>
	void OnDisable()
	{
		EndIfCurrent ();
	}

	/// <summary>
	/// If any check fails, the tracked mouse button is reset and this button's claim is released
	/// before returning.
	/// </summary>
	void Update()
	{
		GUILayoutFacade layoutFacade = Facades<GUILayoutFacade>.Instance;

		if (layoutFacade == null || !guiObject.visible || !layoutFacade.isInteractive || !guiObject.isActuallyActive || !guiObject.isInteractive || !guiObject.screen.isInteractive)
		{
			this._mouseButton = MOUSE_NONE;
			EndIfCurrent ();
			return;
		}

		// The default state follows hover, so ResetState returns to Over while the pointer is over
		// the button.
		_defaultButtonState = _over != true ? ButtonState.Leave : ButtonState.Over;
		this.ProcessInput( guiObject.screenBounds );
	}

	#endregion

	#region Button Interaction

	/// <summary>
	/// True when no button holds the shared path or this one does.
	/// </summary>
	private bool CanInteract { get { return (_currentButtonPath == String.Empty) || IsCurrentButton; } }

	/// <summary>
	/// Refreshes this button's path from guiObject first, so the claim uses the object's current
	/// path.
	/// </summary>
	private void StartButtonInteraction()
	{
		ValidateButtonPath ();
		_currentButtonPath = _thisButtonPath;
	}

	/// <summary>
	/// Static, so it clears the claim whichever button holds it.
	/// </summary>
	private static void EndButtonInteraction()
	{
		_currentButtonPath = String.Empty;
	}

	private bool IsCurrentButton { get { ValidateButtonPath (); return _currentButtonPath == _thisButtonPath; } }

	private string _thisButtonPath = String.Empty;
	/// <summary>
	/// Shared by all instances; String.Empty means no button holds exclusive input.
	/// </summary>
	private static string _currentButtonPath = String.Empty;

	private void ValidateButtonPath()
	{
		if (guiObject != null)
		{
			_thisButtonPath = guiObject.path;
		}
	}

	#endregion

	#region Process Input

	/// <summary>
	/// Does nothing while there is no facade or current screen, or while the current screen carries
	/// a LoadingScreen.
	/// </summary>
	private void ProcessInput( Rect? bounds )
	{
		if (Facades<GUILayoutFacade>.Instance == null)
			return;

		GUIEd_Screen currentScreen = Facades<GUILayoutFacade>.Instance.currentScreen;

		if (currentScreen == null)
			return;

		if (currentScreen.GetComponent<LoadingScreen>() != null)
			return;

		this._interaction = ProcessTouches( bounds );

		// An exclusive owner that reports no interaction this frame gives up its claim so other
		// buttons can react.
		if ( _hasEvents && exclusive && IsCurrentButton )
		{
			if ( _interaction == InteractionType.None )
				EndButtonInteraction ();
		}

		// && binds tighter than ||, so Leave is handled even when another button holds the path,
		// while any other interaction needs CanInteract.
		if (CanInteract && _interaction != InteractionType.None || _interaction == InteractionType.Leave)
		{
			if ( _hasEvents && exclusive )
			{
				StartButtonInteraction();
			}

			if ( _interaction == InteractionType.Press )
			{
				_pressPosition = this._currentPosition;

				_pressXOffset = guiObject.bounds.xoffset;
				_pressYOffset = guiObject.bounds.yoffset;
			}

			// With dragOnHeld the object follows the finger; otherwise a move of more than 20
			// units cancels the touch, and ProcessTouches reports Leave next frame.
			if ( _interaction == InteractionType.Held )
			{
				if(dragOnHeld)
				{
					ProcessDrag();
				}
				else if(leaveOnDrag && Vector2.Distance(_pressPosition, _currentPosition) > 20)
				{
					_touchCancelled = true;
				}
			}

			SetState(ToButtonState(_interaction));

			// Registered code callbacks alone are enough to enable dispatch.
			if(_hasEvents || onPressedCallbacks.Count > 0 || onReleasedCallbacks.Count > 0)
			{
				// A release blocked by the click timer has already updated the state above but
				// sends nothing.
				if(!doIgnoreClickDelay && _interaction == InteractionType.Release)
				{
					if(Facades<GUILayoutFacade>.Instance.canClickButton)
					{
						Facades<GUILayoutFacade>.Instance.setButtonTime(buttonClickDelay);
						_events.Trigger (_interaction);
					}
				}
				else
				{
					_events.Trigger (_interaction);
				}

				// Leave ends an exclusive claim, which lets other buttons take input again.
				if (exclusive && _interaction == InteractionType.Leave )
				{
					if ( IsCurrentButton )
						EndButtonInteraction ();
				}
			}
		}
	}

	#endregion

	#region Touch Utility functions

	/// <summary>
	/// Uses the ellipse equation with semi-axes of size times half the width and height around the
	/// centre; e.g. bounds 100x50, size 1, point 40 right of centre: 1600/2500 = 0.64, which is
	/// inside, while points exactly on the edge are outside.
	/// </summary>
	bool PointInsideEllipse(Vector2 p, Rect bounds, float size)
	{
		Vector3 delta = p - bounds.center;

		float sizex = size * (bounds.width / 2.0f);
		float sizey = size * (bounds.height / 2.0f);

		return (
			((delta.x * delta.x) / (sizex * sizex)) +
			((delta.y * delta.y) / (sizey * sizey))
			) < 1.0f;
	}

	/// <summary>
	/// The rectangle test runs first; the ellipse test can only narrow a rectangle hit.
	/// </summary>
	bool Contains(Rect bounds, Vector2 p)
	{
		bool inRectangle = bounds.Contains(p);
		bool inMask = false;

		if(inRectangle)
		{
			switch(buttonMask)
			{
				default:
				case ButtonMask.Rectangle:
					inMask = true;
					break;
				case ButtonMask.Ellipse:
					inMask = PointInsideEllipse (p, bounds, ellipseMaskPercent / 100.0f);
					break;
			}
		}

		return inMask;
	}

	/// <summary>
	/// Flips y from Unity's bottom-left touch origin using the facade's screen height, giving the
	/// top-down y used when testing against bounds.
	/// </summary>
	Vector3 GetTouchPosition(Touch touch)
	{
		return new Vector2 (touch.position.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - touch.position.y);
	}

	/// <summary>
	/// Returns the first touch in Input.touches order that is neither Ended nor Canceled and lies
	/// inside the mask; null bounds mean nothing can be hit.
	/// </summary>
	Touch? FindNewTouch( Rect? bounds )
	{
		if(bounds == null)
		{
			return null;
		}

		foreach(Touch touch in Input.touches)
		{
			if(	touch.phase != TouchPhase.Ended && 
			   touch.phase != TouchPhase.Canceled && 
			   Contains(bounds.Value, GetTouchPosition(touch)))
			{
				return touch;
			}
		}

		return null;
	}

	/// <summary>
	/// Looks only at the given finger and sets inside whenever that finger is present; the touch is
	/// returned while it is active and either inside or allowed outside. If the finger is gone, it
	/// returns null and leaves inside as the caller set it.
	/// </summary>
	Touch? FindTouch( int fingerId, Rect? bounds, ref bool inside, bool isOutOfBoundsAllowed )
	{
		if(bounds == null)
		{
			return null;
		}

		foreach(Touch touch in Input.touches)
		{
			if(touch.fingerId == fingerId)
			{
				inside = Contains(bounds.Value, GetTouchPosition(touch));

				if(	touch.phase != TouchPhase.Ended && 
				   touch.phase != TouchPhase.Canceled && 
				   (inside || isOutOfBoundsAllowed ))
				{
					return touch;
				}
				else
				{
					return null;
				}
			}
		}
		return null;
	}
	#endregion

	#region Process Touches

	/// <summary>
	/// With no tracked finger it looks for a new touch and reports Press; with one it follows that
	/// finger, reporting Held while it continues and one final Release or Leave when it ends or
	/// leaves.
	/// </summary>
	private InteractionType ProcessTouches( Rect? bounds )
	{
		// Only non-None results are remembered, so a None frame between two Leaves does not let
		// the second Leave through.
		if(_interaction != InteractionType.None)
		{
			_previousInteraction = _interaction;
		}

		Touch? touch = null;

		if ( this._fingerId == -1 )
		{
			// Cancellation belongs to the previous touch, so it is cleared before a new touch is
			// tracked.
			_touchCancelled = false;

			touch = FindNewTouch(bounds);

			if(touch != null)
			{
				_currentPosition = GetTouchPosition(touch.Value);
				this._fingerId = touch.Value.fingerId;

				return OneShotInteraction(InteractionType.Press);
			}
		}
		else
		{
			this._touchInside = false;
			touch = FindTouch(_fingerId, bounds, ref _touchInside, isHeldOutsideAllowed);

			if(touch != null)
			{
				// A cancelled touch that is still down reports Leave once, then None until it is
				// lifted.
				if(_touchCancelled)
				{
					return OneShotInteraction(InteractionType.Leave);
				}

				_currentPosition = GetTouchPosition(touch.Value);

				return InteractionType.Held;
			}

			// Touch has suddenly ended or moved outside of bounds and outside is not allowed
			this._fingerId = -1;

			// Trace: a touch lifted inside gives Release; a touch dragged out when holding outside
			// is not allowed gives Leave; when holding outside is allowed, lifting outside gives
			// Release.
			if(_touchCancelled)
			{ // dragged past the cancel distance: no release
				return OneShotInteraction(InteractionType.Leave);
			}
			else if(_touchInside)
			{
				return OneShotInteraction(InteractionType.Release);
			}
			else if(isHeldOutsideAllowed)
			{ // touch moved outside of bounds, but is allowed to be held outside
				return OneShotInteraction(InteractionType.Release);
			}
			else
			{
				return OneShotInteraction(InteractionType.Leave);
			}
		}

		return InteractionType.None;
	}

	/// <summary>
	/// Returns None when the same interaction was the last non-None result, so a Press followed by
	/// another Press yields None.
	/// </summary>
	private InteractionType OneShotInteraction( InteractionType current )
	{
		if( _previousInteraction == current )
		{
			return InteractionType.None;
		}
		else
		{
			return current;
		}
	}

	/// <summary>
	/// Offsets are clamped between 0 and the room left in the parent (container size minus object
	/// size); the negative branch covers an object larger than its parent. Example: container 300,
	/// object 100 gives range 200; press offset 150 plus a drag of 80 gives 230, which is clamped
	/// to 200 with overflow 30.
	/// </summary>
	private void ProcessDrag()
	{
		Vector2 dragDelta = this._currentPosition - this._pressPosition;

		// For right- or bottom-anchored objects the delta is negated before it is added to the
		// offset.
		if(guiObject.anchor.right)
		{
			dragDelta.x *= -1;
		}

		if(guiObject.anchor.bottom)
		{
			dragDelta.y *= -1;
		}

		IGUIObject parent = guiObject.parent;
		Rect bounds = guiObject.screenBounds;
		Rect container = parent.screenBounds;

		float rangeX = container.width - bounds.width;
		float rangeY = container.height - bounds.height;

		float preOffsetX = _pressXOffset + dragDelta.x;
		float preOffsetY = _pressYOffset + dragDelta.y;

		float offsetX = rangeX < 0 ? Mathf.Clamp( preOffsetX, rangeX, 0.0f) : Mathf.Clamp( preOffsetX, 0.0f, rangeX);
		float offsetY = rangeY < 0 ? Mathf.Clamp( preOffsetY, rangeY, 0.0f) : Mathf.Clamp( preOffsetY, 0.0f, rangeY);

		guiObject.bounds.xoffset = offsetX;
		guiObject.bounds.yoffset = offsetY;

		dragOverflowX = Mathf.Abs(preOffsetX - offsetX);
		dragOverflowY = Mathf.Abs(preOffsetY - offsetY);
 	}

	/// <summary>
	/// Mouse counterpart of ProcessTouches: it flips mouse y like touches, tracks a button held
	/// outside the bounds in _heldOutside, checks the left button before the right, and returns
	/// Over once on first hover.
	/// </summary>
	private InteractionType ProcessMouse( Rect? bounds )
	{
		this._previousInteraction = this._interaction;

		int previousMouseButton = this._mouseButton;
		this._mouseButton = MOUSE_NONE;

		Vector2 offset = Vector2.zero;
		this._currentPosition = new Vector2( Input.mousePosition.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - Input.mousePosition.y ) + offset;

		// Outside the mask, a button still down after Held is remembered and is forgotten once
		// released; a fresh exit then becomes Held, Release or Leave according to
		// isHeldOutsideAllowed and _releaseOutside.
		if ( bounds == null || !Contains( (Rect)bounds, _currentPosition ) )
		{
			if(_heldOutside == MOUSE_NONE)
			{
				if(this._previousInteraction == InteractionType.Held && !Input.GetMouseButtonUp(previousMouseButton))
				{
					_heldOutside = previousMouseButton;
				}
			}
			else if(_heldOutside == MOUSE_RIGHT && Input.GetMouseButtonUp(MOUSE_RIGHT))
			{ // Right button was released while outside bounds
				_heldOutside = MOUSE_NONE;
			}
			else if(_heldOutside == MOUSE_LEFT && Input.GetMouseButtonUp(MOUSE_LEFT))
			{ // Left button was released while outside bounds
				_heldOutside = MOUSE_NONE;
			}

			if(_over)
			{
				_over = false;

				if(isHeldOutsideAllowed && _heldOutside != MOUSE_NONE)
				{
					_mouseButton = _heldOutside;
					return InteractionType.Held;
				}
				else if(_releaseOutside)
				{
					return InteractionType.Release;
				}
				else
				{
					return InteractionType.Leave;
				}
			}
			else if ( isHeldOutsideAllowed )
			{
				if(_heldOutside == MOUSE_NONE)
				{
					if ( this._previousInteraction == InteractionType.Held )
					{
						_mouseButton = previousMouseButton;
						return InteractionType.Release;
					}
				}
				else
				{
					_mouseButton = _heldOutside;
					return InteractionType.Held;
				}
			}

			_over = false;
			return InteractionType.None;
		}

		// Back inside, the outside hold is consumed; when holding outside is not allowed,
		// returning with that button still recorded counts as a new Press.
		int heldOutside = _heldOutside;
		_heldOutside = MOUSE_NONE;

		if ( Input.GetMouseButtonDown( MOUSE_LEFT ) || (heldOutside == MOUSE_LEFT && !isHeldOutsideAllowed))
		{
			_over = true;
			this._mouseButton = MOUSE_LEFT;
			return InteractionType.Press;
		}
		if ( _previousInteraction == InteractionType.Press || _previousInteraction == InteractionType.Held) 
		{
			if ( previousMouseButton == MOUSE_LEFT && Input.GetMouseButtonUp( MOUSE_LEFT ) )
			{
				this._over = false;
				this._mouseButton = MOUSE_LEFT;
				return InteractionType.Release;
			}
		}
		if ( _previousInteraction == InteractionType.Press || _previousInteraction == InteractionType.Held)
		{
			if ( previousMouseButton == MOUSE_LEFT && Input.GetMouseButton( MOUSE_LEFT ) )
			{
				this._mouseButton = MOUSE_LEFT;
				return InteractionType.Held;
			}
		}


		if ( Input.GetMouseButtonDown( MOUSE_RIGHT ) || (heldOutside == MOUSE_RIGHT && !isHeldOutsideAllowed))
		{
			_over = true;
			this._mouseButton = MOUSE_RIGHT;
			return InteractionType.Press;
		}
		if ( _previousInteraction == InteractionType.Press || _previousInteraction == InteractionType.Held)
		{
			if ( previousMouseButton == MOUSE_RIGHT && Input.GetMouseButtonUp( MOUSE_RIGHT ) )
			{
				this._over = false;
				this._mouseButton = MOUSE_RIGHT;
				return InteractionType.Release;
			}
		}
		if ( _previousInteraction == InteractionType.Press || _previousInteraction == InteractionType.Held)
		{
			if ( previousMouseButton == MOUSE_RIGHT && Input.GetMouseButton( MOUSE_RIGHT ) )
			{
				this._mouseButton = MOUSE_RIGHT;
				return InteractionType.Held;
			}
		}

		// Over fires only once per hover, and only if no other button holds the path.
		if ( this.CanInteract && !this._over)
		{
			_over = true;
			return InteractionType.Over;
		}

		return InteractionType.None;
	}
	#endregion

	/// <summary>
	/// Code callbacks invoked after the Press and Release signals.
	/// </summary>
	internal List<eventCallback> onPressedCallbacks = new List<eventCallback>();
	internal List<eventCallback> onReleasedCallbacks = new List<eventCallback>();

	private int _heldOutside = MOUSE_NONE;

	/// <summary>
	/// Registering a callback enables dispatch even without inspector signals, but a later Init
	/// recomputes _hasEvents from the signals only.
	/// </summary>
	public void AddOnPressedCallback(eventCallback callback)
	{
		onPressedCallbacks.Add(callback);

		_hasEvents = true;

		if (_events == null)
		{
			_events = new Events(this);
		}
	}

	public void AddOnReleasedCallback(eventCallback callback)
	{
		onReleasedCallbacks.Add(callback);
		_hasEvents = true;

		if (_events == null)
		{
			_events = new Events(this);
		}
	}

	/// <summary>
	/// Sends to the SignalSender that matches the interaction, with guiObject as the argument; only
	/// Press and Release also run code callbacks, and unlisted types send nothing.
	/// </summary>
	internal class Events	// event context class to keep the code for sending event responders simple
	{
		private GUIEd_Input _input;

		internal Events( GUIEd_Input input )
		{
			_input = input;
		}

		internal void Trigger( InteractionType interactionType )
		{
			switch(interactionType)
			{
				case InteractionType.Press:
					if(_input.onPressSignals != null)
					{
						_input.onPressSignals.SendSignals( _input.guiObject );
					}

					foreach (eventCallback callback in _input.onPressedCallbacks)
						callback.Invoke(_input.guiObject);
					break;
				case InteractionType.Release:
					if(_input.onReleaseSignals != null)
					{
						_input.onReleaseSignals.SendSignals( _input.guiObject );
					}

					foreach (eventCallback callback in _input.onReleasedCallbacks)
						callback.Invoke(_input.guiObject);
					break;
				case InteractionType.Held:
					if(_input.onHeldSignals != null)
					{
						_input.onHeldSignals.SendSignals( _input.guiObject );
					}
					break;
				case InteractionType.Over:
					if(_input.onOverSignals != null)
					{
						_input.onOverSignals.SendSignals( _input.guiObject );
					}
					break;
				case InteractionType.Leave:
					if(_input.onLeaveSignals != null)
					{
						_input.onLeaveSignals.SendSignals( _input.guiObject );
					}
					break;
			}
		}
	}


}
