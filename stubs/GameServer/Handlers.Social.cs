// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

/// <summary>
/// Friends: requests by id or name, accepting, declining (the asker waits declineSeconds before
/// asking again), removing, private chat (kept for a friend offline until he is back), invitations
/// to a private room or a team, and each friend's state (online, in a match, playing) kept up to
/// date in the friends' lists. The notices that reach the client (NoticeWin) go as ON_NOTICE.
/// </summary>
static partial class Handlers
{
    const int declineSeconds = 600;
    const int chatLengthLimit = 100;

    // Who may not ask whom again until when, after a decline.
    static readonly Dictionary<Tuple<int, int>, DateTime> declined = new Dictionary<Tuple<int, int>, DateTime>();
    // Chats for a player not connected, delivered when he is.
    static readonly Dictionary<int, List<JObject>> pendingChats = new Dictionary<int, List<JObject>>();
    // The players that have friends, with how their friends last saw them.
    static readonly Dictionary<Player, string> seenByFriends = new Dictionary<Player, string>();
    static Timer socialTicker;

    static partial void AddSocial()
    {
        table[SocketCmd.FRIEND_REQUEST] = FriendRequest;
        table[SocketCmd.FRIEND_ACCEPT] = FriendAccept;
        table[SocketCmd.FRIEND_DECLINE] = FriendDecline;
        table[SocketCmd.FRIEND_REMOVE] = FriendRemove;
        table[SocketCmd.FRIEND_CHAT] = FriendChat;
        table[SocketCmd.MATCH_INVITE] = MatchInvite;
        table[SocketCmd.TEAM_REQUEST] = (s, a) => Invite(s, a, "notice_team_request", null);
        table[SocketCmd.TEAM_CHALLENGE] = (s, a) => Invite(s, a, "notice_team_request", new JObject { ["challenge"] = (string)a["challenge"] });
        table[SocketCmd.TEAM_DECLINE] = (s, a) => Invite(s, a, "notice_team_declined", null);
        table[SocketCmd.TEAM_ACCEPT] = TeamAccept;
        AddGuilds();
        AddMentors();
        socialTicker = new Timer(_ => { lock (Program.sync) SocialTick(); }, null, 1000, 1000);
    }

    static partial void AddGuilds();
    static partial void AddMentors();

    static Player PlayerById(int id)
    {
        return Players.Find(p => p.id == id);
    }

    static string Nickname(Player p)
    {
        return (string)p.data["nickname"];
    }

    static JObject Keyed(Player p, string key)
    {
        var o = p.data[key] as JObject;
        if (o == null)
            p.data[key] = o = new JObject();
        return o;
    }

    static JObject Friends(Player p)
    {
        return Keyed(p, "friendsInfo");
    }

    /// <summary>A NoticeWin notice of that type from someone, with more fields (all as strings).</summary>
    static void Notice(Player to, string type, Player from, JObject more = null)
    {
        var body = new JObject { ["type"] = type, ["id"] = from.id.ToString(), ["name"] = Nickname(from) };
        if (more != null)
            foreach (var pair in more)
                body[pair.Key] = pair.Value.ToString();
        to.session?.Push(SocketCmd.ON_NOTICE, body);
    }

    static void PushPlayer(Player p, JObject playerData)
    {
        p.session?.Update(new JObject { ["playerData"] = playerData });
    }

    // PlayerState: IDLE 0, ENLIST 1, PRIVATE 2, PLAYING 3.
    static JObject FriendView(Player p)
    {
        Room room = RoomOf(p);
        int state = room != null ? (room.playing ? 3 : room.type == 6 ? 2 : 1) : queues.Values.Any(q => q.Any(e => e.Key == p)) ? 1 : 0;
        return new JObject
        {
            ["id"] = p.id,
            ["name"] = Nickname(p),
            ["lv"] = Level((int)p.data["exp"]),
            ["currentHero"] = p.data["currentHero"],
            ["score"] = p.data["score"],
            ["online"] = p.session != null,
            ["state"] = state,
            ["playingRoom"] = room != null && room.playing ? room.name : string.Empty,
        };
    }

    // Each second: a player whose state changed is shown so in his friends' lists, and the chats
    // kept for a player who came back reach him.
    static void SocialTick()
    {
        foreach (Player p in seenByFriends.Keys.ToList())
        {
            JObject view = FriendView(p);
            string seen = view.ToString();
            if (seenByFriends[p] == seen)
                continue;
            seenByFriends[p] = seen;
            foreach (var pair in Friends(p))
            {
                Player friend = PlayerById(int.Parse(pair.Key));
                Friends(friend)[p.id.ToString()] = view.DeepClone();
                PushPlayer(friend, new JObject { ["friend"] = view.DeepClone() });
            }
        }
        GuildTick();
        foreach (int id in pendingChats.Keys.ToList())
        {
            Session session = PlayerById(id).session;
            if (session == null)
                continue;
            foreach (JObject chat in pendingChats[id])
                session.Push(SocketCmd.ON_FRIEND_CHAT, chat);
            pendingChats.Remove(id);
        }
    }

    /// <summary>{target, type}: asks the player of that id (type "id") or nickname (type "name") to be friends.</summary>
    static string FriendRequest(Session s, JObject args)
    {
        string target = ((string)args["target"] ?? string.Empty).Trim();
        int id;
        Player p = (string)args["type"] == "name" ? Players.Find(x => Nickname(x) == target)
            : int.TryParse(target, out id) ? PlayerById(id) : null;
        if (p == null)
            return "player-not-exist";
        if (p == s.player)
            return "friend-self";
        if (Friends(s.player)[p.id.ToString()] != null)
            return "friend-exist";
        if (Friends(s.player).Count >= (int)s.player.data["friendsLimit"])
            return "friend-needmore";
        DateTime until;
        if (declined.TryGetValue(Tuple.Create(s.player.id, p.id), out until) && until > DateTime.UtcNow)
            return "friend-request-declined";
        JObject requests = Keyed(p, "friendRequest");
        requests[s.player.id.ToString()] = new JObject { ["name"] = Nickname(s.player), ["hero"] = s.player.data["currentHero"], ["date"] = Now() };
        PushPlayer(p, new JObject { ["friendRequest"] = requests.DeepClone() });
        Notice(p, "notice_friend_request", s.player);
        return null;
    }

    /// <summary>{id}: accepts that player's request; both lists get the other.</summary>
    static string FriendAccept(Session s, JObject args)
    {
        Player me = s.player, p = PlayerById((int)args["id"]);
        JObject requests = Keyed(me, "friendRequest");
        if (p == null || requests[p.id.ToString()] == null)
            return "friend-request-not-exist";
        if (Friends(me).Count >= (int)me.data["friendsLimit"])
            return "friend-needmore";
        if (Friends(p).Count >= (int)p.data["friendsLimit"])
            return "friend-target-full";
        requests.Remove(p.id.ToString());
        Keyed(p, "friendRequest").Remove(me.id.ToString());
        foreach (var pair in new[] { Tuple.Create(me, p), Tuple.Create(p, me) })
        {
            JObject view = FriendView(pair.Item2);
            Friends(pair.Item1)[pair.Item2.id.ToString()] = view;
            seenByFriends[pair.Item2] = view.ToString();
            PushPlayer(pair.Item1, new JObject { ["friend"] = view.DeepClone(), ["friendRequest"] = Keyed(pair.Item1, "friendRequest").DeepClone() });
        }
        Notice(p, "notice_friend_accept", me);
        return null;
    }

    /// <summary>{id}: declines that player's request; he may ask again after declineSeconds.</summary>
    static string FriendDecline(Session s, JObject args)
    {
        Player p = PlayerById((int)args["id"]);
        JObject requests = Keyed(s.player, "friendRequest");
        if (p == null || requests[p.id.ToString()] == null)
            return "friend-request-not-exist";
        requests.Remove(p.id.ToString());
        PushPlayer(s.player, new JObject { ["friendRequest"] = requests.DeepClone() });
        declined[Tuple.Create(p.id, s.player.id)] = DateTime.UtcNow.AddSeconds(declineSeconds);
        Notice(p, "notice_friend_declined", s.player, new JObject { ["second"] = declineSeconds });
        return null;
    }

    /// <summary>{id}: the two are friends no more.</summary>
    static string FriendRemove(Session s, JObject args)
    {
        Player p = PlayerById((int)args["id"]);
        if (p == null || !Friends(s.player).Remove(p.id.ToString()))
            return "friend-not-exist";
        Friends(p).Remove(s.player.id.ToString());
        PushPlayer(s.player, new JObject { ["friend-"] = p.id });
        PushPlayer(p, new JObject { ["friend-"] = s.player.id });
        return null;
    }

    /// <summary>{id, msg}: a chat to a friend; both get it (ON_FRIEND_CHAT), he when he is connected.</summary>
    static string FriendChat(Session s, JObject args)
    {
        Player p = PlayerById((int)args["id"]);
        string msg = ((string)args["msg"] ?? string.Empty).Trim();
        if (p == null || Friends(s.player)[p.id.ToString()] == null)
            return "friend-not-exist";
        if (msg.Length == 0 || msg.Length > chatLengthLimit)
            return "chat-too-long";
        var chat = new JObject { ["p"] = s.player.id, ["n"] = Nickname(s.player), ["t"] = 0, ["c"] = s.player.data["currentHero"].ToString(), ["m"] = msg, ["time"] = Now() };
        s.Push(SocketCmd.ON_FRIEND_CHAT, new JObject { ["friend"] = p.id, ["chat"] = chat });
        if (!pendingChats.ContainsKey(p.id))
            pendingChats[p.id] = new List<JObject>();
        pendingChats[p.id].Add(new JObject { ["friend"] = s.player.id, ["chat"] = chat.DeepClone() });
        SocialTick();
        return null;
    }

    /// <summary>{id, room}: invites a friend into the private room the player is in.</summary>
    static string MatchInvite(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        if (room == null || room.type != 6 || room.name != (string)args["room"])
            return "room-not-exist";
        return Invite(s, args, "notice_game_invite", new JObject { ["room"] = room.name });
    }

    // A notice to a friend who is connected.
    static string Invite(Session s, JObject args, string notice, JObject more)
    {
        Player p = PlayerById((int)args["id"]);
        if (p == null || Friends(s.player)[p.id.ToString()] == null)
            return "friend-not-exist";
        if (p.session == null)
            return "friend-offline";
        Notice(p, notice, s.player, more);
        return null;
    }

    /// <summary>
    /// {id}: joins the friend who asked to team up: the two play a 2v2 on one side, against AI
    /// seats, unless one of them is in a match already.
    /// </summary>
    static string TeamAccept(Session s, JObject args)
    {
        Player p = PlayerById((int)args["id"]);
        if (p == null || p.session == null)
            return "friend-offline";
        if (FriendView(p)["state"].Value<int>() != 0 || FriendView(s.player)["state"].Value<int>() != 0)
            return "already-in-match";
        TeamBattle(p, s.player);
        return null;
    }

    // A team of two (the host and the one who accepted) against two AI seats.
    static void TeamBattle(Player host, Player mate)
    {
        var room = new Room { name = NewRoomName(), type = 5, master = host.id, arena = ArenaOf(host) };
        room.seats[0] = HumanSeat(host);
        room.seats[2] = HumanSeat(mate);
        AddAI(room, 1);
        AddAI(room, 3);
        rooms.Add(room);
        StartBattle(room);
    }
}
