/*
 * A crystal that, once BeginDrop is called, shakes sideways in place, falls four units with
 * accelerating motion, blinks for three seconds and then hides. Update moves through these phases
 * using _isDropping, _vibrate and _hasDropped, all timed against Game.Instance._pTime, and plays a
 * random sound from a list at each phase change. While it is dropping and has not landed, touching
 * a Player-tagged body damages the game's player once. Reset puts it back at the position recorded
 * in Start and shows it again.
 */
using UnityEngine;


public class DropCrystal : MonoBehaviour, PhysicsBody.IOwner
{	
	const float _dropSpeed = 0.25f;
	const float _dropDelay = 1.0f;
	public const string _cPlayerTag = "Player";
	
	public int orderID;

	public string[] crystalShakeSounds;
	public string[] crystalFallSounds;
	public string[] crystalLandSounds;
	
	public MeshRenderer graphic;
	
	bool _vibrate;
	Vector3 _homePos;
	Vector3 _dropPos;
	float _dropStartTime;
	float _landStartTime;
	bool _isDropping;
	bool _hasDropped;

	PhysicsBody _physicsBody;
	
	bool _hasDamagedPlayer;

	public float frequency = 42;
	public float magnitude = 0.06f;
    public float _flashDuration = 2;

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
	}

	public bool _pIsDropping { get { return _isDropping; } }
	public bool _pHasDropped { get { return _hasDropped; } }

	void Awake()
	{
		_physicsBody = GetComponent<PhysicsBody>();
		
		if( _physicsBody != null )
		{
			_physicsBody.Owner = this;
		}

	}

	public void Reset()
	{
		_hasDamagedPlayer = false;
		_hasDropped = false;
		_isDropping = false;
		_vibrate = false;
		transform.position = _homePos;
		graphic.enabled = true;
	}
	
	// Use this for initialization
	void Start () 
	{		
		_homePos = transform.position;
		_dropPos = transform.position + Vector3.down * 4.0f;
	}

// Update is called once per frame
void Update ()
	{
		if(_isDropping == true) 
		{
			if(_hasDropped == true) 
			{
				// Landing blink: t runs from 0 to 1 over three seconds, and 2t³ then runs from 0
				// to 2. Times ten, that gives 20 phase changes that bunch toward the end, and the
				// crystal is visible on even phases.
				float t = (Game.Instance._pTime - _landStartTime) / 3.0f;


				if(t < 1) 
				{
					t *= t*t * 2.0f;
					int blinkPhase = Mathf.FloorToInt((t * 10) % 2);
					
					graphic.enabled = (blinkPhase == 0);
				}
				else if(graphic.enabled == true) 
				{
					graphic.enabled = false;
				}
			}
			else 
			{
				// Shakes around _homePos with amplitude magnitude; with the defaults the offset
				// swings ±0.06 units at 42 radians per second.
				if(_vibrate) 
				{
					transform.position = _homePos + Vector3.right * Mathf.Sin(Game.Instance._pTime * frequency) * magnitude;
				}
				
				if(Game.Instance._pTime >= _dropStartTime) 
				{
					// _vibrate is still true only on the first frame past _dropStartTime, so the
					// fall sound plays once.
					if(_vibrate == true) 
					{
						PlaySoundFromList(crystalFallSounds, transform.position);
					}
					
					_vibrate = false;
					float t = (Game.Instance._pTime - _dropStartTime) / _dropSpeed;
					// Cubic easing over _dropSpeed seconds: at half the time (0.125 s) it has gone
					// 0.125 of the way, half a unit below home. Lerp clamps t past 1.
					transform.position = Vector3.Lerp(_homePos, _dropPos, t * t * t);				
					
					if(t >= 1) 
					{
						_landStartTime = Game.Instance._pTime;
						
						if(_hasDropped == false) 
						{
							PlaySoundFromList(crystalLandSounds, transform.position);
						}
						_hasDropped = true;
					}
				}
			}
		}
	}
	
	public void BeginDrop(float additionalDelay = 0) 
	{
		// Repeated calls are ignored until Reset clears _isDropping, so the start time and shake
		// sound are set only once.
		if(_isDropping == false) 
		{
			_isDropping = true;
			_vibrate = true;
			_dropStartTime = Game.Instance._pTime + _dropDelay + additionalDelay;
		
			PlaySoundFromList(crystalShakeSounds, transform.position);
		}
	}
	
	public float GetSurfaceFriction( Vector2 surfaceNormal )
	{
		return 0f;
	}

	public float GetSurfaceRestitution( Vector2 surfaceNormal )
	{
		return 0f;
	}


	public Vector2 GetSurfaceVelocity( Vector2 surfaceNormal )
	{
		return Vector2.zero;
	}


	public bool OnCollisionWith( PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result )
	{
		// The damage window runs from BeginDrop, shaking included, until landing, with at most one
		// hit until Reset.
		if(_isDropping == false) 
		{
			return false;
		}
		
		if(_hasDamagedPlayer == true) 
		{
			return false;
		}
		
		if(_hasDropped == true) 
		{
			return false;
		}
		
		if( otherBody.tag == _cPlayerTag && Game.Instance != null ) 
		{
			_hasDamagedPlayer = true;
			
			Game.Instance.player.TakeDamage(1.0f, false, Game.Instance.player.transform.position, GameDefines.DAMAGE.ENVIRONMENTAL);
			Game.Instance.player.ShowHitVFX();
		}
		
		return false;
	}
	
	protected void PlaySoundFromList(string[] soundList, Vector3 soundPosition ) 
	{		
		if(soundList == null || soundList.Length == 0) 
			return;
		
		if(Facades<SoundManager>.Instance != null ) 
		{
			int randomIndex = Random.Range(0, soundList.Length);
			Facades<SoundManager>.Instance.Play3DOneShotSound(soundList[randomIndex], soundPosition);
		}
	}	
}
