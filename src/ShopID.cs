/// <summary>
/// Shop product ids the code names.
/// </summary>
public enum ShopID
{
    HERO_RENAME_1 = ProductList.RENAME
}
