using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

// An inspector list of receivers, each told a message (with an optional argument) when the sender fires.
[Serializable]
public class SignalSender
{
	public bool onlyOnce;
	public ReceiverItem[] receivers;

	private bool _hasFired;

	public void SendSignals(Object sender)
	{
		if (onlyOnce && _hasFired)
		{
			return;
		}
		_hasFired = true;

		if (receivers == null)
		{
			return;
		}

		foreach (ReceiverItem item in receivers)
		{
			if (item != null)
			{
				item.Send(sender);
			}
		}
	}
}

// One receiver of a SignalSender: receiver.SendMessage(action[, argument]) after delay seconds.
[Serializable]
public class ReceiverItem
{
	public enum ArgType
	{
		None,
		String,		// arg, a string (button indexes, upgrade pips, cheats)
		Sender		// the object that sent the signal (the pressed GUIEd_Object)
	}

	public GameObject receiver;
	public string action = "OnSignal";
	public float delay;
	public bool requireReceiver;	// log an error when nothing on the receiver takes the message
	public ArgType argType;
	public string arg;		// kept as text: a cloned button keeps it

	public ReceiverItem(GameObject receiver, string action)
	{
		this.receiver = receiver;
		this.action = action;
	}

	public ReceiverItem(GameObject receiver, string action, float delay, bool requireReceiver, ArgType argType, object arg)
	{
		this.receiver = receiver;
		this.action = action;
		this.delay = delay;
		this.requireReceiver = requireReceiver;
		this.argType = argType;
		this.arg = arg != null ? arg.ToString() : null;
	}

	public void Send(Object sender)
	{
		if (delay > 0f)
		{
			MonoBehaviour host = sender as MonoBehaviour;
			if (host != null && host.gameObject.activeInHierarchy)
			{
				host.StartCoroutine(SendAfterDelay(sender));
				return;
			}
			Debug.LogWarning("ReceiverItem: [" + action + "] can't wait " + delay + "s without an active sender, sent now");
		}
		Deliver(sender);
	}

	private IEnumerator SendAfterDelay(Object sender)
	{
		yield return new WaitForSeconds(delay);
		Deliver(sender);
	}

	private void Deliver(Object sender)
	{
		if (receiver == null)
		{
			return;
		}

		string message = string.IsNullOrEmpty(action) ? "OnSignal" : action;
		SendMessageOptions options = requireReceiver ? SendMessageOptions.RequireReceiver : SendMessageOptions.DontRequireReceiver;
		switch (argType)
		{
			case ArgType.String:
				receiver.SendMessage(message, arg, options);
				break;
			case ArgType.Sender:
				receiver.SendMessage(message, sender, options);
				break;
			default:
				receiver.SendMessage(message, options);
				break;
		}
	}
}
