/*
 * Drives the game camera's rear-view settings during a boss fight. While the player is a mech and
 * the dynamic camera is on, it zooms out and shifts focus by distance to the boss. Otherwise it
 * eases the camera back to its zoomed-in values. Every value is smoothed from the camera's current
 * setting, and the velocity fields are shared by both branches, so switching branch continues the
 * motion without a jump. SetCamera is the single place the results are written.
 */
using UnityEngine;

public class BossCameraController : MonoBehaviour
{
	public float rearCameraHeightZoomedOut = 3.84f;
	public float rearCameraYOffsetZoomedOut = -4.12f;
	public float rearCameraZOffsetZoomedOut = -11.14f;
	public float rearCameraXOffsetZoomedOut = 0.0f;
	public float rearCameraFovZoomedOut = 50.0f;
	
	public float rearCameraHeightZoomedIn = 0.95f;
	public float rearCameraYOffsetZoomedIn = 0.0f;
	public float rearCameraZOffsetZoomedIn = -5.5f;
	public float rearCameraXOffsetZoomedIn = 0.0f;
	public float rearCameraFovZoomedIn = 45.0f;

	public float camZoomMinDistFromPlayer = 1.0f;
	public float camZoomMaxDistFromPlayer = 360.0f;
	
	/// <summary>
	/// SmoothDamp velocity state; each field must persist between frames for the smoothing to work.
	/// </summary>
	private float _cameraHeightVel;
	private float _cameraYVel;
	private float _cameraZVel;
	private float _fovVel;
	private float _cameraXVel;
	private Vector3 _cameraOffsetVel;

	public float dynamicCameraSmoothTime = 0.8f;
	public float dynamicCameraDisabledSmoothTime = 2.0f;

	/// <summary>
	/// When false, some other caller must invoke UpdateDynamicCamera each frame.
	/// </summary>
	public bool autoUpdate = true;
	public bool dontUpdateIfInActionSequence = true;

	public bool _shouldUseDynamicCam;

	public Transform bossTransform;

	public float maxYOffset = 999.0f;

	/// <summary>
	/// Squared distances: from 180 up to 400 the camera focus moves from the midpoint fully onto
	/// the player.
	/// </summary>
	public float minSqrDistEaseTowardsPlayer = 180.0f;
	public float maxSqrDistEaseTowardsPlayer = 400.0f;

	private void Update()
	{
		if (autoUpdate)
		{
			UpdateDynamicCamera();
		}
	}

	public void UpdateDynamicCamera()
	{
		// Leaves every camera value untouched while a cutscene owns the camera.
		if (dontUpdateIfInActionSequence && Game.Instance._pInActionSequence)
		{
			return;
		}

		if (!Game.Instance.player.isMech)
		{
			// Only the target offset is reset here; the height, offsets and FOV keep their last
			// values.
			Game.Instance.gameCamera._pTargetOffset = Vector3.zero;
			return;
		}

		if (_shouldUseDynamicCam && (bossTransform != null))
		{
            float sqrDistanceToBoss = (Game.Instance.player.transform.position - bossTransform.position).sqrMagnitude;
			// The squared distance is clamped to the two limits and mapped to 0..1. Example with
			// the defaults: a squared distance of 181 gives (181 - 1) / 359, about 0.5, so the
			// height is about 2.40 and the FOV about 47.5.
			sqrDistanceToBoss = Mathf.Clamp(sqrDistanceToBoss, camZoomMinDistFromPlayer, camZoomMaxDistFromPlayer);
			sqrDistanceToBoss -= camZoomMinDistFromPlayer;
			
			float maxDistMinusMin = camZoomMaxDistFromPlayer - camZoomMinDistFromPlayer;
			
			float normalizedBossPos = sqrDistanceToBoss / maxDistMinusMin;
			
			float targetHeight = Mathf.Lerp(rearCameraHeightZoomedIn, rearCameraHeightZoomedOut, normalizedBossPos);
			float targetYOffset = Mathf.Lerp(rearCameraYOffsetZoomedIn, rearCameraYOffsetZoomedOut, normalizedBossPos);
			float targetZOffset = Mathf.Lerp(rearCameraZOffsetZoomedIn, rearCameraZOffsetZoomedOut, normalizedBossPos);
			float targetFov = Mathf.Lerp(rearCameraFovZoomedIn, rearCameraFovZoomedOut, normalizedBossPos);
			
			float xMod = 1.0f;
			
			if (Game.Instance.player.transform.position.x > bossTransform.position.x)
			{
				// Mirrors the side offset when the player is to the right of the boss; with the
				// default x offsets of 0 this has no effect.
				xMod = -1.0f;
			}
			
			float xOffset = Mathf.Lerp(rearCameraXOffsetZoomedIn * xMod, rearCameraXOffsetZoomedOut * xMod, normalizedBossPos);
			
			targetHeight = Mathf.SmoothDamp(Game.Instance.gameCamera.rearHeight, targetHeight, ref _cameraHeightVel, dynamicCameraSmoothTime);
			targetYOffset = Mathf.SmoothDamp(Game.Instance.gameCamera.rearYOffset, targetYOffset, ref _cameraYVel, dynamicCameraSmoothTime);
			targetZOffset = Mathf.SmoothDamp(Game.Instance.gameCamera.rearZOffset, targetZOffset, ref _cameraZVel, dynamicCameraSmoothTime);
			targetFov = Mathf.SmoothDamp(Game.Instance.gameCamera.rearPlaneFOV, targetFov, ref _fovVel, dynamicCameraSmoothTime);			
			
			xOffset = Mathf.SmoothDamp(Game.Instance.gameCamera.rearPlaneXOffset, xOffset, ref _cameraXVel, dynamicCameraSmoothTime);

            float distToBossSqrMag = (Game.Instance.player.transform.position - bossTransform.position).sqrMagnitude;

			// At a squared distance of 290, ratioBossPos is 0.5 and focus becomes 0.25. Past 400,
			// Mathf.Lerp clamps, so focus stays at 0.
			float focusInterpValue = 0.5f; // 0.0f = focus just on player, 1.0f = focus just on boss
			
			if (distToBossSqrMag >= minSqrDistEaseTowardsPlayer)
			{
				float minToMaxDistSqrMagnitude = maxSqrDistEaseTowardsPlayer - minSqrDistEaseTowardsPlayer;
				
                float distFromMaxDist = distToBossSqrMag - minSqrDistEaseTowardsPlayer;
				
				float ratioBossPos = (1.0f / minToMaxDistSqrMagnitude) * distFromMaxDist;
				
				float easedInterpValue = Mathf.Lerp(0.5f, 0.0f, ratioBossPos);

				// We're further away than minSqrDistEaseTowardsPlayer so lets lerp towards the player
				focusInterpValue = easedInterpValue;				
			}
						
			Vector3 newTargetOffset = (Game.Instance.player.transform.position - bossTransform.position) * focusInterpValue;
			
			newTargetOffset.y = Mathf.Clamp(newTargetOffset.y, -maxYOffset, maxYOffset);
			// The height difference is clamped to maxYOffset, then its sign is flipped before
			// being smoothed and applied.
			newTargetOffset.y = -newTargetOffset.y;
			
			newTargetOffset = Vector3.SmoothDamp(Game.Instance.gameCamera._pTargetOffset, newTargetOffset, ref _cameraOffsetVel, dynamicCameraSmoothTime);

            
            SetCamera(targetHeight, targetYOffset, targetZOffset, targetFov, xOffset, newTargetOffset);			
		}
		else
		{
			// Eases back to the zoomed-in values over the longer disabled smooth time.
			float smoothHeight = Mathf.SmoothDamp(Game.Instance.gameCamera.rearHeight, 
			                                                    rearCameraHeightZoomedIn, ref _cameraHeightVel, dynamicCameraDisabledSmoothTime);
			
			float smoothY = Mathf.SmoothDamp(Game.Instance.gameCamera.rearYOffset, 
			                                                    rearCameraYOffsetZoomedIn, ref _cameraYVel, dynamicCameraDisabledSmoothTime);
			
			float smoothZ = Mathf.SmoothDamp(Game.Instance.gameCamera.rearZOffset, 
			                                                    rearCameraZOffsetZoomedIn, ref _cameraZVel, dynamicCameraDisabledSmoothTime);
			
			float smoothFov = Mathf.SmoothDamp(Game.Instance.gameCamera.rearPlaneFOV, 
			                                                   rearCameraFovZoomedIn, ref _fovVel, dynamicCameraDisabledSmoothTime);
			
			float smoothXOffset = Mathf.SmoothDamp(Game.Instance.gameCamera.rearPlaneXOffset, 
			                                                       rearCameraXOffsetZoomedIn, ref _cameraXVel, dynamicCameraDisabledSmoothTime);
			
			// The target offset is set straight to zero here rather than smoothed.
			SetCamera(smoothHeight, smoothY, smoothZ, smoothFov, smoothXOffset, Vector3.zero);
		}
	}

	private void SetCamera(float height, float yOffset, float zOffset, float fov, float xOffset, Vector3 targetOffset)
	{
		Game.Instance.gameCamera.rearHeight = height;
		Game.Instance.gameCamera.rearYOffset = yOffset;
		Game.Instance.gameCamera.rearZOffset = zOffset;
		Game.Instance.gameCamera.rearPlaneFOV = fov;
		Game.Instance.gameCamera.rearPlaneXOffset = xOffset;
		
		Game.Instance.gameCamera._pTargetOffset = targetOffset;
	}
}
