/*
 * Fades a mesh renderer's material color from fullColor to invisColor over fadeDuration,
 * restarting each time the renderer goes from disabled to enabled.
 */
using UnityEngine;

public class SelfFadeOnRendererEnable : MonoBehaviour 
{
	
	public float fadeDuration = 0.1f;
	public MeshRenderer rendererRef;
	public Color fullColor;
	public Color invisColor;
	
	bool _enabled = false;
	float _startTime;
	
	void Update () 
	{
		if(_enabled == false && rendererRef.enabled == true) 
		{
			_enabled = true;
			_startTime = Game.Instance._pTime;
		}
		else if( _enabled == true && rendererRef.enabled == false )
		{
			_enabled = false;
		}
		
		
		if(_enabled == true) 
		{
			// With the default 0.1 s, the color is halfway 0.05 s after enabling.
			float t = Mathf.Clamp01((Game.Instance._pTime - _startTime) / fadeDuration);
			
			Color col = Color.Lerp(fullColor, invisColor, t);
			
			rendererRef.material.color = col;
		}
	}
}
