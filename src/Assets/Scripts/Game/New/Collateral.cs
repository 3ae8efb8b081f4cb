using UnityEngine;
using Pooling;

// A breakable crate or crystal: tag "Collateral", solid, pooled as Collateral_Crate(_Mech), Collateral_Crystal(_Mech)...
// A laser or a mech's punch calls Explode(). On the next frame (not inside the collision step) it stops colliding and
// hides, plays its pooled effect (a PickedUpFX object, say) and sound, drops its pooled item if it has one (a part or
// a power-up, put in its physics world), and goes back to its pool removeDelay seconds later.
public class Collateral : MonoBehaviour, PhysicsBody.IOwner
{
	public string explodeFX = string.Empty;
	public string dropItem = string.Empty;
	public string[] soundsOnExplode;
	public float removeDelay = 1.0f;

	private PhysicsBody _physicsBody;
	private bool _exploded = false;
	private bool _explodePending = false;
	private float _removeTime;

	public bool _pExploded { get { return _exploded; } }

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
		Remove();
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
		_exploded = false;
		_explodePending = false;
		SetVisible(true);

		if (_physicsBody != null && !_physicsBody.enabled)
		{
			_physicsBody.enabled = true;
		}
	}

	public void Explode()
	{
		if (_exploded)
		{
			return;
		}

		_exploded = true;
		_explodePending = true;
	}

	void Update()
	{
		if (Game.Instance == null)
		{
			return;
		}

		if (_explodePending)
		{
			_explodePending = false;
			DoExplode();
		}
		else if (_exploded && Game.Instance._pTime >= _removeTime)
		{
			Remove();
		}
	}

	private void DoExplode()
	{
		Debug.Log("Collateral: " + name + " exploded");

		PhysicsWorld world = _physicsBody != null ? _physicsBody.PhysicsWorldRef : null;
		if (_physicsBody != null)
		{
			_physicsBody.enabled = false;
		}
		SetVisible(false);

		if (soundsOnExplode != null && soundsOnExplode.Length > 0 && Facades<SoundManager>.Instance != null)
		{
			int randomSound = UnityEngine.Random.Range(0, soundsOnExplode.Length);
			Facades<SoundManager>.Instance.Play3DOneShotSound(soundsOnExplode[randomSound], transform.position, false);
		}

		if (explodeFX != string.Empty)
		{
			ObjectPool.Instantiate(explodeFX, transform.position, transform.rotation);
		}

		if (dropItem != string.Empty)
		{
			GameObject item = ObjectPool.Instantiate(dropItem, transform.position, Quaternion.identity);
			PhysicsBody itemBody = item != null ? item.GetComponent<PhysicsBody>() : null;
			if (itemBody != null && world != null)
			{
				if (itemBody.IsAddedToPhysicsWorld)
				{
					itemBody.PhysicsWorldRef.RemoveBody(itemBody, true);
				}
				world.AddBody(itemBody);
				itemBody._depth = _physicsBody._depth;
			}
		}

		_removeTime = Game.Instance._pTime + removeDelay;
	}

	private void Remove()
	{
		if (GetComponent<PooledItem>() != null)
		{
			ObjectPool.DestroyObject(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void SetVisible(bool visible)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = visible;
		}
	}

	public Vector2 GetSurfaceVelocity(Vector2 surfaceNormal)
	{
		return Vector2.zero;
	}

	public float GetSurfaceFriction(Vector2 surfaceNormal)
	{
		return 1.0f;
	}

	public float GetSurfaceRestitution(Vector2 surfaceNormal)
	{
		return 0.0f;
	}

	// Enemies walk through: their paths are the level's ground nodes, and nothing in them steers round a crate.
	public bool OnCollisionWith(PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
	{
		return !_exploded && !otherBody.CompareTag("Enemy");
	}
}
