/*
 * Generic popup driven by a JSON "popup" object taken from the location data, or from the link
 * data when the location has none. It sets the title and message text ids and shows each button
 * whose object name is a key in "buttons". Clicks, keyboard keys and joystick buttons then follow
 * the "link" of the matching entry.
 */
using UnityEngine;
using LitJson;

public class PopUp : MechScreenBase
{

	public GUIEd_Object title;
	public GUIEd_Object message;
	public GUIEd_Object[] buttons;

	private JsonData _buttonData;
	
	void Awake()
	{
		// ?? makes the location's popup data win over the link's.
		screen.onScreenActivated = (locationData, link, linkData)=> HandlePopupCommand(locationData.TryGet("popup")??linkData.TryGet("popup"));
	}
	
	private void HandlePopupCommand( JsonData data )
	{
		if( data == null )
		{
			// Without popup data the texts fall back to placeholders and _buttonData is cleared,
			// so the input handlers do nothing; button visibility is left as it was.
			Reset();
			return;
		}
		
		var titleData = data.TryGet("title");
		if( title != null && titleData != null )
		{
			title.textid = (string)titleData;
		}

		titleData = data.TryGet("message");
		if( message != null && titleData != null )
		{
			message.textid = (string)titleData;
		}
		
		_buttonData = data.TryGet("buttons");
		
		if( buttons != null && buttons.Length > 0  )
		{
			for( int i = 0; i < buttons.Length; ++i )
			{
				if( buttons[i] == null )
				{
					continue;
				}
				
				// A button is shown only when the "buttons" object has an entry under its own
				// object name.
				buttons[i].visible = _buttonData != null && _buttonData.TryGet(buttons[i].name)!=null;
			}
		}
	}
	
	private void Reset()
	{
		if( title != null )
		{
			title.textid = "<no content>";
		}
		if( message != null )
		{
			message.textid = "<no content>";
		}	
		_buttonData = null;
	}

	private void OnButton( GUIEd_Object button )
	{
		if( _buttonData == null )
		{
			return;
		}
		
		// Looks the entry up by the pressed button's object name.
		var btn = _buttonData.TryGet(button.name);
		
		if( btn == null )
		{
			return;
		}
		
		Facades<FlowFacade>.Instance.FollowLink( (string)btn["link"] );
	}

	void Update()
	{
		UpdateKeyboardShortcuts();
		UpdateJoypad();
	}

	private void UpdateKeyboardShortcuts()
	{
		if( _buttonData == null )
		{
			return;
		}
		
		int count = _buttonData.Count;
		
		for( int i = 0; i < count; i+= 1 )
		{
			// Walks the entries in order; the first one whose "key" is pressed wins and the loop
			// stops, so at most one link is followed per frame.
			var dataItem = _buttonData[i];
			
			var key = dataItem.TryGet("key");
			
			if( key == null )
			{
				continue;
			}
			
			if( Facades<GameUserInputFacade>.Instance.KeyPressed( (string)key ) )
			{
				Facades<FlowFacade>.Instance.FollowLink((string)dataItem["link"]);
				break;
			}
		}
	}

	private void UpdateJoypad()
	{
		if( _buttonData == null )
		{
			return;
		}

		int count = _buttonData.Count;
		
		//2 dialogs
		if (count > 1 )
		{
			if(Input.GetKeyDown("joystick button 7") || Input.GetKeyDown("joystick button 9")  )
			{
				JsonData item = _buttonData[1];
				Facades<FlowFacade>.Instance.FollowLink((string)item["link"]);
			}
			else if(Input.GetKeyDown("joystick button 6") || Input.GetKeyDown("joystick button 8") )
			{
				JsonData item = _buttonData[0];
				Facades<FlowFacade>.Instance.FollowLink((string)item["link"]);
			}
		}
		else if (count > 0)
		{
			if(Input.GetKeyDown("joystick button 7") || Input.GetKeyDown("joystick button 6") || Input.GetKeyDown("joystick button 9") || Input.GetKeyDown("joystick button 8") )
			{
				JsonData item = _buttonData[0];
				Facades<FlowFacade>.Instance.FollowLink((string)item["link"]);
			}
		}
	}
}
