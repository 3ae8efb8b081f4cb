/*
 * Plays one of three death sequences for an enemy, chosen once in OnDeath and then advanced by
 * each UpdateDeath call. A non-melee death waits half a second. A melee death launches the body at
 * the camera, squashes it there and slides it off, but only if no such launch has happened across
 * all enemies in the last three seconds; otherwise the body is flung sideways while spinning.
 * Every path ends in DeathSequenceCompleted, which restores the enemy, notifies its behaviour and
 * returns the object to the pool.
 */
using UnityEngine;

public class DeathBehaviour_Crab : DeathBehaviourBase
{
    /// <summary>
    /// Cooldown checked against the shared GlobalInGameData.lastJumperCameraLaunchTime. After a
    /// launch at 10 s, a melee kill at 12 s falls back to the fling, while one at 13.5 s launches
    /// again.
    /// </summary>
    private const float _cDelayBetweenCameraLaunches = 3.0f;

    private float _deathStartTime;
    private Vector3 _startPos;
    private Vector3 _endPos;
    private Vector3 _originalForward;
    private bool _didCameraLaunch = false;
    private Quaternion _originalRotation;
    private Quaternion _targetRotation;
    private bool _wasHitByProjectile = false;

    public override void OnDeath(bool useFX, bool sourceWasMelee)
    {
        _pIsDead = true;

        if (!sourceWasMelee) {
            _wasHitByProjectile = true;
            _deathStartTime = Game.Instance._pTime;
        }
        else if (GlobalInGameData.lastJumperCameraLaunchTime + _cDelayBetweenCameraLaunches < Game.Instance._pTime) {
            _didCameraLaunch = true;
            _wasHitByProjectile = false;
            GlobalInGameData.lastJumperCameraLaunchTime = Game.Instance._pTime;
            _pEnemy._pOverrideAnimations = true;
            _pEnemy._pJumping = false;
            _pEnemy._pPhysicsBody.enabled = false;

            _originalForward = transform.forward;
            _startPos = transform.position;
            _deathStartTime = Game.Instance._pTime;
            // Direction from the camera through the enemy. The end point lies on that line one
            // unit past the near clip plane, so with a 0.3 near plane it is 1.3 units out.
            Vector3 flyDir = (_pEnemy.transform.position - Game.Instance.gameCamera.CameraPosition);
            flyDir.Normalize();

            float cameraNearClip = Game.Instance.gameCamera._pCamera.nearClipPlane;
            _endPos = Game.Instance.gameCamera.CameraPosition + flyDir * (cameraNearClip + 1.0f);
        }
        else {
            _didCameraLaunch = false;
            _wasHitByProjectile = false;
            _pEnemy._pOverrideAnimations = true;
            _pEnemy._pJumping = false;
            _pEnemy._pPhysicsBody.enabled = false;

            _startPos = transform.position;
            _originalRotation = transform.rotation;
            _targetRotation = Quaternion.Euler(new Vector3(900, 600, 300));
            _deathStartTime = Game.Instance._pTime;
            // The fling travels 10 units along (0.5, 0.5, sideDir) with a random sign, so a
            // sideDir of -0.9 gives an offset of (5, 5, -9).
            float sideDir = Random.Range(0.8f, 1.0f);
            if (Random.Range(0, 100) < 50) {
                sideDir = -sideDir;
            }
            _endPos = _startPos + new Vector3(0.5f, 0.5f, sideDir) * 10.0f;
        }
    }

    /// <summary>
    /// The checks follow OnDeath's choice: projectile first, then the camera launch, otherwise the
    /// fling.
    /// </summary>
    public override void UpdateDeath()
    {
        if (_wasHitByProjectile) {
            UpdateProjectileHit();
        }
        else if (_didCameraLaunch) {
            UpdateCameraLaunchSequence();
        }
        else {
            UpdateRegularLaunchSequence();
        }
    }

    private void UpdateProjectileHit()
    {
        // Each frame the drive velocity is zeroed and physics is kept on for 0.5 s before
        // completion.
        _pEnemy._pDriveVel = Vector3.zero;
        _pEnemy._pPhysicsBody.enabled = true;
        float sequenceDuration = (Game.Instance._pTime - _deathStartTime);
        const float fadeOutTime = 0.5f;
        if (sequenceDuration >= fadeOutTime) {
            _pEnemy._pIsFlipped = false;
            DeathSequenceCompleted();
        }
    }

    private void UpdateRegularLaunchSequence()
    {
        // Movement and rotation run over the first 0.35 s, then the body holds until completion
        // just after 0.5 s.
        float sequenceDuration = (Game.Instance._pTime - _deathStartTime);
        if (sequenceDuration <= 0.35f) {
            float lt = sequenceDuration/0.35f;
            Vector3 currentPos = Vector3.Lerp(_startPos, _endPos, lt);
            transform.position = currentPos;
            transform.rotation = Quaternion.Lerp(_originalRotation, _targetRotation, lt);
        }

        if(sequenceDuration > 0.5f) {
            DeathSequenceCompleted();
        }
    }

    private void UpdateCameraLaunchSequence()
    {
        // Timeline in seconds: from 0 to 0.25 the body flies to the camera while turning its
        // forward to the camera's down. From 0.25 to 0.4 it snaps to the end, is squished, starts
        // shake and sets up a one-unit slide down. Shake is cleared from 0.3, and nothing moves
        // until 1.0. The slide runs from 1.0 to 1.25 and clamps at its end, and the sequence
        // completes after 2.0.
        float sequenceDuration = (Game.Instance._pTime - _deathStartTime);
        if (sequenceDuration <= 0.25f) {
            float lt = sequenceDuration/0.25f;
            Vector3 currentPos = Vector3.Lerp(_startPos, _endPos, lt);
            transform.position = currentPos;
            transform.forward = Vector3.Lerp(_originalForward, -Game.Instance.gameCamera._pCamera.transform.up, lt);
        }
        else if (sequenceDuration <= (0.25f + 0.15f)) {
            // The squished flag makes this setup run only once, even across several frames in the
            // window.
            if (_pEnemy._pIsSquished == false) {
                transform.position = _endPos;
                transform.forward = -Game.Instance.gameCamera._pCamera.transform.up;
                _pEnemy._pIsSquished = true;
                Game.Instance.gameCamera._pCameraShake = true;

                _startPos = _endPos;
                _endPos = _startPos - Game.Instance.gameCamera._pCamera.transform.up;
            }
        }
        else if (sequenceDuration >= (1.0f)) {
            float acutalTime = sequenceDuration - (1.0f);
            float lt = acutalTime/0.25f;
            Vector3 currentPos = Vector3.Lerp(_startPos, _endPos, lt);
            transform.position = currentPos;
        }

        if(sequenceDuration >= 0.25f + 0.05f) {
            Game.Instance.gameCamera._pCameraShake = false;
        }

        if (sequenceDuration > 2.0f) {
            DeathSequenceCompleted();
        }
    }

    /// <summary>
    /// Physics and animation are restored and the dead flag is cleared before the behaviour is
    /// notified. Then the destroyed prefab, if named, is spawned at the body's pose and the object
    /// returns to the pool. The threat check only logs a warning.
    /// </summary>
    private void DeathSequenceCompleted()
    {
        _pEnemy._pPhysicsBody.enabled = true;
        _pEnemy._pOverrideAnimations = false;
        _pIsDead = false;
        BehaviourBase behaviour = _pEnemy._pBehaviour;
        if(behaviour) {
            behaviour.OnDeath(true);
        }
        if (_pEnemy.destroyedPrefabName != string.Empty) {
	        Pooling.ObjectPool.Instantiate(_pEnemy.destroyedPrefabName, transform.position, transform.rotation);
        }
        Pooling.ObjectPool.DestroyObject(gameObject);

        if(Game.Instance.player.IsEnemyThreat(_pEnemy)) {
            Debug.LogWarning("Dead enemy still registered as threat");
        }
    }
}
