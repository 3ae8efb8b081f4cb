/*
 * Hands out and takes back inactive prefab copies, one free-slot list per pool. RequestItem takes
 * a slot index from the pool's ObjectPoolFixedList, rebuilds the item if that entry is gone, then
 * places and activates it. FreeItem does the reverse: it deactivates the item, parents it back
 * under the bundle and returns its slot. Each copy carries a PooledItem holding its bundle, pool
 * data and slot, so freeing needs no search.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pooling
{
	//
	// OBJECT POOL BUNDLE
	// A named set of pools, one per ObjectPoolBundleInfo. The GameObject's name is the bundle name.
	// On Awake every pool is filled with inactive copies of its reference prefab, each named exactly the pool name
	// (the prefab's name: ObjectPool.FreeItem finds the bundle by item name), and the bundle registers with ObjectPool.
	//
	public class ObjectPoolBundle : MonoBehaviour
	{
		//
		// PUBLIC MEMBERS
		//

		public ObjectPoolBundleInfo[] bundleInfo;

		//
		// PROPERTIES
		//

		public ObjectPoolBundleData[] _pBundleData
		{
			get { return _bundleData; }
		}

		//
		// INTERNAL PRIVATE
		//

		ObjectPoolBundleData[] _bundleData = new ObjectPoolBundleData[0];
		/// <summary>
		/// Keyed by prefab name; a later entry with the same prefab name replaces the earlier one
		/// here, while both stay in _bundleData.
		/// </summary>
		Dictionary<string, ObjectPoolBundleData> _dataLookup = new Dictionary<string, ObjectPoolBundleData>();
		Dictionary<string, ObjectPoolBundleInfo> _infoLookup = new Dictionary<string, ObjectPoolBundleInfo>();
		/// <summary>
		/// Set from whether a bundle of this name is registered after Awake; OnDestroy also
		/// compares the registered reference with this instance, so it unregisters only when that
		/// reference is this bundle.
		/// </summary>
		bool _registered;

		#region Unity methods

		void Awake()
		{
			// Pools are built before registering and even when no ObjectPool exists, so the items
			// exist whatever registration does.
			CreatePools();

			if (ObjectPool._pInstance == null)
			{
				Debug.LogWarning("ObjectPoolBundle::Awake() -- Object Pool does not exist, bundle " + name + " is not registered. Create the Object Pool before loading bundles");
				return;
			}

			ObjectPool._pInstance.RegisterPoolBundle(this);
			_registered = ObjectPool._pInstance.IsBundleRegistered(name);
		}

		void OnDestroy()
		{
			if (_registered && ObjectPool._pInstance != null && ObjectPool._pInstance.GetBundleReference(name) == this)
			{
				ObjectPool._pInstance.UnregisterPoolBundle(this);
			}

			// items given a parent outside the bundle (weapons in hands...) go too
			for (int i = 0; i < _bundleData.Length; i++)
			{
				_bundleData[i].DestroyAllGameObjects();
			}
		}

		#endregion
		#region Pool methods

		public GameObject RequestItem(string poolName, Vector3 position, Quaternion rotation)
		{
			ObjectPoolBundleData data = GetPoolBundleData(poolName);
			if (data == null || data.objects == null)
			{
				Debug.LogWarning("ObjectPoolBundle::RequestItem() -- Bundle " + name + " has no pool: " + poolName);
				return null;
			}

			// Take returns -1 when every slot is in use.
			int slot = data._pObjectPoolFixedList.Take();
			if (slot < 0)
			{
				// callers use the result without a check: grow the pool by one rather than fail
				Debug.LogWarning("ObjectPoolBundle::RequestItem() -- Pool " + poolName + " in bundle " + name + " is exhausted (" + data.objects.Length + " items), adding one");
				// The objects array and the free list grow together so the new slot index equals
				// the old length: with 5 items, Grow pushes slot 5 and the next Take returns it.
				System.Array.Resize(ref data.objects, data.objects.Length + 1);
				data._pObjectPoolFixedList.Grow();
				slot = data._pObjectPoolFixedList.Take();
			}

			// A null entry covers both a destroyed item and a slot just added by growing;
			// CreateItem fills data.objects[slot].
			GameObject item = data.objects[slot];
			if (item == null)
			{
				// destroyed by its last user: make a new one
				item = CreateItem(_infoLookup[poolName], data, slot);
			}

			PooledItem pooledItem = item.GetComponent<PooledItem>();
			// FreeItem returns early while this flag is false, so freeing the same item a second
			// time pushes no duplicate slot.
			pooledItem._pIsAllocated = true;

			// Placed before SetActive, so components enabled by it see the new position and
			// rotation.
			item.transform.position = position;
			item.transform.rotation = rotation;
			item.SetActive(true);

			return item;
		}

		public void FreeItem(PooledItem pooledItem)
		{
			if (pooledItem == null || !pooledItem._pIsAllocated)
			{
				return;
			}

			if (pooledItem._bundle != this)
			{
				// same item name registered by another bundle: hand it to its own bundle (or destroy it if that one is gone)
				if (pooledItem._bundle != null)
				{
					pooledItem._bundle.FreeItem(pooledItem);
				}
				else
				{
					Destroy(pooledItem.gameObject);
				}
				return;
			}

			pooledItem._pIsAllocated = false;

			GameObject item = pooledItem.gameObject;
			item.SetActive(false);
			// Items parented elsewhere while in use (see OnDestroy) come back under the bundle.
			if (item.transform.parent != transform)
			{
				item.transform.parent = transform;
			}

			// Uses the pool data and slot recorded by CreateItem.
			pooledItem._bundleData._pObjectPoolFixedList.GiveBack(pooledItem._slot);
		}

		/// <summary>
		/// FreeItem skips items not allocated, so only items in use go back to their free lists.
		/// </summary>
		public void FreeAllItems()
		{
			for (int i = 0; i < _bundleData.Length; i++)
			{
				GameObject[] objects = _bundleData[i].objects;
				if (objects == null)
				{
					continue;
				}

				for (int j = 0; j < objects.Length; j++)
				{
					if (objects[j] != null)
					{
						FreeItem(objects[j].GetComponent<PooledItem>());
					}
				}
			}
		}

		public int GetPoolSize(string poolName)
		{
			ObjectPoolBundleData data = GetPoolBundleData(poolName);
			if (data == null || data.objects == null)
			{
				return 0;
			}
			// Counts slots added by growing as well.
			return data.objects.Length;
		}

		public int GetNumFreeItems(string poolName)
		{
			ObjectPoolBundleData data = GetPoolBundleData(poolName);
			if (data == null || data.objects == null)
			{
				return 0;
			}
			return data._pObjectPoolFixedList._pNumFree;
		}

		public void DestroyObjectsInBundle(string poolName)
		{
			ObjectPoolBundleData data = GetPoolBundleData(poolName);
			if (data == null)
			{
				return;
			}

			Debug.Log("ObjectPoolBundle: Destroying pool " + poolName + " of bundle " + name);
			data.DestroyAllGameObjects();
			// The free list is replaced with an empty one, so the next RequestItem on this pool
			// takes the grow path.
			data._pObjectPoolFixedList = new ObjectPoolFixedList(0);
		}

		public ObjectPoolBundleData GetPoolBundleData(string poolName)
		{
			ObjectPoolBundleData data;
			// A null name returns null instead of reaching TryGetValue.
			if (poolName != null && _dataLookup.TryGetValue(poolName, out data))
			{
				return data;
			}
			return null;
		}

		#endregion
		#region Private methods

		void CreatePools()
		{
			List<ObjectPoolBundleData> dataList = new List<ObjectPoolBundleData>();

			// A null bundleInfo array leaves the bundle with no pools.
			int count = bundleInfo != null ? bundleInfo.Length : 0;
			for (int i = 0; i < count; i++)
			{
				ObjectPoolBundleInfo info = bundleInfo[i];
				if (info == null || info.referencePrefab == null)
				{
					Debug.LogWarning("ObjectPoolBundle: " + name + " has an entry without a reference prefab, skipping");
					continue;
				}

				ObjectPoolBundleData data = new ObjectPoolBundleData();
				data.poolName = info.referencePrefab.name;
				// A poolSize of 0 gives an empty pool that grows by one on each request while
				// every slot is in use.
				data.objects = new GameObject[info.poolSize];
				data._pObjectPoolFixedList = new ObjectPoolFixedList(info.poolSize);

				for (int slot = 0; slot < info.poolSize; slot++)
				{
					CreateItem(info, data, slot);
				}

				dataList.Add(data);
				_dataLookup[data.poolName] = data;
				_infoLookup[data.poolName] = info;
			}

			_bundleData = dataList.ToArray();
		}

		GameObject CreateItem(ObjectPoolBundleInfo info, ObjectPoolBundleData data, int slot)
		{
			GameObject item = (GameObject)Instantiate(info.referencePrefab);
			item.name = data.poolName;
			item.SetActive(false);
			item.transform.parent = transform;

			if (info.disableShadows)
			{
				// The true argument includes renderers on inactive children.
				foreach (Renderer r in item.GetComponentsInChildren<Renderer>(true))
				{
					r.castShadows = false;
				}
			}

			// A PooledItem already on the prefab is reused; otherwise one is added.
			PooledItem pooledItem = item.GetComponent<PooledItem>();
			if (pooledItem == null)
			{
				pooledItem = item.AddComponent<PooledItem>();
			}
			pooledItem._pIsAllocated = false;
			pooledItem._bundle = this;
			pooledItem._bundleData = data;
			pooledItem._slot = slot;

			data.objects[slot] = item;
			return item;
		}

		#endregion
	}
}
