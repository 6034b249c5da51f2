using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One glyph of one level. Its id is the kind's id times 10 plus the level: kind 12 gives 121 at
/// level 1. Levels past the kind's last value keep the last value.
/// </summary>
public class GlyphsConfigExpand
{
    public ObscuredInt id;
    public ObscuredInt troop;
    public ObscuredInt type;
    public ObscuredInt lv;
    public ObscuredFloat value;

    /// <summary>index is the level minus 1.</summary>
    public GlyphsConfigExpand(GlyphsConfig config, int index)
    {
        lv = index + 1;
        id = config.id * 10 + index + 1;
        troop = config.troop;
        type = config.type;
        value = config.values[System.Math.Min(index, config.values.Length - 1)];
    }
}
