/*
 * Animates a highlight on this object's GUIEd_Object by writing "_Alpha" and a "_MainTex" offset
 * each frame. With _showAlways set, the highlight follows its parent's visibility. Time runs at
 * 0.2 speed and loops over 0.6, so one cycle takes 3 s.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Highlight : MonoBehaviour {

	private const	float pulseDuration	= 0.0f;
	private const	int pulseCycles		= 1;
	private const	float flashDuration	= 0.5f;
	private const	float pauseDuration	= 0.1f;
	private const	float pauseStartTime=0.5f;
	
	private const	float duration		=flashDuration+pauseDuration;
	
	private const	float GLOBAL_TIME_SCALE = 0.2f;
	
	public bool _showAlways;
	
	private bool _visible		= false;
	public bool visible
	{
		get 
		{
			EnsureHighlight();
			return _visible;
		}
		set
		{
			EnsureHighlight();
			// Writes through to the GUIEd_Object so both stay in step.
			_highlight.visible = _visible = value;
		}
	}
	
	private float time;
	
	private Vector2 scroll	= Vector2.zero;
	private float alpha		= 1.0f;
	
	private GUIEd_Object _highlight;
	
	// Use this for initialization
	void Start () 
	{
		EnsureHighlight();
		
		// Only clears the field, and the next Update then pushes false through visible.
		_visible					= false;
	}
	
	public void Show()
	{
		// Restarts the flash from the beginning of its cycle.
		time		= 0.0f;
		
		visible		= true;
	}
	
	public void Hide()
	{
		visible		= false;
	}
	
	private void EnsureHighlight()
	{
		if(_highlight == null)
		{
			_highlight = gameObject.GetComponent<GUIEd_Object>();					
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(_showAlways == true)
		{
			if(_highlight == null)
			{
				return;
			}
			
			if(_highlight.parentObject == null)
			{
				return;
			}
			
			if(_highlight.parentObject.isVisible == true)
			{
				if(visible == false)
				{
					Show();
				}
			}
			else if(visible == true)
			{
				Hide();
			}
		}
	
		// While hidden, it reasserts hidden every frame and leaves the material alone.
		if(_visible == false)
		{
			visible				= _visible;
			return;
		}
		
		var fadeInLightEnd	= new Vector2(0.0f, 0.25f);
		var scrollSpeed		= new Vector2(1.5f, 0.0f);
		var fadeInDarkEnd	= new Vector2(0.5f, 0.0f);
		
		// In the editor outside play mode, time is frozen.
		if(Application.isPlaying)
		{
			time += Time.deltaTime * GLOBAL_TIME_SCALE;
			
			if(time > duration)
			{
				time -= duration;
			}
		}
		
		var t		= time;
		
		if(t < 0.0f)
		{
			alpha	= Easing.Wave(Easing.EaseType.Linear, t, 0.0f,			0.0f, GLOBAL_TIME_SCALE,pulseCycles, Easing.FadeType.None);
			scroll	= fadeInLightEnd;
		}
		else if(t < pauseStartTime)
		{
			// The first 0.5 of the cycle animates alpha and scroll. The remaining 0.1 sets alpha
			// to 0 and the offset to (0, 0.25).
			alpha	= Easing.Wave(Easing.EaseType.Linear, t, pauseStartTime,0.0f, duration, 	pulseCycles, Easing.FadeType.None);
			scroll	= Easing.Ease(Easing.EaseType.Linear, t, pauseStartTime, scrollSpeed, 	fadeInDarkEnd);
		}
		else
		{
			alpha	= 0.0f;
			scroll	= fadeInLightEnd;
		}
		
		UpdateMaterial();
	}
	
	private void UpdateMaterial()
	{
		EnsureHighlight();
		
		// The material is only touched when image data exists.
		if(_highlight.imageData != null)
		{
			_highlight.imageData.material.SetFloat("_Alpha",alpha);
			_highlight.imageData.material.SetTextureOffset("_MainTex", scroll);
		}		
	}
}
