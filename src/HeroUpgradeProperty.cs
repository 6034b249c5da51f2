using System.Collections.Generic;

/// <summary>
/// Hero stats by level: the troopconfig row is level 1, and each level above adds the hero's row
/// of hero_upgrade_property (same columns as troopconfig; only hp and damage are read).
/// </summary>
public class HeroUpgradeProperty : Singleton<HeroUpgradeProperty>
{
    private Dictionary<int, EnetityRawInfo> growth;

    public static void OnConfigUpdated(string key)
    {
        if (key == "hero_upgrade_property")
        {
            Instance.growth = null;
        }
    }

    /// <summary>A pooled entry the caller releases; null for an id that troopconfig lacks.</summary>
    public EnetityInfo GetHeroEnetityWithLV(int id, int lv)
    {
        EnetityInfo baseInfo = Grid.GetEnetityInfoByID(id);
        if (baseInfo == null)
        {
            return null;
        }
        EnetityInfo info = baseInfo.Clone();
        EnetityRawInfo step;
        if (lv > 1 && Growth().TryGetValue(id, out step))
        {
            info.hp += step.hp * (lv - 1);
            info.damage1 += step.damage1 * (lv - 1);
            info.damage2 += step.damage2 * (lv - 1);
        }
        return info;
    }

    private Dictionary<int, EnetityRawInfo> Growth()
    {
        if (growth == null)
        {
            growth = new Dictionary<int, EnetityRawInfo>();
            foreach (EnetityRawInfo row in CSV.ToClassArray<EnetityRawInfo>(Singleton<ConfigManager>.Instance.GetConfig("hero_upgrade_property")))
            {
                growth[row.id] = row;
            }
        }
        return growth;
    }
}
