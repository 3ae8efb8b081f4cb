/*
 * A component whose OnEnable has an empty body, so enabling it changes nothing.
 */
using UnityEngine;

public class DisableOnIOS : MonoBehaviour 
{

	void OnEnable () 
	{
		
	}
}
