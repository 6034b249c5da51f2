using System;

/// <summary>
/// One member of the player's guild, as the server sends it. Sorting puts higher ranks first, then
/// online members, then the bigger signet donors.
/// </summary>
[Serializable]
public class GuildMember : IComparable<GuildMember>
{
    // The rank; its number is the row id of guildpermissionconfig.
    public enum Permission
    {
        Leader = 1,
        Elder = 2,
        Member = 3
    }

    public int id;
    public string nickname;
    public int lv;
    public int currentHero;
    public Permission permission = Permission.Member;
    public bool online;
    // Donations in total and this week.
    public int chip;
    public int signet;
    public int weeklyChip;
    public int weeklySignet;

    public int CompareTo(GuildMember other)
    {
        if (permission != other.permission)
            return permission.CompareTo(other.permission);
        if (online != other.online)
            return online ? -1 : 1;
        return other.signet.CompareTo(signet);
    }
}
