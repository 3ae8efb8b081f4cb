/*
 * Finds a pool's entry in the levels JSON and asks LevelLoader to load the scene named after it,
 * unless ObjectPool already has a bundle of that name. Readiness is judged only by ObjectPool
 * registration, and OnPoolLoaded only logs whether the loaded scene's bundle registered.
 */
using UnityEngine;
using LitJson;

namespace Pooling
{
	//
	// POOL BUNDLE LOADER
	// Loads a character pool through LevelLoader.LoadPool. A pool "X" is the `levels` Pools entry named "Pool_X"
	// (or "X"): its scene holds an ObjectPoolBundle named as the entry, with the mini robot named `character`
	// and the mech named `mech`.
	//
	public class PoolBundleLoader : MonoBehaviour
	{
		const string _cPoolPrefix = "Pool_";

		public class CharacterBundleData
		{
			public string bundleName;
			public string miniCharacterName;
			public string mechCharacterName;
		}

		#region Public methods

		public static CharacterBundleData GetCharacterBundleData(string pool)
		{
			JsonData entry = FindPoolEntry(pool);
			if (entry == null)
			{
				Debug.LogError("PoolBundleLoader: no Pools entry for pool [" + pool + "] in levels data");
				return null;
			}

			CharacterBundleData data = new CharacterBundleData();
			// The entry's full name, e.g. "Pool_Furno" for pool "Furno", is both the scene loaded
			// and the bundle name checked in ObjectPool.
			data.bundleName = (string)entry["name"];
			data.miniCharacterName = (string)entry["character"];
			data.mechCharacterName = (string)entry["mech"];
			return data;
		}

		public void LoadBundle(string pool)
		{
			CharacterBundleData data = GetCharacterBundleData(pool);
			if (data == null)
			{
				return;
			}

			// Skips a second load of a bundle already in place.
			if (ObjectPool._pInstance != null && ObjectPool._pInstance.IsBundleRegistered(data.bundleName))
			{
				Debug.Log("PoolBundleLoader: Bundle [" + data.bundleName + "] already registered, skipping load");
				return;
			}

			if (LevelLoader.Instance == null)
			{
				Debug.LogError("PoolBundleLoader: no LevelLoader to load pool [" + data.bundleName + "]");
				return;
			}

			Debug.Log("PoolBundleLoader: Loading bundle [" + data.bundleName + "]");
			LevelLoader.Instance.LoadPool(data.bundleName, OnPoolLoaded);
		}

		/// <summary>
		/// False when there is no entry, no ObjectPool, or the bundle has not registered yet; it
		/// looks the entry up again on each call.
		/// </summary>
		public bool IsBundleReady(string pool)
		{
			CharacterBundleData data = GetCharacterBundleData(pool);
			return data != null && ObjectPool._pInstance != null && ObjectPool._pInstance.IsBundleRegistered(data.bundleName);
		}

		#endregion
		#region Private methods

		void OnPoolLoaded(string poolName)
		{
			// The name LevelLoader passes back is checked as a bundle name, so the scene's
			// ObjectPoolBundle must be named like the entry.
			if (ObjectPool._pInstance == null || !ObjectPool._pInstance.IsBundleRegistered(poolName))
			{
				Debug.LogError("PoolBundleLoader: Pool [" + poolName + "] loaded but no bundle of that name registered");
				return;
			}
			Debug.Log("PoolBundleLoader: Bundle [" + poolName + "] ready");
		}

		static JsonData FindPoolEntry(string pool)
		{
			JsonData levels = JsonLoader.data("levels");
			JsonData pools = levels != null ? levels.TryGet("Pools") : null;
			// Missing levels data, a missing Pools field or a Pools value that is not an array all
			// give no entry.
			if (pool == null || pools == null || !pools.IsArray)
			{
				return null;
			}

			for (int i = 0; i < pools.Count; i++)
			{
				string name = (string)pools[i]["name"];
				// The first entry in array order wins, e.g. pool "Evo" matches an entry named
				// "Pool_Evo" or "Evo".
				if (name == _cPoolPrefix + pool || name == pool)
				{
					return pools[i];
				}
			}
			return null;
		}

		#endregion
	}
}
