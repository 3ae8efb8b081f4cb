/*
 * Runs one enemy: it keeps a static registry of enabled enemies, mirrors gameplay state into
 * Animator parameters, and reacts to physics callbacks from its PhysicsBody as that body's IOwner.
 * Awake links the body and initialises once. OnEnable, which also runs when a pooled object is
 * reused, resets velocity, squish state and health. For bosses it restores health stored on Game
 * and GameFlow. Each Update either freezes while paused or won, or runs hit effects, kickback and
 * then either the death update or threat, depth, animation and knowledge updates, in that order.
 * TakeDamage, Squish and Despawn are the ways an enemy leaves play.
 */
using UnityEngine;
using System.Collections.Generic;
using MirevexPhysics;



public class Enemy : SmoothMover, PhysicsBody.IOwner
{
	/// <summary>
	/// Enemies add themselves in OnEnable and remove themselves in OnDisable, so the list holds
	/// only currently enabled enemies and is shared by all instances.
	/// </summary>
	public static List< Enemy > _pListEnemies { get {return _enemies;} }
	private static List< Enemy > _enemies = new List< Enemy >();
	
	/// <summary>
	/// Read by GetCollisionReaction, where ALWAYS_BLOCK gives true and every other value, NUM_TYPES
	/// included, gives false.
	/// </summary>
	public enum COLLISION_REACTION_TYPE
	{
		ALWAYS_BLOCK,
		ALWAYS_PASS,
		NUM_TYPES,
	}

	public enum ENEMY_TYPE
	{
		BOSS,
		MINION,
		JUMPER,
		NUM_TYPES,
		UNDEFINED,
	}

	/// <summary>
	/// Physics callback when the body reaches the world floor. If a behaviour has claimed floor
	/// hits it handles them; otherwise the enemy is removed through Despawn, which skips the death
	/// behaviour and OnDead.
	/// </summary>
	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
		if(_pBehaviourHandlesFloorHit)
		{
			_behaviour.OnHitWorldFloor();	
		}
		else
		{
			//don't want enemies going all the way down to zero! This is a platform game!
			Despawn();
		}
	}
	
	public bool _pBehaviourHandlesFloorHit { get {return _behaviourHandlesFloorHit;} set {_behaviourHandlesFloorHit = value;} }
	public Vector3 _pSpawnLoc { get {return _spawnLoc;} set {_spawnLoc = value;} }

	/// <summary>
	/// Recomputed on every read. It starts from maxHealth and may replace it with the
	/// per-ranged-level entry, using the battle array only when that array is non-null and
	/// non-empty. It then scales by 1.5 in new game plus and, in story mode, by each matching
	/// character multiplier. Example: maxHealth 100 and array {80,120} at level 1 give 120, new
	/// game plus gives 180, and a multiplier of 0.5 gives 90.
	/// </summary>
	public float _pMaxHealth {
		get	{
			float maxHP = maxHealth;
			
			if(maxHealthPerPlayerRangedLevel!=null)
			{
				float[] arrayToUse=maxHealthPerPlayerRangedLevel;
				
				if(GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.BATTLE && maxHealthPerPlayerRangedLevelBattleMode!=null && maxHealthPerPlayerRangedLevelBattleMode.Length>0)
				{
					arrayToUse=maxHealthPerPlayerRangedLevelBattleMode;
				}
				
				if(GlobalInGameData._pUpgradeLevelRanged < arrayToUse.Length)
				{
					//Ranged upgrade level is functioning as the "difficulty level" for the enemy here
					int rangedLevel = GlobalInGameData.GetUpgadeLevelOfType(GameDefines.UPGRADE.RANGED);
					
					maxHP = arrayToUse[rangedLevel];
				}
			}
			
			if(GlobalInGameData._pIsNewGamePlus)
			{
				maxHP*=1.5f;
			}
			
			//ASSUMPTION : the player character not the partner
			if(_healthMultiplierOnStoryCharacter!=null && GlobalInGameData._pGameMode==GlobalInGameData.GAME_MODE.STORY)
			{
				int numberOfChars=_healthMultiplierOnStoryCharacter.healthData.Length;
				
				for(int index=0;index<numberOfChars;index++)
				{
					// Every entry whose name matches is applied, so duplicate entries for one
					// character multiply together.
					if(_healthMultiplierOnStoryCharacter.healthData[index].characterName==GlobalInGameData.currentPlayerCharacter)
					{
						maxHP*=_healthMultiplierOnStoryCharacter.healthData[index]._pHealthMultiplier;
					}
				}
			}
			
			return maxHP; 
		}
	}
	
	public float _pCurrentHealth { get { return _currentHealth; } }
	
	/// <summary>
	/// Health at or below zero counts as dead, but a flipped enemy never reads as dead, even at
	/// zero health.
	/// </summary>
	public bool _pIsDead { get { return ((_currentHealth <= 0) && !_pIsFlipped); } }	//unless flipped
	public bool _pIsAliveAndActive
	{ 
		get {return !_pIsDead && !_pIsFlipped && !_pIsSquished;}
	}
	
	
	/// <summary>
	/// The getter scales the stored drive velocity by a multiplier that UpdateKnowledge recomputes
	/// every frame; the setter stores the unscaled value.
	/// </summary>
	public Vector3 _pDriveVel { 
		get
		{
			return _driveVel * _driveVelMultiplier;
		}
		
		set
		{
			_driveVel = value;
		}
	}
	/// <summary>
	/// Reads true only when a body exists and is enabled; setting it without a body does nothing.
	/// </summary>
	private bool _isUsingPhysicsBody
	{ 
		get		
		{
			return _pPhysicsBody != null && _pPhysicsBody.enabled;
		}
		
		set
		{
			if(_pPhysicsBody!=null)
			{
				_pPhysicsBody.enabled = value;
			}
		}
	}
	
	public Animator _pAnimator { 
		get {return _animatorRef;}
	}

	public bool _pOverrideAnimations { get {return _overrideAnimations;} set {_overrideAnimations = value;} }
	
	/// <summary>
	/// Setting true also raises the "TriggerHit" parameter. LateUpdate clears that parameter every
	/// frame, and clears IsHit once the current state carries the "HitComplete" tag.
	/// </summary>
	public bool _pIsHit { 
		get
		{
			return _animatorRef.GetBool(animationIsHitName);
		}
		set 
		{
			if(value)
			{
				_animatorRef.SetBool("TriggerHit", true); // we set it back to false in LateUpdate
			}
			
			_animatorRef.SetBool(animationIsHitName, value); 
		}
	}
	public int _pHitID {
		get
		{
			return _animatorRef.GetInteger(animationHitIDName);
		}
		set 
		{
			_animatorRef.SetInteger(animationHitIDName, value); 
		}
	}	
	public bool _pJumping {
		get
		{
			return _animatorRef.GetBool(animationJumpName);
		}
		set 
		{ 
			_animatorRef.SetBool(animationJumpName, value); 
		}
	}	
	public bool _pThrowing { 
		get
		{
			return _animatorRef.GetBool(animationThrowingName);
		}
		set 
		{			
			_animatorRef.SetBool(animationThrowingName, value); 
		}
	}
	public bool _pTell { 
		get
		{
			return _animatorRef.GetBool(animationTellName);
		}
		set 
		{
			_animatorRef.SetBool(animationTellName, value); 
		}
	}
	public bool _pFlying { 
		get {
			return _animatorRef.GetBool(animationFlyingName);
		}
		set 
		{ 			
			_animatorRef.SetBool(animationFlyingName, value); 
		} 
	}
	public bool _pMeleeLight { 
		get {
			return _animatorRef.GetBool(animationMeleeLightName);
		}
		
		set 
		{ 			
			_animatorRef.SetBool(animationMeleeLightName, value); 
		} 
	}
	public bool _pFalling {
		get
		{
			return _animatorRef.GetBool(animationFallName);
		}
		set 
		{ 
			_animatorRef.SetBool(animationFallName, value); 
		}
	}
	public bool _pRunning {
		get
		{
			return _animatorRef.GetBool(animationRunName);
		}
		set 
		{ 
			_animatorRef.SetBool(animationRunName, value); 
		}
	}
	public bool _pStomping {
		get
		{
			return _animatorRef.GetBool(animationStompName);
		}
		set 
		{ 
			_animatorRef.SetBool(animationStompName, value); 
		}
	}
	
	public float _pHeadHeight
	{
		get {return _headHeight;}
	}
	
	public DeathBehaviourBase _pDeathBehaviour
	{
		get {return _deathBehaviour;}
	}
	
	public BehaviourBase _pBehaviour
	{
		get {return _behaviour;}
	}
	
	public AttackBehaviourBase _pAttackBehaviour
	{
		get {return _attackBehaviour;}
	}
	
	/// <summary>
	/// The getter reads false while the object is inactive in the hierarchy or the animator is
	/// disabled, without querying the animator; the setter writes unconditionally.
	/// </summary>
	public bool _pIsSquished { get { if (!gameObject.activeInHierarchy) return false; if (_animatorRef.enabled == false) return false; return _animatorRef.GetBool(animationSquishedName); } set { _animatorRef.SetBool(animationSquishedName, value); } }
	public bool _pIsFlipped { get { return _animatorRef.GetBool(animationFlipName);} set {_animatorRef.SetBool(animationFlipName, value); } }
	
	/// <summary>
	/// Cached on first read from the first SkinnedMeshRenderer found among the children.
	/// </summary>
	public Mesh _pMesh
	{
		get	
		{
			if(_mesh == null)
			{
				_mesh = GetComponentInChildren< SkinnedMeshRenderer >().sharedMesh;
			}
			
			return _mesh;
		}
	}
	
	/// <summary>
	/// Looked up lazily on first read; Awake also assigns it through the setter.
	/// </summary>
	private Pooling.PooledItem _pooledItem
	{
		get
		{			
			if(_cachedPooledItem == null)
			{
				_cachedPooledItem = GetComponent< Pooling.PooledItem >();
			}
			
			return _cachedPooledItem;
		}
		
		set
		{
			_cachedPooledItem = value;
		}
	}	
	
	/// <summary>
	/// True when there is no pooled item at all or when the pooled item is currently allocated, so
	/// a pooled enemy sitting back in its pool reads false.
	/// </summary>
	public bool _pExists
	{
		get
		{
			if(_pooledItem == null || _cachedPooledItem._pIsAllocated)
			{
				return true;
			}
			
			return false;
			
		}
	}

	/// <summary>
	/// BOSS gets special handling in OnEnable, ResetToSpawnLocation, the paused branch of Update
	/// and TakeDamage.
	/// </summary>
	public ENEMY_TYPE enemyType = ENEMY_TYPE.UNDEFINED;
	public COLLISION_REACTION_TYPE collisionReactionType;

	/// <summary>
	/// Names of Animator parameters and tags that the properties above read and write; each must
	/// exist in the animator controller.
	/// </summary>
	public string animationRunName = "Run";
	public string animationJumpName= "Jump";
	public string animationFlyTag = "Fly";
	public string animationFallName = "IsFalling";
	public string animationRunDirection= "RunDirection";
	public string animationSquishedName = "IsSquashed";
	public string animationMeleeLightName = "MeleeLight";
	public string animationFlipName = "Flip";
	public string animationThrowingName = "IsThrowing";
	public string animationStompName = "IsStomping";
	public string animationIsHitName = "IsHit";
	public string animationFlyingName = "IsFlying";
	public string animationHitIDName = "HitID";
	public string animationTellName = "Tell";
	
	public string[] hitSounds;
	public string[] attackSounds;
	public string[] jumpSounds;
	public string[] clutchAttachSounds;
	public string[] deathSounds;
	public string[] landSounds;

	public Transform aimTarget;
	public Lifebar lifeBar;

	public string destroyedPrefabName = string.Empty;
	
	public float minAttackDistance = 2.0f;
	public float maxAttackDistance = 4.0f;
	
	public float minAttackDistanceMech = 2.0f;
	public float maxAttackDistanceMech = 4.0f;
	
	public float escapedPlayerDistance = 8.0f;
	
	public float tooNearDistance = 2.0f;
	
	public float minThreatRegisterDistance = 2.0f;
	public float maxThreatRegisterDistance = 4.0f;
	
	public float minMechThreatRegisterDistance = 20.0f;
	public float maxMechThreatRegisterDistance = 40.0f;

	public float meleeActiveStartTime = 0;//LEGACY : use attack behaviour!
	public float meleeActiveEndTime = 1.0f;
	public float meleeDamage = 1.0f;
	
	public bool isSquishable = true;
	public bool despawnsOnPlayerKill = true;
	public bool deathResultsInStageClear;

	public float moveSpeed = 2.0f;
	/// <summary>
	/// Returned to the physics body as surface friction; _dynamicBounce below is returned as
	/// restitution.
	/// </summary>
	public float _driveFriction = 0;
	private Vector3 _driveVel = Vector3.zero;


	private float _driveVelMultiplier = 1;

	public float _dynamicBounce = 0; 

	// jumping related
	private const float jumpSpeed = 5.2f;
	public float _jumpImpulseScale = 1;
	/// <summary>
	/// Minimum time after StartJump before ground contact can end the jump, so the ground under the
	/// launch point doesn't end it on the first frame.
	/// </summary>
	private const float _cJumpLaunchTime = 0.1f;

	public float maxHealth = 100.0f;

	private float _jumpStartTime;
	private int _jumpExtraDepth;

	public float _depthBlendSpeed = 1.0f;
	public float _predictLandingLookAheadTime = 2.0f;

	/// <summary>
	/// Last accepted hit time per non-melee damage source, used by TakeDamage to throttle repeated
	/// hits.
	/// </summary>
	Dictionary<GameObject, float> _damageSourceHitTimes = new Dictionary<GameObject, float>();

	
	private KnowledgeSystemEnemy _knowledgeSystem;
	
	PlayerDamageVFXHandler _vfxHandler;
	
	private HealthMultiplierOnStoryCharacter	_healthMultiplierOnStoryCharacter;
	private Vector3 _requestedKickback = Vector3.zero;
	
	private bool _behaviourHandlesFloorHit;
	
	private Vector3 _spawnLoc;
	
	public float[] maxHealthPerPlayerRangedLevel;
	public float[] maxHealthPerPlayerRangedLevelBattleMode;
	
	private const string _cHitTag = "Hit";
	
	private float _currentHealth;
	
	private bool _isWantLandingPrediction;
	
	private Animator _animatorRef;
	
	private bool _overrideAnimations = false;
	private float _headHeight;
	private DeathBehaviourBase _deathBehaviour;
	private BehaviourBase _behaviour;
	private AttackBehaviourBase _attackBehaviour;
	
	private Mesh _mesh;
	private SkinnedMeshRenderer _skinMeshRenderer;
	private bool _initialised;
	private Pooling.PooledItem _cachedPooledItem;
	/// <summary>
	/// Kept out of Unity serialization; set while the current action sequence has already moved the
	/// enemy to its spawn point.
	/// </summary>
	[System.NonSerialized]
	bool _hasResetPositionToSpawnLoc;
	private bool _kickbackWasRequested;

	/// <summary>
	/// Linear search of the enabled enemies by instance ID. The out reference is nulled first, so a
	/// false result always leaves it null.
	/// </summary>
	public static bool FindEnemy(int instanceId, ref Enemy enemy)
	{
		enemy = null;
		
		if(_enemies == null || _enemies.Count == 0)
		{
			return false;
		}
		
		int numberOfEnemies = _enemies.Count;
		
		for(int index=0;index<numberOfEnemies;index++)
		{
			if(_enemies[index].GetInstanceID() == instanceId)
			{
				enemy = _enemies[index];
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// The pooled item and the story multiplier are fetched before base.Awake runs. Setting Owner
	/// makes the body's callbacks arrive at this class. Initialise is guarded, so calling it again
	/// later is harmless.
	/// </summary>
	protected override void Awake()
	{
		_pooledItem = GetComponent< Pooling.PooledItem >();
		_healthMultiplierOnStoryCharacter = GetComponent<HealthMultiplierOnStoryCharacter>();
		_actorType = GameDefines.ACTOR_TYPE.ENEMY;

		base.Awake();
		
		if(_pPhysicsBody!=null)
		{
			_pPhysicsBody.Owner = this;
		}		
		
		Initialise();
	}

	/// <summary>
	/// Runs its body at most once per object because of _initialised. Head height comes from the
	/// box collider's local size on y, and the lifebar starts full.
	/// </summary>
	public override void Initialise()
	{
		if(_initialised)
		{
			return;
		}

		base.Initialise();
		
		_skinMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		_vfxHandler = new PlayerDamageVFXHandler(this);
		_animatorRef = GetComponent< Animator >();
		_behaviour = GetComponent<BehaviourBase>();
		_attackBehaviour = GetComponent<AttackBehaviourBase>();
		_deathBehaviour = GetComponent<DeathBehaviourBase>();
		
		if(lifeBar != null)
		{
			lifeBar.SetHealth(1.0f);
		}
		
		if(_deathBehaviour != null) // some enemies don't have this
		{
			_deathBehaviour._pEnemy = this;
		}
		
		BoxCollider	boxCollider=GetComponent<BoxCollider>();
		
		if(boxCollider!=null)
		{
			_headHeight=boxCollider.size.y;
		}
		
		CreateAndInitialiseKnowledge();
		_initialised = true;
	}

	/// <summary>
	/// The registry check prevents duplicates if enable runs twice without a disable. Non-boss
	/// enemies get full health on every enable, which resets pooled reuse.
	/// </summary>
	protected override void OnEnable()
	{
		_pPhysicsBody.Velocity = Vector2.zero;
		
		if(isSquishable)
		{
			_pIsSquished = false;
		}
		
		if(_enemies.Contains(this) == false)
		{
			_enemies.Add(this);
		}
		
		if(enemyType == ENEMY_TYPE.BOSS)
		{
			Game.Instance._pBossEnemy = this;

			// A story-mode boss resumes stored positive health. Otherwise the battle store is
			// used, seeded with max health the first time, and is copied to GameFlow too. Example:
			// stored 40 with max 100 sets the lifebar to 0.4.
			if(GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY && GameFlow.Instance.currentBossHealth > 0.0f)
			{
				_currentHealth = GameFlow.Instance.currentBossHealth;
			}
			else
			{
				float currentHealthBattleModeOnly = Game.Instance._pCurrentBossHealthBattleModeOnly;
				
				if(currentHealthBattleModeOnly <= 0.0f)
				{
					currentHealthBattleModeOnly = _pMaxHealth;
     				// set it once so that it is consistent when we return to the stage
					Game.Instance._pCurrentBossHealthBattleModeOnly = currentHealthBattleModeOnly;
									
				}
				
				GameFlow.Instance.currentBossHealth = currentHealthBattleModeOnly;
				
				_currentHealth = currentHealthBattleModeOnly;
			}
			
			if(lifeBar != null)
			{
				lifeBar.SetHealth(_currentHealth / _pMaxHealth);
			}
		}
		else
		{
			_currentHealth = _pMaxHealth;
		}
				
		base.OnEnable();
	}

	/// <summary>
	/// Clearing knowledge here means a pooled enemy starts with no remembered knowledge when it is
	/// enabled again.
	/// </summary>
	protected override void OnDisable()
	{
		_enemies.Remove(this);

		if(_knowledgeSystem != null)
		{					
			_knowledgeSystem.ClearAllKnowledge();
		}
		
		base.OnDisable();
	}	
	
	void OnDestroy()
	{
		if (_knowledgeSystem != null)
		{
			_knowledgeSystem.Shutdown();
		}
	}
	
	// events from bodies
	public bool OnHandCollision( PhysicsBody otherBody )
	{
		if (_pAttackBehaviour == null)
			return false;
		
		if( !Game.Instance.player.isMech )
			return( false );
		
		if (_deathBehaviour != null && _pDeathBehaviour._pIsDead)
			return false;
		
		return _pAttackBehaviour.OnHandCollision( otherBody );
	}
	
	/// <summary>
	/// Bosses keep their position. Others move both the physics body and the transform, so the two
	/// stay in agreement.
	/// </summary>
	void ResetToSpawnLocation()
	{
		if(enemyType == ENEMY_TYPE.BOSS)
		{
			return;
		}
		
		_pPhysicsBody.ScenePosition = _spawnLoc;
		transform.position = _spawnLoc;
	}
	
	protected override void Update()
	{
		base.Update();
		
		// Writes the negated camera forward into the shared material, so every renderer using that
		// material sees the change.
		if(Game.Instance._pActiveCamera != null && _skinMeshRenderer != null && _skinMeshRenderer.sharedMaterial.HasProperty("_LightDirection"))
		{
			Vector4 lightDir = new Vector4(Game.Instance._pActiveCamera.transform.forward.x, Game.Instance._pActiveCamera.transform.forward.y, Game.Instance._pActiveCamera.transform.forward.z, 1.0f);
			_skinMeshRenderer.sharedMaterial.SetVector("_LightDirection", -lightDir);
		}
		
		// While paused or won, the animator is frozen, except for a boss during an action
		// sequence. The early return skips every update below.
		if(Game.Instance._pPaused || Game.Instance._pGameWon)
		{
			if(Game.Instance._pInActionSequence && enemyType == ENEMY_TYPE.BOSS)
			{
				//Boss Animation Classes should pause anims during House
			}
			else if(_animatorRef.speed != 0.0f)
			{
				_animatorRef.speed = 0;
			}
						
			return;
		}
		
		// Resets once per action sequence: the flag is set on the first frame and cleared once the
		// sequence ends, so the next sequence resets again.
		if(Game.Instance._pInActionSequence && _hasResetPositionToSpawnLoc == false)
		{
			_hasResetPositionToSpawnLoc = true;
			ResetToSpawnLocation();
		}
		
		else if(Game.Instance._pInActionSequence == false)
		{
			_hasResetPositionToSpawnLoc = false;
		}
		
		// The lifebar is shown only while the player is in mech form and no action sequence is
		// running.
		if ( null != lifeBar && null != Game.Instance.player )
		{
			bool		display = Game.Instance.player.isMech;
			
			if ( display && !lifeBar._pIsEnabled && !Game.Instance._pInActionSequence )
			{
				lifeBar.SetEnabled( true );
			}
			else if ( !display || Game.Instance._pInActionSequence )
			{
				if ( lifeBar._pIsEnabled)
				{
					//if lifebar in boss sequence player should be in
					lifeBar.SetEnabled( false );
				}
			}
		}
		
		//undo "playing in editor"
		if(_animatorRef.speed == 0.0f)
		{
			_animatorRef.speed = 1.0f;
		}
		
		_vfxHandler.UpdateVFX();
		
		// A requested kickback is applied on the next Update; if the enemy is dead by then, it is
		// discarded instead.
		if(_kickbackWasRequested)
		{
			if(_pIsDead==false)
			{
				ApplyKickback();
			}
			else
			{
				_kickbackWasRequested=false;
				_requestedKickback=Vector3.zero;
			}
		}
		
		// While the death behaviour reports dead, only its death update runs, and threat, depth,
		// animation and knowledge updates stop.
		if (_deathBehaviour != null && _deathBehaviour._pIsDead)
		{
			_deathBehaviour.UpdateDeath();
			return;		
		}
		
		UpdateThreatStatus();
		UpdateDepth( Time.deltaTime );
		UpdateAnimation();
		
		UpdateKnowledge();
	}
	
	/// <summary>
	/// LateUpdate runs after Update each frame, so a "TriggerHit" set by _pIsHit stays raised for
	/// the rest of that frame only.
	/// </summary>
	protected override void LateUpdate()
	{
		_animatorRef.SetBool ("TriggerHit", false);
		
		if (_animatorRef.GetCurrentAnimatorStateInfo(0).IsTag("HitComplete"))
		{
			_pIsHit = false;	
		}
		
		base.LateUpdate();
	}
	
	/// <summary>
	/// Running changes only while the body is on the ground, so walking off a ledge keeps the
	/// previous run state. A zero x velocity is sent as -1. While running, animator speed follows
	/// the drive multiplier, so an enemy slowed behind another also slows its run cycle.
	/// </summary>
	public void UpdateAnimation()
	{
		if (_pOverrideAnimations)
			return;

		bool wantsRunning = !Mathf.Approximately( _pDriveVel.sqrMagnitude, 0 );
		
		UpdateGroundState();

		// physics state machine
		if( wantsRunning != _pRunning && _pPhysicsBody.IsOnGround )
		{
			_pRunning = wantsRunning;
		}

		// work out movement direction
		float	velX = _pPhysicsBody.Velocity.x;
		
		if(velX == 0)
		{
			velX = -1;
		}
		
		_animatorRef.SetFloat( animationRunDirection, velX);
		
		if(_pRunning)
		{
			_animatorRef.speed = _driveVelMultiplier;
		}
		else
		{
			_animatorRef.speed = 1.0f;
		}
	}

	/// <summary>
	/// Small state machine: jumping becomes falling once the y velocity turns negative, and ground
	/// contact after the launch time ends the jump. Leaving the ground without jumping sets
	/// falling. Each landing plays a land sound.
	/// </summary>
	public void UpdateGroundState()
	{
		if( _pPhysicsBody != null && _pPhysicsBody.enabled )
		{
			if( _pJumping )
			{
				if( _pPhysicsBody.IsOnGround && (Game.Instance._pTime - _jumpStartTime) > _cJumpLaunchTime )
				{
					PlaySoundFromList(landSounds, transform.position);
					
					_pFalling = false;
					_pJumping = false;
				}
				else if( !_pFalling )
				{
					if( _pPhysicsBody.Velocity.y < 0 )
					{
						_pFalling = true;
					}
				}
			}
			else if( _pFalling )
			{
				if (_pPhysicsBody.IsOnGround)
				{
					PlaySoundFromList(landSounds, transform.position);
					_pFalling = false;
				}
			}
			else
			{
				if (!(_pPhysicsBody.IsOnGround || _pJumping || _pFalling))
				{
					_pFalling = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Registers a threat only on a frame where camera visibility changed and the enemy is now in
	/// view; leaving view does not unregister here.
	/// </summary>
	void UpdateThreatStatus()
	{
		if(_isInCameraViewChanged==false)
		{
			return;
		}
		
		if( _pIsInCameraView )
		{
			Game.Instance.player.RegisterEnemyThreat( this );
		}
	}
	
	/// <summary>
	/// The multiplier resets to 1 each frame and then scales by squared distance to the nearest
	/// avoidable enemy: within 1.5 units it is 0, and within 4 units it is the ratio of squared
	/// distances. Example: distance 2 gives 4/16 = 0.25, and distance 3 gives 9/16 ≈ 0.56.
	/// </summary>
	private void UpdateKnowledge()
	{
		_driveVelMultiplier = 1;
		
		if(_knowledgeSystem != null)
		{
			_knowledgeSystem.Update();
			
		}
		
		float stopDistance = 4.0f*4.0f;
		float inFrontDistanceSqrd = 1.5f*1.5f;

		float closestEnemyDistSqrd = _knowledgeSystem.GetDistToAvoidableEnemySqrd();
		
		if(closestEnemyDistSqrd <= inFrontDistanceSqrd)
		{
			_driveVelMultiplier = 0;				
		}
		
		else if(closestEnemyDistSqrd < stopDistance)
		{
			_driveVelMultiplier = closestEnemyDistSqrd/stopDistance; 
		}
		
		if(_driveVelMultiplier != 1.0f && DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.KNOWLEDGE))
		{
			Debug.LogWarning("Entity Has Enemy In Front: "+name+"Speed Proportion: "+_driveVelMultiplier);
		}
	}
	
	#region registered events for subscript classes
	// we have to  request all extra methods from main class to ensure we get to other scripts
	// "inheritence" !
	public void StartJump( Vector3 landingPos, float peakHeight, int depthChange)
	{
		_pJumping = true;
		_jumpStartTime = Game.Instance._pTime;
		
		float landTime;
		
		Vector3 requiredJumpVel = ComputeRequiredJumpVelocity(landingPos, peakHeight, _pPhysicsBody.Gravity.magnitude, out landTime);

		Vector3 impulse = (requiredJumpVel - _pPhysicsBody.SceneVelocity)*_jumpImpulseScale;
		
		_pPhysicsBody.ApplySceneImpulse(impulse, false);
		
		_jumpExtraDepth = depthChange;
		_isWantLandingPrediction = true;
		
		PlaySoundFromList(jumpSounds, transform.position);
	}
	
	#region physics

	/// <summary>
	/// Only surfaces with normal y below 0.5, such as walls and steep slopes, receive the drive
	/// velocity converted into physics space; floors get zero.
	/// </summary>
	public Vector2 GetSurfaceVelocity( Vector2 surfaceNormal )
	{
		Vector2 surfaceVel = Vector2.zero;
		
		// polish : don't want this for floors for stability reasons
		// not sure this is the best method?
		if(surfaceNormal.y < 0.5f && _isUsingPhysicsBody)
		{
			if(_pPhysicsBody.PhysicsWorldRef!=null)
			{
				surfaceVel = _pPhysicsBody.PhysicsWorldRef.SceneToPhysicsDirection(_pDriveVel, _pPhysicsBody.Position);
			}
		}
		
		return surfaceVel;
	}
	
	/// <summary>
	/// Returns whether contact should be resolved. It is false while dying, for bodies tagged
	/// IgnoreCharacterCollision, and for the player touching with an exactly vertical normal.
	/// Otherwise the behaviour decides, with true when there is none.
	/// </summary>
	public bool OnCollisionWith( PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
	{
		if (_deathBehaviour != null && _pDeathBehaviour._pIsDead)
		{
			return false;
		}
		
		// Custom Tags que
		if( otherBody.tag == "IgnoreCharacterCollision" )
		{
			return false;
		}
		if(otherBody.CompareTag("Player") && result != null)
		{
			//Stop the player from locking up when jumping against an enemy...
			if(result._normal == Vector2.up || result._normal == -Vector2.up )
			{
				return false;
			}
		}
		
		
		if(_behaviour!=null)
		{
			return _behaviour.OnCollisionWith(otherBody);
		}
		
		return true;
	}

	public bool GetCollisionReaction()
	{
		switch( collisionReactionType )
		{
			case COLLISION_REACTION_TYPE.ALWAYS_BLOCK:
			{
				return true;
			}
				
			case COLLISION_REACTION_TYPE.ALWAYS_PASS:
			{
				return false;
			}
		}
		
		return false;
	}
	
	public float GetSurfaceFriction( Vector2 surfaceNormal )
	{
		return _driveFriction;
	}
	
	public float GetSurfaceRestitution( Vector2 surfaceNormal )
	{
		return _dynamicBounce;
	}
	#endregion
	#endregion
	
	/// <summary>
	/// On the ground, depth follows the ground and a running enemy blends z toward the ground's z.
	/// In the air, extra depth is 1 by default, the jump's depthChange, or -1 when falling without
	/// a jump, and the predicted landing body supplies the target z. Each frame z moves at most
	/// _depthBlendSpeed*dt. Example: target 3, z 0, speed 1 and dt 0.02 move 0.02.
	/// </summary>
	private void UpdateDepth( float dt )
	{
		bool	depthShouldChange = false;
		float	newDepth = 0;
		
		if(_isUsingPhysicsBody)
		{
			if(_pPhysicsBody.IsOnGround)
			{
				_pPhysicsBody.Depth = _pPhysicsBody.Ground.Depth;
				_pPhysicsBody.ExtraDepth = 0;
				
				if (_pRunning)
				{
					//blend to ground depth, don't want instant depth changes
	
					depthShouldChange = true;
					newDepth = _pPhysicsBody.Ground.transform.position.z;
				}
			}
			else
			{
				if( _pJumping)
				{
					if(_jumpExtraDepth == 0)
					{
						_pPhysicsBody.ExtraDepth = 1;
					}
					else
					{
						_pPhysicsBody.ExtraDepth = _jumpExtraDepth;
					}
				}
				else
				{
					_pPhysicsBody.ExtraDepth = -1;
				}
				
				_isWantLandingPrediction = true;
				
				if(_isWantLandingPrediction)
				{
					float landHeight=0;
					float landTime=0;
					PhysicsBody groundBody = DoLandingPrediction(out landHeight, out landTime);
					
					if(groundBody != null)
					{
						depthShouldChange = true;
						newDepth = groundBody.transform.position.z;
					}
					
					_isWantLandingPrediction = false;			
				}
			}
		}
		
		if(depthShouldChange)
		{
			Vector3 pos = transform.position;
			
			float depthDelta = newDepth - pos.z;
			float maxChange = _depthBlendSpeed*dt;
			
			if(depthDelta > maxChange)
			{
				depthDelta = maxChange;
			}
			else if(depthDelta < -maxChange)
			{
				depthDelta = -maxChange;
			}
			
			pos.z += depthDelta; 
			
			transform.position = pos;
		}
	}
	
	/// <summary>
	/// Returns null with zero outputs when the body is missing or disabled.
	/// </summary>
	private PhysicsBody DoLandingPrediction(out float landHeight, out float landTime)
	{
		PhysicsBody	possibleGroundBody = null;
		
		landHeight = landTime = 0;
		
		if(_isUsingPhysicsBody)
		{
			possibleGroundBody = _pPhysicsBody.FindGround(_predictLandingLookAheadTime, out landHeight, out landTime);
		}
		
		return possibleGroundBody;
	}
	
	/// <summary>
	/// Converts the landing point and the peak into physics space and solves with the helper at the
	/// fixed timestep, then converts the result back to scene space. The peak is taken as a scene
	/// point peakHeight above the origin. The result is zero without a body or physics world.
	/// </summary>
	private Vector3 ComputeRequiredJumpVelocity(Vector3 landingPos, float peakHeight, float gravityMag, out float landTime)
	{
		Vector3 requiredJumpVel=Vector3.zero;
		landTime = 0;
		
		if(_pPhysicsBody!=null && _pPhysicsBody.PhysicsWorldRef!=null)
		{
			Vector3 landPos = _pPhysicsBody.PhysicsWorldRef.SceneToPhysicsPoint(landingPos);
			Vector3 peakPos = _pPhysicsBody.PhysicsWorldRef.SceneToPhysicsPoint(peakHeight*Vector3.up);
			
			Vector2 reqVel = PhysicsHelper.ComputeRequiredJumpVelocity2(_pPhysicsBody.Position, landPos, peakPos.y, gravityMag, Time.fixedDeltaTime, out landTime);
			
			requiredJumpVel = _pPhysicsBody.PhysicsWorldRef.PhysicsToSceneDirection(reqVel, _pPhysicsBody.Position);
		}

		return requiredJumpVel;
	}
	
	#region Animation Events
	/// <summary>
	/// Animation event. It is ignored once the death behaviour is dead; setting flipped keeps
	/// _pIsDead false even at zero health.
	/// </summary>
	public void Flip()
	{
		if (_deathBehaviour != null)
		{
	    	if (_pDeathBehaviour._pIsDead)
			{		
				return;
			}	
		}
				
		_pIsFlipped = true;
		
		_behaviour.OnFlip();	
	}
	
	/// <summary>
	/// OnDead runs only if health has not already dropped to zero, so a squish after a lethal hit
	/// doesn't notify the mission trigger and game a second time.
	/// </summary>
	public void Squish()
	{
		if (_deathBehaviour != null)
		{
    		if (_pDeathBehaviour._pIsDead)
			{
				return;
			}
		}
		
		if(_pIsDead == false)
		{			
			OnDead();
		}
		
		_pIsSquished = true;		
		_behaviour.OnSquish();
	}

	/// <summary>
	/// Shared by TakeDamage and Squish: fires any MissionTrigger on this object, then tells the
	/// game the enemy died.
	/// </summary>
	private void OnDead()
	{
		MissionTrigger	missionTrigger=GetComponent<MissionTrigger>();
		
		if(missionTrigger!=null)
		{
			//if enemy has mission trigger
			missionTrigger.OnTrigger();
		}

		Game.Instance.OnEnemyDead( this );
	}

	#endregion
	
	#region Hit
	
	/// <summary>
	/// Behaviours are told first, then the hit flag and the hit ID are written to the animator.
	/// </summary>
	public void TriggerHitAnim(int hitID)
	{
		if(_behaviour!=null)
		{
			_behaviour.OnHitReaction();
		}
		
		if(_attackBehaviour!=null)
		{
			_attackBehaviour.OnHitReaction();	
		}
		
		_pIsHit = true;
		
		_pHitID = hitID;
	}
	
	
	#endregion
	#region Damage
	
	//hitting other enemies calls this on actual enemy, compared to PlayerMelee
	//take damage calls both in BASE class
	
	//enemies (PlayerMelee runs through them all)
	public void TakeDamage(float damage, bool sourceWasMelee, GameObject damageSource)
	{
		if(Game.Instance._pCheatGoldenGun)
		{
			damage = 999999;
		}
		if(Game.Instance._pInActionSequence)
		{
			return;
		}
		
		if (_deathBehaviour != null)
		{
	    	if (_pDeathBehaviour._pIsDead)
			{		
				return;
			}	
		}
		
		if( sourceWasMelee == false)
		{
			//for things like tornadoes don't apply damage more than every couple of frames
			if( _damageSourceHitTimes.ContainsKey(damageSource) && Game.Instance._pTime < _damageSourceHitTimes[damageSource] + 0.5f)
			{
				return;
			}
			
			// Stored only when a hit is accepted. Example: a tornado that hits at 10.0 is ignored
			// at 10.3 and applies again at 10.6.
			_damageSourceHitTimes[damageSource]=Game.Instance._pTime;
		}
		
		if (_currentHealth < 0)
		{
			return;
		}
		
		_currentHealth -= damage;

		// Boss health is mirrored into GameFlow and, outside story mode, into the battle store, so
		// OnEnable resumes it after the stage is reloaded.
		if(enemyType == ENEMY_TYPE.BOSS)
		{
			GameFlow.Instance.currentBossHealth = _currentHealth;
			
			if(GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.STORY)
			{
				Game.Instance._pCurrentBossHealthBattleModeOnly = _currentHealth;
			}
		}
		
		// On death, the threat is removed and the death behaviour takes over; without one, the
		// fallback path runs the behaviour's OnDeath and may spawn the destroyed prefab, except
		// during a boss action sequence.
		if (_currentHealth <= 0)
		{
			Game.Instance.player.RemoveEnemyThreat(GetInstanceID());
			ShowHitVFX();
			
			if (_deathBehaviour != null)
			{
				_pDeathBehaviour.OnDeath(true, sourceWasMelee);
			}
			else
			{
				BehaviourBase	behaviour = GetComponent<BehaviourBase>();
				behaviour.OnDeath(true);
				bool	isBossSequenceActive = Game.Instance._pBossEnemy == this && (Game.Instance.bossDefeatActionSequence != null || Game.Instance.bossWeakenedActionSequence != null);
				
				if (destroyedPrefabName != string.Empty && !isBossSequenceActive)
				{
					Pooling.ObjectPool.Instantiate(destroyedPrefabName, transform.position, transform.rotation);
				}
				
				// With no boss action sequence, the Win link is followed and the enemy is
				// destroyed. With one, only a non-boss is destroyed here, and the boss stays for
				// its sequence.
				if(deathResultsInStageClear)
				{
					Game.Instance._pGameWon = true;
					
					if(Game.Instance.bossDefeatActionSequence == null && Game.Instance.bossWeakenedActionSequence == null)
					{
						Facades< FlowFacade >.Instance.FollowLink( "Win" );
						
						Pooling.ObjectPool.DestroyObject(gameObject);
					}
					else if(Game.Instance._pBossEnemy != this)
					{
						Pooling.ObjectPool.DestroyObject(gameObject);
					}
				}
				else
				{
					Pooling.ObjectPool.DestroyObject(gameObject);
				}

				
				if(Game.Instance.player.IsEnemyThreat(this) == true)
				{
					Debug.LogWarning("Dead enemy still registered as threat");
				}
			}
		
			// Runs after both death paths, so death sound and OnDead happen whether or not a death
			// behaviour exists.
			PlaySoundFromList(deathSounds, transform.position);
			
			OnDead();
		}
		else
		{
			// The shown number truncates fractional damage; for example, 12.7 displays as 12.
			HUD.Instance.damageNumbers.ShowNumber(transform, (int)damage);
			
			if(lifeBar != null)
			{
				lifeBar.SetHealth(_currentHealth / _pMaxHealth);
			}
			
			ShowHitVFX();

			PlaySoundFromList(hitSounds, transform.position);
		}
	}
	
	public void ShowHitVFX()
	{
		_vfxHandler.StartWhiteout();
	}
	
	public void CancelVFX()
	{
		_vfxHandler.CancelAll();
	}
	
	/// <summary>
	/// kills the enemy WITHOUT death behavior and without notifying mission controller (destroyed while offscreen, with RAPID response).
	/// </summary>
	public void Despawn()
	{
		if(Game.Instance != null && Game.Instance.player != null)
		{
			Game.Instance.player.RemoveEnemyThreat(this);
		}

		BehaviourBase	behaviour = GetComponent<BehaviourBase>();
		behaviour.OnDeath(false);
		Pooling.ObjectPool.DestroyObject(gameObject);
		
	}
	#endregion
	#region Knowledge
	/// <summary>
	/// Created only once per object. Pooled reuse keeps the same system, which OnDisable clears and
	/// OnDestroy shuts down.
	/// </summary>
	protected override void CreateAndInitialiseKnowledge()
	{
		if(_knowledgeSystem == null)
		{
			_knowledgeSystem = new KnowledgeSystemEnemy();
			_knowledgeSystem.Initialise(this);
		}
	}
	#endregion
	
	#region Kickback
	/// <summary>
	/// A later request before the next Update replaces an earlier one rather than adding to it.
	/// </summary>
	public void RequestKickback(Vector3 kickbackVel)
	{
		_requestedKickback = kickbackVel;
		_kickbackWasRequested = true;
	}
	
	private void ApplyKickback()
	{
		_pPhysicsBody.ApplySceneImpulse(_requestedKickback, false);
		
		_requestedKickback = Vector3.zero;
		_kickbackWasRequested = false;
	}
	#endregion
	
	#region helpers

	#region audio
	
	/// <summary>
	/// Integer Random.Range excludes its upper bound, so any entry in the list can be picked;
	/// nothing plays for a null or empty list or when no sound manager exists.
	/// </summary>
	public void PlaySoundFromList(string[] soundList, Vector3 soundPosition)
	{
		if(soundList != null && soundList.Length > 0 && Facades<SoundManager>.Instance != null)
		{
			int soundIndex = UnityEngine.Random.Range(0, soundList.Length);
			Facades<SoundManager>.Instance.Play3DOneShotSound(soundList[soundIndex], soundPosition);
		}
	}
	
	/// <summary>
	/// Make a looping anim that matches a given clip and sound looping playback overlap by triggering a sound just before a given time.
	/// </summary>
	/// <param name="animator">Animator.</param>
	/// <param name="animLayer">Animation layer (usually zero).</param>
	/// <param name="animTag">Animator tag of the looping animation to trigger sounds for.</param>
	/// <param name="soundTriggerOffset">Sound trigger offset from zero to one (0.5 = sfound is triggered at middle of animation).</param>
	/// <param name="prevNormTime">Prev norm time cache.</param>
	/// <param name="playSoundCallback">Play sound callback.</param>
	public static bool UpdateLoopingAnimSound(Animator animator, int animLayer, string animTag, float soundTriggerOffset, ref float prevNormTime, System.Action playSoundCallback)
	{
		bool soundPlayed = false;
		
		if(animator != null)
		{
			AnimatorStateInfo animInfo = animator.GetCurrentAnimatorStateInfo(animLayer);
			
			if(animTag == null || (animInfo.IsTag(animTag) && !animator.IsInTransition(animLayer)))
			{
				float	normTime = animInfo.normalizedTime;

				// The cast truncates to the completed loop count, so 2.3 gives 2.
				float	normTimeInt = (int)normTime;
				float	nextCycleSoundTriggerNormTime = normTimeInt + soundTriggerOffset;
				
				if(nextCycleSoundTriggerNormTime > normTime)
				{
					//We might be just before the next normTimeInt increment, so just push back for comparison
					nextCycleSoundTriggerNormTime--;
				}
				
				if(prevNormTime < nextCycleSoundTriggerNormTime)
				{
					playSoundCallback();
					
					soundPlayed = true;
				}

				prevNormTime = normTime;
			}
		}
		
		return soundPlayed;
	}
	#endregion

	#endregion	
}
