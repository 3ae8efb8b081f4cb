// MirevexPhysics (the game's own 2-D collision layer): a touching collider pair.
using UnityEngine;

namespace MirevexPhysics
{
	/// <summary>
	/// One per touching pair. It lives from the first overlapping step to the first step without
	/// overlap.
	/// </summary>
	public class Contact2d
	{
		readonly Collider2d _colliderA;
		readonly Collider2d _colliderB;

		internal Vector2 _normal;		// pushes A out of B
		internal Vector2 _position;		// centre of the overlap
		internal float _penetration;
		internal bool _isSolid;
		internal int _lastStep;

		internal Contact2d(Collider2d a, Collider2d b)
		{
			_colliderA = a;
			_colliderB = b;
		}

		public Collider2d ColliderA { get { return _colliderA; } }
		public Collider2d ColliderB { get { return _colliderB; } }
		public bool IsSolid { get { return _isSolid; } }
		public float Penetration { get { return _penetration; } }

		// Direction that pushes c out of the other collider.
		public Vector2 GetNormal(Collider2d c)
		{
			// Any collider other than B, even one outside the pair, gets A's normal.
			return c == _colliderB ? new Vector2(0f - _normal.x, 0f - _normal.y) : _normal;
		}

		public Vector2 GetPosition(Collider2d c)
		{
			// Both colliders share the one overlap centre.
			return _position;
		}

		public Collider2d GetOtherCollider(Collider2d c)
		{
			// Returns B for A and A for anything else.
			return c == _colliderA ? _colliderB : _colliderA;
		}
	}
}
