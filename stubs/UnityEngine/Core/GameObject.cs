// Stand-in for Unity's GameObject (Unity 4 API): active flags, layer, tag, components in order, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class GameObject : Object
	{
		internal Transform _transform;
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroy;
		internal string _tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			EngineLoop._objects.Add(this);
			_transform = new Transform();
			Attach(_transform);
		}

		public Transform transform { get { return _transform; } }
		/// <summary>
		/// Any value is kept in this stub; Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get { return _tag; }
			// Any string is taken in this stub; Unity throws when the tag is not defined in the
			// tag manager.
			set { _tag = value; }
		}

		/// <summary>
		/// An undefined tag simply compares unequal here; Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return _tag == tag; }

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; (object)t != null; t = t._parent)
					if (!t._go._activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			_activeSelf = value;
			EngineLoop.Refresh(this);
		}

		// Adds the component to the list (and to the engine's registries) without waking it.
		internal void Attach(Component c)
		{
			c._go = this;
			_components.Add(c);
			EngineLoop.Register(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (_destroyed) return null;
			if (type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + ".");
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			if (type.Assembly != Cloner.Stubs) Serial.FillDefaults(c, type);
			Attach(c);
			EngineLoop.RefreshComponent(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (c is T t) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in _components)
				if (c is T t) result.Add(t);
			return result.ToArray();
		}

		// Depth first, this object first; only active objects.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in _transform._children)
			{
				found = child._go.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> result = new List<T>();
			CollectInChildren(result, includeInactive);
			return result.ToArray();
		}

		void CollectInChildren<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in _components)
				if (c is T t) result.Add(t);
			foreach (Transform child in _transform._children)
				child._go.CollectInChildren(result, includeInactive);
		}

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
	}
}
