/// <summary>
/// A title: its type, its thresholds per level ("10|50|100") and bonus.
/// </summary>
public class TitleConfig
{
    public int id;
    public string type;
    public string condition;
    public string desc;
    public string bonus;
}
