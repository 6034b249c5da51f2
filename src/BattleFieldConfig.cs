using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Battlefield layout by battle type (battlefieldconfig: id is a TypeID name, value the distance
/// of each hero from the centre).
/// </summary>
public class BattleFieldConfig : Singleton<BattleFieldConfig>
{
    public enum TypeID
    {
        battle_1v1,
        battle_2v2,
    }

    private Dictionary<string, float> distances;

    public static void OnConfigUpdated(string key)
    {
        if (key == "battlefieldconfig")
        {
            Instance.distances = null;
        }
    }

    public float GetHeroDistance(TypeID type)
    {
        if (distances == null)
        {
            distances = new Dictionary<string, float>();
            foreach (GameConf row in CSV.ToClassArray<GameConf>(Singleton<ConfigManager>.Instance.GetConfig("battlefieldconfig")))
            {
                distances[row.id] = float.Parse(row.value, CultureInfo.InvariantCulture);
            }
        }
        return distances[type.ToString()];
    }
}
