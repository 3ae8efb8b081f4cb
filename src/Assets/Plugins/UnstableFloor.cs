/*
 * A floor that gives way under the player. While _pCanDrop is true and the player's physics body
 * is grounded on this one, a random countdown runs; after it, the graphics shake for two seconds.
 * Then the physics body is disabled and the out clip plays. resetTime seconds after the shake
 * started, the in clip plays, and once it is done Reset restores everything so the cycle can
 * repeat.
 */
using UnityEngine;

public class UnstableFloor : MonoBehaviour
{
	private const float		_cShakeDuration              = 2.0f;
	private const float		_cShakeDelayMin              = 0.5f;
	/// <summary>
	/// The countdown is a random value in this range plus extraDelay, for example 0.9 + 1 = 1.9
	/// seconds after landing.
	/// </summary>
	private const float		_cShakeDelayMax              = 1.5f;

	public string[] soundsOnShakeStart;
	public string[] soundsOnBreakApart;
	public string[] soundsOnBringBackTogether;
	public string[] soundsOnBringBackTogetherDone;

	public float extraDelay;

	public AnimationClip	floorInAnimClip;
	public AnimationClip	floorOutAnimClip;
	public Animation		animationRef;

	float					_stepStartTime;
	
	public	float frequency = 42.0f;
	public	float magnitude = 0.06f;
	public	float resetTime = 5.0f;

	public MeshRenderer[]	graphics;
		
	Vector3[]				 _homePos;
	Quaternion[]			 _homeRotation;
	
	public	bool					_vibrate;
	int						_numGraphics;
	PhysicsBody				_physicsBody;	
	float					_shakeStartTime;	
	/// <summary>
	/// -1 means no countdown is running.
	/// </summary>
	float					_shakeDelay=-1;	
	bool					_isFalling;			// true after floor explodes
	bool					_playerIsOnVibratingPlatform;
	bool					_playerIsOnPlatform;
	bool					_canDrop = true;
	bool					_initialised;

	public bool _pPlayerIsOnVibratingPlatform
	{
		get
		{
			return _playerIsOnVibratingPlatform;
		}
	}

	public bool _pIsFalling
	{
		get
		{
			return _isFalling;
		}
	}

	public bool _pCanDrop
	{
		get
		{
			return _canDrop;
		}
		set
		{
			// Enabling drop clears the shake and fall state but leaves the graphics positions and
			// the physics body as they are; only Reset restores those.
			_canDrop = value;

			//---------------
			// Restore Floor
			//---------------
			if(_canDrop)
			{
				_stepStartTime=0.0f;
				_playerIsOnVibratingPlatform=false;
				_shakeDelay=-1.0f;	
				_vibrate=false;	
				_shakeStartTime=0.0f;	
				_isFalling=false;
			}	
		}			
	}

	
	/// <summary>
	/// Home poses must be captured before anything moves the graphics, because shaking and Reset
	/// both return to them. _initialised lets Reset ignore calls made before this runs.
	/// </summary>
	void Awake()
	{
		// store home positions
		_numGraphics=graphics.Length;
		_homePos=new Vector3[_numGraphics];
		_homeRotation = new Quaternion[_numGraphics];
		for(int i=0;i<_numGraphics;i++)
		{
			_homePos[i]=graphics[i].transform.position;
			_homeRotation[i]=graphics[i].transform.rotation;
		}
		_physicsBody = GetComponent<PhysicsBody>();
		_initialised=true;
	}
	
	
	// ------------------------------------------------------
	// Purpose: Reset the floor to its default state
	// ------------------------------------------------------
	public void Reset()
	{
		//------------------------------------------
		// Don't do anything if not fully initalised
		//------------------------------------------
		if(!_initialised)
			return;
		
		//-------------------------
		// Reset State
		//-------------------------
		_playerIsOnVibratingPlatform=false;
		_stepStartTime=0.0f;
		_shakeDelay=-1.0f;	
		_vibrate=false;	
		_shakeStartTime=0.0f;	
		_isFalling=false;
		
		//----------------------
		// Reset Mesh Components
		//----------------------
		for(int i=0;i<_numGraphics;i++)
		{
			// Graphics go back to the poses captured in Awake, and the physics body switched off
			// on breaking is turned back on below.
			graphics[i].transform.position=_homePos[i];
			graphics[i].transform.rotation=_homeRotation[i];
		}
		
		//----------------
		// Reset Collider
		//----------------
		_physicsBody.enabled = true;
	}


	public void PlaySoundFromList( string[] soundList, Vector3 soundPosition )
	{
		if(soundList != null && soundList.Length > 0 && Facades<SoundManager>.Instance != null)
		{
			int randomSelectIndex = Random.Range(0, soundList.Length);
			Facades<SoundManager>.Instance.Play3DOneShotSound( soundList[randomSelectIndex], soundPosition, false );	
		}
	}

	
	void Update ()
	{
		if(_physicsBody == null || Game.Instance == null || Game.Instance.player == null || animationRef == null)
			return;

		if(Game.Instance._pInActionSequence)
			return;
				
		if(graphics.Length == 0 )
			return;

		//----------------------------------------
		// Make Floor Vibrate
		//----------------------------------------
		if(_pCanDrop)
		{		
			if(Game.Instance.player._pPhysicsBody.Ground != null && Game.Instance.player._pPhysicsBody.Ground == _physicsBody)
			{
				_playerIsOnPlatform=true;
				// The countdown starts only on the first grounded frame; later frames keep the
				// same delay.
				if(_shakeDelay==-1)
				{
					_shakeDelay=Random.Range(_cShakeDelayMin,_cShakeDelayMax)+extraDelay;
					_stepStartTime=Game.Instance._pTime;
				}
					
				// -------------------------------------
				// Shake will now Begin!
				// -------------------------------------
				if(_vibrate == false && Game.Instance._pTime > _stepStartTime + _shakeDelay)
				{
					PlaySoundFromList( soundsOnShakeStart, this.transform.position );

					_vibrate=true;
					_shakeStartTime=Game.Instance._pTime;
				}
				
				// Set player as on vibrating platform
				if(_vibrate==true)
				{
					_playerIsOnVibratingPlatform=true;
				}				
			}
			else
			{
				_playerIsOnPlatform=false;
				_playerIsOnVibratingPlatform=false;
			}
		}
		
		// If the player steps off before shaking begins, the countdown is dropped and the next
		// landing draws a new delay. Once shaking has started, leaving does not stop it.
		if (!_vibrate && _shakeDelay != -1 && !_playerIsOnPlatform && !_pIsFalling)
		{
			//------------
			// Reset
			//------------
			_shakeDelay = -1;
			_stepStartTime = 0;
		}
				
		if(_vibrate && _pCanDrop)
		{
			for(int i=0;i<_numGraphics;i++)
			{
				// Each graphic swings along world x around its home position by sin(time ×
				// frequency) × magnitude. With 42 and 0.06 that is ±0.06 units, about 6.7 swings a
				// second.
				graphics[i].transform.position = _homePos[i] + Vector3.right *Mathf.Sin (Game.Instance._pTime * frequency) * magnitude;
			}
			
			// Floor Explodes!
			if(Game.Instance._pTime > _shakeStartTime+_cShakeDuration && _isFalling==false)
			{
				PlaySoundFromList( soundsOnBreakApart, this.transform.position );


				_isFalling=true;
				_vibrate=false;
				// Remove Collider
				_physicsBody.enabled = false;
				animationRef.clip = floorOutAnimClip;
				animationRef.Play();
					
			}
		}
		
		// Reset floor
		if(_isFalling)
		{

			// The restore is timed from the shake start, not from the break. With resetTime 5, the
			// floor stays down about 3 seconds after its 2-second shake, or longer while the out
			// clip still plays.
			if(Game.Instance._pTime >= _shakeStartTime+resetTime && !animationRef.isPlaying)
			{
				_vibrate=false;
				animationRef.clip = floorInAnimClip;
				animationRef.Play();

				PlaySoundFromList( soundsOnBringBackTogether, this.transform.position );
			}
			else if(Game.Instance._pTime >= _shakeStartTime+resetTime + animationRef.clip.length && animationRef.isPlaying)
			{

				// Reset clears _isFalling, which ends this branch until the floor breaks again.
				PlaySoundFromList( soundsOnBringBackTogetherDone, this.transform.position );
				
				Reset();
			}
		}				
	}//end update
}//end class
