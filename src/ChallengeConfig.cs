/// <summary>
/// A challenge battle and its gold cost.
/// </summary>
public class ChallengeConfig
{
    public int id;
    public string name;
    public string icon;
    public string type;
    public int cost;
}
