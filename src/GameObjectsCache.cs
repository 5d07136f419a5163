/*
 * Keeps three object caches on one component: prefabs loaded by resource name, one live instance
 * per string key, and size-capped recycling pools per prefab. The string-key and prefab caches
 * share this object's transform as a vault, where idle instances are parented and deactivated.
 * Awake moves that vault to (1000, 0, 1000), so parked objects sit there. All three caches are
 * created in Awake, so the properties return null before it runs.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * GameObjectsCache owns 3 different (and heavily related cache policies):
 * PerStringCache
 * PerPrefabCache
 * PerResourceCache
 *
 * To speed loading, you can setup caches in Start(), and use in clients during Update
 */
public class GameObjectsCache : MonoBehaviourExt
{
    private StringKeyCache _stringsCache;
    private PrefabsCache _prefabsCache;
    private ResourcesCache _resourcesCache;

    public StringKeyCache PerStringCache { get { return _stringsCache; } }
    public PrefabsCache PerPrefabCache { get { return _prefabsCache; } }
    public ResourcesCache PerResourceCache { get { return _resourcesCache; } }

    void Awake()
    {
        LogTo("Other.GameObjectsPool");
        _stringsCache = new StringKeyCache(transform);
        _prefabsCache = new PrefabsCache(transform);
        _resourcesCache = new ResourcesCache();
        transform.position = new Vector3(1000, 0, 1000);
    }

    public class ResourcesCache
    {
        /// <summary>
        /// Maps resource names to loaded prefabs. A failed load stores null, so the next Load for
        /// that name tries Resources.Load again.
        /// </summary>
        private Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();

        public ResourcesCache() { }

        public GameObject Create(string name)
        {
            // Instantiates the cached prefab, loading it on first use.
            GameObject prefab = Load(name);
            return Object.Instantiate(prefab) as GameObject;
        }

        public GameObject Load(string name)
        {
            GameObject result;
            _cache.TryGetValue(name, out result);
            if (result == null)
            {
                result = Resources.Load(name) as GameObject;
                _cache[name] = result;
            }
            return result;
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }

    public class StringKeyCache
    {
        private Transform _vault;
        private Dictionary<string, GameObject> _objectCache = new Dictionary<string, GameObject>();

        public StringKeyCache(Transform vault)
        {
            _vault = vault;
        }

        /// <summary>
        /// Objects are cached by key, not by path. A second call with the same key returns the
        /// first object even if the path differs. That object comes back reactivated but still
        /// parented wherever Release put it.
        /// </summary>
        public GameObject Load(string key, string path)
        {
            GameObject result;
            _objectCache.TryGetValue(key, out result);
            if (result == null)
            {
                result = Util.CreateGameObject(path);

                // fallback
                if (result == null) result = Util.CreateGameObject(path, false);

                _objectCache[key] = result;
            }
            result.SetActive(true);
            return result;
        }

        /// <summary>
        /// Keeps the object in the cache. It is only parked under the vault at local zero and
        /// deactivated until the next Load with this key.
        /// </summary>
        public void Release(string key)
        {
            GameObject result;
            _objectCache.TryGetValue(key, out result);
            if (result != null)
            {
                result.transform.parent = _vault;
                result.transform.localPosition = Vector3.zero;
                result.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys every cached object, released ones included, and forgets all keys.
        /// </summary>
        public void Clear()
        {
            foreach (GameObject o in _objectCache.Values)
            {
                if (o != null)
                    GameObject.Destroy(o);
            }
            _objectCache.Clear();
        }
    }

    public class PrefabsCache
    {
        private Transform _vault;
        /// <summary>
        /// Holds one pool per prefab. _instancePoolMap records which pool each live instance came
        /// from, so Destroy can return it there.
        /// </summary>
        private Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>();
        private Dictionary<GameObject, Pool> _instancePoolMap = new Dictionary<GameObject, Pool>();

        public PrefabsCache(Transform vault)
        {
            _vault = vault;
        }

        private class Pool
        {
            private Stack<GameObject> _stack;
            /// <summary>
            /// Push refuses objects once the stack holds _size of them, and Pop returns null when
            /// the stack is empty.
            /// </summary>
            private int _size;

            public Pool(int size)
            {
                _stack = new Stack<GameObject>(size);
                _size = size;
            }

            public bool IsEmpty()
            {
                return _stack.Count == 0;
            }

            public GameObject Pop()
            {
                if (IsEmpty())
                    return null;

                return _stack.Pop();
            }

            public bool Push(GameObject go)
            {
                if (_stack.Count >= _size)
                    return false;
                else
                {
                    _stack.Push(go);
                    return true;
                }
            }
        }

        /// <summary>
        /// Warms a pool by creating count instances and then returning them all. With poolSize 5
        /// and count 8, five end up parked and three are destroyed. poolSize only matters if no
        /// pool exists yet for the prefab.
        /// </summary>
        public void PreLoad(GameObject prefab, int poolSize, int count)
        {
            GameObject[] instances = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                instances[i] = Instantiate(prefab, poolSize);
            }

            for (int i = 0; i < count; i++)
            {
                Destroy(instances[i]);
            }
        }

        public GameObject Instantiate(GameObject prefab, int poolSize)
        {
            Pool pool = null;
            _pools.TryGetValue(prefab, out pool);
            if (pool == null)
            {
                // The first call for a prefab fixes the pool's capacity; later poolSize values for
                // that prefab are ignored.
                pool = new Pool(poolSize);
                _pools.Add(prefab, pool);
            }

            GameObject result = pool.Pop();
            if (result == null)
            {
                result = Object.Instantiate(prefab) as GameObject;
            }
            else
            {
                result.SetActive(true);
                // Unity runs Start only once per object, so a recycled instance receives it again
                // as a message.
                result.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
            }

            // Detaches the instance from the vault, so every returned instance sits at the scene
            // root.
            result.transform.parent = null;

            _instancePoolMap.Add(result, pool);

            return result;
        }

        public void Destroy(GameObject go)
        {
            // go must have come from Instantiate and must not have been passed here already;
            // otherwise the indexer throws.
            Pool pool = _instancePoolMap[go];
            _instancePoolMap.Remove(go);

            // A pool dropped by Clear takes nothing back.
            bool result = _pools.ContainsValue(pool) && pool.Push(go);
            // A full pool rejects the instance, which is then really destroyed.
            if (!result)
                Object.Destroy(go);
            else
            {
                go.transform.parent = _vault;
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys only idle pooled instances. Instances still in use keep their map entries, and
        /// a later Destroy on them destroys them outright because their pool is gone.
        /// </summary>
        public void Clear()
        {
            foreach (Pool pool in _pools.Values)
            {
                while (!pool.IsEmpty())
                {
                    GameObject go = pool.Pop();
                    if (go != null)
                        Object.Destroy(go);
                }
            }
            _pools.Clear();
        }
    }
}
