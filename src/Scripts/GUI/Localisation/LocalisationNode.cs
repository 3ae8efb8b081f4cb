using LitJson;

// One object of the localisation data: child nodes and strings by name.
// Paths may use "." or "/" between names ("MAINMENU.BUY" and "MAINMENU/BUY" are the same); a name that
// itself holds a separator is tried whole first.
public class LocalisationNode : ILocalisationProvider
{
	private static readonly char[] SEPARATORS = { '.', '/' };

	protected JsonData _data;

	public LocalisationNode(JsonData data)
	{
		_data = data;
	}

	public LocalisationNode GetNode(string path)
	{
		JsonData node = Find(_data, path);

		if (node == null || !node.IsObject)
		{
			return null;
		}

		return new LocalisationNode(node);
	}

	public string GetString(string key)
	{
		JsonData node = Find(_data, key);

		if (node == null || !node.IsString)
		{
			return null;
		}

		return (string)node;
	}

	#region Path lookup

	private static JsonData Find(JsonData node, string path)
	{
		if (node == null || !node.IsObject || string.IsNullOrEmpty(path))
		{
			return null;
		}

		// The whole path is tried as one key before any split.
		if (node.ContainsKey(path))
		{
			return node[path];
		}

		// each separator in turn ends the first name, so that a name holding one is tried whole
		for (int separator = path.IndexOfAny(SEPARATORS); separator > 0; separator = path.IndexOfAny(SEPARATORS, separator + 1))
		{
			string head = path.Substring(0, separator);
			// A trailing separator leaves an empty remainder, and Find returns null for it.
			JsonData found = node.ContainsKey(head) ? Find(node[head], path.Substring(separator + 1)) : null;

			if (found != null)
			{
				return found;
			}
		}

		return null;
	}

	#endregion
}
