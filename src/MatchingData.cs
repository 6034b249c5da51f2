using System;
using System.Collections.Generic;

/// <summary>
/// The private room the player is waiting in before its game starts, from the matching part of
/// server updates (MsgData.matchingData). Keys: name, state, mode, bet, arena, master, maxIncome,
/// pub, is1v1, ready, players (one entry a seat; a seat without a player has id 0).
/// </summary>
public class MatchingData : Singleton<MatchingData>
{
    // Room states.
    public const int PREPARE = 0;
    public const int READY = 1;
    public const int START = 2;

    // The room code that others join with.
    public string name = string.Empty;
    public int state = PREPARE;
    public int mode;
    public int bet;
    public int arena = 1;
    public int master;
    public bool is_max_income;
    // Listed publicly, so anyone may join.
    public bool pub;
    public bool is1v1;
    // The server finds the room ready to start: both sides are filled and every player is ready.
    public bool isReady;
    public ServerRoomPlayer[] players = new ServerRoomPlayer[GlobalConfig.ROOM_PLAYER_MAX];

    public MatchingData()
    {
        Reset();
    }

    public bool isMaster
    {
        get { return master == Singleton<PlayerData>.Instance.id; }
    }

    public bool selfReady
    {
        get
        {
            ServerRoomPlayer self = Array.Find(players, p => p != null && p.id == Singleton<PlayerData>.Instance.id);
            return self != null && self.ready;
        }
    }

    public void Reset()
    {
        name = string.Empty;
        state = PREPARE;
        mode = 0;
        bet = 0;
        arena = 1;
        master = 0;
        is_max_income = false;
        pub = false;
        is1v1 = false;
        isReady = false;
        for (int i = 0; i < players.Length; i++)
            players[i] = new ServerRoomPlayer();
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null)
            return;

        if (data.ContainsKey("name"))
            name = Convert.ToString(data["name"]);
        if (data.ContainsKey("state"))
            state = Convert.ToInt32(data["state"]);
        if (data.ContainsKey("mode"))
            mode = Convert.ToInt32(data["mode"]);
        if (data.ContainsKey("bet"))
            bet = Convert.ToInt32(data["bet"]);
        if (data.ContainsKey("arena"))
            arena = Convert.ToInt32(data["arena"]);
        if (data.ContainsKey("master"))
            master = Convert.ToInt32(data["master"]);
        if (data.ContainsKey("maxIncome"))
            is_max_income = Convert.ToBoolean(data["maxIncome"]);
        if (data.ContainsKey("pub"))
            pub = Convert.ToBoolean(data["pub"]);
        if (data.ContainsKey("is1v1"))
            is1v1 = Convert.ToBoolean(data["is1v1"]);
        if (data.ContainsKey("ready"))
            isReady = Convert.ToBoolean(data["ready"]);
        if (data.ContainsKey("players"))
        {
            List<ServerRoomPlayer> list = DataParser.ToObject<List<ServerRoomPlayer>>(data["players"]);
            for (int i = 0; i < players.Length; i++)
                players[i] = i < list.Count ? list[i] : new ServerRoomPlayer();
        }
    }
}
