/*
 * Runs the built scene against a local server process that each test starts with its own switches
 * and starting player, logs in as a guest up to the lobby, and drives the scene by clicks and
 * simulated frames. OnlineTest owns that server and clears the page singletons when the test ends.
 * Its nested Device opens a second game socket, reads messages on a background thread into a
 * shared list, and waits for replies by command and cid while it keeps stepping frames. LobbyTests
 * checks the lobby's display and buttons, the login rewards, and chest unlocking, opening and
 * pricing, including what the server refuses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The scene that Player builds, logged in as a guest on a stand-in server started with the given
/// switches, up to the lobby; a second device, where a job needs one, is a bare socket client.
/// </summary>
public abstract class OnlineTest : SceneTest, IDisposable
{
    /// <summary>
    /// Set by Lobby. It stays null in a test that never calls Lobby, and Dispose checks for that.
    /// </summary>
    ServerProcess server;

    protected string Url { get { return server.Url; } }

    public void Dispose()
    {
        if (server != null)
            server.Dispose();
        // Clears the static _instance field of each of these page types by reflection, so the next
        // test's scene does not reach this test's pages through them.
        foreach (Type t in new[] { typeof(LobbyPage), typeof(RoomPage), typeof(BattleAndReadyWin), typeof(RewardWin) })
            t.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // The new player's state over newplayer.json (named already) as JSON, then other switches.
    protected void Lobby(int port, string player = "{}", params string[] serverArgs)
    {
        JObject start = JObject.Parse(player);
        // player must be a JSON object. needRename is forced to false, and the whole object goes
        // compact, as one --player switch, after the other switches.
        start["needRename"] = false;
        server = ServerProcess.Start(port, serverArgs.Concat(new[] { "--player", start.ToString(Newtonsoft.Json.Formatting.None) }).ToArray());
        Program.BuildScene(server.Url);
        // Waits for the login button, clicks through the guest login, and returns only once the
        // socket is connected and LobbyPage is the current page.
        Until(() => Shown("btn_login") != null);
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        Until(() => WebSocketClient.instance.IsConnected && MyPage.root.currentPage.name == "LobbyPage");
    }

    protected static string Alerted()
    {
        // The last active Alert in scene order is taken as the one on screen. The result is null
        // when no Alert is active.
        Alert alert = Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Alert>()).LastOrDefault(a => a != null);
        return alert == null ? null : alert.info_txt.text;
    }

    protected static string Top
    {
        // The name of the open popup if there is one, else the name of the current page.
        get { return MyPage.root.currentPopup != null ? MyPage.root.currentPopup.name : MyPage.root.currentPage.name; }
    }

    /// <summary>Another device: a guest logged in on the game socket, sending requests by hand.</summary>
    protected sealed class Device : IDisposable
    {
        readonly ClientWebSocket socket = new ClientWebSocket();
        /// <summary>
        /// The Read thread fills this list and Wait drains it. Every access locks the list, because
        /// the two run on different threads.
        /// </summary>
        readonly List<SocketMsg> received = new List<SocketMsg>();
        /// <summary>
        /// Incremented before each send, so the first request carries cid 1.
        /// </summary>
        ushort cid;
        public int id;

        public Device(string launcher, string device)
        {
            socket.ConnectAsync(new Uri(launcher.Replace("http://", "ws://") + "game"), CancellationToken.None).Wait();
            // Reading starts before login so that the login reply lands in received. The thread is
            // a background thread, so it does not keep the process alive.
            new Thread(Read) { IsBackground = true }.Start();
            Send(SocketCmd.LOGIN, new { device, createUser = true });
            // Skips ON_UPDATE_DATA pushes until one carries playerData.id, and takes that as this
            // device's player id.
            id = (int)Wait(SocketCmd.ON_UPDATE_DATA, m => m["playerData"]?["id"] != null)["playerData"]["id"];
        }

        public void Send(SocketCmd cmd, object data)
        {
            // Locking keeps the increment of cid and the send together when threads overlap,
            // because a ClientWebSocket allows only one send at a time.
            lock (socket)
                socket.SendAsync(new ArraySegment<byte>(new SocketMsg(cmd, data, ++cid).Serialize()), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
        }

        /// <summary>The reply's error to a request (null when it was ok).</summary>
        public string Ask(SocketCmd cmd, object data)
        {
            Send(cmd, data);
            // Captures the cid that Send just used, so only the reply carrying that cid is taken,
            // whatever else of the same command arrives.
            ushort asked = cid;
            JObject reply = Wait(cmd, m => true, msg => msg.cid == asked);
            // A reply with ok true gives null; any other reply gives its error string.
            return (bool)reply["ok"] ? null : (string)reply["error"];
        }

        /// <summary>The next message of cmd (sent so far or within 15 s) that matches.</summary>
        public JObject Wait(SocketCmd cmd, Func<JObject, bool> match, Func<SocketMsg, bool> which = null)
        {
            // Polls every 10 ms for up to 15 s of wall time, then throws a TimeoutException named
            // after cmd.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 15; Thread.Sleep(10))
            {
                lock (received)
                {
                    // ToList copies the matches, which allows removing messages from received
                    // inside the loop.
                    foreach (SocketMsg msg in received.Where(m => m.cmd == cmd && (which == null || which(m))).ToList())
                    {
                        // Each candidate is removed even when match rejects it, so a skipped
                        // message is used up and is not seen by a later Wait.
                        received.Remove(msg);
                        // A body that is not a JSON object becomes an empty object before match
                        // sees it.
                        JObject body = msg.Deserialize<JToken>() as JObject ?? new JObject();
                        if (match(body))
                            return body;
                    }
                }
                // Steps the engine between polls, so the scene's own client keeps handling its
                // traffic while this device waits.
                EngineLoop.Frame(0.03f);
            }
            throw new TimeoutException(cmd.ToString());
        }

        void Read()
        {
            // Reads in 64 KiB chunks. A longer message arrives over several receives and is
            // gathered in frame until EndOfMessage.
            var buffer = new byte[1 << 16];
            // When Dispose aborts the socket, the pending receive fails and .Result throws an
            // AggregateException; the catch ends the thread quietly.
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var frame = new System.IO.MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        frame.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                        return;
                    lock (received)
                        received.Add(SocketMsg.Unpack(frame.ToArray()));
                }
            }
            catch (AggregateException)
            {
            }
        }

        public void Dispose()
        {
            // Aborts without a close handshake, which ends the Read loop.
            socket.Abort();
        }
    }
}

/// <summary>
/// The lobby: its resources, chests, player board, activity bar and buttons; a chest
/// unlocks over its time and opens then, or at once for crystals, and its reward reaches the
/// resources.
/// </summary>
public class LobbyTests : OnlineTest
{
    /// <summary>
    /// Each test class uses its own port, here 8211 against MatchTests' 8221 and NetworkTests'
    /// 8207.
    /// </summary>
    const int Port = 8211;

    [Fact]
    public void TheLobbyShowsTheResourcesChestsBoardAndActivitiesAndItsButtonsOpenTheirPages()
    {
        Lobby(Port, "{\"gold\":120,\"score\":40}");
        Assert.Equal("120", Text("ResourceBar/gold_btn/gold_lbl"));
        Assert.Equal("40", Text("playerboard/score_txt"));
        Assert.Equal("Player1", Text("playerboard/name_txt"));
        Assert.Equal("chest1", Shown("chests/chest1").GetComponent<UISprite>().spriteName);
        Assert.Equal("unlock", Text("chests/chest2/lbl_state"));
        Assert.Equal("chest_empty", Shown("chests/chest3").GetComponent<UISprite>().spriteName);
        // The labels of the active name_txt objects under ActivityCells, in scene order, must be
        // exactly these four.
        Assert.Equal(new[] { "btn-activity", "reward", "task", "new-player-pack" },
            Scene.AllObjects().Where(g => g.activeInHierarchy && g.name == "name_txt" && g.transform.parent.GetComponent<ActivityCell>() != null)
                .Select(g => g.GetComponent<UILabel>().text));

        var pages = new Dictionary<string, string>
        {
            { "free_btn", "BattleAndReadyWin" }, { "challenge_btn", "BattleChallenge" }, { "shop_btn", "ShopWin" },
            { "leaderboard_btn", "LeaderboardPage" }, { "troop_btn", "TroopTabPage" }, { "package_btn", "PackagePage" },
            { "live_btn", "LiveWin" }, { "explore_btn", "ExplorePage" },
        };
        // Each button is clicked from a freshly switched LobbyPage, and the page or popup on top
        // afterwards must be the one mapped to it.
        foreach (var pair in pages)
        {
            MyPage.RootSwitchTo("LobbyPage");
            if (pair.Key == "free_btn")
                Singleton<PlayerData>.Instance.win = 3;
            Click("LobbyPage/" + pair.Key);
            Assert.Equal(pair.Value, Top);
        }
    }

    [Fact]
    public void SystemRewardsArePaidAtLoginAndShownEachOnce()
    {
        Lobby(Port, "{}", "--reward", "{\"name\":\"compensation\",\"desc\":\"server-maintained\",\"value\":\"g|100#c|5\"}",
            "--reward", "{\"name\":\"season-reward\",\"desc\":\"season-over\",\"value\":\"item41|2\"}");
        PlayerData player = Singleton<PlayerData>.Instance;
        // Waits for the popup and for both rewards' effects together, because they arrive
        // asynchronously after login.
        Until(() => Shown("OfflineRewardWin") != null && player.crystal == 5 && player.GetItemNum((ItemID)41) == 4);
        Assert.Equal(100, player.gold);
        Assert.Equal("compensation", Text("OfflineRewardWin/lbl_name"));
        Assert.Equal("server-maintained", Text("OfflineRewardWin/lbl_desc"));
        Assert.Equal("c", Shown("OfflineRewardWin/icons/icon2/spr_icon").GetComponent<UISprite>().spriteName);
        Assert.Equal("5", Text("OfflineRewardWin/icons/icon2/lbl_amount"));
        Click("OfflineRewardWin/btn_close");
        // Closing the first reward shows the next one, which has only one icon.
        Assert.Equal("season-reward", Text("OfflineRewardWin/lbl_name"));
        Assert.Equal("icon_goldbag", Shown("OfflineRewardWin/icons/icon1/spr_icon").GetComponent<UISprite>().spriteName);
        Assert.Null(Shown("OfflineRewardWin/icons/icon2/spr_icon"));
        Click("OfflineRewardWin/btn_close");
        Assert.Null(Shown("OfflineRewardWin"));
        // Back in the lobby later, none comes again.
        Click("LobbyPage/shop_btn");
        MyPage.RootPopDown();
        Assert.Equal("LobbyPage", Top);
    }

    [Fact]
    public void AChestUnlocksAndOpensByTimeOrAtOnceForCrystalsAndItsRewardReachesTheResources()
    {
        // An unlock time 5 s in the past makes chest1 already open.
        long past = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5;
        Lobby(Port, "{\"crystal\":15,\"chestList\":[{\"level\":1,\"arena\":1,\"unlock\":" + past + "},{\"level\":2,\"arena\":1,\"unlock\":null},{\"level\":1,\"arena\":1,\"unlock\":null}]}");
        PlayerData player = Singleton<PlayerData>.Instance;

        // Unlocked by its time: a click opens it for nothing; its gold and crystals (chest value 100, ±20%) arrive.
        Assert.Equal("open", Text("chests/chest1/lbl_state"));
        Click("chests/chest1");
        // Waits for the empty sprite and for a crystal change together, because the reward comes
        // back from the server.
        Until(() => Shown("chests/chest1").GetComponent<UISprite>().spriteName == "chest_empty" && player.crystal != 15);
        Assert.InRange(player.gold, 80, 120);
        Assert.InRange(player.crystal, 15 + 16, 15 + 24);

        // A locked chest starts unlocking: its panel, then its time counts down.
        Click("chests/chest3");
        Assert.Equal("chest-unlock-time second 35", Text("chest_win/content_txt"));
        Click("chest_win/ok_btn");
        // chestList[2] is chest3. Its unlock time set later than the server's Now marks it as
        // unlocking.
        Until(() => player.chestList[2].unlock > ServerData.instance.Now);
        // The 35 s countdown is shown as 0:00:3x.
        Until(() => Text("chests/chest3/lbl_state").StartsWith("0:00:3"));

        // While it unlocks, another opens only for crystals: 10 for the hour of chest level 2, whose
        // value is 200.
        int crystal = player.crystal;
        Click("chests/chest2");
        Assert.Equal("other-chest-unlocking", Text("chest_win/content_txt"));
        Click("chest_win/ok_btn");
        // chestList[1], chest2, becomes null once it is opened.
        Until(() => player.chestList[1] == null && player.crystal != crystal);
        // Value 200 gives twice chest1's 16 to 24 crystals, so 32 to 48, after the 10 paid.
        Assert.InRange(player.crystal, crystal - 10 + 32, crystal - 10 + 48);
    }

    [Fact]
    public void ChestPricesFollowTheHoursLeftAndTheServerRefusesWhatTheRulesForbid()
    {
        Lobby(Port, "{\"chestList\":[{\"level\":4,\"arena\":1,\"unlock\":null},{\"level\":2,\"arena\":1,\"unlock\":null}]}");
        Chest chest = Shown("chests/chest1").GetComponent<Chest>();
        // 8 hours: 80 crystals at 10 an hour; with keys of 3 hours, 3 keys.
        Assert.Equal(Chest.ChestState.Locked, chest.chestState);
        Assert.Equal(80, chest.CrystalForOpen());
        // 8 hours with keys of 3 hours each: 8/3 ≈ 2.67, rounded up to 3 keys.
        Assert.Equal(3, chest.KeyForOpen(3f));

        using (var device = new Device(Url, "second-device"))
        {
            // The order matters. The first unlock succeeds, so repeating it gives chest-unlocking,
            // any other chest gives other-chest-unlocking, and index 3 names no chest.
            Assert.Equal("not-enough-crystal", device.Ask(SocketCmd.OPEN_CHEST_BY_CRYSTAL, new { index = 0 }));
            Assert.Null(device.Ask(SocketCmd.UNLOCK_CHEST, new { index = 0 }));
            Assert.Equal("chest-unlocking", device.Ask(SocketCmd.UNLOCK_CHEST, new { index = 0 }));
            Assert.Equal("other-chest-unlocking", device.Ask(SocketCmd.UNLOCK_CHEST, new { index = 1 }));
            Assert.Equal("chest-not-exist", device.Ask(SocketCmd.UNLOCK_CHEST, new { index = 3 }));
            // Keys (item 52, 3 hours each, two held): the 1 hour chest takes one and is open then.
            Assert.Equal("item-not-enough", device.Ask(SocketCmd.USE_ITEM, new { id = "start-key", param = "0", num = 1 }));
            // param is the chest index as a string. Chest 0 needs more keys than the two held,
            // while chest 1's hour takes one.
            Assert.Null(device.Ask(SocketCmd.USE_ITEM, new { id = "start-key", param = "1", num = 1 }));
            // Succeeds even though crystals fell short for chest 0, because the key has left chest
            // 1 open.
            Assert.Null(device.Ask(SocketCmd.OPEN_CHEST_BY_CRYSTAL, new { index = 1 }));
        }
    }
}
