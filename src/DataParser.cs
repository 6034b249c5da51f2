/*
 * Static helpers that turn loosely typed server data (JSON tokens, boxed values, strings) into
 * typed values and display text. DeserializeObject, ToObject and Parse2List catch conversion
 * errors and return a default or partial result instead of throwing. ParseDateTime also backs
 * DateTimeConverter when JSON dates are read. ParseReward flattens a reward dictionary into
 * alternating name and amount entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

public class DataParser
{
    public static string ObjectToJson(object obj)
    {
		// Default settings with indented output; no custom converters are registered here.
		JsonSerializerSettings jsonSetting = new Newtonsoft.Json.JsonSerializerSettings();
		return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, jsonSetting);
	}

	public static T DeserializeObject<T>(string str)
	{
		// Any parse failure, including malformed JSON, yields default(T), which is null for
		// reference types, so callers must check the result.
		try
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(str);
		}
		catch
		{
			return default(T);
		}
	}

    public static T ToObject<T>(object data)
    {
        try
        {
            T item = default(T);
            // Values already of type T pass through, Newtonsoft JToken values are converted with
            // ToObject<T>, and any other non-null type is logged and gives default(T). A null
            // input returns default(T) without a log.
            if (data is T)
            {
                item = (T)data;
            }
            else if (data is Newtonsoft.Json.Linq.JToken)
            {
                Newtonsoft.Json.Linq.JToken jt = (Newtonsoft.Json.Linq.JToken)data;
                item = jt.ToObject<T>();
            }
            else if (data != null)
            {
                Debug.LogError(string.Format("type:{0} value:{1}", data.GetType(), data));
            }

            return item;
        }
        catch (Exception)
        {
            return default(T);
        }
    }

    public static DateTime ParseDateTime(object data)
    {
        if (data == null)
        {
            return new DateTime();
        }
        if (data is DateTime)
        {
            return (DateTime)data;
        }
        // A boxed long is Unix seconds from EPOCH, e.g. 86400 gives one day after EPOCH; a boxed
        // int does not match and falls through to the default DateTime.
        if (data is long)
        {
            DateTime dt = DateTimeConverter.EPOCH;
            return dt.AddSeconds(((long)data));
        }
        if (data is string)
        {
            // DateTime.Parse uses the current culture and throws on an unparseable string; nothing
            // here catches it.
            return DateTime.Parse((string)data);
        }

        return new DateTime();
    }

    public static string GetLeftTime(TimeSpan ts)
    {
        string strLeftTime = string.Empty;

        // remove seconds precision
        int ts_total_seconds = (int)ts.TotalSeconds;
        ts = new TimeSpan(0, 0, ts_total_seconds);

        // Only two units are shown: days and hours when a day or more remains, hours and minutes
        // when an hour or more remains, else minutes plus one, so 45m 30s shows 46 and zero shows
        // 1.
        if (ts.Days > 0)
        {
            // 天数 + 小时数
            strLeftTime = Localization.Format("day-hour", ts.Days, ts.Hours);
        }
        else if (ts.Hours > 0)
        {
            // 小时数 + 分钟
            strLeftTime = Localization.Format("hour-minute", ts.Hours, ts.Minutes);
        }
        else
        {
            // 剩余不足1小时
            strLeftTime = Localization.Format("minutes", ts.Minutes + 1);
        }

        return strLeftTime;
    }

    /// <summary>
    /// Parse quest reward data with type:json to type:array
    /// </summary>
    /// <param name="data"></param>
	public static List<object> ParseReward(object data)
	{
		// Each reward becomes a name entry followed by an amount entry, in dictionary order; e.g.
		// {"gold":100,"herochip":{"5":3}} gives ["gold",100,"herochip5",3].
		Dictionary<string, object> aDic = DataParser.ToObject<Dictionary<string, object>>(data);
		List<object> stringA = new List<object>();
		
        foreach (KeyValuePair<string, object> pair in aDic)
        {
            if (pair.Key.Equals("herochip"))
            {
                Dictionary<int, int> cDic = DataParser.ToObject<Dictionary<int, int>>(pair.Value);
                foreach (KeyValuePair<int, int> pp in cDic)
                {
                    stringA.Add(pair.Key + pp.Key);
                    stringA.Add(pp.Value);
                }
            }
            else if (pair.Key.Equals("hero"))
            {
                // A hero reward is named hero plus its id and always counts as 1.
                stringA.Add(pair.Key + Convert.ToInt32(pair.Value));
                stringA.Add(1);
            }
            else if (pair.Key.Equals("items"))
            {
                List<Dictionary<string, int>> itemDic = DataParser.ToObject<List<Dictionary<string, int>>>(pair.Value);
                for (int i = 0; i < itemDic.Count; i++)
                {
                    stringA.Add("item" + itemDic[i]["item"]);
                    // Item entries show their level when one is present, otherwise their count.
                    if (itemDic[i].ContainsKey("level"))
                    {
                        stringA.Add(itemDic[i]["level"]);
                    }
                    else
                    {
                        stringA.Add(itemDic[i]["num"]);
                    }
                }
            }
            else if (pair.Key.Equals("glyphs"))
            {
                List<Dictionary<string, int>> itemDic = DataParser.ToObject<List<Dictionary<string, int>>>(pair.Value);
                for (int i = 0; i < itemDic.Count; i++)
                {
                    string name = "glyphs" + itemDic[i]["glyphs"];
                    int num = itemDic[i]["num"];
                    // Glyphs are expanded into one name/1 pair per unit, so num 3 adds three
                    // identical pairs and num 0 adds none.
                    while (num-- > 0)
                    {
                        stringA.Add(name);
                        stringA.Add(1);
                    }
                }
            }
            else
            {
                stringA.Add(pair.Key);
                stringA.Add(Convert.ToInt32(pair.Value));
            }
        }

		return stringA;
	}

    public static string GetValueRange(int value)
    {
        // Shows plus and minus 20%, truncated and clamped to at least 1: 10 gives "8 - 12", 3
        // gives "2 - 3", and 1 gives "1" because both bounds come out as 1.
        int minValue = (int)(0.8 * value);
        if (minValue < 1) minValue = 1;
        int maxValue = (int)(1.2 * value);
        if (maxValue < 1) maxValue = 1;

        if (minValue == maxValue)
            return minValue.ToString();
        else
            return String.Format("{0} - {1}", minValue, maxValue);
    }

    public static void Parse2List(string data, out List<ObscuredFloat> dataList)
    {
        dataList = new List<ObscuredFloat>();
        // The list is created before any check, so the out parameter is an empty list, not null,
        // for empty input.
        if (string.IsNullOrEmpty(data)) return;

    	try 
    	{
            // Values are separated by '|' and parsed with the invariant culture, so "1.5|2" gives
            // [1.5, 2]; at the first bad entry parsing stops and the values read so far stay in
            // the list.
            string[] strs = data.Split('|');
            for (int i = 0; i < strs.Length; ++i)
            {
                dataList.Add(float.Parse(strs[i], System.Globalization.CultureInfo.InvariantCulture));
            }
    	}
    	catch 
    	{
    	
    	}
   }
}
