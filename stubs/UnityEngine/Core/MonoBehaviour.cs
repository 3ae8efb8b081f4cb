// Stand-in for Unity's MonoBehaviour (Unity 4 API): coroutines, print. The messages are found by EngineLoop/Messages.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> _coroutines;

		// Runs the first step at once, as Unity does.
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }

		public static void print(object message) { Debug.Log(message); }
	}
}
