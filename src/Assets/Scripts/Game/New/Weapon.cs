using UnityEngine;
using Pooling;

// A player's gun (pooled, attached by Player.AttachWeapon / AttachSecondaryWeapons). Firing takes a pooled projectile
// (a Laser), puts it in the owner's physics world at the muzzle and sends it toward the nearest target the owner faces
// (Player.GetNearestFacingTarget), or straight along the owner's facing. When the primary weapon fires, the owner's
// secondary weapons fire too, each _pOffsetDelay seconds later.
public class Weapon : MonoBehaviour
{
	public string projectileName = "Laser";
	public Transform muzzle;					// where shots start; this transform when not set
	public float screenShakeDuration = 0.0f;

	private bool _isEquipped;
	private bool _isSecondaryWeapon;
	private float _offsetDelay;
	private Player _ownerPlayer;

	private bool _shotPending;
	private float _pendingShotTime;

	public bool _pIsEquipped			{ get { return _isEquipped; }			set { _isEquipped = value; } }
	public bool _pIsSecondaryWeapon		{ get { return _isSecondaryWeapon; }	set { _isSecondaryWeapon = value; } }
	public float _pOffsetDelay			{ get { return _offsetDelay; }			set { _offsetDelay = value; } }
	public Player _pOwnerPlayer			{ get { return _ownerPlayer; }			set { _ownerPlayer = value; } }

	void OnDisable()
	{
		// back in the pool
		_isEquipped = false;
		_isSecondaryWeapon = false;
		_shotPending = false;
	}

	void Update()
	{
		if (!_shotPending || Game.Instance == null || Game.Instance._pPaused)
		{
			return;
		}

		if (Game.Instance._pTime >= _pendingShotTime)
		{
			_shotPending = false;
			Shoot();
		}
	}

	// instant: fire now; otherwise a secondary weapon fires after its offset delay
	public void FireWeapon(bool instant)
	{
		if (!_isEquipped || _ownerPlayer == null || Game.Instance == null)
		{
			return;
		}

		if (instant || _offsetDelay <= 0.0f)
		{
			Shoot();
		}
		else
		{
			_shotPending = true;
			_pendingShotTime = Game.Instance._pTime + _offsetDelay;
		}

		if (!_isSecondaryWeapon)
		{
			foreach (Weapon weapon in _ownerPlayer.GetComponentsInChildren<Weapon>())
			{
				if (weapon != this && weapon._isSecondaryWeapon && weapon._ownerPlayer == _ownerPlayer)
				{
					weapon.FireWeapon(false);
				}
			}
		}
	}

	private void Shoot()
	{
		PhysicsBody ownerBody = _ownerPlayer._pPhysicsBody;
		if (ownerBody == null || ownerBody.PhysicsWorldRef == null)
		{
			return;
		}

		Transform from = muzzle != null ? muzzle : transform;
		Vector3 start = from.position;

		Vector3 direction = _ownerPlayer.transform.forward;
		Vector3 target;
		if (_ownerPlayer.GetNearestFacingTarget(out target))
		{
			direction = target - start;
		}

		GameObject shot = ObjectPool.Instantiate(projectileName, start, Quaternion.identity);
		if (shot == null)
		{
			return;
		}

		Laser laser = shot.GetComponentInChildren<Laser>();
		if (laser != null)
		{
			laser._pSourcePlayer = _ownerPlayer;
			laser._pSourceTrackableTransform = from;
		}

		PhysicsBody body = laser != null && laser._physicsBody != null ? laser._physicsBody : shot.GetComponentInChildren<PhysicsBody>();
		if (body == null)
		{
			return;
		}

		PhysicsWorld world = ownerBody.PhysicsWorldRef;
		if (body.IsAddedToPhysicsWorld)
		{
			body.PhysicsWorldRef.RemoveBody(body, true);
		}
		world.AddBody(body);
		body._depth = ownerBody._depth;
		body.ScenePosition = start;

		// the shot flies in the owner's plane
		Vector2 planeDirection = world.SceneToPhysicsDirection(direction, body.Position3d);
		if (planeDirection.sqrMagnitude < 0.0001f)
		{
			planeDirection = world.SceneToPhysicsDirection(_ownerPlayer.transform.forward, body.Position3d);
		}
		if (planeDirection.sqrMagnitude < 0.0001f)
		{
			planeDirection = new Vector2(1.0f, 0.0f);
		}
		float speed = laser != null ? laser.speed : 0.0f;
		body.Velocity = planeDirection * (speed / planeDirection.magnitude);

		Vector3 sceneDirection = world.PhysicsToSceneDirection(body.Velocity, body.Position3d);
		if (sceneDirection.sqrMagnitude > 0.0f)
		{
			shot.transform.forward = sceneDirection;
		}
	}
}
