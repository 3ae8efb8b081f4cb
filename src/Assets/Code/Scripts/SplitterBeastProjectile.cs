using UnityEngine;
using Pooling;

// The Splitter Beast's barrel ("Splitter Projectile"): put in the player's physics world by Behaviour_SplitterBeast,
// it falls, then rolls along the ground toward the player (SetDirection). Like JawBeastProjectile it deals 1 damage
// to the player it touches and explodes; it also goes when it leaves the level or its lifetime is over.
public class SplitterBeastProjectile : MonoBehaviour, PhysicsBody.IOwner
{
	public int _ownerInstanceId;

	public float rollSpeed = 3.0f;
	public float lifeTime = 10.0f;
	public string hitFX = string.Empty;
	public string[] soundsOnExplode;

	private PhysicsBody _physicsBody;
	private float _rollDirection = -1.0f;	// along the physics x axis
	private float _lifeEnd;

	private const string _cTagPlayer = "Player";
	private const string _cTagEnemy = "Enemy";

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
		ObjectPool.DestroyObject(gameObject);
	}

	void Awake()
	{
		_physicsBody = GetComponent<PhysicsBody>();
		if (_physicsBody != null)
		{
			_physicsBody.Owner = this;
		}
	}

	void OnEnable()
	{
		if (Game.Instance != null)
		{
			_lifeEnd = Game.Instance._pTime + lifeTime;
		}
	}

	public void SetDirection()
	{
		if (_physicsBody == null || _physicsBody.PhysicsWorldRef == null || Game.Instance == null || Game.Instance.player == null)
		{
			return;
		}

		Vector3 playerPos = _physicsBody.PhysicsWorldRef.SceneToPhysicsPoint(Game.Instance.player.transform.position);
		_rollDirection = playerPos.x >= _physicsBody.Position.x ? 1.0f : -1.0f;
		_physicsBody.Velocity = new Vector2(_rollDirection * rollSpeed, _physicsBody.Velocity.y);
		_lifeEnd = Game.Instance._pTime + lifeTime;
	}

	void Update()
	{
		if (Game.Instance == null || Game.Instance._pPaused)
		{
			return;
		}

		if (Game.Instance._pTime >= _lifeEnd)
		{
			ObjectPool.DestroyObject(gameObject);
		}
	}

	void Explode()
	{
		PlaySoundFromList(soundsOnExplode, transform.position);
		if (hitFX != string.Empty)
		{
			ObjectPool.Instantiate(hitFX, transform.position, transform.rotation);
		}
		ObjectPool.DestroyObject(gameObject);
	}

	void PlaySoundFromList(string[] soundList, Vector3 soundPosition)
	{
		if (soundList != null && soundList.Length > 0)
		{
			if (Facades<SoundManager>.Instance != null)
			{
				int randomSound = UnityEngine.Random.Range(0, soundList.Length);
				Facades<SoundManager>.Instance.Play3DOneShotSound(soundList[randomSound], soundPosition, false);
			}
		}
	}

	// rolls: its own surface moves against the roll, so ground friction keeps it going
	public Vector2 GetSurfaceVelocity(Vector2 surfaceNormal)
	{
		return new Vector2(-_rollDirection * rollSpeed, 0.0f);
	}

	public float GetSurfaceFriction(Vector2 surfaceNormal)
	{
		return 1.0f;
	}

	public float GetSurfaceRestitution(Vector2 surfaceNormal)
	{
		return 0.0f;
	}

	public bool OnCollisionWith(PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
	{
		if (otherBody.CompareTag(_cTagEnemy))
		{
			return false;
		}

		if (otherBody.CompareTag(_cTagPlayer))
		{
			Player player = otherBody.GetComponent<Player>();
			if (player != null && Game.Instance != null && player == Game.Instance.player)
			{
				Game.Instance.player.TakeDamage(1.0f, false, transform.position, GameDefines.DAMAGE.PROJECTILE);
				Game.Instance.player.ShowHitVFX();
				Explode();
			}
			return false;
		}

		return true;
	}
}
