using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The private match popup: the public rooms waiting for players (ServerData.privateMatchDic, a
/// PrivateMatchCell each), the buttons that create a room, and the room-number join panel. A join
/// that fails asks for the list again (GET_PRIVATE_LIST).
/// </summary>
public class BattlePrivate : MonoBehaviour
{
    public UIGrid grid;
    public PrivateMatchCell cell;
    public JoinRoomPopup join;

    ListContainer<PrivateMatchCell> container;

    void Awake()
    {
        container = new ListContainer<PrivateMatchCell>(cell, true, null, true);
    }

    void OnEnter()
    {
        join.Reset();
        join.gameObject.SetActive(true);
        Refresh();
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GET_PRIVATE_LIST, OnGetList);
    }

    void OnExit()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GET_PRIVATE_LIST, OnGetList);
    }

    void OnGetList(Notification no)
    {
        WebSocketClient.instance.PrivateMatchList(s =>
        {
            if (s)
                Refresh();
            return s;
        });
    }

    void Refresh()
    {
        container.Reset();
        Dictionary<string, PrivateMatchInfo> rooms = Singleton<ServerData>.Instance.privateMatchDic;
        if (rooms != null)
        {
            foreach (PrivateMatchInfo info in rooms.Values)
            {
                PrivateMatchCell c = container.GetObject();
                container.MoveNext();
                c.name = "room_" + info.name;
                c.Init(info);
            }
        }
        container.UnifyRest();
        grid.Reposition();
    }
}
