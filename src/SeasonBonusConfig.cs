/// <summary>
/// A season bonus for ranks up to id.
/// </summary>
public class SeasonBonusConfig
{
    public int id;
    public string bonus;
}
