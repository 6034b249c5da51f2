using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of UI cells copied from one template. A refresh calls Reset, then GetObject and MoveNext
/// once for each cell it fills, then UnifyRest for the cells it did not use.
/// </summary>
public class ListContainer<T> where T : MonoBehaviour
{
    // The cells made so far; the first UsingCount of them are in use.
    public List<T> list = new List<T>();

    private T _prefab;
    private Transform _parent;
    private bool _keepFirst;
    private int _index;

    /// <param name="prefab">The template; it is the first cell unless hidePrefab is set.</param>
    /// <param name="keepFirst">Clear leaves the template alive.</param>
    /// <param name="containerTrans">Parent of the copies; the template's parent when null.</param>
    /// <param name="hidePrefab">The template is hidden and only copied.</param>
    public ListContainer(T prefab, bool keepFirst = false, Transform containerTrans = null, bool hidePrefab = false)
    {
        _prefab = prefab;
        _keepFirst = keepFirst || hidePrefab;
        _parent = containerTrans != null ? containerTrans : prefab.transform.parent;
        if (hidePrefab)
            prefab.gameObject.SetActive(false);
        else
            list.Add(prefab);
    }

    public int UsingCount
    {
        get { return _index; }
    }

    public void Reset()
    {
        _index = 0;
    }

    /// <summary>
    /// The cell at the current position, made from the template when the pool has none left. It is
    /// active; MoveNext marks it used.
    /// </summary>
    public T GetObject()
    {
        if (_index >= list.Count)
        {
            list.Add(UnityEngine.Object.Instantiate(_prefab, _parent));
        }
        T obj = list[_index];
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void MoveNext()
    {
        _index++;
    }

    /// <summary>
    /// Each cell past the used ones goes to handler; without one it is hidden.
    /// </summary>
    public void UnifyRest(Action<MonoBehaviour> handler = null)
    {
        for (int i = _index; i < list.Count; i++)
        {
            if (handler != null)
                handler(list[i]);
            else
                list[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Searches every cell of the pool, used or not.
    /// </summary>
    public T Find(Predicate<T> match)
    {
        return list.Find(match);
    }

    /// <summary>
    /// Hides a used cell and moves it behind the used ones, so the cells after it move up.
    /// </summary>
    public void FreeObject(T obj)
    {
        int i = list.IndexOf(obj);
        if (i < 0 || i >= _index)
            return;
        list.RemoveAt(i);
        list.Add(obj);
        _index--;
        obj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys every cell (the template too unless keepFirst was set) and empties the pool.
    /// </summary>
    public void Clear()
    {
        foreach (T cell in list)
        {
            if (cell != _prefab || !_keepFirst)
                UnityEngine.Object.Destroy(cell.gameObject);
        }
        list.Clear();
        _index = 0;
    }
}
