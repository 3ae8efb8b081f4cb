// Stand-in for Unity's message dispatch (Unity 4 behaviour): Awake/Update/... found by reflection once per type, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly string[] Names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
		static readonly Dictionary<Type, MethodInfo[]> _byType = new Dictionary<Type, MethodInfo[]>();
		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<(Type, string), MethodInfo[]> _oneArg = new Dictionary<(Type, string), MethodInfo[]>();

		// Gives the component its own delegates for the messages its type declares (looked up once per type).
		internal static void Bind(Component c)
		{
			Type type = c.GetType();
			if (!_byType.TryGetValue(type, out MethodInfo[] found))
			{
				found = new MethodInfo[Names.Length];
				for (int i = 0; i < Names.Length; i++)
				{
					MethodInfo m = FindMethod(type, Names[i], 0);
					// Only void methods are bound in this stub, so a Start that returns
					// IEnumerator is never called; Unity runs such a Start as a coroutine.
					if (m != null && m.ReturnType == typeof(void)) found[i] = m;
				}
				_byType[type] = found;
			}
			c._awake = Make(c, found[0]);
			c._onEnable = Make(c, found[1]);
			c._start = Make(c, found[2]);
			c._fixedUpdate = Make(c, found[3]);
			c._update = Make(c, found[4]);
			c._lateUpdate = Make(c, found[5]);
			c._onDisable = Make(c, found[6]);
			c._onDestroy = Make(c, found[7]);
			c._hasMessages = Array.Exists(found, m => m != null);
		}

		static Action Make(Component c, MethodInfo m) { return m == null ? null : (Action)m.CreateDelegate(typeof(Action), c); }

		// The first method of that name with that many parameters, from the most derived class down (any access).
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			var key = (type, name, parameters);
			if (_methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name == name && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters)
					{
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			_methods[key] = found;
			return found;
		}

		// Every one-parameter method of that name, most derived first.
		static MethodInfo[] OneArgMethods(Type type, string name)
		{
			if (_oneArg.TryGetValue((type, name), out MethodInfo[] found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Declared))
					if (m.Name == name && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length == 1) list.Add(m);
			found = list.ToArray();
			_oneArg[(type, name)] = found;
			return found;
		}

		// Calls a script method, logging what it throws as Unity does.
		internal static void Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		internal static void Call(Action message)
		{
			if (message == null) return;
			try
			{
				message();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// SendMessage: every MonoBehaviour of an active GameObject with a fitting method of that name.
		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			if (!go._destroyed && go.activeInHierarchy)
			{
				foreach (Component c in go._components.ToArray())
				{
					if (!(c is MonoBehaviour) || c._destroyed) continue;
					Type type = c.GetType();
					MethodInfo none = FindMethod(type, name, 0);
					MethodInfo[] ones = OneArgMethods(type, name);
					MethodInfo chosen = null;
					object arg = null;
					if (!hasValue)
					{
						chosen = none ?? (ones.Length > 0 ? ones[0] : null);
						if (chosen != null && chosen != none) arg = DefaultOf(chosen.GetParameters()[0].ParameterType);
					}
					else
					{
						foreach (MethodInfo m in ones)
						{
							if (Accepts(m.GetParameters()[0].ParameterType, value))
							{
								chosen = m;
								arg = value;
								break;
							}
						}
						if (chosen == null && ones.Length == 0) chosen = none;
					}
					if (chosen == null) continue;
					received = true;
					Invoke(chosen, c, chosen.GetParameters().Length == 0 ? null : new[] { arg });
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static bool Accepts(Type parameter, object value)
		{
			if (value == null) return !parameter.IsValueType || Nullable.GetUnderlyingType(parameter) != null;
			return parameter.IsInstanceOfType(value);
		}

		static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
	}
}
