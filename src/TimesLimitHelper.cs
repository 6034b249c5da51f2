using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named daily limits: how many times a thing may be done a day. The count of the day is kept in
/// PlayerPrefs as "yyyyMMdd|count" and starts again at 0 the next day.
/// </summary>
public class TimesLimitHelper : Singleton<TimesLimitHelper>
{
    private Dictionary<string, int> _max = new Dictionary<string, int>();

    private static string Key(string name)
    {
        return "times_" + name;
    }

    public void SetMax(string name, int max)
    {
        _max[name] = max;
    }

    private int Used(string name)
    {
        string[] saved = PlayerPrefs.GetString(Key(name)).Split('|');
        int count;
        if (saved.Length == 2 && saved[0] == DateTime.Now.ToString("yyyyMMdd") && int.TryParse(saved[1], out count))
            return count;
        return 0;
    }

    public bool HasTime(string name)
    {
        int max;
        return _max.TryGetValue(name, out max) && Used(name) < max;
    }

    public void Use(string name)
    {
        PlayerPrefs.SetString(Key(name), DateTime.Now.ToString("yyyyMMdd") + "|" + (Used(name) + 1));
    }
}
