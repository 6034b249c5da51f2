/*
 * Drives the title screen end to end through real frames, once with no launcher answering and
 * otherwise with a local server process started on port 8208 with flags that shape its answers.
 * Private helpers find active objects by name, send them NGUI-style OnClick messages and step one
 * frame after each, read the current page or popup, and list the buttons drawn by the
 * immediate-mode GUI. Dispose clears the statics that the title's jobs set, so each test starts
 * from the same state.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The title screen through the scene that Player builds: offline, with the stand-in
/// server (login, chosen server, start), the settings popup, the startup notices, the real-name
/// dialog, the forced upgrade and the hidden debug menu.
/// </summary>
public class TitleTests : SceneTest, IDisposable
{
    const int Port = 8208;
    const string Launcher = "http://127.0.0.1:8208/";

    // What outlives a scene: the statics that the title's jobs set.
    public void Dispose()
    {
        // xUnit makes a new instance for each test and calls Dispose after it. Without this reset,
        // flags such as the real-name result or the init state of the start window would leak into
        // the next test.
        RealnameWin.isDone = false;
        StartWin.isInit = false;
        AdBridge.instance.debugUI = false;
        GameServerListWin.ServerList = null;
        // The pending upgrade answer is a private static field on CloudNet, so reflection is used
        // to clear it. Otherwise the forced upgrade from one test would block offline play in the
        // next.
        typeof(CloudNet).GetField("upgradeJson", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Localization.onLocalize = null;
        Localization.language = "English";
    }

    // The active object of that name, or at that path under the HUD.
    new static GameObject Shown(string name)
    {
        // A path with a slash is looked up under the HUD with Transform.Find, which does not check
        // whether the object is active. If the path is missing, the result is null and reading
        // gameObject throws.
        if (name.Contains("/")) return HUD.instance.transform.Find(name).gameObject;
        // A plain name returns null when no active object has that name, and throws when more than
        // one does.
        return Scene.AllObjects().SingleOrDefault(go => go.activeInHierarchy && go.name == name);
    }

    new static void Click(string name)
    {
        Shown(name).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        // One short frame lets the handler's effects, such as opening a popup, show up before the
        // caller asserts.
        EngineLoop.Frame(0.03f);
    }

    new static string Text(string name)
    {
        return Shown(name).GetComponent<UILabel>().text;
    }

    static string Current
    {
        // An open popup takes precedence, so this reads the page name only when no popup is
        // showing.
        get { return MyPage.root.currentPopup != null ? MyPage.root.currentPopup.name : MyPage.root.currentPage.name; }
    }

    static string[] GuiButtons()
    {
        return GUI.Recorded.Where(c => c.kind == "button").Select(c => c.text).ToArray();
    }

    // The title offline: no launcher answers, the retry fails again, and cancel leaves offline play.
    static void StartOffline()
    {
        Program.BuildScene(Launcher);
        // The first failed launcher request shows a network-error alert, and pressing OK retries
        // the request. The retry fails again, and cancel on the second alert gives up.
        Until(() => Shown("Alert") != null);
        Assert.Equal("network-error", Text("info_txt"));
        Click("btn_ok");
        Until(() => Shown("Alert") != null);
        Click("btn_cancel");
    }

    // On a new device the offline button plays the tutorial battles first; these tests start after them.
    static void FinishTheTutorialBattles()
    {
        // Each pass asks for the next unfinished battle tutorial and marks it finished. The loop
        // stops once none are left.
        for (ITutorial t; (t = TutorialManager.Instance.GetUnfinishedTutorial(TutorialManager.CONDITION_BATTLE)) != null; )
            TutorialManager.Instance.ForceRecordTutorialFinish(t.GetTutorialID());
    }

    // A new guest logs in from the login selector.
    static void GuestLogin()
    {
        Until(() => Shown("btn_login") != null);
        Click("btn_login");
        Click("btn_guest");
    }

    [Fact]
    public void WithoutTheServerTheTitleOffersOnlyTheLargeOfflineButton()
    {
        StartOffline();
        Assert.Null(Shown("selectorView"));
        Assert.Null(Shown("loggedView"));
        // With no server, there is no selector or logged-in view, and the offline button is drawn
        // at 444 wide. With a server-choice button present, it is 424 wide.
        Assert.Equal(444, Shown("btn_single_game").GetComponent<UISprite>().width);
        Assert.Equal("1.0.0 ", Text("lbl_version"));

        FinishTheTutorialBattles();
        Click("btn_single_game");
        Assert.Equal("BattleSingle", Current);
    }

    [Fact]
    public void WithTheServerAGuestLogsInChoosesAServerAndStarts()
    {
        // The --down-server flag makes the launcher list two servers, "Local" and "Down", where
        // "Down" is reported as unavailable.
        using (ServerProcess.Start(Port, "--down-server"))
        {
            Program.BuildScene(Launcher);
            GuestLogin();
            Until(() => Shown("loggedView") != null);
            Click("btn_start_game");
            Until(() => MyPage.root.currentPage.name == "LobbyPage");

            // The next start (a new program: no list yet) offers the choice of the two servers listed.
            Scene.Clear();
            // Clearing the scene, the object pool and the cached server list makes the next
            // BuildScene behave like a fresh program run.
            GameObjectPool.ReleaseAll();
            GameServerListWin.ServerList = null;
            Program.BuildScene(Launcher);
            Until(() => Shown("btn_server") != null);
            Assert.Equal("Local", Text("lblName"));
            Assert.Equal(424, Shown("btn_single_game").GetComponent<UISprite>().width);

            Click("btn_server");
            Assert.Equal("GameServerListWin", Current);
            // Choosing the down server shows a server-down alert and leaves the choice unchanged.
            // Choosing "Local" then stores it in the config.
            Click("Down");
            Assert.Equal("server-down", Text("info_txt"));
            Click("btn_ok");
            Click("Local");
            Assert.Equal("Local", BraneVioConfig.GameServer);

            Click("btn_start_game");
            Until(() => WebSocketClient.instance.IsConnected);
            Assert.Equal("127.0.0.1:" + Port, WebSocketClient.instance.GetServerHost());
            Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
        }
        // The server gone, the player is back on the title page; a start then fails to connect and
        // the server list opens again.
        Until(() => MyPage.root.currentPage.name == "StartPage");
        Click("btn_start_game");
        Until(() => Current == "GameServerListWin");
    }

    [Fact]
    public void SettingsKeepTheSoundSwitchesAndTheLanguageRelocalizesTheTitle()
    {
        StartOffline();
        Click("btn_setting");
        // While offline, the settings popup has no server row.
        Assert.Null(Shown("servers"));
        Click("btn_sfx_off");
        Click("language_btn");
        // The button for the language already in use is disabled.
        Assert.False(Shown("English").GetComponent<UIButton>().isEnabled);
        Click("中文");
        Assert.Equal("title_cn", Shown("spr_title").GetComponent<UISprite>().spriteName);
        Assert.Equal("中文", Text("SettingsWin/language_btn/label"));

        // Another start on this device keeps the switch.
        Scene.Clear();
        GameObjectPool.ReleaseAll();
        StartOffline();
        // The sound switch survives a new scene, while the language is reset to English by
        // Dispose.
        Assert.False(SoundManager.isSfxOn);
    }

    [Fact]
    public void SettingsListTheServersWhileConnectedAndQuitLeavesForTheTitle()
    {
        using (ServerProcess.Start(Port))
        {
            Program.BuildScene(Launcher);
            GuestLogin();
            Until(() => MyPage.root.currentPage.name == "LobbyPage");
            Click("config_btn");
            // While connected, the settings popup shows a server row labelled with the current
            // server, and that row opens the server list.
            Assert.Equal("Local", Text("SettingsWin/servers/servers_btn/label"));
            Click("servers_btn");
            Assert.Equal("GameServerListWin", Current);
            Click("GameServerListWin/btn_close");

            Click("quit_btn");
            Assert.Equal("StartPage", Current);
            // Quitting switches the page at once, but the socket closes over later frames, so the
            // test waits for it.
            Until(() => !WebSocketClient.instance.IsConnected);
        }
    }

    [Fact]
    public void StartupNoticesComeBeforeTheLobby()
    {
        using (ServerProcess.Start(Port, "--notice", "Welcome", "--notice", "Maintenance at 02:00"))
        {
            Program.BuildScene(Launcher);
            GuestLogin();
            Until(() => Shown("StartWin") != null);
            // Both notices are joined with a blank line in one StartWin, and the lobby opens only
            // after OK is pressed.
            Assert.Equal("Welcome\n\nMaintenance at 02:00", Text("msg"));
            Assert.Equal("StartPage", MyPage.root.currentPage.name);

            Click("btn_ok");
            Assert.Null(Shown("StartWin"));
            Assert.Equal("LobbyPage", MyPage.root.currentPage.name);
        }
    }

    [Fact]
    public void TheRealNameDialogRefusesAnEmptyNameOrAnIdNot18Long()
    {
        using (ServerProcess.Start(Port, "--realname", "1.0.0"))
        {
            Program.BuildScene(Launcher);
            Until(() => Shown("btn_login") != null);
            FinishTheTutorialBattles();
            Click("btn_single_game");
            Assert.Equal("RealnameWin", Current);

            // An 18-digit ID with an empty name is refused with an error, and a 17-digit ID is
            // refused too. The dialog opens only after these steps, which run once the server
            // answers with the --realname flag.
            Shown("id_txt").GetComponent<UIInput>().value = "123456789012345678";
            Click("btnOK");
            Assert.NotNull(Shown("error_txt"));
            Shown("realname_txt").GetComponent<UIInput>().value = "Li Lei";
            Shown("id_txt").GetComponent<UIInput>().value = "12345678901234567";
            Click("btnOK");
            Assert.Equal("RealnameWin", Current);

            Shown("id_txt").GetComponent<UIInput>().value = "123456789012345678";
            Click("btnOK");
            Assert.Equal("BattleSingle", Current);
            Assert.True(RealnameWin.isDone);
        }
    }

    [Fact]
    public void ALauncherAnswering600AsksForTheUpgradeAndBlocksOfflinePlay()
    {
        using (ServerProcess.Start(Port, "--require-version", "2.0.0"))
        {
            Program.BuildScene(Launcher);
            Until(() => GuiButtons().Contains("btn-yes"));
            Assert.Contains(GUI.Recorded, c => c.text == "upgrade-popup 2.0.0");

            // While the upgrade popup is pending, the offline button does nothing, so the page
            // stays on StartPage.
            Click("btn_single_game");
            Assert.Equal("StartPage", Current);
            // The press is handled on the next frame, which opens the server's download URL.
            GUI.Press("btn-yes");
            EngineLoop.Frame(0.03f);
            Assert.Equal("http://127.0.0.1:" + Port + "/download", MobileNative.OpenedUrls.Last());
        }
    }

    [Fact]
    public void TenFastTapsOnTheTitleOpenTheDebugMenu()
    {
        StartOffline();
        // Taps slower than one a second never add up.
        for (int i = 0; i < 10; i++)
        {
            Click("btn_click");
            EngineLoop.Frame(1f);
        }
        // Ten taps spaced a full second apart never reach the count needed to open the menu.
        Assert.DoesNotContain("DeleteAll", GuiButtons());

        TenFastTaps();
        Assert.Contains("DeleteAll", GuiButtons());

        // Once the device is set to this UDID, the menu shows exactly one matching device button.
        // Pressing that button clears the device.
        AccountData.Device = AccountData.UDID;
        EngineLoop.Frame(0.03f);
        GUI.Press(GuiButtons().Single(b => b.StartsWith("device:" + AccountData.UDID)));
        EngineLoop.Frame(0.03f);
        Assert.Equal(string.Empty, AccountData.Device);

        SoundManager.isSfxOn = false;
        // DeleteAll resets the stored settings, so the sound effects switch returns to on.
        GUI.Press("DeleteAll");
        EngineLoop.Frame(0.03f);
        Assert.True(SoundManager.isSfxOn);

        // A second burst of ten fast taps closes the menu again.
        TenFastTaps();
        Assert.DoesNotContain("DeleteAll", GuiButtons());
    }

    // Ten taps within a frame: faster than the one-a-second decay.
    static void TenFastTaps()
    {
        // All ten messages are sent before any frame runs, so no decay happens between them.
        for (int i = 0; i < 10; i++) Shown("btn_click").SendMessage("OnClick");
        EngineLoop.Frame(0.03f);
    }
}
