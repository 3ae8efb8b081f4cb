// The game's own maths helpers; global namespace as its callers need.
using UnityEngine;

public static class MathHelper
{
	// Real roots of a·t² + b·t + c = 0: t1 = (-b - √D) / 2a, t2 = (-b + √D) / 2a, so with a < 0 (gravity)
	// t1 is the later root, which PhysicsBody.FindGround and PhysicsHelper take. False when there is none.
	public static bool SolveQuadratic(float a, float b, float c, out float t1, out float t2)
	{
		t1 = t2 = 0.0f;
		// Linear case b·t + c = 0 gives one root in both outputs, and false when b is also zero.
		if (a == 0.0f) {
			if (b == 0.0f) {
				return false;
			}
			t1 = t2 = -c / b;
			return true;
		}

		// Example: a = -5, b = 10, c = 0 gives D = 100, t1 = 2 and t2 = 0.
		float d = b * b - 4.0f * a * c;
		if (d < 0.0f) {
			return false;
		}

		float sqrtD = Mathf.Sqrt(d);
		t1 = (-b - sqrtD) / (2.0f * a);
		t2 = (-b + sqrtD) / (2.0f * a);
		return true;
	}

	// Half-length of a box with these extents projected on the axis.
	public static float ExtentInDirection(Vector3 extents, Vector3 axis)
	{
		// Example: extents (1, 2, 0) on axis (0.6, 0.8, 0) give 0.6 + 1.6 = 2.2.
		return Mathf.Abs(extents.x * axis.x) + Mathf.Abs(extents.y * axis.y) + Mathf.Abs(extents.z * axis.z);
	}
}
