// MirevexPhysics (the game's own 2-D collision layer): one detected collision.
using UnityEngine;

namespace MirevexPhysics
{
	// A class holding Result (Player.cs: `using static MirevexPhysics.Collision2d;`).
	public static class Collision2d
	{
		public class Result
		{
			public Vector2 _normal;		// pushes the receiving body out of the other one
			public Vector2 _position;
			public float _penetration;
			public float _time;

			public void Flip()
			{
				// Flipping gives the other body of the pair its push-out direction; position,
				// penetration and time are unchanged.
				_normal = new Vector2(0f - _normal.x, 0f - _normal.y);
			}
		}
	}
}
