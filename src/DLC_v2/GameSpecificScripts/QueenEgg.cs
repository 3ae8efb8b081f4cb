/*
 * An egg that spawns enemies in bursts for a Behaviour_Queen, then blinks and returns to the
 * object pool. OnEnable sets the timers. Update does nothing until _pQueenBehaviourRef is set; it
 * then spawns up to spawnAmount units per burst, each eggSpawnTimer apart, waits burstDelay
 * between bursts, and keeps to the queen's maxJumpersFromEggs cap. Each unit is picked by weight,
 * moved into the player's physics world and sent jumping. The egg is removed destroyDelay seconds
 * after it is enabled, or whenever player.isMech is false.
 */
using UnityEngine;
using Pooling;
using Spawning;

public class QueenEgg : MonoBehaviour, PhysicsBody.IOwner
{
	const string _cIsSpawning = "IsSpawning";
	const string _cPlayer = "Player";
	const string _cEnemy = "Enemy";
	
	public Transform spawnLoc;
	public SkinnedMeshRenderer skinnedMeshRenderer;
	
	public string[] soundsOnHitGround;
	
	public float eggSpawnTimer = 0.25f;	
	public float initialSpawnDelay = 1.0f;
	public float destroyDelay = 30.0f;
	public int spawnAmount = 3;
	public float burstDelay = 5.0f;
	
	public string[] enemiesToSpawn;
	public float[] weights;

	protected Animator _animator;

	int eggSpawns;
	float _eggSpawnTime;
	float _spawnEnd;
	
	float _weightSum;

	float _nextBurst;

	bool _hitGround;

	PhysicsBody _physicsBody;

	Behaviour_Queen _queenBehaviourRef;

	public Behaviour_Queen _pQueenBehaviourRef
	{
		get
		{
			return _queenBehaviourRef;
		}
		set
		{
			_queenBehaviourRef = value;
		}
	}
	
	public bool _pIsSpawning
	{
		get { return _animator.GetBool(_cIsSpawning); }
		set { _animator.SetBool(_cIsSpawning, value); }
	}
	
	void Awake()
	{
		_physicsBody = GetComponent<PhysicsBody>();
		
		if( _physicsBody != null )
		{
			_physicsBody.Owner = this;
		}

		// weights must have at least as many entries as enemiesToSpawn, since
		// GetRandomWeightedIndex reads weights by the same index.
		_weightSum = 0f;
		for( int i = 0; i < weights.Length; i++ )
		{
			_weightSum += weights[i];
		}
	}
	
	// Use this for initialization
	void OnEnable()
	{	
		// Setting _nextBurst to now means the first burst is not held back. The first unit comes
		// after eggSpawnTimer plus initialSpawnDelay, which is 1.25 s with the defaults.
		_nextBurst = Game.Instance._pTime;
		
		_eggSpawnTime = Game.Instance._pTime + eggSpawnTimer + initialSpawnDelay;
		_animator = GetComponentInChildren<Animator>();	
		
		_spawnEnd = Game.Instance._pTime + destroyDelay;
		
		_hitGround = false;
		
		eggSpawns = 0;

		skinnedMeshRenderer.enabled = true;
	}
	
	void OnDisable()
	{
	}

	int GetRandomWeightedIndex()
	{
		// Adds weights to a running total until it reaches the roll. For example, weights {1,3}
		// sum to 4, and a roll of 2.5 passes 1 and stops at 4, giving index 1. Falls back to 0 if
		// no entry matches.
		float randomWeight = Random.Range(0f, _weightSum);
		int numElements = enemiesToSpawn.Length;
		float curSum = 0f;
		
		for( int i = 0; i < numElements; i++ )
		{
			curSum += weights[i];
			if( curSum >= randomWeight )
				return i;
		}
		
		return 0;
	}

	void SpawnUnit()
	{		
		Vector3 spawnPosition = this.spawnLoc.position;
		int randomIndex = GetRandomWeightedIndex();
		string unitToSpawn = enemiesToSpawn[randomIndex];
		// Low fidelity uses the pool entry whose name has a _LOW suffix.
		if( Facades<FidelityManager>.Instance != null && Facades<FidelityManager>.Instance.fidelity == Fidelity.Low )
		{
			unitToSpawn += "_LOW";
		}
		
		GameObject spawnedUnit = ObjectPool.Instantiate(unitToSpawn, spawnPosition, this.gameObject.transform.rotation);

		if ( spawnedUnit != null )
		{
			PhysicsBody body = spawnedUnit.GetComponent<PhysicsBody>();
			// Moved out of any world it was in and into the player's, then placed at the spawn
			// point.
			if ( body.IsAddedToPhysicsWorld )
			{
				body.PhysicsWorldRef.RemoveBody( body, true );
			}
			Game.Instance.player._pPhysicsBody.PhysicsWorldRef.AddBody( body );
			
			body.ScenePosition = spawnPosition;

 
			SpawnedElement spawnedElement = spawnedUnit.GetComponent<SpawnedElement>();

			if(spawnedElement == null)
			{
				spawnedElement = spawnedUnit.AddComponent<SpawnedElement>();
			}

			if(spawnedElement != null)
			{
				spawnedElement.externalSpawner = _pQueenBehaviourRef;
				spawnedElement.controller = null;	// a pooled unit a spawner sent before is the Queen's now
			}
			
			BehaviourBase newBehaviour = spawnedUnit.GetComponent<BehaviourBase>();
			
			if(newBehaviour != null)
			{
				newBehaviour.Initialise();
			}
			
			
			// The target is up to one unit left or right of the spawn point; the second argument
			// is the target height plus 0.5.
			Vector3 jumpTarget = spawnPosition + new Vector3(Random.Range(-1f, 1f), 0, 0);
			Enemy enemy = spawnedUnit.GetComponent<Enemy>();
			enemy._pSpawnLoc = spawnPosition;
			enemy.StartJump( jumpTarget, jumpTarget.y + 0.5f, 0 );
			// Counts against maxJumpersFromEggs, which the spawn check in Update reads.
			_pQueenBehaviourRef._pNumJumpersSpawned++;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if( Game.Instance._pPaused || Game.Instance._pGameWon )
			return;

		if(_pQueenBehaviourRef == null )
			return;

		if(Game.Instance.player.isMech == false) 
		{
			ObjectPool.DestroyObject(this.gameObject);
			return;
		}

		// The last three seconds before _spawnEnd are spent blinking, and then the egg returns to
		// the pool.
		if(Game.Instance._pTime >= _spawnEnd - 3) 
		{
			destroyFlashing();
		
			if(Game.Instance._pTime >= _spawnEnd) 
			{
				ObjectPool.DestroyObject(this.gameObject);
				return;
			}
		}
		
		//Update every frame to minize time waiting to spawn eggs.
		if( Game.Instance._pTime < _nextBurst)
		{
			// Resetting the count during the wait lets the next burst spawn spawnAmount units
			// again. The ground-hit sound below is checked only outside this wait.
			eggSpawns = 0;
			return;
		}
		
		if(_hitGround == false && _physicsBody != null &&  _physicsBody.IsOnGround ) 
		{
			_hitGround = true;
			PlaySoundFromList(soundsOnHitGround, transform.position);
		}

		if(Game.Instance._pTime > _eggSpawnTime && eggSpawns < spawnAmount && _pQueenBehaviourRef._pNumJumpersSpawned < _pQueenBehaviourRef.maxJumpersFromEggs)
		{
			_eggSpawnTime = Game.Instance._pTime + eggSpawnTimer;
			_pIsSpawning = true;
			SpawnUnit();
			eggSpawns++;

			if(eggSpawns == spawnAmount) 
			{
				_nextBurst = Game.Instance._pTime + burstDelay;
				_pIsSpawning = false;
			}
			else 
			{
				_pIsSpawning = true;
			}
		}
	}
	
	void destroyFlashing() 
	{
		// Same blink as the crystal landing: t covers the last three seconds, and 2t³ times ten
		// gives 20 phase changes, visible on even ones.
		float t = (Game.Instance._pTime - (_spawnEnd - 3.0f)) / 3.0f;

		if(t < 1) 
		{
			t *= t*t * 2.0f;
			int blinkPhase = Mathf.FloorToInt((t * 10) % 2);
			skinnedMeshRenderer.enabled = blinkPhase == 0;
		}
		else if(skinnedMeshRenderer.enabled == true) 
		{
			skinnedMeshRenderer.enabled = false;
		}
	}

	#region IOwner members

	#region ISurface members
	public Vector2 GetSurfaceVelocity( Vector2 surfaceNormal )
	{
		return Vector2.zero;
	}

	public float GetSurfaceFriction( Vector2 surfaceNormal )
	{
		return 0f;
	}

	public float GetSurfaceRestitution( Vector2 surfaceNormal )
	{
		return 0f;
	}
	#endregion

	#region IBody members
	// Return true to compute collision or false to skip. Use otherBody.Owner to query the owner
	public bool OnCollisionWith( PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result )
	{
		return true;
	}
	#endregion

	public void OnHitWorldFloor()
	{
	}
	#endregion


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
