using UnityEngine;

// A trigger zone on a PhysicsBody (e.g. a temporary platform zone: Game.OnPlayerEnterTempPlatformZone): when a body
// tagged triggerTag enters it, `signals` is sent with this zone as the sender. Nothing collides with it.
public class SendSignalsOnTrigger : MonoBehaviour, PhysicsBody.IOwner
{
	public string triggerTag = "Player";
	public SignalSender signals;

	private bool _inside = false;
	private float _lastTouchTime;

	void PhysicsBody.IOwner.OnHitWorldFloor()
	{
	}

	void Awake()
	{
		PhysicsBody body = GetComponent<PhysicsBody>();
		if (body != null)
		{
			body.Owner = this;
		}
	}

	void Update()
	{
		// no touch for more than a physics step: the body has left
		if (_inside && Game.Instance != null && Game.Instance._pTime - _lastTouchTime > 2.0f * Time.fixedDeltaTime)
		{
			_inside = false;
		}
	}

	public Vector2 GetSurfaceVelocity(Vector2 surfaceNormal)
	{
		return Vector2.zero;
	}

	public float GetSurfaceFriction(Vector2 surfaceNormal)
	{
		return 0;
	}

	public float GetSurfaceRestitution(Vector2 surfaceNormal)
	{
		return 0;
	}

	public bool OnCollisionWith(PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
	{
		if (otherBody.CompareTag(triggerTag) && Game.Instance != null)
		{
			_lastTouchTime = Game.Instance._pTime;
			if (!_inside)
			{
				_inside = true;
				Debug.Log("SendSignalsOnTrigger: " + otherBody.name + " entered " + name);
				if (signals != null)
				{
					signals.SendSignals(this);
				}
			}
		}
		return false;
	}
}
