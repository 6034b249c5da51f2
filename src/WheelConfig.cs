/// <summary>
/// A check-in wheel slot and its prize ("item|num").
/// </summary>
public class WheelConfig
{
    public int id;
    public string prize;
}
