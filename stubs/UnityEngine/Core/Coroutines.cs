// Stand-in for Unity's coroutine machinery (Unity 4 API): yield instructions, Coroutine, AsyncOperation, the scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;	// scaled game time
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal bool _done;
		internal Coroutine _waiter;	// resumed when this one ends
		internal int _frame;		// frame of the last yield
		internal double _until;		// WaitForSeconds
		internal AsyncOperation _op;

		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	// Resumes coroutines: after Update (null, WaitForSeconds, AsyncOperation) and at the end of the frame (WaitForEndOfFrame).
	internal static class Coroutines
	{
		static List<Coroutine> _afterUpdate = new List<Coroutine>(), _afterUpdateSpare = new List<Coroutine>();
		static List<Coroutine> _endOfFrame = new List<Coroutine>(), _endOfFrameSpare = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started: the routine is null.");
				return null;
			}
			if (!owner._go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { _owner = owner, _routine = routine };
			if (owner._coroutines == null) owner._coroutines = new List<Coroutine>();
			owner._coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(Coroutine co)
		{
			co._done = true;
			co._owner._coroutines?.Remove(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			if (owner._coroutines == null) return;
			foreach (Coroutine co in owner._coroutines) co._done = true;
			owner._coroutines.Clear();
		}

		// Runs the routine to its next yield and files it by what it waits for.
		static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co._routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co._done) return;
			if (!more)
			{
				Stop(co);
				Coroutine waiter = co._waiter;
				co._waiter = null;
				if (waiter != null && !waiter._done) Step(waiter);
				return;
			}
			object yielded = co._routine.Current;
			co._frame = Time.frameCount;
			co._op = null;
			co._until = 0;
			if (yielded is WaitForEndOfFrame)
			{
				_endOfFrame.Add(co);
				return;
			}
			if (yielded is IEnumerator nested) yielded = Start(co._owner, nested);
			if (yielded is Coroutine child && !child._done)
			{
				child._waiter = co;
				return;
			}
			if (yielded is WaitForSeconds wait) co._until = Time.Due(wait._seconds);
			co._op = yielded as AsyncOperation;
			_afterUpdate.Add(co);
		}

		internal static void ResumeAfterUpdate()
		{
			List<Coroutine> batch = _afterUpdate;
			_afterUpdate = _afterUpdateSpare;
			foreach (Coroutine co in batch)
			{
				if (co._done) continue;
				bool ready = co._frame < Time.frameCount && Time._time >= co._until && (co._op == null || co._op.isDone);
				if (ready) Step(co);
				else _afterUpdate.Add(co);
			}
			batch.Clear();
			_afterUpdateSpare = batch;
		}

		internal static void ResumeEndOfFrame()
		{
			List<Coroutine> batch = _endOfFrame;
			_endOfFrame = _endOfFrameSpare;
			foreach (Coroutine co in batch)
				if (!co._done) Step(co);
			batch.Clear();
			_endOfFrameSpare = batch;
		}
	}
}
