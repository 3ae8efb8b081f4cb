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

		if (node.ContainsKey(path))
		{
			return node[path];
		}

		int separator = path.IndexOfAny(SEPARATORS);

		if (separator <= 0)
		{
			return null;
		}

		string head = path.Substring(0, separator);

		if (!node.ContainsKey(head))
		{
			return null;
		}

		return Find(node[head], path.Substring(separator + 1));
	}

	#endregion
}
