/// <summary>
/// An item id ("g", "c", "item_5", ...) with an amount, as Grid.ParseItems reads them.
/// </summary>
public struct ItemStruct
{
    public string id;
    public int num;
}
