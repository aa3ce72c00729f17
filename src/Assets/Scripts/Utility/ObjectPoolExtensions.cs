// Object pool for the lists the screens and the level builder refill: recycled instances are kept per prefab and handed out again.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    // recycled (inactive) instances, per prefab
    static Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>();
    // live instances handed out by Spawn, with the prefab they came from
    static Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

    public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component
    {
        List<GameObject> list = GetPool(prefab.gameObject);
        list.RemoveAll(obj => obj == null);
        while (list.Count < initialPoolSize)
        {
            T obj = Object.Instantiate(prefab);
            obj.gameObject.SetActive(false);
            list.Add(obj.gameObject);
        }
    }

    public static T Spawn<T>(this T prefab) where T : Component
    {
        List<GameObject> list = GetPool(prefab.gameObject);
        T obj = null;
        while (obj == null && list.Count > 0)
        {
            GameObject go = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            if (go != null)
                obj = go.GetComponent<T>();
        }
        if (obj == null)
            obj = Object.Instantiate(prefab);

        spawned[obj.gameObject] = prefab.gameObject;
        obj.gameObject.SetActive(true);
        return obj;
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        GameObject prefab;
        if (spawned.TryGetValue(obj.gameObject, out prefab))
        {
            spawned.Remove(obj.gameObject);
            obj.gameObject.SetActive(false);
            if (prefab != null)
            {
                GetPool(prefab).Add(obj.gameObject);
                return;
            }
        }
        Object.Destroy(obj.gameObject);
    }

    static List<GameObject> GetPool(GameObject prefab)
    {
        List<GameObject> list;
        if (!pooled.TryGetValue(prefab, out list))
        {
            // prefabs of an unloaded scene are gone: drop their pools
            foreach (GameObject key in new List<GameObject>(pooled.Keys))
                if (key == null)
                    pooled.Remove(key);
            list = new List<GameObject>();
            pooled[prefab] = list;
        }
        return list;
    }
}
