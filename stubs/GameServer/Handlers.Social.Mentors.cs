// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Mentors: a player asks a friend to be his mentor; the friend accepts (at most
/// mentor_apprentice_limit apprentices; not within mentor_kick_punish hours of kicking one). The
/// apprentice then works through apprenticetaskconfig: a task whose conditions are met gives its
/// bonus (shown by RewardWin) and its mentor mentor_task_point points; after the last one the
/// apprentice has finished. A mentor may kick an apprentice, an apprentice may leave (and ask no
/// one again for mentor_away_punish hours). Each side's PlayerData.mentorShip is pushed whole.
/// </summary>
static partial class Handlers
{
    // Who asked whom to be his mentor.
    static readonly HashSet<Tuple<int, int>> mentorAsked = new HashSet<Tuple<int, int>>();

    static partial void AddMentors()
    {
        table[SocketCmd.MENTOR_APPRENTICE] = MentorApprentice;
        table[SocketCmd.MENTOR_APPRENTICE_ACCEPT] = MentorApprenticeAccept;
        table[SocketCmd.MENTOR_TASK] = MentorTask;
        table[SocketCmd.MENTOR_KICK] = (s, a) =>
        {
            Player apprentice = PlayerById((int)a["id"]);
            if (apprentice == null || (int)Ship(apprentice)["mentor"] != s.player.id)
                return "mentor-not-exist";
            Ship(s.player)["kickAt"] = Now();
            Unlink(s.player, apprentice);
            return null;
        };
        table[SocketCmd.MENTOR_AWAY] = (s, a) =>
        {
            Player mentor = PlayerById((int)Ship(s.player)["mentor"]);
            if (mentor == null)
                return "mentor-not-exist";
            Ship(s.player)["awayAt"] = Now();
            Unlink(mentor, s.player);
            return null;
        };
    }

    // Each player's own part of the mentorship: mentor, mentorPoint, finish, task, kickAt,
    // awayAt and the apprentices' ids; the client gets it with the players named (PushShip).
    static readonly Dictionary<int, JObject> ships = new Dictionary<int, JObject>();

    static JObject Ship(Player p)
    {
        JObject ship;
        if (!ships.TryGetValue(p.id, out ship))
            ships[p.id] = ship = new JObject { ["mentor"] = 0, ["mentorPoint"] = 0, ["finish"] = 0, ["task"] = new JObject(), ["apprentices"] = new JArray() };
        return ship;
    }

    // MentorPlayerInfo: type 0 mentor, 1 apprentice, 2 fellow apprentice.
    static JObject MentorInfo(Player p, int type)
    {
        return new JObject { ["id"] = p.id, ["nickname"] = Nickname(p), ["lv"] = Level((int)p.data["exp"]), ["currentHero"] = p.data["currentHero"], ["finish"] = Ship(p)["finish"], ["type"] = type };
    }

    // Pushes the mentorship of p, with the players it names as the client shows them.
    static void PushShip(Player p)
    {
        JObject ship = Ship(p);
        var apprentices = ((JArray)ship["apprentices"]).Select(id => PlayerById((int)id)).ToList();
        Player mentor = PlayerById((int)ship["mentor"]);
        var view = (JObject)ship.DeepClone();
        view["apprentices"] = new JArray(apprentices.Select(a => MentorInfo(a, 1)));
        view["mentorInfo"] = mentor == null ? null : MentorInfo(mentor, 0);
        view["classmates"] = mentor == null ? new JArray()
            : new JArray(((JArray)Ship(mentor)["apprentices"]).Select(id => MentorInfo(PlayerById((int)id), 2)));
        p.data["mentorShip"] = view;
        PushPlayer(p, new JObject { ["mentorShip"] = view.DeepClone() });
    }

    static void PushShips(Player mentor)
    {
        PushShip(mentor);
        foreach (JToken id in (JArray)Ship(mentor)["apprentices"])
            PushShip(PlayerById((int)id));
    }

    static bool Punished(JObject ship, string key, string hoursKey)
    {
        long? at = (long?)ship[key];
        return at != null && Now() < at + (long)(GameConfig(hoursKey, 24) * 3600);
    }

    /// <summary>{id}: asks a friend to be the player's mentor.</summary>
    static string MentorApprentice(Session s, JObject args)
    {
        Player mentor = PlayerById((int)args["id"]);
        if (mentor == null || Friends(s.player)[mentor.id.ToString()] == null)
            return "friend-not-exist";
        if (Level((int)s.player.data["exp"]) < GameConfig("mentor_level_limit", 5))
            return "feature-limit-level";
        if ((int)Ship(s.player)["mentor"] > 0 || ((JArray)Ship(s.player)["apprentices"]).Any(a => (int)a == mentor.id))
            return "mentor-exist";
        if (Punished(Ship(s.player), "awayAt", "mentor_away_punish"))
            return "mentor-away-punish";
        if (mentor.session == null)
            return "friend-offline";
        mentorAsked.Add(Tuple.Create(s.player.id, mentor.id));
        Notice(mentor, "notice_apprentice_invite", s.player);
        return null;
    }

    /// <summary>{id}: takes the player who asked as an apprentice; he starts on the first task.</summary>
    static string MentorApprenticeAccept(Session s, JObject args)
    {
        Player apprentice = PlayerById((int)args["id"]);
        if (apprentice == null || !mentorAsked.Remove(Tuple.Create(apprentice.id, s.player.id)))
            return "mentor-request-not-exist";
        JObject ship = Ship(s.player), theirs = Ship(apprentice);
        if (Punished(ship, "kickAt", "mentor_kick_punish"))
            return "mentor-kick-punish";
        if ((int)theirs["mentor"] > 0)
            return "mentor-exist";
        if (((JArray)ship["apprentices"]).Count >= GameConfig("mentor_apprentice_limit", 5))
            return "apprentice-full";
        ((JArray)ship["apprentices"]).Add(apprentice.id);
        theirs["mentor"] = s.player.id;
        theirs["finish"] = 0;
        theirs["task"] = new JObject { ["apprentice"] = new JObject { ["id"] = 1 } };
        PushShips(s.player);
        Notice(apprentice, "notice_mertor_accept", s.player);
        return null;
    }

    /// <summary>The apprentice's task is done (its conditions met): its bonus, points for the mentor, the next task.</summary>
    static string MentorTask(Session s, JObject args)
    {
        JObject ship = Ship(s.player);
        Player mentor = PlayerById((int)ship["mentor"]);
        if (mentor == null || (int)ship["finish"] == 1)
            return "mentor-not-exist";
        var task = (JObject)ship["task"]["apprentice"];
        int id = (int)task["id"];
        Dictionary<string, string> row = Tables.Row("apprenticetaskconfig", id);
        foreach (var cond in JObject.Parse(row["cond"]))
        {
            int have = cond.Key == "level" ? Level((int)s.player.data["exp"]) : (int?)task[cond.Key] ?? 0;
            if (have < (int)cond.Value)
                return "task-unfinished";
        }
        ShowReward(s, Give(s, row["bonus"]));
        Ship(mentor)["mentorPoint"] = (int)Ship(mentor)["mentorPoint"] + (int)GameConfig("mentor_task_point", 10);
        if (Tables.Row("apprenticetaskconfig", id + 1) == null)
            ship["finish"] = 1;
        else
            ship["task"] = new JObject { ["apprentice"] = new JObject { ["id"] = id + 1 } };
        PushShips(mentor);
        return null;
    }

    static void Unlink(Player mentor, Player apprentice)
    {
        JArray list = (JArray)Ship(mentor)["apprentices"];
        list.Remove(list.First(a => (int)a == apprentice.id));
        JObject theirs = Ship(apprentice);
        theirs["mentor"] = 0;
        theirs["finish"] = 0;
        theirs["task"] = new JObject();
        PushShips(mentor);
        PushShip(apprentice);
    }
}
