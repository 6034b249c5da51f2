// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>A clan: its members (GuildMember as the client reads it), skills and guild war.</summary>
class Guild
{
    public int id, level = 1, signet, joinLimit, score;
    public string name, notice = string.Empty;
    public readonly List<JObject> members = new List<JObject>();
    // The member whose team battle invites the others (0 none) and until when, and the clan's messages.
    public int matchHost;
    public DateTime matchUntil;
    public readonly List<JObject> messages = new List<JObject>();
    public readonly JObject skills = new JObject();
    // The guild war: the defenders of its manors by slot (0 empty), their formations, the
    // opponents offered, and the battle it is fighting.
    public readonly int[] manors = new int[4];
    public readonly Dictionary<int, JObject> formations = new Dictionary<int, JObject>();
    public List<Guild> matchList;
    public GuildBattle battle;

    public JObject Member(int playerId)
    {
        return members.Find(m => (int)m["id"] == playerId);
    }
}

/// <summary>
/// Clans: founding one (the shop's product 11, from player level guild_limit_level), leaving it
/// (the leader's rank goes to the next member), and what the ranks of guildpermissionconfig may
/// do: the notice, the join limit, renaming, levelling up and learning skills for signets (a new
/// clan has --guild-signet N of them); asking for hero chips once per donatecd hours; the clan's
/// chat. Each member sees the others' state; one who logs in gets the whole clan.
/// </summary>
static partial class Handlers
{
    const int noticeLimit = 100, joinLimitMax = 2000;
    static readonly List<Guild> guilds = new List<Guild>();
    static readonly float guildSignet = Switch("--guild-signet", 0f);
    static readonly Dictionary<int, DateTime> donateRequestAt = new Dictionary<int, DateTime>();
    // The session each member last got the whole clan on.
    static readonly Dictionary<Player, Session> guildSynced = new Dictionary<Player, Session>();
    static int nextGuildId = 1;

    static partial void AddGuilds()
    {
        table[SocketCmd.GUILD_CREATE] = GuildCreate;
        table[SocketCmd.GUILD_LEAVE] = GuildLeave;
        table[SocketCmd.GUILD_NOTICE] = (s, a) => GuildChange(s, "notice", g =>
        {
            string notice = ((string)a["notice"] ?? string.Empty).Trim();
            if (notice.Length > noticeLimit)
                return "notice-too-long";
            g.notice = notice;
            return null;
        });
        table[SocketCmd.GUILD_JOIN_LIMIT] = (s, a) => GuildChange(s, "joinlimit", g =>
        {
            g.joinLimit = Math.Max(0, Math.Min(joinLimitMax, (int)a["limit"]));
            return null;
        });
        table[SocketCmd.GUILD_RENAME] = GuildRename;
        table[SocketCmd.GUILD_LEVELUP] = (s, a) => GuildChange(s, "upgrade", g =>
        {
            List<Dictionary<string, string>> levels = Tables.Rows("guildlevelconfig");
            if (g.level >= levels.Count)
                return "max-level";
            return Pay(g, Tables.Int(levels[g.level - 1], "signet")) ?? Done(() => g.level++);
        });
        table[SocketCmd.GUILD_SKILL] = GuildSkill;
        table[SocketCmd.GUILD_DONATE_REQUEST] = GuildDonateRequest;
        table[SocketCmd.GUILD_REFRESH_DATA] = (s, a) =>
        {
            Guild g = GuildOf(s.player);
            if (g == null)
                return "not-in-clan";
            s.Update(new JObject { ["guildData"] = new JObject { ["members"] = Members(g) } });
            return null;
        };
        table[SocketCmd.GUILD_CHAT] = (s, a) =>
        {
            string msg = ((string)a["msg"] ?? string.Empty).Trim();
            if (GuildOf(s.player) == null)
                return "not-in-clan";
            if (msg.Length == 0 || msg.Length > chatLengthLimit)
                return "chat-too-long";
            PostGuildMessage(GuildOf(s.player), s.player, 0, new JObject { ["msg"] = msg });
            return null;
        };
        AddGuildWar();
        AddClans();
    }

    static partial void AddGuildWar();
    static partial void AddClans();

    static string Done(Action action)
    {
        action();
        return null;
    }

    static Guild GuildOf(Player p)
    {
        int id = (int?)p.data["guildId"] ?? 0;
        return id > 0 ? guilds.Find(g => g.id == id) : null;
    }

    static IEnumerable<Player> MembersOf(Guild g)
    {
        return g.members.Select(m => PlayerById((int)m["id"]));
    }

    static JArray Members(Guild g)
    {
        return new JArray(g.members.Select(m => m.DeepClone()));
    }

    /// <summary>The whole clan as GuildData.Update reads it.</summary>
    static JObject GuildJson(Guild g)
    {
        return new JObject
        {
            ["id"] = g.id,
            ["name"] = g.name,
            ["level"] = g.level,
            ["signet"] = g.signet,
            ["notice"] = g.notice,
            ["joinLimit"] = g.joinLimit,
            ["ranking"] = Ranking(g),
            ["isBattle"] = g.battle != null || g.matchHost != 0,
            ["members"] = Members(g),
            ["skills"] = Skills(g),
            ["manors"] = new JArray(g.manors),
            ["messages"] = new JArray(g.messages.Select(m => m.DeepClone())),
        };
    }

    static JArray Skills(Guild g)
    {
        return new JArray(g.skills.Properties().Select(p => new JObject { ["id"] = int.Parse(p.Name), ["lv"] = p.Value }));
    }

    // The rank of the clan by its guild war score, from 1.
    static int Ranking(Guild g)
    {
        return guilds.Count(o => o.score > g.score) + 1;
    }

    static void UpdateGuild(Guild g, JObject guildData)
    {
        foreach (Player p in MembersOf(g))
            p.session?.Update(new JObject { ["guildData"] = guildData.DeepClone() });
    }

    // A member's row: what the others see of him, his rank and donations.
    static JObject MemberView(Player p, JObject row)
    {
        row["nickname"] = Nickname(p);
        row["lv"] = Level((int)p.data["exp"]);
        row["currentHero"] = p.data["currentHero"];
        row["online"] = p.session != null;
        return row;
    }

    // Each second (SocialTick): a member who came online gets the whole clan; a member whose
    // name, level, hero or connection changed is updated for all.
    static void GuildTick()
    {
        GuildWarTick();
        foreach (Guild g in guilds)
        {
            GuildMatchLapse(g);
            foreach (JObject row in g.members)
            {
                Player p = PlayerById((int)row["id"]);
                string before = row.ToString();
                if (MemberView(p, row).ToString() != before)
                    UpdateGuild(g, new JObject { ["updateMember"] = row.DeepClone() });
                Session synced;
                if (p.session != null && (!guildSynced.TryGetValue(p, out synced) || synced != p.session))
                {
                    guildSynced[p] = p.session;
                    p.session.Update(new JObject { ["guildData"] = GuildJson(g), ["playerData"] = new JObject { ["guildId"] = g.id } });
                }
            }
        }
    }

    static bool Allowed(Guild g, Player p, string operation)
    {
        int rank = (int)g.Member(p.id)["permission"];
        Dictionary<string, string> row = Tables.Row("guildpermissionconfig", rank);
        return row != null && Tables.Int(row, operation) == 1;
    }

    /// <summary>
    /// A change of the player's clan that needs the right to operation: change gives null when it
    /// is made, and the clan's members get the clan's new fields.
    /// </summary>
    static string GuildChange(Session s, string operation, Func<Guild, string> change)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        if (!Allowed(g, s.player, operation))
            return "no-permission";
        string error = change(g);
        if (error != null)
            return error;
        JObject data = GuildJson(g);
        data.Remove("members");
        UpdateGuild(g, data);
        return null;
    }

    static string Pay(Guild g, int signets)
    {
        if (g.signet < signets)
            return "guild-signet-not-enough";
        g.signet -= signets;
        return null;
    }

    static void SetGuildId(Player p, int id)
    {
        p.data["guildId"] = id;
        PushPlayer(p, new JObject { ["guildId"] = id });
    }

    /// <summary>{name}: founds a clan with the player as its leader, for the crystal of product 11.</summary>
    static string GuildCreate(Session s, JObject args)
    {
        string name = ((string)args["name"] ?? string.Empty).Trim();
        if (name.Length == 0)
            return "clan-name-empty";
        if (name.Length > 12)
            return "clan-name-too-long";
        if (GuildOf(s.player) != null)
            return "already-in-clan";
        if (Level((int)s.player.data["exp"]) < GameConfig("guild_limit_level", 10))
            return "feature-limit-level";
        if (guilds.Any(g => g.name == name))
            return "name-exist";
        if (!Inventory.Spend(s, "crystal", Tables.Int(Tables.Row("shopconfig", 11), "crystal")))
            return "not-enough-crystal";
        var guild = new Guild { id = nextGuildId++, name = name, signet = (int)guildSignet };
        guild.members.Add(MemberView(s.player, new JObject { ["id"] = s.player.id, ["permission"] = 1, ["chip"] = 0, ["signet"] = 0, ["weeklyChip"] = 0, ["weeklySignet"] = 0 }));
        guilds.Add(guild);
        guildSynced[s.player] = s;
        s.Update(new JObject { ["guildData"] = GuildJson(guild) });
        SetGuildId(s.player, guild.id);
        return null;
    }

    /// <summary>Leaves the clan: a leader's rank goes to the member of highest rank; the last one closes it.</summary>
    static string GuildLeave(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        JObject row = g.Member(s.player.id);
        g.members.Remove(row);
        for (int i = 0; i < g.manors.Length; i++)
            if (g.manors[i] == s.player.id)
                g.manors[i] = 0;
        guildSynced.Remove(s.player);
        SetGuildId(s.player, 0);
        if (g.matchHost == s.player.id)
            g.matchHost = 0;
        if (g.members.Count == 0)
        {
            guilds.Remove(g);
            return null;
        }
        var update = new JObject { ["deleteMember"] = s.player.id };
        if ((int)row["permission"] == 1)
        {
            JObject next = g.members.OrderBy(m => (int)m["permission"]).First();
            next["permission"] = 1;
            update["updateMember"] = next.DeepClone();
        }
        UpdateGuild(g, update);
        return null;
    }

    /// <summary>{name}: renames the clan for guild_rename_signet signets a clan level.</summary>
    static string GuildRename(Session s, JObject args)
    {
        string name = ((string)args["name"] ?? string.Empty).Trim();
        return GuildChange(s, "rename", g =>
        {
            if (name.Length < 3 || name.Length > 16)
                return "type-des";
            if (guilds.Any(o => o != g && o.name == name))
                return "name-exist";
            return Pay(g, (int)GameConfig("guild_rename_signet", 100) * g.level) ?? Done(() => g.name = name);
        });
    }

    /// <summary>{id}: raises a clan skill one level, when the clan's level allows, for its signets.</summary>
    static string GuildSkill(Session s, JObject args)
    {
        int id = (int)args["id"];
        return GuildChange(s, "skill", g =>
        {
            Dictionary<string, string> row = Tables.Row("guildskillconfig", id);
            if (row == null)
                return "skill-not-exist";
            int lv = (int?)g.skills[id.ToString()] ?? 0;
            string[] needLevel = row["guildlevel"].Split('|'), cost = row["signet"].Split('|');
            if (lv >= needLevel.Length)
                return "max-level";
            if (g.level < int.Parse(needLevel[lv]))
                return "guild-level-not-enough";
            return Pay(g, int.Parse(cost[lv])) ?? Done(() => g.skills[id.ToString()] = lv + 1);
        });
    }

    /// <summary>{chip}: asks the clan for chips of a hero, once in the clan level's donatecd hours.</summary>
    static string GuildDonateRequest(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        if (Tables.Row("troopconfig", (int)args["chip"]) == null)
            return "item-not-found";
        int hours = Tables.Int(Tables.Rows("guildlevelconfig")[g.level - 1], "donatecd");
        DateTime last;
        if (donateRequestAt.TryGetValue(s.player.id, out last) && DateTime.UtcNow < last.AddHours(hours))
            return "donate-cooldown";
        donateRequestAt[s.player.id] = DateTime.UtcNow;
        PostGuildMessage(g, s.player, 1, new JObject { ["chip"] = args["chip"] });
        return null;
    }
}
