/*
 * Keeps a remotely supplied JSON config in PlayerPrefs and answers feature questions from it.
 * ParseJson deserializes the JSON into a string-keyed dictionary, stores the raw text in
 * configJson and copies selected keys into their own PlayerPrefs entries. GetString, GetInt,
 * GetFloat and the flag properties instead deserialize configJson again on every read. Several
 * flags treat "0" as off and a value equal to BuildSettings.instance.BundleVersion as off for that
 * build only, so one config can switch a feature off for a single app version.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class BraneVioConfig
{
    public static void ParseJson(string json)
    {
        // content stays null when Json.NET throws, which sends control to the else branch below.
        Dictionary<string, object> content = null;
        try
        {
            content = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
        catch (System.Exception e)
        {
            Debug.Log("ParseJson Failed! " + e);
        }
        if (content != null)
        {
            // The raw text is stored only after a successful parse, so a bad payload leaves the
            // previous config and every field below as they were; only Multi is recomputed in the
            // fallback.
            configJson = json;

            if(content.ContainsKey("version"))
            {
                NewestVersion = (string)content["version"];
            }

            if (content.ContainsKey("shareurl"))
            {
                ShareURL = (string)content["shareurl"];                    
            }

            if (content.ContainsKey("countrycode"))
            {
                CountryCode = (string)content["countrycode"];
            }

            if (content.ContainsKey("servertime"))
            {
                // Json.NET boxes JSON integers as long inside a Dictionary<string, object>, so the
                // value must be unboxed as long before narrowing to int; unboxing straight to int
                // would throw.
                ServerTime = (int)(long)content["servertime"];
            }

            if (content.ContainsKey("serverdate"))
            {
                ServerDate = (string)content["serverdate"];
            }
                
            if (content.ContainsKey("ad"))
            {
                // The ad value is handed on to Promotion.ShowPromotion instead of being kept in
                // PlayerPrefs.
                Promotion.ShowPromotion((string)content["ad"]);
            }

            if (content.ContainsKey("build"))
            {
                FullBuild  = (string)content["build"];
            }

            if (content.ContainsKey("patch"))
            {
                PatchBuild = (string)content["patch"];
            }

            if (content.ContainsKey("multi"))
            {
                var multi = (string)content["multi"];
                // Example with BundleVersion "1.4": "0" or "1.4" turns Multi off, while "1.3"
                // keeps it on; an absent key turns it on.
                Multi = multi != "0" && multi != BuildSettings.instance.BundleVersion;
            }
            else
            {
                Multi = true;
            }
        }
        else
        {
            // With no parsable config, Multi is on only for the elvivia, appstore and googleplay
            // channels.
            string channel = BuildSettings.instance.Channel;
            Multi = channel == "elvivia" || channel == "appstore" || channel == "googleplay";
        }
    }

    public static string configJson
    {
        get
        {
            return PlayerPrefs.GetString("BraneVioConfig", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("BraneVioConfig", value);
        }
    }

    public static string GetString(string key, string defaultValue = "")
    {
        Dictionary<string, object> content = null;
        try
        {
            // Re-parses the stored JSON on each call, so GetInt, GetFloat and every flag property
            // pay a full deserialization per read.
            content = JsonConvert.DeserializeObject<Dictionary<string, object>>(configJson);
        }
        catch (System.Exception e)
        {
            Debug.Log("ParseJson Failed! " + e);
        }

        if (content != null && content.ContainsKey(key))
        {
            // A present key whose value is not a JSON string yields null here, not defaultValue.
            return content[key] as string;
        }
        return defaultValue;
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        // The default travels through the same text path: with the key missing, GetInt("k", 5)
        // gets "5" and parses back to 5, while a present non-numeric value parses to 0.
        var value = GetString(key, defaultValue.ToString());
        int intValue;
        int.TryParse(value, out intValue);
        return intValue;
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        // The default is formatted with the invariant culture so it parses back by the same rules,
        // e.g. 1.5 stays "1.5" even where the device uses a comma decimal separator.
        var value = GetString(key, defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        float floatValue;
        // A failed parse returns 0; parsing uses the invariant culture.
        float.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out floatValue);
        return floatValue;
    }

    public static string NewestVersion
    {
        get
        {
            return PlayerPrefs.GetString("NewestVersion", "0.0");
        }
        set
        {
            PlayerPrefs.SetString("NewestVersion", value);
        }
    }

    public static string PatchBuild
    {
        get
        {
            return PlayerPrefs.GetString("PatchBuild", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("PatchBuild", value);
        }
    }

    public static string FullBuild
    {
        get
        {
            return PlayerPrefs.GetString("FullBuild", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("FullBuild", value);
        }
    }

    public static string ShareURL
    {
        get
        {
            return PlayerPrefs.GetString("ShareURL", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("ShareURL", value);
        }
    }

    public static string CountryCode
    {
        get
        {
            return PlayerPrefs.GetString("CountryCode", "unknow");
        }
        set
        {
            // The placeholder "unknow" is never written, so a known code already stored survives a
            // config that reports none.
            if (value != "unknow")
            {
                PlayerPrefs.SetString("CountryCode", value);
            }
        }
    }

    public static int ServerTime
    {
        get
        {
            return PlayerPrefs.GetInt("ServerTime", 0);
        }
        set
        {
            PlayerPrefs.SetInt("ServerTime", value);
        }
    }
        
    public static string ServerDate
    {
        get
        {
            return PlayerPrefs.GetString("ServerDate", "01/01/0001 00:00:00");
        }
        set
        {
            PlayerPrefs.SetString("ServerDate", value);
        }
    }

    public static bool Multi
    {
        get
        {
            // Reads true until ParseJson has stored a value; the setter is private, so only
            // ParseJson changes it.
            return PlayerPrefs.GetInt("multi", 1) == 1;
        }
        private set
        {
            PlayerPrefs.SetInt("multi", value ? 1 : 0);
        }
    }

    public static string GameServer
    {
        get
        {
            return PlayerPrefs.GetString("GameServer");
        }
        set
        {
            PlayerPrefs.SetString("GameServer", value);
        }
    }

    public static bool ShowAds
    {
        get
        {
            // Only a match with the current BundleVersion turns ads off; "0" or an absent key
            // leaves them on.
            return GetString("noads", string.Empty) != BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShowOfflineAds
    {
        get
        {
            var noads = GetString("offlineads", string.Empty);
            // Off for "0" or for a value equal to the current BundleVersion, and on when absent;
            // ShowForcedAds, ShowExtraBonus and ShowFreeGold follow the same rule.
            return noads != "0" && noads != BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShowForcedAds
    {
        get
        {
            var forceAds = GetString("forceads", string.Empty);
            return forceAds != "0" && forceAds != BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShowExtraBonus
    {
        get
        {
            var extrabonus = GetString("extrabonus", string.Empty);
            return extrabonus != "0" && extrabonus != BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShowFreeGold
    {
        get
        {
            var freegold = GetString("freegold", string.Empty);
            return freegold != "0" && freegold != BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShowRealname
    {
        get
        {
            var realname = GetString("realname", string.Empty);
            // Opposite sense to the flags above: on only when the value equals the current
            // BundleVersion, so an absent key means off.
            return realname == BuildSettings.instance.BundleVersion;
        }
    }

    public static bool ShareEnable
    {
        get
        {
            var share = GetString("share", "1");
            // On when the key is absent; an empty value, a non-string value (null from GetString)
            // or "0" turns it off.
            return !string.IsNullOrEmpty(share) && !share.Equals("0");
        }
    }

    public static bool WechatShareEnable
    {
        get
        {
            // Stricter than ShareEnable: any value other than exactly "1" is off.
            var wechat = GetString("wechat", "1").Equals("1");
            return wechat;
        }
    }
}
