// Stand-in for Unity's MonoBehaviour (Unity 4 API): coroutines, Invoke, print. The messages are found by EngineLoop/Messages.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> _coroutines;

		// Runs the first step at once, as Unity does.
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }

		public void StopCoroutine(IEnumerator routine)
		{
			if (_coroutines == null) return;
			foreach (Coroutine co in _coroutines.ToArray())
				if (co._routine == routine) Coroutines.Stop(co);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine._owner == this) Coroutines.Stop(routine);
		}

		public void StopAllCoroutines() { Coroutines.StopAll(this); }

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Invokes.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
		public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
