/*
 * Base for screens backed by a 3D scene. On activation it reads "screen3D.load3DScene" and hands
 * that name to sceneLoader3DRig. LightCharacter copies the rig's light direction into a
 * character's materials. currentScreen3D finds this component on the active screen.
 */
using UnityEngine;
using HighlightsAndShadows;
using LitJson;
using Pooling;


public class MechScreenBase3D : MechScreenBase 
{
	public SceneLoader sceneLoader3DRig;
	
	/// <summary>
	/// False unless a subclass sets it, so the loader is told not to reload a level that is already
	/// loaded.
	/// </summary>
	protected bool _forceLoadScene = false;
	
	protected string _currentScene = string.Empty;

	public MechScreenBase3D()
	{
		
	}

	protected virtual void Awake()
	{	
		screen.onScreenActivated = OnScreenActivated;
	}

	protected virtual void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		if(locationData == null) return;
		
		JsonData screen3D		= locationData.TryGet("screen3D");
		
		if(screen3D == null) return;
		
		HandleSceneLoadCommand(screen3D.TryGet("load3DScene"));
	}
	
	private void HandleSceneLoadCommand(JsonData data)
	{
		if(data == null) return;
		
		if(sceneLoader3DRig == null)
		{
			// A scene request with no loader assigned is logged as an error and skipped.
			Debug.LogError("MechScreenBase3D::HandleSceneLoadCommand - no scene loader has been set");
			return;
		}

		_currentScene					= (string)data;
		sceneLoader3DRig.levelName		= _currentScene;
		sceneLoader3DRig.forceLoadIfAlreadyLoaded = _forceLoadScene;
		sceneLoader3DRig.AttemptLoadLevel();
	}
	
	public string currentScene
	{
		get{return _currentScene;}
	}
	
	
	public static MechScreenBase3D currentScreen3D
	{
		get
		{
			// Returns null when the current screen has no such component.
			return Facades<GUILayoutFacade>.Instance.currentScreen.gameObject.GetComponent<MechScreenBase3D>();
		}
	}
	
	public void SetupScene()
	{
		
	}
	
	/// <summary>
	/// Activates the object and sets "_LightDirection" to the negated forward of the rig's light,
	/// with w = 1, on each renderer's shared material that has that property. Because the materials
	/// are shared, the change reaches every object using them. The method does nothing if the
	/// object, the rig or the light is missing.
	/// </summary>
	protected void LightCharacter(GameObject loadedCharacterObject)
	{
		if (loadedCharacterObject == null) return;
		if (GUI3DRig._pInstance == null) return;
		if (GUI3DRig._pInstance.directionalLightSource == null) return;
		
		loadedCharacterObject.SetActive(true);
		
		SkinnedMeshRenderer[] characterSkinnedMeshRenderers =	loadedCharacterObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        MeshRenderer[] characterMeshRenderers =					loadedCharacterObject.GetComponentsInChildren<MeshRenderer>();
		
		Vector3 lightDir =										GUI3DRig._pInstance.directionalLightSource.transform.forward;
        Vector4 lightDir4 =										new Vector4(lightDir.x, lightDir.y, lightDir.z, 1.0f);
		int count =												0;

		if(characterSkinnedMeshRenderers != null)
		{
			count	= characterSkinnedMeshRenderers.Length;
			
	        for (int index = 0; index < count; index++)
	        {
				if(characterSkinnedMeshRenderers[index] == null) continue;
				
				if(characterSkinnedMeshRenderers[index].sharedMaterial == null) continue;

	            if (characterSkinnedMeshRenderers[index].sharedMaterial.HasProperty("_LightDirection"))
	            {
	                characterSkinnedMeshRenderers[index].sharedMaterial.SetVector("_LightDirection", -lightDir4);
	            }
	        }
		}
		
		if(characterMeshRenderers != null)
		{
			count = characterMeshRenderers.Length;
	        for (int index = 0; index < count; index++)
	        {
				if(characterMeshRenderers[index] == null) continue;
				
				if(characterMeshRenderers[index].sharedMaterial == null) continue;
				
	            if (characterMeshRenderers[index].sharedMaterial.HasProperty("_LightDirection"))
	            {
	                characterMeshRenderers[index].sharedMaterial.SetVector("_LightDirection", -lightDir4);
	            }
	        }
		}
	}
}
