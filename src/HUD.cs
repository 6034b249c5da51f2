using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root: every page and popup lives under it (see MyPage). It opens the title page, takes
/// the player between the title, the lobby, a game and its result, and connects to the game server.
/// </summary>
public class HUD : MonoBehaviour
{
    static HUD _instance;

    public static HUD instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<HUD>();
            }
            return _instance;
        }
    }

    /// <summary>Started with "-autotest [mode]": a guest logs in and enlists by itself.</summary>
    public bool isAutoTest;
    /// <summary>Leaving a game goes to the lobby unless a caller cleared this first (once).</summary>
    public bool needGotoLobby = true;
    public bool debugUI;
    /// <summary>The share text of the player's own red packet, so that it is not taken as someone else's.</summary>
    public string red_package_self;

    void Awake()
    {
        _instance = this;
        string[] args = Environment.GetCommandLineArgs();
        isAutoTest = args.Length > 1 && args[1] == "-autotest";
        MyPage.root = GetComponent<MyPage>() != null ? GetComponent<MyPage>() : gameObject.AddComponent<MyPage>();
    }

    void Start()
    {
        WebSocketClient.instance.onConnect += OnConnect;
        WebSocketClient.instance.onConnectClosed += OnConnectClosed;
        WebSocketClient.instance.onConnectFailed += code => OnConnectClosed();
        WebSocketClient.instance.onMatchingInfo += OnMatchingInfo;
        DFE.instance.onLeaveGame += OnLeaveGame;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GAME_LOADING, OnGameLoading);

        ShowTitle();
    }

    /// <summary>
    /// The title page, told whether a player is logged in on this device: it offers the logged
    /// view or the login selector once the launcher has answered.
    /// </summary>
    void ShowTitle()
    {
        StartPageRoot title = MyPage.RootSwitchTo("StartPage").GetComponent<StartPageRoot>();
        StartPageInfoIn info = new StartPageInfoIn(AccountData.IsLogin, PlayerData.nickname2, "HUD");
        info.isGuest = AccountData.IsGuestUser;
        title.SetInfo(info);
    }

    void OnDestroy()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GAME_LOADING, OnGameLoading);
    }

    /// <summary>The page or popup holding T under the HUD, built (hidden) if there is none yet.</summary>
    public T FindObject<T>() where T : Component
    {
        T found = GetComponentInChildren<T>(true);
        return found != null ? found : MyPage.Build(PrefabOf(typeof(T).Name)).GetComponent<T>();
    }

    /// <summary>The prefab that prefabs.txt gives the class to (ShopWin for ShopTabPage), else the class's name.</summary>
    static string PrefabOf(string className)
    {
        foreach (string line in Resources.Load<TextAsset>("prefabs").text.Split('\n'))
        {
            int colon = line.IndexOf(':');
            if (colon < 0 || line.StartsWith("#") || line.Substring(0, colon).Contains("/")) continue;
            if (Array.IndexOf(line.Substring(colon + 1).Split(new[] { ' ', ',', '\r' }, StringSplitOptions.RemoveEmptyEntries), className) >= 0)
                return line.Substring(0, colon).Trim();
        }
        return className;
    }

    /// <summary>To the lobby; the startup notices come first, once, when the server has any.</summary>
    public void GotoLobby()
    {
        List<string> notice = Singleton<ServerData>.Instance.notice;
        if (!StartWin.isInit && notice != null && notice.Count > 0)
        {
            StartWin.Init(notice);
            return;
        }
        MyPage.RootSwitchTo("LobbyPage");
    }

    public void GotoGame()
    {
        MyPage.RootSwitchTo("IngamePage");
    }

    public GameObject GotoResult()
    {
        return MyPage.RootSwitchTo("ResultPage");
    }

    /// <summary>Back to the title page, closing the connection.</summary>
    public void LeaveLobby()
    {
        if (WebSocketClient.instance.IsConnected)
        {
            WebSocketClient.instance.Disconnect();
        }
        ShowTitle();
    }

    /// <summary>
    /// Connects to the game server chosen in the server list, else to the launcher's; createUser
    /// lets the server make a new (guest) player.
    /// </summary>
    public void DoConnect(bool createUser)
    {
        string url = CloudNet.instance.gameServer;
        GameServerInfo chosen = GameServerListWin.Chosen();
        if (chosen != null)
        {
            string[] hostPort = chosen.id.Split(':');
            UriBuilder address = new UriBuilder(url);
            address.Host = hostPort[0];
            address.Port = int.Parse(hostPort[1]);
            url = address.Uri.ToString();
        }
        Loading.Show();
        WebSocketClient.instance.Connect(url, createUser);
    }

    void OnConnect()
    {
        Loading.Hide();
    }

    /// <summary>Without the server (closed, or no connection made) the player goes back to the title
    /// page, unless a game is running or it is there already. The socket itself tells why (an
    /// alert, or a connect time-out).</summary>
    void OnConnectClosed()
    {
        Loading.Hide();
        if (!DFE.instance.gameRunning && MyPage.root.currentPage.name != "StartPage")
        {
            ShowTitle();
        }
    }

    /// <summary>A matching request was taken: the match window shows the wait (num players: 2 is 1v1).</summary>
    public void OnEnlist(int num)
    {
        BattleAndReadyWin win = MyPage.RootPopUp("BattleAndReadyWin").GetComponent<BattleAndReadyWin>();
        win.SetMode(BattleAndReadyWin.Mode.READY, num == 2);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENLIST);
    }

    /// <summary>A private room the player is in changed: its page shows it.</summary>
    void OnMatchingInfo()
    {
        if (MyPage.root.currentPage.name != "RoomPage")
        {
            MyPage.RootSwitchTo("RoomPage");
        }
    }

    void OnGameLoading(Notification no)
    {
        StartCoroutine(LoadGame((Action)no.GetInfo(0)));
    }

    // The loading cover shows for a frame before the game page.
    IEnumerator LoadGame(Action onLoaded)
    {
        Loading.Show();
        yield return null;
        Loading.Hide();
        onLoaded();
    }

    /// <summary>After a game: the lobby when online, else the title page.</summary>
    void OnLeaveGame(bool showAd)
    {
        if (needGotoLobby)
        {
            if (WebSocketClient.instance.IsConnected) GotoLobby();
            else ShowTitle();
        }
        needGotoLobby = true;
        if (showAd)
        {
            ShowLeaveGameAds("AdsLeaveGame", null);
        }
    }

    /// <summary>Shows a rewarded video when one is ready; onRewarded runs when it was watched.</summary>
    public void ShowLeaveGameAds(string placement, Action onRewarded)
    {
        if (AdBridge.isRewardedVideoReady)
        {
            AdBridge.ShowRewardedVideo(placement, onRewarded);
        }
    }

    /// <summary>The clipboard holds another player's red packet code (★code★).</summary>
    public bool HasRedpacket()
    {
        return SharedRedpacket() != null;
    }

    /// <summary>Takes the shared code off the clipboard and leads to the clan, where red packets are taken.</summary>
    public void ProcessRedpacket()
    {
        string code = SharedRedpacket();
        MobileNative.SetClipboard(string.Empty);
        Alert.Init(Localization.Get("redpacket-desc") + "\n" + code, LobbyPage.instance.ShowClan);
    }

    string SharedRedpacket()
    {
        string text = MobileNative.GetClipboard();
        int start = text.IndexOf('★');
        int end = start < 0 ? -1 : text.IndexOf('★', start + 1);
        if (end < 0) return null;
        string code = text.Substring(start, end - start + 1);
        return red_package_self != null && red_package_self.Contains(code) ? null : code;
    }
}
