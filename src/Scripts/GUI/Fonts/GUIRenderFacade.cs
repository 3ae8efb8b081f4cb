using System.Collections.Generic;
using UnityEngine;

// Makes and shares the materials GUI text is drawn with, one per name (font, page, shader, clip area).
public class GUIRenderFacade
{
	private Dictionary<string, Material> _sharedMaterials = new Dictionary<string, Material>();

	public Material GetSharedGuiMaterial(string materialName, Texture texture, string shaderName, bool unique, bool distanceField, float scale, float edgeBias, float edgeBlur, float fontSetScale)
	{
		Material material;

		// A cached material that Unity has destroyed compares equal to null and is rebuilt.
		if (!unique && _sharedMaterials.TryGetValue(materialName, out material) && material != null)
		{
			return material;
		}

		material = new Material(Shader.Find(shaderName));
		material.name = materialName;
		material.mainTexture = texture;
		material.SetFloat("_Scale", scale);
		material.SetFloat("_EdgeBias", edgeBias);
		material.SetFloat("_EdgeBlur", edgeBlur);
		material.SetFloat("_FontSetScale", fontSetScale);
		material.SetFloat("_DistanceField", distanceField ? 1.0f : 0.0f);

		// Unique materials are never stored, so every such call makes a new one.
		if (!unique)
		{
			_sharedMaterials[materialName] = material;
			Debug.Log("GUIRenderFacade: material [" + materialName + "] (" + shaderName + ")");
		}

		return material;
	}

	// A colour channel number (0-3) as a texture coordinate: the middle of its quarter.
	public static float PackChannel(float channel)
	{
		// For example, channel 2 gives (2 + 0.5) × 0.25 = 0.625.
		return (channel + 0.5f) * 0.25f;
	}
}
