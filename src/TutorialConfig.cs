using System.Collections.Generic;

/// <summary>
/// Tutorial settings (tutorialconfig: id is the tutorial id, value a JSON object of its settings).
/// </summary>
public class TutorialConfig : Singleton<TutorialConfig>
{
    private Dictionary<int, KeyValueDic> settings;

    public static void OnConfigUpdated(string key)
    {
        if (key == "tutorialconfig")
        {
            Instance.settings = null;
        }
    }

    /// <summary>default(T) for a tutorial or key the table lacks.</summary>
    public T GetConfig<T>(int tutorialID, string key)
    {
        if (settings == null)
        {
            settings = new Dictionary<int, KeyValueDic>();
            foreach (GameConf row in CSV.ToClassArray<GameConf>(Singleton<ConfigManager>.Instance.GetConfig("tutorialconfig")))
            {
                settings[int.Parse(row.id)] = KeyValueDic.CreateFromJson(row.value);
            }
        }
        KeyValueDic dic;
        return settings.TryGetValue(tutorialID, out dic) ? dic.GetValue<T>(key) : default(T);
    }
}
