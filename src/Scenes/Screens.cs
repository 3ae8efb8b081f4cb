/*
 * Calls each view's Add on one layout in a fixed order, then runs the two steps that look across
 * screens.
 */
namespace Scenes
{
	// Every screen and layer of the GUI, added to the GUIEd_Layout that the first scene builds (see View).
	public static class Screens
	{
		public static void AddAll(GUIEd_Layout layout)
		{
			LayoutView.Add(layout);

			DevScreenView.Add(layout);
			VideoScreenView.Add(layout);
			LoadingScreenView.Add(layout);
			HeaderLayerView.Add(layout);
			BottomLayerView.Add(layout);
			DebugLayerView.Add(layout);
			AssistantHologramView.Add(layout);
			GameViews.Add(layout);

			BadgesScreenView.Add(layout);
			BadgePanelView.Add(layout);
			ResultsScreenView.Add(layout);
			PopUpView.Add(layout);
			LinkScreenViews.Add(layout);

			NavigationLayerView.Add(layout);
			MainMenuView.Add(layout);
			DailyRewardView.Add(layout);
			StorymodeScreenView.Add(layout);
			FreePlayScreenView.Add(layout);
			MenuRigs.Add(layout);

			UpgradeScreenView.Add(layout);
			PurchaseUpgradeScreenView.Add(layout);
			PurchasePointsScreenView.Add(layout);
			NewShopScreenView.Add(layout);

			View.ResolveLayers(layout);
			// Link searches the layout's children for a HeaderLayer, so it has to follow
			// HeaderLayerView.Add; any earlier and VideoScreen gets no header and a warning is
			// logged.
			VideoScreenView.Link(layout);
		}
	}
}
