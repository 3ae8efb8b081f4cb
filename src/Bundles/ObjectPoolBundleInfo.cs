using UnityEngine;
using System;


namespace Pooling
{
    [Serializable]
    public class ObjectPoolBundleInfo
    {
        public GameObject           referencePrefab; // reference to a prefab - typically one of the models you just set up

        public int                  poolSize; // pool size to create - will create 'n' instances of the referencePrefab, to use as pooled items

        /// <summary>
        /// On by default for every new entry.
        /// </summary>
        public bool disableShadows = true;
    }
}
