/// <summary>
/// A level-up activity task: its bonus once the player reaches level.
/// </summary>
public class LevelTaskConfig
{
    public string id;
    public int level;
    public string icon;
    public string desc;
    public string bonus;
}
