/*
 * Reuses game objects per prefab. Recycle switches an object off, unparents it and pushes it onto
 * its prefab's stack, and Spawn pops from that stack before instantiating anew. Spawn places the
 * object before switching it on, so OnEnable already sees the new position.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
    static readonly Dictionary<GameObject, Stack<GameObject>> _pools = new Dictionary<GameObject, Stack<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> _prefabs = new Dictionary<GameObject, GameObject>();

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (_pools.TryGetValue(prefab, out Stack<GameObject> pool))
        {
            // Entries that were destroyed while pooled test false and are skipped.
            while (!obj && pool.Count > 0)
            {
                obj = pool.Pop();
            }
        }
        if (!obj)
        {
            obj = Object.Instantiate(prefab);
            _prefabs[obj] = prefab;
        }
        obj.transform.position = position;
        obj.SetActive(true);
        return obj;
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return Spawn(prefab, position, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab)
    {
        return Spawn(prefab, prefab.transform.position, Quaternion.identity);
    }

    public static void Recycle(this GameObject obj)
    {
        obj.SetActive(false);
        obj.transform.SetParent(null);
        // Only objects made by Spawn have a prefab entry; any other object throws
        // KeyNotFoundException here.
        GameObject prefab = _prefabs[obj];
        if (!_pools.ContainsKey(prefab))
        {
            _pools[prefab] = new Stack<GameObject>();
        }
        _pools[prefab].Push(obj);
    }
}
