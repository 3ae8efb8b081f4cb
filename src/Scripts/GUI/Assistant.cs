using UnityEngine;

// The assistant beside the HUD's instruction bar: shown with a message, hidden after it, disabled on reset.
public class Assistant : MonoBehaviour
{
	private GUIEd_Object _gui;

	private GUIEd_Object gui
	{
		get
		{
			if (_gui == null)
			{
				_gui = GetComponent<GUIEd_Object>();
			}

			return _gui;
		}
	}

	public void Show()
	{
		gui.Activate();
		gui.visible = true;
	}

	public void Hide()
	{
		gui.visible = false;
	}

	// hidden and out of use until shown again
	public void Disable()
	{
		gui.visible = false;
		gui.Deactivate();
	}
}
