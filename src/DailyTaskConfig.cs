/// <summary>
/// A daily task: condition is the count to reach; member tasks are for members only.
/// </summary>
public class DailyTaskConfig
{
    public string id;
    public string type;
    public string condition;
    public string icon;
    public string desc;
    public string bonus;
    public bool isMember;
    public bool isMemberFirst;
}
