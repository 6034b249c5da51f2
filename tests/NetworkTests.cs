using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The network: SocketMsg's framing, the boot through the launcher (CloudNet's STATUS),
/// an account login through CloudNet, and a game socket session through WebSocketClient against
/// the stand-in server, with their error paths.
/// </summary>
public class NetworkTests : SceneTest, IDisposable
{
    const int Port = 8207;
    ServerProcess server;

    public void Dispose()
    {
        if (server != null)
            server.Dispose();
    }

    // The stand-in server with these switches, and the main scene asking it as its launcher.
    void Boot(params string[] serverArgs)
    {
        server = ServerProcess.Start(Port, serverArgs);
        Program.BuildScene(server.Url);
    }

    // Booted, then logged in on the socket as a new guest (as the title page's guest login does).
    void Connected()
    {
        Boot();
        Assert.True(Until(() => CloudNet.instance.hasServerPath));
        HUD.instance.DoConnect(true);
        Assert.True(Until(() => WebSocketClient.instance.IsConnected && Active("LobbyPage")));
    }

    // Runs frames on the wall clock until done (the network answers meanwhile), at most 10 s.
    static bool Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 10; Thread.Sleep(10))
            EngineLoop.Frame(0.03f);
        return done();
    }

    static bool Active(string name)
    {
        return Scene.AllObjects().Any(g => g.activeInHierarchy && g.name == name);
    }

    // The text of the alert on screen, or null.
    static string Alerted()
    {
        Alert alert = Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Alert>()).LastOrDefault(a => a != null);
        return alert == null ? null : alert.info_txt.text;
    }

    // An account call through CloudNet: "200 body" or "error body".
    static string Reply(Action<Action<string>, Action<string>> call)
    {
        string result = null;
        call(text => result = "200 " + text, text => result = "error " + text);
        Until(() => result != null);
        return result;
    }

    //--------------------------------------------------------------------------
    // SocketMsg framing

    // The outgoing format follows the last message read, so reading one in a format switches to it.
    static void ReadOneIn(byte format)
    {
        var body = new MemoryStream();
        body.WriteByte(format);
        JsonWriter writer = format == 2 ? new Newtonsoft.Msgpack.MessagePackWriter(body) : (JsonWriter)new JsonTextWriter(new StreamWriter(body));
        new JsonSerializer().Serialize(writer, new { ok = true });
        writer.Flush();
        SocketMsg.Unpack(Frame(SocketCmd.ON_UPDATE_DATA, 0, body.ToArray())).Deserialize<JObject>();
    }

    static byte[] Frame(SocketCmd cmd, ushort count, byte[] rest)
    {
        return BitConverter.GetBytes((ushort)cmd).Concat(BitConverter.GetBytes(count)).Concat(rest).ToArray();
    }

    [Theory]
    [InlineData((ushort)0, (byte)1)]
    [InlineData((ushort)7, (byte)1)]
    [InlineData((ushort)0, (byte)2)]
    [InlineData((ushort)7, (byte)2)]
    public void FramesRoundTripInJsonAndMsgPackWithAndWithoutCid(ushort cid, byte format)
    {
        try
        {
            ReadOneIn(format);
            byte[] frame = new SocketMsg(SocketCmd.SET_NAME, new { name = "Ann", n = 3 }, cid).Serialize();
            Assert.Equal(cid != 0, frame[0] == 0xFF);
            Assert.Equal(format, frame[cid != 0 ? 7 : 4]);
            SocketMsg msg = SocketMsg.Unpack(frame);
            Assert.Equal((SocketCmd.SET_NAME, cid), (msg.cmd, msg.cid));
            JObject body = msg.Deserialize<JObject>();
            Assert.Equal(("Ann", 3), ((string)body["name"], (int)body["n"]));
        }
        finally
        {
            ReadOneIn(1);
        }
    }

    [Fact]
    public void OneHeaderEntryIsSkippedMoreAreRejectedAndNoCidlessCommandLooksLikeTheCidTag()
    {
        byte[] one = { 1, 2, 3, 4, 1, (byte)'5' };
        Assert.Equal(5, SocketMsg.Unpack(Frame(SocketCmd.ON_UPDATE_DATA, 1, one)).Deserialize<int>());
        Assert.Throws<FormatException>(() => SocketMsg.Unpack(Frame(SocketCmd.ON_UPDATE_DATA, 2, new byte[8].Concat(one).ToArray())));
        // A frame without a cid (room messages, pushes) starts with the command's low byte, which
        // must not be the cid's tag 0xFF.
        Assert.DoesNotContain(Enum.GetValues<SocketCmd>(), c => c >= SocketCmd.ROOM_CHAT && ((ushort)c & 0xFF) == 0xFF);
    }

    //--------------------------------------------------------------------------
    // boot: CloudNet.GetServerPath and the launcher's STATUS

    [Fact]
    public void Launcher200FillsTheServerAddressesAndTheRemoteConfig()
    {
        Boot();
        Assert.True(Until(() => CloudNet.instance.hasServerPath));
        Assert.Equal("ws://127.0.0.1:8207/game", CloudNet.instance.gameServer);
        Assert.Equal("http://127.0.0.1:8207/account", CloudNet.instance.accountServer);
        Assert.Contains("\"gameservers\"", BraneVioConfig.configJson);
        Assert.True(Active("btn_login"));
    }

    [Fact]
    public void Launcher600ShowsTheForcedUpgradePromptWhoseYesOpensTheNewBuild()
    {
        Boot("--require-version", "99.0.0");
        try
        {
            Assert.True(Until(() => GUI.Recorded.Any(c => c.text == "upgrade-popup 99.0.0")));
            Assert.False(CloudNet.instance.hasServerData);
            GUI.Press("btn-yes");
            Assert.True(Until(() => MobileNative.OpenedUrls.Contains("http://127.0.0.1:8207/download")));
        }
        finally
        {
            // The 600 reply is kept for the process's life; later tests start without it.
            typeof(CloudNet).GetField("upgradeJson", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }

    [Theory]
    [InlineData("nothing/")]
    [InlineData(null)]
    public void AnotherStatusOrNoServerFallsBackToTheDefaultConfigForOfflinePlay(string launcherPath)
    {
        if (launcherPath != null)
            server = ServerProcess.Start(Port);
        Program.BuildScene("http://127.0.0.1:8207/" + launcherPath);
        Assert.True(Until(() => Alerted() == "network-error"));
        Assert.False(CloudNet.instance.hasServerData);
        Assert.Equal(string.Empty, BraneVioConfig.configJson);
        Scene.AllObjects().Single(g => g.activeInHierarchy && g.name == "btn_cancel").SendMessage("OnClick");
        Assert.True(Until(() => Active("btn_single_game")));
    }

    //--------------------------------------------------------------------------
    // an account login through CloudNet, then on the socket

    [Fact]
    public void AnAccountLoggedInThroughCloudNetLogsInOnTheSocket()
    {
        Boot();
        Assert.True(Until(() => CloudNet.instance.hasServerPath));
        Reply((ok, error) => CloudNet.RequestEmailCode("ann@example.com", ok, error));
        string code = Regex.Match(server.Output, @"ann@example\.com: (\d+)").Groups[1].Value;
        Assert.StartsWith("200 ", Reply((ok, error) => CloudNet.RegisterByEmail("ann@example.com", "secret1", code, ok, error)));

        Assert.Equal("error password-is-error", Reply((ok, error) => CloudNet.Login("ann@example.com", "wrong", ok, error)));
        JObject signed = JObject.Parse(Reply((ok, error) => CloudNet.Login("ann@example.com", "secret1", ok, error)).Substring(4));
        AccountData.Account = (string)signed["id"];
        AccountData.Session = (string)signed["session"];
        HUD.instance.DoConnect(false);
        Assert.True(Until(() => WebSocketClient.instance.IsConnected));
        Assert.Equal("ann@example.com", Singleton<AccountData>.Instance.email);
    }

    //--------------------------------------------------------------------------
    // the game socket: WebSocketClient against the stand-in server

    [Fact]
    public void ARequestsReplyReachesItsCallbackAfterThePushThatUpdatedPlayerData()
    {
        Connected();
        bool? reply = null;
        WebSocketClient.instance.SetName("Alice", ok =>
        {
            reply = ok && Singleton<PlayerData>.Instance.nickname == "Alice";
            return false;
        });
        Assert.True(Until(() => reply != null));
        Assert.True(reply);
    }

    [Fact]
    public void ARefusedRequestShowsTheServersErrorUnlessItsCallbackHandlesIt()
    {
        Connected();
        bool? handled = null, shown = null;
        WebSocketClient.instance.SetName("ab", ok => { handled = ok; return true; });
        Assert.True(Until(() => handled != null));
        Assert.Equal((false, null), (handled.Value, Alerted()));
        WebSocketClient.instance.SetName("ab", ok => { shown = ok; return false; });
        Assert.True(Until(() => shown != null));
        Assert.Equal((false, "type-des"), (shown.Value, Alerted()));
        Assert.True(WebSocketClient.instance.IsConnected);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AFailedConnectTellsItsCloseCodeAndStaysOnTheTitle(bool serverUp)
    {
        Boot();
        Assert.True(Until(() => CloudNet.instance.hasServerPath));
        if (!serverUp)
        {
            server.Dispose();
            server = null;
        }
        ushort? failed = null;
        WebSocketClient.instance.onConnectFailed += code => failed = code;
        // A guest the server does not know, who may not be made a new player, is refused.
        HUD.instance.DoConnect(false);
        Assert.True(Until(() => failed != null));
        Assert.Equal(serverUp ? (ushort)4005 : (ushort)1006, failed);
        Assert.Equal(serverUp ? "account-verify-failed" : null, Alerted());
        Assert.False(WebSocketClient.instance.IsConnected);
        Assert.True(Active("StartPage"));
    }

    [Fact]
    public void ALostConnectionFailsTheWaitingCallbacksAndGoesBackToTheTitle()
    {
        Connected();
        bool closed = false;
        bool? reply = null;
        WebSocketClient.instance.onConnectClosed += () => closed = true;
        server.Dispose();
        server = null;
        WebSocketClient.instance.SetName("Alice", ok => { reply = ok; return false; });
        Assert.True(Until(() => closed && reply != null));
        Assert.Equal((false, null), (reply.Value, Alerted()));
        Assert.True(Until(() => Active("StartPage")));
    }
}
