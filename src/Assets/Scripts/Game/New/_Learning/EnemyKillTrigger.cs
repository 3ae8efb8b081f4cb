/*
 * Registers itself as owner of its PhysicsBody and returns any body tagged Enemy that it collides
 * with to the object pool. It reports zero friction, restitution and surface velocity, and ignores
 * floor hits.
 */
using MirevexPhysics;
using Pooling;
using UnityEngine;

public class EnemyKillTrigger : MonoBehaviour, PhysicsBody.IOwner
{
    public  const           string  _cEnemyTag = "Enemy";
    private PhysicsBody     _physicsBody;

    void PhysicsBody.IOwner.OnHitWorldFloor ()
    {
    }

    void Awake ()
    {
        _physicsBody = GetComponent<PhysicsBody> ();
        if (_physicsBody != null)
            _physicsBody.Owner = this;
    }

	public float GetSurfaceFriction (Vector2 surfaceNormal)
	{
		return 0;
	}

	public float GetSurfaceRestitution (Vector2 surfaceNormal)
	{
		return 0;
	}

    public bool OnCollisionWith(PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
    {
        if (otherBody.tag == _cEnemyTag)
        {
            ObjectPool.DestroyObject (otherBody.gameObject);
        }

		return true;
    }
            
    public Vector2 GetSurfaceVelocity (Vector2 surfaceNormal)
    {
        return Vector2.zero;
    }
}
