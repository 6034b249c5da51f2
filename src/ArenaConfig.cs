/// <summary>
/// An arena tier, reached from a ladder score: its battle settings, victory gold and chests.
/// </summary>
public class ArenaConfig
{
    public int id;
    public string name;
    public int score;
    public int income_init;
    public int income_max;
    public int population;
    public int gold;
    public int equipment_lv;
    public string bonus;
    // The value of the chest of each level, "100|200|400|800".
    public string chest;

    /// <summary>The value of the level lv chest (lv from 1); 0 past the last one.</summary>
    public int GetValueByLv(int lv)
    {
        string[] values = chest.Split('|');
        return lv >= 1 && lv <= values.Length ? int.Parse(values[lv - 1]) : 0;
    }
}
