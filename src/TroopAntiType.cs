/// <summary>
/// Troop classes by EnetityInfo.antiType; 1, 2, 5 and 6 are the heavy ones (MyUtils.isGlyphsToHeavy),
/// 3 to 6 the light ones.
/// </summary>
public static class TroopAntiType
{
    public const int Turret = 1;
    public const int Flyer = 2;
    public const int Land = 3;
    public const int Amphibians = 4;
}
