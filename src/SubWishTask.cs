/// <summary>
/// One step of a wish: task names what is measured ("score", "glyphsvalue", "herovalue",
/// "equipvalue", "like", "livegift", "friend", "embattle", "guild") and value the amount needed.
/// </summary>
public class SubWishTask
{
    public string task;
    public int value;
}
