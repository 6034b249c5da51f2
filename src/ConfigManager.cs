using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out config tables as text: the version last received from the server, else the one
/// shipped in Resources/config/NAME.csv.
/// </summary>
public class ConfigManager
{
    private Dictionary<string, string> received = new Dictionary<string, string>();

    /// <summary>Raised with each table's name once its new text is in place.</summary>
    public event Action<string> onConfigUpdating;

    public string GetConfig(string name)
    {
        string text;
        if (received.TryGetValue(name, out text))
        {
            return text;
        }
        TextAsset asset = Resources.Load<TextAsset>("config/" + name);
        return asset != null ? asset.text : null;
    }

    /// <summary>
    /// Takes the tables of a server update (name to table text). All of them are stored before
    /// any listener runs, so a listener that reads another table sees the new one.
    /// </summary>
    public void Update(IDictionary<string, object> configData)
    {
        foreach (KeyValuePair<string, object> pair in configData)
        {
            received[pair.Key] = Convert.ToString(pair.Value);
        }
        if (onConfigUpdating == null)
        {
            return;
        }
        foreach (string name in configData.Keys)
        {
            onConfigUpdating(name);
        }
    }
}
