/// <summary>
/// A glyph seat, ids from 1.
/// </summary>
public class GlyphsSeatConfig
{
    public int id;
}
