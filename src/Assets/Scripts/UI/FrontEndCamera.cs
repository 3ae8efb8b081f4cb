/*
 * Keeps only the newest front-end camera and adjusts its vertical field of view so the horizontal
 * view of the design resolution is preserved on any screen shape.
 */
using UnityEngine;

public class FrontEndCamera : MonoBehaviour
{
	public Vector2 defaultScreenResolution;
	public float defaultFOV = 60.0f;
	
	[HideInInspector]
	public float actualFOV = 60.0f;
	
	private void Awake()
	{
		// Every other FrontEndCamera's whole game object is destroyed, leaving this newest
		// instance.
		FrontEndCamera[] cameras = FindObjectsOfType<FrontEndCamera>();
		
		if (cameras != null)
		{
			for (int i = 0; i < cameras.Length; i++)
			{
				if ((cameras[i] != this))
				{
					GameObject go = cameras[i].gameObject;
					Debug.Log("Removing old front end camera: " + go.name);
					Destroy(go);
				}
			}
		}	
	}
	
	public void Start()
	{
		if ((defaultScreenResolution.x == 0.0f) || (defaultScreenResolution.y == 0.0f))
		{
			return;
		}
		
		camera.ResetAspect();
		
		float nativeAspectRatio = defaultScreenResolution.x / defaultScreenResolution.y;
		float defaultFOVAsRads = defaultFOV * Mathf.Deg2Rad;
		
		// Converts the design vertical FOV to a horizontal FOV, then back to vertical for the
		// current aspect. Example: 1920x1080 at 60 degrees gives about 91.5 horizontal, which
		// becomes about 75 vertical on a 4:3 screen.
		float fovHorzInRads = 2.0f * Mathf.Atan(Mathf.Tan(defaultFOVAsRads / 2.0f) * nativeAspectRatio);
		
		actualFOV = Mathf.Rad2Deg * (2.0f * Mathf.Atan(Mathf.Tan(fovHorzInRads / 2.0f) * (1.0f / camera.aspect)));
		
		camera.fieldOfView = actualFOV;
	}
}
