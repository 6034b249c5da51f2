/// <summary>
/// One effect of an equipment, one row of equipmentconfig: the item id, its essence, the effect's
/// skill type, its value at each item level ("0.02|0.04|0.06|0.08|0.1") and its target ("all",
/// "hero", "antiN" or troop ids). An item with several effects has several rows.
/// </summary>
public class EquipmentRawConfig
{
    public int id;
    public int essence;
    public int type;
    public string value;
    public string target;
}
