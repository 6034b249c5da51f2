/// <summary>
/// An apprentice task: its conditions (JSON name to count) and bonus.
/// </summary>
public class ApprenticeTaskConfig
{
    public int id;
    public string cond;
    public string bonus;
}
