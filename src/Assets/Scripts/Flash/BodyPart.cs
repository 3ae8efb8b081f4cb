/*
 * A collectible part that plays its animation only while the game is unpaused. It starts blinking
 * timeoutDelay seconds after it is enabled and goes to the object pool once timeoutDuration more
 * seconds have passed. Outside that cycle, a touch from a Player-tagged body collects it, but only
 * when the game is in mini mode. Collecting reports partNumber to Game, fires any MissionTrigger,
 * sends the object to the pool and plays a pickup sound. Each enable also picks a mesh for the
 * current player character.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BodyPart : MonoBehaviour, PhysicsBody.IOwner
{
    public const string _cPlayerTag = "Player";
    private PhysicsBody _physicsBody;
    private Animation   _animation;
    public int          partNumber;
    public float        timeoutDelay          = 10.0f;
    public float        timeoutDuration       = 3.0f;
    /// <summary>
    /// Game-clock time at which blinking starts. OnEnable sets it to the current time plus
    /// timeoutDelay.
    /// </summary>
    private float       _timeOutStart;    
    public string       soundOnCollect        = "pick_up2";
    private MeshRenderer _meshRenderer;
    /// <summary>
    /// Lookup from player character name to mesh. It is filled from charSpecificMeshes the first
    /// time the object is enabled.
    /// </summary>
    private Dictionary<string, Mesh> _characterSpecificMeshes = new Dictionary<string, Mesh>();

    [Serializable]
    public class CharacterSpecificMeshes
    {
        public Mesh meshToUse;
        public string playerCharacter;
    }

    public CharacterSpecificMeshes[] charSpecificMeshes;
    public MeshFilter meshFilter;

    /// <summary>
    /// Landing on the world floor needs no reaction from a part.
    /// </summary>
    void PhysicsBody.IOwner.OnHitWorldFloor()
    {

    }

    void Awake() 
    {
        // OnEnable and Update use this renderer without a null check, so the object needs a
        // MeshRenderer on itself or a child.
        _meshRenderer = GetComponentInChildren<MeshRenderer>();
        _physicsBody = GetComponent<PhysicsBody>();
        if (_physicsBody != null)
        {
            // Makes the physics body call this object's surface and collision methods below.
            _physicsBody.Owner = this;
        }

        _animation = GetComponentInChildren<Animation>();
    }

    void OnEnable()
    {
        // OnEnable runs again each time a pooled instance is reactivated. This restarts the
        // timeout and re-shows a renderer that was hidden at the end of the last life.
        _timeOutStart = Game.Instance._pTime + timeoutDelay;
        if(!_meshRenderer.enabled)
        {
            _meshRenderer.enabled = true;
        }
        // The lookup is built only while empty. If two entries name the same character, the later
        // one wins.
        if(_characterSpecificMeshes.Count == 0)
        {
            for(int i = 0, c = charSpecificMeshes.Length; i < c; i++)
            {
                _characterSpecificMeshes[charSpecificMeshes[i].playerCharacter] = charSpecificMeshes[i].meshToUse;
            }
        }
        // With no entry for the current character, the filter keeps whatever mesh it already had.
        if(_characterSpecificMeshes.ContainsKey(GlobalInGameData.currentPlayerCharacter))
        {
            meshFilter.mesh = _characterSpecificMeshes[GlobalInGameData.currentPlayerCharacter];
        }
    }

    void Update()
    {
        if(_animation != null)
        {
            // Keeps the animation in step with the pause state: stopped while paused, restarted
            // when unpaused.
            if(Game.Instance._pPaused && _animation.isPlaying)
            {
                _animation.Stop();
            }
            else if (!Game.Instance._pPaused && !_animation.isPlaying)
            {
                _animation.Play();
            }
        }
        if(Game.Instance._pTime >= _timeOutStart)
        {
            // Fraction of the blink period used so far. For example, with a duration of 3 and a
            // clock 1.2 past the start, the fraction is 0.4.
            float timeoutProgress = (Game.Instance._pTime - _timeOutStart) / timeoutDuration;
            if(timeoutProgress < 1.0f)
            {
                // Cubing the progress makes the blink phase change faster toward the end. At
                // progress 0.4, blinkTime is 0.128, and 1.28 mod 2 floors to phase 1, so the part
                // is hidden. At 0.5, blinkTime is 0.25, and 2.5 mod 2 floors to 0, so it is
                // visible.
                float blinkTime = timeoutProgress * timeoutProgress * timeoutProgress * 2f;
                int blinkPhase = Mathf.FloorToInt((blinkTime * 10f) % 2);
                _meshRenderer.enabled = blinkPhase == 0;
            }
            else if(_meshRenderer.enabled)
            {
                _meshRenderer.enabled = false;
                
            }
            
            // Once the full duration has run, the part is hidden and handed to the pool.
            if(timeoutProgress >= 1.0f)
            {
                Pooling.ObjectPool.DestroyObject(gameObject);
            }
        }
    }

    /// <summary>
    /// Parts give colliding bodies zero friction, zero restitution and a still surface.
    /// </summary>
    public float GetSurfaceFriction( Vector2 surfaceNormal ) {
        return 0;
    }

    public float GetSurfaceRestitution( Vector2 surfaceNormal ) {
        return 0;
    }

    public Vector2 GetSurfaceVelocity( Vector2 surfaceNormal ) {
        return Vector2.zero;
    }

    public bool OnCollisionWith( PhysicsBody otherBody, ref MirevexPhysics.Collision2d.Result result ) 
    {
        // Outside mini mode, contacts never collect the part, but the method still returns true,
        // as it does on every path.
        if(!Game.Instance.playingAsMini)
        {
            return true;
        }
        if(otherBody.tag == _cPlayerTag && (Game.Instance!= null))
        {
            // The part is reported and any MissionTrigger fires before the object goes to the
            // pool. The sound then plays at the part's last position.
            Game.Instance.OnPartCollected(partNumber);
            
            MissionTrigger missionTrigger = GetComponent<MissionTrigger>();
            if(missionTrigger != null)
            {
                missionTrigger.OnTrigger();
            }
            Pooling.ObjectPool.DestroyObject(gameObject);
            if(Facades<SoundManager>.Instance != null)
                Facades<SoundManager>.Instance.Play3DOneShotSound(soundOnCollect, transform.position);
        }
        return true;
    }
}
