/// <summary>
/// A black market offer.
/// </summary>
public class BlackMarketConfig
{
    public int id;
}
