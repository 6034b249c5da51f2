// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// In a battle: the troop skills (troopconfig skill2: switch_cd, trigger) relayed in
/// the room's frames; a player rejoining the battle it still plays in (playingRoom, JOIN_ROOM);
/// the master's role handed on (CHANGE_MASTER, or its player gone); and the stake of a private
/// room (--private-bet N: gameconfig private_bet_list's Nth), taken at the start and paid to the
/// winning side.
/// </summary>
static partial class Handlers
{
    static readonly int privateBet = (int)Switch("--private-bet", 0f);

    static void AddBattle()
    {
        table[SocketCmd.TROOP_SKILL_TRIGGER] = (s, a) => TroopSkill(s, (int)a["troop"], null);
        table[SocketCmd.TROOP_SKILL_SWITCH] = (s, a) => TroopSkill(s, (int)a["troop"], (bool)a["active"]);
        table[SocketCmd.JOIN_ROOM] = JoinRoom;
        table[SocketCmd.CHANGE_MASTER] = (s, a) =>
        {
            Room room;
            Seat seat = PlayingSeat(s, out room);
            if (seat != null && room.master == seat.id)
                ChangeMaster(room, s.player);
            return null;
        };
    }

    /// <summary>
    /// {troop} (a timed skill), {troop, active} (a switch): a troop of the seat's deck whose skill
    /// has a switch_cd, used again once that has passed, is relayed in the next frame (tsTrigger,
    /// tsChange); one still cooling down gets tsAdjust, the game time (ms) it can be used again.
    /// </summary>
    static string TroopSkill(Session s, int troop, bool? active)
    {
        Room room;
        Seat seat = PlayingSeat(s, out room);
        string skill2 = TroopRow(troop)?["skill2"];
        JObject skill = string.IsNullOrEmpty(skill2) ? new JObject() : JObject.Parse(skill2);
        if (seat == null || !seat.info["troops"].Any(t => (int)t == troop) || ((float?)skill["switch_cd"] ?? 0) <= 0
            || ((float?)skill["trigger"] ?? 0) > 0 != (active == null))
            return "troop-skill-not-exist";
        var states = (JObject)(seat.info["tsData"] ?? (seat.info["tsData"] = new JObject()));
        var state = (JObject)(states[troop.ToString()] ?? (states[troop.ToString()] = new JObject { ["on"] = false, ["enable"] = 0 }));
        var message = new JObject { ["id"] = seat.id, ["tid"] = troop };
        if ((int)state["enable"] > room.gameTime)
        {
            message["enable"] = state["enable"];
            room.next.Add(new JProperty("tsAdjust", message));
            return "troop-skill-cooldown";
        }
        state["enable"] = room.gameTime + (int)((float)skill["switch_cd"] * 1000);
        if (active == null)
            room.next.Add(new JProperty("tsTrigger", message));
        else
        {
            state["on"] = message["on"] = active.Value;
            room.next.Add(new JProperty("tsChange", message));
        }
        return null;
    }

    // What the next frame carries besides the troops (a troop skill of each kind, a new master),
    // the rest waiting for the frames after; a master gone hands its role on first.
    static void NextFrame(Room room, JObject frame)
    {
        Seat master = room.seats.FirstOrDefault(x => x != null && x.id == room.master);
        if (master?.player?.session == null)
            ChangeMaster(room, master?.player);
        foreach (JProperty item in room.next.GroupBy(p => p.Name).Select(g => g.First()).ToList())
        {
            frame[item.Name] = item.Value;
            room.next.Remove(item);
        }
    }

    // The master's role goes to another player of the room who is connected, told in the next frame.
    static void ChangeMaster(Room room, Player from)
    {
        Seat to = room.Humans.FirstOrDefault(h => h.player != from && h.player.session != null);
        if (to == null)
            return;
        room.master = to.id;
        room.next.Add(new JProperty("master", to.id));
    }

    /// <summary>
    /// {room}: the player rejoins the battle it still plays in (playingRoom at login): the room's
    /// state, a frame with the troops alive, then the room's frames as they come.
    /// </summary>
    static string JoinRoom(Session s, JObject args)
    {
        Room room = RoomOf(s.player);
        if (room == null || !room.playing || room.name != (string)args["room"])
            return "room-not-exist";
        CatchUp(s, room);
        Console.WriteLine("[room] {0} rejoins {1}", s.player.data["nickname"], room.name);
        return null;
    }

    // The room's battle that the player still plays in, which login gives as playingRoom.
    static string PlayingRoom(Player p)
    {
        Room room = RoomOf(p);
        return room != null && room.playing ? room.name : null;
    }

    //--------------------------------------------------------------------------
    // stakes

    // The room's stake: "gold" or "crystal", and how much (0 for none).
    static KeyValuePair<string, int> Stake(Room room)
    {
        string[] list = (Rows("gameconfig").Find(r => r["id"] == "private_bet_list")?["value"] ?? string.Empty).Split('|');
        if (room.bet <= 0 || room.bet > list.Length)
            return new KeyValuePair<string, int>("gold", 0);
        string bet = list[room.bet - 1];
        return new KeyValuePair<string, int>(bet.StartsWith("(c)") ? "crystal" : "gold", int.Parse(bet.Substring(3)));
    }

    static bool CanPay(Room room, Player p)
    {
        var stake = Stake(room);
        return (int)p.data[stake.Key] >= stake.Value;
    }

    static void Pay(Player p, string key, int amount)
    {
        p.data[key] = (int)p.data[key] + amount;
        p.session?.Update(new JObject { ["playerData"] = new JObject { [key] = p.data[key].DeepClone() } });
    }

    // At the start each player pays the stake into the room's pot.
    static void TakeStakes(Room room)
    {
        var stake = Stake(room);
        foreach (Seat seat in room.Humans)
        {
            Pay(seat.player, stake.Key, -stake.Value);
            room.pot += stake.Value;
        }
    }

    // At the end the winning side's players share the pot.
    static void PayStakes(Room room, int winner)
    {
        Seat[] winners = room.Humans.Where(h => Seat.Side(Array.IndexOf(room.seats, h)) == winner).ToArray();
        foreach (Seat seat in winners)
            Pay(seat.player, Stake(room).Key, room.pot / winners.Length);
        room.pot = 0;
    }
}
