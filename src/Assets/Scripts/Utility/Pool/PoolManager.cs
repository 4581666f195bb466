/*
 * Scene singleton that keeps named GameObjectsPool instances in a dictionary. Instance returns the
 * cached manager, or else finds one in the scene or creates a GameObject carrying one, and then
 * runs Init. Init builds the pools from the serialized _toInstantiate entries, once. Add registers
 * further pools by name. Remove only forgets a pool, while Destroy also destroys its objects.
 * Awake keeps the first manager and destroys any later duplicate. Outside application quit,
 * OnDestroy destroys every pool's objects.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Puzzle.Scripts.Utility;

namespace Puzzle.Scripts.Utility.Pool
{
    public class PoolManager : MonoBehaviour
    {
        private static PoolManager _poolManager;
        private bool _initialized;
        /// <summary>
        /// Static, and set on quit, so OnDestroy skips tearing down pools during shutdown.
        /// </summary>
        private static bool _appIsQuiting;

        [SerializeField]
        private PoolData[] _toInstantiate;

        /// <summary>
        /// Created by Init, so every member that reads it relies on Instance or Awake having run
        /// Init first.
        /// </summary>
        private Dictionary<string, GameObjectsPool> _pools;

        public static PoolManager Instance
        {
            get
            {
                if (_poolManager != null)
                    return _poolManager;
                // A new manager's GameObject is named from the full type name,
                // "Puzzle.Scripts.Utility.Pool.PoolManager(Singleton)". AddComponent runs that
                // component's Awake, which may already set _poolManager, hence the check below.
                var scene = FindObjectOfType<PoolManager>() ?? new GameObject(typeof(PoolManager) + "(Singleton)").AddComponent<PoolManager>();
                if (_poolManager == null)
                    _poolManager = scene;
                // Init is idempotent thanks to _initialized, so calling it on every lookup miss is
                // harmless.
                return _poolManager.Init();
            }
        }

        public GameObjectsPool this[string poolName]
        {
            get
            {
                // An unknown name gives null rather than throwing.
                return _pools.ContainsKey(poolName) ? _pools[poolName] : null;
            }
        }

        public GameObjectsPool Add(GameObject prefab, string poolName, int initalNumber, Transform parent = null)
        {
            // A duplicate name returns null and leaves the existing pool untouched.
            if (_pools.ContainsKey(poolName))
                return null;

            if (parent == null)
            {
                // Without a parent, the pool gets a container child of the manager, for example
                // "Tiles(Container)" for pool name "Tiles".
                var containerObject = new GameObject(poolName + "(Container)");
                containerObject.transform.parent = transform;
                parent = containerObject.transform;
            }

            var gameObjectsPool = new GameObjectsPool(prefab, parent, (initalNumber < 0) ? 0 : initalNumber);
            _pools[poolName] = gameObjectsPool;

            return gameObjectsPool;
        }

        public bool Remove(GameObjectsPool pool)
        {
            foreach (var kv in _pools)
                if (kv.Value == pool)
                {
                    // The method returns right after the removal, so the foreach never advances on
                    // the changed dictionary. Only the first matching key is removed.
                    _pools.Remove(kv.Key);
                    return true;
                }
            return false;
        }

        public GameObjectsPool Remove(string poolName)
        {
            if (_pools.ContainsKey(poolName))
            {
                var gameObjectsPool = _pools[poolName];
                _pools.Remove(poolName);
                return gameObjectsPool;
            }
            else
            {
                return null;
            }
        }

        public bool Destroy(GameObjectsPool pool)
        {
            // A pool that is not registered here is left alone, and its objects are not destroyed.
            if (Remove(pool))
            {
                pool.DestroyAll();
                return true;
            }
            return false;
        }

        public bool Destroy(string poolName)
        {
            var pool = Remove(poolName);
            if (pool != null)
            {
                pool.DestroyAll();
                return true;
            }
            return false;
        }

        private void Awake()
        {
            if (_poolManager == null)
                _poolManager = Init();
            else if (_poolManager != this)
                Destroy(gameObject);
        }

        private void OnApplicationQuit()
        {
            _appIsQuiting = true;
        }

        private void OnDestroy()
        {
            if (_appIsQuiting)
                return;
            if (_poolManager == this)
            {
                // Destroys the objects of every registered pool and then the manager's own
                // GameObject.
                foreach (var gameObjectsPool in _pools.Values)
                {
                    gameObjectsPool.DestroyAll();
                }
                Destroy(gameObject);
            }
        }

        private PoolManager Init()
        {
            if (!_initialized)
            {
                _pools = new Dictionary<string, GameObjectsPool>();

                for (var i = 0; i < _toInstantiate.Length; i++)
                {
                    var poolData = _toInstantiate[i];
                    // When serialized entries share a name, the first one wins and the rest only
                    // log a warning.
                    if (!_pools.ContainsKey(poolData.Name))
                    {
                        var parent = poolData.Parent;
                        if (parent == null)
                        {
                            var containerObject = new GameObject(poolData.Name + "(Container)");
                            containerObject.transform.parent = transform;
                            parent = containerObject.transform;
                        }

                        // A negative InitialNumber simply makes the pool constructor's prebuild
                        // loop run zero times.
                        var gameObjectsPool = new GameObjectsPool(poolData.Prefab, parent, poolData.InitialNumber);
                        _pools[poolData.Name] = gameObjectsPool;
                    }
                    else
                    {
                        Debug.LogWarning("PoolManager: can't instantiate '" + poolData.Name + "', a pool with this name already exist!");
                    }
                }

                _initialized = true;
            }

            return this;
        }
    }
}
