using System.Collections.Generic;
using UnityEngine;

// The front end's assistant hologram (the screen "assistantHologram"): shows messages one at a time;
// its "okBtn" (or OnButton from a screen) moves to the next and hides the layer after the last. Each message's
// special actions (TutorialSpecialAction) run when it shows and when it is dismissed, as the HUD's do.
public class AssistantLayer : ScreenBase
{
	private const string ROOT_LOCALISATION = "root";	// GUIObjectTextData's name for the top of the localisation

	public GUIEd_Object message;
	public GUIEd_Object buttonHighlight;

	private GUIEd_Object _okButton;
	private List<string> _texts = new List<string>();
	private int _textIndex;

	private GUIEd_Object okButton
	{
		get
		{
			if (_okButton == null)
			{
				_okButton = screen.GetGUIObject("okBtn");
			}

			return _okButton;
		}
	}

	public void Show(List<string> texts, bool showButton, bool highlightButton)
	{
		_texts = new List<string>(texts);
		_textIndex = 0;

		Debug.Log("AssistantLayer: showing " + _texts.Count + " message(s)");

		screen.Activate();
		okButton.visible = showButton;

		if (buttonHighlight != null)
		{
			buttonHighlight.visible = showButton && highlightButton;
		}

		ShowText();
	}

	public void Hide()
	{
		Debug.Log("AssistantLayer: hide");
		screen.Deactivate();
	}

	public void OnButton()
	{
		if (_textIndex < _texts.Count)
		{
			TutorialSpecialAction.checkForSpecialActivityOnDeactivate(_texts[_textIndex]);
		}

		++_textIndex;

		if (_textIndex < _texts.Count)
		{
			ShowText();
		}
		else
		{
			Hide();
		}
	}

	// a "root/key" text is a path from the top of the localisation (as the HUD reads them),
	// any other is an id under the screen's node or the text itself
	private void ShowText()
	{
		if (_textIndex < _texts.Count)
		{
			string text = _texts[_textIndex];
			message.customLocalisationRoot = (text.IndexOf('/') > 0) ? ROOT_LOCALISATION : null;
			message.textid = text;
			TutorialSpecialAction.checkForSpecialActivityOnActivate(text);
		}
	}
}
