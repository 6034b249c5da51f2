/// <summary>
/// An achievement: its progress counter type and its bonus (a JSON object).
/// </summary>
public class AchievementConfig
{
    public string id;
    public string type;
    public string icon;
    public string desc;
    public string bonus;
}
