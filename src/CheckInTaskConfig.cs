/// <summary>
/// A check-in task: value is the number of check-ins it needs.
/// </summary>
public class CheckInTaskConfig
{
    public string id;
    public int value;
    public string icon;
    public string desc;
    public string bonus;
}
