using System;

/// <summary>
/// A guild taking part in a guild battle, or offered as an opponent.
/// </summary>
[Serializable]
public class BattleGuildInfo
{
    public int id;
    public string name;
    public int rank;
}
