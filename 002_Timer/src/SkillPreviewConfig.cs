using System.Collections.Generic;

/// <summary>
/// How each active skill is shown in a preview room (skillpreviewconfig: id is the skill id,
/// value a JSON object of the preview's settings).
/// </summary>
public static class SkillPreviewConfig
{
    private static Dictionary<int, KeyValueDic> previews;

    public static void OnConfigUpdated(string key)
    {
        if (key == "skillpreviewconfig")
        {
            previews = null;
        }
    }

    /// <summary>null for a skill the table lacks.</summary>
    public static KeyValueDic GetPreview(int skillID)
    {
        if (previews == null)
        {
            previews = new Dictionary<int, KeyValueDic>();
            foreach (GameConf row in CSV.ToClassArray<GameConf>(Singleton<ConfigManager>.Instance.GetConfig("skillpreviewconfig")))
            {
                previews[int.Parse(row.id)] = KeyValueDic.CreateFromJson(row.value);
            }
        }
        KeyValueDic preview;
        return previews.TryGetValue(skillID, out preview) ? preview : null;
    }
}
