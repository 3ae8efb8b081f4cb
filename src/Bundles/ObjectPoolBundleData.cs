using UnityEngine;
using System;

namespace Pooling
{
    [Serializable]
    public class ObjectPoolBundleData
    {
        //
        //public members
        //
        public string               poolName;           // item name to uniquely pool - note! This is what RequestItem is looking for
        public GameObject[]         objects;            // list of instaniated objects

        //
        //properties
        //

        public ObjectPoolFixedList _pObjectPoolFixedList
        {
            get
            {
                return _fixedList;
            }
            set
            {
                _fixedList = value;
            }
        }


        //
        //internal private
        //
        [SerializeField]
        ObjectPoolFixedList        _fixedList;

        //+++++++++++++++++++++++++++++++++++++

        //
        //methods
        //

        public void DestroyAllGameObjects()
        {
            // Returns early when objects is null or empty, so a second call after a full destroy
            // does nothing.
            if (objects == null)
                return;

            if (objects.Length == 0)
                return;

            for (int i = 0; i < objects.Length; i++)
            {
                // already deleted ignore
                if (objects[i] == null)
                    continue;

                // Destroyed entries are skipped and each slot is nulled, so entries destroyed
                // elsewhere are never destroyed twice.
                GameObject.Destroy(objects[i]);
                objects[i] = null;
            }

            // Dropping the array sends every later call out at the null check.
            objects = null;
        }

    }
}
