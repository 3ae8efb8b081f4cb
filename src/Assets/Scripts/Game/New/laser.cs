/*
 * Drives a short-lived beam object with a PhysicsBody it owns. Enabling it starts a lifetime in
 * Game.Instance._pTime, plays a random shot sound and runs DoUpdate at once. Each frame DoUpdate
 * animates the line width when bounce is set, and once the lifetime ends it returns rootObject to
 * the pool or deactivates it. Collisions damage each Enemy at most once per life, scaled by the
 * ranged multiplier, and make Collateral explode; touching the world floor ends a pooled beam
 * early.
 */
using System;
using System.Collections.Generic;
using MirevexPhysics;
using Pooling;
using UnityEngine;

public class Laser : MonoBehaviour, PhysicsBody.IOwner
{
    private float                    _lifeEnd;

    public bool bounce = false;
    public bool pooledObject = true;
    public float speed = 5.0f;
    public float lifeTime = 0.5f;
    public float damage = 10.0f;
    private float _baseLineWidth;

    public float                    bounceFlarePercent      = 0.05f;
    public float                    bounceOutPercent        = 0.5f;

    private float                   _bounceStartTime;        

    private float                   _bounceDur;
    private float                   _bounceOutDur;

    public SimpleLineRenderer   _lineRenderer;
    public PhysicsBody          _physicsBody;

    private Player              _sourcePlayer;

    public GameObject           rootObject;

    private Transform           _sourceTrackableTransform;

    // Sound FX
    public string[]             shotSoundFXList = null;

    /// <summary>
    /// Records each enemy already damaged so it is hit only once per life. It is cleared whenever
    /// the beam is despawned.
    /// </summary>
    private Dictionary< Enemy, float > _hitEnemies = new Dictionary< Enemy, float >();
    
    public Player   _pSourcePlayer
    {
        get
        {
            return _sourcePlayer;
        }
        set
        {
            _sourcePlayer = value;
        }
    }

    public Transform _pSourceTrackableTransform
    {
        get
        {
            return _sourceTrackableTransform;
        }
        set
        {
            _sourceTrackableTransform = value;

            if (_sourceTrackableTransform == null)
                Debug.Log ("Laser Source Trackable set null");
        }
    }

    void PhysicsBody.IOwner.OnHitWorldFloor ()
    {
        // Only a pooled beam is removed on a floor hit; a non-pooled one keeps going until its
        // lifetime ends.
        if (pooledObject)
        {
            _hitEnemies.Clear ();
            ObjectPool.DestroyObject (rootObject);
        }
    }

    void Awake ()
    {
        if (_physicsBody != null)
            _physicsBody.Owner = this;

        // The phase lengths come from lifeTime once, in Awake, so later changes to lifeTime or the
        // percentages do not change them.
        if (bounce)
        {
            // store these for opening/closing the laser over time
            _baseLineWidth = _lineRenderer.lineWidth;
            _bounceDur = lifeTime * bounceFlarePercent;
            _bounceOutDur = lifeTime * bounceOutPercent;
        }
    }

    void OnEnable ()
    {
        if (Game.Instance == null)
            return;

        _lifeEnd = Game.Instance._pTime + lifeTime;

        if (shotSoundFXList != null && shotSoundFXList.Length > 0)
            if (Facades<SoundManager>.Instance != null)
            {
                int randomShootFX = UnityEngine.Random.Range (0, shotSoundFXList.Length); 
                Facades<SoundManager>.Instance.Play3DOneShotSound (shotSoundFXList [randomShootFX], transform.position, false);
            }

        if (bounce)
        {
            _bounceStartTime = Game.Instance._pTime;
        }

        // Running DoUpdate here sets the width and lifetime state before the first rendered frame.
        DoUpdate ();
    }

    void Update ()
    {
        DoUpdate ();
    }

    void DoUpdate ()
    {
        if (Game.Instance._pPaused)
            return;

        if (bounce)
        {
            // With lifeTime 0.5, _bounceDur is 0.025 and _bounceOutDur is 0.25. Width rises from 0
            // to 4 times base over 0.025, falls back to base over the next 0.025, stays there
            // until 0.25 before the end, then narrows to 0.
            float timeFromBirth = Game.Instance._pTime - _bounceStartTime;

            // closing
            float n = timeFromBirth / _bounceDur;
            if (n < 1.0f)
            {
                _lineRenderer.lineWidth = Mathf.Lerp (0.0f, _baseLineWidth * 4.0f, n);
            }
            else
            {
                // holding
                float m = (Game.Instance._pTime - (_bounceStartTime + _bounceDur)) / _bounceDur;
                if (m < 1.0f)
                {
                    _lineRenderer.lineWidth = Mathf.Lerp (_baseLineWidth * 4.0f, _baseLineWidth, m);
                }
                else if (Game.Instance._pTime >= _lifeEnd - _bounceOutDur)
                {
                    // opening
                    float d = _lifeEnd - _bounceOutDur;
                    float k = (Game.Instance._pTime - d) / _bounceOutDur;
                    _lineRenderer.lineWidth = Mathf.Lerp (_baseLineWidth, 0.0f, k);
                }
            }
        }

        // Despawns through the pool, or by deactivating rootObject when it is not pooled.
        if (Game.Instance._pTime >= _lifeEnd)
        {
            _hitEnemies.Clear ();
            if (pooledObject)
                ObjectPool.DestroyObject (rootObject);
            else
                rootObject.SetActive (false);
        }
    }

    void LateUpdate()
    {
        DoLateUpdate();
    }

    void DoLateUpdate()
    {
        if (Game.Instance._pPaused)
            return;

        // Refreshed every LateUpdate so the line follows the current source transform after other
        // scripts have moved it.
        _lineRenderer._pSourceTrackable = _pSourceTrackableTransform;
    }

    public Vector2 GetSurfaceVelocity (Vector2 surfaceNormal)
    {
        return Vector2.zero;
    }

	public float GetSurfaceFriction (Vector2 surfaceNormal)
	{
		return 0;
	}

	public float GetSurfaceRestitution (Vector2 surfaceNormal)
	{
		return 0;
	}

    public bool OnCollisionWith (PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result)
    {
		if (otherBody.CompareTag("Enemy"))
		{
            // Damage is scaled by the current ranged multiplier, so 10 with a multiplier of 1.5
            // deals 15.
            float tempDamage = damage * GlobalInGameData._pCurrentMultiplierRanged;
			Enemy enemy = otherBody.GetComponent<Enemy>();

			if (enemy && !_hitEnemies.ContainsKey (enemy))
			{
				_hitEnemies.Add (enemy, tempDamage);
				enemy.TakeDamage(tempDamage, false, gameObject);			
			}
		}
		else if (otherBody.CompareTag("Collateral"))
		{
			Collateral collateral = otherBody.GetComponent<Collateral>();
			
			if (collateral)
			{
				collateral.Explode();
			}
		} 
		
		return false;
    }
}
