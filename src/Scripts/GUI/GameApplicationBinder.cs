using UnityEngine;

// Registers the application's service facades. GUIEd_Layout calls it on every layout refresh and the first scene
// calls it before anything wakes, so it only makes the facades that are not registered yet.
public static class GameApplicationBinder
{
	public static void BindApplicationNeurons()
	{
		if (Facades<FlowFacade>.Instance == null)
		{
			Debug.Log("GameApplicationBinder: binding the application facades");
			Facades<FlowFacade>.Register(new FlowFacade());
		}
		if (Facades<TrackingFacade>.Instance == null)
		{
			Facades<TrackingFacade>.Register(new TrackingFacade());
		}
		if (Facades<LocalisationFacade>.Instance == null)
		{
			Facades<LocalisationFacade>.Register(LocalisationFacade.Instance);
		}
		if (Facades<FidelityManager>.Instance == null)
		{
			Facades<FidelityManager>.Register(new FidelityManager());
		}
		if (Facades<TermsAndConditionsFacade>.Instance == null)
		{
			Facades<TermsAndConditionsFacade>.Register(new TermsAndConditionsFacade());
		}
		if (Facades<GUIRenderFacade>.Instance == null)
		{
			Facades<GUIRenderFacade>.Register(new GUIRenderFacade());
		}
		if (Facades<ResourceManager>.Instance == null)
		{
			Facades<ResourceManager>.Register(new ResourceManager());
		}
		// UserAccountFacade is made when first needed (Game.OnWin); its constructor registers it.
	}
}
