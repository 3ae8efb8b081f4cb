/*
 * Tracks one drag that starts inside the bounds of the sibling GUIEd_Object, from the mouse and
 * also from touches when touches are not simulating the mouse. Positions are turned to a top-down
 * y by subtracting from the facade's screen height. onStartMotion, onUpdateMotion and onEndMotion
 * come from Update, and onFixedUpdateMotion from FixedUpdate. Awake must find a GUIEd_Object on
 * the same GameObject before Update runs.
 */
using UnityEngine;

public class GUIEd_DragArea : MonoBehaviour
{
	public GUIEd_Object scrollParent; //this is used internally by GUIEd_ScrollingList
	
	// It's automatically done in Awake()
	private GUIEd_Object _gui;
	public GUIEd_Object gui
	{
		get
		{
			return _gui;
		}
	}
	
	void Awake()
	{
		_gui = this.gameObject.GetComponent<GUIEd_Object>();
        _gui.gizmoColor = Color.cyan;
	}
	
	private Vector2 _currentPosition = Vector2.zero;
	private Vector2 _startPosition = Vector2.zero;
	private Vector2 _previousPosition = Vector2.zero;
	
	private Vector2 _currentPositionTouch = Vector2.zero;
	private Vector2 _startPositionTouch = Vector2.zero;
	private Vector2 _previousPositionTouch = Vector2.zero;
	private int _fingerId = -1;

	public System.Action onStartMotion;
    public System.Action onUpdateMotion;
	public System.Action onFixedUpdateMotion;
    public System.Action<Vector2, Vector2> onEndMotion;
	
	void Update()
	{
		ProcessInput(_gui.screenBounds);
	}
	
	void FixedUpdate()
	{
		if(onFixedUpdateMotion != null)
		{
			onFixedUpdateMotion();
		}
	}
	
	/// <summary>
	/// A null bounds skips all input and also skips onUpdateMotion for that frame.
	/// </summary>
	private void ProcessInput(Rect? bounds)
	{
		if(bounds == null)
		{
			return;
		}
		
		ProcessMouse((Rect)bounds);
		
		if(!Input.simulateMouseWithTouches)
		{
			ProcessTouches((Rect)bounds);
		}

		if(onUpdateMotion != null)
		{
			onUpdateMotion();
		}
	}
	
	private bool _mouseDown = false;
	
	private void ProcessMouse(Rect bounds)
	{
		// Previous is taken before current on every frame, so their difference is the last frame's
		// movement.
		_previousPosition = _currentPosition;
		_currentPosition = new Vector2(Input.mousePosition.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - Input.mousePosition.y);
		
		if(_mouseDown)
		{
			if(Input.GetMouseButtonUp(0))
			{
				_mouseDown = false;

				if(onEndMotion != null)
				{
                    if (onFixedUpdateMotion == null) {
                        // Without a fixed-update handler, the end reports zero last-frame
                        // movement, and only the total drag is passed.
                        onEndMotion(Vector2.zero, delta);
                    }
                    else 
				    {
				        Vector2 posDelta = _currentPosition - _previousPosition;
                        // The y sign is flipped back, so a positive y means upward movement, as in
                        // delta.
                        posDelta.y = -posDelta.y;
				        onEndMotion(posDelta, delta);
				    }
				}
			}
		}
		else
		{
			if(Input.GetMouseButtonDown(0))
			{
			    // A press that starts outside the bounds is ignored until the next button-down.
			    if(bounds.Contains(_currentPosition))
			    {
					_previousPosition = _startPosition = _currentPosition;
					_mouseDown = true;

    				if(onStartMotion != null)
    				{
    					onStartMotion();
    				}
			    }
			}
		}
	}
	
	private void ProcessTouches(Rect bounds)
	{
		Touch? touch = null;
		_previousPositionTouch = _currentPositionTouch;
		
		// A fingerId of -1 means no touch is tracked; the first active touch inside the bounds is
		// taken.
		if(_fingerId == -1)
		{
			touch = null;
			int index = 0;
			foreach(var currentTouch in Input.touches)
			{
				if(currentTouch.phase != TouchPhase.Canceled && currentTouch.phase != TouchPhase.Ended && bounds.Contains(GetTouchPosition(currentTouch)))
				{
					touch = currentTouch;
					break;
				}
				
				++index;
			}
			
			if(touch != null)
			{
				_currentPositionTouch = GetTouchPosition((Touch)touch);
				_previousPositionTouch = _startPositionTouch = _currentPositionTouch;
				_fingerId = ((Touch)touch).fingerId;
			
				if(onStartMotion != null)
				{
					onStartMotion();
				}
				
				return;
			}
		}
		else
		{
			touch = null;
			foreach(var currentTouch in Input.touches)
			{
				if(currentTouch.fingerId == _fingerId)
				{
					// The tracked finger is still down, so only its position is updated.
					if(currentTouch.phase != TouchPhase.Canceled && currentTouch.phase != TouchPhase.Ended)
					{
						_currentPositionTouch = GetTouchPosition(currentTouch);
						return;
					}
					else
					{
						touch = currentTouch;
						break;
					}
				}
			}
			
			if(touch != null)
			{
				_currentPositionTouch = GetTouchPosition((Touch)touch);
			}
			
			// The drag ends if the tracked finger has ended, has been cancelled, or is no longer
			// in Input.touches.
			_fingerId = -1;
			
			if(onEndMotion != null)
			{
				// onEndMotion is skipped when the touch did not move between the last two frames.
				if(_previousPositionTouch != _currentPositionTouch)
				{
					Vector2 posDelta = _currentPositionTouch - _previousPositionTouch;
					posDelta.y = -posDelta.y;
					Vector2 touchDelta = _currentPositionTouch - _startPositionTouch;
					touchDelta.y = -touchDelta.y;
					onEndMotion(posDelta, touchDelta);
				}
				
				_previousPositionTouch = _currentPositionTouch;
			}
		}
	}
	
	private Vector2 GetTouchPosition(Touch touch)
	{
		return new Vector2(touch.position.x, Facades<GUILayoutFacade>.Instance.ScreenHeight - touch.position.y);
	}
	
	/// <summary>
	/// Reflects only the mouse drag; touch drags are not reported here, nor in delta or position.
	/// </summary>
	public bool isActive { get { return _mouseDown; } }
	/// <summary>
	/// This is the total mouse movement since the press, with y positive upward. For example, a
	/// start at (100,200) and a current position of (130,180) give (30,20).
	/// </summary>
	public Vector2 delta { get { Vector3 d = _currentPosition - _startPosition; d.y = -d.y; return d; } }
	public Vector2 position { get { return _currentPosition; } }
}
