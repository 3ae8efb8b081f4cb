/*
 * Each frame, while a game and an active camera exist, writes the active camera's reversed facing
 * into the shared material's _LightDirection property.
 */
using UnityEngine;

public class ApplyMaterialBasedLighting : MonoBehaviour
{
	
	public MeshRenderer meshRenderer;


	void Update () 
	{
		if ( Game.Instance == null )
			return;
		
		if ( Game.Instance._pActiveCamera == null )
			return;
		
		if(meshRenderer.sharedMaterial.HasProperty("_LightDirection"))
		{
			Vector4 directionToLight = new Vector4(Game.Instance._pActiveCamera.transform.forward.x,
			                                       Game.Instance._pActiveCamera.transform.forward.y,
			                                       Game.Instance._pActiveCamera.transform.forward.z, 1.0f);
			
			// Negating the whole vector also flips w, so a forward of (0,0,1) becomes (0,0,-1,-1).
			// The material is shared, so every renderer using it changes too.
			meshRenderer.sharedMaterial.SetVector("_LightDirection", -directionToLight);
		}
	}
}
