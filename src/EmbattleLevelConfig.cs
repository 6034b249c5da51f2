/// <summary>
/// One row of embattleconfig: a level id (stage * 100 + index), its enemy formation in the text
/// form of EmbattleConfig.ParseLevelData, the player's money and population, the reward
/// ("item|num#...") and the placement ranges (JSON list of [left, right, down, up]).
/// </summary>
public class EmbattleLevelConfig
{
    public int id;
    public string data;
    public int money;
    public int population;
    public string reward;
    public string range;
}
