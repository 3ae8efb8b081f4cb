/*
 * Drives the player-controlled actor. Awake caches components and builds the melee strike lookup,
 * and Initialise resets health, weapons, hand trails and the knowledge system. Each frame,
 * UpdateControls turns input into orientation and firing, while Update handles lighting,
 * visibility, clutcher shake-off, the health cap and the shield before handing over to the base
 * actor. Damage arrives through TakeDamage, mostly from OnCollisionWith, which decides per enemy
 * between squishing, clutching, flipping or being hurt; reaching zero health goes through OnDeath
 * to one of several defeat sequences. Targeting uses a knowledge system when one exists, otherwise
 * a threat list kept by RegisterEnemyThreat and RemoveEnemyThreat, and also nearby collateral
 * objects. The physics body calls back through the IOwner methods for world-floor falls, surface
 * velocity, friction and bounce.
 */
using System;

using static MirevexPhysics.Collision2d;

using GameDefines;

using UnityEngine;
using System.Collections.Generic;

using Pooling;

public class Player : Actor, PhysicsBody.IOwner
{
	/// <summary>
	/// Damage from each touching enemy in OnCollisionWith; with a non-mech's max health forced to
	/// 3, three hits that land are fatal, though each hit that lands grants 1.5 s of
	/// invulnerability.
	/// </summary>
	private const float _cEnemyTouchDamage = 1.0f;
	private const float _cPlayerSlideDamage = 100.0f;

	/// <summary>
	/// One secondary weapon is spawned per entry and parented to that point; see
	/// AttachSecondaryWeapons.
	/// </summary>
	public Transform[]							secondaryWeaponAttachPoints;
	public string								shieldName = "Shield";
	public string								explodePrefab = string.Empty;
	public Transform							leftHand;
	public Transform							rightHand;

	public SimpleTrailRenderer					leftHandTrail;
	public SimpleTrailRenderer					rightHandTrail;

	public ClutchingJumpers						clutchingJumpers;
	/// <summary>
	/// Game time at which attached clutchers are shaken off; -1 means no shake-off is scheduled.
	/// </summary>
	private float								_clutcherShakeoffTime = -1;
	/// <summary>
	/// Starts at -1 so the first mech Update sees a changed upgrade level and applies it.
	/// </summary>
	private int									_lastKnownHealthUpgradeLevel = -1;

	public Transform							specificWeaponAttachmentPoint;

	public string								defaultWeapon = "TestWeapon";
	public string								secondaryWeapon = string.Empty;
	public float								secondaryWeaponOffsetDelay = 0.25f;

	public bool									isMech = false;
	public GameObject							mechPilot;
	public MeshRenderer[]						additionalManualLightObjects;
	private	GameObject							_activeShield = null;

	public bool									isRightHanded = false;

	public string[]								hitSounds;

	public string								soundJump = "pl_jump_extended";
	public string								soundLand = "pl_land";
	public string								soundSlide = "ch_slide";

	public bool canSlideAttack = true;

	public string								mechPilotPrefabName = string.Empty;

	/// <summary>
	/// Squared distance, so 4 means a collateral object must be within 2 units of the player's
	/// target marker to be picked.
	/// </summary>
	public float								meleeRangeSqrd = 4f;

	public MeleeStrikeInfo[]meleeStrikes;

	private bool								_isSliding = false;
	/// <summary>
	/// Filled in Awake from meleeStrikes keyed by moveID; if two entries share a moveID, the later
	/// one wins.
	/// </summary>
	private Dictionary<int, MeleeStrikeInfo>	_strikeInfoLookup = new Dictionary<int, MeleeStrikeInfo>();
	private KnowledgeSystemPlayer				_knowledgeSystem;
	private AnimationController					_animController;
	private PlayerDamageVFXHandler				_vfxHandler;
	private Weapon[]							_secondaryWeapons;
	private Weapon								_weapon;
	private float								_invincibleEndTime = 0.0f;
	private bool								_invincible = false;
	private bool								_activePlayer = false;
	private float								_currentHealth;
	private bool								_cutsceneControlled = false;

	public MeshRenderer[]						extraRenderableParts;

	private Vector3								_driveVel;
	public	float								_driveFriction;
	public	float								_dynamicBounce;
	/// <summary>
	/// Threat list used when no knowledge system exists; RegisterEnemyThreat adds each enemy only
	/// once.
	/// </summary>
	private List<Enemy>							_threatList;
	public  bool								_pHasCollateralTarget;
	private bool								_firing = false;
	private bool								_renderingEnabled = true;

	/// <summary>
	/// Last non-zero input direction; facing falls back to it when nothing else chooses a
	/// direction.
	/// </summary>
	private Vector3								_inputDeterminedOri = Vector3.left;
	private Vector3								_startingPos;

	private bool								_isDead;
	private int									_startingDepth;
	private SkinnedMeshRenderer					_skinMeshRenderer;
	/// <summary>
	/// Scratch slot that FindEnemyInPersonalList fills inside RemoveEnemyThreat(int); it is cleared
	/// right after.
	/// </summary>
	private Enemy								_dummyEnemy;
	private Vector3								_lastDamageSourceLocation;

	public float								_depthBlendSpeed = 1f;
	public float								_predictLandingLookAheadTime = 2f;

	public bool 								_pIsSliding 						{ get { return _isSliding; }		set { _isSliding = value; } }
	public AnimationController					_pAnimController 					{ get { return _animController; } }
	public Weapon								_pWeapon							{ get { return _weapon; } }
	public float								_pInvincibleEndTime					{ get { return _invincibleEndTime; }			set { _invincibleEndTime = value; } }
	public bool									_pUntimedInvincible 				{ get { return _invincible; }					set { _invincible = value; } }
	public bool									_pRenderingEnabled 					{ get { return _renderingEnabled; }				set { _renderingEnabled = value; } }
	/// <summary>
	/// True while timed invulnerability runs (ShowHitVFX sets it 1.5 s ahead), while the untimed
	/// flag is on, or while the global cheat is set.
	/// </summary>
	public bool									_pIsInvulnerable 					{ get { return Game.Instance._pTime < _pInvincibleEndTime || _pUntimedInvincible || GlobalInGameData.invincibilityCheat; } }
	public bool									_pActivePlayer 						{ get { return _activePlayer; }					set { _activePlayer = value; } }
	/// <summary>
	/// Writing a positive health through this setter also clears the dead flag; direct writes to
	/// _currentHealth, such as in HealMax, do not.
	/// </summary>
	public float								_pCurrentHealth						{ get { return _currentHealth; }				set { _currentHealth = value; if (_currentHealth > 0.0f) { _isDead = false; } } }
	public bool									_pCutsceneControlled				{ get { return _cutsceneControlled; }			set { _cutsceneControlled = value; } }
	private bool								_isUsingPhysicsBody					{ get { return _pPhysicsBody != null && _pPhysicsBody.enabled; }  set { if(_pPhysicsBody != null) { _pPhysicsBody.enabled = value; } } }
	public Vector3								_pInputDeterminedOri				{ get { return _inputDeterminedOri; } }
	public Vector3								_pDriveVel							{ get { return _driveVel; }						set { _driveVel = value; } }
	public bool									_pIsMoving							{ get { return _driveVel != Vector3.zero; } }
	public List<Enemy>							_pThreatList						{ get { return _threatList; } }
	/// <summary>
	/// Asks the knowledge system when one exists, otherwise counts the threat list, including
	/// entries that are already dead.
	/// </summary>
	public bool									_pHasThreat							{ get { if (_knowledgeSystem != null) { return _knowledgeSystem._pHasThreat; } return _threatList.Count > 0; } }
	/// <summary>
	/// Copies the firing state onto the animation controller so the weapon is drawn while firing.
	/// </summary>
	public bool									_pIsFiring							{ get { return _firing; }						set { _firing = value; if(_animController != null) { _animController._pDrawWeapon = value; } } }
	public Vector3								_pStartingPos						{ get { return _startingPos; }					set { _startingPos = value; } }
	/// <summary>
	/// Enabling a trail also runs one DoUpdate on it immediately.
	/// </summary>
	public bool									_pLeftHandFXEnable					{ get { if(leftHandTrail != null) { return leftHandTrail.enabled; } return false; }		set { if(leftHandTrail != null) { leftHandTrail.enabled = value; if(value == true) { leftHandTrail.DoUpdate(); } } } }
	public bool									_pRightHandFXEnable					{ get { if(rightHandTrail != null) { return rightHandTrail.enabled; } return false; }	set { if(rightHandTrail != null) { rightHandTrail.enabled = value; if(value == true) { rightHandTrail.DoUpdate(); } } } }
	public bool									_pLeftHandFXRender					{ get { if(leftHandTrail != null) { return leftHandTrail._meshRenderer.enabled; } return false; }	set { if(leftHandTrail != null) { leftHandTrail._meshRenderer.enabled = value; } } }
	public bool									_pRightHandFXRender					{ get { if(rightHandTrail != null) { return rightHandTrail._meshRenderer.enabled; } return false; }	set { if(rightHandTrail != null) { rightHandTrail._meshRenderer.enabled = value; } } }
	public Vector3								_pLastDamageSourceLocation			{ get { return _lastDamageSourceLocation; } }

	public float								maxHealth = 2.0f;

	/// <summary>
	/// Called by the physics body when the player reaches the world floor. A player who is already
	/// dead only matters during an active mech-to-mini sequence: OnDeath(true) then takes its
	/// already-dead branch and swaps to the fall-off sequence.
	/// </summary>
	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
		if(_isDead == true)
		{
			if(Game.Instance.mechToMiniActionSequence != null && Game.Instance.mechToMiniActionSequence._pIsActiveSequence == true)
			{
				OnDeath(true);
			}

			return;
		}

		DeactivateShield();

		if(isMech == true)
		{
			OnDeath(true);

			// A mech with no fall-off sequence is put back at its start position straight away.
			if(Game.Instance.mechToMiniFallOffLevelActionSequence == null)
			{
				ResetToStartPosition();
			}
		}
		else
		{
			OnDeath(true);
		}
	}

	protected override void Awake()
	{
		// Assigned before base.Awake runs so the actor type is already set during it.
		_actorType = GameDefines.ACTOR_TYPE.PLAYER;
		
		base.Awake();

		if(_pPhysicsBody != null)
		{
			_pPhysicsBody.Owner = this;
			_pPhysicsBody._depth = _startingDepth;
		}

		// Saved as the spot ResetToStartPosition returns to.
		_startingPos = transform.position;

		_vfxHandler = new PlayerDamageVFXHandler(this);
		_animController = this.GetComponent<AnimationController>();

		for( int i = 0, count = meleeStrikes.Length; i < count; ++i )
		{
			// Duplicate moveIDs overwrite earlier entries instead of throwing.
			_strikeInfoLookup[meleeStrikes[i].moveID] = meleeStrikes[i];
		}

		// Matches the initial value of _inputDeterminedOri, so the player starts facing left.
		transform.forward = Vector3.left;
		_threatList = new List<Enemy>();
		_skinMeshRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

	}

	void OnDestroy()
	{
		if(_knowledgeSystem != null)
		{
			_knowledgeSystem.Shutdown();
		}
	}

	/// <summary>
	/// Returns the player to a fresh state. The default weapon is attached before health is
	/// restored, and the knowledge system is only built on the first call.
	/// </summary>
	public override void Initialise()
	{
		base.Initialise();

		_pUntimedInvincible = false;
		InitialiseDefaultWeapon();
		// Set through the property so a revived player's dead flag is cleared.
		_pCurrentHealth = maxHealth;

		_threatList.SafeClear();
		_driveVel = Vector3.zero;

		if(_vfxHandler != null)
		{
			_vfxHandler.CancelAll();
		}

		_pIsSliding = false;

		_pIsFiring = false;

		if(_animController != null)
		{
			_animController.Reset();
		}

		if(clutchingJumpers != null)
		{
			clutchingJumpers.Initialise(this);
		}

		_pLeftHandFXEnable = false;
		_pRightHandFXEnable = false;
		_pLeftHandFXRender = false;
		_pRightHandFXRender = false;

		CreateAndInitialiseKnowledge();
	}

	public void InitialiseDefaultWeapon()
	{
		if(defaultWeapon == null || defaultWeapon == string.Empty)
		{
			return;
		}
		
		AttachWeapon(defaultWeapon);

		// Secondary weapons are attached here to support multiple abilities being unlocked from a powerpill.
		AttachSecondaryWeapons();
	}

	/// <summary>
	/// Returns true only on the hit that takes health to zero or below; every ignored or non-lethal
	/// hit returns false. Hits are ignored during cutscenes, while invulnerable, after the game is
	/// won, or when health is already at zero.
	/// </summary>
	public bool TakeDamage(float damage, bool asDPS, Vector3 damageSourceLocation, DAMAGE damageType = DAMAGE.UNKNOWN)
	{
		if(_cutsceneControlled == true)
		{
			return false;
		}

		if(_pIsInvulnerable == true)
		{
			return false;
		}

		if(Game.Instance._pGameWon == true)
		{
			return false;
		}

		if(_currentHealth <= 0.0f)
		{
			return false;
		}

		float hitDamage = damage;

		if(asDPS == true)
		{
			// With asDPS the damage is a per-second rate, e.g. 2 on a 0.02 s frame removes 0.04
			// health.
			hitDamage *= Time.deltaTime;
		}

		_currentHealth -= hitDamage;
		// Kept for others to read through _pLastDamageSourceLocation.
		_lastDamageSourceLocation = damageSourceLocation;

		if(_currentHealth <= 0.0f)
		{
			OnDeath();
			return true;
		}
		else if(Facades<SoundManager>.Instance != null && hitSounds != null && hitSounds.Length > 0)
		{
			// Random.Range with int bounds excludes the upper bound, so every index in hitSounds
			// can be picked.
			int randomSelected = UnityEngine.Random.Range(0, hitSounds.Length);

			Facades<SoundManager>.Instance.Play3DOneShotSound(hitSounds[randomSelected], transform.position, false);
		}
		
		return false;
	}

	/// <summary>
	/// Picks a point to aim at. An enemy found in front wins over collateral, and collateral is
	/// used only when no enemy qualifies. _pHasCollateralTarget records which one was chosen;
	/// UpdateFacing reads it during a heavy melee.
	/// </summary>
	public bool GetNearestFacingTarget(out Vector3 targetPos, bool includeCollateral = true)
	{
		targetPos = Vector3.zero;

		bool collateralObjectPresent = false;
		Vector3 collateralTargetPosition = Vector3.zero;

		// Collateral is searched for only in locations that have a pool entry in
		// TutorialSpecialAction's table.
		if (TutorialSpecialAction.LEVEL_NAME_TO_POOLS.ContainsKey(GlobalInGameData.currentPlayerLocation))
		{
			string pool = TutorialSpecialAction.LEVEL_NAME_TO_POOLS[GlobalInGameData.currentPlayerLocation];

			GameObject[] sortedObjects = TutorialSpecialAction.getObjectPool(pool, isMech);
			// Measures from the physics target marker when there is a body, otherwise from the
			// transform.
			GameObject closestCollateral = TutorialSpecialAction.findClosestObjectTo((_pPhysicsBody == null) ? gameObject.transform.position : _pPhysicsBody._pTargetMarker, sortedObjects);

			if (closestCollateral != null)
			{
				PhysicsBody closestCollateralPhysicsBody = closestCollateral.GetComponent<PhysicsBody>();
				Vector3 directionToClosestCollateral = _pPhysicsBody._pTargetMarker - closestCollateralPhysicsBody._pTargetMarker;

				float closestDistSqrd = directionToClosestCollateral.sqrMagnitude;
				if (closestDistSqrd < meleeRangeSqrd)
				{
					Collateral collateral = closestCollateral.GetComponent<Collateral>();
					// An object without a Collateral component counts whenever it is in range; one
					// with the component counts only until it has exploded.
					if(collateral != null)
					{
						if(collateral._pExploded == false)
						{
							collateralObjectPresent = true;
							collateralTargetPosition = closestCollateralPhysicsBody._pTargetMarker;
						}
					}
					else
					{
						collateralObjectPresent = true;
						collateralTargetPosition = closestCollateralPhysicsBody._pTargetMarker;
					}
				}
			}
		}

		if(_knowledgeSystem != null)
		{
			bool foundEnemy = _knowledgeSystem.GetNearestEnemyInFrontPosition(out targetPos);

			if(foundEnemy == true)
			{
				_pHasCollateralTarget = false;
				return true;
			}
			else if(collateralObjectPresent == true && includeCollateral)
			{
				targetPos = collateralTargetPosition;

				_pHasCollateralTarget = true;
				return true;
			}
			else
			{
				_pHasCollateralTarget = false;
				return false;
			}
		}
		else
		{

			bool hasTarget = false;

			if (_pHasThreat)
			{
				// Find the target this character should attack. We only attack things in front of us
				float closestDistSqrd = 1e11f;
				int idx = 0;

				for (int i = 0; i < _pThreatList.Count; i++)
				{
					if (_pThreatList[i]._pIsDead == true)
					{
						continue;
					}

					// The vector points from the threat to the player, so a negative dot with
					// forward means the threat is ahead.
					Vector3 directionToTarget = _pPhysicsBody._pTargetMarker - _pThreatList[i]._pPhysicsBody._pTargetMarker;

					float angleToThreat = Vector3.Dot(directionToTarget.normalized, transform.forward);
					// -0.7 accepts threats within about 45 degrees of straight ahead; a threat
					// directly in front gives -1 and is kept, one directly behind gives 1 and is
					// skipped.
					bool isFacingTarget = angleToThreat < -0.7f;

					if (isFacingTarget)
					{
						float distToTargetSqrd = directionToTarget.sqrMagnitude;
						if (distToTargetSqrd < closestDistSqrd)
						{
							closestDistSqrd = distToTargetSqrd;
							idx = i;
							hasTarget = true;
						}
					}
				}

				// If a valid target was found, aim towards them.
				if (hasTarget == true)
				{
					targetPos = _pThreatList[idx]._pPhysicsBody._pTargetMarker;
				}
			}

			if(collateralObjectPresent == true && hasTarget == false)
			{
				targetPos = collateralTargetPosition;

				_pHasCollateralTarget = true;
				return true;
			}
			else
			{
				_pHasCollateralTarget = false;
				return hasTarget;
			}
		}
	}

	/// <summary>
	/// Only the first call while alive runs the defeat choice. A mech sets the didLose flow
	/// condition, then a mech not on the floor plays the mech-to-mini sequence, a mech on the floor
	/// plays the fall-off sequence, and a minifig plays its defeat sequence. Each branch follows
	/// the Defeat link when its sequence is missing. Knowledge is cleared on every call.
	/// </summary>
	public void OnDeath(bool hitWorldFloor = false)
	{
		Debug.Log("OnDeath(worldFloor: " + hitWorldFloor + ")");

		if(_knowledgeSystem != null)
		{
			_knowledgeSystem.ClearAllKnowledge();
		}

		if(_isDead == false)
		{
			_isDead = true;

			if (isMech && Facades<FlowFacade>.Instance != null)
			{
				Facades<FlowFacade>.Instance.SetFlowCondition("didLose", true);
			}

			if(isMech && hitWorldFloor == false)
			{
				if (Game.Instance.mechToMiniActionSequence != null)
				{
					Debug.Log("playing mech to mini seq");
					Game.Instance.mechToMiniActionSequence.BeginSequence();
				}
				else
				{
					Debug.Log("straight cut mech defeat");
					Facades<FlowFacade>.Instance.FollowLink("Defeat");
				}
			}
			else if (isMech && hitWorldFloor == true)
			{
				if(Game.Instance.mechToMiniFallOffLevelActionSequence != null)
				{
					Game.Instance.mechToMiniFallOffLevelActionSequence.BeginSequence();
				}
				else
				{
					Facades<FlowFacade>.Instance.FollowLink("Defeat");
				}
			}
			else if(Game.Instance.minifigDefeatActionSequence == null)
			{
				Facades<FlowFacade>.Instance.FollowLink("Defeat");
			}
			else
			{
				Game.Instance.minifigDefeatActionSequence.BeginSequence();
			}
		}
		else
		{
			// Later calls act only when a fall off the level interrupts a running mech-to-mini
			// sequence; that sequence is replaced by the fall-off sequence.
			if(Game.Instance.mechToMiniActionSequence != null && Game.Instance.mechToMiniActionSequence._pIsActiveSequence == true && hitWorldFloor == true)
			{
				Game.Instance.mechToMiniActionSequence.CancelSequence();

				Debug.Log("Changing from regular mini->mech sequence to fall off sequence");

				if (Game.Instance.mechToMiniFallOffLevelActionSequence != null)
				{
					Game.Instance.mechToMiniFallOffLevelActionSequence.BeginSequence();
				}
				else
				{
					Facades<FlowFacade>.Instance.FollowLink("Defeat");
				}
			}
		}
	
	}

	/// <summary>
	/// Rebuilds _secondaryWeapons with one slot per attach point; a slot stays null if the pool
	/// returns nothing.
	/// </summary>
	public void AttachSecondaryWeapons()
	{
		if(secondaryWeaponAttachPoints == null)
		{
			return;
		}

		int count = secondaryWeaponAttachPoints.Length;
		_secondaryWeapons = new Weapon[count];

		for( int i = 0; i < count; ++i)
		{
			var attachPoint = secondaryWeaponAttachPoints[i];

			var go = ObjectPool.Instantiate(secondaryWeapon, attachPoint.position, Quaternion.identity);

			if(go != null)
			{
				// The offset delay set below grows with the index, e.g. with the default 0.25 s
				// step, three points get 0, 0.25 and 0.5 s.
				Weapon weapon = go.GetComponent<Weapon>();
				
				// This is here just for the visual effect... the damage just shows up at a slightly different time.
				weapon._pOffsetDelay = i * secondaryWeaponOffsetDelay;

				weapon._pIsEquipped = true;
				weapon._pOwnerPlayer = this;
				weapon._pIsSecondaryWeapon = true;

				// Parented and aligned so the weapon moves and points with its attach point.
				go.transform.parent = attachPoint;
				go.transform.forward = attachPoint.forward;

				_secondaryWeapons[i] = weapon;
			}

		}
	}

	/// <summary>
	/// Spawns the named weapon from the pool and makes it the primary weapon; nothing happens when
	/// either hand or the pool is missing. The left hand is used by default, the right when
	/// isRightHanded is set, and specificWeaponAttachmentPoint overrides both.
	/// </summary>
	public void AttachWeapon(string weaponName)
	{
		if(leftHand == null)
		{
			return;
		}
		
		if(rightHand == null)
		{
			return;
		}

		if(ObjectPool._pInstance == null)
		{
			return;
		}

		Transform attachPoint = leftHand;

		if(isRightHanded)
		{
			attachPoint = rightHand;
		}

		// A specific attachment point overrides the hand, e.g. for actions that fire with the right hand (single shot).
		if(specificWeaponAttachmentPoint != null)
		{
			attachPoint = specificWeaponAttachmentPoint;
		}

		GameObject weapon = ObjectPool.Instantiate(weaponName, attachPoint.position, Quaternion.identity);

		if(weapon != null)
		{
			Weapon weaponComponent = weapon.GetComponent<Weapon>();
			weaponComponent._pIsEquipped = true;
			weaponComponent._pOwnerPlayer = this;

			weapon.transform.parent = attachPoint;

			// The weapon points along the line from the attach point's parent to the attach point,
			// so the attach point needs a parent.
			Vector3 vecToParent = attachPoint.transform.position - attachPoint.parent.transform.position;
			vecToParent.Normalize();
			weapon.transform.forward = vecToParent;

			// Becomes the weapon returned by _pWeapon.
			_weapon = weaponComponent;
		}
	}

	/// <summary>
	/// Duplicate registrations are ignored, so each enemy appears at most once.
	/// </summary>
	public void RegisterEnemyThreat( Enemy other )
	{
		if( !_threatList.Contains( other ) )
		{
			_threatList.Add( other );
		}
	}

	public void RemoveEnemyThreat( Enemy other )
	{
		if( _threatList.Contains( other ) )
		{
			_threatList.Remove( other );
		}
	}

	/// <summary>
	/// Finds the enemy among current threats by its Unity instance id.
	/// </summary>
	public void RemoveEnemyThreat(int enemyInstanceId)
	{
		if(FindEnemyInPersonalList(enemyInstanceId, ref _dummyEnemy) == true)
		{
			RemoveEnemyThreat(_dummyEnemy);

		}

		_dummyEnemy = null;
	}

	public bool IsEnemyThreat(Enemy enemy)
	{
		if (_threatList == null) { return false; }

		return _threatList.Contains(enemy);
	}

	/**
	 * 	This is here as a backup incase the enemies are destroyed before they register themselves as despawning.
	 */
	public void ValidateThreatList()
	{
		// Uses a manual index so that after RemoveAt, the element shifted into slot i is checked
		// before moving on; e.g. [null, a, null, b] ends as [a, b].
		if(_threatList != null)
		{
			int listLen = _threatList.Count;
			int i = 0;

			while( i < listLen )
			{
				if(_threatList[i] == null || _threatList[i]._pExists == false)
				{
					Debug.Log("Removing non-existant threat!");
					_threatList.RemoveAt(i);
					listLen--;
				}
				else
				{
					i++;
				}
			}
		}
	}

	/// <summary>
	/// Stops player-driven movement and cancels damage VFX; while inactive, LateUpdate skips VFX
	/// and the shake-off update.
	/// </summary>
	public void OnControlDisabled()
	{
		_pActivePlayer = false;
		_driveVel = Vector3.zero;

		_vfxHandler.CancelAll();

		Debug.Log(name + " Disabled");
	}

	/// <summary>
	/// Restores full health through the property, so the dead flag clears. Also clears every global
	/// boost, zeroes both drive and physics velocity, and stops camera shake.
	/// </summary>
	public void OnControlEnabled()
	{	
		_pActivePlayer = true;
		_pCurrentHealth = maxHealth;
		 

		GlobalInGameData._pBoostJump = false;
		GlobalInGameData._pBoostMelee = false;
		GlobalInGameData._pBoostRanged = false;
		GlobalInGameData._pBoostSpeed = false;

		_pDriveVel = Vector3.zero;
		_pPhysicsBody.Velocity = Vector3.zero;
		Game.Instance.gameCamera._pCameraShake = false;
	}

	//Player Updates
	public void UpdateControls(GameUserInputFacade input, float dt)
	{
		if(Game.Instance == null)
		{
			return;
		}

		if(Game.Input == null)
		{
			return;
		}

		if(Game.Instance._pPaused == true)
		{
			return;
		}

		if(Game.Instance._pGameWon == true)
		{
			return;
		}

		if(_cutsceneControlled == true)
		{
			return;
		}

		//Get input for direction and just determine the orientation of the player
		if(Game.Instance != null && Game.Instance.gameCamera != null)
		{
			// Taken relative to the game camera, so movement follows the view.
			Vector3 inputDir = input.GetHorizontalMovementRelativeTo(Game.Instance.gameCamera.transform);

			// Only face a new direction if there is input, so the player keeps its direction when the input stops.
			if (inputDir != Vector3.zero)
			{
				_inputDeterminedOri = inputDir;
			}
		}

		// Firing follows the held button each frame, which also switches weapon drawing through
		// _pIsFiring.
		_pIsFiring = input.FireHeld;
		_animController.UpdateControls(input, dt);

		HUD.Instance.UpdateInput();
	}

	/// <summary>
	/// Compares only the x signs of the offset to each threat and of the target direction, so a
	/// threat at any distance on the facing side counts. E.g. a threat at x 5, the player at x 2
	/// and a target direction x of 0.8 give +1 on both sides, so the result is true. An empty list
	/// gives false.
	/// </summary>
	public bool IsFacingEnemy()
	{
		for (int i = 0; i < _threatList.Count; i++)
		{
			if (Mathf.Sign( (_threatList[i].transform.position - transform.position).x) == Mathf.Sign(_pTargetDirection.x))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Lighting and visibility run even while paused or after winning; the rest stops then, and
	/// during cutscenes.
	/// </summary>
	protected override void Update()
	{
		if(Game.Instance._pActiveCamera != null && _skinMeshRenderer != null)
		{
			Vector4 camDir = new Vector4(Game.Instance._pActiveCamera.transform.forward.x, Game.Instance._pActiveCamera.transform.forward.y, Game.Instance._pActiveCamera.transform.forward.z, 1.0f);

			if (_skinMeshRenderer.sharedMaterial.HasProperty("_LightDirection"))
			{
				// Shaders get the negated camera forward as their light direction, while the
				// clutchers receive the camera direction without negation.
				_skinMeshRenderer.sharedMaterial.SetVector("_LightDirection", -camDir);
				clutchingJumpers.UpdateLightDirection(camDir);
			}

			if (mechPilot != null)
			{
				MeshRenderer mechPilotRenderer = mechPilot.GetComponent<MeshRenderer>();
				if (mechPilotRenderer != null)
				{
					mechPilotRenderer.sharedMaterial.SetVector("_LightDirection", -camDir);
				}
			}

			if (additionalManualLightObjects != null)
			{
				for (int i = 0, iS = additionalManualLightObjects.Length; i < iS; i++)
				{
					if (additionalManualLightObjects[i] == null) { continue; }

					additionalManualLightObjects[i].sharedMaterial.SetVector("_LightDirection", -camDir);
				}
			}

			// A mech instance hides while the game's current player is not a mech, e.g. after
			// switching to the minifig; any instance hides when rendering is turned off.
			if ((isMech == true && Game.Instance.player.isMech == false) || _pRenderingEnabled == false)
			{
				if (extraRenderableParts != null)
				{
					for (int i = 0, iS = extraRenderableParts.Length; i < iS; i++)
					{
						extraRenderableParts[i].enabled = false;
					}
				}

				if (_skinMeshRenderer.enabled)
				{
					_skinMeshRenderer.enabled = false;
				}
			}
			else
			{
				if (extraRenderableParts != null)
				{
					for (int i = 0, iS = extraRenderableParts.Length; i < iS; i++)
					{
						extraRenderableParts[i].enabled = true;
					}
				}

				if (_skinMeshRenderer.enabled == false)
				{
					_skinMeshRenderer.enabled = true;
				}
			}
		}

		if(Game.Instance._pPaused || Game.Instance._pGameWon)
		{
			return;
		}

		if(_cutsceneControlled == true)
		{
			return;
		}

		UpdateKnowledgeAndTarget();

		// This avoids conflict between the shakeoff and the swipe animations
		if (_clutcherShakeoffTime != -1 && Game.Instance._pTime >= _clutcherShakeoffTime && clutchingJumpers._pCurrentClutcher != 0)
		{
			// Runs once the scheduled time has passed and a clutcher is attached;
			// ShakeOffClutchers clears the schedule only when clutching meshes exist.
			ShakeOffClutchers();
		}

		if(isMech == false)
		{
			// A non-mech has its max health forced to 3 every frame, whatever the inspector value.
			maxHealth = 3.0f;
		}
		else if(_lastKnownHealthUpgradeLevel != GlobalInGameData._pUpgradeLevelHealth)
		{
			// Only update this if we've changed this.
			_lastKnownHealthUpgradeLevel = GlobalInGameData._pUpgradeLevelHealth;
			// For a mech, the health upgrade level is used directly as max health.
			maxHealth = GlobalInGameData._pUpgradeLevelHealth;

			// Heal to the new maximum when the health upgrade changes.
			HealMax();
		}

		// Caps health after a max change or an overheal, e.g. HealPip from 2.5 with a max of 3
		// gives 3.5, which is brought back to 3 here.
		if(_currentHealth > maxHealth)
		{
			_currentHealth = maxHealth;
		}

		UpdateShield();

		base.Update();

	}

	/// <summary>
	/// Priority: auto-face a threat when enabled, then face the best threat during a heavy melee
	/// unless the target is collateral, otherwise use the last input direction. The result is
	/// flattened to horizontal and normalised before the base class turns toward it.
	/// </summary>
	protected override void UpdateFacing()
	{
		// No rotations in cutscenes!
		if (!Game.Instance._pInActionSequence)
		{
			if (GameDefines.GlobalDefines._cUseAutoFaceThreat == true && _pHasThreat == true && _knowledgeSystem != null)
			{
				_knowledgeSystem.GetBestThreatDir(ref _targetDirection);
			}
			else if (_animController._pCurrentMove == AnimationController.MOVES.AM_MELEE_HEAVY)
			{
				if(_pHasCollateralTarget == false)
				{
					_knowledgeSystem.GetBestThreatDir(ref _targetDirection);
				}
			}
			else
			{
				_targetDirection = _inputDeterminedOri;
			}


			_targetDirection.y = 0;
			_targetDirection.Normalize();

			base.UpdateFacing();
		}
	}

	void UpdateKnowledgeAndTarget()
	{
		if (_knowledgeSystem != null)
		{
			_knowledgeSystem.Update();
		}
	}
	
	/// <summary>
	/// Runs only for the active player, and not while paused or after winning.
	/// </summary>
	protected override void LateUpdate()
	{
		if(Game.Instance._pPaused || Game.Instance._pGameWon)
		{
			return;
		}
		
		if(_activePlayer == false)
		{
			return;
		}

		_vfxHandler.UpdateVFX();

		// For smoking stars on shakeoff
		clutchingJumpers.UpdateShakeOff();

		base.LateUpdate();
	}

	/// <summary>
	/// Fills pos only when a knowledge system exists and reports a threat; otherwise pos is
	/// untouched and false is returned.
	/// </summary>
	public bool GetThreatPos(ref Vector3 pos)
	{
		if(_knowledgeSystem == null)
		{
			return false;
		}

		if(_pHasThreat == false)
		{
			return false;
		}

		return _knowledgeSystem.GetBestThreatPos(ref pos);
	}

	public bool OnHandCollision(PhysicsBody otherBody)
	{
		return _pAnimController.OnHandCollision(otherBody);
	}

	/// <summary>
	/// Only a surface whose normal has y below 0.5 gets the drive velocity converted into physics
	/// space; for a unit normal that is a surface more than 60 degrees from flat. A flat floor
	/// normal of (0,1) yields zero.
	/// </summary>
	public Vector2 GetSurfaceVelocity(Vector2 surfaceNormal)
	{
		Vector2 result = Vector2.zero;
		
		if(surfaceNormal.y < 0.5f && _isUsingPhysicsBody && _pPhysicsBody.PhysicsWorldRef != null)
		{
			result = _pPhysicsBody.PhysicsWorldRef.SceneToPhysicsDirection(_driveVel, _pPhysicsBody.Position);
		}

		return result;
	}

	/// <summary>
	/// Friction and bounce come from the inspector values, whatever the surface normal.
	/// </summary>
	public float GetSurfaceFriction(Vector2 surfaceNormal)
	{
		return _driveFriction;
	}
	public float GetSurfaceRestitution(Vector2 surfaceNormal)
	{
		return _dynamicBounce;
	}

	/// <summary>
	/// Does nothing, and keeps the scheduled time, when there are no clutching meshes.
	/// </summary>
	public void ShakeOffClutchers()
	{
		if (clutchingJumpers.clutchingMeshes.Length > 0)
		{
			_clutcherShakeoffTime = -1;
			clutchingJumpers.ShakeOffClutchers();
		}
	}

	/// <summary>
	/// Adds one whole point while below max, so a fractional health can pass max until Update
	/// clamps it.
	/// </summary>
	public void HealPip()
	{
		if (_currentHealth < maxHealth)
		{
			_currentHealth ++;
		}
	}

	/// <summary>
	/// Writes the field directly, so unlike the _pCurrentHealth setter it leaves the dead flag as
	/// it was.
	/// </summary>
	public void HealMax()
	{
		_currentHealth = maxHealth;
	}

	/// <summary>
	/// Collision callback from the physics body. It returns true for an inactive player, for
	/// collateral and for any body not tagged as ignored or as an enemy. It returns false for
	/// ignored bodies, for enemies without an Enemy component, and after a squish, clutch or flip.
	/// A hurting touch returns the enemy's own collision reaction, except that a mech touched from
	/// straight above or below gets false.
	/// </summary>
	public bool OnCollisionWith(PhysicsBody otherBody, ref Result result)
	{
		if (_activePlayer == false)
		{
			return true;
		}

		if (otherBody.CompareTag( "IgnoreCharacterCollision" ))
			return false;

		if (otherBody.CompareTag("Collateral"))
		{
			return true;
		}

		if (otherBody.CompareTag("Enemy"))
		{
			Enemy removableEnemy = otherBody.GetComponent<Enemy>();

			if (removableEnemy == null)
			{
				return false;
			}

			// Cases are checked in order: already squished, a minifig landing on it, a mech
			// touching it, a sliding minifig, and otherwise the touch hurts the player.
			if (removableEnemy.isSquishable && removableEnemy._pIsSquished)
			{
				// Dead enemy, don't care
				return false;
			}
			else if (removableEnemy.isSquishable && _animController._pAnimFalling && !isMech)
			{
				// Going to land on a dude!
				removableEnemy.Squish();
				_animController.OnEnemyHeadJump();
			}
			else if (isMech && removableEnemy.isSquishable)
			{
				// A jumping enemy attaches to the mech as a clutcher and is despawned.
				if (removableEnemy._pJumping)
				{
					// Flying off in a tizz

					// This resets the shakeoff timer
					if (clutchingJumpers != null)
					{
						// Always add attaching clutchers in air, but only start the shakeoff if this isn't the first attachment
						if (_clutcherShakeoffTime == -1)
						{
							// Shake-off becomes due once the current jumper shake delay has
							// passed.
							_clutcherShakeoffTime = Game.Instance._pTime + GlobalInGameData._pCurrentDelayJumperShake;
						}

						// When AddClutcher reports true, the schedule is cleared again.
						bool wasAdded = clutchingJumpers.AddClutcher(removableEnemy._pMesh, removableEnemy.clutchAttachSounds);
						if(wasAdded == true)
						{
							_clutcherShakeoffTime = -1;
						}
					}

					removableEnemy.Despawn();
				}
				else
				{
					// Standing around waitin' for ya.
					removableEnemy.Squish();
				}
			}
			else if (_pIsSliding && canSlideAttack && removableEnemy.isSquishable && !isMech)
			{
				removableEnemy.Flip();
			}
			else
			{
				// For debugging collider/normal conflicts.
				if (DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.CONTACTS))
				{
					if(result != null && _pPhysicsBody != null && _pPhysicsBody.PhysicsWorldRef != null)
					{
						Vector3 pos = new Vector3(result._position.x, result._position.y, 0);
						Vector3 dir = new Vector3(result._normal.x, result._normal.y, 0);

						dir = _pPhysicsBody.PhysicsWorldRef.PhysicsToSceneDirection(dir, pos);
						pos = _pPhysicsBody.PhysicsWorldRef.PhysicsToScenePoint(pos);

						if(result._normal == Vector2.up)
						{
							Debug.DrawRay(pos, dir, Color.cyan, 2.0f);
							Debug.Log("---------------UUUUPPPP--------------");
						}
						else if(result._normal == -Vector2.up)
						{
							Debug.DrawRay(pos, dir, Color.green, 2.0f);
							Debug.Log("---------------DDDDOOOOWWWWNNNN--------------");
						}
					}
				}

				// TakeDamage may ignore this touch, e.g. while invulnerable, in which case it
				// returns false.
				bool weDied = TakeDamage(_cEnemyTouchDamage, false, removableEnemy.transform.position, DAMAGE.DIRECT);

				if(weDied == false && _pIsInvulnerable == false)
				{
					// Only show hit VFX if we're not already invulnerable.
					ShowHitVFX();
				}

				// Allows the mech to pass through enemies met from directly above or below.
				if(isMech == true && result != null)
				{
					if(result._normal == Vector2.up || result._normal == -Vector2.up)
					{
						return false;
					}
				}

				return removableEnemy.GetCollisionReaction();
			}

			return false;
		}

		return true;
	}
	/// <summary>
	/// Grants 1.5 s of invulnerability from now and starts the whiteout effect; UpdateShield uses
	/// the same end time.
	/// </summary>
	public void ShowHitVFX()
	{
		_pInvincibleEndTime = Game.Instance._pTime + 1.5f;
		_vfxHandler.StartWhiteout();
	}

	/// <summary>
	/// Only one shield exists at a time; it is spawned from the pool and parented to the player.
	/// </summary>
	public void ActivateShield()
	{
		if(_activeShield != null)
		{
			return;
		}

		_activeShield = ObjectPool.Instantiate(shieldName, transform.position, Quaternion.identity);
		_activeShield.transform.parent = transform;
	}

	public void DeactivateShield()
	{
		if(_activeShield == null)
		{
			return;
		}

		// Unparented before going back to the pool so it no longer follows the player.
		_activeShield.transform.parent = null;
		ObjectPool.DestroyObject(_activeShield);
		_activeShield = null;
	}

	/// <summary>
	/// Removes the shield once timed invulnerability ends. In its last 2 s it blinks while
	/// sin(shieldTime*20) is positive, switching about every 0.16 s; at 1.0 s left, sin(20) is
	/// about 0.91, so it shows.
	/// </summary>
	private void UpdateShield()
	{
		if(Game.Instance == null)
		{
			return;
		}

		if(_activeShield == null)
		{
			return;
		}

		float shieldTime = _pInvincibleEndTime - Game.Instance._pTime;
		if(_pIsInvulnerable == false || shieldTime <= 0.0f)
		{
			DeactivateShield();
		}
		else
		{
			float nearTime = 2.0f;
			float flickerSpeed = 20.0f;
			
			if(shieldTime <= nearTime)
			{
				_activeShield.SetActive( ( Mathf.Sin(shieldTime * flickerSpeed) > 0.0f ) );
			}
		}
	}

	public void ResetToStartPosition()
	{
		// Velocity is zeroed before moving so the body carries no old motion into the start
		// position.
		_pPhysicsBody.SceneVelocity = Vector3.zero;
		SetPosition(_startingPos);
	}

	/// <summary>
	/// An id not among the meleeStrikes moveIDs throws KeyNotFoundException.
	/// </summary>
	public MeleeStrikeInfo GetMeleeStrikeInfo(int moveID)
	{
		return _strikeInfoLookup[moveID];
	}

	/// <summary>
	/// Asks the physics body for the ground it will land on within _predictLandingLookAheadTime
	/// seconds; without an enabled body it returns null and both outputs stay zero. Any ground
	/// found is tinted red.
	/// </summary>
	private PhysicsBody DoLandingPrediction(out float landHeight, out float landTime)
	{
		PhysicsBody result = null;

		landHeight = landTime = 0;

		if (_isUsingPhysicsBody)
		{
			result = _pPhysicsBody.FindGround(_predictLandingLookAheadTime, out landHeight, out landTime);
			if (result != null)
			{
				// For debugging
				result.DebugColour = Color.red;
			}
		}

		return result;
	}

	/// <summary>
	/// Sets the transform and the physics body together so their positions stay the same.
	/// </summary>
	public void SetPosition( Vector3 pos )
	{
		transform.position = pos;

		if (_pPhysicsBody != null)
		{
			_pPhysicsBody.ScenePosition = pos;
		}
	}

	public bool FindEnemyInPersonalList(int uId, ref Enemy enemy)
	{
		// Reset first, so a miss returns false with enemy null; null list entries are skipped.
		enemy = null;

		if (_pThreatList == null) { return false; }
		if (_pThreatList.Count == 0) { return false; }

		int len = _pThreatList.Count;
		for (int i = 0; i < len; i++)
		{
			if (_pThreatList[i] == null) { continue; }

			if (_pThreatList[i].GetInstanceID() == uId)
			{
				enemy = _pThreatList[i];
				return true;
			}
		}

		return false;
	}

	#region Protected And Private Methods

	/// <summary>
	/// Builds the knowledge system once and reuses it on later calls; OnDestroy shuts it down.
	/// </summary>
	protected override void CreateAndInitialiseKnowledge()
	{
		if(_knowledgeSystem == null)
		{
			_knowledgeSystem = new KnowledgeSystemPlayer();
			_knowledgeSystem.Initialise(this);
		}
	}

	#endregion
}
