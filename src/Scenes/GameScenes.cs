using System;
using System.Reflection;

namespace Scenes
{
	// Every scene builder of the program: each static class of this namespace with a public static Register()
	// registers its scenes with Application.RegisterLevel. The host calls RegisterAll, then loads "Init".
	public static class GameScenes
	{
		public static void RegisterAll()
		{
			Type[] types = typeof(GameScenes).Assembly.GetTypes();
			Array.Sort(types, (a, b) => string.CompareOrdinal(a.FullName, b.FullName));

			foreach (Type type in types)
			{
				if (type.Namespace != "Scenes" || !type.IsAbstract || !type.IsSealed || type == typeof(GameScenes))
				{
					continue;
				}

				MethodInfo register = type.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
				if (register != null)
				{
					register.Invoke(null, null);
				}
			}
		}
	}
}
