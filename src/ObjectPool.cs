/*
 * Routes pooled object requests by item name to the ObjectPoolBundle that owns that item. One
 * instance becomes the static singleton inside Initialise. Initialise must run before bundles call
 * RegisterPoolBundle, whether through initialiseOnAwake, CreatePool or a direct call; any later
 * pool removes itself. Registration fills two maps, one from bundle name to bundle and one from
 * item name to bundle, plus a list that FreeAll walks. The static Instantiate, DestroyObject and
 * DestroyAll wrappers forward to the singleton and log an error when none exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pooling
{
    //
    // OBJECT POOL
    // 
    public class ObjectPool : MonoBehaviour
    {
        //
        // PUBLIC MEMBERS
        //

        public bool   initialiseOnAwake;
        /// <summary>
        /// Read only inside Initialise, so it must be set before that call; CreatePool sets it for
        /// the pools it builds.
        /// </summary>
        public bool   makePersistant;

        //
        // PROPERTIES
        //
        //static properties
        public static ObjectPool _pInstance
        {
            get
            {
                return _instance;
            }
        }


        //
        // INTERNAL PRIVATE
        //

        private static ObjectPool       _instance;

        /// <summary>
        /// Stops Initialise from running twice, and makes most methods below refuse work until the
        /// maps exist.
        /// </summary>
        private bool                    _initialised;

        private Dictionary<string, ObjectPoolBundle>      _itemBundleLookup;           // lookup table to find a bundle by its bundle name
        private Dictionary<string, ObjectPoolBundle>      _itemPoolBundleLookup;       // lookup table to convert from item name to the bundle containing it
        private List<ObjectPoolBundle>                    _itemPoolBundleList;         // list of existing bundles. Bundles register with the pool 

        //
        // STATIC INSTANTIATION/DISPOSAL METHODS
        //

        public static GameObject Instantiate(string itemName, Vector3 position, Quaternion rotation)
        {
            if (_pInstance == null)
            {
                Debug.LogError("ObjectPool::Instantiate() -- Object Pool does not exist");
                return null;
            }

            // Yields null when the pool is uninitialised or the item name is unknown, as
            // RequestItem below decides.
            return _pInstance.RequestItem(itemName, position, rotation);
        }

        public static void DestroyObject(GameObject other)
        {
            if (_pInstance == null)
            {
                Debug.LogError("ObjectPool::Destroy() -- Object Pool does not exist");
                return;
            }

            // FreeItem destroys the object instead when it cannot be handed back to a bundle.
            _pInstance.FreeItem(other);
        }

        public static void DestroyAll()
        {
            if (_pInstance == null)
            {
                Debug.LogError("ObjectPool::DestroyAll() -- Object Pool does not exist");
                return;
            }

            _pInstance.FreeAll();
        }

        public static void CreatePool(bool init)
        {
            GameObject go = new GameObject("Object Pool");
            // AddComponent runs Awake at once, while initialiseOnAwake is still false, so Awake
            // does nothing. Initialisation then happens only through the init argument, after
            // makePersistant is set so that DontDestroyOnLoad applies.
            ObjectPool op = go.AddComponent<ObjectPool>();
            op.makePersistant = true;

            if (init)
            {
                op.Initialise();
            }
        }

        //
        // METHODS
        //

        void Awake()
        {
            if (initialiseOnAwake)
            {
                Initialise();
            }
        }

        //call this somewhere in scene before registering any pools!
        public void Initialise()
        {
            // Makes repeated calls harmless; a second Awake or CreatePool on the same component
            // returns here.
            if (_initialised)
                return;

            // Only the first pool to initialise owns _instance; this one gets no maps and leaves
            // _initialised false.
            if (_pInstance != null) 
            {
                Debug.LogWarning("ObjectPool :: An instance of Object Pool already exists, shutting down immediately");
                Component[] components = gameObject.GetComponents<Component>();
                // Two components means the Transform plus this pool, so the GameObject holds
                // nothing else and is removed whole. Otherwise only this component goes, so the
                // other components on the object survive.
                if (components.Length == 2)
                {
                    // component will destroy itself within 1 frame, and ultimately destroy this shell game object as well... (in 2 frames)
                    GameObject.Destroy(gameObject);
                }
                else
                {
                    GameObject.Destroy(this);
                }
                return;
            }

            if (makePersistant == true) 
            {
                DontDestroyOnLoad(gameObject);
            }


            _instance = this;


            // Built once per instance, since _initialised blocks any second pass.
            _itemBundleLookup = new Dictionary<string, ObjectPoolBundle>();
            _itemPoolBundleLookup = new Dictionary<string, ObjectPoolBundle>();
            _itemPoolBundleList = new List<ObjectPoolBundle>();

            Debug.Log("ObjectPool Initialised");

            _initialised = true;

        }

        public void RegisterPoolBundle(ObjectPoolBundle bundle)
        {
            if (!_initialised)
            {
                Debug.LogWarning("ObjectPool::RegisterPoolBundle() -- Object Pool is not initialised and Bundles are already trying to register themselves with it. Make sure you are initialising the Object Pool in a sensible place in code");
                return;
            }

            if (_itemPoolBundleLookup == null)
            {
                return;
            }

            // bundle.name is the bundle's Unity object name, the same key that IsBundleRegistered
            // and UnregisterPoolBundle(string) look up.
            Debug.Log("Registering pool bundle: " + bundle.name);

            // Indexer assignment rather than Add, so a second bundle with the same name replaces
            // the earlier entry instead of throwing.
            _itemBundleLookup[bundle.name] = bundle;

            for (int i = 0; i < bundle._pBundleData.Length; i++)
            {
                // If two bundles declare the same pool name, the later registration wins and
                // requests for that item go to it.
                _itemPoolBundleLookup[bundle._pBundleData[i].poolName] = bundle;
            }

            // The list is not checked for duplicates, so registering one bundle twice puts it in
            // the list twice and FreeAll visits it twice.
            _itemPoolBundleList.Add(bundle);
        }

        public bool IsBundleRegistered(string bundleName)
        {
            // A null item map means Initialise has not run, so nothing can be registered yet.
            if (_itemPoolBundleLookup == null)
            {
                return false;
            }
            return _itemBundleLookup.ContainsKey(bundleName);
        }

        public ObjectPoolBundle GetBundleReference(string bundleName)
        {
            if (_itemBundleLookup.ContainsKey(bundleName))
            {
                return _itemBundleLookup[bundleName];
            }

            // Unknown names give null.
            return null;
        }

        public void UnregisterPoolBundle(string bundleName)
        {
            if (_itemBundleLookup.ContainsKey(bundleName))
            {
                UnregisterPoolBundle(_itemBundleLookup[bundleName]);
            }
        }
        
        public void UnregisterPoolBundle(ObjectPoolBundle bundle)
        {
            if (!_initialised)
            {
                return;
            }

            if (_itemPoolBundleLookup == null)
            {
                return;
            }

            Debug.Log("Unregistering Pool Bundle");

            // Removes every pool name the bundle lists, even one a later bundle has taken over, so
            // that item becomes unknown to the pool.
            for (int i = 0; i < bundle._pBundleData.Length; i++)
            {
                _itemPoolBundleLookup.Remove(bundle._pBundleData[i].poolName);
                Debug.Log("Removing pooled item from Object Pool Knowledge: " + bundle._pBundleData[i].poolName);
            }


            // Only the pool's references are dropped here; the bundle and its objects are left as
            // they are.
            _itemBundleLookup.Remove(bundle.name);
            _itemPoolBundleList.Remove(bundle);
            
        }


        public int GetPoolSize(string itemName)
        {
            if (!_initialised)
            {
                Debug.LogWarning("ObjectPool::GetPoolSize() -- Object Pool is not initialised. Make sure you are initialising the Object Pool in a sensible place in code");
                return 0;
            }

            // Unknown items report a size of zero rather than throwing.
            if (!_itemPoolBundleLookup.ContainsKey(itemName))
            {
                Debug.LogWarning("ObjectPool::GetPoolSize() -- Object Pool has no knowledge of item: " + itemName);
                return 0;
            }

            return _itemPoolBundleLookup[itemName].GetPoolSize(itemName);
        }

        // Instantiate() has position and rotation for free - this is just a wrapper to make this function simplis
        public GameObject RequestItem(string itemName)
        {
            return RequestItem(itemName, Vector3.zero, Quaternion.identity);
        }

        public int GetNumFreeItems(string itemName)
        {
            // Unknown items report zero free.
            if (!_itemPoolBundleLookup.ContainsKey(itemName))
            {
                return 0;
            }

            return _itemPoolBundleLookup[itemName].GetNumFreeItems(itemName);
        }

        public bool ValidateItem(string itemName)
        {
            if (!_initialised)
            {
                Debug.LogWarning("ObjectPool::ValidateItem() -- Object Pool is not initialised and items are already being validated! Make sure you are initialising the Object Pool in a sensible place in code");
                return false;
            }

            if (_itemPoolBundleLookup == null)
            {
                return false;
            }

            return _itemPoolBundleLookup.ContainsKey(itemName);
        }

        public void RemoveItem(string itemName)
        {
            if (!_initialised)
            {
                Debug.LogWarning("ObjectPool::RemoveItem() -- Object Pool is not initialised and items are already being validated! Make sure you are initialising the Object Pool in a sensible place in code");
                return;
            }

            if (_itemPoolBundleLookup == null)
            {
                return;
            }

            if (_itemPoolBundleLookup.ContainsKey(itemName))
            {
                // The item name stays mapped to its bundle afterwards, so ValidateItem still
                // returns true for it.
                _itemPoolBundleLookup[itemName].DestroyObjectsInBundle(itemName);
            }
        }


        public GameObject RequestItem(string itemName, Vector3 position, Quaternion rotation)
        {
            if (!_initialised)
            {
                Debug.LogWarning("ObjectPool::RequestItem() -- Object Pool is not initialised and items are already being requested! Make sure you are initialising the Object Pool in a sensible place in code");
                return null;
            }

            if (_itemPoolBundleLookup == null)
            {
                return null;
            }

            if (!_itemPoolBundleLookup.ContainsKey(itemName))
            {
                Debug.LogWarning("ObjectPool::RequestItem() -- Object Pool has no knowledge of item: " + itemName + " was a pool bundle loaded that contains this item?");
                return null;
            }

            return _itemPoolBundleLookup[itemName].RequestItem(itemName, position, rotation);
        }



        public void FreeItem(GameObject item)
        {
            // An object without a PooledItem was not handed out by a bundle, so it is destroyed
            // outright.
            PooledItem pooledItem = item.GetComponent<PooledItem>();

            if (pooledItem == null)
            {
                Debug.LogWarning("ObjectPool::FreeItem() -- Item: " + item.name + " doesn't seem to be a pooled item! Destroying instead");
                GameObject.Destroy(item);
                return;
            }

            // The owner is found by the GameObject's name, so an item returns to its bundle only
            // while its name equals a registered pool name. A renamed instance, or one whose
            // bundle was unregistered, takes this destroy path.
            if (!_itemPoolBundleLookup.ContainsKey(item.name))
            {
                Debug.LogWarning("ObjectPool::FreeItem() -- Item: " + item.name + " no longer has a pool! Destroying instead");
                GameObject.Destroy(item);
                return;
            }

            _itemPoolBundleLookup[item.name].FreeItem(pooledItem);
        }

        public void FreeAll()
        {
            if (_itemPoolBundleList == null) // not initialised yet (e.g. the editor's Reset)
            {
                return;
            }

            for (int i = 0; i < _itemPoolBundleList.Count; i++)
            {
                _itemPoolBundleList[i].FreeAllItems();
            }
        }

        /// <summary>
        /// Frees rather than destroys: every bundle takes back its items but stays registered.
        /// </summary>
        public void Reset()
        {
            FreeAll();
        }
    }
}
