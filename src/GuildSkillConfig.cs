using System.Globalization;

/// <summary>
/// A guild skill. Its per-level columns hold one entry a level, "|" between: value is the effect
/// at that level; guildlevel and signet are what the upgrade from that level asks for.
/// </summary>
public class GuildSkillConfig
{
    public int id;
    public string name;
    public string icon;
    public string desc;
    public string value;
    public string guildlevel;
    public string signet;

    /// <summary>The effect at level (from 1); -1 past the last level.</summary>
    public float GetValue(int level)
    {
        string entry = Entry(value, level - 1);
        return entry == null ? -1f : float.Parse(entry, CultureInfo.InvariantCulture);
    }

    /// <summary>The guild level needed to raise the skill from level; -1 when it is at its top.</summary>
    public int GetGuildLevel(int level)
    {
        string entry = Entry(guildlevel, level);
        return entry == null ? -1 : int.Parse(entry);
    }

    /// <summary>The signets that raising the skill from level costs; -1 when it is at its top.</summary>
    public int GetSignet(int level)
    {
        string entry = Entry(signet, level);
        return entry == null ? -1 : int.Parse(entry);
    }

    private static string Entry(string list, int index)
    {
        string[] entries = list.Split('|');
        return index >= 0 && index < entries.Length ? entries[index] : null;
    }
}
