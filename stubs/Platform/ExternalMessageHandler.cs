// Stand-in for the native message handler ExternalMessageHandler: the internet check answers from the setting STANDIN_INTERNET, ClearAllSaves empties persistentDataPath.
using System;
using System.IO;
using UnityEngine;

public class ExternalMessageHandler
{
	static ExternalMessageHandler _instance;

	public static ExternalMessageHandler Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ExternalMessageHandler();
			}
			return _instance;
		}
	}

	// Online unless the environment variable STANDIN_INTERNET is 0, false or off (read on every call). The billing stand-in asks it too.
	internal static bool IsOnline
	{
		get
		{
			string value = Environment.GetEnvironmentVariable("STANDIN_INTERNET");
			if (string.IsNullOrEmpty(value)) return true;
			value = value.Trim().ToLowerInvariant();
			return value != "0" && value != "false" && value != "off";
		}
	}

	public void RequestInternetConnection(Action<bool> onFinished)
	{
		bool online = IsOnline;
		Debug.Log("ExternalMessageHandler: internet connection " + (online ? "available" : "not available"));
		if (onFinished != null)
		{
			onFinished(online);
		}
	}

	// Deletes every file and folder under Application.persistentDataPath (the app's saved data).
	public void ClearAllSaves()
	{
		string path = Application.persistentDataPath;
		DirectoryInfo dir = new DirectoryInfo(path);
		int count = 0;
		foreach (FileInfo file in dir.GetFiles())
		{
			file.Delete();
			count++;
		}
		foreach (DirectoryInfo sub in dir.GetDirectories())
		{
			sub.Delete(true);
			count++;
		}
		Debug.Log("ExternalMessageHandler: cleared all saves (" + count + " entries under " + path + ")");
	}
}
