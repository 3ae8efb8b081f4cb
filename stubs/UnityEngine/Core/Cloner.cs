// Stand-in for Unity's Instantiate (Unity 4 behaviour): clones a hierarchy, copies component fields, remaps references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static readonly Assembly Stubs = typeof(Object).Assembly;

		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<Type, FieldInfo[]> _standInFields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component comp) source = comp._go;
			if ((object)source == null) return original.CloneAsset();

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<Component>();	// original, clone, original, clone...
			GameObject clone = CloneTree(source, null, map, pairs);
			clone.name = source.name + "(Clone)";
			Transform from = source._transform, to = clone._transform;
			to.localPosition = from.position;
			to.localRotation = from.rotation;
			to.localScale = from.localScale;

			var copying = new HashSet<object>(ReferenceEqualityComparer.Instance);
			for (int i = 0; i < pairs.Count; i += 2) CopyComponent(pairs[i], pairs[i + 1], map, copying);

			clone._activeSelf = source._activeSelf;
			EngineLoop.Refresh(clone);
			return original is GameObject ? clone : map[original];
		}

		// New objects and components (constructors run), left inactive at the root until the copy is complete.
		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject go = new GameObject(source.name);
			go._activeSelf = (object)parent == null ? false : source._activeSelf;
			go.layer = source.layer;
			go._tag = source._tag;
			Transform from = source._transform, to = go._transform;
			map[source] = go;
			map[from] = to;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if ((object)parent != null)
			{
				to._parent = parent;
				parent._children.Add(to);
			}
			foreach (Component c in source._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component made = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(made);
				map[c] = made;
				pairs.Add(c);
				pairs.Add(made);
			}
			foreach (Transform child in from._children) CloneTree(child._go, to, map, pairs);
			return go;
		}

		// Game scripts: the fields Unity serializes. Stand-in components: all their fields but the engine's bookkeeping.
		static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map, HashSet<object> copying)
		{
			Type type = from.GetType();
			if (type.Assembly != Stubs) Serial.CopyFields(from, to, type, map, copying);
			else
			{
				foreach (FieldInfo f in StandInFields(type))
					f.SetValue(to, CopyStandInValue(f.GetValue(from), map));
			}
			if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
		}

		static FieldInfo[] StandInFields(Type type)
		{
			if (_standInFields.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!Serial.NonSerialized(f) && !f.IsLiteral) list.Add(f);
			found = list.ToArray();
			_standInFields[type] = found;
			return found;
		}

		// Objects remapped, arrays, lists and dictionaries copied; anything else shared (mark runtime-only fields [NonSerialized]).
		static object CopyStandInValue(object value, Dictionary<Object, Object> map)
		{
			if (value is Object obj) return map.TryGetValue(obj, out Object clone) ? clone : obj;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				if (!array.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyStandInValue(copy.GetValue(i), map), i);
				return copy;
			}
			Type t = value?.GetType();
			if (t != null && t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				if (value is IList list)
				{
					IList copy = (IList)Activator.CreateInstance(t);
					foreach (object item in list) copy.Add(CopyStandInValue(item, map));
					return copy;
				}
				IDictionary dict = (IDictionary)value, dictCopy = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in dict) dictCopy[CopyStandInValue(e.Key, map)] = CopyStandInValue(e.Value, map);
				return dictCopy;
			}
			return value;
		}
	}
}
