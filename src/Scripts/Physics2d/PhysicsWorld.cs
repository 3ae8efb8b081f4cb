using UnityEngine;
using System.Collections.Generic;

using MirevexPhysics;




public class PhysicsWorld : MonoBehaviour {





	public interface ITransformer {
		Vector3 SceneToPhysicsPoint(Vector3 point);
		Vector2 SceneToPhysicsDirection(Vector3 direction, Vector3 atPhysicsPoint);

		Vector3 PhysicsToScenePoint(Vector3 point);
		Vector3 PhysicsToSceneDirection(Vector3 direction, Vector3 atPhysicsPoint);
	}
	private ITransformer _Transformer;
	public ITransformer Transformer {
		set { _Transformer = value; }
		get { return _Transformer; }
	}



	public bool isRunWithoutGame = false;




	private List<PhysicsBody> _bodies;
	private List<PhysicsBody> _bodiesToRemove;
	private bool _isSafeToRemoveBodies;

	public float _gravityMag;
	public Rect _staticCollisionBounds;
	public int _maxStaticCollisionTreeDepth;
	public int _maxStaticCollisionTreeNodeSize = 2;
	public int _maxContacts = 100;

	private CollisionWorld2d _collisionWorld;
	private Collision2d.Result _collisionResult;

	public float _debugRenderContactNormalLength = 0.1f;
	public bool _isStaticCollisionEnabled = true;
	public bool _isDynamicCollisionEnabled = true;
	public Transform _floorMarker;
	private float _floorY;

	public bool _isDebugRenderBodies;
	public bool _isDebugRenderContacts;
	public bool _isDebugRenderStaticPartitions;

	

	#region c_properties
	private bool _setSafeToRemoveBodies {
		set {
			bool wasSafeToProcessBodies = _isSafeToRemoveBodies;
			_isSafeToRemoveBodies = value;
			if (_isSafeToRemoveBodies && !wasSafeToProcessBodies) {
				ProcessBodiesToRemove();
			}
		}
	}

	public Vector2 Gravity2d {
		get { return -_gravityMag * Vector2.up; }
	}

	public CollisionWorld2d CollisionWorld {
		get { return _collisionWorld; }
	}
	#endregion


	#region c_mono_life_cycle
	// Use this for initialization
	void Awake() {
		_bodies = new List<PhysicsBody>();
		_bodiesToRemove = new List<PhysicsBody>();
		_collisionWorld = new CollisionWorld2d(_maxStaticCollisionTreeDepth, _maxStaticCollisionTreeNodeSize, _maxContacts);
		_collisionResult = new Collision2d.Result();

		if (_collisionWorld != null) {
			_collisionWorld.CollisionFilter = IsCollisionEnabled;
		}
	}

	void Start() {
		if (_floorMarker == null)
			_floorMarker = transform;

		_floorY = SceneToPhysicsPoint(_floorMarker.position).y;
	}
	
	void FixedUpdate() {
		if (!isRunWithoutGame) {
			if (Game.Instance == null || Game.Instance._pPaused)
				return;
		}
	
		_setSafeToRemoveBodies = false;
		float inc = Time.fixedDeltaTime;
		#if UNITY_EDITOR
		inc = Mathf.Min(0.05f, inc);
		#endif
		UpdateBodies(inc);
		DoCollision(0.0f);
		_setSafeToRemoveBodies = true;
	}

	void LateUpdate() {
		if (!isRunWithoutGame) {
			if (Game.Instance == null || Game.Instance._pPaused)
				return;
		}


		if (_collisionWorld != null) {
			if (_isDebugRenderBodies) {
				_collisionWorld.DebugRenderColliders(PhysicsToScenePoint, true);
			}

			if (_isDebugRenderContacts) {
				_collisionWorld.DebugRenderContacts(PhysicsToScenePoint, _debugRenderContactNormalLength);
			}

			if (_isDebugRenderStaticPartitions) {
				_collisionWorld.DebugRenderStaticCollision(PhysicsToScenePoint, true, false, true);
			}

			_collisionWorld.IsStaticCollisionEnabled = _isStaticCollisionEnabled;
			_collisionWorld.IsDynamicCollisionEnabled = _isDynamicCollisionEnabled;
		}
	}
	#endregion



	#region c_private

	private void UpdateBodies(float dt) {
		if (_bodies != null) {
			foreach (PhysicsBody body in _bodies) {
				body.OnPhysicsWorldUpdate(dt);
			}
		}
	}

	private void DoCollision(float dt) {
		if (_collisionWorld != null) {
			CollisionProfiler.BeginSection(gameObject.name);

			_collisionWorld.OnUpdate(dt);

			CollisionProfiler.BeginSection("collision_response");
			DoCollisionResponse(dt);
			CollisionProfiler.EndSection();

			CollisionProfiler.EndSection();
		}
	}

	private static bool IsCollisionEnabled(Collider2d colliderA, Collider2d colliderB) {
		PhysicsBody bodyA = colliderA.OwnerAsType<PhysicsBody>();
		PhysicsBody bodyB = colliderB.OwnerAsType<PhysicsBody>();

		return IsBodiesCollisionEnabled(bodyA, bodyB);
	}

	private static bool IsBodiesCollisionEnabled(PhysicsBody bodyA, PhysicsBody bodyB) {
		return bodyA != null 
			&& bodyA.enabled 
			&& bodyA.gameObject.activeInHierarchy
			&& bodyB != null 
			&& bodyB.enabled 
			&& bodyB.gameObject.activeInHierarchy 
			&& (bodyA.IsMotionDynamic || bodyB.IsMotionDynamic) 
			&& PhysicsBody.IsDepthOverlap(bodyA, bodyB) 
			&& !Physics.GetIgnoreLayerCollision(bodyA.gameObject.layer, bodyB.gameObject.layer);
	}

	private void DoCollisionResponse(float dt) {
		if (_bodies != null) {
			foreach (PhysicsBody body in _bodies) {
				body.OnBeginCollisionRepsonse();
			}
		}

		if (_collisionWorld != null) {
			PhysicsBody bodyA;
			PhysicsBody bodyB;

			foreach (Contact2d contact in _collisionWorld.Contacts) {
				if (contact.IsSolid) {
					// Populate data in the result struct
					_collisionResult._normal = contact.GetNormal(contact.ColliderA);
					_collisionResult._position = contact.GetPosition(contact.ColliderA);
					_collisionResult._penetration = contact.Penetration;
					_collisionResult._time = 0.0f;
					
					// Convert the colliders to bodies
					bodyA = contact.ColliderA.OwnerAsType<PhysicsBody>();
					bodyB = contact.ColliderB.OwnerAsType<PhysicsBody>();
					
					// Resolve a collision between the two objects
					if (bodyA.IsMotionDynamic && bodyB.IsMotionDynamic) {
						PhysicsBody.DoCollisionResponse2(bodyA, bodyB, _collisionResult, dt);
					}
					else if (bodyA.IsMotionDynamic) {
						PhysicsBody.DoCollisionResponse1(bodyA, bodyB, _collisionResult, dt);
					}
					else if (bodyB.IsMotionDynamic) {
						_collisionResult.Flip();
						PhysicsBody.DoCollisionResponse1(bodyB, bodyA, _collisionResult, dt);
					}
				}
			}
		}

		if (_bodies != null) {
			foreach (PhysicsBody body in _bodies) {
				body.OnEndCollisionResponse();
			}
		}
	}
	#endregion




	#region c_public_interface

	public bool IsBodyAdded(PhysicsBody body) {
		return (_bodies != null) && (body != null) && _bodies.Contains(body);
	}
	public bool AddBody(PhysicsBody body) {
		bool ret = false;
		if (_bodies != null && !IsBodyAdded(body)) {
			if (body.PhysicsWorldRef == null || body.PhysicsWorldRef == this) {
				_bodies.Add(body);
				body.PhysicsWorldRef = this;
				body.OnAddedToPhysicsWorld();
				if (_collisionWorld != null) {
					_collisionWorld.AddCollider(body.Collider);
				}
				ret = true;
			}
		}
		return ret;
	}
	public bool RemoveBody(PhysicsBody body, bool isClearBodyWorldRef) {
		bool ret = false;
		if (_bodies != null && IsBodyAdded(body)) {
			if (_isSafeToRemoveBodies) {
				if (_collisionWorld != null) {
					_collisionWorld.RemoveCollider(body.Collider);
				}
				_bodies.Remove(body);
			}
			else {
				_bodiesToRemove.Add(body);
			}
			
			if (isClearBodyWorldRef) {
				body.PhysicsWorldRef = null;
			}
			ret = true;
		}
		return ret;
	}
	private void ProcessBodiesToRemove() {
		if (_bodiesToRemove != null && _isSafeToRemoveBodies) {
			foreach (PhysicsBody body in _bodiesToRemove) {
				RemoveBody(body, false);
			}
			_bodiesToRemove.SafeClear();
		}
	}

	public Vector3 SceneToPhysicsPoint(Vector3 point) {
		if (_Transformer != null)
			return _Transformer.SceneToPhysicsPoint(point);
		else
			return transform.InverseTransformPoint(point);
	}
	public Vector2 SceneToPhysicsDirection(Vector3 direction, Vector3 atPhysicsPoint) {
		if (_Transformer != null)
			return _Transformer.SceneToPhysicsDirection(direction, atPhysicsPoint);
		else
			return transform.InverseTransformDirection(direction);
	}
	public Vector3 PhysicsToScenePoint(Vector3 point) {
		if (_Transformer != null)
			return _Transformer.PhysicsToScenePoint(point);
		else
			return transform.TransformPoint(point);
	}
	public Vector3 PhysicsToSceneDirection(Vector3 direction, Vector3 atPhysicsPoint) {
		if (_Transformer != null)
			return _Transformer.PhysicsToSceneDirection(direction, atPhysicsPoint);
		else
			return transform.TransformDirection(direction);
	}

	public void SceneToPhysicsBox(BoxCollider sceneCollider, bool isTransformSceneCollider, out Vector3 physOffset, out Vector3 physExtents) {
		if (isTransformSceneCollider) {
			// Compute new offset and extents in physics space
			Vector3 pos = sceneCollider.transform.TransformPoint(sceneCollider.center);
			Vector3 offset = SceneToPhysicsPoint(pos);
			Vector3 localX = PhysicsToSceneDirection(Vector3.right, offset);
			Vector3 localY = PhysicsToSceneDirection(Vector3.up, offset);
			Vector3 axisX = sceneCollider.transform.InverseTransformDirection(localX);
			Vector3 axisY = sceneCollider.transform.InverseTransformDirection(localY);
			Vector3 axisZ = Vector3.Cross(axisX, axisY);
			
			Vector3 scCenter = Vector3.Scale(sceneCollider.center, sceneCollider.transform.lossyScale);
			Vector3 scExtents = 0.5f * Vector3.Scale(sceneCollider.size, sceneCollider.transform.lossyScale);
			
			physOffset.x = Vector3.Dot(scCenter, axisX);
			physOffset.y = Vector3.Dot(scCenter, axisY);
			physOffset.z = Vector3.Dot(scCenter, axisZ);
			
			physExtents.x = MathHelper.ExtentInDirection(scExtents, axisX);
			physExtents.y = MathHelper.ExtentInDirection(scExtents, axisY);
			physExtents.z = MathHelper.ExtentInDirection(scExtents, axisZ);
		}
		else {
			physOffset = Vector3.Scale(sceneCollider.center, sceneCollider.transform.lossyScale);
			physExtents = 0.5f * Vector3.Scale(sceneCollider.size, sceneCollider.transform.lossyScale);
		}
	}
	public void FindOverlappingColliders(
	MirevexPhysics.Bounds2d bounds,
	int layer,
	bool isIncludeDynamic,
	bool isIncludeNonDynamic,
	bool isIncludePhantoms,
	List<Collider2d> resultColliders) {
				if (_collisionWorld != null) {
			_collisionWorld.FindOverlappingColliders(bounds, layer, isIncludeDynamic, isIncludeNonDynamic, isIncludePhantoms, resultColliders);
		}
	}
	public void OnBodyMotionTypeChanged(PhysicsBody body, PhysicsBody.EMotionType oldMotionType) {
		if (body != null && _collisionWorld != null) {
		}
	}

	public void CheckBodyAtWorldFloor(PhysicsBody body) {
		if (body != null) {
			// Check if the object is on the floor
			float y = body.Collider != null ? body.Collider.Bounds.Min.y : body.Position.y;
			bool isAtFloor = (y <= _floorY);
			if (isAtFloor && !body.IsAtWorldFloor) {
				body.OnHitWorldFloor();
			}
			body.IsAtWorldFloor = isAtFloor;
		}
	}
	#endregion
}
