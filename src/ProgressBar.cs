/*
 * Drives a bar shader through two vectors on the GUIEd_Object's image material: _Data carries
 * amount and falloff, and _UV carries the UV offsets. Start pushes the inspector values once. Each
 * Update compares the public fields and the material's instance ID against cached copies and
 * rewrites only what changed.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour {

	public float falloff = 0.01f;

	protected GUIEd_Object 		_guiObject;

	// Some things we don't want to overwrite every frame
	private float 				_currentAmount;
	private float				_falloff;
	private Vector4 			_fullAndMaskUVOffsets;
	/// <summary>
	/// Instance ID of the material that last received _UV, so a swapped material is noticed and
	/// given all values again.
	/// </summary>
	private int 				_appliedMaterialID;
	
	public Vector4 fullAndMaskUVOffsets = new Vector4(0.0f,0.09f,0,0.17f);
	
	/// <summary>
	/// A shared material belongs to every object that uses it, so writes show up on all of them;
	/// false writes to this renderer's own copy instead.
	/// </summary>
	private bool _shouldUseSharedMaterial = true;
	public bool _pShouldUseSharedMaterial
	{ 
		get{ return _shouldUseSharedMaterial; }
		set { _shouldUseSharedMaterial = value; }
	}

	public float currentAmount = 0;

	public bool visible 
	{ 
		get{ return _guiObject ? _guiObject.visible : false; }
		set { if(_guiObject != null) { _guiObject.visible = value; } }
	}
	
	void Start () 
	{
		_guiObject = GetComponent<GUIEd_Object>();
		_currentAmount = currentAmount;
		_falloff = falloff;
		_fullAndMaskUVOffsets = fullAndMaskUVOffsets;
		SetUV( _fullAndMaskUVOffsets );
		SetData( _currentAmount, _falloff );
	}
	
	protected virtual void Update()
	{
		UpdateMaterial();		
	}

	private Material GetMaterial( )
	{
		if(_guiObject == null || _guiObject.imageData == null)
		{
			return null;
		}
	
		if(_pShouldUseSharedMaterial)
		{
			return _guiObject.imageData.sharedMaterial;
		}
		else
		{
			return _guiObject.imageData.material;
		}
	
	}
	
	/// <summary>
	/// Without a material argument it uses GetMaterial, and it does nothing when there is no
	/// material or the shader lacks _Data.
	/// </summary>
	protected void SetData( float amount, float falloff, Material m = null )
	{	
		if(m == null)
		{
			m = GetMaterial();
			
			if(m == null)
			{
				return;
			}
		}
		if ( m.HasProperty( "_Data" ) ) 
		{
			m.SetVector( "_Data", new Vector4 (amount, falloff, 0, 0) );
		}
	}

	protected void SetUV( Vector4 uv, Material m = null )
	{
		if(m == null)
		{
			m = GetMaterial();
			
			if(m == null)
			{
				return;
			}
		}
		// Pass in UVs to do UV scrolling
		if ( m.HasProperty( "_UV" ) ) 
		{
			m.SetVector( "_UV", uv );
			_appliedMaterialID = m.GetInstanceID();
		}
	}
	
	protected void UpdateMaterial()
	{
		Material m = GetMaterial();
		if(m == null)
		{
			return;
		}
		
		// A material change or new offsets resend the UVs and the current data, since a newly seen
		// material has neither.
		if(_fullAndMaskUVOffsets != this.fullAndMaskUVOffsets || m.GetInstanceID() != _appliedMaterialID ) {
			SetUV( this.fullAndMaskUVOffsets, m );
			_fullAndMaskUVOffsets = this.fullAndMaskUVOffsets;
			SetData( this.currentAmount, this.falloff, m );		// a new material needs the amount too
		}
		if ( _currentAmount != this.currentAmount || _falloff != this.falloff)
		{
			SetData( this.currentAmount, this.falloff, m );
			_currentAmount = this.currentAmount;
			_falloff = this.falloff;
		}
	}
}
