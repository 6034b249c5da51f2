/// <summary>
/// An explore site.
/// </summary>
public class ExploreConfig
{
    public int id;
}
