// Stand-in for the animator controller asset Unity builds in its editor: states and transitions that scene code defines.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Unity's editor enum numbers these from If = 1 to NotEqual = 7, with a gap before Equals;
	/// here they run from 0, so their numeric values do not match.
	/// </summary>
	public enum AnimatorConditionMode
	{
		If,
		IfNot,
		Greater,
		Less,
		Equals,
		NotEqual,
	}

	public class AnimatorCondition
	{
		public string parameter;
		public AnimatorConditionMode mode;
		public float threshold;

		// "Run" (bool true), "!Run" (bool false), "HitID == 2", "HitID != 2", "RunSpeed > 0.1", "RunSpeed < 0.1"
		public static AnimatorCondition Parse(string text)
		{
			AnimatorCondition c = new AnimatorCondition();
			string[] ops = { "==", "!=", ">", "<" };
			AnimatorConditionMode[] modes = { AnimatorConditionMode.Equals, AnimatorConditionMode.NotEqual, AnimatorConditionMode.Greater, AnimatorConditionMode.Less };
			for (int i = 0; i < ops.Length; i++)
			{
				int at = text.IndexOf(ops[i]);
				if (at > 0)
				{
					c.parameter = text.Substring(0, at).Trim();
					c.mode = modes[i];
					c.threshold = float.Parse(text.Substring(at + ops[i].Length).Trim(), CultureInfo.InvariantCulture);
					return c;
				}
			}
			text = text.Trim();
			c.mode = text.StartsWith("!") ? AnimatorConditionMode.IfNot : AnimatorConditionMode.If;
			c.parameter = text.TrimStart('!').Trim();
			return c;
		}

		internal bool Holds(float value)
		{
			switch (mode)
			{
				case AnimatorConditionMode.If: return value != 0f;
				case AnimatorConditionMode.IfNot: return value == 0f;
				case AnimatorConditionMode.Greater: return value > threshold;
				case AnimatorConditionMode.Less: return value < threshold;
				case AnimatorConditionMode.Equals: return value == threshold;
				default: return value != threshold;
			}
		}
	}

	public class AnimatorControllerState
	{
		public string name;
		public string tag;
		public float length = 1f; // seconds of one cycle
		public bool loop;
	}

	public class AnimatorControllerTransition
	{
		public string from; // null: any state
		public string to;
		public List<AnimatorCondition> conditions = new List<AnimatorCondition>();
		public bool hasExitTime;
		public float exitTime; // normalised time of the from-state
	}

	// One state machine. States and transitions may be listed in any order; the first state listed is the default.
	public class AnimatorLayer
	{
		public string defaultState;
		public List<AnimatorControllerState> states = new List<AnimatorControllerState>();
		public List<AnimatorControllerTransition> transitions = new List<AnimatorControllerTransition>();

		public AnimatorLayer State(string name, string tag, float length, bool loop)
		{
			states.Add(new AnimatorControllerState { name = name, tag = tag, length = length > 0f ? length : 1f, loop = loop });
			if (defaultState == null)
			{
				defaultState = name;
			}
			return this;
		}

		public AnimatorLayer Transition(string from, string to, params string[] conditions)
		{
			return Add(from, to, false, 0f, conditions);
		}

		public AnimatorLayer ExitTransition(string from, string to, float exitTime, params string[] conditions)
		{
			return Add(from, to, true, exitTime, conditions);
		}

		AnimatorLayer Add(string from, string to, bool hasExitTime, float exitTime, string[] conditions)
		{
			AnimatorControllerTransition t = new AnimatorControllerTransition { from = from, to = to, hasExitTime = hasExitTime, exitTime = exitTime };
			foreach (string c in conditions)
			{
				t.conditions.Add(AnimatorCondition.Parse(c));
			}
			transitions.Add(t);
			return this;
		}

		internal AnimatorControllerState Find(string name)
		{
			foreach (AnimatorControllerState s in states)
			{
				if (s.name == name)
				{
					return s;
				}
			}
			return null;
		}
	}

	// Layer 0 is reached through the controller's own members.
	public class RuntimeAnimatorController : Object
	{
		/// <summary>
		/// Unity's RuntimeAnimatorController exposes only its animation clips at runtime; the
		/// layers, states and transitions here exist only in this stub and are built by scene code.
		/// </summary>
		public List<AnimatorLayer> layers = new List<AnimatorLayer> { new AnimatorLayer() };

		public RuntimeAnimatorController(string name)
		{
			this.name = name;
		}

		public RuntimeAnimatorController State(string name, string tag, float length, bool loop)
		{
			layers[0].State(name, tag, length, loop);
			return this;
		}

		public RuntimeAnimatorController Transition(string from, string to, params string[] conditions)
		{
			layers[0].Transition(from, to, conditions);
			return this;
		}

		public RuntimeAnimatorController ExitTransition(string from, string to, float exitTime, params string[] conditions)
		{
			layers[0].ExitTransition(from, to, exitTime, conditions);
			return this;
		}
	}
}
