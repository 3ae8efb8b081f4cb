// Stand-in for Unity's Animator (Mecanim): parameters plus a plain state machine per controller layer; transitions are instant.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string _tag;
		internal float _time;
		internal float _length;

		public bool IsTag(string tag) { return _tag != null && _tag == tag; }

		// grows past 1 for looping and finished states, as Unity's
		public float normalizedTime { get { return _length > 0f ? _time / _length : _time; } }
	}

	public class Animator : Behaviour
	{
		static readonly List<Animator> _all = new List<Animator>();

		// runtime state; not copied by Instantiate, so a copy starts at the default states with no parameters
		class Run
		{
			public Dictionary<string, float> parameters = new Dictionary<string, float>();
			public Dictionary<int, float> weights = new Dictionary<int, float>();
			public AnimatorControllerState[] states = new AnimatorControllerState[1];
			public float[] times = new float[1];
		}

		public float speed = 1f;
		RuntimeAnimatorController _controller;
		[NonSerialized]
		Run _run;

		static Animator()
		{
			EngineLoop.AnimationUpdate += StepAll;
		}

		public Animator()
		{
			_all.Add(this);
		}

		Run R
		{
			get
			{
				if (_run == null)
				{
					_run = new Run();
					Restart();
				}
				return _run;
			}
		}

		// setting a controller puts every layer in its default state at time 0 (parameters are kept)
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return _controller; }
			set
			{
				_controller = value;
				if (_run != null)
				{
					Restart();
				}
			}
		}

		void Restart()
		{
			int n = _controller != null ? _controller.layers.Count : 1;
			_run.states = new AnimatorControllerState[n];
			_run.times = new float[n];
			for (int i = 0; _controller != null && i < n; i++)
			{
				AnimatorLayer layer = _controller.layers[i];
				_run.states[i] = layer.defaultState != null ? Find(layer, layer.defaultState) : null;
			}
		}

		AnimatorControllerState Find(AnimatorLayer layer, string name)
		{
			AnimatorControllerState s = layer.Find(name);
			if (s == null)
			{
				Debug.LogError("Animator: controller '" + _controller.name + "' has no state '" + name + "'");
			}
			return s;
		}

		public void SetBool(string name, bool value) { R.parameters[name] = value ? 1f : 0f; }
		public bool GetBool(string name) { return Get(name) != 0f; }
		public void SetInteger(string name, int value) { R.parameters[name] = value; }
		public int GetInteger(string name) { return (int)Get(name); }
		public void SetFloat(string name, float value) { R.parameters[name] = value; }

		/// <summary>
		/// An unknown name reads as 0 here without complaint, and bool, int and float values share
		/// one table; Unity logs a warning for a parameter the controller does not define.
		/// </summary>
		float Get(string name)
		{
			float v;
			return R.parameters.TryGetValue(name, out v) ? v : 0f;
		}

		public void SetLayerWeight(int layerIndex, float weight) { R.weights[layerIndex] = weight; }

		public float GetLayerWeight(int layerIndex)
		{
			float w;
			return R.weights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1f : 0f);
		}

		// a layer the controller lacks reports an empty state; no controller: layer 0 is an empty state whose time runs
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Run r = R;
			if (layerIndex < 0 || layerIndex >= r.states.Length)
			{
				return new AnimatorStateInfo();
			}
			AnimatorControllerState s = r.states[layerIndex];
			AnimatorStateInfo info = new AnimatorStateInfo();
			info._time = r.times[layerIndex];
			if (s != null)
			{
				info._tag = s.tag;
				info._length = s.length;
			}
			return info;
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			// Always an empty state here; in Unity this describes the target state while a
			// transition blends, which never happens in this stub.
			return new AnimatorStateInfo();
		}

		public bool IsInTransition(int layerIndex)
		{
			// Always false here, where switches are instant; Unity returns true for as long as a
			// transition blends.
			return false;
		}

		static void StepAll(float dt)
		{
			for (int i = 0; i < _all.Count; i++)
			{
				Animator a = _all[i];
				if (a == null)
				{
					_all.RemoveAt(i--);
					continue;
				}
				if (a.isActiveAndEnabled)
				{
					a.Step(dt * a.speed);
				}
			}
		}

		// advance each layer's state, then take at most one transition per layer (from-state ones first, then any-state)
		void Step(float dt)
		{
			if (dt <= 0f)
			{
				return;
			}
			Run r = R;
			for (int i = 0; i < r.states.Length; i++)
			{
				r.times[i] += dt;
				AnimatorControllerState cur = r.states[i];
				if (cur == null)
				{
					continue;
				}
				AnimatorLayer layer = _controller.layers[i];
				float nt = r.times[i] / cur.length;
				AnimatorControllerTransition t = Pick(layer, cur, nt, true) ?? Pick(layer, cur, nt, false);
				if (t != null)
				{
					AnimatorControllerState next = Find(layer, t.to);
					if (next != null)
					{
						r.states[i] = next;
						r.times[i] = 0f;
					}
				}
			}
		}

		AnimatorControllerTransition Pick(AnimatorLayer layer, AnimatorControllerState cur, float nt, bool fromCurrent)
		{
			foreach (AnimatorControllerTransition t in layer.transitions)
			{
				if (fromCurrent ? t.from != cur.name : (t.from != null || t.to == cur.name))
				{
					continue;
				}
				if (t.hasExitTime && nt < t.exitTime)
				{
					continue;
				}
				bool ok = true;
				foreach (AnimatorCondition c in t.conditions)
				{
					ok &= c.Holds(Get(c.parameter));
				}
				if (ok)
				{
					return t;
				}
			}
			return null;
		}
	}
}
