using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using CodeStage.AntiCheat.Detectors;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Friends, notices, clans, the guild war and mentors through the scene that Player
/// builds, against the stand-in server: the scene's player is one person; another is a Bot, a
/// second client on the game socket.
/// </summary>
public partial class SocialTests : SceneTest, IDisposable
{
    /// <summary>
    /// Every test uses this port, so Dispose has to stop the server before the next test starts
    /// another one on it.
    /// </summary>
    const int Port = 8214;
    ServerProcess server;
    /// <summary>
    /// Every bot made by NewBot, so Dispose can close them all.
    /// </summary>
    readonly List<Bot> bots = new List<Bot>();

    public void Dispose()
    {
        // Bots go first, while the server they are connected to is still running.
        foreach (Bot bot in bots)
            bot.Dispose();
        if (server != null)
            server.Dispose();
        // The friends panel's cooldowns are kept across scenes.
        foreach (var cooldown in new[] { FriendList.s_invite_cd, FriendList.s_invite_team_cd, FriendList.s_add_friend_cd, FriendList.s_send_room_num_cd })
            cooldown.Clear();
    }

    /// <summary>Another person: a client of the game socket that logs in as a new guest named so.</summary>
    sealed class Bot : IDisposable
    {
        readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// Every frame the reader thread has unpacked, in arrival order, and never cleared. A push
        /// that arrived before a step can still satisfy a later Got or Pushed. It is locked because
        /// the reader thread adds to it while tests search it.
        /// </summary>
        readonly List<SocketMsg> received = new List<SocketMsg>();
        /// <summary>
        /// Call increments this before each request, so requests are numbered from 1 while pushes
        /// carry 0.
        /// </summary>
        ushort cid;
        /// <summary>
        /// The bot's player id, read from its first playerData push.
        /// </summary>
        public int id;

        public Bot(string url, string name)
        {
            socket.ConnectAsync(new Uri(url.Replace("http", "ws") + "game"), CancellationToken.None).Wait();
            // The reader thread starts before the login request so that its reply is captured; as
            // a background thread it does not hold the test process open.
            new Thread(Read) { IsBackground = true }.Start();
            // Each bot logs in as a new guest whose device is bot- plus its name, so every name
            // gets an account of its own.
            Assert.Null(Call(SocketCmd.LOGIN, new { device = "bot-" + name, createUser = true, version = "1.0.0", channel = "" }));
            id = (int)Pushed("playerData", d => d["id"] != null)["id"];
            Assert.Null(Call(SocketCmd.SET_NAME, new { name }));
        }

        void Read()
        {
            // A 64 KiB buffer; a message longer than that is gathered over several reads in the
            // loop below.
            var buffer = new byte[1 << 16];
            try
            {
                while (true)
                {
                    var frame = new List<byte>();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        // Only the r.Count bytes this read filled are copied.
                        frame.AddRange(buffer.Take(r.Count));
                    } while (!r.EndOfMessage);
                    // A close frame ends the reading.
                    if (r.MessageType == WebSocketMessageType.Close)
                        return;
                    lock (received)
                        received.Add(SocketMsg.Unpack(frame.ToArray()));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Sends a request; its error key, or null when it succeeded.</summary>
        public string Call(SocketCmd cmd, object args)
        {
            // The request number the reply must carry, taken before sending.
            ushort mine = ++cid;
            socket.SendAsync(new ArraySegment<byte>(new SocketMsg(cmd, args, mine).Serialize()), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            JObject reply = null;
            // The newest reply with that cid is taken; if none comes within Wait's 15 seconds the
            // test fails here.
            Assert.True(Wait(() => (reply = Find(m => m.cid == mine)) != null));
            // Example: a reply with ok false and error name-exist returns "name-exist".
            return (bool)reply["ok"] ? null : (string)reply["error"];
        }

        JObject Find(Func<SocketMsg, bool> match)
        {
            lock (received)
            {
                // LastOrDefault picks the newest match, so a repeated push gives its latest
                // content.
                SocketMsg msg = received.LastOrDefault(match);
                return msg == null ? null : msg.Deserialize<JObject>();
            }
        }

        /// <summary>The newest push of that cmd.</summary>
        public JObject Got(SocketCmd cmd)
        {
            return Find(m => m.cid == 0 && m.cmd == cmd);
        }

        /// <summary>Waits for an update whose MsgData key (playerData, guildData, ...) matches.</summary>
        public JObject Pushed(string key, Func<JObject, bool> match)
        {
            JObject found = null;
            Assert.True(Wait(() =>
            {
                lock (received)
                    found = received.Where(m => m.cid == 0 && m.cmd == SocketCmd.ON_UPDATE_DATA)
                        .Select(m => m.Deserialize<JObject>()[key] as JObject).LastOrDefault(d => d != null && match(d));
                return found != null;
            }));
            return found;
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }

    static bool Wait(Func<bool> done)
    {
        // Polls every 10 ms and gives up with false after 15 seconds; callers assert the result.
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(10))
            if (clock.Elapsed.TotalSeconds > 15)
                return false;
        return true;
    }

    static void Type(string path, string text)
    {
        // Submit runs the input's submit handlers after the value is set, which some screens need
        // before they send.
        UIInput input = Shown(path).GetComponent<UIInput>();
        input.value = text;
        input.Submit();
    }

    new static string Text(string path)
    {
        GameObject go = Shown(path);
        // Null when the path is not shown, so waits can compare it before the label exists.
        return go == null ? null : go.GetComponent<UILabel>().text;
    }

    // The newest alert's text, or null.
    static string Alerted()
    {
        // Scans every active object and keeps the last one holding an Alert.
        Alert alert = Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Alert>()).LastOrDefault(a => a != null);
        return alert == null ? null : alert.info_txt.text;
    }

    /// <summary>
    /// The server (with these switches) and the scene's player: a guest in the lobby named Annie.
    /// </summary>
    void Start(params string[] serverArgs)
    {
        // The server must be listening before the scene is built against its Url.
        server = ServerProcess.Start(Port, serverArgs);
        Program.BuildScene(server.Url);
        Until(() => Shown("selectorView/default/btn_login") != null);
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        // The name prompt is answered only once the socket is connected, since setting the name
        // goes to the server.
        Until(() => WebSocketClient.instance.IsConnected && Shown("PurchaseWin/input_txt") != null);
        Type("PurchaseWin/input_txt", "Annie");
        Click("PurchaseWin/btn_ok");
        // Annie's nickname back in PlayerData shows that the server took the name.
        Until(() => Singleton<PlayerData>.Instance.nickname == "Annie");
    }

    Bot NewBot(string name)
    {
        var bot = new Bot(server.Url, name);
        bots.Add(bot);
        return bot;
    }

    // Annie and the bot become friends: she asks by name, it accepts.
    Bot Friend(string name)
    {
        Bot bot = NewBot(name);
        Click("LobbyPage/friend_btn");
        Click("friend_list_panel/add_btn");
        // btn_name switches the search to names; without it the typed text is taken as an id, as
        // the notice test shows.
        Click("AddFriendWin/btn_name");
        Type("AddFriendWin/input_txt", name);
        Click("AddFriendWin/btn_submit");
        // Bobby's playerData push lists the request under Annie's id as a string key.
        bot.Pushed("playerData", d => d["friendRequest"]?[Singleton<PlayerData>.Instance.id.ToString()] != null);
        Assert.Null(bot.Call(SocketCmd.FRIEND_ACCEPT, new { id = Singleton<PlayerData>.Instance.id }));
        // Waits until Annie's own PlayerData holds the bot as a friend.
        Until(() => Singleton<PlayerData>.Instance.GetFriendInfo(bot.id) != null);
        return bot;
    }

    static int Me
    {
        get { return Singleton<PlayerData>.Instance.id; }
    }

    // Waits for a notice of that title, answers it (btn_ok or btn_close), and lets it slide away.
    static void Answer(string title, string button)
    {
        Until(() => Text("NoticeWin/title_txt") == title);
        Click("NoticeWin/" + button);
        Frames(20, 0.03f);
    }

    static void Ok()
    {
        // Closes the current alert with its OK button.
        Click("Alert/btn_ok");
    }

    [Fact]
    public void FriendsAskByNameAcceptChatAndRemove()
    {
        // No switches: the default player.
        Start();
        Bot bob = Friend("Bobby");
        Until(() => Text("NoticeWin/title_txt") == "notice-addfriend-succeed");
        Until(() => Text("friendItem/state_txt") == "friend-online");

        Click("friendItem/btn_cell");
        Type("chat_input", "hello Bobby");
        JObject chat = null;
        // Annie's chat reaches Bobby as a friend-chat push whose chat.m is the text.
        Assert.True(Wait(() => (chat = bob.Got(SocketCmd.ON_FRIEND_CHAT)) != null));
        Assert.Equal("hello Bobby", (string)chat["chat"]["m"]);
        Assert.Null(bob.Call(SocketCmd.FRIEND_CHAT, new { id = Me, msg = "hi Annie" }));
        Until(() => Text("other_message(Clone)/chat_txt") == "hi Annie");
        Assert.Equal("hello Bobby", Text("self_message(Clone)/chat_txt"));
        // The history is kept on the device.
        Assert.Equal(2, Singleton<ChatRecorder>.Instance.GetChatRecord(Me, bob.id).Count);

        Click("btnDelete");
        Ok();
        // Bobby's removal push names Annie's id under the friend- key.
        bob.Pushed("playerData", d => (int?)d["friend-"] == Me);
        Until(() => Singleton<PlayerData>.Instance.friendsInfo.Count == 0);
    }

    [Fact]
    public void NoticesOfRequestsAndInvitationsAreAcceptedOrDeclined()
    {
        Start("--player", "{\"exp\":100}", "--ai-wait", "1");
        Bot bob = NewBot("Bobby");
        // A request declined: Bobby is told, and may not ask again for a while.
        Assert.Null(bob.Call(SocketCmd.FRIEND_REQUEST, new { target = Me.ToString(), type = "id" }));
        Answer("notice-addfriend", "btn_close");
        Assert.True(Wait(() => (string)bob.Got(SocketCmd.ON_NOTICE)?["type"] == "notice_friend_declined"));
        // The refusal lasts across search kinds: asking by name now returns this error.
        Assert.Equal("friend-request-declined", bob.Call(SocketCmd.FRIEND_REQUEST, new { target = "Annie", type = "name" }));
        // Annie asks; accepted, they are friends.
        Click("LobbyPage/friend_btn");
        Click("friend_list_panel/add_btn");
        // Typed without btn_name, so the search is by Bobby's id.
        Type("AddFriendWin/input_txt", bob.id.ToString());
        Click("AddFriendWin/btn_submit");
        bob.Pushed("playerData", d => d["friendRequest"]?[Me.ToString()] != null);
        Assert.Null(bob.Call(SocketCmd.FRIEND_ACCEPT, new { id = Me }));
        Answer("notice-addfriend-succeed", "btn_close");

        // A team invitation from the list, declined by Bobby; its button waits out the cooldown.
        Until(() => Shown("friendItem/btn_team") != null);
        Click("friendItem/btn_team");
        // The button turns disabled as soon as it is clicked, before any reply, for the cooldown.
        Assert.False(Shown("friendItem/btn_team").GetComponent<UIButton>().isEnabled);
        Assert.True(Wait(() => (string)bob.Got(SocketCmd.ON_NOTICE)?["type"] == "notice_team_request"));
        Assert.Null(bob.Call(SocketCmd.TEAM_DECLINE, new { id = Me }));
        Answer("notice-team-declined", "btn_close");

        // Bobby's private room: his invitation, accepted, seats Annie in it.
        Assert.Null(bob.Call(SocketCmd.CREATE_PRIVATE_MATCH, new { mode = 0 }));
        // The room's name comes from Bobby's matchingData push and is what the invitation names.
        string room = (string)bob.Pushed("matchingData", d => d["name"] != null)["name"];
        Assert.Null(bob.Call(SocketCmd.MATCH_INVITE, new { id = Me, room }));
        Answer("notice-game", "btn_ok");
        Until(() => Singleton<MatchingData>.Instance.name == room);
    }

    [Fact]
    public void AFriendPlayingIsWatched()
    {
        Start("--ai-wait", "1");
        Bot bob = Friend("Bobby");
        // Enlisting in mode 1 starts a game for Bobby, after which the friend list shows him
        // playing.
        Assert.Null(bob.Call(SocketCmd.ENLIST, new { mode = 1 }));
        Until(() => Shown("friendItem/btn_watch") != null && Text("friendItem/state_txt") == "friend-playing");
        Click("friendItem/btn_watch");
        Until(() => Shown("IngamePage") != null);
        // The server prints Annie's watching, and that line shows in the process's captured
        // output.
        Assert.Contains("Annie watches", server.Output);
    }

    [Fact]
    public void ATeamInvitationAcceptedPlaysTheTwoOnOneSide()
    {
        Start();
        Bot bob = Friend("Bobby");
        // Bobby invites, Answer accepts with btn_ok, and both enter one game.
        Assert.Null(bob.Call(SocketCmd.TEAM_REQUEST, new { id = Me }));
        Answer("notice-teamrequest", "btn_ok");
        Until(() => Shown("IngamePage") != null);
        // Bobby's socket was told he joined the room too.
        Assert.NotNull(bob.Got(SocketCmd.ON_JOIN_ROOM));
        // Seats 0 and 2 are the left side.
        List<ServerRoomPlayer> seats = Singleton<RoomData>.Instance.players;
        Assert.Equal(seats.FindIndex(p => p.id == Me) % 2, seats.FindIndex(p => p.id == bob.id) % 2);
    }

    [Fact]
    public void FriendRequestMistakesShowTheirMessage()
    {
        // A friends limit of 1, so one friend fills the list.
        Start("--player", "{\"friendsLimit\":1}");
        Click("LobbyPage/friend_btn");
        Click("friend_list_panel/add_btn");
        Type("AddFriendWin/input_txt", "999");
        Click("AddFriendWin/btn_submit");
        // 999 is sent as an id no player has, and the server answers player-not-exist.
        Until(() => Alerted() == "player-not-exist");
        Ok();
        // The same one again within the cooldown is not sent.
        Click("friend_list_panel/add_btn");
        Type("AddFriendWin/input_txt", "999");
        Click("AddFriendWin/btn_submit");
        // Read at once with no wait: the client raises this alert itself without asking the
        // server.
        Assert.Equal("friend-invite-too-fast", Alerted());
        Ok();
        Click("AddFriendWin/btn_close");
        // At the friends limit a request offers more room instead.
        Friend("Bobby");
        Click("friend_list_panel/add_btn");
        Type("AddFriendWin/input_txt", "Carol");
        Click("AddFriendWin/btn_submit");
        // Read at once too, since the client sees the list is full.
        Assert.Equal("friend-needmore 500", Alerted());
    }

    // Annie, in the lobby, founds the clan of that name through the shop's purchase window.
    void Found(string name)
    {
        Click("LobbyPage/clan_btn");
        Click("ClanListPage/btn_create");
        // The value is set without Submit, then btn_ok sends it.
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = name;
        Click("PurchaseWin/btn_ok");
    }

    /// <summary>
    /// A player with 100 exp and 1000 crystals, the starting point of every clan test; a default
    /// player gets the clan level hint instead.
    /// </summary>
    const string Rich = "{\"exp\":100,\"crystal\":1000}";

    [Fact]
    public void AClanIsFoundedSetUpSkilledAskedForChipsAndLeft()
    {
        // --guild-signet gives the new clan 1000 signet, which the paid steps below use.
        Start("--player", Rich, "--guild-signet", "1000");
        Found("Lions");
        Until(() => Singleton<GuildData>.Instance.InGuild && Singleton<PlayerData>.Instance.guildId > 0);
        // Founding took 200 of the 1000 crystals.
        Assert.Equal(800, Singleton<PlayerData>.Instance.crystal);
        Click("ClanListPage/btn_close");
        Click("LobbyPage/clan_btn");
        Until(() => Text("source_cell/lbl_name") == "Annie");
        Assert.Equal("guild-permission-1", Text("source_cell/lbl_permission"));

        Click("spr_tab_array/settings");
        // The notice input stars markup and sensitive words.
        Shown("settings/notice_input").GetComponent<UIInput>().value = "Welcome [b]all[/b] BadWord";
        Click("spr_tab_array/skills");
        // The notice reaches GuildData only after the tab switch, which is why it is checked on
        // the skills tab.
        Until(() => Singleton<GuildData>.Instance.notice == "Welcome *all* *******");
        Click("skills/scroll/skillCell/unlock_btn");
        Ok();
        Until(() => Singleton<GuildData>.Instance.skillList.Exists(k => k.id == 1 && k.lv == 1));
        Click("spr_tab_array/settings");
        Click("settings/upgrade_btn");
        Ok();
        Until(() => Singleton<GuildData>.Instance.level == 2);
        Click("settings/set_name_btn");
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = "Tigers";
        Click("PurchaseWin/btn_ok");
        Until(() => Text("settings/name_txt") == "Tigers");
        // The three paid steps, a skill unlock, a level up and a rename, leave 1000 - 350 = 650.
        Assert.Equal(1000 - 50 - 100 - 200, Singleton<GuildData>.Instance.signet);

        // Asking for chips: once, then not again within the clan level's cooldown.
        Click("ClanPage/btn_ask_chips");
        Click("select_chip/root/confrim_btn");
        // The selector closing shows the first ask was sent.
        Until(() => Shown("select_chip/root") == null);
        Click("ClanPage/btn_ask_chips");
        Click("select_chip/root/confrim_btn");
        Until(() => Alerted() == "donate-cooldown");
        Ok();

        Click("spr_tab_array/members");
        Click("members/leave_clan_btn");
        Ok();
        // Leaving clears InGuild and closes ClanPage.
        Until(() => !Singleton<GuildData>.Instance.InGuild && Shown("ClanPage") == null);
    }

    [Fact]
    public void ClanMistakesAndRanksShowTheirMessage()
    {
        Start("--player", Rich);
        // Bobby takes the name Lions first, so Annie's attempt below meets name-exist.
        Assert.Null(NewBot("Bobby").Call(SocketCmd.GUILD_CREATE, new { name = "Lions" }));
        // An empty name is refused by the client before any request.
        Found("");
        Until(() => Alerted() == "clan-name-empty");
        Ok();
        // The name is cut to its limit as it is typed.
        UIInput input = Shown("PurchaseWin/input_txt").GetComponent<UIInput>();
        input.value = "TheLongestClanName";
        // TheLongestClanName has 18 characters and is cut to the limit.
        Assert.Equal(GlobalConfig.CLAN_NAME_LEN_LIMIT, input.value.Length);
        input.value = "Lions";
        Click("PurchaseWin/btn_ok");
        Until(() => Alerted() == "name-exist");
        Ok();
        Assert.False(Singleton<GuildData>.Instance.InGuild);

        // A plain member may not rename, level up or set the join limit.
        Singleton<GuildData>.Instance.Update(new Dictionary<string, object>
        {
            ["id"] = 7, ["name"] = "Lions",
            ["members"] = new JArray(new JObject { ["id"] = Me, ["nickname"] = "Annie", ["permission"] = 3 }),
        });
        Click("ClanListPage/btn_close");
        Click("LobbyPage/clan_btn");
        Click("spr_tab_array/settings");
        Assert.False(Shown("settings/set_name_btn").GetComponent<UIButton>().isEnabled);
        Assert.False(Shown("settings/upgrade_btn").GetComponent<UIButton>().isEnabled);
        // The join-limit slider is not shown at all.
        Assert.Null(Shown("settings/slider"));
    }

    [Fact]
    public void ALevelOnePlayerIsToldWhenClansOpen()
    {
        Start();
        Click("LobbyPage/clan_btn");
        // The alert carries the level-10 limit and the clan hint, separated by a blank line.
        Assert.Equal("feature-limit-level 10\n\nclan-feature-hint", Alerted());
    }

    // Bobby's clan Tigers, defended by his hero and two Militia (a lineup as the formation room saves
    // it), is attacked by Annie's clan Lions: on the prepare screen of the attack she taps Elf Archers
    // into the range and starts, the battle is fought on her device, and its result is clicked.
    Bot AttackTigers()
    {
        // Each caller gets a fresh server from this call, so it must not call Start itself.
        Start("--player", Rich);
        Bot bob = NewBot("Bobby");
        Assert.Null(bob.Call(SocketCmd.GUILD_CREATE, new { name = "Tigers" }));
        // Bobby holds manor slot 0 of Tigers, and the lineup he sets below is the one attackers
        // meet.
        Assert.Null(bob.Call(SocketCmd.GUILD_SET_BATTLE_SLOT, new { id = bob.id, slot = 0 }));
        // The lineup is compressed the same way the formation room saves it.
        string lineup = MyUtils.CompressStringToBase64String("1001,1,1,1,0,2,-6,0.4,-6,1");
        Assert.Null(bob.Call(SocketCmd.GUILD_SET_FORMATION, new { hero = 1001, glyphsPage = 0, formation = lineup }));
        Found("Lions");
        Until(() => Singleton<GuildData>.Instance.InGuild);
        Click("ClanListPage/btn_close");
        Click("LobbyPage/clan_btn");
        Click("ClanPage/btn_war");
        Until(() => Text("original_cell/lbl_name") == "Tigers");
        Click("original_cell/btn_fight");
        Until(() => Text("GVGFightWin/original_cell/lbl_name") == "Bobby");
        // The first fight opens the start notice and the prepare window naming Tigers.
        Assert.Equal("notice-gvg-start Tigers", Text("NoticeWin/title_txt"));
        Assert.Equal("guild-battle-target Tigers", Text("GVGFightWin/lbl_def_name"));
        // Started again against the clan it fights (as after a lost attack, which sends nothing), the battle opens again.
        Click("GVGFightWin/btn_exit");
        Click("ClanPage/btn_war");
        Until(() => Text("original_cell/lbl_name") == "Tigers");
        Click("original_cell/btn_fight");
        Until(() => Shown("GVGFightWin/original_cell/btn_attack") != null);

        Click("GVGFightWin/original_cell/btn_attack");
        // Team B's troop ids, sorted, match the three defenders of the lineup.
        Assert.Equal(new[] { 0, 0, 1001 }, DFE.instance.teamB.Select(t => (int)t.troopId).OrderBy(id => id));
        Click("tempBtn(Clone)");
        for (int i = 0; i < 8; i++)
            Tap(-6.5f + i % 4 * 0.5f, 0.2f + i / 4 * 0.8f);
        // The battle's frames run ahead of the wall clock, which the speed-hack detector is told to bear.
        SpeedHackDetector.Instance.tolerance = float.MaxValue;
        Click("start_game_btn");
        // At most 3000 frames of 0.1 s, 300 s of game time, until the result shows.
        for (int i = 0; i < 3000 && Shown("gameWinResult") == null; i++)
            EngineLoop.Frame(0.1f);
        Click("gameWinResult");
        return bob;
    }

    [Fact]
    public void TheGuildWarEnlistsFightsAManorAndRanksTheWinner()
    {
        Bot bob = AttackTigers();
        // Bobby already holds the manor of slot 0, so slot 1 is refused.
        Assert.Equal("manor-exist", bob.Call(SocketCmd.GUILD_SET_BATTLE_SLOT, new { id = bob.id, slot = 1 }));
        // The won battle took the manor (IngamePage's GuildFightResult), and so the war.
        Until(() => Shown("ResultPage") != null && Text("NoticeWin/title_txt") == "notice-gvg-over");
        Click("ResultPage/btn_continue");
        Until(() => MyPage.root.currentPage.name == "LobbyPage");
        Click("LobbyPage/clan_btn");
        Click("ClanPage/btn_war_ranking");
        Until(() => Text("originals_cell/playerName") == "Lions");
        // Lions, the winner, ranks with a score of 1.
        Assert.Equal("1", Text("originals_cell/score"));
    }

    [Fact]
    public void ADefenderSavesTheFormationThatAttackersMeet()
    {
        Start("--player", Rich);
        Found("Lions");
        Until(() => Singleton<GuildData>.Instance.InGuild);
        Click("ClanListPage/btn_close");
        Click("LobbyPage/clan_btn");
        Click("ClanPage/btn_war");
        Click("GVGMatchWin/btn_selfField");
        // Her manor cell has no formation button until she takes the manor.
        Assert.Null(Shown("manor_cell/btn_formation"));
        Click("manor_cell/btn_change");
        Click("enlist_cell/btn_select");
        Until(() => Text("manor_cell/lbl_name") == "Annie");

        // Her manor's formation room: two Militia tapped in, then saved.
        Click("manor_cell/btn_formation");
        // The formation room opens in the GVG formation mode, whose start button reads save.
        Assert.Equal(DFE.RoomType.GVG_Formation, DFE.instance.roomType);
        Assert.Equal("save", Text("start_game_lbl"));
        Click("tempBtn");
        Tap(-6f, 0.4f);
        Tap(-6f, 1f);
        Click("start_game_btn");
        Until(() => MyPage.root.currentPage.name == "LobbyPage");

        // Tigers attack Lions: Annie's manor holds her hero and the lineup she saved.
        Bot bob = NewBot("Bobby");
        Assert.Null(bob.Call(SocketCmd.GUILD_CREATE, new { name = "Tigers" }));
        Assert.Null(bob.Call(SocketCmd.GUILD_MATCH_LIST, new { refresh = true }));
        // The match list is refreshed before the fight on Lions is started, as the server needs.
        Assert.Null(bob.Call(SocketCmd.GUILD_FIGHT_START, new { guild = Singleton<GuildData>.Instance.id }));
        JToken manor = bob.Pushed("guildData", d => d["battle"] != null)["battle"]["manorList"][0];
        Assert.Equal(Me, (int)manor["playerID"]);
        // The two taps at (-6, 0.4) and (-6, 1) appear at the end of the saved lineup.
        Assert.Equal("1001,1,1,1,0,2,-6,0.4,-6,1", MyUtils.DecompressStringFromBase64String((string)manor["formation"]));
    }

    [Fact]
    public void AGuildWarBattlesRecordIsListedAndReplayedToItsEnd()
    {
        AttackTigers();
        Until(() => Shown("ResultPage") != null);
        Click("ResultPage/btn_continue");
        Until(() => MyPage.root.currentPage.name == "LobbyPage");
        Click("LobbyPage/flag");
        Click("spr_tab_array/record");
        Until(() => Shown("record_scrollview/recordCell1v1") != null);
        Assert.Equal("Bobby", Text("recordCell1v1/lbl_names/name2"));
        Click("record_scrollview/recordCell1v1");
        // Clicking the record starts a playback of the battle.
        Until(() => GamePlayback.IsPlayback());
        Assert.Equal(DFE.GameMode.Embattle_Mode, DFE.instance.gameMode);
        Assert.Equal(9, DFE.instance.teamA.Count);
        // The replay is run to its result frame in the same way as the live battle.
        for (int i = 0; i < 3000 && Shown("gameWinResult") == null; i++)
            EngineLoop.Frame(0.1f);
        Click("gameWinResult");
        // Clicking the result ends the playback.
        Assert.False(GamePlayback.IsPlayback());
    }

    // Annie opens the mentor window from the friends panel.
    static void OpenMentors()
    {
        Click("friend_list_panel/btn_mentor");
    }

    [Fact]
    public void AnApprenticeAsksIsAcceptedFinishesATaskAndLeaves()
    {
        Start("--player", "{\"exp\":100}");
        Bot bob = Friend("Bobby");
        Click("friendItem/btn_cell");
        Click("btnMentor");
        Until(() => Alerted() == "apprentice-request-send Bobby");
        Ok();
        // The notice is read twice; the null check guards the field read.
        Assert.True(Wait(() => bob.Got(SocketCmd.ON_NOTICE) != null && (string)bob.Got(SocketCmd.ON_NOTICE)["type"] == "notice_apprentice_invite"));
        Assert.Null(bob.Call(SocketCmd.MENTOR_APPRENTICE_ACCEPT, new { id = Me }));
        Answer("notice-mentor-accept", "btn_close");
        // Once Annie has a mentor, the mentor button is not shown.
        Assert.Null(Shown("btnMentor"));

        OpenMentors();
        Assert.Equal("apprentice-task1", Text("TaskNode/task_title_txt"));
        // The first task can be completed at once.
        Assert.True(Shown("task_complete_btn").GetComponent<UIButton>().isEnabled);
        int gold = Singleton<PlayerData>.Instance.gold;
        Click("task_complete_btn");
        Until(() => Text("TaskNode/task_title_txt") == "apprentice-task2");
        // Completing it paid 100 gold.
        Assert.Equal(gold + 100, Singleton<PlayerData>.Instance.gold);
        Until(() => Shown("RewardWin") != null);
        Click("RewardWin/exit_btn");

        Click("spr_tab_array/master");
        Assert.Equal("Bobby", Text("master/scrollview/mentorApprenticeItem/name_txt"));
        // Annie leaves her mentor; the window returns to its introduction.
        Click("away_btn");
        Until(() => Shown("MentorRootWin/introduceView") != null);
        // Asking again so soon after leaving is refused.
        Click("MentorRootWin/btn_close");
        Click("friendItem/btn_cell");
        Click("btnMentor");
        // The alert starts with the punish key; only its start is checked.
        Assert.StartsWith("mentor-away-punish 2", Alerted());
    }

    [Fact]
    public void AMentorKicksAnApprenticeAndMayNotTakeOneAgainSoon()
    {
        Start("--player", "{\"exp\":100}");
        Bot bob = Friend("Bobby");
        // This time Bobby asks to take Annie as his mentor, which she accepts.
        Assert.Null(bob.Call(SocketCmd.MENTOR_APPRENTICE, new { id = Me }));
        Answer("mentor-apprentice", "btn_ok");
        Until(() => Singleton<PlayerData>.Instance.mentorShip != null && Singleton<PlayerData>.Instance.mentorShip.apprentices.Count == 1);
        OpenMentors();
        Click("spr_tab_array/apprentices");
        Assert.Equal("Bobby", Text("apprentices/scrollview/mentorApprenticeItem/name_txt"));
        // Annie kicks Bobby from her apprentices.
        Click("kick_btn");
        Until(() => Shown("MentorRootWin/introduceView") != null);
        Click("MentorRootWin/btn_close");

        Assert.Null(bob.Call(SocketCmd.MENTOR_APPRENTICE, new { id = Me }));
        Answer("mentor-apprentice", "btn_ok");
        // His next ask, though sent, is refused on her side with the kick punish alert.
        Assert.StartsWith("mentor-kick-punish 2", Alerted());
    }
}
