/// <summary>
/// Product ids that PurchaseWin tells apart; the same numbers as ShopPage's PRODUCT_ constants.
/// </summary>
public static class ProductList
{
    public const int SPEAKER = 8;
    public const int CREATE_CLAN = 11;
    public const int EXPLORE = 12;
    public const int GLYPHS = 15;
    public const int HERO_COMPOUND = 1000;
    public const int HERO_UPGRADE = 2000;
    public const int UNLOCK_GLYPH = 100001;
    /// <summary>
    /// PurchaseID.rgd hands this same id to PurchaseWin under a short name.
    /// </summary>
    public const int GUILD_RENAME = 100003;
    public const int UNLOCK_HERO_CHIP = 100004;
    public const int DAILYCHIP_REFRESH = 100005;
    /// <summary>
    /// The skipped id 100006, between DAILYCHIP_REFRESH and this one, is PurchasewinType.Challenge,
    /// a purchase that PurchaseWin handles itself.
    /// </summary>
    public const int PAYSNATCH = 100007;
    public const int UNLOCK_EQUIP_POS = 100008;
    public const int RENAME = 100010;
    public const int REPAIR_HALO = 100011;
    public const int UNLOAD_FORMATION = 100012;
    public const int FORMATION_RENAME = 100013;
}
