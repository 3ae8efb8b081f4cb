using UnityEngine;

namespace Scenes
{
	// A dialog whose title, message and buttons come from the location's "popup" data; each button sends
	// itself to OnButton, which follows the link listed under its name (PopUp).
	public static class PopUpView
	{
		public static void Add(GUIEd_Layout layout)
		{
			PopUp popup = View.Screen<PopUp>(layout, "PopUp");
			GameObject receiver = popup.gameObject;

			GUIEd_Object panel = View.Image(View.Object(popup, "panel", new Rect(0.2f, 0.25f, 0.6f, 0.5f)));
			popup.title = View.Object(panel, "title", new Rect(0.05f, 0.05f, 0.9f, 0.18f));
			popup.message = View.Object(panel, "message", new Rect(0.05f, 0.28f, 0.9f, 0.4f));
			popup.message.textscale = 0.3f;
			popup.buttons = new GUIEd_Object[]
			{
				View.ButtonWithSender(panel, "yesButton", new Rect(0.1f, 0.75f, 0.35f, 0.18f), receiver, "OnButton", "YES"),
				View.ButtonWithSender(panel, "noButton", new Rect(0.55f, 0.75f, 0.35f, 0.18f), receiver, "OnButton", "NO"),
				View.ButtonWithSender(panel, "okButton", new Rect(0.325f, 0.75f, 0.35f, 0.18f), receiver, "OnButton", "OK")
			};
		}
	}

	// The small screens of a message and one or two buttons that follow links (CallToActionScreen,
	// RewardFreeplayScreen, CoolStuffScreen), and the save-slot screen (DeleteSlotScreen, no script of its own).
	public static class LinkScreenViews
	{
		public static void Add(GUIEd_Layout layout)
		{
			Buttons(Screen<CallToActionScreen>(layout, "CallToActionScreen"), "continue", "OnContinue", "tryIt", "OnFreeplay");
			Buttons(Screen<RewardFreeplayScreen>(layout, "RewardFreeplayScreen"), "continue", "OnContinue", "freeplay", "OnFreeplay");
			Buttons(Screen<CoolStuffScreen>(layout, "CoolStuffScreen"), "yes", "OnYes", "no", "OnNo");
			Screen<DeleteSlotScreen>(layout, "DeleteSlotScreen");
		}

		// the screen with its message (text id MESSAGE under the screen's node)
		private static Component Screen<T>(GUIEd_Layout layout, string name) where T : Component
		{
			T script = View.Screen<T>(layout, name, "HeaderLayer", "NavigationLayer");
			View.Object(script, "message", new Rect(0.1f, 0.2f, 0.8f, 0.3f), "MESSAGE").textscale = 0.3f;
			return script;
		}

		// two buttons side by side, labelled by their names' upper case text ids
		private static void Buttons(Component screen, string left, string leftMessage, string right, string rightMessage)
		{
			View.Button(screen, left, new Rect(0.15f, 0.6f, 0.3f, 0.12f), screen.gameObject, leftMessage, left.ToUpperInvariant());
			View.Button(screen, right, new Rect(0.55f, 0.6f, 0.3f, 0.12f), screen.gameObject, rightMessage, right.ToUpperInvariant());
		}
	}
}
