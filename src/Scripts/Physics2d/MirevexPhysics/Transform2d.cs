// MirevexPhysics (the game's own 2-D collision layer): a body's 2-D pose, position only.
using UnityEngine;

namespace MirevexPhysics
{
	// A struct: PhysicsBody never constructs its _transform field and writes _transform.Position on every move.
	public struct Transform2d
	{
		public Vector2 Position { get; set; }

		public Vector3 TransformPoint(Vector3 localPoint)
		{
			// Translation only: no rotation or scale, and the local z is kept.
			return new Vector3(Position.x + localPoint.x, Position.y + localPoint.y, localPoint.z);
		}
	}
}
