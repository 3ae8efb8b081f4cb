using System;
using System.Collections;
using UnityEngine;

// A persistent object that runs deferred work for plain code (the HUD's queued tutorial messages).
public class SpecialGlobalPersistantMono : MonoBehaviour
{
	private static SpecialGlobalPersistantMono _instance;

	public static SpecialGlobalPersistantMono _pInstance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	// An action sequence that starts this frame is running by the next one; the HUD's message then waits for it to end.
	public void WaitFrameForActionSequencetoStartIfItsGoingTo(Action onComplete)
	{
		StartCoroutine(ShowTutorialMessageNextFrame(onComplete));
	}

	private IEnumerator ShowTutorialMessageNextFrame(Action onComplete)
	{
		yield return null;

		if (HUD.Instance != null)
		{
			HUD.Instance.doTutorialMessage(onComplete);
		}
	}
}
