// Stand-in for LitJson's JsonData: a JSON node (None/Object/Array/String/Int/Long/Double/Boolean) with
// LitJson's casts, indexers (objects by key and by position, in insertion order) and ToString.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
	public class JsonData
	{
		private JsonType type;
		private bool instBoolean;
		private int instInt;
		private long instLong;
		private double instDouble;
		private string instString;
		private List<JsonData> instArray;
		private Dictionary<string, JsonData> instObject;
		private List<KeyValuePair<string, JsonData>> objectList;	// properties in insertion order

		public JsonData()
		{
		}

		public JsonData(bool value)
		{
			type = JsonType.Boolean;
			instBoolean = value;
		}

		public JsonData(int value)
		{
			type = JsonType.Int;
			instInt = value;
		}

		public JsonData(long value)
		{
			type = JsonType.Long;
			instLong = value;
		}

		public JsonData(double value)
		{
			type = JsonType.Double;
			instDouble = value;
		}

		public JsonData(string value)
		{
			type = JsonType.String;
			instString = value;
		}

		public static explicit operator bool(JsonData data)
		{
			if (data.type != JsonType.Boolean)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a boolean");
			}
			return data.instBoolean;
		}

		public static explicit operator int(JsonData data)
		{
			if (data.type != JsonType.Int)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold an int");
			}
			return data.instInt;
		}

		// Lenient on purpose: Int and Long nodes widen to double.
		public static explicit operator double(JsonData data)
		{
			// LitJson's own cast accepts only a Double node and throws for Int and Long ones.
			switch (data.type)
			{
				case JsonType.Double: return data.instDouble;
				case JsonType.Int: return data.instInt;
				case JsonType.Long: return data.instLong;
			}
			throw new InvalidCastException("Instance of JsonData doesn't hold a double");
		}

		public static explicit operator string(JsonData data)
		{
			if (data.type != JsonType.String)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a string");
			}
			return data.instString;
		}

		public bool IsArray { get { return type == JsonType.Array; } }
		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsString { get { return type == JsonType.String; } }
		public bool IsBoolean { get { return type == JsonType.Boolean; } }

		// Elements of an array or properties of an object; InvalidOperationException otherwise.
		public int Count
		{
			get
			{
				EnsureCollection();
				return type == JsonType.Array ? instArray.Count : objectList.Count;
			}
		}

		// Property names in insertion order (a copy). Turns a None node into an object, as LitJson does.
		public ICollection<string> Keys
		{
			get
			{
				EnsureObject();
				List<string> keys = new List<string>(objectList.Count);
				foreach (KeyValuePair<string, JsonData> entry in objectList)
				{
					keys.Add(entry.Key);
				}
				return keys.AsReadOnly();
			}
		}

		// Membership test for objects (None turns into an object; other kinds throw InvalidOperationException).
		public bool ContainsKey(string key)
		{
			EnsureObject();
			return instObject.ContainsKey(key);
		}

		public JsonData this[string propName]
		{
			get
			{
				EnsureObject();
				return instObject[propName];
			}
			set
			{
				EnsureObject();
				if (instObject.ContainsKey(propName))
				{
					int index = objectList.FindIndex(e => e.Key == propName);
					objectList[index] = new KeyValuePair<string, JsonData>(propName, value);
				}
				else
				{
					objectList.Add(new KeyValuePair<string, JsonData>(propName, value));
				}
				instObject[propName] = value;
			}
		}

		// On an array the element; on an object the value at that position in insertion order.
		public JsonData this[int index]
		{
			get
			{
				EnsureCollection();
				return type == JsonType.Array ? instArray[index] : objectList[index].Value;
			}
			set
			{
				EnsureCollection();
				if (type == JsonType.Array)
				{
					instArray[index] = value;
					return;
				}
				string key = objectList[index].Key;
				objectList[index] = new KeyValuePair<string, JsonData>(key, value);
				instObject[key] = value;
			}
		}

		// Appends to an array (None turns into an array); returns the new element's index.
		public int Add(object value)
		{
			EnsureArray();
			instArray.Add(Wrap(value));
			return instArray.Count - 1;
		}

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.Object: return "JsonData object";
				case JsonType.Array: return "JsonData array";
				case JsonType.String: return instString;
				// Numbers print with the invariant culture here, while LitJson's ToString uses the
				// current culture, where a double may get a comma as its decimal separator.
				case JsonType.Int: return instInt.ToString(CultureInfo.InvariantCulture);
				case JsonType.Long: return instLong.ToString(CultureInfo.InvariantCulture);
				case JsonType.Double: return instDouble.ToString(CultureInfo.InvariantCulture);
				case JsonType.Boolean: return instBoolean.ToString();
			}
			return "Uninitialized JsonData";
		}

		internal void SetObject()
		{
			EnsureObject();
		}

		internal void SetArray()
		{
			EnsureArray();
		}

		internal static JsonData Wrap(object value)
		{
			if (value == null || value is JsonData)
			{
				return (JsonData)value;
			}
			if (value is bool) return new JsonData((bool)value);
			if (value is int) return new JsonData((int)value);
			if (value is long) return new JsonData((long)value);
			if (value is double) return new JsonData((double)value);
			if (value is string) return new JsonData((string)value);
			throw new ArgumentException("JsonData can't hold a " + value.GetType().Name);
		}

		private void EnsureCollection()
		{
			if (type == JsonType.None)
			{
				throw new InvalidOperationException("The JsonData instance has to be initialized first");
			}
			if (type != JsonType.Array && type != JsonType.Object)
			{
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		private void EnsureObject()
		{
			if (type == JsonType.None)
			{
				type = JsonType.Object;
				instObject = new Dictionary<string, JsonData>();
				objectList = new List<KeyValuePair<string, JsonData>>();
			}
			if (type != JsonType.Object)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
		}

		private void EnsureArray()
		{
			if (type == JsonType.None)
			{
				type = JsonType.Array;
				instArray = new List<JsonData>();
			}
			if (type != JsonType.Array)
			{
				throw new InvalidOperationException("Instance of JsonData is not a list");
			}
		}
	}
}
