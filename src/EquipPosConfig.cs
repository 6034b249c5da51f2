/// <summary>
/// An equipment slot, by its position name.
/// </summary>
public class EquipPosConfig
{
    public string id;
}
