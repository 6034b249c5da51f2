// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

/// <summary>A battle's record: who fought, how it ended, and its frames as the room relayed them.</summary>
class BattleRecord
{
    public int id;
    // What PlayerData.record keeps of it, and RoomData reads when it is played back.
    public JObject summary;
    // The frames, each with its time t (seconds), as JSON compressed with zlib, in base64.
    public string frames;
    public readonly List<Player> owners = new List<Player>();
    public bool shared;
}

/// <summary>
/// The profile: another player's status (otherPlayer), titles (chosen, and their tasks claimed a
/// level at a time with the level's bonus), the leaderboards of each RankType from the players and
/// clans held, the season (--season-seconds N; at its end each player's bonus by global rank,
/// claimed once, and last season's top), the live matches (pushed as serverData.lives, watched
/// from their frames, their players followed), and the battle records with the frames relayed,
/// shared to the clan and played back.
/// </summary>
static partial class Handlers
{
    const int RANKING_SIZE = 50;
    const int SEASON_TOP = 3;
    static readonly float seasonSeconds = Switch("--season-seconds", 7 * 24 * 3600f);
    static int seasonId = 1;
    static long seasonOver = Now() + (long)seasonSeconds;
    static JArray lastSeasonTop;
    // Last season's bonus of each player who has not claimed it.
    static readonly Dictionary<Player, string> seasonBonus = new Dictionary<Player, string>();
    // What each connection was last sent of the season and the live matches, and whether it was
    // told of the season's end.
    static readonly Dictionary<Session, string> profileSeen = new Dictionary<Session, string>();
    static readonly HashSet<Session> seasonTold = new HashSet<Session>();
    static readonly List<BattleRecord> records = new List<BattleRecord>();
    static Timer profileTicker;

    static partial void AddProfile()
    {
        table[SocketCmd.PLAYER_INFO] = PlayerInfo;
        table[SocketCmd.CHANGE_TITLE] = ChangeTitle;
        table[SocketCmd.GET_TITLE] = GetTitle;
        table[SocketCmd.REQUEST_RANKING_LIST] = RequestRankingList;
        table[SocketCmd.SEASON_BONUS] = SeasonBonus;
        table[SocketCmd.FAN_FOLLOW] = FanFollow;
        table[SocketCmd.FAN_UNFOLLOW] = FanUnfollow;
        table[SocketCmd.WATCH] = Watch;
        table[SocketCmd.RECORD] = Record;
        table[SocketCmd.PLAYBACK] = Playback;
        table[SocketCmd.GUILD_SHARE] = GuildShare;
        // A watcher leaving the battle stops watching it.
        Handler leave = table[SocketCmd.ROOM_LEAVE];
        table[SocketCmd.ROOM_LEAVE] = (s, a) => { Unwatch(s.player); return leave(s, a); };
        profileTicker = new Timer(_ => { lock (Program.sync) ProfileTick(); }, null, 1000, 1000);
    }

    static int Stat(JObject d, string key)
    {
        return (int?)d[key] ?? 0;
    }

    //--------------------------------------------------------------------------
    // status and titles

    /// <summary>{id}: another player's status (otherPlayer).</summary>
    static string PlayerInfo(Session s, JObject args)
    {
        Player p = PlayerById((int)args["id"]);
        if (p == null)
            return "player-not-exist";
        JObject d = p.data;
        var info = new JObject
        {
            ["id"] = p.id,
            ["title"] = ShowTitle(p),
            ["nickname"] = d["nickname"],
            ["country"] = d["country"] ?? "unknow",
            ["currentHero"] = d["currentHero"],
            ["lv"] = Level(Stat(d, "exp")),
            ["heroCount"] = (d["heroList"] as JObject)?.Count ?? 0,
            ["troopCount"] = (d["troopsInfo"] as JObject)?.Count ?? 0,
        };
        foreach (string key in new[] { "good", "charm", "score", "win1v1", "lose1v1", "win2v2", "lose2v2", "maxAllWin", "maxScore" })
            info[key] = Stat(d, key);
        s.Update(new JObject { ["otherPlayer"] = info });
        return null;
    }

    // PlayerData.showTitle: "title_level", or empty.
    static string ShowTitle(Player p)
    {
        int title = Stat(p.data, "title");
        return title > 0 ? title + "_" + Stat(TitleEntry(p, title), "lv") : string.Empty;
    }

    // The player's entry of a title in titleList: {lv, cond}.
    static JObject TitleEntry(Player p, int title)
    {
        JObject list = Keyed(p, "titleList");
        var entry = list[title.ToString()] as JObject;
        if (entry == null)
            list[title.ToString()] = entry = new JObject { ["lv"] = 0, ["cond"] = 0 };
        return entry;
    }

    /// <summary>{title}: shows a title the player holds (0: none).</summary>
    static string ChangeTitle(Session s, JObject args)
    {
        int title = (int)args["title"];
        if (title != 0 && Stat(TitleEntry(s.player, title), "lv") <= 0)
            return "title-not-own";
        s.UpdatePlayer("title", title);
        return null;
    }

    /// <summary>
    /// {id}: the next level of a title whose condition the player meets (PlayerData.GetTitleValue:
    /// a season title counts the seasons it was won, up to its condition; another type needs its
    /// level's threshold of "a|b|c"), with that level's part of the bonus.
    /// </summary>
    static string GetTitle(Session s, JObject args)
    {
        var row = Rows("titleconfig").Find(r => r["id"] == (string)args["id"]);
        if (row == null)
            return "title-not-exist";
        JObject entry = TitleEntry(s.player, int.Parse(row["id"]));
        int lv = Stat(entry, "lv");
        string[] conds = row["condition"].Split('|');
        bool season = row["type"] == "season";
        if (lv >= (season ? int.Parse(conds[0]) : conds.Length))
            return "title-max";
        if (TitleValue(s.player, row["type"], entry) < (season ? lv + 1 : int.Parse(conds[lv])))
            return "title-not-reach";
        entry["lv"] = lv + 1;
        s.UpdatePlayer("titleList", s.player.data["titleList"]);
        string[] bonus = row["bonus"].Split('#');
        if (lv < bonus.Length && bonus[lv].Length > 0)
            ShowReward(s, Give(s, bonus[lv]));
        return null;
    }

    static int TitleValue(Player p, string type, JObject entry)
    {
        switch (type)
        {
            case "charge":
                return Stat(p.data, "charge");
            case "checkin":
                return Stat(p.data, "totalCheckIn");
            case "glodhero":
                // Heroes at GlobalConfig.HERO_LEVEL_MAX with their skill at SKILL_LEVEL_MAX.
                return ((JObject)p.data["heroList"]).Properties().Count(h => Stat((JObject)h.Value, "level") >= 30 && Stat((JObject)h.Value, "skillLevel") >= 18);
            default:
                return Stat(entry, "cond");
        }
    }

    //--------------------------------------------------------------------------
    // leaderboards

    // Players by a value, the highest first (the earlier player first on a tie).
    static IEnumerable<Player> Ranked(IEnumerable<Player> players, Func<Player, int> value)
    {
        return players.OrderByDescending(value).ThenBy(p => p.id).Take(RANKING_SIZE);
    }

    // RankingPlayer.
    static JObject RankRow(Player p, int score)
    {
        Guild g = GuildOf(p);
        return new JObject
        {
            ["id"] = p.id,
            ["name"] = p.data["nickname"],
            ["lv"] = Level(Stat(p.data, "exp")),
            ["score"] = score,
            ["country"] = p.data["country"] ?? "unknow",
            ["guildId"] = g != null ? g.id.ToString() : string.Empty,
            ["guildName"] = g != null ? g.name : string.Empty,
        };
    }

    // RankingGuild.
    static JArray GuildRows(Func<Guild, int> score)
    {
        return new JArray(guilds.OrderByDescending(score).ThenBy(g => g.id).Take(RANKING_SIZE).Select(g => new JObject
        {
            ["id"] = g.id,
            ["name"] = g.name,
            ["level"] = g.level,
            ["num"] = g.members.Count,
            ["score"] = score(g),
            ["joinLimit"] = g.joinLimit,
        }));
    }

    // The player's best hero by hr: RankingHR.
    static JObject HrRow(Player p)
    {
        JObject hero = ((JObject)p.data["heroList"]).Properties().Select(h => (JObject)h.Value).OrderByDescending(h => Stat(h, "hr")).First();
        Guild g = GuildOf(p);
        return new JObject
        {
            ["id"] = p.id,
            ["name"] = p.data["nickname"],
            ["hero"] = hero["id"],
            ["hr"] = Stat(hero, "hr"),
            ["skill"] = Stat(hero, "skillLevel"),
            ["guildId"] = g != null ? g.id : 0,
            ["guildName"] = g != null ? g.name : string.Empty,
        };
    }

    /// <summary>
    /// {type}: a leaderboard (RankType: 1 global by score, 2 local: the player's country, 3 kings:
    /// the players of the top arena, 4 clans by their members' scores, 5 heroes by hr, 6 charm,
    /// 7 clans by their guild war score), in serverData.
    /// </summary>
    static string RequestRankingList(Session s, JObject args)
    {
        IEnumerable<Player> all = Players.All.Where(p => !(bool)p.data["needRename"]);
        string country = (string)s.player.data["country"] ?? "unknow";
        int topArena = Rows("arenaconfig").Max(r => (int)Number(r["id"]));
        string key;
        JArray list;
        switch ((int)args["type"])
        {
            case 1:
                key = "globalRankingList";
                list = new JArray(Ranked(all, p => Stat(p.data, "score")).Select(p => RankRow(p, Stat(p.data, "score"))));
                break;
            case 2:
                key = "localRankingList";
                list = new JArray(Ranked(all.Where(p => ((string)p.data["country"] ?? "unknow") == country), p => Stat(p.data, "score")).Select(p => RankRow(p, Stat(p.data, "score"))));
                break;
            case 3:
                key = "kingsPartyList";
                list = new JArray(Ranked(all.Where(p => ArenaOf(p) == topArena), p => Stat(p.data, "score")).Select(p => RankRow(p, Stat(p.data, "score"))));
                break;
            case 4:
                key = "guildRankingList";
                list = GuildRows(g => MembersOf(g).Sum(p => Stat(p.data, "score")));
                break;
            case 5:
                key = "hrRankingList";
                list = new JArray(Ranked(all, p => Stat(HrRow(p), "hr")).Select(HrRow));
                break;
            case 6:
                key = "charmRankingList";
                list = new JArray(Ranked(all, p => Stat(p.data, "charm")).Select(p => RankRow(p, Stat(p.data, "charm"))));
                break;
            case 7:
                key = "gvgRankingList";
                list = GuildRows(g => g.score);
                break;
            default:
                return "not-supported";
        }
        s.Update(new JObject { ["serverData"] = new JObject { [key] = list } });
        return null;
    }

    //--------------------------------------------------------------------------
    // season

    // The season's end: each player's bonus by global rank (seasonbonusconfig: a row holds the
    // ranks up to its id), the top of the ranking kept, and the next season begun.
    static void EndSeason()
    {
        var bonusRows = Rows("seasonbonusconfig").OrderBy(r => (int)Number(r["id"])).ToList();
        List<Player> order = Players.All.Where(p => !(bool)p.data["needRename"]).OrderByDescending(p => Stat(p.data, "score")).ThenBy(p => p.id).ToList();
        seasonBonus.Clear();
        for (int i = 0; i < order.Count; i++)
        {
            var row = bonusRows.Find(r => Number(r["id"]) >= i + 1);
            if (row != null)
                seasonBonus[order[i]] = row["bonus"];
        }
        lastSeasonTop = new JArray(order.Take(SEASON_TOP).Select(p => RankRow(p, Stat(p.data, "score"))));
        seasonTold.Clear();
        seasonId++;
        seasonOver = Now() + (long)seasonSeconds;
        Console.WriteLine("[season] {0} begins; bonuses for {1} players", seasonId, seasonBonus.Count);
    }

    /// <summary>
    /// Last season's bonus, once: gold, crystal and items, and "t|id" a season won for that title.
    /// </summary>
    static string SeasonBonus(Session s, JObject args)
    {
        string bonus;
        if (!seasonBonus.TryGetValue(s.player, out bonus))
            return "season-bonus-none";
        seasonBonus.Remove(s.player);
        foreach (string part in bonus.Split('#').Where(x => x.StartsWith("t|")))
        {
            JObject entry = TitleEntry(s.player, int.Parse(part.Substring(2)));
            entry["cond"] = Stat(entry, "cond") + 1;
            s.UpdatePlayer("titleList", s.player.data["titleList"]);
        }
        ShowReward(s, Give(s, bonus));
        return null;
    }

    // Each second: the season's end, and what a connection has not yet been sent of the season
    // (and whether a bonus waits for it: ON_SEASON_OVER) and of the live matches.
    static void ProfileTick()
    {
        if (Now() >= seasonOver)
            EndSeason();
        foreach (Session gone in profileSeen.Keys.Where(x => x.player == null || x.player.session != x).ToList())
        {
            profileSeen.Remove(gone);
            seasonTold.Remove(gone);
        }
        foreach (Player p in Players.All.Where(x => x.session != null))
        {
            foreach (Room watched in rooms.Where(r => r.watchers.Contains(p) && !r.playing).ToList())
                watched.watchers.Remove(p);
            var serverData = new JObject
            {
                ["seasonId"] = seasonId,
                ["seasonOver"] = seasonOver,
                ["lives"] = Lives(),
            };
            if (lastSeasonTop != null)
                serverData["lastSeasonTop"] = lastSeasonTop;
            string text = serverData.ToString();
            string seen;
            if (!profileSeen.TryGetValue(p.session, out seen) || seen != text)
            {
                profileSeen[p.session] = text;
                p.session.Update(new JObject { ["serverData"] = serverData });
            }
            if (seasonBonus.ContainsKey(p) && seasonTold.Add(p.session))
                p.session.Push(SocketCmd.ON_SEASON_OVER, null);
        }
    }

    //--------------------------------------------------------------------------
    // live matches and followers

    // The battles being fought, one LiveInfo a player who lets his be shown (effect.live).
    static JArray Lives()
    {
        var lives = new JArray();
        foreach (Room room in rooms.Where(r => r.playing))
        {
            foreach (Seat seat in room.Humans.Where(x => (bool?)x.player.data["effect"]?["live"] != false))
            {
                lives.Add(new JObject
                {
                    ["room"] = room.name,
                    ["created"] = room.created,
                    ["num"] = room.watchers.Count,
                    ["id"] = seat.id,
                    ["name"] = seat.info["name"],
                    ["score"] = seat.info["score"],
                    ["hero"] = seat.info["hero"],
                });
            }
        }
        return lives;
    }

    /// <summary>
    /// {room, id}: watches a battle being fought, looking at one of its players: the room's state,
    /// then a frame with the troops alive, then the room's frames as they come.
    /// </summary>
    static string Watch(Session s, JObject args)
    {
        Room room = rooms.Find(r => r.playing && r.name == (string)args["room"]);
        if (room == null)
            return "live-not-exist";
        if (RoomOf(s.player) != null)
            return "already-in-match";
        Unwatch(s.player);
        room.watchers.Add(s.player);
        CatchUp(s, room);
        Console.WriteLine("[live] {0} watches {1}", s.player.data["nickname"], room.name);
        return null;
    }

    // The room's state, then a frame with the troops alive (and those dead, for a game back from a
    // lost connection that still holds them), for one who enters its battle.
    static void CatchUp(Session s, Room room)
    {
        var born = new List<uint>();
        var dead = new HashSet<uint>();
        foreach (JObject frame in room.frames)
        {
            if (frame["troops"] == null)
                continue;
            born.AddRange(frame["troops"][0].Select(t => (uint)t));
            dead.UnionWith(frame["troops"][1].Select(t => (uint)t));
        }
        JObject last = room.frames.Count > 0 ? (JObject)room.frames.Last : new JObject();
        s.Push(SocketCmd.ON_JOIN_ROOM, new JObject { ["roomData"] = RoomJson(room) });
        s.Push(SocketCmd.ON_ROOM_FRAME, new JObject
        {
            ["roomData"] = new JObject
            {
                ["gameTime"] = room.gameTime,
                ["gamers"] = last["gamers"]?.DeepClone() ?? new JObject(),
                ["troops"] = new JArray(new JArray(born.Where(t => !dead.Contains(t))), new JArray(dead)),
            },
        });
    }

    static void Unwatch(Player p)
    {
        foreach (Room room in rooms)
            room.watchers.Remove(p);
    }

    // ServerPlayer, as a follower's or a fan's list holds it.
    static JArray FollowList(Player p, string key)
    {
        var list = p.data[key] as JArray;
        if (list == null)
            p.data[key] = list = new JArray();
        return list;
    }

    /// <summary>{id}: follows a player: he is in the player's follows, the player in his fans.</summary>
    static string FanFollow(Session s, JObject args)
    {
        Player target = PlayerById((int)args["id"]);
        if (target == null || target == s.player)
            return "player-not-exist";
        JArray follows = FollowList(s.player, "follows");
        if (follows.Any(f => (int)f["id"] == target.id))
            return "already-follow";
        JObject view = FriendView(target), fan = FriendView(s.player);
        follows.Add(view);
        FollowList(target, "fans").Add(fan);
        s.player.data["followNum"] = follows.Count;
        target.data["fanNum"] = FollowList(target, "fans").Count;
        PushPlayer(s.player, new JObject { ["follow"] = view.DeepClone(), ["followNum"] = s.player.data["followNum"] });
        PushPlayer(target, new JObject { ["fan"] = fan.DeepClone(), ["fanNum"] = target.data["fanNum"] });
        return null;
    }

    /// <summary>{id}: stops following a player.</summary>
    static string FanUnfollow(Session s, JObject args)
    {
        int id = (int)args["id"];
        Player target = PlayerById(id);
        JArray follows = FollowList(s.player, "follows");
        JToken view = follows.FirstOrDefault(f => (int)f["id"] == id);
        if (target == null || view == null)
            return "not-follow";
        view.Remove();
        FollowList(target, "fans").Where(f => (int)f["id"] == s.player.id).ToList().ForEach(f => f.Remove());
        s.player.data["followNum"] = follows.Count;
        target.data["fanNum"] = FollowList(target, "fans").Count;
        PushPlayer(s.player, new JObject { ["follow-"] = id, ["followNum"] = s.player.data["followNum"] });
        PushPlayer(target, new JObject { ["fan-"] = s.player.id, ["fanNum"] = target.data["fanNum"] });
        return null;
    }

    //--------------------------------------------------------------------------
    // battle records

    /// <summary>
    /// A battle's end (Finish): its record, with the frames relayed, for each of its players, whose
    /// list of records is then out of date.
    /// </summary>
    static void SaveRecord(Room room, int winner)
    {
        var result = new JArray();
        for (int i = 0; i < room.seats.Length; i++)
        {
            if (room.seats[i] != null)
                result.Add(new JObject { ["id"] = room.seats[i].id, ["isWin"] = Seat.Side(i) == winner });
        }
        JObject summary = RoomJson(room);
        // RecordItem shows each seat's score: an AI's is 0.
        foreach (JObject seat in summary["players"].Where(x => (int)x["id"] > 0 && x["score"] == null))
            seat["score"] = 0;
        summary["result"] = result;
        summary["createAt"] = Now();
        var frames = new JArray();
        foreach (JObject frame in room.frames)
        {
            var f = (JObject)frame.DeepClone();
            f["t"] = (int)frame["gameTime"] / 1000.0;
            frames.Add(f);
        }
        var record = new BattleRecord { id = records.Count + 1, summary = summary, frames = Compress(frames.ToString(Newtonsoft.Json.Formatting.None)) };
        record.owners.AddRange(room.Humans.Select(x => x.player));
        Keep(record);
    }

    // A new record: its owners' lists of records are then out of date.
    static void Keep(BattleRecord record)
    {
        records.Add(record);
        foreach (Player p in record.owners)
            PushPlayer(p, new JObject { ["recordUpdate"] = true });
    }

    /// <summary>
    /// An embattle battle's record as the client uploads it with its result: EmbattleRecorder's JSON,
    /// deflated, in base64. It is kept for both sides as a record of type 100 (an embattle record),
    /// which GamePlayback replays from its "data".
    /// </summary>
    static void SaveEmbattleRecord(Player winner, Player loser, JToken loserHero, string upload)
    {
        string data;
        using (var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(upload)), CompressionMode.Decompress))
            data = new StreamReader(inflate, Encoding.UTF8).ReadToEnd();
        JObject defender = HumanSeat(loser).info;
        defender["hero"] = loserHero.DeepClone();
        var summary = new JObject
        {
            ["type"] = 100,
            ["players"] = new JArray(HumanSeat(winner).info, defender),
            ["result"] = new JArray(new JObject { ["id"] = winner.id, ["isWin"] = true }, new JObject { ["id"] = loser.id, ["isWin"] = false }),
            ["createAt"] = Now(),
            ["data"] = data,
        };
        var record = new BattleRecord { id = records.Count + 1, summary = summary, frames = upload };
        record.owners.Add(winner);
        record.owners.Add(loser);
        Keep(record);
    }

    // zlib (a 2-byte header, deflate, an Adler-32 trailer) in base64, as GamePlayback.Decompress reads it.
    static string Compress(string text)
    {
        var buffer = new MemoryStream();
        using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            zlib.Write(bytes, 0, bytes.Length);
        }
        return Convert.ToBase64String(buffer.ToArray());
    }

    /// <summary>The player's records, the last num_battle_record of them (playerData.record).</summary>
    static string Record(Session s, JObject args)
    {
        var list = new JObject();
        foreach (BattleRecord r in records.Where(x => x.owners.Contains(s.player)).Reverse().Take((int)GameConfig("num_battle_record", 20)))
        {
            var summary = (JObject)r.summary.DeepClone();
            summary["id"] = r.id;
            list[r.id.ToString()] = summary;
        }
        s.UpdatePlayer("record", list);
        return null;
    }

    /// <summary>{id}: a record's frames, to play it back (ON_PLAYBACK {id, record}).</summary>
    static string Playback(Session s, JObject args)
    {
        BattleRecord r = records.Find(x => x.id == (int)args["id"] && x.owners.Contains(s.player));
        if (r == null)
            return "record-not-exist";
        s.Push(SocketCmd.ON_PLAYBACK, new JObject { ["id"] = r.id, ["record"] = r.frames });
        return null;
    }

    /// <summary>{record}: shares a record to the player's clan: its members may play it back.</summary>
    static string GuildShare(Session s, JObject args)
    {
        Guild g = GuildOf(s.player);
        if (g == null)
            return "not-in-clan";
        BattleRecord r = records.Find(x => x.id == (int)args["record"] && x.owners.Contains(s.player));
        if (r == null)
            return "record-not-exist";
        if (r.shared)
            return "record-already-shared";
        r.shared = true;
        foreach (Player p in MembersOf(g).Where(p => p != null && !r.owners.Contains(p)))
        {
            r.owners.Add(p);
            PushPlayer(p, new JObject { ["recordUpdate"] = true });
        }
        return null;
    }
}
