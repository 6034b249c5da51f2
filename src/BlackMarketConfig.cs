/// <summary>
/// A black market offer: num of the itemconfig item (at level), for price of pricetype ("(g)" gold,
/// "(c)" crystal).
/// </summary>
public class BlackMarketConfig
{
    public int id;
    public int item;
    public int num;
    public int level;
    public string pricetype;
    public int price;
}
