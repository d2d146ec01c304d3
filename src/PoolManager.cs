/*
 * Shares one ObjectPool per prefab name across the game and creates a 16-copy pool on the first
 * request.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager {

    static Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();

    public static ObjectPool GetPool(GameObject obj)
    {
        // Keyed by name, so different prefabs with the same name share one pool.
        string name = obj.name;

        if(!pools.ContainsKey(name))
        {
            var pool = new ObjectPool(16, obj);
            pools.Add(name, pool);
        }

        return pools[name];
    }
}
