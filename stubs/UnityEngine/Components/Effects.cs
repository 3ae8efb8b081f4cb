// Stand-in for Unity 4's ParticleSystem and Light: nothing is drawn; a particle system only keeps its playing state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		static readonly List<ParticleSystem> _all = new List<ParticleSystem>();

		public bool enableEmission = true;
		public bool loop = true;
		public float duration = 5f; // settable here (read-only in Unity) so scene code can time a one-shot system
		[NonSerialized]
		bool _playing;
		[NonSerialized]
		float _time;

		static ParticleSystem()
		{
			EngineLoop.AnimationUpdate += StepAll;
		}

		public ParticleSystem()
		{
			_all.Add(this);
		}

		// true from Play() until Stop(), or until the duration has passed when not looping
		public bool isPlaying { get { return _playing; } }

		// as Unity, Play/Stop/Clear also act on the child systems
		public void Play()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				if (!p._playing)
				{
					p._playing = true;
					p._time = 0f;
				}
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				p._playing = false;
			}
		}

		public void Clear()
		{
		}

		static void StepAll(float dt)
		{
			for (int i = 0; i < _all.Count; i++)
			{
				ParticleSystem p = _all[i];
				if (p == null)
				{
					_all.RemoveAt(i--);
					continue;
				}
				if (p._playing && p.gameObject.activeInHierarchy)
				{
					p._time += dt;
					if (!p.loop && p._time >= p.duration)
					{
						p._playing = false;
					}
				}
			}
		}
	}

	public class Light : Behaviour
	{
	}
}
