/// <summary>
/// One glyph kind of glyphsconfig: the troop it strengthens, the skill type of its effect and its
/// effect at each level ("0.02|0.04|0.06").
/// </summary>
public class GlyphsRawConfig
{
    public int id;
    public int troop;
    public int type;
    public string value;
}
