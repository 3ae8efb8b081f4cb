/*
 * A short pooled pickup effect. On enable it plays an optional 3D sound and records the time. Each
 * LateUpdate it turns to face opposite the game camera's forward, and after one second it returns
 * to the pool.
 */
using UnityEngine;
using Pooling;

public class PickedUpFX : MonoBehaviour 
{
	const float _cDuration = 1.0f;
	public string pickupSFXName = string.Empty;
	float _startTime = 0;

	void OnEnable()
	{		
		if( pickupSFXName != string.Empty && Facades<SoundManager>.Instance != null )
		{
			Facades<SoundManager>.Instance.Play3DOneShotSound(pickupSFXName, transform.position);
		}

		_startTime = Game.Instance._pTime;
	}

	
	// Update is called once per frame
	void LateUpdate()
	{
		transform.forward = -Game.Instance.gameCamera._pCamera.transform.forward;

		if(Game.Instance._pTime > _startTime + _cDuration) 
		{
			ObjectPool.DestroyObject(this.gameObject);
		}
	}
}
