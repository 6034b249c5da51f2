/*
 * Drives the start-page panel for a logged-in player, showing the account label, a server cell and
 * buttons to start, pick a server or switch account. Each frame it refreshes the chosen server's
 * ping or maintenance state from the shared server list. Button handlers build a StartPageInfoIn
 * and hand it back through root.SetInfo, which decides whether to enter the lobby or show another
 * view, so root must be set before any click. Server data comes from CloudNet.GetServerPath, and a
 * connect-timeout notification reopens the server picker.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartPageLogged : MonoBehaviour
{
    public UIButton btn_start_game;
    public UIButton btn_server;
    public UIButton btn_switch_account;
    /// <summary>
    /// Cell component on the server button; its serverId is the key into
    /// GameServerListWin.ServerList used by Update and the start handler.
    /// </summary>
    private ServerCell server_cell;
    public UILabel lbl_start_game;
    /// <summary>
    /// isGuest and needUpgrade are copied from the last SetInfo so the start and switch handlers
    /// can pass them on.
    /// </summary>
    private bool isGuest;
    private const float BUTTON_OFFSET_Y = 60f;
    private bool needUpgrade;

    /// <summary>
    /// Assigned by StartPageRoot.Awake; every click handler calls back into it.
    /// </summary>
    public StartPageRoot root { private get; set; }

    void Awake ()
    {
        server_cell = btn_server.GetComponent<ServerCell>();
        btn_server.onClick.Add(new EventDelegate(OnClickSelectServer));

        btn_start_game.onClick.Add(new EventDelegate(OnClickStartGame));
        btn_switch_account.onClick.Add(new EventDelegate(OnClickSwitchAccount));
    }

    void Update()
    {
        var list = GameServerListWin.ServerList;
        // ServerList is null until downloaded; with no entry for the cell's id the display is left
        // unchanged.
        if (list != null && list.ContainsKey(server_cell.serverId))
        {
            var info = list[server_cell.serverId];
            if (info.IsActive)
            {
                string host = info.host;
                long ping = MonoSingleton<PingCenter>.Instance.GetPing(host);
                server_cell.SetPing(ping);
            }
            else
            {
                server_cell.SetMaintain();
            }
        }
    }

    void OnEnable()
    {
        // Registered only while enabled, so a timeout raised while this panel is hidden does not
        // open the server picker from here.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.WEBSOCKET_CONNECT_TIME_OUT, OnConnectTimeOut);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.WEBSOCKET_CONNECT_TIME_OUT, OnConnectTimeOut);
    }

    public void SetInfo(StartPageInfoIn info)
    {
        gameObject.SetActive(true);
        isGuest = info.isGuest;
        needUpgrade = info.needVersionUpgrade;

        // With a server selector, the single-game button goes 60 units above the server button,
        // e.g. server button at y = -107 puts it at y = -47; otherwise the server button is hidden
        // and the single-game button takes its place.
        if (info.needServerSelector)
        {
            var pos = btn_server.transform.localPosition;
            pos.y += BUTTON_OFFSET_Y;
            root.btn_single_game.transform.localPosition = pos;

            btn_server.gameObject.SetActive(true);
            RefreshServerFlag();
        }
        else
        {
            btn_server.gameObject.SetActive(false);
            root.btn_single_game.transform.localPosition = btn_server.transform.localPosition;
        }

        // The nickname is shown only when logged in and non-empty; otherwise the generic start
        // text is used.
        if (info.isLogged && !string.IsNullOrEmpty(PlayerData.nickname2))
        {
            if (info.isGuest)
                lbl_start_game.text = Localization.Format("guest-account", PlayerData.nickname2);
            else
                lbl_start_game.text = Localization.Format("binded-account", PlayerData.nickname2);
        }
        else
        {
            lbl_start_game.text = Localization.Get("btn-start");
        }
    }

    void OnClickStartGame()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // Server data is fetched before going on; the rest runs in the callback.
        CloudNet.GetServerPath(()=>{
            if(!BuildSettings.instance.IsChinese){
                //download finished
                var list = GameServerListWin.ServerList;
                if (list != null && list.ContainsKey(server_cell.serverId)){
                    var info = list[server_cell.serverId];
                    //服务器维护中，则发送连接超时通知继续等待
                    if(!info.IsActive){
                        // In non-Chinese builds an inactive chosen server stops here: confirming
                        // the alert raises the connect-timeout notification, which
                        // OnConnectTimeOut turns into the server picker.
                        Alert.Init(Localization.Get("server-down"),()=>{
                            Singleton<NotificationCenter>.Instance.Notify(NotificationID.WEBSOCKET_CONNECT_TIME_OUT);
                            return;
                        },null);
                        return;
                    }
                }
            }

            // Entrance "StartPageLogged" makes root.SetInfo go straight to EnterLobby, with
            // isGuest passed as the createUser flag.
            var infoNext = new StartPageInfoIn(true, PlayerData.nickname2, "StartPageLogged");
            infoNext.isGuest = isGuest;
            infoNext.needVersionUpgrade = needUpgrade;
            root.SetInfo(infoNext);
        },null,true);

    }

    void OnClickSelectServer()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        _showServerList();
    }

    void _showServerList()
    {
        //如果服务器信息已经下载 则直接弹出选服务器窗口
        if (CloudNet.instance.hasServerPath)
        {
            ShowServerList();
        }
        //否则，先下载服务器信息，之后弹出选服务器窗口
        else
        {
            //再次尝试下载服务器信息
            CloudNet.GetServerPath(() => {
                RefreshServerFlag();
                ShowServerList();
            }, null, true);
        }
    }

    void OnConnectTimeOut(Notification no)
    {
        // Chinese builds do not reopen the picker on timeout.
        if(BuildSettings.instance.IsChinese){
            return;
        }
        //如果连接失败了 则再次允许设备选择区服
        ShowServerList();
    }

    void ShowServerList()
    {
        var win = MyPage.RootPopUp("GameServerListWin").GetComponent<GameServerListWin>();
        // When the picker completes, the flag is refreshed, fetching the server path first if it
        // is still missing.
        win.onComplete = _refreshServerFlag;

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_SELECT_SERVER);
    }

    void OnClickSwitchAccount()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        string msg = Localization.Get("quest-switch-account");
        // Guests get an extra warning line appended to the question.
        if (AccountData.IsGuestUser)
            msg = msg + "\n" + Localization.Get("warning-guest");

        Alert.Init(msg, () => {
            AccountData.Logout();
            // A logged-out info (first argument false) makes root show the selector view; the
            // upgrade flag is carried over.
            var info = new StartPageInfoIn(false, PlayerData.nickname2, "StartPageLogged");
            info.needVersionUpgrade = needUpgrade;
            root.SetInfo(info);
        }, null);
    }

    private void _refreshServerFlag()
    {
        if (CloudNet.instance.hasServerPath)
        {
            RefreshServerFlag();
        }
        else
        {
            CloudNet.GetServerPath(() => {
                RefreshServerFlag();
            }, null, true);
        }
    }
    public void RefreshServerFlag()
    {
        //如果CDN上服务器信息还没有下载下来 则先全部显示空白
        if (!CloudNet.instance.hasServerPath)
        {
            server_cell.SetEmpty();
            return;
        }

        // Tag of the server saved as the current choice.
        var tag = BraneVioConfig.GameServer;
        GameServerInfo info = null;
        List<GameServerInfo> sorted = null;
        if (GameServerListWin.ServerList == null)
        {
            // Without a list the saved choice is cleared; sorted stays null, so the cell keeps its
            // current display below.
            BraneVioConfig.GameServer = string.Empty;
        }
        else
        {
            sorted = new List<GameServerInfo>(GameServerListWin.ServerList.Values);
            // Ordered by index so that if several servers share the tag, the lowest index wins.
            sorted.Sort((a, b) => {
                return a.index - b.index;
            });
            foreach (var server in sorted)
            {
                if (server.tag.Equals(tag))
                {
                    info = server;
                    break;
                }
            }
        }

        //找到服务器信息且该服务器已开服才显示对应的服务器
        if (info != null && info.IsActive)
        {
            server_cell.SetServerInfo(info);
        }
        else
        {
            //否则做线路切换
            if (sorted != null)
            {
                // Fallback: a key "host:port" is built from the current game server URI, e.g. host
                // H and port 8080 give "H:8080", and looked up directly in ServerList. A match is
                // shown whether or not that server is active; no match empties the cell.
                var address = new System.Uri(CloudNet.instance.gameServer);
                string serverId = string.Format("{0}:{1}", address.Host, address.Port);
                if (GameServerListWin.ServerList.TryGetValue(serverId, out info))
                {
                    server_cell.SetServerInfo(info);
                }
                else
                {
                    server_cell.SetEmpty();
                }
            }
        }
    }
}
