using System.Collections.Generic;
using LitJson;
using UnityEngine;

// The root of the localisation data for the current language. The data holds one object per language
// ({"EN_UK": {...}, ...}); Initialise picks the language asked for, or the first one when it is missing.
public class LocalisationFacade : LocalisationNode
{
	private static LocalisationFacade _instance;

	public static LocalisationFacade Instance
	{
		get
		{
			if (_instance == null)
			{
				new LocalisationFacade();
			}

			return _instance;
		}
	}

	private string _language;
	private string[] _availableLanguages;

	public LocalisationFacade() : base(null)
	{
		_instance = this;
		Facades<LocalisationFacade>.Register(this);
	}

	public string language { get { return _language; } }

	public string[] availableLanguages { get { return _availableLanguages; } }

	public void Initialise(string language, JsonData data)
	{
		if (data == null || !data.IsObject || data.Count == 0)
		{
			Debug.LogError("LocalisationFacade: no localisation data");
			return;
		}

		_availableLanguages = new List<string>(data.Keys).ToArray();

		if (!data.ContainsKey(language))
		{
			Debug.LogWarning("LocalisationFacade: no [" + language + "] localisation, using [" + _availableLanguages[0] + "]");
			language = _availableLanguages[0];
		}

		_language = language;
		_data = data[language];

		Debug.Log("LocalisationFacade: loaded [" + _language + "] with " + _data.Count + " roots");
	}
}
