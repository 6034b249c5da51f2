using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps loaded textures by path with a priority; a screen that closes releases what ranks below
/// a threshold, so the art it no longer shows can be unloaded. A ResourceType value is both a kind
/// of resource and its default priority.
/// </summary>
public class ResourceCacheManager : Singleton<ResourceCacheManager>
{
    class Entry
    {
        public Texture2D texture;
        public int priority;
    }

    Dictionary<string, Entry> cache = new Dictionary<string, Entry>();

    public bool IsCached(string path)
    {
        return cache.ContainsKey(path);
    }

    /// <summary>
    /// Loads path from Resources (without its file extension) into the cache and then calls
    /// onLoaded with whether a texture was found and the path. A negative priority takes the type's.
    /// </summary>
    public void CacheResAsync(string path, int type, Action<bool, string> onLoaded, int priority = -1)
    {
        Entry entry;
        if (!cache.TryGetValue(path, out entry))
        {
            string file = path;
            int dot = file.LastIndexOf('.');
            if (dot > file.LastIndexOf('/'))
                file = file.Substring(0, dot);
            Texture2D texture = Resources.Load<Texture2D>(file);
            if (texture != null)
            {
                entry = new Entry { texture = texture, priority = priority < 0 ? type : priority };
                cache[path] = entry;
            }
        }
        if (onLoaded != null)
            onLoaded(entry != null, path);
    }

    /// <summary>
    /// The cached texture of path, or null when it is not cached.
    /// </summary>
    public Texture2D Load(string path)
    {
        Entry entry;
        return cache.TryGetValue(path, out entry) ? entry.texture : null;
    }

    public void UpdatePriority(string path, int priority)
    {
        Entry entry;
        if (cache.TryGetValue(path, out entry))
            entry.priority = priority;
    }

    /// <summary>
    /// Drops and unloads every texture whose priority is below priority.
    /// </summary>
    public void ReleaseCachedLowerPriority(int priority)
    {
        List<string> released = new List<string>();
        foreach (KeyValuePair<string, Entry> pair in cache)
        {
            if (pair.Value.priority < priority)
                released.Add(pair.Key);
        }
        foreach (string path in released)
        {
            Resources.UnloadAsset(cache[path].texture);
            cache.Remove(path);
        }
    }
}
