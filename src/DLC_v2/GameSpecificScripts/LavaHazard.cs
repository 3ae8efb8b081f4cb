/*
 * A lava vent that shows tell particles and plays a sound, then plays a flow animation whose
 * middle portion can hurt the player. StartHazard begins the tell. Update starts the flow once the
 * particles and the animation have both stopped, and enables the physics body only while the
 * animation's normalized time lies between animCritSectionStart and animCritSectionEnd. A hit on a
 * Player-tagged body disables the body and sets _hitPlayer, which stops Update from enabling it
 * again until the next StartHazard.
 */
using UnityEngine;

public class LavaHazard : MonoBehaviour, PhysicsBody.IOwner
{
	const string _cPlayerTag = "Player";
	
	public float flowDuration = 1.0f;
	public Transform lavaFlowTransform;
	public Vector3 baseRotation = new Vector3(-180, 0, 0);

	public float animCritSectionStart = 0.25f;
	public float animCritSectionEnd = 0.75f;

	public string[] lavaTellSounds;
	public string[] lavaEruptSounds;
	
	bool _isTelling;

	PhysicsBody _physicsBody;

	public ParticleSystem tellParticles;
	public Animation flowAnim;

	bool _hitPlayer;

	public bool test = false;


	AnimationState _animStateRef;

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
	}

	void Awake()
	{
		lavaFlowTransform.rotation = Quaternion.Euler(baseRotation);
		
		_physicsBody = GetComponent<PhysicsBody>();
		
		if( _physicsBody != null )
		{
			_physicsBody.Owner = this;
		}

		_physicsBody.enabled = false;
	}


	public void StartHazard()
	{
		tellParticles.Play();
		
		_isTelling = true;

		// The body stays off through the tell, and clearing _hitPlayer lets the next flow hurt
		// again.
		_physicsBody.enabled = false;

		_hitPlayer = false;
		
		PlaySoundFromList(lavaTellSounds, transform.position);
	}
	
	// Update is called once per frame
	void Update () 
	{
		//DEBUG TEST
		if(test == true) 
		{
			// Cleared first, so ticking test in the inspector fires StartHazard only once.
			test = false;
			StartHazard();
		}
		

		if(_isTelling == true) 
		{
			if(tellParticles.isPlaying == false && flowAnim.isPlaying == false) 
			{
				_isTelling = false;
				flowAnim.Play();
				PlaySoundFromList(lavaEruptSounds, transform.position);
			}
		}
		
		//Handle critical timing for player collision
		if(flowAnim.isPlaying == true && _hitPlayer == false) 
		{
			if(_animStateRef == null )
			{
				// The state is looked up once by the clip's name and cached for later frames.
				_animStateRef = flowAnim[flowAnim.clip.name];
			}
			
			float currentAnimTime = _animStateRef.normalizedTime;

			// With the defaults, a normalized time of 0.5 enables the body, while 0.8 or 0.1
			// disables it.
			if(currentAnimTime >= animCritSectionStart && currentAnimTime <= animCritSectionEnd) 
			{
				_physicsBody.enabled = true;
			}
			else
			{
				_physicsBody.enabled = false;
			}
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
		if( otherBody.CompareTag( _cPlayerTag ) )
		{
			Player player = otherBody.GetComponent<Player>();

			if(player != null) 
			{
				player.TakeDamage(1.0f, false, Game.Instance.player.transform.position, GameDefines.DAMAGE.ENVIRONMENTAL);
				player.ShowHitVFX();
			}
			
			// Disabling the body here and setting _hitPlayer keep one flow from hurting twice.
			_physicsBody.enabled = false;
			_hitPlayer = true;
		}
		
		return false;
	}
	
	public void PlaySoundFromList(string[] soundList, Vector3 soundPosition ) 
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
