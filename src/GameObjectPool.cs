/*
 * Reuses GameObjects by name instead of destroying them. Each name maps to a Pool holding a
 * template object and a LinkedList of inactive instances. Instantiate either clones the template,
 * loaded from Resources when given a path, or reactivates the latest recycled instance; Recycle
 * deactivates an object and files it under its own name. The name is the only link between the
 * two, so renaming a pooled object sends it to a different pool.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectPool
{
    public static bool IsLoaded(string name)
    {
        return dict.ContainsKey(name);
    }

    public static T Instantiate<T>(string name, Transform parent = null, Vector3 localPosition = default(Vector3)) where T : MonoBehaviour
    {
        var go = Instantiate(name, parent, localPosition);
        return go.GetComponent<T>();
    }

    public static T Instantiate<T>(GameObject gameObject, Transform parent = null, Vector3 localPosition = default(Vector3)) where T : MonoBehaviour
    {
        var go = Instantiate(gameObject, parent, localPosition);
        return go.GetComponent<T>();
    }

    public static GameObject Instantiate(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        if (!dict.ContainsKey(name))
            dict[name] = new Pool(Resources.Load<GameObject>(name), name);
        var pool = dict[name];
        return GameObjectFromPool(pool, parent, localPosition);
    }

    public static GameObject Instantiate(GameObject gameObject, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        var key = gameObject.name;
        if (!dict.ContainsKey(key))
            dict[key] = new Pool(gameObject, key);
        var pool = dict[key];
        return GameObjectFromPool(pool, parent, localPosition);
    }

    private static GameObject GameObjectFromPool(Pool pool, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        GameObject go;
        if (pool.list.Count == 0)
        {
            var pos = pool.gameObject.transform.position;
            // The template's position is moved only for the duration of the clone and put back
            // afterwards, so the template itself ends unchanged.
            if (parent)
                pool.gameObject.transform.position = parent.transform.position + localPosition;
            go = GameObject.Instantiate(pool.gameObject);
            // Unity appends "(Clone)" to copies; restoring the key as the name lets Recycle find
            // this same pool.
            go.name = pool.key;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.SetActive(true);
            pool.gameObject.transform.position = pos;
        }
        else
        {
            // Last in, first out: the most recently recycled instance is reused.
            go = pool.list.Last.Value;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.SetActive(true);
            pool.list.RemoveLast();
        }
        return go;
    }

    public static void Recycle(GameObject go)
    {
        var key = go.name;
        if (!dict.ContainsKey(key))
            dict[key] = new Pool(go, key);
        var pool = dict[key];
        // Contains walks the list, so recycling the same object twice is a no-op, at linear cost.
        var has = pool.list.Contains(go);
        if (!has)
        {
            go.SetActive(false);
            pool.list.AddLast(go);
        }
    }

    public static void RecycleChildren(GameObject go)
    {
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Recycle(go.transform.GetChild(i).gameObject);
        }
    }

    public static void ReleaseAll()
    {
        foreach (var key in dict.Keys)
        {
            var pool = dict[key];
            // Objects left in the pools are only dropped from the lists here, not destroyed.
            pool.list.Clear();
        }
        dict.Clear();
    }

    private static readonly Dictionary<string, Pool> dict = new Dictionary<string, Pool>();
}

public class Pool
{
    public GameObject gameObject;
    public string key;
    public LinkedList<GameObject> list = new LinkedList<GameObject>();
    public Pool(GameObject gameObject, string key)
    {
        this.gameObject = gameObject;
        this.key = key;
    }
}
