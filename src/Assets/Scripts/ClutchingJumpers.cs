using UnityEngine;

[System.Serializable]
public class ClutchingJumpers
{
	public MeshRenderer[] clutchingMeshes;

	/// total number of clutcher meshes available on the player
	private int _numClutchers;

	/// how many clutchers are currently attached to player
	private int _currentClutcher = 0;
	private bool _shakingOff = false;
	private bool _startedShake = false;
	private float _shakeOffTime;

	/// these are locally calclualty local positions
	private Vector3[] _defaultLocalPositions;

	/// this is the world position for bugs - needs to be setup in start
	private Vector3[] _shakeOffStart;

	/// where should the bugs move to whilst detatching
	private Vector3[] _shakeOffEnd;

	/// ref to player
	private Player _playerRef;

	public int _pCurrentClutcher
	{
		get{
			return _currentClutcher;
		}
	}
	public bool _pHasClutchersAttached
	{
		get{
			return (_currentClutcher > 0)? true: false;
		}
	}

	public void Initialise(Player player)
	{
		_playerRef = player;

		_numClutchers = clutchingMeshes.Length;
		_defaultLocalPositions = new Vector3[_numClutchers];
		_shakeOffStart = new Vector3[_numClutchers];
		_shakeOffEnd = new Vector3[_numClutchers];

		for (int i = 0; i < _numClutchers; i++)
		{
			clutchingMeshes[i].enabled = false;  
			_defaultLocalPositions[i] = clutchingMeshes[i].transform.localPosition;
		}
	}

	public float GetClutchPercent()
	{
		// Guards against dividing by zero when no meshes are assigned; 3 of 4 gives 0.75.
		if(_numClutchers == 0)
			return 0.0f;
		else
			return (float) _currentClutcher / (float)_numClutchers;
	}

	/// add a clutcher mesh to the player
	/// parameters:
	/// mesh for the body of clutcher,
	/// returns:
	/// player death is whether this last clutcher was the final blow resulting in player death
	public bool AddClutcher(UnityEngine.Mesh mesh, string[] clutchSounds)
	{
		// Clutchers cannot attach mid shake-off, and this returns false, so it never counts as a
		// killing blow.
		if(_shakingOff)
			return false;

		bool playerDeath = false;

		if(_currentClutcher < _numClutchers)
		{
			// Play clutching sound
			if(clutchSounds != null && clutchSounds.Length > 0 && Facades<SoundManager>.Instance != null)
			{
				int index = Random.Range(0, clutchSounds.Length);
				Facades<SoundManager>.Instance.Play3DOneShotSound(clutchSounds[index], clutchingMeshes[_currentClutcher].transform.position, false);
			}

			clutchingMeshes[_currentClutcher].GetComponent<MeshFilter>().sharedMesh = mesh;
			clutchingMeshes[_currentClutcher].enabled = true;
			_currentClutcher++;
		}
		else
		{
			// Adding one when every slot is full is the killing blow and starts a damaging detach.
			playerDeath = true;
			DetachClutchers();
		}

		return playerDeath;
	}

	public void ShakeOffClutchers()
	{
		// A shake-off the player triggers does no damage.
		DetachClutchers(false);
	}

	/// this needs to be called in player's ethod -  provide global control not different levels
	public void UpdateShakeOff()
	{
		if(!_shakingOff)
			return;

		///not at the right point but we've been asked to shake so wait til that point
		if(_playerRef._pAnimController._pCurrentMove != AnimationController.MOVES.AM_SHAKEOFF && !_startedShake)
			return;

		// wait until we're at the right point of the anim
		if(_playerRef._pAnimController._pCurrentMove == AnimationController.MOVES.AM_SHAKEOFF && !_startedShake)
		{
			// starting at the correct time
			_startedShake = true;
			// The timer restarts here so the fly-off is timed from when the shake animation
			// begins, not from when the shake was requested.
			_shakeOffTime = Game.Instance._pTime;

			// set the detach positions
			StartDetachEffect();
		}

		// Progress runs over a fixed half second, so 0.25s after the shake starts gives delta 0.5,
		// halfway along the fly-off.
		float delta = (Game.Instance._pTime - _shakeOffTime) / 0.5f;

		if(delta < 1)
		{
			// move the bugs
			for (int i = 0; i < _numClutchers; i++)
			{
				clutchingMeshes[i].transform.position = Vector3.Lerp(_shakeOffStart[i], _shakeOffEnd[i], delta);
			}
		}
		else 
		{
			// done - hide the bugs & reset positions
			for (int i = 0; i < _numClutchers; i++)
			{
				clutchingMeshes[i].enabled = false;  
				// The lerp moved bugs in world space, so their stored local positions are restored
				// for the next attach.
				clutchingMeshes[i].transform.localPosition = _defaultLocalPositions[i];
			}

			// shaking complete
			_shakingOff = false;
		}
	}

	public void UpdateLightDirection(Vector4 dir)
	{
		for (int count = clutchingMeshes.Length, idx = 0; idx < count; ++idx)
		{
			clutchingMeshes[idx].sharedMaterial.SetVector("_LightDirection", -dir);
		}
	}

	/// set up the fly off positions for the clutchers
	private void StartDetachEffect()
	{
		// turn off wants
		_playerRef._pAnimController._pWantShakeOff = false;

		for (int i = 0; i < _numClutchers; i++) 
		{
			// copy the world space position
			_shakeOffStart[i] = clutchingMeshes[i].transform.position;

			// this is the flick off destination - basically perpendicular to player centre, normalized along up
			Vector3 disp = clutchingMeshes[i].renderer.bounds.center - _playerRef.transform.position;
			disp.Normalize();
			// Forcing y non-negative means a bug never flies downward, even if it sits below the
			// player's origin.
			disp.y = Mathf.Abs(disp.y);

			// Each bug travels 5 units along its normalised direction away from the player.
			_shakeOffEnd[i] = _shakeOffStart[i] + (disp * 5f);
		}
	}

	/// removes all clutchers off your back
	/// rendering turned off in update loop
	/// damage - does this call damage player? ie. caled for a successful shake off
	private void DetachClutchers(bool damagePlayer = true)
	{
		// want a shake off animation
		_playerRef._pAnimController._pWantShakeOff = true;
		_shakingOff = true;
		_shakeOffTime = Game.Instance._pTime;
		_startedShake = false;

		// The count drops to zero at once, but the meshes stay visible until UpdateShakeOff
		// finishes the fly-off.
		_currentClutcher = 0;

		// call damage
		if(damagePlayer)
		{
			Game.Instance.player.TakeDamage(1.0f, false, Game.Instance.player.transform.position, GameDefines.DAMAGE.CLUTCHER);

			// add in vfx
			Game.Instance.player.ShowHitVFX();
		}
	}					

}
