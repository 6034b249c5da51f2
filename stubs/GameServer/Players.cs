// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

class Player
{
    public int id;
    // A guest player is known by its device; an account's player by the account's id.
    public string device;
    public long account;
    // The player's state under the keys that PlayerData.Update reads.
    public JObject data;
    // The connection it is logged in on, or null.
    public Session session;
}

/// <summary>
/// The players, kept in memory. A new player starts from newplayer.json, the plainest state.
/// </summary>
static class Players
{
    static readonly List<Player> all = new List<Player>();
    static int nextId = 1;

    public static IEnumerable<Player> All
    {
        get { return all; }
    }

    public static Player Find(Predicate<Player> match)
    {
        return all.Find(match);
    }

    public static Player Create(string device, long account)
    {
        var player = new Player
        {
            id = nextId++,
            device = device,
            account = account,
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "newplayer.json"))),
        };
        if (Program.playerStart != null)
            player.data.Merge(JObject.Parse(Program.playerStart), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        player.data["id"] = player.id;
        player.data["nickname"] = "Player" + player.id;
        player.data["createAt"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        player.data["shareLink"] = "http://" + Program.Host + "/share?id=" + player.id;
        Handlers.GiveSystemRewards(player);
        Handlers.OpenBlackMarket(player);
        all.Add(player);
        return player;
    }
}
