// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

/// <summary>One of a room's four seats: a player, or an AI when player is null.</summary>
class Seat
{
    public Player player;
    // The seat as the client reads it (ServerRoomPlayer): id, name, hero, troops, ai, ...
    public JObject info;
    public bool ready;
    // The battle: the troop it sends, its money, income and population, its hero's hp (1/10000).
    public int selected;
    public float money, income;
    public int population;
    public int hp;
    public uint hero;

    public int id { get { return (int)info["id"]; } }
    // Seats 0 and 2 are the left side, 1 and 3 the right.
    public static int Side(int index) { return index % 2; }
}

class Room
{
    public string name;
    // DFE.RoomType: 5 quick match, 6 private room, 10 challenge.
    public int type;
    // DFE.GameMode: 0 normal, 1 mono troop, 11 manual.
    public int mode;
    public int arena = 1, bet, master, terrain, challenge;
    // MatchingData's state while it is a private room being prepared.
    public int state;
    public bool pub, maxIncome, playing;
    public long created;
    public readonly Seat[] seats = new Seat[4];
    // The battle: its time (ms), the time to the next round (s), the troops born and dead since
    // the last frame, chats and hero skills to hand on, who liked whom.
    public int gameTime, nextUid;
    public float roundLeft;
    public readonly List<uint> born = new List<uint>(), dead = new List<uint>();
    public readonly JArray chats = new JArray(), skills = new JArray();
    public readonly JObject like = new JObject();
    // The frames relayed (for the battle's record), and who watches it live.
    public readonly JArray frames = new JArray();
    public readonly List<Player> watchers = new List<Player>();
    // What the next frames carry besides the troops (Handlers.NextFrame), and the stakes paid.
    public readonly List<JProperty> next = new List<JProperty>();
    public int pot;

    public IEnumerable<Seat> Humans { get { return seats.Where(s => s != null && s.player != null); } }
}

/// <summary>
/// The matches: the quick match queues (a partner, or AI seats after a wait), private rooms
/// (listed, joined, readied, started), challenges against an AI hero, and the battle of a room:
/// the room keeps each seat's money, income and population, sends the troops it can pay for,
/// and hands the master's deaths and heroes' hp on to the others in frames (100 ms) until one
/// side's heroes have fallen; then each player gets its result.
/// </summary>
static partial class Handlers
{
    const int TICK_MS = 100;
    const float ROUND_TIME = 30.99f;
    // AI seats fill a quick match after this wait (--ai-wait SECONDS); --battle-limit SECONDS
    // ends a battle then, the side whose heroes have more hp left winning (the left on a tie).
    static readonly float aiWait = Switch("--ai-wait", 10f);
    static readonly float battleLimit = Switch("--battle-limit", 0f);

    static readonly List<Room> rooms = new List<Room>();
    // Players waiting for a quick match, by GameMode, with when they enlisted.
    static readonly Dictionary<int, List<KeyValuePair<Player, DateTime>>> queues = new Dictionary<int, List<KeyValuePair<Player, DateTime>>>();
    static Timer ticker;

    static float Switch(string name, float fallback)
    {
        string[] args = Environment.GetCommandLineArgs();
        int at = Array.IndexOf(args, name);
        return at >= 0 && at + 1 < args.Length ? Number(args[at + 1], fallback) : fallback;
    }

    static partial void AddMatches()
    {
        table[SocketCmd.ENLIST] = Enlist;
        table[SocketCmd.UNLIST] = Unlist;
        table[SocketCmd.ROOM_LEAVE] = RoomLeave;
        table[SocketCmd.TROOP_SELECT] = TroopSelect;
        table[SocketCmd.ROOM_SYNC] = RoomSync;
        table[SocketCmd.ROOM_CHAT] = RoomChat;
        table[SocketCmd.HERO_SKILL_TRIGGER] = HeroSkill;
        table[SocketCmd.LIKE] = Like;
        table[SocketCmd.PRIVATE_MATCH_LIST] = PrivateMatchList;
        table[SocketCmd.CREATE_PRIVATE_MATCH] = CreatePrivateMatch;
        table[SocketCmd.JOIN_PRIVATE_MATCH] = JoinPrivateMatch;
        table[SocketCmd.LEAVE_PRIVATE_MATCH] = LeavePrivateMatch;
        table[SocketCmd.PRIVATE_CHOOSE_SIDE] = PrivateChooseSide;
        table[SocketCmd.UPDATE_MATCHING_READY] = (s, a) => Master(s, false, r =>
        {
            if ((bool)a["ready"] && !CanPay(r, s.player))
                return "bet-not-enough";
            SeatOf(r, s.player).ready = (bool)a["ready"];
            return null;
        });
        table[SocketCmd.UPDATE_MATCHING_STATE] = UpdateMatchingState;
        table[SocketCmd.UPDATE_MATCHING_PUBLIC] = (s, a) => Master(s, true, r => { r.pub = (bool)a["pub"]; return null; });
        table[SocketCmd.UPDATE_MATCHING_MAX_INCOME] = (s, a) => Master(s, true, r => { r.maxIncome = (bool)a["maxIncome"]; return null; });
        table[SocketCmd.UPDATE_MATCHING_ARENA] = (s, a) => Master(s, true, r => { r.arena = (int)a["arena"]; return null; });
        table[SocketCmd.UPDATE_MATCHING_KICK] = UpdateMatchingKick;
        table[SocketCmd.UPDATE_MATCHING_AI_ADD] = (s, a) => Master(s, true, r => AddAI(r, Array.IndexOf(r.seats, null)));
        table[SocketCmd.CHALLENGE] = Challenge;
        table[SocketCmd.CHALLENGE_ACCEPT] = ChallengeAccept;
        AddBattle();
        ticker = new Timer(_ => { lock (Program.sync) Tick(); }, null, TICK_MS, TICK_MS);
    }

    //--------------------------------------------------------------------------
    // seats

    static Room RoomOf(Player p)
    {
        return rooms.Find(r => SeatOf(r, p) != null);
    }

    static Seat SeatOf(Room room, Player p)
    {
        return room.seats.FirstOrDefault(s => s != null && s.player == p);
    }

    static Seat HumanSeat(Player p)
    {
        JObject d = p.data;
        int hero = (int?)d["currentHero"] ?? 1001;
        JToken heroInfo = d["heroList"]?[hero.ToString()];
        return new Seat
        {
            player = p,
            info = new JObject
            {
                ["id"] = p.id,
                ["name"] = d["nickname"],
                ["title"] = string.Empty,
                ["country"] = string.Empty,
                ["gold"] = d["gold"],
                ["crystal"] = d["crystal"],
                ["score"] = d["score"],
                ["hero"] = new JObject { ["id"] = hero, ["level"] = (int?)heroInfo?["level"] ?? 1, ["skillLevel"] = (int?)heroInfo?["skillLevel"] ?? 1 },
                ["troops"] = d["troopSelected"]?.DeepClone() ?? new JArray(0, 1, 2, 3, 4, 5),
                ["skill"] = 3,
                ["ai"] = false,
            },
        };
    }

    static Seat AISeat(int index, int hero)
    {
        return new Seat
        {
            ready = true,
            info = new JObject
            {
                ["id"] = 1000000 + index,
                ["name"] = "ai-name",
                ["hero"] = new JObject { ["id"] = hero, ["level"] = 1, ["skillLevel"] = 1 },
                ["troops"] = new JArray(0, 1, 2, 3, 4, 5),
                ["skill"] = 3,
                ["ai"] = true,
                ["ready"] = true,
            },
        };
    }

    static string AddAI(Room room, int index)
    {
        if (index < 0)
            return "room-full";
        room.seats[index] = AISeat(index, 1002);
        return null;
    }

    static JArray SeatsJson(Room room)
    {
        var list = new JArray();
        foreach (Seat seat in room.seats)
        {
            if (seat == null)
                list.Add(new JObject { ["id"] = 0 });
            else
            {
                var info = (JObject)seat.info.DeepClone();
                info["ready"] = seat.ready || room.master == seat.id;
                list.Add(info);
            }
        }
        return list;
    }

    // The room's state as a player who enters it gets it (RoomData).
    static JObject RoomJson(Room room)
    {
        return new JObject
        {
            ["name"] = room.name,
            ["created"] = room.created,
            ["state"] = 2,
            ["type"] = room.type,
            ["mode"] = room.mode,
            ["bet"] = room.bet,
            ["arena"] = room.arena,
            ["terrain"] = room.terrain,
            ["master"] = room.master,
            ["maxIncome"] = room.maxIncome,
            ["players"] = SeatsJson(room),
        };
    }

    static void Push(Room room, SocketCmd cmd, JObject data)
    {
        foreach (Seat seat in room.Humans)
            seat.player.session?.Push(cmd, data);
        foreach (Player watcher in room.watchers)
            watcher.session?.Push(cmd, data);
    }

    static void Update(Room room, JObject msgData)
    {
        foreach (Seat seat in room.Humans)
            seat.player.session?.Update(msgData);
    }

    //--------------------------------------------------------------------------
    // quick match

    /// <summary>{mode}: waits for a quick match (GameMode 2 is 2v2, else 1v1).</summary>
    static string Enlist(Session s, JObject args)
    {
        if (RoomOf(s.player) != null || queues.Values.Any(q => q.Any(e => e.Key == s.player)))
            return "already-in-match";
        int mode = (int)args["mode"] == 2 ? 2 : 1;
        if (!queues.ContainsKey(mode))
            queues[mode] = new List<KeyValuePair<Player, DateTime>>();
        queues[mode].Add(new KeyValuePair<Player, DateTime>(s.player, DateTime.UtcNow));
        return null;
    }

    static string Unlist(Session s, JObject args)
    {
        foreach (var q in queues.Values)
            q.RemoveAll(e => e.Key == s.player);
        return null;
    }

    // Pairs the players waiting (the first come first), or gives the longest waiting their
    // match with AI seats once aiWait has passed; a player no longer connected leaves the queue.
    static void Match()
    {
        foreach (var pair in queues)
        {
            List<KeyValuePair<Player, DateTime>> q = pair.Value;
            q.RemoveAll(e => e.Key.session == null);
            int need = pair.Key == 2 ? 4 : 2;
            while (q.Count >= need || q.Count > 0 && (DateTime.UtcNow - q[0].Value).TotalSeconds >= aiWait)
            {
                var room = new Room { name = NewRoomName(), type = 5 };
                for (int i = 0; i < need; i++)
                {
                    if (i < q.Count)
                        room.seats[i] = HumanSeat(q[i].Key);
                    else
                        AddAI(room, i);
                }
                q.RemoveRange(0, Math.Min(need, q.Count));
                room.master = room.Humans.First().id;
                room.arena = ArenaOf(room.Humans.First().player);
                rooms.Add(room);
                StartBattle(room);
            }
        }
    }

    static int ArenaOf(Player p)
    {
        int score = (int)p.data["score"];
        return Rows("arenaconfig").Where(r => Number(r["score"]) <= score).Select(r => (int)Number(r["id"])).DefaultIfEmpty(1).Max();
    }

    static string NewRoomName()
    {
        string name;
        do
            name = random.Next(100000, 1000000).ToString();
        while (rooms.Any(r => r.name == name));
        return name;
    }

    //--------------------------------------------------------------------------
    // the battle

    static Dictionary<string, string> TroopRow(int id)
    {
        return Rows("troopconfig").Find(r => r["id"] == id.ToString());
    }

    static void StartBattle(Room room)
    {
        room.playing = true;
        room.created = Now();
        room.terrain = random.Next(1, 4);
        room.gameTime = 0;
        room.roundLeft = 6f;
        var arena = Rows("arenaconfig").Find(r => r["id"] == room.arena.ToString());
        for (int i = 0; i < room.seats.Length; i++)
        {
            Seat seat = room.seats[i];
            if (seat == null)
                continue;
            seat.money = 0;
            seat.income = Number(arena?[room.maxIncome ? "income_max" : "income_init"], 600);
            seat.population = (int)Number(arena?["population"], 80);
            seat.selected = (int)seat.info["troops"][0];
            seat.hp = 10000;
            seat.hero = Pack(room, i, (int)seat.info["hero"]["id"]);
            room.born.Add(seat.hero);
        }
        Push(room, SocketCmd.ON_JOIN_ROOM, new JObject { ["roomData"] = RoomJson(room) });
        Console.WriteLine("[room] {0} starts: {1}", room.name, string.Join(" v ", room.seats.Where(x => x != null).Select(x => (string)x.info["name"])));
    }

    // A troop as ServerTroop reads it: its uid, entity id and seat.
    static uint Pack(Room room, int seat, int troopId)
    {
        return (uint)(room.nextUid++ & 0xFFFF) | (uint)(troopId & 0xFFF) << 16 | (uint)seat << 28;
    }

    // Each tick: the quick match queues, then a frame of each battle; a room whose players have
    // all gone closes.
    static void Tick()
    {
        rooms.RemoveAll(r => !r.Humans.Any(h => h.player.session != null));
        Match();
        foreach (Room room in rooms.Where(r => r.playing).ToList())
            Frame(room);
    }

    // One frame: a round gives each seat its income and refills its population (the AI picks a
    // troop); each living seat sends its troop when it can pay for it.
    static void Frame(Room room)
    {
        room.gameTime += TICK_MS;
        room.roundLeft -= TICK_MS / 1000f;
        var frame = new JObject { ["gameTime"] = room.gameTime };
        bool roundUp = room.roundLeft <= 0f;
        if (roundUp)
        {
            room.roundLeft = ROUND_TIME;
            frame["time"] = ROUND_TIME;
        }
        float incomeMax = Number(Rows("arenaconfig").Find(r => r["id"] == room.arena.ToString())?["income_max"], 8000);
        int populationMax = (int)Number(Rows("arenaconfig").Find(r => r["id"] == room.arena.ToString())?["population"], 80);
        var gamers = new JObject();
        for (int i = 0; i < room.seats.Length; i++)
        {
            Seat seat = room.seats[i];
            if (seat == null)
                continue;
            if (roundUp)
            {
                seat.money += seat.income;
                seat.population = populationMax;
                if (seat.player == null)
                    seat.selected = (int)seat.info["troops"][random.Next(((JArray)seat.info["troops"]).Count)];
            }
            var row = TroopRow(seat.selected);
            if (seat.hp > 0 && row != null && seat.money >= Number(row["cost"]) && seat.population >= Number(row["population"]))
            {
                seat.money -= Number(row["cost"]);
                seat.population -= (int)Number(row["population"]);
                seat.income = Math.Min(seat.income + Number(row["income"]), incomeMax);
                room.born.Add(Pack(room, i, seat.selected));
            }
            gamers[seat.id.ToString()] = new JObject { ["m"] = (int)seat.money, ["i"] = (int)seat.income, ["p"] = seat.population, ["hp"] = seat.hp };
        }
        frame["gamers"] = gamers;
        if (room.born.Count + room.dead.Count > 0)
            frame["troops"] = new JArray(new JArray(room.born), new JArray(room.dead));
        if (room.chats.Count > 0)
            frame["chats"] = room.chats.DeepClone();
        if (room.skills.Count > 0)
            frame["skill"] = room.skills.DeepClone();
        room.born.Clear();
        room.dead.Clear();
        room.chats.Clear();
        room.skills.Clear();
        NextFrame(room, frame);
        room.frames.Add(frame);
        Push(room, SocketCmd.ON_ROOM_FRAME, new JObject { ["roomData"] = frame });
        if (room.playing && battleLimit > 0 && room.gameTime >= battleLimit * 1000)
        {
            int[] hp = new int[2];
            for (int i = 0; i < room.seats.Length; i++)
                if (room.seats[i] != null) hp[Seat.Side(i)] += room.seats[i].hp;
            int winner = hp[1] > hp[0] ? 1 : 0;
            for (int i = 0; i < room.seats.Length; i++)
                if (room.seats[i] != null && Seat.Side(i) != winner) Fall(room, room.seats[i]);
            Finish(room, winner);
        }
    }

    static Seat PlayingSeat(Session s, out Room room)
    {
        room = RoomOf(s.player);
        return room != null && room.playing ? SeatOf(room, s.player) : null;
    }

    /// <summary>{troop}: the troop the player's seat sends, one of its deck.</summary>
    static string TroopSelect(Session s, JObject args)
    {
        Room room;
        Seat seat = PlayingSeat(s, out room);
        int troop = (int)args["troop"];
        if (seat != null && seat.info["troops"].Any(t => (int)t == troop))
            seat.selected = troop;
        return null;
    }

    /// <summary>
    /// {dead, hp}: the master's game reports the troops that died and each player's hero hp
    /// (1/10000); a side whose heroes have all fallen loses.
    /// </summary>
    static string RoomSync(Session s, JObject args)
    {
        Room room;
        Seat seat = PlayingSeat(s, out room);
        if (seat == null || room.master != seat.id)
            return null;
        foreach (JToken id in (JArray)args["dead"])
            room.dead.Add((uint)(int)id);
        foreach (var pair in (JObject)args["hp"])
        {
            Seat target = room.seats.FirstOrDefault(x => x != null && x.id.ToString() == pair.Key);
            if (target != null)
                target.hp = (int)pair.Value;
        }
        CheckEnd(room);
        return null;
    }

    // The seat's hero falls on every side's game.
    static void Fall(Room room, Seat seat)
    {
        seat.hp = 0;
        room.dead.Add(seat.hero);
    }

    static void CheckEnd(Room room)
    {
        bool[] alive = new bool[2];
        for (int i = 0; i < room.seats.Length; i++)
        {
            if (room.seats[i] != null && room.seats[i].hp > 0)
                alive[Seat.Side(i)] = true;
        }
        if (!alive[0] || !alive[1])
            Finish(room, alive[0] ? 0 : 1);
    }

    /// <summary>
    /// The battle's end: a win gives 10 exp, the arena's gold, 30 score and a chest (in an empty
    /// slot of four); a loss 5 exp and takes 10 score. The statistics of the room's size (1v1 or
    /// 2v2), the win streak and the best score follow, and the daily battle (and win) tasks. Each
    /// player's result goes with its state, then onRoomResult.
    /// </summary>
    static void Finish(Room room, int winner)
    {
        room.playing = false;
        PayStakes(room, winner);
        Update(room, new JObject { ["playerData"] = new JObject { ["playingRoom"] = null } });
        Frame(room);
        var arena = Rows("arenaconfig").Find(r => r["id"] == room.arena.ToString());
        string size = room.seats.Count(x => x != null) > 2 ? "2v2" : "1v1";
        for (int i = 0; i < room.seats.Length; i++)
        {
            Seat seat = room.seats[i];
            if (seat == null || seat.player == null)
                continue;
            JObject d = seat.player.data;
            bool win = Seat.Side(i) == winner;
            int exp = win ? 10 : 5, gold = win ? (int)Number(arena?["gold"], 20) : 0, score = win ? 30 : -Math.Min(10, (int)d["score"]);
            d[win ? "win" : "lose"] = (int)d[win ? "win" : "lose"] + 1;
            d["exp"] = (int)d["exp"] + exp;
            d["gold"] = (int)d["gold"] + gold;
            d["score"] = (int)d["score"] + score;
            d[(win ? "win" : "lose") + size] = (int)d[(win ? "win" : "lose") + size] + 1;
            d["curAllWin"] = win ? (int)d["curAllWin"] + 1 : 0;
            d["maxAllWin"] = Math.Max((int)d["maxAllWin"], (int)d["curAllWin"]);
            d["maxScore"] = Math.Max((int)d["maxScore"], (int)d["score"]);
            foreach (string task in win ? new[] { "battle", "win" } : new[] { "battle" })
                Progress(seat.player, task, 1);
            var chests = (JArray)(d["chestList"] ?? (d["chestList"] = new JArray()));
            int slot = chests.ToList().FindIndex(c => c.Type == JTokenType.Null);
            var chest = new JObject { ["level"] = random.Next(1, 4), ["arena"] = room.arena, ["unlock"] = null };
            if (win && slot >= 0)
                chests[slot] = chest;
            else if (win && chests.Count < 4)
                chests.Add(chest);
            var playerData = new JObject();
            foreach (string key in new[] { "win", "lose", "win" + size, "lose" + size, "curAllWin", "maxAllWin", "maxScore", "exp", "gold", "score", "chestList" })
                playerData[key] = d[key].DeepClone();
            seat.player.session?.Update(new JObject
            {
                ["playerData"] = playerData,
                ["roomData"] = new JObject
                {
                    ["state"] = 3,
                    ["gameResult"] = new JObject { ["id"] = seat.id, ["isWin"] = win, ["gold"] = gold, ["exp"] = exp, ["score"] = score },
                },
            });
            seat.player.session?.Push(SocketCmd.ON_ROOM_RESULT, null);
        }
        SaveRecord(room, winner);
        Console.WriteLine("[room] {0} over: side {1} wins", room.name, winner);
    }

    /// <summary>
    /// Leaves the room after its battle; a player leaving a battle still going gives its hero up.
    /// </summary>
    static string RoomLeave(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        if (room == null)
            return null;
        Seat seat = SeatOf(room, s.player);
        if (room.playing)
        {
            Fall(room, seat);
            CheckEnd(room);
        }
        room.seats[Array.IndexOf(room.seats, seat)] = null;
        if (!room.Humans.Any())
            rooms.Remove(room);
        return null;
    }

    /// <summary>{channel, msg}: a chat in the battle, or to the private room being prepared.</summary>
    static string RoomChat(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        if (room == null)
            return null;
        if (room.playing)
            room.chats.Add(new JObject { ["id"] = s.player.id, ["msg"] = args["msg"], ["channel"] = args["channel"] });
        else
            Push(room, SocketCmd.ON_ROOM_CHAT, new JObject { ["id"] = s.player.id, ["name"] = s.player.data["nickname"], ["msg"] = args["msg"] });
        return null;
    }

    /// <summary>The player's hero casts its skill, while it has casts left.</summary>
    static string HeroSkill(Session s, JObject args)
    {
        Room room;
        Seat seat = PlayingSeat(s, out room);
        if (seat != null && (int)seat.info["skill"] > 0)
        {
            seat.info["skill"] = (int)seat.info["skill"] - 1;
            room.skills.Add(seat.id);
        }
        return null;
    }

    /// <summary>{id}: likes another player of the room (once), shown to all.</summary>
    static string Like(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        string id = (string)args["id"];
        if (room == null || id == s.player.id.ToString())
            return null;
        var likers = (JArray)(room.like[id] ?? (room.like[id] = new JArray()));
        if (!likers.Any(x => (int)x == s.player.id))
            likers.Add(s.player.id);
        Update(room, new JObject { ["roomData"] = new JObject { ["like"] = room.like.DeepClone() } });
        return null;
    }

    //--------------------------------------------------------------------------
    // private rooms

    // Pushes the room to its players (matchingData), and onMatchingInfo.
    static void SendMatching(Room room)
    {
        int[] sides = new int[2];
        for (int i = 0; i < room.seats.Length; i++)
            if (room.seats[i] != null) sides[Seat.Side(i)]++;
        var data = new JObject
        {
            ["name"] = room.name,
            ["state"] = room.state,
            ["mode"] = room.mode,
            ["bet"] = room.bet,
            ["arena"] = room.arena,
            ["master"] = room.master,
            ["maxIncome"] = room.maxIncome,
            ["pub"] = room.pub,
            ["is1v1"] = sides[0] + sides[1] == 2,
            ["ready"] = IsReady(room),
            ["players"] = SeatsJson(room),
        };
        Update(room, new JObject { ["matchingData"] = data });
        Push(room, SocketCmd.ON_MATCHING_INFO, null);
    }

    /// <summary>
    /// Both sides hold as many players (one or two), and in a room with a stake all but the master
    /// are ready.
    /// </summary>
    static bool IsReady(Room room)
    {
        int[] sides = new int[2];
        for (int i = 0; i < room.seats.Length; i++)
            if (room.seats[i] != null) sides[Seat.Side(i)]++;
        return sides[0] > 0 && sides[0] == sides[1] && (room.bet == 0 || room.seats.All(x => x == null || x.ready || x.id == room.master));
    }

    // A request of the player's private room being prepared (only its master's when master is
    // set): the change, then the room pushed to its players.
    static string Master(Session s, bool master, Func<Room, string> change)
    {
        Room room = RoomOf(s.player);
        if (room == null || room.type != 6 || room.playing)
            return "room-not-exist";
        if (master && room.master != s.player.id)
            return "not-room-master";
        if (room.state != 0)
            return "room-started";
        string error = change(room);
        if (error == null)
            SendMatching(room);
        return error;
    }

    /// <summary>The public private rooms that wait for players (serverData.privateMatchDic).</summary>
    static string PrivateMatchList(Session s, JObject args)
    {
        var dic = new JObject();
        foreach (Room room in rooms.Where(r => r.type == 6 && r.pub && !r.playing))
        {
            dic[room.name] = new JObject
            {
                ["name"] = room.name,
                ["master"] = room.seats.First(x => x != null && x.id == room.master).info["name"],
                ["arena"] = room.arena,
                ["mode"] = room.mode,
                ["state"] = room.state,
                ["num"] = room.seats.Count(x => x != null),
                ["max"] = room.seats.Length,
                ["bet"] = room.bet,
                ["pub"] = room.pub,
                ["max_income"] = room.maxIncome,
            };
        }
        s.Update(new JObject { ["serverData"] = new JObject { ["privateMatchDic"] = dic } });
        return null;
    }

    /// <summary>{mode}: a new private room with the player as its master (level private_match_level_limit).</summary>
    static string CreatePrivateMatch(Session s, JObject args)
    {
        if (RoomOf(s.player) != null)
            return "already-in-match";
        if (Level((int)s.player.data["exp"]) < GameConfig("private_match_level_limit", 5))
            return "feature-limit-level";
        var room = new Room { name = NewRoomName(), type = 6, mode = (int)args["mode"], master = s.player.id, bet = privateBet };
        if (!CanPay(room, s.player))
            return "bet-not-enough";
        room.seats[0] = HumanSeat(s.player);
        rooms.Add(room);
        SendMatching(room);
        Console.WriteLine("[room] {0} made private room {1}", s.player.data["nickname"], room.name);
        return null;
    }

    // PlayerData.GetLv: level n starts at n*(n-1)/2 exp, up to 30.
    static int Level(int exp)
    {
        return Math.Min(30, (int)(Math.Sqrt(2 * exp + 0.25) - 0.5) + 1);
    }

    /// <summary>{room}: joins a private room by its number, on the first free seat.</summary>
    static string JoinPrivateMatch(Session s, JObject args)
    {
        Room room = rooms.Find(r => r.type == 6 && r.name == ((string)args["room"] ?? string.Empty).Trim());
        if (room == null)
            return "room-not-exist";
        if (RoomOf(s.player) != null)
            return "already-in-match";
        if (room.playing || room.state != 0)
            return "room-started";
        int index = Array.IndexOf(room.seats, null);
        if (index < 0)
            return "room-full";
        if (ArenaOf(s.player) < room.arena)
            return "arena-not-enough";
        if (!CanPay(room, s.player))
            return "bet-not-enough";
        room.seats[index] = HumanSeat(s.player);
        Push(room, SocketCmd.ON_ROOM_CHAT, new JObject { ["id"] = s.player.id, ["name"] = s.player.data["nickname"], ["msg"] = "room-join" });
        SendMatching(room);
        return null;
    }

    /// <summary>Leaves the private room; its master's role goes to the next player, an empty room closes.</summary>
    static string LeavePrivateMatch(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        if (room == null || room.type != 6 || room.playing)
            return "room-not-exist";
        Remove(room, Array.IndexOf(room.seats, SeatOf(room, s.player)));
        return null;
    }

    // Takes a seat out of a private room being prepared: its player is told (onMatchingLeave).
    static void Remove(Room room, int index)
    {
        Player player = room.seats[index].player;
        room.seats[index] = null;
        room.state = 0;
        player?.session?.Push(SocketCmd.ON_MATCHING_LEAVE, null);
        if (!room.Humans.Any())
        {
            rooms.Remove(room);
            return;
        }
        if (player != null && room.master == player.id)
            room.master = room.Humans.First().id;
        SendMatching(room);
    }

    /// <summary>{side}: moves the player to a free seat of that side (0 left, 1 right).</summary>
    static string PrivateChooseSide(Session s, JObject args)
    {
        int side = (int)args["side"];
        return Master(s, false, room =>
        {
            int from = Array.IndexOf(room.seats, SeatOf(room, s.player));
            if (Seat.Side(from) == side)
                return null;
            int to = Enumerable.Range(0, room.seats.Length).FirstOrDefault(i => Seat.Side(i) == side && room.seats[i] == null, -1);
            if (to < 0)
                return "room-full";
            room.seats[to] = room.seats[from];
            room.seats[from] = null;
            room.seats[to].ready = false;
            return null;
        });
    }

    /// <summary>
    /// {state}: the master's start: READY once the room is ready (the players count down), then
    /// START begins the battle.
    /// </summary>
    static string UpdateMatchingState(Session s, JObject args)
    {
        int state = (int)args["state"];
        Room room = RoomOf(s.player);
        if (room == null || room.type != 6 || room.playing)
            return "room-not-exist";
        if (room.master != s.player.id)
            return "not-room-master";
        if (!IsReady(room))
            return "room-not-ready";
        if (room.Humans.Any(h => !CanPay(room, h.player)))
            return "bet-not-enough";
        if (state == 1 && room.state == 0)
        {
            room.state = 1;
            SendMatching(room);
            return null;
        }
        if (state == 2 && room.state == 1)
        {
            room.state = 2;
            // Each side's players take its first seats, so a 1v1 plays on seats 0 and 1.
            for (int side = 0; side < 2; side++)
            {
                Seat[] players = new[] { room.seats[side], room.seats[side + 2] }.Where(x => x != null).ToArray();
                room.seats[side] = players[0];
                room.seats[side + 2] = players.Length > 1 ? players[1] : null;
            }
            TakeStakes(room);
            StartBattle(room);
            return null;
        }
        return "room-not-ready";
    }

    /// <summary>{index}: the master takes a player or an AI off a seat.</summary>
    static string UpdateMatchingKick(Session s, JObject args)
    {
        int index = (int)args["index"];
        return Master(s, true, room =>
        {
            if (index < 0 || index >= room.seats.Length || room.seats[index] == null || room.seats[index].id == room.master)
                return "kick-failed";
            Remove(room, index);
            return null;
        });
    }

    //--------------------------------------------------------------------------
    // challenges

    /// <summary>
    /// {challenge}: pays the challenge's gold (challengeconfig) and fights an AI hero whose income
    /// grows by a quarter with each challenge id.
    /// </summary>
    static string Challenge(Session s, JObject args)
    {
        return StartChallenge(s, s.player, null, (string)args["challenge"]);
    }

    /// <summary>
    /// {id, challenge}: a friend's team challenge accepted (the friend pays): the two on one side
    /// against two AI heroes.
    /// </summary>
    static string ChallengeAccept(Session s, JObject args)
    {
        Player friend = Players.Find(p => p.id == (int)args["id"]);
        if (friend == null || Friends(friend)[s.player.id.ToString()] == null)
            return "friend-not-exist";
        if (friend.session == null)
            return "friend-offline";
        return StartChallenge(friend.session, friend, s.player, (string)args["challenge"]);
    }

    static string StartChallenge(Session payer, Player master, Player mate, string challenge)
    {
        var row = Rows("challengeconfig").Find(r => r["id"] == challenge);
        if (row == null)
            return "challenge-not-exist";
        if (RoomOf(master) != null || mate != null && RoomOf(mate) != null)
            return "already-in-match";
        int cost = (int)Number(row["cost"]);
        if ((int)master.data["gold"] < cost)
            return "not-enough-gold";
        payer.UpdatePlayer("gold", (int)master.data["gold"] - cost);
        var room = new Room { name = NewRoomName(), type = 10, master = master.id, challenge = (int)Number(row["id"]) };
        room.seats[0] = HumanSeat(master);
        AddAI(room, 1);
        if (mate != null)
        {
            room.seats[2] = HumanSeat(mate);
            AddAI(room, 3);
        }
        rooms.Add(room);
        StartBattle(room);
        foreach (Seat ai in room.seats.Where(x => x != null && x.player == null))
            ai.income *= 1f + 0.25f * room.challenge;
        return null;
    }
}
