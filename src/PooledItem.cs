using UnityEngine;

namespace Pooling
{
	//
	// POOLED ITEM - marks an object owned by an ObjectPoolBundle (added by the bundle to each instance)
	//
	public class PooledItem : MonoBehaviour
	{
		//
		// PROPERTIES
		//

		public bool _pIsAllocated
		{
			get { return _isAllocated; }
			set { _isAllocated = value; }
		}

		//
		// INTERNAL
		//

		bool _isAllocated;

		internal ObjectPoolBundle _bundle;				// the bundle that made it
		internal ObjectPoolBundleData _bundleData;		// its pool in that bundle
		internal int _slot;								// its index in _bundleData.objects
	}
}
