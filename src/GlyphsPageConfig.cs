/// <summary>
/// A row of glyphspageconfig (no field is read yet).
/// </summary>
public class GlyphsPageConfig
{
}
