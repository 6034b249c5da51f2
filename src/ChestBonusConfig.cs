using System.Globalization;

/// <summary>
/// One kind of chest drop: its share (pct) of the chest value and its chance per chest level.
/// </summary>
public class ChestBonusConfig
{
    public string name;
    public int type;
    public float pct;
    // The drop chance of each chest level, "1|1|0.5|0.2".
    public string prob;

    /// <summary>The drop chance at chest level lv (from 1); 0 past the last level.</summary>
    public float GetProbByLv(int lv)
    {
        string[] values = prob.Split('|');
        return lv >= 1 && lv <= values.Length ? float.Parse(values[lv - 1], CultureInfo.InvariantCulture) : 0f;
    }
}
