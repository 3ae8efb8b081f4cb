/*
 * Plays a named one-shot sound, centrally panned, when a SoundManager is registered.
 */
using UnityEngine;

public class Play2DSound : MonoBehaviour 
{
	public void PlaySound(string soundName)
	{
		if(Facades<SoundManager>.Instance != null)
		{
			Facades<SoundManager>.Instance.Play2DOneShotSound(soundName, true);
		}
	}
}
