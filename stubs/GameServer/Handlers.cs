// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A request's handler: it applies the request (its arguments by name, as WebSocketClient sends
/// them) to the session's player and whoever else it concerns, pushes the state that changed
/// (Session.Update/UpdatePlayer), and gives null when the request succeeded, else the error key
/// that the client shows.
/// </summary>
delegate string Handler(Session session, JObject args);

static partial class Handlers
{
    // One handler per command the server answers; a request with none is refused "not-supported".
    public static readonly Dictionary<SocketCmd, Handler> table = new Dictionary<SocketCmd, Handler>
    {
        { SocketCmd.LOGIN, Login },
        { SocketCmd.SET_NAME, SetName },
        { SocketCmd.LIVE_OPEN, LiveOpen },
    };

    // Each area's file (Handlers.<Area>.cs) adds the handlers of its commands to the table.
    static Handlers()
    {
        AddAccounts();
        AddLobby();
        AddShop();
        AddTroops();
        AddSocial();
        AddProfile();
        AddActivities();
        AddBlackMarket();
    }

    static partial void AddAccounts();
    static partial void AddLobby();
    static partial void AddShop();
    static partial void AddTroops();
    static partial void AddSocial();
    static partial void AddProfile();
    static partial void AddActivities();
    static partial void AddBlackMarket();
    // Brings a player's state up to date before a login sends it (Handlers.Activities.cs: the day's tasks).
    static partial void BeforeLogin(Player player);

    /// <summary>
    /// {account, session, device, createUser, version, channel}: an account's login needs the
    /// session the account server gave; a guest is known by its device, and a new guest player is
    /// made only with createUser. A refused login is closed with ERROR_ACCOUNT_VERIFY_FAILED; an
    /// accepted one closes the player's older connection (ERROR_KICK_BY_LOGIN) and pushes the
    /// config tables, the server time with the startup notices (--notice) and the whole player, then
    /// pays the system rewards that it listed.
    /// </summary>
    static string Login(Session s, JObject args)
    {
        string accountId = (string)args["account"];
        string device = (string)args["device"];
        Account account = null;
        Player player;
        if (!string.IsNullOrEmpty(accountId))
        {
            account = Accounts.Verify(accountId, (string)args["session"]);
            if (account == null)
                return s.Refuse(MyWebSocket.MyCloseStatusCode.ERROR_ACCOUNT_VERIFY_FAILED, "account-verify-failed");
            player = Players.Find(p => p.account == account.id) ?? Players.Create(null, account.id);
        }
        else
        {
            player = Players.Find(p => p.account == 0 && !string.IsNullOrEmpty(device) && p.device == device);
            if (player == null)
            {
                if (string.IsNullOrEmpty(device) || !(bool)args["createUser"])
                    return s.Refuse(MyWebSocket.MyCloseStatusCode.ERROR_ACCOUNT_VERIFY_FAILED, "account-verify-failed");
                player = Players.Create(device, 0);
            }
        }
        if (player.session != null && player.session != s)
            player.session.Close(MyWebSocket.MyCloseStatusCode.ERROR_KICK_BY_LOGIN);
        player.session = s;
        s.player = player;
        BeforeLogin(player);
        player.data["playingRoom"] = PlayingRoom(player);
        // A battle already over is left: the game, started again or back after a lost connection,
        // goes to the lobby and sends no ROOM_LEAVE.
        Room room = RoomOf(player);
        if (room != null && !room.playing && room.gameTime > 0)
            RoomLeave(s, null);

        var update = new JObject
        {
            ["configData"] = Config.tables,
            ["serverData"] = new JObject { ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["notice"] = new JArray(Program.notices) },
            ["playerData"] = player.data,
        };
        if (account != null)
        {
            update["accountData"] = new JObject
            {
                ["id"] = account.id.ToString(),
                ["session"] = account.session,
                ["email"] = account.email ?? string.Empty,
                ["phone"] = account.phone ?? string.Empty,
            };
        }
        s.Update(update);
        PaySystemRewards(s);
        Console.WriteLine("[socket] player {0} logged in", player.id);
        return null;
    }

    /// <summary>
    /// {name}: the first name is free (needRename); a later one uses up a rename card.
    /// </summary>
    static string SetName(Session s, JObject args)
    {
        string name = ((string)args["name"] ?? string.Empty).Trim();
        if (name.Length < 3)
            return "type-des";
        if (Players.Find(p => p != s.player && (string)p.data["nickname"] == name) != null)
            return "name-exist";
        // A later name takes a rename card (item 1) from the package.
        JObject card = Inventory.Package(s).OfType<JObject>().FirstOrDefault(e => (int)e["item"] == 1);
        if (!(bool)s.player.data["needRename"] && (card == null || !Inventory.TakeItem(s, card, 1)))
            return "not-have-name-card";
        s.UpdatePlayer("needRename", false);
        s.UpdatePlayer("nickname", name);
        return null;
    }

    /// <summary>
    /// {open}: whether the player's battles are shown live (effect.live).
    /// </summary>
    static string LiveOpen(Session s, JObject args)
    {
        var effect = (JObject)s.player.data["effect"];
        effect["live"] = (bool)args["open"];
        s.UpdatePlayer("effect", effect);
        return null;
    }
}
