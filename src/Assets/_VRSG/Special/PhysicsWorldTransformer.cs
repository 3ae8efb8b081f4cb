/*
 * Converts points and directions between scene space and the space of a PhysicsWorld on the same
 * object. In linear mode physics space is simply this transform's local space. In circular mode
 * the physics x axis wraps around a circle of _circularSceneRadius in the local xz plane, with
 * physics z as the distance outside that circle and y unchanged. The component registers itself as
 * the world's transformer while enabled.
 */
using System;
using UnityEngine;

public class PhysicsWorldTransformer : MonoBehaviour, PhysicsWorld.ITransformer
{
	PhysicsWorld _physicsWorld;
	
	public bool	_isCircularScene;
	public float _circularSceneRadius;

	#region Inherited methods

	private void Awake()
	{
		_physicsWorld = GetComponent<PhysicsWorld>();
	}

	/// <summary>
	/// Claims the transformer slot only when it is empty and releases it only when it holds this
	/// component, so another transformer already set is left untouched.
	/// </summary>
	private void OnEnable()
	{
		if(_physicsWorld != null && _physicsWorld.Transformer == null)
			_physicsWorld.Transformer = this;
	}
	
	private void OnDisable()
	{
		if(_physicsWorld != null && _physicsWorld.Transformer == this)
			_physicsWorld.Transformer = null;
	}

	public Vector3 SceneToPhysicsPoint(Vector3 point)
	{
		return _isCircularScene ? CircularSceneToPhysicsPoint(point) : LinearSceneToPhysicsPoint(point);
	}

	public Vector2 SceneToPhysicsDirection(Vector3 direction, Vector3 atPhysicsPoint)
	{
		return _isCircularScene ? CircularSceneToPhysicsDirection(direction, atPhysicsPoint) : LinearSceneToPhysicsDirection(direction);
	}

	public Vector3 PhysicsToScenePoint(Vector3 point)
	{
		return _isCircularScene ? PhysicsToCircularScenePoint(point) : PhysicsToLinearScenePoint(point);
	}

	public Vector3 PhysicsToSceneDirection(Vector3 direction, Vector3 atPhysicsPoint)
	{
		return _isCircularScene ? PhysicsToCircularSceneDirection(direction, atPhysicsPoint) : PhysicsToLinearSceneDirection(direction);
	}
	#endregion

	#region Handy methods

	private Vector3 LinearSceneToPhysicsPoint(Vector3 point)
	{
		return transform.InverseTransformPoint(point);
	}

	private Vector2 LinearSceneToPhysicsDirection(Vector3 direction)
	{
		// Returning a Vector2 drops the local z component of the direction.
		return transform.InverseTransformDirection(direction);
	}

	private Vector3 PhysicsToLinearScenePoint(Vector3 point)
	{
		return transform.TransformPoint(point);
	}

	private Vector3 PhysicsToLinearSceneDirection(Vector3 direction)
	{
		return transform.TransformDirection(direction);
	}

	/// <summary>
	/// The angle is arc length over radius. With radius 10, x ≈ 15.71 and z 0 give theta π/2 and
	/// the point (10, y, 0). A radius of zero or less gives the zero vector.
	/// </summary>
	private Vector3 CircularToCartesianPhysicsPoint(Vector3 point)
	{
		float		radius = _circularSceneRadius;
		if(radius > 0.0f)
		{
			float	theta = point.x / radius;
			point.x = (radius + point.z) * Mathf.Sin(theta);
			point.z = (radius + point.z) * Mathf.Cos(theta);
		}
		else
		{
			point = Vector3.zero;
		}

		return point;
	}

	private Vector3 CartesianToCircularPhysicsPoint(Vector3 point)
	{
		float radius = _circularSceneRadius;
		// Atan2 keeps theta between -π and π, so the unwrapped x lies between -π·radius and
		// π·radius; (10, y, 0) maps back to x ≈ 15.71, z 0.
		float theta	 = Mathf.Atan2(point.x, point.z);
		
		point.z = Mathf.Sqrt(point.x*point.x + point.z*point.z) - _circularSceneRadius;
		point.x = radius*theta;
		
		return point;
	}

	private Vector3 CircularSceneToPhysicsPoint(Vector3 point)
	{
		return CartesianToCircularPhysicsPoint(transform.InverseTransformPoint(point));
	}

	private Vector2 CircularSceneToPhysicsDirection(Vector3 direction, Vector3 atPhysicsPoint)
	{
		Vector3 p = CircularToCartesianPhysicsPoint(atPhysicsPoint);
		p.y = 0.0f;
		p.Normalize();

		// (p.z, 0, -p.x) is the tangent along increasing theta. The result holds the tangential
		// and vertical parts, and the radial part is dropped.
		Vector3 rightAxis = Vector3.zero;
		rightAxis.x = p.z;
		rightAxis.z = -p.x;

		direction = transform.InverseTransformDirection(direction);
		return new Vector2(Vector3.Dot(direction, rightAxis), direction.y);
	}
	
	private Vector3 PhysicsToCircularScenePoint(Vector3 point)
	{
		return transform.TransformPoint(CircularToCartesianPhysicsPoint(point));
	}

	private Vector3 PhysicsToCircularSceneDirection(Vector3 direction, Vector3 atPhysicsPoint)
	{
		Vector3 res = direction;
		
		Vector3 p = CircularToCartesianPhysicsPoint(atPhysicsPoint);
		p.y = 0.0f;
		p.Normalize();
		
		Vector3 rightAxis = Vector3.zero;
		rightAxis.x = p.z;
		rightAxis.z = -p.x;
		
		// Physics x maps onto the tangent and physics z onto the outward radial direction p, while
		// y is kept.
		res.x = direction.x * rightAxis.x + direction.z * p.x;
		res.z = direction.x * rightAxis.z + direction.z * p.z;

		return transform.TransformDirection(res);
	}

	#endregion
}
