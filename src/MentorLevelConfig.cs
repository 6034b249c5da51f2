/// <summary>
/// A mentor level: the points it needs and its title.
/// </summary>
public class MentorLevelConfig
{
    public int id;
    public int point;
    public string title;
}
