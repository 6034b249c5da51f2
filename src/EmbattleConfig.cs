using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The embattle levels (embattleconfig) and stages (embattlestageconfig), and the text form of a
/// formation.
/// </summary>
public class EmbattleConfig : Singleton<EmbattleConfig>
{
    /// <summary>Where troops may be placed when a level gives no ranges: 3 wide, 3 high.</summary>
    public static List<List<double>> DefaultRangeList = new List<List<double>> { new List<double> { 0, 3, -1.5, 1.5 } };

    private Dictionary<int, LevelData> levels;
    private Dictionary<int, LevelStageData> stages;

    public static void OnConfigUpdated(string key)
    {
        if (key == "embattleconfig")
        {
            Instance.levels = null;
        }
        else if (key == "embattlestageconfig")
        {
            Instance.stages = null;
        }
    }

    /// <summary>
    /// Reads a formation: groups of "id,count," followed by count pairs. A troop's pairs are the
    /// x,y of each unit; a hero's one pair is its level and skill level. E.g.
    /// "1001,1,30,18,3,2,-7.0,0.7,-7.1,0.3" is hero 1001 at level 30 with skill 18, and two of
    /// troop 3.
    /// </summary>
    public static LevelData ParseLevelData(string text)
    {
        LevelData level = new LevelData();
        string[] parts = text.Split(',');
        int i = 0;
        while (i + 1 < parts.Length)
        {
            int id = int.Parse(parts[i]);
            int count = int.Parse(parts[i + 1]);
            i += 2;
            for (int n = 0; n < count; n++, i += 2)
            {
                float a = float.Parse(parts[i], CultureInfo.InvariantCulture);
                float b = float.Parse(parts[i + 1], CultureInfo.InvariantCulture);
                if (EnetityInfo.IsHero(id))
                {
                    level.heroInfo = new HeroInfo(id, (int)a, (int)b);
                }
                else
                {
                    TroopData troop = new TroopData();
                    troop.id = (byte)id;
                    troop.x = a;
                    troop.y = b;
                    level.levelData.Add(troop);
                }
            }
        }
        return level;
    }

    /// <summary>null for a level id the table lacks.</summary>
    public LevelData GetLevelData(int levelID)
    {
        if (levels == null)
        {
            levels = new Dictionary<int, LevelData>();
            foreach (EmbattleLevelConfig row in CSV.ToClassArray<EmbattleLevelConfig>(Singleton<ConfigManager>.Instance.GetConfig("embattleconfig")))
            {
                LevelData level = ParseLevelData(row.data);
                level.money = row.money;
                level.population = row.population;
                level.reward = Grid.ParseItems(row.reward);
                level.range_list = string.IsNullOrEmpty(row.range) ? DefaultRangeList : DataParser.DeserializeObject<List<List<double>>>(row.range);
                levels[row.id] = level;
            }
        }
        LevelData data;
        return levels.TryGetValue(levelID, out data) ? data : null;
    }

    /// <summary>null for a stage id the table lacks.</summary>
    public LevelStageData GetStageData(int stageID)
    {
        LevelStageData data;
        return GetStageDic().TryGetValue(stageID, out data) ? data : null;
    }

    public Dictionary<int, LevelStageData> GetStageDic()
    {
        if (stages == null)
        {
            stages = new Dictionary<int, LevelStageData>();
            foreach (LevelStageData stage in CSV.ToClassArray<LevelStageData>(Singleton<ConfigManager>.Instance.GetConfig("embattlestageconfig")))
            {
                stages[stage.id] = stage;
            }
        }
        return stages;
    }
}
