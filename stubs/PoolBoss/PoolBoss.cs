// Stand-in for Core GameKit's PoolBoss: spawn reuses an inactive instance of the prefab (or makes one), despawn deactivates it.
using System.Collections.Generic;
using UnityEngine;

public class PoolBoss : MonoBehaviour
{
    // The pool lives on the PoolBoss object, so it goes with its scene.
    readonly Dictionary<Transform, List<Transform>> pools = new Dictionary<Transform, List<Transform>>();
    readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

    /// <summary>The scene's PoolBoss; one is made when the scene has none.</summary>
    public static PoolBoss Instance
    {
        get
        {
            PoolBoss boss = FindObjectOfType<PoolBoss>();
            return boss != null ? boss : new GameObject("PoolBoss").AddComponent<PoolBoss>();
        }
    }

    /// <summary>Spawns under the PoolBoss object.</summary>
    public static Transform SpawnInPool(Transform transToSpawn, Vector3 position, Quaternion rotation)
    {
        PoolBoss boss = Instance;
        return boss.Take(transToSpawn, position, rotation, boss.transform);
    }

    public static Transform Spawn(Transform transToSpawn, Vector3 position, Quaternion rotation, Transform parentTransform)
    {
        return Instance.Take(transToSpawn, position, rotation, parentTransform);
    }

    public static void Despawn(Transform transToDespawn)
    {
        if (transToDespawn == null) return;
        transToDespawn.gameObject.SetActive(false);
        PoolBoss boss = Instance;
        Transform prefab;
        if (!boss.prefabOf.TryGetValue(transToDespawn, out prefab))
        {
            Debug.LogWarning("PoolBoss: " + transToDespawn.name + " was not spawned by the pool; deactivated only");
            return;
        }
        transToDespawn.SetParent(boss.transform, true);
        List<Transform> pool = boss.pools[prefab];
        if (!pool.Contains(transToDespawn)) pool.Add(transToDespawn);
    }

    Transform Take(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        List<Transform> pool;
        // Any prefab gets a pool made on its first spawn, whereas Core GameKit's PoolBoss spawns
        // only prefabs set up in its pool list.
        if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new List<Transform>();
        pool.RemoveAll(t => t == null);
        Transform item;
        if (pool.Count > 0)
        {
            item = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            item.position = position;
            item.rotation = rotation;
        }
        else
        {
            item = Instantiate(prefab.gameObject, position, rotation).transform;
            item.name = prefab.name;
            prefabOf[item] = prefab;
        }
        item.SetParent(parent, true);
        item.gameObject.SetActive(true);
        return item;
    }
}
