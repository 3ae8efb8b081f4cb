// Stand-in for Unity's serialization rules (Unity 4 behaviour): which script fields the inspector keeps, their non-null defaults, their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serial
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		// The fields Unity serializes on a script or [Serializable] type (base classes included, stand-in bases excluded).
		internal static FieldInfo[] Fields(Type type)
		{
			if (_fields.TryGetValue(type, out FieldInfo[] found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != Cloner.Stubs; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsStatic || f.IsInitOnly || f.IsLiteral || NonSerialized(f)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (IsSerializable(f.FieldType, false)) list.Add(f);
				}
			}
			found = list.ToArray();
			_fields[type] = found;
			return found;
		}

		internal static bool NonSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

		static bool IsSerializable(Type t, bool element)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
			if (IsList(t)) return !element && IsSerializable(t.GetGenericArguments()[0], true);
			if (t.IsValueType && t.Assembly == Cloner.Stubs) return true;	// Vector3, Color, Rect...
			return IsSerializableClassOrStruct(t);
		}

		static bool IsSerializableClassOrStruct(Type t)
		{
			return !t.IsGenericType && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != Cloner.Stubs && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		// Null serialized fields become "", an empty array or list, or a new [Serializable] instance (recursively).
		internal static void FillDefaults(object target, Type type) { FillDefaults(target, type, new HashSet<Type>()); }

		static void FillDefaults(object target, Type type, HashSet<Type> path)
		{
			path.Add(type);
			foreach (FieldInfo f in Fields(type))
			{
				Type ft = f.FieldType;
				if (ft.IsValueType)
				{
					if (!IsSerializableClassOrStruct(ft) || path.Contains(ft)) continue;
					object boxed = f.GetValue(target);
					FillDefaults(boxed, ft, path);
					f.SetValue(target, boxed);
				}
				else if (f.GetValue(target) == null)
				{
					f.SetValue(target, NewDefault(ft, path));
				}
			}
			path.Remove(type);
		}

		static object NewDefault(Type t, HashSet<Type> path)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t)) return Activator.CreateInstance(t);
			// A type already being filled further up the path gets null here, which stops the
			// recursion at once; Unity instead keeps making nested instances down to a fixed depth
			// limit.
			if (!IsSerializableClassOrStruct(t) || path.Contains(t)) return null;
			object made = Create(t);
			FillDefaults(made, t, path);
			return made;
		}

		static object Create(Type t)
		{
			if (t.IsValueType || t.GetConstructor(Declared, Type.EmptyTypes) != null) return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}

		// A copy of a serialized value for a clone: arrays, lists and [Serializable] values are deep-copied,
		// references to Objects inside the cloned hierarchy are remapped, other Objects are kept.
		internal static object Copy(object value, Type t, Dictionary<Object, Object> map, HashSet<object> copying)
		{
			if (value is Object obj) return map.TryGetValue(obj, out Object clone) ? clone : obj;
			if (value == null) return typeof(Object).IsAssignableFrom(t) ? null : NewDefault(t, new HashSet<Type>());
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == Cloner.Stubs)) return value;
			if (value is Array array && t.IsArray)
			{
				Type et = t.GetElementType();
				Array copy = Array.CreateInstance(et, array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), et, map, copying), i);
				return copy;
			}
			if (IsList(t))
			{
				Type et = t.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(Copy(item, et, map, copying));
				return copy;
			}
			if (!copying.Add(value)) return null;	// a reference cycle
			object made = Create(t);
			CopyFields(value, made, t, map, copying);
			copying.Remove(value);
			return made;
		}

		internal static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, HashSet<object> copying)
		{
			foreach (FieldInfo f in Fields(type))
				f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, copying));
		}
	}
}
