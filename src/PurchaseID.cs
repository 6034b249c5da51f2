/// <summary>
/// Product ids passed to PurchaseWin by short name.
/// </summary>
public static class PurchaseID
{
    // Renaming the guild.
    public const int rgd = ProductList.GUILD_RENAME;
}
