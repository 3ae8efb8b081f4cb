/*
 * Wraps a results row. Awake caches its GUIEd_Object, Refresh points the menu atlas objects at a
 * texture pack, and the animation properties pass through to progressBar.
 */
using UnityEngine;

public class ResultsBarInfo : MonoBehaviour
{
	public ResultsMissionBar progressBar;

	GUIEd_Object _guiObject;
	public GUIEd_Object guiObject
	{
		get{ return _guiObject; }
	}

	public GUIEd_Object[] menuAtlasObjects;
	public TexturePack menuAtlas;


	public void Awake()
	{
		_guiObject = GetComponent<GUIEd_Object>();
	}

	public void Refresh()
	{
		// Fetches the pack by menuAtlas's name and writes its texture into each object's shared
		// material, which also changes anything else that shares those materials.
		TexturePack regularAtlas = Facades<ResourceManager>.Instance.GetTexturePack(menuAtlas.name);

		foreach(GUIEd_Object item in menuAtlasObjects)
		{
			item.imageData.sharedMaterial.mainTexture =  regularAtlas.texture;
		}
	}

	float _baseHeight;	
	public float _pBaseHeight
	{
		get{ return _baseHeight; }
		set{ _baseHeight = value; }
	}

	public bool isUpdateBarAnimation
	{
		get
		{
			return progressBar != null && progressBar.isUpdateAnimation;
		}
		set
		{
			if( progressBar != null)
			{
				progressBar.isUpdateAnimation = value;
			}
		}
	}

	public bool isBarAnimationFinished
	{
		// A missing bar counts as finished, just as isUpdateBarAnimation reads it as not
		// animating.
		get{ return  progressBar == null || progressBar.isAnimationFinished; }
	}
	
}//end class
