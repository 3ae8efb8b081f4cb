using System;
using System.Collections.Generic;
using UnityEngine;

// Base of the input facades: named keys ("left", "fire"...) pressed or held by the on-screen controls (OnKeyPressed/OnKeyHeld)
// or by the keyboard, which is read from Input when asked. Nothing updates the facade each frame, so a press is stamped with
// its frame: set during frame N it reads true during the whole of frame N+1, like Input.GetKeyDown, whatever the order of
// the readers. A disabled key (SetEnableKey) reads false and raises no event.
public class UserInputFacade
{
	class KeyState
	{
		public bool enabled = true;
		public bool held;
		public int pressedFrame = int.MinValue;	// frame of the last OnKeyPressed(key, true)
		public KeyCode[] keyboard;
	}

	// keyboard keys of the key names the game uses
	static readonly Dictionary<string, KeyCode[]> _cKeyboardKeys = new Dictionary<string, KeyCode[]>
	{
		{ "left",	new KeyCode[] { KeyCode.LeftArrow, KeyCode.A } },
		{ "right",	new KeyCode[] { KeyCode.RightArrow, KeyCode.D } },
		{ "up",		new KeyCode[] { KeyCode.UpArrow, KeyCode.W, KeyCode.Space } },
		{ "down",	new KeyCode[] { KeyCode.DownArrow, KeyCode.S } },
		{ "fire",	new KeyCode[] { KeyCode.X, KeyCode.LeftControl } },
		{ "quit",	new KeyCode[] { KeyCode.Escape } }
	};

	protected string[] verticalAxisKeys = new string[0];
	protected string[] horizontalAxisKeys = new string[0];

	public event Action<string> OnKeyPressedEvent;

	private Dictionary<string, KeyState> _keys = new Dictionary<string, KeyState>();
	private int _keyboardPolledFrame = -1;

	protected UserInputFacade(params string[] keys)
	{
		foreach (string key in keys)
		{
			KeyState state = new KeyState();
			if (!_cKeyboardKeys.TryGetValue(key, out state.keyboard))
			{
				state.keyboard = new KeyCode[0];
			}
			_keys[key] = state;
		}
	}

	#region Reading

	public bool KeyPressed(string key)
	{
		PollKeyboard();

		KeyState state = GetState(key);
		if (state == null || !state.enabled)
		{
			return false;
		}

		return state.pressedFrame == Time.frameCount - 1 || AnyKeyDown(state.keyboard);
	}

	public bool KeyHeld(string key)
	{
		PollKeyboard();

		KeyState state = GetState(key);
		if (state == null || !state.enabled)
		{
			return false;
		}

		if (state.held)
		{
			return true;
		}

		foreach (KeyCode code in state.keyboard)
		{
			if (Input.GetKey(code))
			{
				return true;
			}
		}
		return false;
	}

	// right minus left, along the reference's right axis flattened onto the ground
	public Vector3 GetHorizontalMovementRelativeTo(Transform reference)
	{
		if (reference == null || horizontalAxisKeys.Length < 2)
		{
			return Vector3.zero;
		}

		float amount = 0.0f;
		if (KeyHeld(horizontalAxisKeys[1]) || KeyPressed(horizontalAxisKeys[1]))
		{
			amount += 1.0f;
		}
		if (KeyHeld(horizontalAxisKeys[0]) || KeyPressed(horizontalAxisKeys[0]))
		{
			amount -= 1.0f;
		}

		Vector3 right = reference.right;
		right.y = 0.0f;
		if (amount == 0.0f || right.sqrMagnitude < 0.0001f)
		{
			return Vector3.zero;
		}

		return right.normalized * amount;
	}

	#endregion
	#region Setting

	public void OnKeyPressed(string key, bool value)
	{
		KeyState state = GetState(key);
		if (state == null || !state.enabled)
		{
			return;
		}

		if (!value)
		{
			state.pressedFrame = int.MinValue;
			return;
		}

		if (state.pressedFrame != Time.frameCount)
		{
			state.pressedFrame = Time.frameCount;
			RaiseKeyPressed(key);
		}
	}

	public void OnKeyHeld(string key, bool value)
	{
		KeyState state = GetState(key);
		if (state != null)
		{
			state.held = value;
		}
	}

	public void SetEnableKey(string key, bool enabled)
	{
		KeyState state = GetState(key);
		if (state == null)
		{
			Debug.LogWarning("UserInputFacade::SetEnableKey() -- unknown key: " + key);
			return;
		}
		state.enabled = enabled;
	}

	#endregion
	#region Private methods

	private KeyState GetState(string key)
	{
		KeyState state;
		if (key != null && _keys.TryGetValue(key, out state))
		{
			return state;
		}
		return null;
	}

	private static bool AnyKeyDown(KeyCode[] codes)
	{
		foreach (KeyCode code in codes)
		{
			if (Input.GetKeyDown(code))
			{
				return true;
			}
		}
		return false;
	}

	// the first read of a frame raises the events of the keyboard presses of that frame
	private void PollKeyboard()
	{
		if (_keyboardPolledFrame == Time.frameCount)
		{
			return;
		}
		_keyboardPolledFrame = Time.frameCount;

		foreach (KeyValuePair<string, KeyState> pair in _keys)
		{
			if (pair.Value.enabled && AnyKeyDown(pair.Value.keyboard))
			{
				RaiseKeyPressed(pair.Key);
			}
		}
	}

	private void RaiseKeyPressed(string key)
	{
		if (OnKeyPressedEvent != null)
		{
			OnKeyPressedEvent(key);
		}
	}

	#endregion
}
