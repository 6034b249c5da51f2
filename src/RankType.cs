/// <summary>
/// Leaderboards. The values after Unknown follow the tab order of the leaderboard page.
/// </summary>
public enum RankType
{
    Unknown,
    Global,
    Local,
    Kings,
    Guild,
    HR,
    Charm,
    GVG
}
