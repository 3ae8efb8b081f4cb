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

			View.ResolveLayers(layout);
			VideoScreenView.Link(layout);
		}
	}
}
