using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game server list: the launcher's servers, keyed "host:port". A chosen server is kept by its
/// tag (PlayerPrefs "GameServer", BraneVioConfig.GameServer) and is where the next connect goes.
/// </summary>
public class GameServerListWin : MonoBehaviour
{
    public static Dictionary<string, GameServerInfo> ServerList;

    public UIGrid grid;
    public ServerCell cell;
    public UIButton btn_close;

    /// <summary>Called when the window closes.</summary>
    public Action onComplete;

    private ListContainer<ServerCell> container;

    /// <summary>Reads the server list from the launcher's answer (the remote config's "gameservers"); null without one.</summary>
    public static void LoadGameServer()
    {
        string json = BraneVioConfig.GetString("gameservers", string.Empty);
        if (string.IsNullOrEmpty(json))
        {
            ServerList = null;
            return;
        }
        ServerList = new Dictionary<string, GameServerInfo>();
        foreach (GameServerInfo info in JsonConvert.DeserializeObject<List<GameServerInfo>>(json))
        {
            ServerList[info.id] = info;
        }
    }

    /// <summary>The open server with the stored tag (the first in list order), or null.</summary>
    public static GameServerInfo Chosen()
    {
        if (ServerList == null) return null;
        return ServerList.Values.Where(s => s.tag == BraneVioConfig.GameServer && s.IsActive).OrderBy(s => s.index).FirstOrDefault();
    }

    void Awake()
    {
        container = new ListContainer<ServerCell>(cell);
        btn_close.onClick.Add(new EventDelegate(Close));
    }

    void OnEnter()
    {
        GameServerInfo chosen = Chosen();
        container.Reset();
        if (ServerList != null)
        {
            foreach (GameServerInfo info in ServerList.Values.OrderBy(s => s.index))
            {
                ServerCell c = container.GetObject();
                container.MoveNext();
                c.name = info.tag;
                c.SetServerInfo(info);
                c.isUsing = info == chosen;
                UIEventListener.Get(c.gameObject).onClick = OnClickServer;
            }
        }
        container.UnifyRest(MyUtils.MoveAway);
        grid.Reposition();
    }

    /// <summary>Each cell shows its server's ping, or that it is down for maintenance.</summary>
    void Update()
    {
        for (int i = 0; i < container.UsingCount; i++)
        {
            ServerCell c = container.list[i];
            GameServerInfo info;
            if (ServerList == null || !ServerList.TryGetValue(c.serverId, out info)) continue;
            if (info.IsActive) c.SetPing(MonoSingleton<PingCenter>.Instance.GetPing(info.host));
            else c.SetMaintain();
        }
    }

    /// <summary>
    /// Keeps an open server as the choice. While connected to another one, the player goes back
    /// to the title page, so that the next start connects to the chosen server.
    /// </summary>
    void OnClickServer(GameObject go)
    {
        GameServerInfo info;
        // The list may have been reloaded since the cells were made.
        if (ServerList == null || !ServerList.TryGetValue(go.GetComponent<ServerCell>().serverId, out info)) return;
        if (!info.IsActive)
        {
            Alert.Init(Localization.Get("server-down"));
            return;
        }
        SoundManager.PlaySFX("Sounds/sfx/decide");
        BraneVioConfig.GameServer = info.tag;
        Close();
        if (WebSocketClient.instance.IsConnected && WebSocketClient.instance.GetServerHost() != info.id)
        {
            HUD.instance.LeaveLobby();
        }
    }

    void Close()
    {
        MyPage.RootPopDown(gameObject.name);
        if (onComplete != null) onComplete();
    }
}
