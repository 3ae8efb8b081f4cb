using UnityEngine;
using Pooling;

namespace Scenes
{
	// Builds pool bundles from code, for the Pool_* scene builders: prefab templates are inactive GameObjects named as
	// their pool item, and a bundle is one GameObject named as the bundle, holding its ObjectPoolBundle and templates.
	public static class PoolBundleBuilder
	{
		// An inactive template: add its components and children, then give it to Item().
		public static GameObject Template(string poolName)
		{
			GameObject template = new GameObject(poolName);
			template.SetActive(false);
			return template;
		}

		public static ObjectPoolBundleInfo Item(GameObject template, int poolSize)
		{
			ObjectPoolBundleInfo info = new ObjectPoolBundleInfo();
			info.referencePrefab = template;
			info.poolSize = poolSize;
			return info;
		}

		// The bundle fills its pools and registers with ObjectPool when it wakes (after the scene builder returns),
		// so the ObjectPool must exist by then. The templates become its (inactive) children.
		public static ObjectPoolBundle Build(string bundleName, params ObjectPoolBundleInfo[] items)
		{
			GameObject go = new GameObject(bundleName);
			go.SetActive(false);

			ObjectPoolBundle bundle = go.AddComponent<ObjectPoolBundle>();
			bundle.bundleInfo = items;
			foreach (ObjectPoolBundleInfo item in items)
			{
				item.referencePrefab.transform.parent = go.transform;
			}

			go.SetActive(true);
			return bundle;
		}
	}
}
