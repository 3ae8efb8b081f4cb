/*
 * Each time the pickup comes out of its pool, OnEnable clears the collected flag, sets the time
 * the blinking starts and picks the effect for this appearance. Update then counts in game time,
 * blinking the renderer and returning the object to its pool when the timeout ends.
 * OnCollisionWith passes the first contact by the current full-size player to Collect, which
 * applies the chosen effect and returns the object to its pool.
 */
using UnityEngine;

// The mech's power-up pickup (pool item "Mech_Pickup" of GeneralPool_Pickups), the mech's BodyPart: picked up by the
// mech, it turns on a 10 s boost of GlobalInGameData (jump, speed, melee, ranged), a shield or a heal, and tells
// TutorialFlow. It blinks out timeoutDelay + timeoutDuration seconds after it appears; a timeoutDuration of 0
// (battle-mode spawners) keeps it until picked up.
public class Boost : MonoBehaviour, PhysicsBody.IOwner
{
	public enum BOOST_TYPE
	{
		SPEED,
		JUMP,
		MELEE,
		RANGED,
		SHIELD,
		HEAL,
		RANDOM		// one of the others, chosen each time it appears
	}

	public const string _cPlayerTag = "Player";

	public BOOST_TYPE boostType = BOOST_TYPE.RANDOM;
	public float timeoutDelay = 10.0f;
	public float timeoutDuration = 3.0f;
	public float shieldDuration = 10.0f;
	public string soundOnCollect = "pick_up2";
	public string pickedUpFXName = string.Empty;

	private PhysicsBody _physicsBody;
	private Renderer _renderer;
	private float _timeOutStart;
	private BOOST_TYPE _currentType;
	private bool _collected;

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
		Pooling.ObjectPool.DestroyObject(gameObject);
	}

	void Awake()
	{
		_renderer = GetComponentInChildren<Renderer>();
		_physicsBody = GetComponent<PhysicsBody>();
		if (_physicsBody != null)
		{
			_physicsBody.Owner = this;
		}
	}

	void OnEnable()
	{
		_collected = false;
		_timeOutStart = (Game.Instance != null ? Game.Instance._pTime : 0.0f) + timeoutDelay;
		// Random.Range with int arguments leaves out its maximum, so this picks from 0 to 5 and
		// never RANDOM, which has to stay the last member.
		_currentType = boostType != BOOST_TYPE.RANDOM ? boostType : (BOOST_TYPE)UnityEngine.Random.Range(0, (int)BOOST_TYPE.RANDOM);

		// A pooled object can come back with its renderer still off from a blink.
		if (_renderer != null && !_renderer.enabled)
		{
			_renderer.enabled = true;
		}
	}

	void Update()
	{
		// A timeoutDuration of 0 or less skips the timeout, and also keeps the division below from
		// dividing by zero.
		if (Game.Instance == null || timeoutDuration <= 0.0f)
		{
			return;
		}

		if (Game.Instance._pTime >= _timeOutStart)
		{
			float timeoutProgress = (Game.Instance._pTime - _timeOutStart) / timeoutDuration;
			if (timeoutProgress < 1.0f)
			{
				// The progress p becomes 2p³, and the phase flips at each step of 0.1 of it, so
				// the blinks quicken toward the end: p 0.5 gives 0.25, phase 0, shown; p 0.55
				// gives 0.33, phase 1, hidden.
				timeoutProgress *= timeoutProgress * timeoutProgress * 2f;
				int blinkPhase = Mathf.FloorToInt((timeoutProgress * 10f) % 2);
				if (_renderer != null)
				{
					_renderer.enabled = blinkPhase == 0;
				}
			}
			else
			{
				Pooling.ObjectPool.DestroyObject(gameObject);
			}
		}
	}

	public float GetSurfaceFriction(Vector2 surfaceNormal)
	{
		return 0;
	}

	public float GetSurfaceRestitution(Vector2 surfaceNormal)
	{
		return 0;
	}

	public Vector2 GetSurfaceVelocity(Vector2 surfaceNormal)
	{
		return Vector2.zero;
	}

	public bool OnCollisionWith(PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
	{
		if (Game.Instance == null || Game.Instance.playingAsMini || Game.Instance.player == null)
		{
			return true;
		}

		if (otherBody.tag != _cPlayerTag || otherBody.GetComponent<Player>() != Game.Instance.player)
		{
			return true;
		}

		// The flag keeps a second contact from applying the effect again before the object is
		// returned to its pool; OnEnable clears it.
		if (!_collected)
		{
			_collected = true;
			Collect(Game.Instance.player);
		}
		return false;
	}

	private void Collect(Player player)
	{
		Debug.Log("Boost collected: " + _currentType);

		switch (_currentType)
		{
			case BOOST_TYPE.SPEED:	GlobalInGameData._pBoostSpeed = true;	break;
			case BOOST_TYPE.JUMP:	GlobalInGameData._pBoostJump = true;	break;
			case BOOST_TYPE.MELEE:	GlobalInGameData._pBoostMelee = true;	break;
			case BOOST_TYPE.RANGED:	GlobalInGameData._pBoostRanged = true;	break;
			case BOOST_TYPE.SHIELD:
				// The shield's end is set in game time.
				player._pInvincibleEndTime = Game.Instance._pTime + shieldDuration;
				player.ActivateShield();
				break;
			case BOOST_TYPE.HEAL:	player.HealPip();	break;
		}

		if (Facades<TutorialFlow>.Instance != null)
		{
			Facades<TutorialFlow>.Instance.Boost();
		}

		MissionTrigger missionTrigger = GetComponent<MissionTrigger>();
		if (missionTrigger != null)
		{
			missionTrigger.OnTrigger();
		}

		if (pickedUpFXName != string.Empty)
		{
			Pooling.ObjectPool.Instantiate(pickedUpFXName, transform.position, Quaternion.identity);
		}

		if (Facades<SoundManager>.Instance != null)
		{
			Facades<SoundManager>.Instance.Play3DOneShotSound(soundOnCollect, transform.position);
		}

		Pooling.ObjectPool.DestroyObject(gameObject);
	}
}
