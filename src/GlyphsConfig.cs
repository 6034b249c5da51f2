using System.Globalization;

/// <summary>
/// A glyph kind with its per-level effects parsed; GlyphsConfigExpand makes one glyph of each
/// level from it.
/// </summary>
public class GlyphsConfig
{
    public int id;
    public int troop;
    public int type;
    public float[] values;

    public GlyphsConfig(GlyphsRawConfig raw)
    {
        id = raw.id;
        troop = raw.troop;
        type = raw.type;
        string[] parts = raw.value.Split('|');
        values = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
        }
    }
}
