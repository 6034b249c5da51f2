/// <summary>
/// Ids of the items the code reads by name (the "item" of an ItemInfo).
/// </summary>
public enum ItemID
{
    Rename = 1,
    GlyphsDust = 2,
    GuildSignet = 3,
    BlackCard = 4,
    TroopsCard = 5,
    CrystalStone = 10,
    GeneralChip = 11,
    Essence = 31,
    Energy = 51
}
