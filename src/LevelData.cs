using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// An embattle level or a saved formation: the enemy hero and troops, and for a level of the
/// table also the player's money and population, the reward and where troops may be placed.
/// </summary>
public class LevelData
{
    public HeroInfo heroInfo;
    public List<TroopData> levelData = new List<TroopData>();
    public ObscuredInt money;
    public ObscuredInt population;
    public List<ItemStruct> reward = new List<ItemStruct>();
    // Placement rectangles [left, right, down, up], relative to the left hero.
    public List<List<double>> range_list = new List<List<double>>();
}
