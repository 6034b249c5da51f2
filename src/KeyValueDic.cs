using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Named parameters read from a config cell (a JSON object) or a string dictionary; each value is
/// converted to the type asked for when it is read.
/// </summary>
public class KeyValueDic
{
    private Dictionary<string, object> values;

    private KeyValueDic(Dictionary<string, object> values)
    {
        this.values = values;
    }

    /// <summary>An empty, missing or unreadable text gives an empty set.</summary>
    public static KeyValueDic CreateFromJson(string json)
    {
        Dictionary<string, object> values = string.IsNullOrEmpty(json) ? null : DataParser.DeserializeObject<Dictionary<string, object>>(json);
        return new KeyValueDic(values ?? new Dictionary<string, object>());
    }

    public static KeyValueDic CreateFromDic(Dictionary<string, string> dic)
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        foreach (KeyValuePair<string, string> pair in dic)
        {
            values[pair.Key] = pair.Value;
        }
        return new KeyValueDic(values);
    }

    public bool ContainsKey(string key)
    {
        return values.ContainsKey(key);
    }

    /// <summary>A missing key gives defaultValue; a value that does not convert throws.</summary>
    public T GetValue<T>(string key, T defaultValue = default(T))
    {
        object value;
        if (!values.TryGetValue(key, out value) || value == null)
        {
            return defaultValue;
        }
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>The values in the order they were written.</summary>
    public object[] Values()
    {
        return new List<object>(values.Values).ToArray();
    }
}
