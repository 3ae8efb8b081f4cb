/*
 * Flies a projectile from the start point to the end point given to BeginLaunch. It moves along an
 * arc made by slerping both points around a center that sits 4 units below their midpoint. On
 * landing it may damage the player, then plays a sound, spawns hit effects and returns itself to
 * the pool.
 */
using UnityEngine;
using Pooling;

public class JawBeastProjectile : MonoBehaviour
{
    public int _ownerInstanceId;

    private Vector3 _startPos;
    private Vector3 _endPos;

    private bool _launched = false;
    private float _startTime = 0.0f;

    const float _cProjectileSpeed = 1.8f; 

    void Awake ()
    {
    }

    public void BeginLaunch (Vector3 start, Vector3 end)
    {
        _startPos = start;
        _endPos = end;
        _startTime = Game.Instance._pTime;
    }
		
    void OnEnable ()
    {
    }

    Vector3 _centerOffset = new Vector3(0.0f, 4, 0.0f);

    const float _cDamageRadius = 1.0f;

    const string _cHitFX = "Jawbeast Projectile Explode";

    public string[] soundsOnExplode;

    void Update ()
    {       
        Vector3 pointA = _startPos;
        Vector3 pointB = _endPos;

        // Sinking the center below the midpoint makes the slerp between the two offsets bow upward
        // into an arc.
        Vector3 center = (pointA + pointB) * 0.5F;
        center -= _centerOffset;
        Vector3 riseRelCenter = pointA - center;
        Vector3 setRelCenter = pointB - center;

        // Progress is elapsed game time over _cProjectileSpeed, squared so the projectile speeds
        // up. At 0.9 seconds, progress is 0.5 and the slerp uses 0.25.
        float journeyPercent = ((Game.Instance._pTime - _startTime) / _cProjectileSpeed);
        Vector3 p = Vector3.Slerp(riseRelCenter, setRelCenter, (journeyPercent * journeyPercent)) + center;

        transform.position = p;

        if (journeyPercent >= 1.0f)
        {
            // Squared distance is compared to _cDamageRadius directly. With the value 1.0, that
            // equals a distance of 1.
            if ((Game.Instance.player.transform.position - transform.position).sqrMagnitude < _cDamageRadius)
            {
                Game.Instance.player.TakeDamage(1.0f, false, transform.position, GameDefines.DAMAGE.PROJECTILE);
                Game.Instance.player.ShowHitVFX();
            }
            
            PlaySoundFromList(soundsOnExplode, transform.position);
            ObjectPool.Instantiate(_cHitFX, transform.position, transform.rotation);
            ObjectPool.DestroyObject(gameObject);
        }
    }

    void PlaySoundFromList(string[] soundList, Vector3 soundPosition)
    {
        if (soundList != null && soundList.Length > 0)
        {
            if (Facades<SoundManager>.Instance != null)
            {
                // The int overload of Random.Range excludes its upper bound, so any list entry can
                // be chosen.
                int soundIndex = UnityEngine.Random.Range (0, soundList.Length); 
                Facades<SoundManager>.Instance.Play3DOneShotSound (soundList [soundIndex], soundPosition, false);
            }
        }
    }
}
