using System.Collections.Generic;
using LitJson;
using UnityEngine;

// The game's JSON data sets (levels, gameSetups, pricelist, characterInfo, flow...), each read once from Resources/<name>.
// The Init scene tells GameFlow "OnLoaded" as it is built; GameSceneInitialise tells LevelLoader and DevScreen once the first screen is up.
public static class JsonLoader
{
	private static Dictionary<string, JsonData> _data = new Dictionary<string, JsonData>();

	public static JsonData data(string name)
	{
		JsonData found;
		if (_data.TryGetValue(name, out found))
		{
			return found;
		}

		TextAsset text = Resources.Load(name, typeof(TextAsset)) as TextAsset;
		if (text == null)
		{
			Debug.LogError("JsonLoader: no data file [" + name + "]");
			return null;
		}

		Debug.Log("JsonLoader: loaded [" + name + "]");
		found = Extensions.LoadJson(text.text);
		_data[name] = found;
		return found;
	}
}
