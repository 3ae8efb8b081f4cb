/*
 * Base behaviour for scene actors. It keeps a static registry of enabled actors, checks at a
 * limited rate whether its physics body is visible to the game camera, and smoothly turns the
 * object toward a target direction. OnEnable and OnDisable maintain the registry. Update is
 * skipped while no Game instance exists; otherwise it runs the visibility check on game time and
 * sets a changed flag that lasts one tick. LateUpdate then applies facing. Ground queries go
 * through the PhysicsBody fetched in Awake, so they return false when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class Actor : MonoBehaviour
{
    /// <summary>
    /// Seconds of game time between visibility checks, so the viewport test runs at most about ten
    /// times a second per actor rather than every frame.
    /// </summary>
    private const float _cCamVeiwUpdateTime = 0.1f;
    private bool _isInCameraView = false;
    /// <summary>
    /// Game time at the end of the previous Update, which UpdateInCameraView subtracts from the
    /// current time to drain the timer. It starts at 0, so the first check drains the whole current
    /// game time and runs at once.
    /// </summary>
    private float _previousTime;
    private float _camViewUpdateTimer = 0;

    protected bool _isInCameraViewChanged = true; // if true, isincamera view state has changed this tick
    protected bool _firstUpdate = true; // if true, haven't yet updated this object
    protected Vector3 _targetDirection = Vector3.left; // Actor always have a target direction, but not all use it.
    protected GameDefines.ACTOR_TYPE _actorType = GameDefines.ACTOR_TYPE.UNKNOWN; // Actor type to differentiate between subtypes which have different billate modes

    private PhysicsBody _physicsBody;
    private bool _autoUpdateFacing = true;
    public float _blobShadowWidth = 0.0f;
    public float _blobShadowDepth = 0.0f;
    private Vector3 _turnVelocity = Vector3.zero;

    /// <summary>
    /// Shared by every Actor instance. Membership follows enabled state, and the Contains check in
    /// OnEnable keeps an actor from being listed twice.
    /// </summary>
    private static List<Actor> _actors = new List<Actor>();
    public static List<Actor> _pListActors
    {
        get { return _actors; }
    }
    public bool _pIsInCameraView
    {
        get { return _isInCameraView; }
    }
    public Vector3 _pTurnVelocity { get { return _turnVelocity; } }
    public GameDefines.ACTOR_TYPE _pActorType
    {
        get { return _actorType; }
    }
    public PhysicsBody _pPhysicsBody
    {
        get { return _physicsBody; }
    }
    // Return true if the actor has a PhysicsBody, and it is walking or running on the ground
    public bool _pIsOnGround
    {
        get { return _physicsBody != null && _physicsBody.IsOnGround; }
    }
    public bool _pIsFullOnGround
    {
        get { return _physicsBody != null && _physicsBody.IsFullOnGround; }
    }
    public bool _pIsPartialOnGround
    {
        get { return _pIsOnGround && !_pIsFullOnGround; }
    }
    public bool _pIsApproachingGroundEdge
    {
        get
        {
            // True when moving toward a side that has no support: positive x velocity with the max
            // side off the ground, or negative x velocity with the min side off. An x velocity of
            // exactly 0 gives false.
            if (_physicsBody != null && _physicsBody.IsOnGround)
            {
                float dir = _physicsBody.Velocity.x;
                if ((dir > 0 && !_physicsBody.IsMaxOnGround) || (dir < 0 && !_physicsBody.IsMinOnGround))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public string achievementKey;
    public string _pAchievementKey { get { return achievementKey; } }
	
    public bool _pAutoUpdateFacing
    {
        set { _autoUpdateFacing = value; }
    }
    public Vector3 _pTargetDirection
    {
        get { return _targetDirection; }
        set
        {
            // A zero or player-owned direction is refused with a warning, and the previous
            // direction stays in force.
            if (value == Vector3.zero)
            {
                Debug.LogWarning("Actor::_pTargetDirection - trying to set a zero direction, not allowing it - " + gameObject.name);
                return;
            }
            if (_actorType == GameDefines.ACTOR_TYPE.PLAYER)
            {
                Debug.LogWarning("Actor::_pTargetDirection - Trying to set player direction from outside of player class, this is not allowed");
                return;
            }
            _targetDirection = value;
        }
    }


    protected virtual void Awake()
    {
        _physicsBody = GetComponent<PhysicsBody>();
    }
    protected virtual void Start()
    {
        if (Facades<FidelityManager>.Instance.shadows == EShadowQuality.Blob)
        {
            _CreatePhysShadow();
        }
    }

    public virtual void Initialise()
    {
    }
    protected virtual void OnEnable()
    {
        if (!_actors.Contains(this))
        {
            _actors.Add(this);
        }
        // Re-arming this makes the first Update after each enable report _isInCameraViewChanged as
        // true, whatever the check found.
        _firstUpdate = true;
    }
    protected virtual void OnDisable()
    {
        _actors.Remove(this);
    }
    protected virtual void Update()
    {
        if (Game.Instance == null) // scene fading out
        {
            return;
        }
        UpdateInCameraView();
        _previousTime = Game.Instance._pTime;

        if (_firstUpdate)
        {
            _isInCameraViewChanged = true;
            _firstUpdate = false;
        }
    }
    protected virtual void LateUpdate()
    {
        // Facing runs in LateUpdate, after every Update including subclass ones, so direction
        // changes made this frame are applied in the same frame.
        UpdateFacing();
    }
    protected virtual void OnDrawGizmos()
    {
    }
    protected virtual void UpdateFacing()
    {
        if (!_autoUpdateFacing)
        {
            return;
        }
        // SmoothDamp carries _turnVelocity between frames, and 0.05 is the approximate time in
        // seconds to reach the target direction.
        transform.forward = Vector3.SmoothDamp(transform.forward, _targetDirection, ref _turnVelocity, 0.05f);
    }
    private void UpdateInCameraView()
    {
        // The changed flag lasts one tick: it is cleared here and set again only when a check runs
        // and the result differs from before.
        _isInCameraViewChanged = false;
        // The timer drains by game time since the last Update. For example, previous 2.00 and now
        // 2.03 leave 0.1 - 0.03 = 0.07, and checks are skipped until the timer reaches 0 or below.
        _camViewUpdateTimer -= Game.Instance._pTime - _previousTime;
        if (_camViewUpdateTimer > 0)
        {
            return;
        }
        _camViewUpdateTimer = _cCamVeiwUpdateTime;
        bool inView = _isInCameraView;
        // Visibility defaults to false before the guards. With no game camera, a different active
        // camera or no body, the actor counts as out of view, and the flag reports whether that is
        // a change from being in view.
        _isInCameraView = false;
        _isInCameraViewChanged = inView;
        if (Game.Instance.gameCamera == null)
        {
            return;
        }
        if (Game.Instance.gameCamera._pCamera == null)
        {
            return;
        }
        if (Game.Instance._pActiveCamera != Game.Instance.gameCamera._pCamera)
        {
            return;
        }
        if (_pPhysicsBody == null)
        {
            return;
        }

        // Passing false means any one test point inside the viewport is enough.
        _isInCameraView = Game.Instance.gameCamera.IsInViewport(ref _physicsBody, false);
        _isInCameraViewChanged = inView != _isInCameraView;
    }
    protected virtual void CreateAndInitialiseKnowledge()
    {
    }

    private void _CreatePhysShadow()
    {
    }
}
