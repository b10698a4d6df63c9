// Stand-in for PathologicalGames PoolManager: SpawnPool components register under their object's
// name on Awake; Spawn reuses an inactive instance of the prefab or instantiates one; DespawnAll
// deactivates every spawned instance and puts it back under the pool.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string key]
        {
            get
            {
                SpawnPool pool;
                if (pools.TryGetValue(key, out pool) && pool != null)
                    return pool;
                throw new KeyNotFoundException("A pool with the name '" + key + "' not found.");
            }
        }

        internal void Add(string key, SpawnPool pool)
        {
            pools[key] = pool;
        }

        internal void Remove(string key, SpawnPool pool)
        {
            SpawnPool current;
            if (pools.TryGetValue(key, out current) && current == pool)
                pools.Remove(key);
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = string.Empty;

        readonly List<Transform> spawned = new List<Transform>();
        readonly Dictionary<Transform, List<Transform>> instancesByPrefab = new Dictionary<Transform, List<Transform>>();
        int made;

        void Awake()
        {
            // An empty poolName takes the GameObject's full name in this stub, unlike PoolManager,
            // which also strips "Pool" from that name.
            if (string.IsNullOrEmpty(poolName))
                poolName = gameObject.name;
            PoolManager.Pools.Add(poolName, this);
        }

        void OnDestroy()
        {
            PoolManager.Pools.Remove(poolName, this);
        }

        /// <summary>Spawned instances, in spawn order.</summary>
        public int Count
        {
            get
            {
                spawned.RemoveAll(t => t == null);
                return spawned.Count;
            }
        }

        public Transform this[int index]
        {
            get
            {
                spawned.RemoveAll(t => t == null);
                return spawned[index];
            }
        }

        public Transform Spawn(Transform prefab)
        {
            List<Transform> instances;
            if (!instancesByPrefab.TryGetValue(prefab, out instances))
            {
                instances = new List<Transform>();
                instancesByPrefab[prefab] = instances;
            }
            instances.RemoveAll(t => t == null);

            Transform inst = null;
            foreach (Transform t in instances)
            {
                if (!spawned.Contains(t))
                {
                    inst = t;
                    break;
                }
            }
            if (inst == null)
            {
                inst = Object.Instantiate(prefab);
                made++;
                inst.name = prefab.name + made.ToString("000");
                instances.Add(inst);
            }
            inst.parent = transform;
            inst.position = Vector3.zero;
            inst.rotation = Quaternion.identity;
            inst.gameObject.SetActive(true);
            spawned.Add(inst);
            return inst;
        }

        public void DespawnAll()
        {
            foreach (Transform t in spawned.ToArray())
            {
                if (t == null)
                    continue;
                t.gameObject.SetActive(false);
                t.parent = transform;
            }
            spawned.Clear();
        }
    }
}
