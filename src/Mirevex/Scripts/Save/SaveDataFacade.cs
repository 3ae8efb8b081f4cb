/*
 * Nothing is written before LoadAll, and LateUpdate drops items whose Unity object has been
 * destroyed. Read, parse, load and write failures are logged and the item carries on: an
 * unreadable file reaches Load as null, the same as no save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

// Keeps each IPersistent's state as JSON, one file per persistence key under <persistentDataPath>/saves.
// Items are loaded (with null when there is no save) by LoadAll, or when they register after it; an item marked for
// save is written at the end of that frame.
public class SaveDataFacade : MonoBehaviour
{
	private const string SAVE_FOLDER = "saves";

	private List<IPersistent> _items = new List<IPersistent>();
	private bool _loaded;

	#region Unity
	/// <summary>
	/// The facade is registered first; the scan then catches behaviours whose OnEnable ran before
	/// an instance existed.
	/// </summary>
	void Awake()
	{
		Facades<SaveDataFacade>.Register(this);
		DontDestroyOnLoad(gameObject);

		foreach (PersistentBehaviour item in FindObjectsOfType<PersistentBehaviour>())
		{
			Register(item);
		}
	}

	void LateUpdate()
	{
		if (!_loaded)
		{
			return;
		}

		// Iterates a copy so items can be removed during the loop.
		foreach (IPersistent item in _items.ToArray())
		{
			if (IsGone(item))
			{
				_items.Remove(item);
			}
			else if (item.markedForSave)
			{
				// The mark is cleared before writing, so a failed write is not retried until the
				// item is marked again.
				item.markedForSave = false;
				Write(item);
			}
		}
	}
	#endregion

	#region Public
	public void Register(IPersistent item)
	{
		// Stops the Awake scan and OnEnable from registering the same behaviour twice.
		if (item == null || _items.Contains(item))
		{
			return;
		}

		Debug.Log("SaveDataFacade: registered [" + item.persistenceKey + "]");
		_items.Add(item);
		if (_loaded)
		{
			Read(item);
		}
	}

	public void LoadAll(Action onLoaded, Encryption.ExecutionMode mode)
	{
		Debug.Log("SaveDataFacade: loading " + _items.Count + " items from " + folder);
		foreach (IPersistent item in _items.ToArray())
		{
			if (!IsGone(item))
			{
				Read(item);
			}
		}
		_loaded = true;

		if (onLoaded != null)
		{
			onLoaded();
		}
	}
	#endregion

	#region Files
	private string folder
	{
		get
		{
			string path = Path.Combine(Application.persistentDataPath, SAVE_FOLDER);
			// Runs on every access; it does nothing when the folder already exists.
			Directory.CreateDirectory(path);
			return path;
		}
	}

	private string FileOf(IPersistent item)
	{
		// The persistence key is the file name as it stands, e.g. key "Options" gives
		// saves/Options.json.
		return Path.Combine(folder, item.persistenceKey + ".json");
	}

	private void Read(IPersistent item)
	{
		JsonData data = null;
		string file = FileOf(item);
		try
		{
			if (File.Exists(file))
			{
				data = Extensions.LoadJson(File.ReadAllText(file));
			}
		}
		catch (Exception e)
		{
			Debug.LogError("SaveDataFacade: unreadable save [" + file + "]: " + e.Message);
		}

		Debug.Log("SaveDataFacade: load [" + item.persistenceKey + "]" + (data == null ? " (no save)" : ""));
		try
		{
			item.Load(data);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void Write(IPersistent item)
	{
		try
		{
			File.WriteAllText(FileOf(item), item.Save());
			Debug.Log("SaveDataFacade: saved [" + item.persistenceKey + "]");
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private static bool IsGone(IPersistent item)
	{
		UnityEngine.Object unityObject = item as UnityEngine.Object;
		// The object cast skips Unity's == overload: a destroyed Unity object is still a non-null
		// reference but compares equal to null. Items that are not Unity objects never count as
		// gone.
		return (object)unityObject != null && unityObject == null;
	}
	#endregion
}
