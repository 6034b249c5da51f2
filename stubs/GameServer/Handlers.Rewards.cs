// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// System rewards (PlayerData.rewardList, shown by OfflineRewardWin): {name, desc, value} with
/// value "kind|num#kind|num" as Give reads it. A new player gets those of the --reward switches;
/// the login's update lists them, then they are paid and cleared, since the client has them.
/// </summary>
static partial class Handlers
{
    public static void GiveSystemRewards(Player player)
    {
        foreach (string reward in Program.rewards)
            ((JArray)player.data["rewardList"]).Add(JObject.Parse(reward));
    }

    static void PaySystemRewards(Session s)
    {
        foreach (JObject reward in ((JArray)s.player.data["rewardList"]).OfType<JObject>())
            Give(s, (string)reward["value"]);
        s.player.data["rewardList"] = new JArray();
    }
}
