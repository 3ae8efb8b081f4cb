using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

// The framework's helpers: null-safe JSON reading, the shared JSON writer of the save data, dates and times.
public static class Extensions
{
	private static JsonWriter _writer = new JsonWriter();

	#region Json reading
	public static JsonData LoadJson(string json)
	{
		return JsonMapper.ToObject(json);
	}

	// null for a null node, a node that is not an object, or a missing (or null) key
	public static JsonData TryGet(this JsonData data, string key)
	{
		if (data == null || key == null || !data.IsObject || !data.ContainsKey(key))
		{
			return null;
		}
		return data[key];
	}
	#endregion

	#region Json writing
	// Starts a JSON object on the one shared writer; EndJson closes it and returns its text.
	public static JsonWriter BeginJson()
	{
		_writer.Reset();
		_writer.WriteObjectStart();
		return _writer;
	}

	public static string EndJson()
	{
		_writer.WriteObjectEnd();
		return _writer.ToString();
	}

	public static void WriteValue(this JsonWriter writer, string key, object value)
	{
		writer.WritePropertyName(key);
		WriteItem(writer, value);
	}

	public static void WriteList(this JsonWriter writer, string key, IEnumerable list)
	{
		writer.WritePropertyName(key);
		writer.WriteArrayStart();
		foreach (object item in list)
		{
			WriteItem(writer, item);
		}
		writer.WriteArrayEnd();
	}

	private static void WriteItem(JsonWriter writer, object value)
	{
		if (value is string || value == null) writer.Write((string)value);
		else if (value is int) writer.Write((int)value);
		else if (value is bool) writer.Write((bool)value);
		else if (value is double) writer.Write((double)value);
		else if (value is long) writer.Write((long)value);
		else if (value is float) writer.Write((double)(float)value);
		else
		{
			Debug.LogError("Extensions: can't write a " + value.GetType().Name + " as JSON");
			writer.Write(value.ToString());
		}
	}
	#endregion

	#region Dates and times
	// Invariant round-trip text ("o"), so a saved time comes back the same.
	public static string DateTimeToString(this DateTime dateTime)
	{
		return dateTime.ToString("o", CultureInfo.InvariantCulture);
	}

	public static DateTime DateTimeFromString(this string text)
	{
		DateTime dateTime;
		if (text == null || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
		{
			Debug.LogWarning("Extensions: not a date [" + text + "]");
			return DateTime.MinValue;
		}
		return dateTime;
	}

	// "mm:ss", minutes not wrapped; a countdown shows 00:01 until its last second is over
	public static string AsTime(this float seconds)
	{
		int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
		return string.Format("{0:00}:{1:00}", total / 60, total % 60);
	}
	#endregion

	#region Collections and objects
	public static void SafeClear<T>(this List<T> list)
	{
		if (list != null)
		{
			list.Clear();
		}
	}

	public static void hardDestroyGameObject(ref GameObject gameObject)
	{
		if (gameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(gameObject);
		}
		gameObject = null;
	}
	#endregion
}
