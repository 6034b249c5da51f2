// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>A guild war battle: the attackers take the defenders' manors before it ends.</summary>
class GuildBattle
{
    public Guild attacker, defender;
    public JArray manorList;
    public long end;
}

/// <summary>
/// The guild war between the clans held here: a clan sets the defenders of its four manors; its
/// members are offered other clans that have defenders (match list) and attack one: for
/// gvg_battle_minutes they fight each defender's formation on their own device and report each
/// manor taken. Taking them all wins the battle and a point of war score (Guild.score, by which
/// the clans' war leaderboard goes).
/// </summary>
static partial class Handlers
{
    const int matchListSize = 3;

    static partial void AddGuildWar()
    {
        table[SocketCmd.GUILD_SET_BATTLE_SLOT] = (s, a) => GuildChange(s, "notice", g =>
        {
            int id = (int)a["id"], slot = (int)a["slot"];
            if (slot < 0 || slot >= g.manors.Length)
                return "manor-not-exist";
            if (g.Member(id) == null)
                return "not-in-clan";
            if (g.manors.Contains(id))
                return "manor-exist";
            g.manors[slot] = id;
            return null;
        });
        table[SocketCmd.GUILD_SET_FORMATION] = (s, a) =>
        {
            Guild g = GuildOf(s.player);
            if (g == null)
                return "not-in-clan";
            g.formations[s.player.id] = new JObject { ["hero"] = a["hero"], ["formation"] = a["formation"] };
            return null;
        };
        table[SocketCmd.GUILD_MATCH_LIST] = GuildMatchList;
        table[SocketCmd.GUILD_FIGHT_START] = GuildFightStart;
        table[SocketCmd.GUILD_FIGHT_RESULT] = GuildFightResult;
    }

    static JObject BattleGuildInfo(Guild g)
    {
        return new JObject { ["id"] = g.id, ["name"] = g.name, ["rank"] = Ranking(g) };
    }

    /// <summary>{refresh}: the clans the player's clan may attack: up to matchListSize with defenders, new ones on refresh.</summary>
    static string GuildMatchList(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        if (g.matchList == null || (bool)args["refresh"])
            g.matchList = guilds.Where(o => o != g && o.manors.Any(m => m > 0)).OrderBy(o => random.Next()).Take(matchListSize).ToList();
        s.Update(new JObject { ["guildData"] = new JObject { ["matchList"] = new JArray(g.matchList.Select(BattleGuildInfo)), ["ranking"] = Ranking(g) } });
        return null;
    }

    static JObject BattleJson(GuildBattle b)
    {
        return new JObject
        {
            ["attacker"] = BattleGuildInfo(b.attacker),
            ["defender"] = BattleGuildInfo(b.defender),
            ["manorList"] = b.manorList.DeepClone(),
            ["end"] = b.end,
        };
    }

    /// <summary>
    /// {guild}: the player's clan attacks one of its match list; its members are told (ON_GVG_FIGHT_START).
    /// Against the clan it is fighting, that battle opens again (a lost attack sends nothing); one battle at a time.
    /// </summary>
    static string GuildFightStart(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        if (g.battle != null && g.battle.defender.id == (int)args["guild"])
            return Done(() => s.Update(new JObject { ["guildData"] = new JObject { ["battle"] = BattleJson(g.battle) } }));
        if (g.battle != null)
            return "gvg-battle-exist";
        Guild target = g.matchList?.Find(o => o.id == (int)args["guild"] && guilds.Contains(o));
        if (target == null || !target.manors.Any(m => m > 0))
            return "guild-not-exist";
        var manors = new JArray();
        foreach (int id in target.manors.Where(m => m > 0))
        {
            Player p = PlayerById(id);
            JObject formation;
            target.formations.TryGetValue(id, out formation);
            int hero = (int?)formation?["hero"] ?? (int)p.data["currentHero"];
            JToken heroInfo = p.data["heroList"]?[hero.ToString()];
            manors.Add(new JObject
            {
                ["playerID"] = id,
                ["nickname"] = Nickname(p),
                ["heroInfo"] = new JObject { ["id"] = hero, ["level"] = (int?)heroInfo?["level"] ?? 1, ["skillLevel"] = (int?)heroInfo?["skillLevel"] ?? 1 },
                ["formation"] = (string)formation?["formation"] ?? string.Empty,
                ["captured"] = false,
            });
        }
        g.battle = new GuildBattle { attacker = g, defender = target, manorList = manors, end = Now() + (long)(GameConfig("gvg_battle_minutes", 30) * 60) };
        UpdateGuild(g, new JObject { ["battle"] = BattleJson(g.battle), ["isBattle"] = true });
        foreach (Player p in MembersOf(g))
            p.session?.Push(SocketCmd.ON_GVG_FIGHT_START, null);
        return null;
    }

    /// <summary>{index, record}: the player took that manor (the battle's record is kept); the last one taken wins the battle.</summary>
    static string GuildFightResult(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        int index = (int)args["index"];
        if (g == null || g.battle == null)
            return "gvg-battle-not-exist";
        if (index < 0 || index >= g.battle.manorList.Count)
            return "manor-not-exist";
        g.battle.manorList[index]["captured"] = true;
        if (!string.IsNullOrEmpty((string)args["record"]))
            SaveEmbattleRecord(s.player, PlayerById((int)g.battle.manorList[index]["playerID"]), g.battle.manorList[index]["heroInfo"], (string)args["record"]);
        UpdateGuild(g, new JObject { ["battle"] = BattleJson(g.battle) });
        if (g.battle.manorList.All(m => (bool)m["captured"]))
        {
            g.score++;
            EndBattle(g);
        }
        return null;
    }

    static void EndBattle(Guild g)
    {
        UpdateGuild(g, new JObject { ["battle"] = BattleJson(g.battle), ["battleEnd"] = true, ["ranking"] = Ranking(g) });
        g.battle = null;
        foreach (Player p in MembersOf(g))
            p.session?.Push(SocketCmd.ON_GVG_FIGHT_OVER, null);
    }

    // Each second (GuildTick): a battle past its end is lost.
    static void GuildWarTick()
    {
        foreach (Guild g in guilds.Where(o => o.battle != null && Now() >= o.battle.end).ToList())
            EndBattle(g);
    }
}
