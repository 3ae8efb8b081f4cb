/*
 * Substitutes current character and machine placeholders into links that start with "{", and
 * returns all other links unchanged.
 */
using UnityEngine;

public class MechScreenBase : ScreenBase
{
	protected string TransformLink(string link)
	{
		if(link.StartsWith("{") == false)
		{
			return link;
		}
		
		if(link.Contains("{CurrentPlayerCharacter}"))
        {
			link	= link.Replace("{CurrentPlayerCharacter}", GlobalInGameData.currentPlayerCharacter);
		}
		
		if(link.Contains("{CurrentPlayerMachine}"))
        {
			link	= link.Replace("{CurrentPlayerMachine}", GlobalInGameData.currentPlayerMachine);
		}
		
		return link;
	}
}
