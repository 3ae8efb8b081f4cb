// Stand-in for the account service UserAccountFacade: the rate-the-app prompt is logged, nobody answers it.
using System;
using System.Reflection;
using UnityEngine;

public class UserAccountFacade
{
	public enum RateAppType
	{
		ShowOnce
	}

	bool _rateAppShown;

	// Registers itself in the game's Facades<UserAccountFacade> (Game.cs news it on demand); found by reflection, Stubs can't see game types.
	public UserAccountFacade()
	{
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type facades = assembly.GetType("Facades`1");
			if (facades == null) continue;
			MethodInfo register = facades.MakeGenericType(typeof(UserAccountFacade)).GetMethod("Register", BindingFlags.Public | BindingFlags.Static);
			if (register != null)
			{
				register.Invoke(null, new object[] { this });
				return;
			}
		}
		Debug.LogWarning("UserAccountFacade: no Facades<T> to register with");
	}

	// The ids are localisation keys of the prompt's title, message and buttons; ShowOnce: once per facade.
	public void RateApp(string titleId, string messageId, string okId, string cancelId, RateAppType type)
	{
		if (_rateAppShown)
		{
			Debug.Log("UserAccountFacade: rate-the-app prompt already shown");
			return;
		}
		_rateAppShown = true;
		Debug.Log("UserAccountFacade: rate-the-app prompt [" + titleId + "] [" + messageId + "] buttons [" + okId + "] [" + cancelId + "] (" + type + ")");
	}
}
