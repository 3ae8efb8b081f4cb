using System.Collections.Generic;
using UnityEngine;

// The image part of a GUIEd_Object: its texture on a material (Unity's unlit, colour-tinted Sprites/Default) shared
// by every object showing that texture, until something asks for .material, which (as Unity's Renderer does) gives
// the object a copy of its own.
public class GUIObjectImageData
{
	private static Dictionary<Texture, Material> _sharedByTexture = new Dictionary<Texture, Material>();

	private Material _sharedMaterial;
	private Material _material;

	internal GUIObjectImageData(Texture texture)
	{
		// A cached material that was destroyed compares equal to null in Unity, so it is rebuilt
		// and cached again.
		if (!_sharedByTexture.TryGetValue(texture, out _sharedMaterial) || _sharedMaterial == null)
		{
			_sharedMaterial = new Material(Shader.Find("Sprites/Default"));
			_sharedMaterial.name = texture.name;
			_sharedMaterial.mainTexture = texture;
			_sharedByTexture[texture] = _sharedMaterial;
		}
	}

	public Material sharedMaterial
	{
		// Once a private copy exists, it is what sharedMaterial returns.
		get { return (_material != null) ? _material : _sharedMaterial; }
		set
		{
			_sharedMaterial = value;
			// Setting the shared material drops any private copy.
			_material = null;
		}
	}

	public Material material
	{
		get
		{
			if (_material == null)
			{
				_material = new Material(_sharedMaterial);
			}

			return _material;
		}
		set { _material = value; }
	}

	public Color colorInShader
	{
		// Even reading the colour goes through material, so it makes a private copy.
		get { return material.color; }
		set { material.color = value; }
	}

	public float alphaInShader
	{
		get { return colorInShader.a; }
		set
		{
			Color c = colorInShader;
			c.a = value;
			colorInShader = c;
		}
	}
}
