/// <summary>
/// What one guild rank (id) may do: 1 grants an operation.
/// </summary>
public class GuildPermissionConfig
{
    public int id;
    public int rename;
    public int notice;
    public int upgrade;
    public int joinlimit;
    public int allow;
    public int kick;
    public int skill;
}
