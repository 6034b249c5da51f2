// Stand-in for NGUI's layout and helpers (UIScrollView, UIGrid, UICamera, NGUITools, BetterList): see README.md.
// Nothing is dragged: a scroll view moves only when told to, within the size of its content.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>A view over content (its child widgets) larger than its panel; it remembers where it started.</summary>
public class UIScrollView : MonoBehaviour
{
    Vector3 mStart;
    bool mStartSet;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    void Awake() { StartPosition(); }

    Vector3 StartPosition()
    {
        if (!mStartSet)
        {
            mStart = transform.localPosition;
            mStartSet = true;
        }
        return mStart;
    }

    /// <summary>How far the content reaches past the view, right (x) and down (y).</summary>
    Vector2 Overflow()
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
            foreach (Vector3 corner in w.WorldCorners())
            {
                Vector3 p = transform.InverseTransformPoint(corner);
                min = any ? new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), 0f) : p;
                max = any ? new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), 0f) : p;
                any = true;
            }
        UIPanel view = panel;
        Vector2 size = view != null ? new Vector2(view.width, view.height) : new Vector2(Screen.width, Screen.height);
        return new Vector2(Mathf.Max(0f, max.x - min.x - size.x), Mathf.Max(0f, max.y - min.y - size.y));
    }

    /// <summary>Scrolls back to the start of the content.</summary>
    public void ResetPosition() { transform.localPosition = StartPosition(); }

    /// <summary>Scrolls to a point of the content: 0 its start, 1 its end (right, bottom).</summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        Vector2 over = Overflow();
        Vector3 start = StartPosition();
        transform.localPosition = new Vector3(start.x - Mathf.Clamp01(x) * over.x, start.y + Mathf.Clamp01(y) * over.y, start.z);
    }

    /// <summary>Moves the content back inside the view if it was scrolled past an end; true if it moved.</summary>
    public bool RestrictWithinBounds(bool instant)
    {
        Vector2 over = Overflow();
        Vector3 start = StartPosition(), p = transform.localPosition;
        Vector3 q = new Vector3(Mathf.Clamp(p.x, start.x - over.x, start.x), Mathf.Clamp(p.y, start.y, start.y + over.y), p.z);
        if (q == p) return false;
        transform.localPosition = q;
        return true;
    }
}

/// <summary>Lays out its active children in cells, in their order or onCustomSort's.</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    /// <summary>Cells a line holds; 0 for one line.</summary>
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    [NonSerialized] public Comparison<Transform> onCustomSort;

    void Start() { Reposition(); }

    /// <summary>The active children, in the order they are laid out.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf) list.Add(child);
        if (onCustomSort != null) list = list.OrderBy(t => t, Comparer<Transform>.Create(onCustomSort)).ToList();
        return list;
    }

    /// <summary>Puts each active child in its cell: along the line from the grid's origin, lines going down (or right).</summary>
    public void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            Vector3 p = list[i].localPosition;
            list[i].localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(along * cellWidth, -line * cellHeight, p.z)
                : new Vector3(line * cellWidth, -along * cellHeight, p.z);
        }
    }
}

/// <summary>NGUI's input camera: where the last touch was.</summary>
public class UICamera : MonoBehaviour
{
    public static Vector3 lastWorldPosition = Vector3.zero;
}

public static class NGUITools
{
    /// <summary>Puts every object below t (not t itself) in the layer.</summary>
    public static void SetChildLayer(Transform t, int layer)
    {
        foreach (Transform child in t)
        {
            child.gameObject.layer = layer;
            SetChildLayer(child, layer);
        }
    }
}

/// <summary>NGUI's growable array: a buffer and the count in use.</summary>
public class BetterList<T>
{
    public T[] buffer = new T[0];
    public int size;

    public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, buffer.Length * 2));
        buffer[size++] = item;
    }

    public T Pop()
    {
        if (size == 0) return default(T);
        T item = buffer[--size];
        buffer[size] = default(T);
        return item;
    }
}
