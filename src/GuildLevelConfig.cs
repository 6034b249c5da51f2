/// <summary>
/// A guild level: member limit, donate cooldown and the signets to upgrade.
/// </summary>
public class GuildLevelConfig
{
    public int level;
    public int memberlimit;
    public int donatecd;
    public int signet;
}
