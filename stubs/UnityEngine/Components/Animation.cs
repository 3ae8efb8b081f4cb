// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: clip timing only, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
		public bool loop; // stand-in for the clip's wrap mode (Loop vs Once)

		// stand-in: a named clip of the given length for scene code
		public AnimationClip(string name, float length, bool loop = false)
		{
			this.name = name;
			this.length = length;
			this.loop = loop;
		}
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public bool enabled;
		public float weight;
		public float speed = 1f;
		public float time;

		public float normalizedTime { get { return clip.length > 0f ? time / clip.length : 0f; } set { time = value * clip.length; } }
	}

	public class Animation : Behaviour
	{
		static readonly List<Animation> _all = new List<Animation>();

		public AnimationClip clip;
		List<AnimationState> _states = new List<AnimationState>();
		int _statesOf;

		static Animation()
		{
			EngineLoop.AnimationUpdate += StepAll;
		}

		public Animation()
		{
			_all.Add(this);
		}

		// an Instantiate copy gets its own states for the same clips, stopped
		List<AnimationState> states
		{
			get
			{
				if (_statesOf != GetInstanceID())
				{
					List<AnimationState> mine = new List<AnimationState>();
					foreach (AnimationState s in _states)
					{
						mine.Add(new AnimationState { clip = s.clip, name = s.name });
					}
					_states = mine;
					_statesOf = GetInstanceID();
				}
				return _states;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = Find(newName);
			if (s == null)
			{
				states.Add(new AnimationState { clip = clip, name = newName });
			}
			else
			{
				s.clip = clip;
			}
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in states)
			{
				if (s.name == name)
				{
					return s;
				}
			}
			return null;
		}

		// the default clip is known under its own name without AddClip
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s = Find(name);
				if (s == null && clip != null && clip.name == name)
				{
					AddClip(clip, name);
					s = Find(name);
				}
				return s;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states)
				{
					if (s.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		// plays the named state from its start and stops the others
		public bool Play(string animation)
		{
			AnimationState p = this[animation];
			if (p == null)
			{
				return false;
			}
			foreach (AnimationState s in states)
			{
				s.enabled = false;
			}
			p.enabled = true;
			p.weight = 1f;
			p.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in states)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Sample()
		{
		}

		static void StepAll(float dt)
		{
			for (int i = 0; i < _all.Count; i++)
			{
				Animation a = _all[i];
				if (a == null)
				{
					_all.RemoveAt(i--);
					continue;
				}
				if (a.isActiveAndEnabled)
				{
					a.Step(dt);
				}
			}
		}

		// an enabled state runs; a non-looping one stops (and rewinds) at the clip's length
		void Step(float dt)
		{
			foreach (AnimationState s in states)
			{
				if (!s.enabled || s.clip == null)
				{
					continue;
				}
				s.time += dt * s.speed;
				if (!s.clip.loop && s.time >= s.clip.length)
				{
					s.enabled = false;
					s.time = 0f;
				}
			}
		}
	}
}
