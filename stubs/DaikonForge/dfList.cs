// Stand-in for Daikon Forge's pooled list dfList<T>: see README.md.
using System;
using System.Reflection;

/// <summary>A list over a reusable array: Items is that array, its first Count slots in use.</summary>
public class dfList<T>
{
    T[] items;
    int count;

    public dfList() : this(16) { }
    public dfList(int capacity) { items = new T[Math.Max(capacity, 0)]; }

    /// <summary>A list to fill and reuse. Nothing hands lists back to a pool, so each is new.</summary>
    public static dfList<T> Obtain() { return new dfList<T>(); }

    public int Count { get { return count; } }

    /// <summary>The backing array itself (callers copy its first Count items in one block).</summary>
    public T[] Items { get { return items; } }

    public T this[int index]
    {
        get
        {
            if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index));
            return items[index];
        }
    }

    public void EnsureCapacity(int capacity)
    {
        if (items.Length >= capacity) return;
        Array.Resize(ref items, Math.Max(capacity, items.Length * 2));
    }

    public void Add(T item)
    {
        EnsureCapacity(count + 1);
        items[count++] = item;
    }

    public void Clear()
    {
        Array.Clear(items, 0, count);
        count = 0;
    }

    public dfList<T> Clone()
    {
        dfList<T> copy = new dfList<T>(count);
        Array.Copy(items, copy.items, count);
        copy.count = count;
        return copy;
    }

    /// <summary>Hands each item back to its own pool: a public Release() (the game's pooled objects),
    /// else Dispose(). The list itself keeps its items until Clear.</summary>
    public void ReleaseItems()
    {
        for (int i = 0; i < count; i++)
        {
            object item = items[i];
            if (item == null) continue;
            MethodInfo release = FindRelease(item.GetType());
            if (release != null) release.Invoke(item, BindingFlags.DoNotWrapExceptions, null, null, null);
            else if (item is IDisposable disposable) disposable.Dispose();
        }
    }

    static MethodInfo FindRelease(Type type)
    {
        MethodInfo release = type.GetMethod("Release", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
        if (release != null) return release;
        foreach (Type face in type.GetInterfaces())
        {
            release = face.GetMethod("Release", Type.EmptyTypes);
            if (release != null) return release;
        }
        return null;
    }
}
