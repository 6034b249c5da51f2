/// <summary>
/// Product ids of purchases that PurchaseWin handles itself.
/// </summary>
public static class PurchasewinType
{
    public const int Challenge = 100006;
}
