// Stand-in for Unity's AudioSource, AudioClip and AudioListener: nothing is heard; a source plays for its clip's length in real time and logs each clip it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;

		// stand-in: a named clip of the given length (seconds) for scene code
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		static readonly List<AudioSource> _all = new List<AudioSource>();

		public AudioClip clip;
		public bool loop;
		public bool mute;
		public float pan;
		public float volume = 1f;
		public float dopplerLevel = 1f;
		[NonSerialized]
		bool _playing;
		[NonSerialized]
		float _played;

		static AudioSource()
		{
			EngineLoop.AudioUpdate += StepAll;
		}

		public AudioSource()
		{
			_all.Add(this);
		}

		// true from Play() until the clip's length has passed (forever when looping); a disabled or inactive source stops
		public bool isPlaying { get { return _playing; } }

		public void Play()
		{
			_playing = clip != null;
			_played = 0f;
			if (_playing)
			{
				Debug.Log("AudioSource: playing [" + clip.name + "]");
			}
		}

		public void Stop()
		{
			_playing = false;
			_played = 0f;
		}

		static void StepAll(float dt)
		{
			for (int i = 0; i < _all.Count; i++)
			{
				AudioSource a = _all[i];
				if (a == null)
				{
					_all.RemoveAt(i--);
					continue;
				}
				if (!a._playing)
				{
					continue;
				}
				a._played += dt;
				if (!a.isActiveAndEnabled || a.clip == null || (!a.loop && a._played >= a.clip.length))
				{
					a.Stop();
				}
			}
		}
	}
}
