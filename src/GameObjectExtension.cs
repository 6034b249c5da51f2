using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers on a GameObject's children.
/// </summary>
public static class GameObjectExtension
{
    /// <summary>
    /// Destroys every child of go except those in keep.
    /// </summary>
    public static void DestroyChildren(this GameObject go, HashSet<GameObject> keep = null)
    {
        Transform parent = go.transform;
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            if (keep == null || !keep.Contains(child))
                Object.Destroy(child);
        }
    }

    public static Transform GetChild(this GameObject go, int index)
    {
        return go.transform.GetChild(index);
    }
}
