// Stand-in for Unity's Time (Unity 4 API): game time advanced by EngineLoop in fixed frame steps, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		internal static double _time, _fixedTime, _realtime;
		internal static bool _inFixed;	// inside FixedUpdate: deltaTime and time read the fixed step
		static float _deltaTime, _timeScale = 1f, _fixedDeltaTime = 0.02f;

		public static float deltaTime { get { return _inFixed ? _fixedDeltaTime : _deltaTime; } }
		public static float time { get { return (float)(_inFixed ? _fixedTime : _time); } }
		public static float realtimeSinceStartup { get { return (float)_realtime; } }
		public static int frameCount { get; private set; }

		public static float fixedDeltaTime
		{
			get { return _fixedDeltaTime; }
			set { _fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value > 0f ? value : 0f; }
		}

		// The game time at which a wait of that many seconds is over (a little slack for float steps).
		internal static double Due(float seconds) { return _time + seconds - 1e-5; }

		internal static void BeginFrame()
		{
			_realtime += EngineLoop.FrameStep;
			_deltaTime = EngineLoop.FrameStep * _timeScale;
			_time += _deltaTime;
			frameCount++;
		}

		// One more fixed step while fixed time lags behind game time.
		internal static bool NextFixedStep()
		{
			if (_fixedTime + _fixedDeltaTime > _time + 1e-6) return false;
			_fixedTime += _fixedDeltaTime;
			_inFixed = true;
			return true;
		}
	}
}
