// Stand-in for LitJson's JsonMapper: text to JsonData (parsed with System.Text.Json, comments and trailing
// commas allowed). No reflection mapping of other types.
using System;
using System.Text.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		private static readonly JsonDocumentOptions options = new JsonDocumentOptions
		{
			CommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true
		};

		// JSON null (at the top or as a value) becomes a C# null, as in LitJson.
		public static JsonData ToObject(string json)
		{
			if (json == null)
			{
				throw new ArgumentNullException("json");
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json.TrimStart('\uFEFF'), options))
				{
					return Convert(doc.RootElement);
				}
			}
			catch (System.Text.Json.JsonException e)
			{
				throw new JsonException("Invalid JSON text: " + e.Message, e);
			}
		}

		private static JsonData Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JsonData obj = new JsonData();
					obj.SetObject();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						obj[p.Name] = Convert(p.Value);
					}
					return obj;
				case JsonValueKind.Array:
					JsonData arr = new JsonData();
					arr.SetArray();
					foreach (JsonElement item in e.EnumerateArray())
					{
						arr.Add(Convert(item));
					}
					return arr;
				case JsonValueKind.String:
					return new JsonData(e.GetString());
				case JsonValueKind.True:
					return new JsonData(true);
				case JsonValueKind.False:
					return new JsonData(false);
				case JsonValueKind.Number:
					return ConvertNumber(e);
				default:
					return null;
			}
		}

		// Double when the text has '.', 'e' or 'E'; else Int when it fits, else Long (else Double).
		private static JsonData ConvertNumber(JsonElement e)
		{
			string raw = e.GetRawText();
			if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
			{
				int i;
				if (e.TryGetInt32(out i))
				{
					return new JsonData(i);
				}
				long l;
				if (e.TryGetInt64(out l))
				{
					return new JsonData(l);
				}
			}
			double d;
			if (!e.TryGetDouble(out d))
			{
				throw new JsonException("Number out of range: " + raw);
			}
			return new JsonData(d);
		}
	}
}
