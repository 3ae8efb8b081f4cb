// Stand-in for Unity's Input (Unity 4 API): keys, mouse and touches,
// all set from outside by the host and the tests (the Set... members are stand-in only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		static HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();				// this frame's edges
		static HashSet<KeyCode> _nextDown = new HashSet<KeyCode>(), _nextUp = new HashSet<KeyCode>();	// edges set since then
		static Vector3 _mousePosition;
		static Touch[] _touches = new Touch[0];

		public static bool simulateMouseWithTouches { get; set; } = true;

		#region Stand-in only: set by the host and the tests
		// GetKeyDown/GetKeyUp answer true during the first frame that starts after the change.
		public static void SetKey(KeyCode key, bool held)
		{
			if (held && _held.Add(key)) _nextDown.Add(key);
			else if (!held && _held.Remove(key)) _nextUp.Add(key);
		}

		// The touches every following frame sees until changed.
		// As on a device, while simulateMouseWithTouches is on the first touch also moves and presses the mouse.
		public static void SetTouches(params Touch[] touches)
		{
			_touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
			if (simulateMouseWithTouches && _touches.Length > 0)
			{
				_mousePosition = _touches[0].position;
				SetKey(KeyCode.Mouse0, _touches[0].phase != TouchPhase.Ended && _touches[0].phase != TouchPhase.Canceled);
			}
		}
		#endregion

		internal static void BeginFrame()
		{
			HashSet<KeyCode> swap = _down;
			_down = _nextDown;
			_nextDown = swap;
			swap = _up;
			_up = _nextUp;
			_nextUp = swap;
		}

		// Key edges last exactly one frame.
		internal static void EndFrame()
		{
			_down.Clear();
			_up.Clear();
		}

		#region Keys
		public static bool GetKey(KeyCode key) { return _held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyNamed(name)); }

		public static bool anyKey { get { return _held.Count > 0; } }

		static Dictionary<string, KeyCode> _keyNames;

		// Unity's key names: "a", "1", "up", "space", "left shift", "[1]", "f1", "mouse 0", "joystick button 7"...
		static KeyCode KeyNamed(string name)
		{
			if (_keyNames == null)
			{
				var names = new Dictionary<string, KeyCode>
				{
					{ "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "return", KeyCode.Return }, { "escape", KeyCode.Escape },
					{ "space", KeyCode.Space }, { "delete", KeyCode.Delete }, { "enter", KeyCode.KeypadEnter },
					{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow }, { "left", KeyCode.LeftArrow },
					{ "insert", KeyCode.Insert }, { "home", KeyCode.Home }, { "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown },
					{ "right shift", KeyCode.RightShift }, { "left shift", KeyCode.LeftShift }, { "right ctrl", KeyCode.RightControl },
					{ "left ctrl", KeyCode.LeftControl }, { "right alt", KeyCode.RightAlt }, { "left alt", KeyCode.LeftAlt },
					{ "right cmd", KeyCode.RightCommand }, { "left cmd", KeyCode.LeftCommand }
				};
				for (char c = 'a'; c <= 'z'; c++) names[c.ToString()] = KeyCode.A + (c - 'a');
				for (int i = 0; i <= 9; i++)
				{
					names[i.ToString()] = KeyCode.Alpha0 + i;
					names["[" + i + "]"] = KeyCode.Keypad0 + i;
				}
				for (int i = 1; i <= 12; i++) names["f" + i] = KeyCode.F1 + (i - 1);
				for (int i = 0; i <= 6; i++) names["mouse " + i] = KeyCode.Mouse0 + i;
				for (int i = 0; i <= 19; i++) names["joystick button " + i] = KeyCode.JoystickButton0 + i;
				_keyNames = names;
			}
			// Only names in the table built above resolve. Names that Unity accepts, such as
			// "f13", "caps lock" or "joystick 1 button 0", throw here.
			if (name != null && _keyNames.TryGetValue(name, out KeyCode key)) return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
		#endregion

		#region Mouse and touches
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return _mousePosition; } }

		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		#endregion
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }		// pixels, bottom-left origin
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	// Unity's names and values, so that the host can Enum.Parse them.
	public enum KeyCode
	{
		/// <summary>
		/// Only some of Unity's KeyCode values are defined. Names such as F13, CapsLock, KeypadPlus
		/// or Joystick1Button0 are absent, so Enum.Parse throws for them here, while Unity parses
		/// them.
		/// </summary>
		None = 0,
		Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Delete = 127,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, LeftCommand = 310,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
		JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
		JoystickButton18, JoystickButton19
	}
}
