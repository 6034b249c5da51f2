/// <summary>
/// A glyph explore offer: times explored for a crystal price.
/// </summary>
public class GlyphsExploreConfig
{
    public int id;
    public int times;
    public int price;
}
