/*
 * A Unity component that gives its game object a simple 2D body: position, velocity, mass, a
 * motion type, a box collider and ground tracking. When no PhysicsWorld is referenced it steps
 * itself in FixedUpdate; otherwise the world calls OnPhysicsWorldUpdate. Dynamic bodies then get
 * ground friction or gravity before integrating position. The collision world calls its begin/end
 * detection handlers around each pass, and position and velocity writes are refused in between.
 * The end handler rebuilds ground state from solid contacts. The static collision-response methods
 * push corrections into a per-body accumulator that is applied only in OnEndCollisionResponse.
 * LateUpdate copies dynamic positions out to the scene transform, and reads kinematic positions
 * (and a derived velocity) back in from it.
 */
using System.Collections.Generic;
using MirevexPhysics;
using UnityEngine;


/// <summary>
/// Implements Collider2d.IOwner so the collider it owns in Awake can query its transform, motion
/// type, enabled state and layer.
/// </summary>
public class PhysicsBody : MonoBehaviour, MirevexPhysics.Collider2d.IOwner
{
    //
    // Interface
    //

    public interface IOwner
    {
        /// <summary>
        /// The normal passed is the one facing away from this owner's body: DoGroundFriction passes
        /// the negated ground normal for the standing body and the ground normal for the ground.
        /// </summary>
        Vector2 GetSurfaceVelocity(Vector2 surfaceNormal);
        /// <summary>
        /// Both sides' values are multiplied; a body with no owner counts as 1.
        /// </summary>
        float GetSurfaceFriction(Vector2 surfaceNormal);
        /// <summary>
        /// Both sides' values are multiplied in DoCollisionResponse2; a body with no owner counts
        /// as 0, so there is no bounce unless both owners return non-zero.
        /// </summary>
        float GetSurfaceRestitution(Vector2 surfaceNormal);

        /// <summary>
        /// Returning false makes OnCollisionDetected report the contact as not allowed.
        /// </summary>
        bool OnCollisionWith(PhysicsBody otherBody, ref Collision2d.Result result);
        void OnHitWorldFloor();
    }


    //
    // Settings
    //

    public float _gravityScale = 1.0f;
    /// <summary>
    /// Seconds a colour set through DebugColour stays active; LateUpdate counts the timer down.
    /// </summary>
    public float _debugColourDuration = 0.5f;


    //
    // Members
    //

    PhysicsBody.IOwner _owner;

    /// <summary>
    /// Public so it can be set in the inspector; Start registers with it and clears it if AddBody
    /// fails.
    /// </summary>
    public PhysicsWorld _physicsWorld;
    /// <summary>
    /// Only refreshed by SetPhysicsWorldRef, and IsAddedToPhysicsWorld also requires the world to
    /// be non-null.
    /// </summary>
    bool _isAddedToPhysicsWorld;

    /// <summary>
    /// Changing it through MotionType notifies the world; writing the field directly does not.
    /// </summary>
    public EMotionType _motionType;
    /// <summary>
    /// Zero or negative mass is treated as an inverse mass of 1 by _invMass.
    /// </summary>
    public float _mass;

    /// <summary>
    /// Kept in step with _position by OnPositionChanged on every change.
    /// </summary>
    Transform2d _transform;

    /// <summary>
    /// True only between OnBeginCollisionDetection and OnEndCollisionDetection; public setters
    /// check it through CheckDynamicsUnlocked.
    /// </summary>
    bool _isDynamicsLocked;
    /// <summary>
    /// The z component is carried unchanged by the 2D position setters.
    /// </summary>
    Vector3 _position3d;
    Vector3 _velocity3d;
    /// <summary>
    /// Created in Awake and shaped from the game object's BoxCollider in SyncCollider.
    /// </summary>
    Collider2d _collider;

    /// <summary>
    /// Used only when no world is referenced, scaled by _gravityScale.
    /// </summary>
    static Vector2 _defaultGravity = new Vector2(0.0f, -9.8f);

    /// <summary>
    /// Cleared at the start of each detection pass and set again from solid, upward-facing contacts
    /// at its end.
    /// </summary>
    PhysicsBody _ground;
    Vector2 _groundNormal;
    /// <summary>
    /// Set when the collider centre lies right of the ground's left edge (min flag) or left of its
    /// right edge (max flag).
    /// </summary>
    bool _isMinOnGround;
    bool _isMaxOnGround;
    /// <summary>
    /// Created lazily and refilled by each FindGround query so no list is allocated per call.
    /// </summary>
    List<Collider2d> _findGroundOverlappingCollidersCache;

    /// <summary>
    /// When true, Integrate applies gravity in closed form and UpdateDynamic skips the gravity
    /// force.
    /// </summary>
    bool _isGravityNewtonian;
    /// <summary>
    /// Passed to SceneToPhysicsBox when converting the Unity BoxCollider into physics space.
    /// </summary>
    public bool _isTransformUnityCollider;

    /// <summary>
    /// Position correction gathered during one collision-response pass; reset in
    /// OnBeginCollisionRepsonse and applied in OnEndCollisionResponse.
    /// </summary>
    Vector2 _collisionResponseDeltaPosition;

    /// <summary>
    /// _depth and _extraDepth form an inclusive depth range used by IsDepthOverlap.
    /// </summary>
    public int _depth;
    public int _extraDepth;
    bool _isAtWorldFloor;

    Color _debugColour;
    float _debugColourTimer;

    [SerializeField]
    Transform _targetMarker;


    //
    // Enums
    //

    public enum EMotionType
    {
        /// <summary>
        /// Static bodies are reported as static to the collider; kinematic ones follow the scene
        /// transform; dynamic ones are simulated here.
        /// </summary>
        Static = 0,
        Kinematic,
        Dynamic
    }


    //
    // Collider2d.IOwner interface
    //

    Transform2d Collider2d.IOwner.Transform
    { get { return Transform; } }

    /// <summary>
    /// Static-ness comes purely from the motion type, so switching motion type changes how the
    /// collider is treated.
    /// </summary>
    bool Collider2d.IOwner.IsStatic
    { get { return _isMotionStatic; } }

    /// <summary>
    /// The collider counts as enabled only while this component is enabled and the game object is
    /// active in the hierarchy.
    /// </summary>
    bool Collider2d.IOwner.IsEnabled
    { get { return enabled && gameObject.activeInHierarchy; } }

    int Collider2d.IOwner.Layer
    { get { return gameObject.layer; } }

    /// <summary>
    /// The world passes isAdd on both calls, so the same two handlers are hooked in on add and
    /// unhooked on remove.
    /// </summary>
    void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
    {
        world.SetOnBeginCollisionDetection( OnBeginCollisionDetection, isAdd );
        world.SetOnEndCollisionDetection( OnEndCollisionDetection, isAdd );
    }

    /// <summary>
    /// Contacts are allowed by default; the owner can veto one only when the other collider belongs
    /// to another PhysicsBody.
    /// </summary>
    bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result collisionResult)
    {
        bool isContactAllowed = true;
        if (_owner != null && otherCollider.IsOwnerType<PhysicsBody>())
        {
            isContactAllowed = _owner.OnCollisionWith(otherCollider.OwnerAsType<PhysicsBody>(), ref collisionResult);
        }
        return isContactAllowed;
    }

    void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider)
    {

    }

    void Collider2d.IOwner.OnEndContact(Collider2d otherCollider)
    {

    }


    //
    // Public properties/functions
    //

    public PhysicsBody.IOwner Owner
    {
        set { _owner = value; }
        get { return _owner; }
    }

    public PhysicsWorld PhysicsWorldRef
    {
        get { return _physicsWorld; }
        set { SetPhysicsWorldRef(value); }
    }

    public bool IsAddedToPhysicsWorld
    {
        // Both conditions are needed, because the cached flag can outlive a cleared world
        // reference.
        get { return _physicsWorld != null && _isAddedToPhysicsWorld; }
    }

    
    // MotionType

    EMotionType _setMotionType
    {
        // Only a real change triggers OnMotionTypeChanged, so reassigning the same type does not
        // notify the world.
        set
        {
            if (_motionType != value) {
                var oldMotionType = _motionType;
                _motionType = value;
                OnMotionTypeChanged(oldMotionType);
            }
        }
    }

    bool _isMotionStatic
    { get { return _motionType == EMotionType.Static; } }

    bool _isMotionKinematic
    { get { return _motionType == EMotionType.Kinematic; } }

    bool _isMotionDynamic
    { get { return _motionType == EMotionType.Dynamic; } }

    bool _isMotionNonDynamic
    { get { return _motionType != EMotionType.Dynamic; } }
    

    public EMotionType MotionType {
        get { return _motionType; }
        set { _setMotionType = value; }
    }

    public bool IsMotionStatic
    { get { return _isMotionStatic; } }

    public bool IsMotionKinematic
    { get { return _isMotionKinematic; } }

    public bool IsMotionDynamic
    { get { return _isMotionDynamic; } }

    public bool IsMotionNonDynamic
    { get { return _isMotionNonDynamic; } }
    

    // Mass

    float _invMass
    {
        // Mass 2 gives 0.5; mass 0 gives 1, which avoids a division by zero.
        get { return _mass > 0.0f ? 1.0f / _mass : 1.0f; }
    }


    // Transform

    public Transform2d Transform
    { get { return _transform; } }


    // Dynamics lock

    public bool _pIsDynamicsLocked
    { get { return _isDynamicsLocked; } }


    // Position

    private void _SetPosition3d(Vector3 newPos, bool isInstantaneous)
    {
        // Equal positions skip OnPositionChanged, so the transform and collider are not touched.
        if (_position3d != newPos) {
            var deltaPos = newPos - _position3d;
            _position3d = newPos;
            OnPositionChanged(deltaPos, isInstantaneous);
        }
    }

    Vector2 _position
    {
        // The implicit Vector3-to-Vector2 conversion drops z.
        get { return _position3d; }
    }

    void _SetPosition(Vector2 newPos, bool isInstantaneous)
    {
        // Keeps the current z so 2D moves never change depth in z.
        _SetPosition3d(new Vector3(newPos.x, newPos.y, _position3d.z), isInstantaneous);
    }

    public Vector2 Position {
        get { return _position; }
        // Public moves are treated as instantaneous (teleports); simulation moves pass false.
        set { if (CheckDynamicsUnlocked()) _SetPosition(value, true); }
    }

    public Vector3 Position3d {
        get { return _position3d; }
        set { if (CheckDynamicsUnlocked()) _SetPosition3d(value, true); }
    }


    // Velocity

    Vector2 _velocity
    {
        get { return _velocity3d; }
        // Writing the 2D velocity always zeroes the z component.
        set { _velocity3d = new Vector3(value.x, value.y, 0.0f); }
    }

    public Vector2 Velocity 
    {
        get { return _velocity; }
        set { if (CheckDynamicsUnlocked()) _velocity = value; }
    }

    public Vector3 Velocity3d 
    {
        get { return _velocity3d; }
        set { if (CheckDynamicsUnlocked()) _velocity3d = value; }
    }


    // Momentum
    
    Vector2 _momentum
    {
        // Mass times velocity, using the raw mass even when it is zero or negative.
        get { return _mass * _velocity; }
    }

    
    // Collider
    
    public Collider2d Collider
    {
        get { return _collider; }
    }

    Vector2 _centre
    {
        // Falls back to the body position when there is no collider.
        get { return _collider != null ? _collider.Centre : _position; }
    }

    public Vector2 Centre
    {
        get { return _centre; }
    }

    Vector2 _extents
    {
        get { return _collider != null ? _collider.Extents : Vector2.zero; }
    }

    public Vector2 Extents
    {
        get { return _extents; }
    }

    public Vector2 ColliderSize
    {
        // Size is the full box, twice the half-size extents; setting it goes through
        // SetColliderSize with the offset unchanged.
        get { return _collider != null ? 2.0f * _collider.Extents : Vector2.zero; }
        set { SetColliderSize(value); }
    }


    // Ground

    bool _isOnGround
    { get { return _ground != null; } }

    /// <summary>
    /// Both edge flags must be set, so the centre lies strictly between the ground's left and right
    /// bounds.
    /// </summary>
    bool _isFullOnGround
    { get { return _ground != null && _isMinOnGround && _isMaxOnGround; } }

    public PhysicsBody Ground
    {
        get { return _ground; }
    }

    public bool IsOnGround
    {
        get { return _isOnGround; }
    }

    public bool IsMinOnGround
    {
        get { return _isMinOnGround; }
    }

    public bool IsMaxOnGround
    {
        get { return _isMaxOnGround; }
    }

    public bool IsFullOnGround
    {
        get { return _isFullOnGround; }
    }

    /// <summary>
    /// Clears the same state that OnBeginCollisionDetection clears, without locking dynamics.
    /// </summary>
    public void ResetGround()
    {
        _ground = null;
        _isMinOnGround = _isMaxOnGround = false;
    }


    // Gravity

    Vector2 _gravity
    {
        // With no world and a scale of 0.5 this yields (0, -4.9).
        get { return _physicsWorld != null ? _gravityScale * _physicsWorld.Gravity2d : _gravityScale * _defaultGravity; }
    }

    public Vector2 Gravity
    {
        get { return _gravity; }
    }

    public bool IsGravityNewtonian
    {
        get { return _isGravityNewtonian; }
        set { _isGravityNewtonian = value; }
    }


    // Depth

    int _setDepth
    {
        set
        {
            // OnDepthChanged runs only on a real change.
            if (_depth != value) {
                int oldDepth = _depth;
                _depth = value;
                OnDepthChanged(oldDepth);
            }
        }
    }

    public int Depth
    {
        get { return _depth; }
        set { _setDepth = value; }
    }

    public int ExtraDepth
    {
        set { _extraDepth = value; }
    }

    int _minDepth
    {
        // Depth 3 with extra -2 gives a range of 1 to 3; with extra +2 it gives 3 to 5.
        get { return _extraDepth < 0 ? _depth + _extraDepth : _depth; }
    }

    int _maxDepth
    {
        get { return _extraDepth > 0 ? _depth + _extraDepth : _depth; }
    }


    // Is at world floor

    public bool IsAtWorldFloor
    {
        set { _isAtWorldFloor = value; }
        get { return _isAtWorldFloor; }
    }


    // Debug

    public Color DebugColour
    {
        // Setting a colour also restarts the timer at _debugColourDuration.
        set {
            _debugColour = value;
            _debugColourTimer = _debugColourDuration;
        }
    }

    public Vector3 _pTargetMarker
    {
        get 
        { 
            // Uses the marker transform when it is assigned, otherwise the body's scene position.
            return _targetMarker != null ? 
                _targetMarker.position : 
                ScenePosition; 
        }
    }


    //
    // Helpers
    //

    public Vector3 ScenePosition
    {
        get
        {
            // Converts the 2D position through the world; without a world the raw 3D position is
            // returned.
            return _physicsWorld != null ?
                _physicsWorld.PhysicsToScenePoint(Position) :
                Position3d;
        }
        set
        {
            // This check only logs; the Position3d setter repeats it and skips the write while
            // locked.
            CheckDynamicsUnlocked();
            if (_physicsWorld != null) {
                Position3d = _physicsWorld.SceneToPhysicsPoint(value);
            } else {
                Position3d = value;
            }
        }
    }

    public Vector3 SceneVelocity
    {
        get
        {
            // The direction conversion takes the position as well, because the world conversion is
            // position-dependent.
            return _physicsWorld != null ?
                _physicsWorld.PhysicsToSceneDirection(Velocity3d, Position) :
                Velocity3d;
        }
        set
        {
            CheckDynamicsUnlocked();
            if (_physicsWorld != null) {
                // With a world only the 2D velocity is set, so z becomes 0; without one, z is kept
                // as given.
                Velocity = _physicsWorld.SceneToPhysicsDirection(value, Position);
            } else {
                Velocity3d = value;
            }
        }
    }


    //
    // Unity messages
    //

    void Awake()
    {
        // Created in Awake so it exists before Start or any world add calls SyncCollider.
        _collider = new Collider2d(this);
    }

    void Start()
    {
        // The transform is pulled in first so the collider and the world registration see the
        // scene position.
        SyncTransformDown();
        SyncCollider();
        SyncPhysicsWorldRef();
    }

    void OnEnable()
    {
        // Each enable re-adds the body to its world; a leftover ground reference only logs a
        // warning.
        if (_physicsWorld != null) {

            if (_ground != null) {
                Debug.LogWarning("Adding body '" + name + "' to world in 'on ground' state, where ground is '" + _ground.name + "'!");
            }
            _physicsWorld.AddBody(this);
        }
    }

    void OnDisable()
    {
        if (_physicsWorld != null) {
            _physicsWorld.RemoveBody(this, false);
        }
    }

    void SetPhysicsWorldRef(PhysicsWorld physicsWorld)
    {
        _physicsWorld = physicsWorld;
        // Asks the world whether the body is already registered rather than assuming it.
        _isAddedToPhysicsWorld = _physicsWorld != null ? _physicsWorld.IsBodyAdded(this) : false;
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        // With a world, the world drives the step through OnPhysicsWorldUpdate, so the body is not
        // stepped twice.
        if (_physicsWorld == null) {
            UpdateInternal(dt);
        }
    }

    public void OnPhysicsWorldUpdate(float dt)
    {
        if (_physicsWorld != null) {
            UpdateInternal(dt);
        }
    }

    void LateUpdate()
    {
        // Dynamic bodies own their position and write it out to the scene; kinematic bodies read
        // it back from the scene.
        if (_isMotionDynamic) {
            SyncPositionUp();
            SyncRotationDown();
        } else if (_isMotionKinematic) {
            // Velocity is derived from the transform's movement over this frame's deltaTime.
            SyncTransformDown(_isMotionKinematic, Time.deltaTime);
        }

        if (_debugColourTimer > 0.0f) {
            _debugColourTimer -= Time.deltaTime;
        }
    }


    //
    // Implementation
    //

    void UpdateInternal(float dt)
    {
        if (_isMotionDynamic) {
            UpdateDynamic(dt);
        }
    }

    void UpdateDynamic(float dt)
    {
        // While grounded, friction replaces gravity, so a grounded body gets no downward
        // acceleration from this step.
        if (_isOnGround) {
            DoGroundFriction(dt);
        } else
        if (!_isGravityNewtonian) {
            ApplyForceInternal(_gravity, dt, false);
        }

        Integrate(dt);

        if (_physicsWorld != null) {
            // The world checks the new position against its floor, which can lead to
            // OnHitWorldFloor.
            _physicsWorld.CheckBodyAtWorldFloor(this);
        }
    }

    void Integrate(float dt)
    {
        if (_isGravityNewtonian) {
            // With v = (0, 0), g = (0, -9.8) and dt = 0.1, y moves by -0.049 and the velocity
            // becomes (0, -0.98).
            _SetPosition(_position + (_velocity * dt) + (0.5f * _gravity * dt * dt), false);
            _velocity += _gravity * dt;
        } else {
            _SetPosition(_position + (_velocity * dt), false);
        }
    }
    

    void ApplyForceInternal(Vector2 force, float dt, bool isUseMass)
    {
        // When isUseMass is false the force acts as a plain acceleration.
        float invMass = isUseMass ? _invMass : 1.0f;
        _velocity += force * invMass * dt;
    }

    public void ApplyForce(Vector2 force, float dt, bool isUseMass = true)
    {
        // Refused, with an error logged, during collision detection.
        if (!CheckDynamicsUnlocked()) return;
        ApplyForceInternal(force, dt, isUseMass);
    }

    public void ApplySceneForce(Vector3 force, float dt, bool isUseMass = true)
    {
        // Without a world the call does nothing.
        if (_physicsWorld != null) {
            ApplyForce(_physicsWorld.SceneToPhysicsDirection(force, _position3d), dt, isUseMass);
        }
    }

    void ApplyImpulseInternal(Vector2 impulse, bool isUseMass)
    {
        float invMass = isUseMass ? _invMass : 1.0f;
        _velocity += impulse * invMass;
    }

    public void ApplyImpulse(Vector2 impulse, bool isUseMass = true)
    {
        if (!CheckDynamicsUnlocked()) return;
        ApplyImpulseInternal(impulse, isUseMass);
    }

    public void ApplySceneImpulse(Vector3 impulse, bool isUseMass = true)
    {
        if (_physicsWorld != null) {
            ApplyImpulse(_physicsWorld.SceneToPhysicsDirection(impulse, _position3d), isUseMass);
        }
    }

    /// <summary>
    /// Pushes the velocity component along dir toward speed, capped by maxForce*dt/mass. For
    /// example, speed 5, current component 2, maxForce 10, mass 1 and dt 0.1 gives an impulse of 1,
    /// leaving a component of 3. dir is assumed to be unit length.
    /// </summary>
    public void ConstrainSpeed(Vector2 dir, float speed, float maxForce, float dt, bool isUseMass = true)
    {
        if (!CheckDynamicsUnlocked()) return;
        float deltaVelocity = speed - Vector2.Dot(_velocity, dir);

        float invMass = isUseMass ? _invMass : 1.0f;
        float maxImpulse = maxForce * invMass * dt;

        if (deltaVelocity > maxImpulse) {
            deltaVelocity = maxImpulse;
        } else
        if (deltaVelocity < -maxImpulse) {
            deltaVelocity = -maxImpulse;
        }

        // Mass is already folded into the cap, so the impulse is applied with isUseMass false.
        ApplyImpulseInternal(deltaVelocity * dir, false);
    }

    public void ConstrainSceneSpeed(Vector3 dir, float speed, float maxForce, float dt, bool isUseMass = true)
    {
        if (_physicsWorld != null) {
            ConstrainSpeed(_physicsWorld.SceneToPhysicsDirection(dir, _position3d), speed, maxForce, dt, isUseMass);
        }
    }

    /// <summary>
    /// Removes tangential sliding relative to the ground, limited like Coulomb friction. The limit
    /// works out to friction*|g·n|*dt because normalForce divides by _invMass and maxImpulse
    /// multiplies it back. For example, frictions 1 and 0.5, g = (0, -9.8), n = (0, 1) and dt =
    /// 0.02 allow a change of 0.098 per step.
    /// </summary>
    void DoGroundFriction(float dt)
    {
        if (_ground != null) {
            Vector2 velA = _velocity;
            Vector2 velB = _ground._velocity;

            float frictionA = 1.0f;
            float frictionB = 1.0f;

            if (_owner != null) {
                velA += _owner.GetSurfaceVelocity(-_groundNormal);
                frictionA = _owner.GetSurfaceFriction(-_groundNormal);
            }

            if (_ground._owner != null) {
                velB += _ground._owner.GetSurfaceVelocity(_groundNormal);
                frictionB = _ground._owner.GetSurfaceFriction(_groundNormal);
            }


            Vector2 relVel = velA - velB;

            float dot = Vector2.Dot(relVel, _groundNormal);
            // Friction applies only while the body is not moving away from the ground along the
            // normal.
            if (dot <= 0.0f) {

                // Rotating the normal by -90 degrees gives the tangent, so (0, 1) becomes (1, 0).
                Vector2 surfaceTangent = new Vector2(_groundNormal.y, -_groundNormal.x);
                float relTangentSpeed = Vector2.Dot(relVel, surfaceTangent);

                float interactionFriction = frictionA * frictionB;
                float normalForce = interactionFriction * Mathf.Abs( Vector2.Dot(_gravity, _groundNormal) ) / _invMass;

                float maxImpulse = normalForce * _invMass * dt;
                float deltaVelocity = -relTangentSpeed;
                
                if (deltaVelocity > maxImpulse) { deltaVelocity = maxImpulse; }
                else if (deltaVelocity < -maxImpulse) { deltaVelocity = -maxImpulse; }
                
                _velocity += deltaVelocity * surfaceTangent;
            }
        }
    }


    /// <summary>
    /// Called by the world after registration so position and collider reflect the scene at add
    /// time.
    /// </summary>
    public void OnAddedToPhysicsWorld()
    {
        SyncTransformDown();
        SyncCollider();
    }

    void SyncCollider()
    {
        if (_collider != null && _physicsWorld != null) {

            // Only a BoxCollider on the same game object is read; any other collider type leaves
            // the shape as it was.
            BoxCollider unityCollider = GetComponent<BoxCollider>();
            if (unityCollider != null) {

                Vector3 colliderOffset, colliderExtents;
                _physicsWorld.SceneToPhysicsBox(unityCollider, _isTransformUnityCollider, out colliderOffset, out colliderExtents);

                _collider.Initialise(
                    ColliderShape.Box,
                    colliderOffset,
                    colliderExtents,
                    unityCollider.isTrigger
                    );
            } else {
                Debug.LogWarning("[PhysicsBody] No unity BoxCollider on game object " + name);
            }
        }
    }

    /// <summary>
    /// With isAnchorBase the bottom edge stays put. For example, offset.y 0 with extents.y 1,
    /// resized to height 4, gives offset.y -1 + 2 = 1, and the bottom stays at -1.
    /// </summary>
    public void SetColliderSize(Vector2 newSize, bool isAnchorBase = false)
    {
        if (_collider != null) {

            Vector2 offset = _collider.Offset;
            Vector2 newExtents = 0.5f * newSize;

            if (isAnchorBase) {
                offset.y -= _collider.Extents.y;    // push down to bottom
                offset.y += newExtents.y;           // push back to extents lower
            }

            _collider.SetOffsetExtents(offset, newExtents);
        }
    }

    void SyncPositionUp()
    {
        // With a world, the physics point is mapped to a world-space scene position; without one,
        // it is written as the local position.
        if (_physicsWorld != null) {
            transform.position = _physicsWorld.PhysicsToScenePoint(_position3d);
        } else {
            transform.localPosition = _position3d;
        }
    }

    void SyncTransformDown(bool isUpdateVelocity = false, float dt = 0.0f)
    {
        Vector3 pos;
        if (_physicsWorld != null) {
            pos = _physicsWorld.SceneToPhysicsPoint(transform.position);
        } else {
            pos = transform.localPosition;
        }

        // Velocity is only derived when asked and dt is positive, which avoids dividing by zero.
        if (isUpdateVelocity && dt > 0.0f) {
            _velocity3d = (pos - _position3d) / dt;
        }

        // A dt of 0 marks the move as instantaneous, so the collider gets no motion blending.
        _SetPosition3d(pos, dt == 0.0f); // special case indicates no motion blending

        SyncRotationDown();
    }

    void SyncRotationDown()
    {
    }

    /// <summary>
    /// If the world refuses the body, the reference is dropped so the body falls back to
    /// self-stepping in FixedUpdate.
    /// </summary>
    void SyncPhysicsWorldRef()
    {
        if (_physicsWorld != null && !_physicsWorld.IsBodyAdded(this)) {
            if (!_physicsWorld.AddBody(this)) {
                _physicsWorld = null;
            }
        }
    }


    /// <summary>
    /// Inclusive range test: 1..3 overlaps 3..5 because they share 3, while 1..2 and 3..5 do not.
    /// </summary>
    public bool IsDepthOverlap(int minDepth, int maxDepth)
    {
        return !(_maxDepth < minDepth || maxDepth < _minDepth);
    }

    public static bool IsDepthOverlap(PhysicsBody bodyA, PhysicsBody bodyB)
    {
        return bodyA.IsDepthOverlap(bodyB._minDepth, bodyB._maxDepth);
    }


    /// <summary>
    /// Must be called before any DoCollisionResponse call in a pass, or old corrections carry over.
    /// </summary>
    public void OnBeginCollisionRepsonse()
    {
        _collisionResponseDeltaPosition = Vector2.zero;
    }

    /// <summary>
    /// Along each push direction, only the part beyond what has already been gathered is added.
    /// With (0, 0.3) gathered, a push of (0, 0.5) adds (0, 0.2), and a push of (0, 0.2) adds
    /// nothing. This stops overlapping contacts from pushing twice.
    /// </summary>
    void _AddCollisionResponseDeltaPosition(Vector2 deltaPosition)
    {
        float deltaPosVecLength = deltaPosition.magnitude;
        if (deltaPosVecLength > 0.0f) {
            Vector2 deltaPosMoveDir = (1.0f / deltaPosVecLength) * deltaPosition;

            float accumDeltaPen = Vector2.Dot(_collisionResponseDeltaPosition, deltaPosMoveDir);

            // WARNING: this is a little hack/guess
            if (deltaPosVecLength > accumDeltaPen) {
                _collisionResponseDeltaPosition += (deltaPosVecLength - accumDeltaPen) * deltaPosMoveDir;
            }
        }
    }

    /// <summary>
    /// Applies the gathered correction as a non-instantaneous move.
    /// </summary>
    public void OnEndCollisionResponse()
    {
        _SetPosition(_position + _collisionResponseDeltaPosition, false);
    }


    public static void DoCollisionResponse1( PhysicsBody dynamicBody, PhysicsBody nonDynamicBody, Collision2d.Result collisionResult, float dt )
    {
        // Leaves 0.01 of overlap so resting contacts are kept instead of pushed fully apart.
        float skinWidth = 0.01f;
        if (collisionResult._penetration > skinWidth) {

            // The normal points the way the dynamic body must move out.
            Vector2 deltaPosition = (collisionResult._penetration - skinWidth) * collisionResult._normal;


            //
            // Re-position
            //

            dynamicBody._AddCollisionResponseDeltaPosition( deltaPosition );


            //
            // Re-velocity
            //

            Vector2 relVelocity = dynamicBody._velocity - nonDynamicBody._velocity;

            float dot = Vector2.Dot(relVelocity, collisionResult._normal);
            // Only the approaching part of the normal component is removed; tangential motion and
            // separation are kept.
            if (dot < 0.0f) {
                relVelocity -= dot * collisionResult._normal;
            }

            // The new velocity is rebuilt relative to the non-dynamic body, so a moving platform
            // carries the dynamic body along.
            Vector2 newVelB = nonDynamicBody._velocity + relVelocity;
            Vector2 deltaVelocity = newVelB - dynamicBody._velocity;
            dynamicBody._velocity = newVelB;


            dynamicBody.OnCollisionResponse( nonDynamicBody, deltaPosition, deltaVelocity );
        }
    }

    public static void DoCollisionResponse2( PhysicsBody dynamicBodyA, PhysicsBody dynamicBodyB, Collision2d.Result collisionResult, float dt )
    {
        float skinWidth = 0.01f;
        if (collisionResult._penetration > skinWidth) {

            // Sum of inverse masses. Masses 1 and 3 give 1 + 1/3 = 4/3, so A takes 0.75 of the
            // push and B takes 0.25 in the opposite direction.
            float invMass = dynamicBodyA._invMass + dynamicBodyB._invMass;

            Vector2 deltaPosition = (collisionResult._penetration - skinWidth) * collisionResult._normal;
            Vector2 deltaPositionA = (dynamicBodyA._invMass / invMass) * deltaPosition;
            Vector2 deltaPositionB = -(dynamicBodyB._invMass / invMass) * deltaPosition;

            dynamicBodyA._AddCollisionResponseDeltaPosition(deltaPositionA);
            dynamicBodyB._AddCollisionResponseDeltaPosition(deltaPositionB);

            Vector2 relVelocity = dynamicBodyA._velocity - dynamicBodyB._velocity;
            float dot = Vector2.Dot(relVelocity, collisionResult._normal);

            // Impulse and the OnCollisionResponse notifications happen only when the bodies are
            // approaching; the position split above always applies.
            if (dot < 0.0f) {

                float restitutionA = 0.0f;
                float restitutionB = 0.0f;

                if (dynamicBodyA._owner != null) {
                    restitutionA = dynamicBodyA._owner.GetSurfaceRestitution(-collisionResult._normal);
                }

                if (dynamicBodyB._owner != null) {
                    restitutionB = dynamicBodyB._owner.GetSurfaceRestitution(collisionResult._normal);
                }

                // Standard impulse magnitude. With restitution product 0, A's velocity -2 along
                // the normal, B at rest and equal unit masses, j = 1, so A ends at -1 and B at -1
                // along the normal.
                float j = -(1.0f + restitutionA * restitutionB) * dot / invMass;

                Vector2 deltaVelocityA = (j * dynamicBodyA._invMass) * collisionResult._normal;
                Vector2 deltaVelocityB = -(j * dynamicBodyB._invMass) * collisionResult._normal;

                dynamicBodyA._velocity += deltaVelocityA;
                dynamicBodyB._velocity += deltaVelocityB;

                dynamicBodyA.OnCollisionResponse(dynamicBodyB, deltaPositionA, deltaVelocityA);
                dynamicBodyB.OnCollisionResponse(dynamicBodyA, deltaPositionB, deltaVelocityB);
            }
        }
    }

    void OnCollisionResponse( PhysicsBody otherBody, Vector2 deltaPosition, Vector2 deltaVelocity )
    {

    }


    void OnPositionChanged(Vector3 deltaPos, bool isInstantaneous)
    {
        // Writes the position into the Transform2d on every change.
        _transform.Position = _position;

        // The collider is told only about non-zero moves.
        if (deltaPos.sqrMagnitude != 0.0f && _collider != null) {
            _collider.OnOwnerPositionChanged(isInstantaneous);
        }
    }

    /// <summary>
    /// Forwards the world-floor hit to the owner if there is one.
    /// </summary>
    public void OnHitWorldFloor()
    {
        if (_owner != null) {
            _owner.OnHitWorldFloor();
        }
    }

    void OnDepthChanged(int oldDepth)
    {
    }

    /// <summary>
    /// Lets the world move the body between its motion-type groups, with the old type passed along.
    /// </summary>
    void OnMotionTypeChanged(EMotionType oldMotionType)
    {
        if (_physicsWorld != null) {
            _physicsWorld.OnBodyMotionTypeChanged(this, oldMotionType);
        }
    }

    /// <summary>
    /// Predicts which body the collider bottom will land on within dt, using the magnitude of
    /// gravity's y as a downward acceleration. It sweeps a box from the apex, or from now if
    /// already falling, to the end of the step. Each candidate's top is tested with a quadratic and
    /// the earliest horizontal overlap wins. It returns null, with zero outputs, when there is no
    /// world, the body is not falling, or there is no hit.
    /// </summary>
    public PhysicsBody FindGround(float dt, out float groundHeight, out float groundHitTime)
    {
        PhysicsBody groundBody = null;
        groundHeight = groundHitTime = 0.0f;
        if (_physicsWorld != null) {
            float g = Mathf.Abs(_gravity.y);

            Vector2 a = -g * Vector2.up;
            Vector2 ai = a * dt;
            Vector2 deltaPos = (_velocity * dt) + (0.5f * ai * dt);

            float startVel = _velocity.y;
            float endVel = ai.y;
            float endVelMin = startVel + endVel;

            // The body counts as falling when its vertical velocity at the end of the step is
            // negative. For example, startVel 1 and g 9.8 with dt 0.2 gives -0.96, so the body is
            // falling.
            bool isFalling = endVelMin < 0.0f;

            if (isFalling) {

                // Time to the apex when rising; it is clamped to 0 when already falling.
                float t = startVel / g;
                float tLimit = dt;

                if (t < 0.0f) t = 0.0f;
                // If the apex comes after dt, the body is still rising at the end of the step and
                // nothing is searched.
                if (t < tLimit) {

                    Vector2 endVel2 = _velocity + a * t;
                    Vector2 deltaPos2 = (_velocity * t) + (0.5f * a * t * t);

                    Vector2 posT = _position + deltaPos2;

                    Vector2 posDt = _position + deltaPos;

                    Bounds2d ourQuery = Bounds2d.Invalid;

                    ourQuery.AddPoint( posT );
                    ourQuery.AddPoint( posDt );


                    // Offsets from the body position to the collider's min and max corners; they
                    // pad the swept points into a box.
                    Vector2 padMin = _collider.Bounds.Min - _position;
                    Vector2 padMax = _collider.Bounds.Max - _position;

                    ourQuery.AddPadding( -padMin.x, padMax.x, padMax.y, -padMin.y );

                    if (_findGroundOverlappingCollidersCache == null) { 
                        _findGroundOverlappingCollidersCache = new List<Collider2d>(4); 
                    }

                    _physicsWorld.FindOverlappingColliders( ourQuery, gameObject.layer, false, true, false, _findGroundOverlappingCollidersCache );
                    if (_findGroundOverlappingCollidersCache.Count > 0) {

                        foreach( var otherCollider in _findGroundOverlappingCollidersCache ) {
                            // find out when this body overlaps the y position of the other col
                            float otherColBoundsTop = otherCollider.Centre.y + otherCollider.Extents.y;

                            float t1, t2;
                            // Solves for the time after t at which the collider bottom reaches the
                            // candidate's top. Only t1 is used, as the hit time measured from t.
                            if (MathHelper.SolveQuadratic( 0.5f * a.y, endVel2.y, posT.y + padMin.y - otherColBoundsTop, out t1, out t2)) {
                                float tBetterHit = t + t1;

                                // Hits before the apex or after the step are ignored.
                                if (t <= tBetterHit && tBetterHit <= tLimit) {

                                    // The position is recomputed from the start of the step at the
                                    // absolute hit time, then moved to the collider bottom.
                                    Vector2 posOtherCheck = _position + (_velocity * tBetterHit) + (0.5f * a * tBetterHit * tBetterHit);
                                    posOtherCheck.y += padMin.y;

                                    // Inclusive horizontal overlap between this collider's span at
                                    // the hit time and the candidate's span.
                                    bool isOverlap = 
                                        posOtherCheck.x + padMax.x >= otherCollider.Centre.x - otherCollider.Extents.x && 
                                        otherCollider.Centre.x + otherCollider.Extents.x >= posOtherCheck.x + padMin.x;

                                    if (isOverlap) {
                                        // Keeps the earliest hit when several candidates overlap.
                                        if (groundBody == null || tBetterHit < groundHitTime) {
                                            groundBody = (otherCollider as MirevexPhysics.Collider2d).OwnerAsType<PhysicsBody>();
                                            groundHeight = otherColBoundsTop;
                                            groundHitTime = tBetterHit;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return groundBody;
    }


    /// <summary>
    /// Registered through OnAddRemove; ground state is rebuilt from contacts at the end of the
    /// pass.
    /// </summary>
    void OnBeginCollisionDetection()
    {
        _ground = null;
        _isMinOnGround = _isMaxOnGround = false;

        _isDynamicsLocked = true;
    }

    void OnEndCollisionDetection(float dt)
    {
        // Unlocked first, so ground handling below can run without the lock.
        _isDynamicsLocked = false;

        if (_isMotionDynamic) {

            Collider2d detectedCollider;

            foreach (var contact in _collider.ContactList) {
                
                detectedCollider = contact.GetOtherCollider(_collider);
                var collisionNormal = contact.GetNormal(_collider);

                // 0.866 is the cosine of 30 degrees, so only solid contacts whose normal lies
                // within about 30 degrees of straight up are treated as ground.
                if (contact.IsSolid && detectedCollider.IsOwnerType<PhysicsBody>() && collisionNormal.y > 0.866f) { // 60 degrees
                    _OnGroundContact(detectedCollider, collisionNormal);
                }
            }
        }
    }

	/// <summary>
	/// With several ground contacts, the edge flags accumulate across them, while _ground and
	/// _groundNormal end up from the last contact processed.
	/// </summary>
	void _OnGroundContact(Collider2d groundCollider, Vector3 collisionNormal)
	{
        PhysicsBody groundBody = groundCollider.OwnerAsType<PhysicsBody>();
        if (groundBody != null) {

            float selfCentre = _collider.Centre.x;
            float groundMin = groundCollider._bounds._min.x;
            float groundMax = groundCollider._bounds._max.x;

            if (selfCentre > groundMin) { 
                _isMinOnGround = true;
            }

            if (selfCentre < groundMax) {
                _isMaxOnGround = true;
            }

            _ground = groundBody;
            _groundNormal = collisionNormal;
        }
    }

	/// <summary>
	/// Prefers static over non-static ground; otherwise prefers a new ground only when the centre
	/// has left the current ground's span and lies within the new one. Requires _ground to be
	/// non-null.
	/// </summary>
	bool _IsBetterGround(PhysicsBody newGround)
	{
        if (!_ground.IsMotionStatic && newGround.IsMotionStatic) { 
            return true;
        }

        float selfCentre = _collider.Centre.x;
        float selfGroundMin = _ground._collider._bounds.Min.x;
        float selfGroundMax = _ground._collider._bounds.Max.x;

        if (selfCentre < selfGroundMin || selfGroundMax < selfCentre) {

            float newGroundMin = newGround._collider._bounds.Min.x;
            float newGroundMax = newGround._collider._bounds.Max.x;

            if (newGroundMin <= selfCentre && selfCentre <= newGroundMax) {
                return true;
            }
        }

        return false;
	}

    /// <summary>
    /// Logs an error and returns false while locked; callers use the result to skip their write.
    /// </summary>
    bool CheckDynamicsUnlocked()
    {
        if (_isDynamicsLocked) {
            Debug.LogError("[PhysicsBody] Dynamics locked, cannot affect position/velocity at this time");
        }

        return !_isDynamicsLocked;
    }
}
