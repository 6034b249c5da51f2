using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named cooldowns (lengths in ticks). The time each one was last started is kept in PlayerPrefs,
/// so a restart does not end it.
/// </summary>
public class CooldownHelper : Singleton<CooldownHelper>
{
    private Dictionary<string, long> _cooldowns = new Dictionary<string, long>();

    private static string Key(string name)
    {
        return "cooldown_" + name;
    }

    public void SetCooldown(string name, long ticks)
    {
        _cooldowns[name] = ticks;
    }

    /// <summary>
    /// Starts the cooldown of name now.
    /// </summary>
    public void ResetCooldown(string name)
    {
        PlayerPrefs.SetString(Key(name), DateTime.Now.Ticks.ToString());
    }

    public bool InCooldown(string name)
    {
        long length, start;
        if (!_cooldowns.TryGetValue(name, out length) || !long.TryParse(PlayerPrefs.GetString(Key(name)), out start))
            return false;
        return DateTime.Now.Ticks - start < length;
    }
}
