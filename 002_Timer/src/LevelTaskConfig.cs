/// <summary>
/// A level-up activity task.
/// </summary>
public class LevelTaskConfig
{
    public string id;
}
