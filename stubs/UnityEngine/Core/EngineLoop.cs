// Stand-in only (no Unity counterpart): the player loop that the host and the tests drive, frame by frame,
// with Unity's call order; also the registries of live objects, waking (Awake/OnEnable/OnDisable) and Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const float FrameStep = 0.02f;	// 50 frames per second of real time, fixed so that runs repeat exactly

		// For the stand-in's Animator/Animation (scaled delta time) and AudioSource (unscaled FrameStep), once a frame before LateUpdate.
		internal static event Action<float> AnimationUpdate;
		internal static event Action<float> AudioUpdate;

		// registries, in creation order; destroyed entries are removed at the end of the frame
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<Component> _components = new List<Component>();
		static readonly List<Component> _fixed = new List<Component>(), _update = new List<Component>(), _late = new List<Component>();
		static List<Component> _pendingStart = new List<Component>(), _startSpare = new List<Component>();
		static readonly List<KeyValuePair<Object, double>> _destroyQueue = new List<KeyValuePair<Object, double>>();
		static bool _dirty;

		internal static bool _inFrame;
		internal static int _building;	// a scene builder is running: Awake/OnEnable wait until it returns

		#region Frame
		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameStep);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			if (_inFrame) throw new InvalidOperationException("EngineLoop.Frame() called from inside a frame.");
			_inFrame = true;
			try
			{
				Time.BeginFrame();
				Input.BeginFrame();
				RunStarts();
				while (Time.NextFixedStep())
				{
					RunPhase(_fixed, 0);
					Time._inFixed = false;
				}
				RunStarts();
				RunPhase(_update, 1);
				Coroutines.ResumeAfterUpdate();
				Raise(AnimationUpdate, Time.deltaTime);
				Raise(AudioUpdate, FrameStep);
				RunPhase(_late, 2);
				Coroutines.ResumeEndOfFrame();
				Application.RunQueuedLoads();
				RunDestroys();
				Compact();
				Input.EndFrame();
			}
			finally
			{
				_inFrame = false;
				Time._inFixed = false;
			}
		}

		static void RunStarts()
		{
			while (_pendingStart.Count > 0)
			{
				List<Component> batch = _pendingStart;
				_pendingStart = _startSpare;
				foreach (Component c in batch)
				{
					if (c._started || !c._live || c._destroyed) continue;
					c._started = true;
					Messages.Call(c._start);
				}
				batch.Clear();
				_startSpare = batch;
			}
		}

		// A snapshot: components added meanwhile wait for the next frame; lists only shrink in Compact().
		static void RunPhase(List<Component> list, int phase)
		{
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				Component c = list[i];
				if (!c._live || !c._started || c._destroyed) continue;
				Messages.Call(phase == 0 ? c._fixedUpdate : phase == 1 ? c._update : c._lateUpdate);
			}
		}

		static void Raise(Action<float> handlers, float dt)
		{
			if (handlers == null) return;
			try
			{
				handlers(dt);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void Compact()
		{
			if (!_dirty) return;
			_dirty = false;
			_objects.RemoveAll(o => o._destroyed);
			_components.RemoveAll(c => c._destroyed);
			_fixed.RemoveAll(c => c._destroyed);
			_update.RemoveAll(c => c._destroyed);
			_late.RemoveAll(c => c._destroyed);
		}
		#endregion

		#region Waking
		internal static void Register(Component c)
		{
			_components.Add(c);
			Messages.Bind(c);
			if (c._fixedUpdate != null) _fixed.Add(c);
			if (c._update != null) _update.Add(c);
			if (c._lateUpdate != null) _late.Add(c);
		}

		// Brings go and its children in line with their active flags, in hierarchy and component order.
		internal static void Refresh(GameObject go)
		{
			if (go._destroyed) return;
			foreach (Component c in go._components.ToArray()) RefreshComponent(c);
			foreach (Transform child in go._transform._children.ToArray()) Refresh(child._go);
		}

		// Awake once when first active (not while a scene is being built), then OnEnable/OnDisable as the state changes.
		internal static void RefreshComponent(Component c)
		{
			if (c._destroyed || c._dying || !c._hasMessages && !(c is MonoBehaviour)) return;
			bool active = c._go.activeInHierarchy;
			if (active && !c._awoken)
			{
				if (_building > 0) return;
				c._awoken = true;
				Messages.Call(c._awake);
				if (c._destroyed || c._dying) return;
				active = c._go.activeInHierarchy;
			}
			bool live = active && c._awoken && c.IsEnabled;
			if (live && !c._live)
			{
				c._live = true;
				if (!c._started && c._hasMessages) _pendingStart.Add(c);
				Messages.Call(c._onEnable);
			}
			else if (!live && c._live)
			{
				c._live = false;
				Messages.Call(c._onDisable);
			}
			if (!active && c is MonoBehaviour mb) Coroutines.StopAll(mb);
		}

		// Runs a scene builder with waking deferred, then wakes every active object that is not awake yet.
		internal static void BuildScene(Action build)
		{
			_building++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				_building--;
			}
			if (_building > 0) return;
			foreach (GameObject go in _objects.ToArray())
				if ((object)go._transform._parent == null) Refresh(go);
		}
		#endregion

		#region Destroy
		internal static void QueueDestroy(Object obj, float t)
		{
			if (Object.IsNull(obj) || !CanDestroy(obj)) return;
			_destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.Due(t)));
		}

		static bool CanDestroy(Object obj)
		{
			if (!(obj is Transform)) return true;
			Debug.LogError("Destroying the transform component is not allowed: destroy the game object '" + obj.name + "' instead.");
			return false;
		}

		static void RunDestroys()
		{
			if (_destroyQueue.Count == 0) return;
			List<Object> due = new List<Object>();
			for (int i = 0; i < _destroyQueue.Count; i++)
			{
				if (_destroyQueue[i].Value > Time._time) continue;
				due.Add(_destroyQueue[i].Key);
				_destroyQueue.RemoveAt(i--);
			}
			foreach (Object obj in due) DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj) || obj._dying || !CanDestroy(obj)) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Component c) DestroyComponents(new List<Component> { c });
			else obj._destroyed = true;
		}

		// OnDisable for the live ones, then OnDestroy for the awoken ones, then they count as null; children go too.
		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			List<Component> comps = new List<Component>();
			foreach (GameObject g in tree)
			{
				g._dying = true;
				comps.AddRange(g._components);
			}
			DestroyComponents(comps);
			foreach (GameObject g in tree) g._destroyed = true;
			Transform t = go._transform;
			if ((object)t._parent != null) t._parent._children.Remove(t);
			t._parent = null;
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go._transform._children) Collect(child._go, tree);
		}

		static void DestroyComponents(List<Component> comps)
		{
			foreach (Component c in comps) c._dying = true;
			foreach (Component c in comps)
			{
				if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
				if (!c._live) continue;
				c._live = false;
				Messages.Call(c._onDisable);
			}
			foreach (Component c in comps)
				if (c._awoken) Messages.Call(c._onDestroy);
			foreach (Component c in comps)
			{
				c._destroyed = true;
				c._go._components.Remove(c);
			}
			_dirty = true;
		}

		// A non-additive level load: everything whose root is not marked DontDestroyOnLoad goes at once.
		internal static void DestroyScene()
		{
			foreach (GameObject go in _objects.ToArray())
				if (!go._destroyed && (object)go._transform._parent == null && !go._dontDestroy) DestroyNow(go);
		}
		#endregion
	}
}
