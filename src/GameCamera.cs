/*
 * Drives a follow camera that works on one of two depth planes, front (mini) and rear (mech), each
 * with its own height, offsets and field of view. Initialise must run first: it finds the child
 * called "Camera", and until then Update and FixedUpdate do nothing. Update reapplies the settings
 * of the plane being targeted and ends camera shake. FixedUpdate damps the rig toward the target's
 * physics body, estimates the target's velocity, and rotates the rig and the child camera toward
 * the target with look-ahead. IsInViewport tests points or a physics body against the child
 * camera, and Actor uses it for visibility.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    //mini plane compared to mech plane
    public Transform miniTarget;
    public Transform mechTarget = null;

    //debug, consts. changing these won't work properly
    public float frontPlaneXOffset;
    public float rearPlaneXOffset;
    public float frontPlaneZ = -6.32f;
    public float rearPlaneZ = -7.72f;
    public float frontPlaneFOV = 29.0f;
    public float rearPlaneFOV = 45;
    public float frontHeight = 0.4f;
    public float rearHeight = 1.2f;
    public float frontYOffset;
    public float rearYOffset;
    public float frontZOffset;
    public float rearZOffset;
    public float cameraShakeAmount = 0.1f;
    /// <summary>
    /// Used as the Slerp fraction each fixed step, so 0.05 turns the rotation 5% of the remaining
    /// angle per step.
    /// </summary>
    public float rotationSlerp = 0.05f; // distance to target divided by this(dt)
    public float cameraFollowDamp = 0.15f;
    public float cameraVerticalDamp = 0.15f;
    /// <summary>
    /// Also serves as the camera shake duration in Update, in seconds of game time.
    /// </summary>
    private const float _zTransitionDuration = 1; //used to be tweakable but it's way more time consuming to tweak without better tools
    /// <summary>
    /// _testOffset, _testExtents and _cameraViewTestVertices are static scratch space shared by
    /// every GameCamera, and each IsInViewport(body) call overwrites them.
    /// </summary>
    private static Vector2 _testOffset = Vector2.zero;
    private static Vector2 _testExtents = Vector2.zero;

    private Vector3 _targetPosition = Vector3.zero;
    private Vector3 _targetOffset = Vector3.zero;
    /// <summary>
    /// Smoothed velocity estimate of the target in physics space; only its x is used, for
    /// look-ahead.
    /// </summary>
    private Vector3 _targetVelocity = Vector3.zero;
    private Vector3 _position = Vector3.zero;
    /// <summary>
    /// Look-at point in physics space. Its x and z follow the target directly while y is damped,
    /// and Vector3.zero means it has not been seeded yet.
    /// </summary>
    private Vector3 _combinedTargetPos;
    private Vector3 _combinedTargetVel;
	
    private Transform _target;
    private PhysicsBody _targetBody;
    private float _height; //how much of a height offset to use, used for dot stability
    private float _zStart;
    private float _zTarget;
    private float _yOffset;
    private float _zOffset;
    private float _xOffset;
    private float _fov;
    private Vector3 _dummyVec1 = Vector3.zero;
    private Vector3[] _dummyBoundsCorners = new Vector3[8];
    /// <summary>
    /// Seconds of target x velocity by which the child camera's look point is shifted ahead.
    /// </summary>
    public float _targetLookAheadTime;
    /// <summary>
    /// Half-life in seconds of the velocity smoothing in UpdatePosition.
    /// </summary>
    public float _targetVelocityLambda;
    private Vector3 _velocity;
    private bool _isSpecialTarget = false;
    private bool _isSpecialTargetOnFrontPlane;
    /// <summary>
    /// True from SwitchTarget until _zTransitionTime reaches _zTransitionDuration, and it blocks
    /// further switches while set.
    /// </summary>
    private bool _switchingTarget = false;
    private float _zTransitionTime;
    private bool _initialised = false;
    private Camera _camera;
    private SmoothMover _cameraMover;

    private static Vector3[] _cameraViewTestVertices = new Vector3[5];
    private float _lastShakeTime = 0;
    public bool _cameraShake = false;

    /// <summary>
    /// Write-only shortcut, so assignments go through SetTarget and refresh the cached PhysicsBody.
    /// </summary>
    private Transform _setTarget
    {
        set { SetTarget(value); }
    }
    public Vector3 _pTargetOffset
    {
        get { return _targetOffset; }
        set { _targetOffset = value; }
    }
    public Camera _pCamera
    {
        get { return _camera; }
    }
    public bool _pCameraShake
    {
        get { return _cameraShake; }
        set 
        {
            _cameraShake = value;
            // Enabling restarts the shake clock, and Update turns the shake off once more than
            // _zTransitionDuration seconds of game time have passed.
            if (value)
            {
                _lastShakeTime = Game.Instance._pTime;
            }
        }
    }

    /// <summary>
    /// Caches the child Camera and SmoothMover and sets _initialised, which Update, FixedUpdate and
    /// CanSwitchTarget all check. Unlike UpdateSettings, it sets _zStart equal to _zTarget, so both
    /// start on the same plane.
    /// </summary>
    public void Initialise(bool onFrontPlane, Transform startPosition)
    {
        Transform cameraChild = this.transform.FindChild("Camera");
        // When the child is missing, the method returns early and _initialised stays false, so the
        // camera does nothing.
        if (cameraChild == null)
        {
            Debug.LogError("Game Camera needs a child called 'Camera' with a camera component and a Smooth Mover component please");
            return;
        }
        _camera = cameraChild.gameObject.GetComponent<Camera>();
        _cameraMover = cameraChild.gameObject.GetComponent<SmoothMover>();

        if (onFrontPlane)
        {
            _setTarget = miniTarget;
            _height = frontHeight;
            _zStart = frontPlaneZ;
            _zTarget = frontPlaneZ;
            _yOffset = frontYOffset;
            _zOffset = frontZOffset;
            _xOffset = frontPlaneXOffset;
            _fov = frontPlaneFOV;
        }
        else
        {
            _setTarget = mechTarget;
            _height = rearHeight;
            _zStart = rearPlaneZ;
            _zTarget = rearPlaneZ;
            _yOffset = rearYOffset;
            _zOffset = rearZOffset;
            _xOffset = rearPlaneXOffset;
            _fov = rearPlaneFOV;
        }

        // Places the child mover at the rig's current position.
        _cameraMover.SetPosition(this.transform.position);
        _initialised = true;
    }
    public void SetZTarget(float z)
    {
    }
    private void Update()
    {
        if (!_initialised)
        {
            return;
        }
        if (_pCameraShake && Game.Instance._pTime > _lastShakeTime + _zTransitionDuration)
        {
            _pCameraShake = false;
        }
        // Settings are reapplied every frame for whichever plane is currently targeted. This makes
        // changed inspector values take effect and forces a non-special target back to that
        // plane's main target.
        UpdateSettings(IsTargetingPlane(true));
    }
    private void FixedUpdate()
    {
        if (!_initialised)
        {
            return;
        }
        float dt = Time.fixedDeltaTime; // not relative to game time atm because pausing is not currently done through Game.time
        UpdatePosition(dt);
    }

    private void UpdateSettings(bool frontPlane)
    {
        if (frontPlane)
        {
            if (!_isSpecialTarget) //alwasy force main targets to main camera
            {
                _setTarget = miniTarget;
            }
            _height = frontHeight;
            // _zStart takes the other plane's Z, the depth the transition starts from.
            _zStart = rearPlaneZ;
            _zTarget = frontPlaneZ;
            _yOffset = frontYOffset;
            _zOffset = frontZOffset;
            _xOffset = frontPlaneXOffset;
            _fov = frontPlaneFOV;
        }
        else
        {
            if (!_isSpecialTarget) // always force main targets to main camera
            {
                _setTarget = mechTarget;
            }
            _height = rearHeight;
            _zStart = frontPlaneZ;
            _zTarget = rearPlaneZ;
            _yOffset = rearYOffset;
            _zOffset = rearZOffset;
            _xOffset = rearPlaneXOffset;
            _fov = rearPlaneFOV;
        }
    }
    /// <summary>
    /// Jumps the rig to its resting spot with no damping. It zeroes the damping velocities, places
    /// the rig, and turns both rig and camera straight at the target plus offset. It needs
    /// _targetBody to be set, and it aims at _targetPosition from the last UpdatePosition rather
    /// than the body's current position.
    /// </summary>
    public void SnapOrientation()
    {
        Vector3 position = _targetBody.Position3d;
        position.y += _height;
        position.y += _yOffset;
        // Z is pinned to the plane's _zOffset in both the goal and the stored position.
        position.z = _position.z = _zOffset;
        position.x += _xOffset;

        _combinedTargetVel = Vector3.zero;
        _velocity = Vector3.zero;
        _position = position;
        this.transform.position = _targetBody.PhysicsWorldRef.PhysicsToScenePoint(_position);

        Vector3 combinedPosition = _targetPosition + _pTargetOffset;
        _combinedTargetPos.x = combinedPosition.x;
        _combinedTargetPos.z = combinedPosition.z;
        _combinedTargetPos.y = combinedPosition.y;
        Vector3 combinedRotTarget = _targetBody.PhysicsWorldRef.PhysicsToScenePoint(_combinedTargetPos);
        this.transform.rotation = Quaternion.LookRotation((combinedRotTarget - this.transform.position).normalized, Vector3.up);
        // The camera copies the rig rotation here, so no look-ahead applies until the next
        // UpdatePosition.
        _camera.transform.rotation = this.transform.rotation;
    }
    private void UpdatePosition(float dt)
    {
        // Nothing moves while the target has no body or its body is outside the physics world, but
        // the z transition timer below still advances.
        if (_targetBody != null && _targetBody.IsAddedToPhysicsWorld)
        {
            Vector3 position = _targetBody.Position3d;
            position.y += _height;
            // The step's measured velocity is blended with the previous estimate, and the old part
            // is kept at 1/2^(dt/_targetVelocityLambda). For example, dt 0.02 and lambda 0.02 keep
            // half: previous 4 and measured 2 give 2 + (4 - 2) * 0.5 = 3.
            Vector3 diff = (position - _targetPosition) / dt;
            Vector3 lambda = _targetVelocity - diff;
            lambda *= (1.0f / Mathf.Pow(2, dt / _targetVelocityLambda));
            _targetVelocity = diff + lambda;
            _targetPosition = position;

            position.y += _yOffset;
            // Setting _position.z as well as the goal's z leaves SmoothDamp nothing to damp on z.
            // Depth therefore snaps to _zOffset while x and y are smoothed.
            position.z = _position.z = _zOffset;
            position.x += _xOffset;
            _position = Vector3.SmoothDamp(_position, position, ref _velocity, cameraFollowDamp);
            // Shake offsets are added to the damped state itself, so each jitter is also the
            // starting point for the next SmoothDamp.
            if (_pCameraShake)
            {
                _position += new Vector3(Random.Range(-cameraShakeAmount, cameraShakeAmount), Random.Range(-cameraShakeAmount, cameraShakeAmount), Random.Range(-cameraShakeAmount, cameraShakeAmount));
            }
            this.transform.position = _targetBody.PhysicsWorldRef.PhysicsToScenePoint(_position);

            //cinematic rotation stuffs - have to avoid changing z (we just grab values of x and z from the target position because we can for the camera)

            if (_combinedTargetPos == Vector3.zero)
            {
                // Seeds the look-at point on first use, so the vertical damping does not start
                // from the origin.
                _combinedTargetPos = _targetPosition + _pTargetOffset;
            }
            Vector3 combinedPosition = _targetPosition + _pTargetOffset;
            // Only the y of the damped point is kept; x and z are taken from the target without
            // smoothing.
            Vector3 smoothedPosition = Vector3.SmoothDamp(_combinedTargetPos, _targetPosition + _pTargetOffset, ref _combinedTargetVel, cameraVerticalDamp);
            _combinedTargetPos.x = combinedPosition.x;
            _combinedTargetPos.z = combinedPosition.z;
            _combinedTargetPos.y = smoothedPosition.y;
            Vector3 rotTarget = _targetBody.PhysicsWorldRef.PhysicsToScenePoint(_combinedTargetPos);

            // Look-ahead shifts the camera's aim along x only. For example, a target x velocity of
            // 5 and _targetLookAheadTime of 0.2 aim 1 unit ahead.
            Vector3 laTarget = _combinedTargetPos;
            laTarget.x += _targetVelocity.x * _targetLookAheadTime;
            laTarget = _targetBody.PhysicsWorldRef.PhysicsToScenePoint(laTarget);

            // The rig slerps toward the unshifted look point. The child camera then starts from
            // the rig's new rotation and slerps toward the look-ahead point, so it moves only a
            // rotationSlerp share of the angle between the two aims away from the rig.
            this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation((rotTarget - this.transform.position).normalized, Vector3.up), rotationSlerp);
            _camera.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation((laTarget - this.transform.position).normalized, Vector3.up), rotationSlerp);
            _camera.fieldOfView = _fov;
        }

        if (_zTransitionTime < _zTransitionDuration)
        {
            // Time.deltaTime inside FixedUpdate returns the fixed step, so the one-second
            // transition is counted in fixed steps.
            _zTransitionTime += Time.deltaTime;
            if (_zTransitionTime >= _zTransitionDuration)
            {
                _switchingTarget = false;
            }
        }
    }
    public void SwitchTarget(bool switchToMini)
    {
        // A switch is ignored before Initialise, while a transition is running, or when the
        // requested plane is already targeted.
        if (!CanSwitchTarget || IsTargetingPlane(switchToMini))
        {
            return;
        }
        _zTransitionTime = 0;
        UpdateSettings(switchToMini);
        if (!switchToMini)
        {
            // Only a switch to the rear plane resets the child mover to the rig's position.
            _cameraMover.SetPosition(this.transform.position);
        }
        _switchingTarget = true;
    }

    public bool CanSwitchTarget
    {
        get { return _initialised && !_switchingTarget; }
    }
    public Vector3 CameraPosition
    {
        get { return _camera.transform.position; }
    }

    /// <summary>
    /// For a special target, the answer is miniPlane != the flag passed to SetTargetWithTransition,
    /// so with that flag true, IsTargetingPlane(true) returns false. Otherwise the answer is
    /// whether the current target is that plane's main target.
    /// </summary>
    public bool IsTargetingPlane(bool miniPlane)
    {
        if (_isSpecialTarget)
        {
            return miniPlane != _isSpecialTargetOnFrontPlane;
        }
        if (miniPlane)
        {
            if (_target == miniTarget)
            {
                return true;
            }
        }
        else
        {
            if (_target == mechTarget)
            {
                return true;
            }
        }
        return false;
    }

    public void SetTargetWithTransition(Transform newTarget, bool isOnFrontPlane)
    {
        _isSpecialTargetOnFrontPlane = isOnFrontPlane;
        // A target is special when it is neither main target, and UpdateSettings then keeps it
        // instead of replacing it every frame.
        _isSpecialTarget = (newTarget != miniTarget) && (newTarget != mechTarget);
        SetTarget(newTarget);
    }
    private void SetTarget(Transform newTarget)
    {
        // The PhysicsBody is fetched only when the target actually changes. A target without a
        // body leaves _targetBody null, and UpdatePosition then stops moving the camera.
        if (_target != newTarget)
        {
            _target = newTarget;
            if (newTarget != null)
            {
                _targetBody = newTarget.GetComponent<PhysicsBody>();
            }
            else
            {
                _targetBody = null;
            }
        }
    }

    /// <summary>
    /// A point is in view when its viewport x and y lie within 0 to 1 and it is not behind the
    /// camera. With completely false, the first point in view returns true; with completely true,
    /// the first point out of view returns false. When the loop ends, the method returns
    /// completely. A null or empty array gives false either way.
    /// </summary>
    public bool IsInViewport(ref Vector3[] positions, bool completely)
    {
        if (_pCamera == null)
        {
            return false;
        }
        if (positions == null)
        {
            return false;
        }
        if (positions.Length == 0)
        {
            return false;
        }
        foreach (Vector3 position in positions)
        {
            _dummyVec1 = _pCamera.WorldToViewportPoint(position);
            if (_dummyVec1.x >= 0 && _dummyVec1.x <= 1 && _dummyVec1.y >= 0 && _dummyVec1.y <= 1 && _dummyVec1.z >= 0) // viewport x,y from 0,0 to 1,1 and infront of camera
            {
                if (!completely)
                {
                    return true;
                }
            }
            else
            {
                if (completely)
                {
                    return false;
                }
            }
        }
        return completely;
    }
    /// <summary>
    /// Tests the collider's transform position plus the four corners of its rectangle, Offset ±
    /// Extents at z = 0. For example, offset (0, 1) and extents (0.5, 1) give corners (-0.5, 0),
    /// (0.5, 0), (0.5, 2) and (-0.5, 2).
    /// </summary>
    public bool IsInViewport(ref PhysicsBody body, bool completely = true)
    {
        if (_pCamera == null) { return false; }
        if (body == null) { return false; }
        if (body.Collider == null) { return false; }
        if (body.PhysicsWorldRef == null) { return false; }

        _testOffset = body.Collider.Offset;
        _testExtents = body.Collider.Extents;
        _cameraViewTestVertices[0] = body.Collider._cachedTransform.Position;
        _cameraViewTestVertices[1].Set(_testOffset.x - _testExtents.x, _testOffset.y - _testExtents.y, 0);
        _cameraViewTestVertices[2].Set(_testOffset.x + _testExtents.x, _testOffset.y - _testExtents.y, 0);
        _cameraViewTestVertices[3].Set(_testOffset.x + _testExtents.x, _testOffset.y + _testExtents.y, 0);
        _cameraViewTestVertices[4].Set(_testOffset.x - _testExtents.x, _testOffset.y + _testExtents.y, 0);
        // The centre point is already a position and is only mapped to the scene. The corners are
        // first moved out of the collider's local space by its transform.
        _cameraViewTestVertices[0] = body.PhysicsWorldRef.PhysicsToScenePoint(_cameraViewTestVertices[0]);
        _cameraViewTestVertices[1] = body.PhysicsWorldRef.PhysicsToScenePoint(body.Collider._cachedTransform.TransformPoint(_cameraViewTestVertices[1]));
        _cameraViewTestVertices[2] = body.PhysicsWorldRef.PhysicsToScenePoint(body.Collider._cachedTransform.TransformPoint(_cameraViewTestVertices[2]));
        _cameraViewTestVertices[3] = body.PhysicsWorldRef.PhysicsToScenePoint(body.Collider._cachedTransform.TransformPoint(_cameraViewTestVertices[3]));
        _cameraViewTestVertices[4] = body.PhysicsWorldRef.PhysicsToScenePoint(body.Collider._cachedTransform.TransformPoint(_cameraViewTestVertices[4]));

        return IsInViewport(ref _cameraViewTestVertices, completely);
    }
}
