/// <summary>
/// One gameconfig setting: its key and value text.
/// </summary>
public class GameConf
{
    public string id;
    public string value;
}
