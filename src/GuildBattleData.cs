using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The guild battle under way: the attacking guild takes the defender's manors before end.
/// </summary>
[Serializable]
public class GuildBattleData
{
    public BattleGuildInfo attacker;
    public BattleGuildInfo defender;
    public List<ManorInfo> manorList = new List<ManorInfo>();
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime end;

    /// <summary>
    /// Won once every manor is taken.
    /// </summary>
    public bool IsWin()
    {
        return manorList.Count > 0 && manorList.TrueForAll(m => m.captured);
    }

    public DateTime GetEndTime()
    {
        return end;
    }
}
