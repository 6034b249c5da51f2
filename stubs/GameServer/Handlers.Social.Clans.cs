// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Clans of many members: joining one (up to its level's memberlimit, with a score of at least its
/// join limit), the clan's team battle (its online members invited; the first who accepts plays
/// on the starter's side against AI seats, as a friends' team does), and the clan's messages
/// (GuildMessage: tp 0 a chat, 1 an ask for chips, 23 a red packet) with chips donated to an ask
/// and red packets taken once a member until their count.
/// </summary>
static partial class Handlers
{
    static int nextGuildMessageId = 1;
    // The invited member's NoticeWin closes itself 10 s after it shows and is recycled 0.3 s later:
    // until then its btn_ok accepts.
    const double guildMatchSeconds = 10.3;

    static partial void AddClans()
    {
        table[SocketCmd.GUILD_JOIN] = GuildJoin;
        table[SocketCmd.GUILD_MATCH_START] = GuildMatchStart;
        table[SocketCmd.GUILD_MATCH_ACCEPT] = GuildMatchAccept;
        table[SocketCmd.GUILD_DONATE] = GuildDonate;
        table[SocketCmd.GUILD_REDPACKET] = GuildRedpacket;
    }

    /// <summary>{id}: joins that clan as a member; its members get him (addMember).</summary>
    static string GuildJoin(Session s, JObject args)
    {
        Guild g = guilds.Find(o => o.id == (int)args["id"]);
        if (g == null)
            return "clan-not-exist";
        if (GuildOf(s.player) != null)
            return "already-in-clan";
        if (Level((int)s.player.data["exp"]) < GameConfig("guild_limit_level", 10))
            return "feature-limit-level";
        if (Stat(s.player.data, "score") < g.joinLimit)
            return "guild-score-not-enough";
        if (g.members.Count >= Tables.Int(Tables.Rows("guildlevelconfig")[g.level - 1], "memberlimit"))
            return "guild-full";
        JObject row = MemberView(s.player, new JObject { ["id"] = s.player.id, ["permission"] = 3, ["chip"] = 0, ["signet"] = 0, ["weeklyChip"] = 0, ["weeklySignet"] = 0 });
        UpdateGuild(g, new JObject { ["addMember"] = row.DeepClone() });
        g.members.Add(row);
        guildSynced[s.player] = s;
        s.Update(new JObject { ["guildData"] = GuildJson(g) });
        SetGuildId(s.player, g.id);
        return null;
    }

    /// <summary>Starts the clan's team battle: its other online members are invited.</summary>
    static string GuildMatchStart(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        if (g.matchHost != 0)
            return "guild-match-exist";
        g.matchHost = s.player.id;
        g.matchUntil = DateTime.UtcNow.AddSeconds(guildMatchSeconds);
        UpdateGuild(g, new JObject { ["isBattle"] = true });
        foreach (Player p in MembersOf(g).Where(p => p != s.player))
            Notice(p, "notice_guild_match_invite", s.player);
        return null;
    }

    /// <summary>Accepts the clan's invitation: the member and the starter play on one side.</summary>
    static string GuildMatchAccept(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        Player host = g == null || g.matchHost == 0 ? null : PlayerById(g.matchHost);
        if (host == null || host == s.player)
            return "guild-match-not-exist";
        if (host.session == null || RoomOf(host) != null || RoomOf(s.player) != null)
            return "already-in-match";
        g.matchHost = 0;
        UpdateGuild(g, new JObject { ["isBattle"] = false });
        TeamBattle(host, s.player);
        return null;
    }

    /// <summary>The clan's invitation lapses with the members' notices, or when its host goes offline.</summary>
    static void GuildMatchLapse(Guild g)
    {
        if (g.matchHost == 0 || (DateTime.UtcNow < g.matchUntil && PlayerById(g.matchHost).session != null))
            return;
        g.matchHost = 0;
        UpdateGuild(g, new JObject { ["isBattle"] = g.battle != null });
    }

    /// <summary>Keeps a clan message from the player and shows it to the members (message).</summary>
    static JObject PostGuildMessage(Guild g, Player p, int tp, JObject fields)
    {
        JObject hero = (JObject)p.data["heroList"][p.data["currentHero"].ToString()];
        var message = new JObject { ["id"] = nextGuildMessageId++, ["tp"] = tp, ["pid"] = p.id, ["ph"] = hero["id"], ["hlv"] = hero["level"], ["slv"] = hero["skillLevel"], ["pn"] = Nickname(p), ["ca"] = Now(), ["up"] = Now(), ["rec"] = new JObject() };
        message.Merge(fields);
        g.messages.Add(message);
        UpdateGuild(g, new JObject { ["message"] = message });
        return message;
    }

    /// <summary>{id, num}: gives num chips of the hero that the ask (message id) asks for to its asker.</summary>
    static string GuildDonate(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        JObject message = g?.messages.Find(m => (int)m["id"] == (int)args["id"] && (int)m["tp"] == 1);
        if (message == null)
            return "message-not-exist";
        Player asker = PlayerById((int)message["pid"]);
        if (asker == s.player)
            return "donate-self";
        int num = (int)args["num"], chip = (int)message["chip"];
        JObject mine = HeroOf(s, chip);
        if (num <= 0 || mine == null || (int)mine["chip"] < num)
            return "chip-not-enough";
        mine["chip"] = (int)mine["chip"] - num;
        PushHero(s, mine);
        var heroes = (JObject)asker.data["heroList"];
        JObject theirs = heroes[chip.ToString()] as JObject ?? new JObject { ["id"] = chip, ["level"] = 0, ["chip"] = 0, ["skillLevel"] = 0, ["hr"] = 0 };
        theirs["chip"] = (int)theirs["chip"] + num;
        heroes[chip.ToString()] = theirs;
        asker.session?.Update(new JObject { ["playerData"] = new JObject { ["hero"] = theirs.DeepClone() } });
        JObject row = g.Member(s.player.id);
        row["chip"] = (int)row["chip"] + num;
        row["weeklyChip"] = (int)row["weeklyChip"] + num;
        UpdateGuild(g, new JObject { ["updateMember"] = row.DeepClone() });
        Notice(asker, "notice_guild_donate", s.player, new JObject { ["card"] = chip, ["num"] = num });
        return null;
    }

    /// <summary>{id}: takes a share of the red packet (message id): its bonus's crystal, once a member.</summary>
    static string GuildRedpacket(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        JObject message = g?.messages.Find(m => (int)m["id"] == (int)args["id"] && (int)m["tp"] == 23);
        if (message == null)
            return "message-not-exist";
        var rec = (JObject)message["rec"];
        if (rec[s.player.id.ToString()] != null)
            return "redpacket-received";
        if (rec.Count >= (int)message["num"])
            return "redpacket-empty";
        JObject hero = (JObject)s.player.data["heroList"][s.player.data["currentHero"].ToString()];
        rec[s.player.id.ToString()] = new JObject { ["ph"] = hero["id"], ["hlv"] = hero["level"], ["slv"] = hero["skillLevel"], ["pn"] = Nickname(s.player), ["rt"] = Now() };
        message["up"] = Now();
        s.UpdatePlayer("crystal", Inventory.Num(s, "crystal") + int.Parse(((string)message["bonus"]).Split('|')[1]));
        UpdateGuild(g, new JObject { ["message"] = message.DeepClone() });
        return null;
    }
}
