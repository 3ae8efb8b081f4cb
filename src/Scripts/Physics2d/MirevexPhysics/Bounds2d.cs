// MirevexPhysics (the game's own 2-D collision layer): axis-aligned 2-D box.
using UnityEngine;

namespace MirevexPhysics
{
	public struct Bounds2d
	{
		public Vector2 _min;
		public Vector2 _max;

		public Vector2 Min { get { return _min; } }
		public Vector2 Max { get { return _max; } }

		// Empty box: the first AddPoint makes it that point.
		public static Bounds2d Invalid
		{
			get
			{
				Bounds2d b;
				b._min = new Vector2(float.MaxValue, float.MaxValue);
				// Min above max makes IsValid false until a point is added.
				b._max = new Vector2(-float.MaxValue, -float.MaxValue);
				return b;
			}
		}

		public void AddPoint(Vector2 p)
		{
			if (p.x < _min.x) _min.x = p.x;
			if (p.y < _min.y) _min.y = p.y;
			if (p.x > _max.x) _max.x = p.x;
			if (p.y > _max.y) _max.y = p.y;
		}

		/// <summary>
		/// Top raises max.y, so y grows upwards.
		/// </summary>
		public void AddPadding(float left, float right, float top, float bottom)
		{
			_min.x -= left;
			_max.x += right;
			_max.y += top;
			_min.y -= bottom;
		}

		internal bool IsValid
		{
			// A single point, with min equal to max, counts as valid.
			get { return _min.x <= _max.x && _min.y <= _max.y; }
		}

		// Strict: boxes that only touch do not overlap.
		internal bool Overlaps(Bounds2d o)
		{
			return _min.x < o._max.x && o._min.x < _max.x && _min.y < o._max.y && o._min.y < _max.y;
		}

		// Inclusive, for queries: touching counts.
		internal bool Touches(Bounds2d o)
		{
			return _min.x <= o._max.x && o._min.x <= _max.x && _min.y <= o._max.y && o._min.y <= _max.y;
		}
	}
}
