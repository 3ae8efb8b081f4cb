// Stand-in for Unity's Rect: x, y, width, height with min/max edges, center, Contains (max edges excluded) and exact ==.
namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

		public float xMin { get { return x; } set { float old = xMax; x = value; width = old - x; } }
		public float yMin { get { return y; } set { float old = yMax; y = value; height = old - y; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }

		public Vector2 center
		{
			get { return new Vector2(x + width * 0.5f, y + height * 0.5f); }
			set { x = value.x - width * 0.5f; y = value.y - height * 0.5f; }
		}

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }

		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
	}
}
