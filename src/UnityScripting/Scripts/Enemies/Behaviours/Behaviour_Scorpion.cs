/*
 * Runs an enemy through a repeating idle, roam, tell and fire cycle, and only while the player is
 * in mech form. Awake attaches a seek-player sub-behaviour that does the roaming movement, and
 * this class switches that sub-behaviour's active flag on when roam starts and off when it ends.
 * Update stops on pause or a won game, forces idle while the player is not a mech, and otherwise
 * runs the update for the current state. ChangeState runs the matching entry method. The single
 * deadline field _tellTimer is reused in turn by roam, tell and fire.
 */
using UnityEngine;

public class Behaviour_Scorpion : BehaviourBase
{
	public float timeBetweenTells = 10.0f;

	public float tellDuration = 2.0f;

	public float fireDuration = 2.0f;

	public string projectileName = "ScorpionProjectile";
	public float delayBetweenShots = 0.5f;
	public Transform projectileSpawnPoint;

	private const string _cTagEnemy = "Enemy";

	private Enemy _enemy;

	private STATE_BEH_BASICF _state;

	private Behaviour_SeekPlayer _followerSub;

	/// <summary>
	/// Absolute game-time deadline for the current timed state, overwritten on entry to roam, tell
	/// and fire.
	/// </summary>
	private float _tellTimer;
	private float _nextFireTime;
	private bool _startedTell;
	private int _currentShot = 0;

	private void Awake()
	{
		_enemy = GetComponent< Enemy >();
		// The sub-behaviour must exist before Initialise, because Initialise writes to it.
		_followerSub = AddSubBehaviour< Behaviour_SeekPlayer >();
		_followerSub.rubberBand = false;
		Initialise();
	}

	private void OnEnable()
	{
		if (_enemy != null && _enemy._pPhysicsBody != null)
		{
			// The body is switched off here, but ChangeState(IDLE) runs OnStartIdle, which
			// switches it back on, so the enemy leaves OnEnable with physics enabled.
			_enemy._pPhysicsBody.enabled = false;
			ChangeState( STATE_BEH_BASICF.IDLE );
		}
	}

	private void Start()
	{
		ChangeState( STATE_BEH_BASICF.IDLE );
	}

	public override void Initialise()
	{
		_state = STATE_BEH_BASICF.IDLE;
		_enemy._pBehaviourHandlesFloorHit = true;
		_followerSub._pIsActiveSub = false;
	}

	public override void OnDeath( bool useFX = true )
	{
		base.OnDeath( useFX );
	}

	public override void OnHitWorldFloor()
	{
		ChangeState(STATE_BEH_BASICF.IDLE);
	}

	private void Update()
	{
		if (Game.Instance._pPaused || Game.Instance._pGameWon )
		{
			return;
		}
		
		if (!Game.Instance.player.isMech)
		{
			// The state check stops OnStartIdle, with its Reset and re-enable, from running again
			// on every frame spent waiting.
			if (_state != STATE_BEH_BASICF.IDLE)
			{
				ChangeState(STATE_BEH_BASICF.IDLE);
			}
			return;
		}

		UpdateState();
	}

	private void ChangeState( STATE_BEH_BASICF newState )
	{
		_state = newState;

		switch (_state)
		{
			case STATE_BEH_BASICF.IDLE:    OnStartIdle();	break;
			case STATE_BEH_BASICF.ROAM:    OnStartRoam();	break; 
			case STATE_BEH_BASICF.TELL:    OnStartTell();	break;
			case STATE_BEH_BASICF.FIRE:    OnStartFire();	break;
		}
	}

	private void UpdateState()
	{
		switch (_state)
		{
			case STATE_BEH_BASICF.IDLE:    UpdateIdle();    break;
			case STATE_BEH_BASICF.ROAM:    UpdateRoam();    break; 
			case STATE_BEH_BASICF.TELL:    UpdateTell();    break;
			case STATE_BEH_BASICF.FIRE:    UpdateFire();    break;
		}
	}

	private void OnStartIdle()
	{
		// Reset switches the body off and clears drive velocity, so the body has to be re-enabled
		// afterwards.
		Reset();
		_enemy._pPhysicsBody.enabled = true;
	}

	private void UpdateIdle()
	{
		if (Game.Instance.player.isMech && !Game.Instance._pInActionSequence)
		{
			ChangeState( STATE_BEH_BASICF.ROAM );
		}
	}

	private void OnStartRoam()
	{
		Debug.Log( "Starting Roam" );
		_followerSub._pIsActiveSub = true;
		// With time 30 and the default 10, the tell begins on the first frame after time 40.
		_tellTimer = Game.Instance._pTime + timeBetweenTells;
	}

	private void UpdateRoam()
	{
		if (Game.Instance._pTime > _tellTimer)
		{
			_followerSub._pIsActiveSub = false;
			ChangeState( STATE_BEH_BASICF.TELL );

		}
	}

	private void OnStartTell()
	{
		_tellTimer = Game.Instance._pTime + tellDuration;
		_enemy._pTell = true;
		_startedTell = false;
	}

	private void UpdateTell()
	{
		if (Game.Instance._pTime >= _tellTimer )
		{
			_enemy._pTell = false;
			ChangeState( STATE_BEH_BASICF.FIRE );
		}
	}

	private void OnStartFire()
	{
		_tellTimer = Game.Instance._pTime + fireDuration;
		// Setting the next shot to now makes the first UpdateFire fire at once.
		_nextFireTime = Game.Instance._pTime;
		_currentShot = 0;
	}

	private void UpdateFire()
	{
		// The end check runs before the shot check. With the defaults (2 s window, 0.5 s delay)
		// that gives at most four shots, at +0, +0.5, +1.0 and +1.5.
		if ( Game.Instance._pTime >= _tellTimer )
		{
			ChangeState( STATE_BEH_BASICF.ROAM );
			return;
		}

		if (Game.Instance._pTime >= _nextFireTime)
		{
			Quaternion currentRotation = transform.rotation;
			// Base rotation looks along the enemy's negative up axis.
			Quaternion rotation = Quaternion.LookRotation( -transform.up, Vector3.up );

			float lerpVal;
			// Each shot blends further from that base rotation toward the current rotation: 65%,
			// 75%, 85%, 95%, then 100% for the fifth shot onward.
			switch (_currentShot)
			{
				case 0:		lerpVal = 0.65f;	break;
				case 1:		lerpVal = 0.75f;	break;
				case 2:		lerpVal = 0.85f;	break;
				case 3:		lerpVal = 0.95f;	break;
				default:	lerpVal = 1.0f;		break;
			}

			Quaternion newAngle = Quaternion.Lerp( rotation, currentRotation, lerpVal );

			GameObject newProj = Pooling.ObjectPool.Instantiate( projectileName, projectileSpawnPoint.position, newAngle );
			_currentShot++;
			PhysicsBody newBody = newProj.GetComponent< PhysicsBody >();
			// A pooled projectile may still be registered in a physics world, so it is removed
			// before being added to this enemy's world.
			if (newBody.IsAddedToPhysicsWorld)
			{
				newBody.PhysicsWorldRef.RemoveBody( newBody, true );
			}
			_enemy._pPhysicsBody.PhysicsWorldRef.AddBody( newBody );

			_nextFireTime = Game.Instance._pTime + delayBetweenShots;
		}
	}

	private void Reset()
	{
		_followerSub._pIsActiveSub = false;
		_enemy._pTell = false;
		_enemy._pOverrideAnimations = false;
		if (_enemy._pPhysicsBody.enabled)
		{
			_enemy._pPhysicsBody.enabled = false;
		}
		_enemy._pDriveVel = Vector3.zero;
	}

	public override bool OnCollisionWith( PhysicsBody otherBody )
	{
		if (otherBody.CompareTag( _cTagEnemy ))
		{
			return false;
		}
		return true;
	}

	private enum STATE_BEH_BASICF
	{
		IDLE,
		ROAM,
		TELL,
		FIRE,
		INVALID,
	}

}
