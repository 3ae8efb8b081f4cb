/*
 * Moves an enemy across a level's path-node graph toward the player, switches to an attack state
 * within range, and retreats when the player gets too close. Update gives up early on pause, a won
 * game, action sequences, death or an inactive sub-behaviour. It then resolves the path node under
 * the current ground and runs the update for the current state. While moving, ReplanMove asks
 * PathFinder for a route into the shared _routeToPlayer list, and GetLink picks the outgoing link
 * of the current node that leads to the route's last entry. That link's walk direction sets the
 * drive velocity; jump links first line the enemy up on the link's start point and then call
 * StartJump. The squished and flipped states wait one second and then despawn.
 */
using UnityEngine;

public class Behaviour_SeekPlayer : BehaviourBase
{
	private Enemy _enemy;
	private BoxCollider _currentCollider;
	private PathNode _currentNode;
	private PhysicsBody _lastKnownGround;
	private bool _thisNodeIsJump;
	private float _squishStartTime;
	private bool _isSquishFirstUpdate;
	/// <summary>
	/// Filled by reference from PathFinder.Find, for both chase routes and escape routes.
	/// </summary>
	private BetterList< PathNode > _routeToPlayer;
	private int _currentRouteIndex;
	private LevelPaths _currentPath;
	private PathNodeLink _currentLink;
	/// <summary>
	/// Absolute game time before which a non-retreat replan is skipped.
	/// </summary>
	private float _timeUntilNextReplan;

	private bool _jumpWalkDirInDirectionOfTravel;
	private bool _isBackingOff;
	private float _lastBackOffTime;
	/// <summary>
	/// Player position taken when a retreat starts. The retreat ends once the enemy's squared
	/// distance from this point reaches escapedPlayerDistance.
	/// </summary>
	private Vector3 _playerPosAtStartOfBackOff;

	private STATE_BEH_BASICF _state;
	private bool _lastNodeWasJump;
	private bool _seekingToNodeCenter;
	private Vector3 _nodeCenter;
	private bool _motionPaused;
	private float _pauseMotionTime;
	private bool _isSquished;
	/// <summary>
	/// Set while the fivefold rubber-band speed is in use. Each place that stops the boost clears
	/// it and zeroes or scales the body velocity, so the extra speed does not carry over.
	/// </summary>
	private bool _wasRubberBanding;

	private float _cReplanTime = 1.0f;
	public bool rubberBand = true;
	/// <summary>
	/// Compared against the squared distance to the player passed in from Update. The default 8
	/// means farther than about 2.83 units.
	/// </summary>
	public float rubberBandDistance = 8.0f;

	private enum STATE_BEH_BASICF
	{
		IDLE,
		MOVING,
		ATTACKING,
		SQUISHED,
		FLIPPED,
		INVALID,
	}

	private const float _cDistForJump = 0.7f;
	/// <summary>
	/// Also used as a dot-product threshold: 0.4 is about 66 degrees between a direction and a
	/// link's walk direction.
	/// </summary>
	private const float _cDistToNodeForNext = 0.4f;
	/// <summary>
	/// Compared against a squared distance, so the jump starts within about 0.32 units of the link
	/// start.
	/// </summary>
	private const float _cCenterDistance = 0.1f;
	private const float _cMinPlayerYDistance = 0.05f;
	/// <summary>
	/// Seconds spent squished or flipped before despawning.
	/// </summary>
	private const float _cSquishedTime = 1.0f;

	private const string _cTagEnemy = "Enemy";

	private void Awake()
	{
		_enemy = GetComponent< Enemy >();
		_routeToPlayer = new BetterList< PathNode >();
		Initialise();
	}

	#region OVERRIDES
	public override void Initialise()
	{
		_state = STATE_BEH_BASICF.IDLE;
		_currentCollider = null;
		_currentNode = null;
		_routeToPlayer.Clear();
		_currentLink = null;
		_motionPaused = false;
		_isSquished = false;
		// _currentPath is only resolved when the body, its world and the path manager all exist;
		// otherwise it keeps its previous value.
		if (_enemy._pPhysicsBody == null)
		{
			Debug.LogWarning( "Enemy [" + name + "] has no physics body!" );
		}
		else if (_enemy._pPhysicsBody.PhysicsWorldRef == null)
		{
			Debug.LogWarning( "Enemy [" + name + "]'s physics body has no world ref!" );
		}
		else if (LevelPathManager._pInstance != null)
		{
			_currentPath = LevelPathManager._pInstance.GetLevelPathForPhysicsWorld( _enemy._pPhysicsBody.PhysicsWorldRef );
		}
		else
		{
			Debug.LogWarning( "Enemy [" + name + "] could not position because there is no level path manager!" );
		}
	}

	public override void OnHitReaction()
	{
		ChangeState( STATE_BEH_BASICF.IDLE );
	}

	public override void OnSubBehaviourEnable()
	{
		// Clearing the hit flag first stops the first active Update from taking the hit branch.
		_enemy._pIsHit = false;
		Initialise();
		ChangeState( STATE_BEH_BASICF.IDLE );
	}

	public override void OnSubBehaviourDisable()
	{
		ChangeState( STATE_BEH_BASICF.IDLE );
	}

	public override void OnDeath( bool useFX = true )
	{
		// A sub-behaviour that is not active ignores death; a standalone or active one passes it
		// to the base.
		if (_pIsSubBehaviour && !_pIsActiveSub)
		{
			return;
		}

		base.OnDeath( useFX );
	}

	private void Update()
	{
		if (Game.Instance._pPaused || Game.Instance._pGameWon || Game.Instance._pInActionSequence)
		{
			_enemy._pDriveVel = Vector3.zero;
			// During an action sequence the state is also forced to idle every frame and the
			// animation is updated, so the enemy stands still.
			if ((Game.Instance._pInActionSequence))
			{
				ChangeState( STATE_BEH_BASICF.IDLE );
				_enemy.UpdateAnimation();
			}
			return;
		}

		if (_enemy._pDeathBehaviour != null && _enemy._pDeathBehaviour._pIsDead)
		{
			return;
		}

		if ( _pIsSubBehaviour && !_pIsActiveSub )
		{
			return;
		}

		if (_enemy._pIsHit)
		{
			// A hit consumes the flag and stops the enemy for one frame, facing the player. The y
			// component is zeroed after normalising, so the direction is not unit length.
			Vector3 target = Game.Instance.player.transform.position - _enemy.transform.position;
			target.Normalize();
			target.y = 0.0f;
			_enemy._pTargetDirection = target;
			_enemy._pDriveVel = Vector3.zero;
			_enemy._pIsHit = false;
			return;
		}

		float distToPlayer = (Game.Instance.player.transform.position - transform.position).sqrMagnitude;

		// The node is looked up lazily, once the enemy is standing on something.
		if ( _currentCollider == null && _enemy._pPhysicsBody.IsOnGround ) { RefreshCurrentNode(); }

		// Leaving idle happens here and not in UpdateState: a node must be known and the player
		// must be in the same physics world.
		if ( _currentNode != null && _state == STATE_BEH_BASICF.IDLE && Game.Instance.player._pPhysicsBody.PhysicsWorldRef == _enemy._pPhysicsBody.PhysicsWorldRef ) { ChangeState( STATE_BEH_BASICF.MOVING ); }

		UpdateState( distToPlayer );
	}
	#endregion

	#region STATES
	private void ChangeState( STATE_BEH_BASICF newState )
	{
		// Every exit from attacking notifies the attack behaviour, including
		// ChangeState(ATTACKING) while already attacking, which ends and then restarts the attack.
		if ( _state == STATE_BEH_BASICF.ATTACKING )
		{
			OnEndAttack();
		}

		_state = newState;

		switch (_state)
		{
			case STATE_BEH_BASICF.IDLE:      OnStartIdle();			break;
			case STATE_BEH_BASICF.MOVING:    OnStartMove();			break; 
			case STATE_BEH_BASICF.ATTACKING: OnStartAttack();		break;
			case STATE_BEH_BASICF.SQUISHED:  OnStartSquished();		break;
			case STATE_BEH_BASICF.FLIPPED:   OnStartFlip();			break;
		}
	}

	private void UpdateState( float distToPlayer)
	{
		switch (_state)
		{
			case STATE_BEH_BASICF.MOVING:    UpdateMove( distToPlayer );		break; 
			case STATE_BEH_BASICF.ATTACKING: UpdateAttack();				break;
			case STATE_BEH_BASICF.SQUISHED:  UpdateSquished();				break;
			case STATE_BEH_BASICF.FLIPPED:   UpdateFlip();					break;
		}
	}

	private void RefreshCurrentNode()
	{
		if (_enemy._pPhysicsBody.IsOnGround) 
		{
			// The ground's BoxCollider is the key for the path-node lookup. _lastKnownGround lets
			// UpdateMove notice when the ground changes.
			_currentCollider = _enemy._pPhysicsBody.Ground.GetComponent< BoxCollider >();
			_currentNode = LevelPathManager._pInstance.GetPathNode( _currentCollider );
			_lastKnownGround = _enemy._pPhysicsBody.Ground;
		}
	}	

	private void OnStartSquished()
	{
		Game.Instance.player.RemoveEnemyThreat( _enemy );
		_squishStartTime = Game.Instance._pTime;
		_isSquishFirstUpdate = true;
		_enemy._pDriveVel = Vector3.zero;
	}

	private void UpdateSquished()
	{
		if ( _isSquishFirstUpdate )
		{
			// Only on the first squished frame, an airborne enemy is pushed downward by an impulse
			// of 4.
			if ( !_enemy._pPhysicsBody.IsOnGround )
			{
				_enemy._pPhysicsBody.ApplySceneImpulse( -Vector2.up * 4.0f );
			}
			_isSquishFirstUpdate = false;
		}
		if ( Game.Instance._pTime > (_squishStartTime + _cSquishedTime) )
		{
			// Going idle first clears the route and the drive velocity before despawning.
			ChangeState( STATE_BEH_BASICF.IDLE );
			_enemy.Despawn();
		}
	}

	private void OnStartFlip()
	{
		Game.Instance.player.RemoveEnemyThreat( _enemy );
		_squishStartTime = Game.Instance._pTime;
		_enemy._pDriveVel = Vector3.zero;
	}

	private void UpdateFlip()
	{
		if ( Game.Instance._pTime > (_squishStartTime + _cSquishedTime) )
		{
			// The mission trigger fires only if the enemy is dead when the flip time runs out.
			if (_enemy._pIsDead)
			{
				MissionTrigger trigger = GetComponent< MissionTrigger >();
				if (trigger != null)
				{
					trigger.OnTrigger();
				}
			}
			ChangeState( STATE_BEH_BASICF.IDLE );
			_enemy.Despawn();
		}
	}

	private void OnStartAttack()
	{
		// Any rubber-band speed is cancelled so the attack starts from rest.
		if (_wasRubberBanding)
		{
			_wasRubberBanding = false;
			_enemy._pPhysicsBody.Velocity = Vector2.zero;
		}
		if ( _enemy._pAttackBehaviour != null )
		{
			_enemy._pAttackBehaviour.OnStartAttack();
		}
	}

	private void OnStartIdle()
	{
		_routeToPlayer.Clear();
		_currentLink = null;
		_currentRouteIndex = 0;
		_enemy._pDriveVel = Vector3.zero;
	}

	private void ReplanMove( bool backOff = false )
	{
		// A retreat bypasses the timer. Either kind of replan pushes the next normal replan 1
		// second ahead.
		if ( Game.Instance._pTime > _timeUntilNextReplan || backOff )
		{
			_timeUntilNextReplan = Game.Instance._pTime + _cReplanTime;
			if ( !backOff )
			{
				FindRouteToPlayer();
			}
			else
			{
				FindEscapeRoute();
			}
		}
	}

	private void FindRouteToPlayer()
	{
		if ( _currentPath == null && _enemy._pPhysicsBody != null && LevelPathManager._pInstance != null)
		{
			_currentPath = LevelPathManager._pInstance.GetLevelPathForPhysicsWorld( _enemy._pPhysicsBody.PhysicsWorldRef );
		}

		if ( _currentNode == null )
		{
			RefreshCurrentNode();
		}

		PathFinder._pInstance.Find( _currentPath, _currentNode, Game.Instance.player.transform.position, ref _routeToPlayer );
		// An empty result leaves _currentLink and _currentRouteIndex as they were.
		if ( _routeToPlayer.Count == 0 ) { return; }
		// The link target is always the route's last entry.
		_currentRouteIndex = _routeToPlayer.Count - 1;
		_currentLink = GetLink();
	}

	private void FindEscapeRoute()
	{
		if ( _currentPath == null && _enemy._pPhysicsBody != null && LevelPathManager._pInstance != null)
		{
			_currentPath = LevelPathManager._pInstance.GetLevelPathForPhysicsWorld( _enemy._pPhysicsBody.PhysicsWorldRef );
		}

		if ( _currentNode == null )
		{
			RefreshCurrentNode();
		}

		Vector3 playerPos = Game.Instance.player.transform.position;
		Vector3 myPos = transform.position;
		Vector3 backOff = (playerPos - myPos).normalized;
		// Escape point lies 3 units from the enemy, directly away from the player. Player (5,0,0)
		// and enemy (2,0,0) give direction (1,0,0) and escape point (-1,0,0).
		Vector3 escapePos = myPos - backOff * 3.0f;
		Debug.DrawLine( escapePos, escapePos + Vector3.up * 10.0f, Color.red );
		PathFinder._pInstance.Find( _currentPath, _currentNode, escapePos, ref _routeToPlayer );
		if ( _routeToPlayer.Count == 0 ) { return; }
		_currentRouteIndex = _routeToPlayer.Count - 1;
		_currentLink = GetLink();
	}

	private void UpdateMove(float distToPlayer)
	{
		if ( _enemy == null )
		{
			return;
		}

		// No steering while airborne. Any rubber-band speed is cut to 20% of its value.
		if ( !_enemy._pPhysicsBody.IsOnGround )
		{
			if (_wasRubberBanding)
			{
				_wasRubberBanding = false;
				_enemy._pDriveVel *= 0.2f;
				_enemy._pPhysicsBody.Velocity *= 0.2f;
			}
			if ( DebugRenderSettings.IsTypeEnabled( DebugRenderSettings.RENDER_TYPE.BEHAVIOUR) )
			{
				Debug.DrawLine( transform.position, transform.position + Vector3.up * 10.0f, Color.red );
			}
			return;
		}

		float minAttackDist = Game.Instance.player.isMech ? _enemy.minAttackDistanceMech : _enemy.minAttackDistance;
		float tooNearDist = _enemy.tooNearDistance;
		float escapedPlayerDist = _enemy.escapedPlayerDistance;
		
		float distPlayerSqr = (Game.Instance.player.transform.position - transform.position).sqrMagnitude;
		float playerDistFromStartOfBackFleeSqr = 999999.0f;
		if (_isBackingOff) { playerDistFromStartOfBackFleeSqr = (_playerPosAtStartOfBackOff - transform.position).sqrMagnitude; }

		bool shouldReplan = false;

		// The attack window is exclusive at both ends and is ignored during a retreat. Squared
		// distances are compared directly with the enemy's distance fields.
		if ( distPlayerSqr < minAttackDist &&
			 distPlayerSqr > tooNearDist &&
			 !_isBackingOff )
		{
			ChangeState( STATE_BEH_BASICF.ATTACKING );
			return;
		}
		else if ( distPlayerSqr <= tooNearDist )
		{
			// Start Backing Off
			_isBackingOff = true;
			// While too close, the replan and the player snapshot refresh at most every 3 seconds;
			// _isBackingOff stays set in between.
			if ((Game.Instance._pTime > _lastBackOffTime + 3.0f))
			{
				shouldReplan = true;
				_lastBackOffTime = Game.Instance._pTime;
				_playerPosAtStartOfBackOff = Game.Instance.player.transform.position;
			}
		}
		else if ( _isBackingOff && playerDistFromStartOfBackFleeSqr >= escapedPlayerDist )
		{
			// Stop Backing Off
			_isBackingOff = false;
			shouldReplan = false;
		}

		if ( Game.Instance.player._pPhysicsBody.PhysicsWorldRef != _enemy._pPhysicsBody.PhysicsWorldRef )
		{
			// Clearing the path makes FindRouteToPlayer resolve it again for the world the enemy
			// is in.
			_currentPath = null;
			ChangeState( STATE_BEH_BASICF.IDLE );
			if ( DebugRenderSettings.IsTypeEnabled( DebugRenderSettings.RENDER_TYPE.BEHAVIOUR) )
			{
				Debug.DrawLine( transform.position, transform.position + Vector3.up * 10.0f, Color.blue );
			}
			return;
		}

		// While retreating this passes true every frame, so an escape route is recomputed every
		// frame.
		ReplanMove( shouldReplan || _isBackingOff );

		if ( _currentLink != null )
		{
			// After a ground change the node and link are re-resolved. If no link leads to the
			// route target, one chase replan is tried, even during a retreat, and the frame is
			// abandoned if that also finds none.
			if ( _lastKnownGround != _enemy._pPhysicsBody.Ground )
			{
				RefreshCurrentNode();
				_currentLink = GetLink();
				if (_currentLink == null)
				{
					FindRouteToPlayer();
					_currentLink = GetLink();
					if (_currentLink == null)
					{
						if ( DebugRenderSettings.IsTypeEnabled( DebugRenderSettings.RENDER_TYPE.BEHAVIOUR) )
						{
							Debug.DrawLine( transform.position, transform.position + Vector3.up * 10.0f, Color.green );
						}
						return;
					}
				}
			}

			if ( _thisNodeIsJump )
			{
				// Both points are flattened onto the physics world's z = 0 plane, so depth does
				// not affect the distance.
				Vector3 targetPos = ConvertPointToPhysicsWorld( _currentLink._pVec1 );
				Vector3 pos = ConvertPointToPhysicsWorld( _enemy.transform.position );
				Vector3 dir = ( targetPos - pos ).normalized;
				dir.y = 0.0f;
				float distToCenter = ( targetPos - pos ).sqrMagnitude;

				if ( distToCenter <= _cCenterDistance )
				{
					if ( _wasRubberBanding )
					{
						_wasRubberBanding = false;
						_enemy._pPhysicsBody.Velocity = Vector2.zero;
					}
					_enemy._pTargetDirection = _currentLink._pWalkDirection;
					_enemy._pDriveVel = -_currentLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier;
					// Apex is 0.5 above the higher end of the link: ends at y 1 and y 3 give an
					// apex of 3.5.
					_enemy.StartJump( _currentLink._pVec2, Mathf.Max( _currentLink._pVec1.y, _currentLink._pVec2.y ) + 0.5f, 0 );
				}
				else
				{
					float rubberValue = 1.0f;
					if (rubberBand)
					{
						if (distToPlayer > rubberBandDistance)
						{
							rubberValue = 5.0f;
							_wasRubberBanding = true;
						}
						else if (_wasRubberBanding)
						{
							_wasRubberBanding = false;
							_enemy._pPhysicsBody.Velocity = Vector2.zero;
						}
					}
					// The enemy walks toward the jump start from either side. If the direction to
					// it lines up with the walk direction (dot > 0.4) it moves one way, otherwise
					// it reverses.
					float dirMod = Vector3.Dot( dir, _currentLink._pWalkDirection );
					if ( dirMod > _cDistToNodeForNext)
					{
						_jumpWalkDirInDirectionOfTravel = true;
						_enemy._pTargetDirection = _currentLink._pWalkDirection;
						_enemy._pDriveVel = -_currentLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier * rubberValue;
					}
					else
					{
						_jumpWalkDirInDirectionOfTravel = false;
						_enemy._pTargetDirection = -_currentLink._pWalkDirection;
						_enemy._pDriveVel = _currentLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier * rubberValue;
					}
				}
			}
			else
			{
				_enemy._pTargetDirection = _currentLink._pWalkDirection;
				// Far from the player the drive speed is multiplied by 5.
				float rubberValue = 1.0f;
				if (rubberBand)
				{
					if (distToPlayer > rubberBandDistance)
					{
						rubberValue = 5.0f;
						_wasRubberBanding = true;
					}
					else if (_wasRubberBanding)
					{
						_wasRubberBanding = false;
						_enemy._pPhysicsBody.Velocity = Vector2.zero;
					}
				}
				_enemy._pDriveVel = -_currentLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier * rubberValue;
				if ( _isBackingOff )
				{
					// When the player lies along the walk direction, the enemy finds the node
					// nearest a point 3 units away from the player. If that node is not also
					// toward the player, the enemy reverses along the link at normal, unboosted
					// speed; otherwise it stops.
					Vector3 playerDir = (Game.Instance.player.transform.position - transform.position).normalized;
					
					float dirMod = Vector3.Dot(playerDir, _currentLink._pWalkDirection);
					if ( dirMod > _cDistToNodeForNext )
					{
						Vector3 playerPos = Game.Instance.player.transform.position;
						Vector3 pos = transform.position;
						Vector3 dir = (playerPos - pos).normalized;
						Vector3 backUp = pos - dir * 3.0f;

						PathNode nearestNode = PathFinder._pInstance.GetNearestNodeTo( _currentPath, backUp );

				
						if (nearestNode != null)
						{
							dir = (nearestNode._pNodePos - pos).normalized;
							dirMod = Vector3.Dot(playerDir, dir);

							if (dirMod <= _cDistToNodeForNext)
							{
								_enemy._pTargetDirection = -_currentLink._pWalkDirection;
								_enemy._pDriveVel = _currentLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier;
							}
							else
							{
								_enemy._pDriveVel = Vector3.zero;
							}
						}
						else
						{
							_enemy._pDriveVel = Vector3.zero;
						}
						
					}

					// Runs for every retreat case and inverts whichever facing was chosen above.
					_enemy._pTargetDirection = -_enemy._pTargetDirection;
				}
			}
		}
	}

	private void OnStartMove()
	{
		// The state still becomes MOVING here; UpdateMove handles planning once the enemy is
		// grounded.
		if ( !_enemy._pPhysicsBody.IsOnGround ) { return; }

		RefreshCurrentNode();
		
		if (_currentNode == null)
		{
			return;
		}

		if (_routeToPlayer == null || _routeToPlayer.Count == 0)
		{
			FindRouteToPlayer();
		}
	}

	private PathNodeLink GetLink()
	{
		// Needs both a node and a non-empty route. As a side effect it records whether the chosen
		// link is a jump. Links are matched by node position, and the first match wins.
		if ( _currentNode == null || _routeToPlayer.Count == 0 ) { return null; }

		if ( _currentNode._pPathNodeLinks == null ) { return null; }
		for ( int i = 0; i < _currentNode._pPathNodeLinks.Length; ++i )
		{
			if ( _currentNode._pPathNodeLinks[i]._pDestinationNode._pNodePos == _routeToPlayer[_currentRouteIndex]._pNodePos )
			{
				_thisNodeIsJump = _currentNode._pPathNodeLinks[i]._pJumpUp;
				return _currentNode._pPathNodeLinks[i];
			}
		}
		return null;
	}

	private Vector3 ConvertPointToPhysicsWorld( Vector3 point )
	{
		// Round trip through physics space to zero only the physics-space z.
		Vector3 physicsPos = _enemy._pPhysicsBody.PhysicsWorldRef.SceneToPhysicsPoint( point );
		physicsPos.z = 0.0f;
		Vector3 scenePos = _enemy._pPhysicsBody.PhysicsWorldRef.PhysicsToScenePoint( physicsPos );
		return scenePos;
	}
	#endregion

	#region SQUISH HANDLES

	public override void OnSquish()
	{
		ChangeState( STATE_BEH_BASICF.SQUISHED );
	}

	public override void OnFlip()
	{
		ChangeState( STATE_BEH_BASICF.FLIPPED );
	}
	#endregion

	#region COLLIDE

	private void OnEndAttack()
	{
		if ( _enemy._pAttackBehaviour != null )
		{
			_enemy._pAttackBehaviour.OnEndAttack();
		}
	}
	#endregion

	#region COLLIDES

	public override bool OnCollisionWith( PhysicsBody otherBody )
	{
		if (otherBody.tag == _cTagEnemy )
		{
			return false;
		}

		return true;
	}

	#endregion

	#region ATTACK

	private void UpdateAttack()
	{
		float maxAttackDist = Game.Instance.player.isMech ? _enemy.maxAttackDistanceMech : _enemy.maxAttackDistance;
		float distSqr = (Game.Instance.player.transform.position - transform.position).sqrMagnitude;
		float tooNearDist = _enemy.tooNearDistance;
		bool shouldGoBack = true;

		// An atomic section keeps the enemy attacking whatever the distance.
		if ( _enemy._pAttackBehaviour != null && _enemy._pAttackBehaviour._pInAtomicSection )
		{
			shouldGoBack = false;
		}

		if ( shouldGoBack )
		{
			// The attack ends outside the max range or inside the too-near range, both compared as
			// squared distances.
			if ( distSqr > maxAttackDist )
			{
				ChangeState( STATE_BEH_BASICF.MOVING );
				return;
			}
			else if (distSqr < tooNearDist)
			{
				ChangeState( STATE_BEH_BASICF.MOVING );
				return;
			}

		}

		if ( _enemy._pAttackBehaviour != null )
		{
			_enemy._pAttackBehaviour.OnUpdateAttack();
			return;
		}
		else
		{
			// PRE-ATTACK PLACEHOLDER BEHAVIOUR
			Vector3 target = Game.Instance.player.transform.position - transform.position;
			// Faces the player horizontally. The vector is not normalised.
			target.y = 0.0f;
			_enemy._pTargetDirection = target;
		}
	}
	#endregion
}
