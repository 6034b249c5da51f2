/// <summary>
/// A VIP right: granted from a total charge, with its value.
/// </summary>
public class VIPConfig
{
    public int id;
    public int charge;
    public string type;
    public string value;
}
