// Stand-in for Unity's Component and Behaviour (Unity 4 API): the link to the GameObject, GetComponent family, enabled.
using System;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject _go;

		// engine bookkeeping (see EngineLoop)
		internal bool _awoken, _live, _started, _hasMessages;
		internal Action _awake, _onEnable, _start, _fixedUpdate, _update, _lateUpdate, _onDisable, _onDestroy;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go._transform; } }

		internal override string GetName() { return (object)_go != null ? _go.name : base.GetName(); }
		internal override void SetName(string value) { if ((object)_go != null) _go.name = value; else base.SetName(value); }

		// Behaviour overrides this; other components are always enabled.
		internal virtual bool IsEnabled { get { return true; } }

		public string tag
		{
			get { return _go.tag; }
			set { _go.tag = value; }
		}

		public bool CompareTag(string tag) { return _go.CompareTag(tag); }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { _go.SendMessage(methodName); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		// true→false calls OnDisable and false→true OnEnable (and Start later) while the object is active.
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if ((object)_go != null) EngineLoop.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && (object)_go != null && _go.activeInHierarchy; } }

		internal override bool IsEnabled { get { return _enabled; } }
	}
}
