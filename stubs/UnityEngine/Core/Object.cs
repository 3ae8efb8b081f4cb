// Stand-in for Unity's Object (Unity 4 API): names, instance ids, Destroy, Instantiate, Find; a destroyed object equals null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		static int _nextId;

		int _id = ++_nextId;
		string _name = "";
		internal bool _destroyed;	// counts as null from now on
		internal bool _dying;		// being destroyed (OnDisable/OnDestroy running)

		/// <summary>
		/// Unity throws when the name of a destroyed object is read or set; this stub still reads
		/// and writes it.
		/// </summary>
		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		public int GetInstanceID() { return _id; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if ((object)o == null && other != null) return false;
			return this == o;
		}

		public override int GetHashCode() { return _id; }

		internal static bool IsNull(Object o) { return (object)o == null || o._destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		// At the end of the frame, or t seconds of game time later.
		public static void Destroy(Object obj, float t = 0f) { EngineLoop.QueueDestroy(obj, t); }

		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

		// Marks the object's root GameObject: a non-additive level load keeps it.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component c) go = c._go;
			if (IsNull(go)) return;
			go._transform.root._go._dontDestroy = true;
		}

		// Components on active GameObjects, in creation order.
		public static Object FindObjectOfType(Type type)
		{
			// Unity promises no order for the objects it finds; creation order holds only in this
			// stub.
			Object[] found = Find(type, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] found = Find(typeof(T), false);
			T[] result = new T[found.Length];
			Array.Copy(found, result, found.Length);
			return result;
		}

		static Object[] Find(Type type, bool first)
		{
			List<Object> result = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				foreach (GameObject go in EngineLoop._objects)
				{
					if (!go._destroyed && go.activeInHierarchy) result.Add(go);
					if (first && result.Count > 0) break;
				}
				return result.ToArray();
			}
			foreach (Component c in EngineLoop._components)
			{
				if (!c._destroyed && type.IsInstanceOfType(c) && c._go.activeInHierarchy) result.Add(c);
				if (first && result.Count > 0) break;
			}
			return result.ToArray();
		}

		// Clones a GameObject or Component with its whole hierarchy (see Cloner); returns the same kind.
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }

		// A plain copy for assets (materials, meshes...) given to Instantiate.
		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy._id = ++_nextId;
			copy._name = _name + "(Clone)";
			return copy;
		}
	}
}
