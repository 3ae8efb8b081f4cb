// The game's own gizmo helpers: an arrow drawn with Gizmos rays in the current Gizmos.color.
using UnityEngine;

public static class GizmosPlus
{
	/// <summary>
	/// direction is scaled by length and headLength, so those are world units only for a
	/// unit-length direction.
	/// </summary>
	public static void DrawArrow(Vector3 start, Vector3 direction, Vector3 up, float headLength, float headWidth, float shaftWidth, float length)
	{
		Vector3 end = start + direction * length;
		Gizmos.DrawRay(start, end - start);

		// Zero when direction is parallel to up; both head rays then lie along the shaft.
		Vector3 side = Vector3.Cross(direction, up).normalized * (0.5f * headWidth);
		Vector3 headBase = end - direction * headLength;
		Gizmos.DrawRay(end, headBase + side - end);
		Gizmos.DrawRay(end, headBase - side - end);
	}
}
