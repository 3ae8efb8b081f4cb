// Stand-in for Unity's Application (Unity 4 API): platform, the save path, URLs and level loading from registered scene builders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		sealed class Load
		{
			public string name;
			public int index;
			public bool additive;
			public AsyncOperation op;
		}

		static readonly List<string> _levelNames = new List<string>();
		static readonly Dictionary<string, Action> _levels = new Dictionary<string, Action>();
		static readonly List<Load> _queue = new List<Load>();

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }

		// Android unless the environment variable UNITY_PLATFORM names another RuntimePlatform.
		public static RuntimePlatform platform
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
				return Enum.TryParse(name, out RuntimePlatform p) ? p : RuntimePlatform.Android;
			}
		}

		// The folder named by UNITY_PERSISTENT_DATA_PATH, else <current directory>/savedata; created if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		#region Levels
		public static string loadedLevelName { get; private set; } = "";
		public static int loadedLevel { get; private set; } = -1;

		// Stand-in only: the builder that makes a scene's objects (their Awake/OnEnable run when it returns).
		public static void RegisterLevel(string name, Action build)
		{
			if (!_levels.ContainsKey(name)) _levelNames.Add(name);
			_levels[name] = build;
		}

		public static void LoadLevel(string name) { Queue(name, _levelNames.IndexOf(name), false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Queue(name, _levelNames.IndexOf(name), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(name, _levelNames.IndexOf(name), true); }

		// Done at the end of the current frame, or at once when no frame (and no scene build) is running.
		static AsyncOperation Queue(string name, int index, bool additive)
		{
			Load load = new Load { name = name, index = index, additive = additive, op = new AsyncOperation() };
			if (EngineLoop._inFrame || EngineLoop._building > 0) _queue.Add(load);
			else Run(load);
			return load.op;
		}

		internal static void RunQueuedLoads()
		{
			while (_queue.Count > 0)
			{
				Load load = _queue[0];
				_queue.RemoveAt(0);
				Run(load);
			}
		}

		static void Run(Load load)
		{
			if (load.index < 0 || !_levels.TryGetValue(load.name, out Action build))
			{
				Debug.LogError("Level '" + load.name + "' (" + load.index + ") couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!load.additive) EngineLoop.DestroyScene();
			EngineLoop.BuildScene(build);
			loadedLevelName = load.name;
			loadedLevel = load.index;
			load.op.isDone = true;
		}
		#endregion
	}

	// Unity's names and values.
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		MetroPlayerX86 = 18,
		MetroPlayerX64 = 19,
		MetroPlayerARM = 20,
		WP8Player = 21
	}
}
