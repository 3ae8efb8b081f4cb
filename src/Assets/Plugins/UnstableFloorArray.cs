/*
 * Coordinates a set of unstable floors for the mech player. SetCanDrop switches all of them and
 * briefly adds one second to their shake delays. Update turns camera shake on while the player
 * stands on a vibrating floor, and LateUpdate resets every floor once after the player stops being
 * a mech.
 */
using UnityEngine;

public class UnstableFloorArray : MonoBehaviour
{
    private const float _cDelayDropTime = 1.5f;

	public UnstableFloor[]	floors;
	
	int		_numPlatforms;

	float	delayDropTime;

	bool	_canDrop;
	bool _needsResetIfMinifig;

	/// <summary>
	/// With no floors this is true.
	/// </summary>
	public bool _pIsSafe
	{
		get
		{
			for(int i=0; i<_numPlatforms;i++)
			{
				if(floors[i]._pIsFalling == true)
				{
					return false;
				}
			}
					
			return true;

		}
	}
	
	public void SetCanDrop( bool canDrop )
	{
        // The extra second lasts until Update clears it 1.5 seconds later, so a call at time 20
        // clears it at 21.5. Update only does this while the player is a mech.
        delayDropTime = Game.Instance._pTime + _cDelayDropTime;
		_canDrop = canDrop;
		
		for(int i=0; i<_numPlatforms;i++)
		{
			floors[i]._pCanDrop = canDrop;
			floors[i].extraDelay = 1;
		}
	}

	void Awake()
	{
		_numPlatforms=floors.Length;
	}

	void LateUpdate()
	{
		if(Game.Instance == null)
			return;
		
		if(Game.Instance.player == null)
			return;
		
		if(Game.Instance.player.isMech)
		{
			_needsResetIfMinifig = true;
		}
		else
		{
			if(_needsResetIfMinifig)
			{
				for(int i=0; i<_numPlatforms;i++)
				{
					floors[i].Reset();
				}
				
				_needsResetIfMinifig = false;
			}
		}
	}//end LateUpdate
	
	void Update()
	{
		if(Game.Instance == null)
			return;
		
		if(Game.Instance.player == null)
			return;
		
		// Returning here leaves the camera shake flag at whatever value it was last given.
		if(Game.Instance.player.isMech == false)
		{
			return;
		}
		if(delayDropTime != 0 && Game.Instance._pTime >= delayDropTime)
		{
			delayDropTime = 0;
			for(int i=0; i<_numPlatforms;i++)
			{
				floors[i].extraDelay = 0;
			}
		}
	
		if(_canDrop == true)
		{
			// Check a platform is vibrating so camera can shake
			for(int i=0; i<_numPlatforms;i++)
			{
				if(floors[i]._pPlayerIsOnVibratingPlatform)
				{
					Game.Instance.gameCamera._pCameraShake = true;
					return;
				}
			}
		}
		
		Game.Instance.gameCamera._pCameraShake = false;
	}//end update
}//end CLASS
