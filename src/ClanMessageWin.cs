using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ClanPage's tab of the clan's messages (GuildData.messageList), oldest first: chats, asks for
/// chips that a member answers with a donation, and red packets that a member takes once, which
/// then open their detail (who took them).
/// </summary>
public class ClanMessageWin : TabSubviewBase
{
    public ClanMessageCell message_cell;
    public RedpacketDetailView detail_view;
    private ListContainer<ClanMessageCell> cell_container;

    private const float CELL_HEIGHT = 60;

    private void Awake()
    {
        cell_container = new ListContainer<ClanMessageCell>(message_cell);
        message_cell.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
    }

    private void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
    }

    private void OnMessageChanged(Notification no)
    {
        Refresh();
    }

    public override void Refresh()
    {
        cell_container.Reset();
        List<GuildMessage> list = Singleton<GuildData>.Instance.messageList;
        for (int i = 0; i < list.Count; i++) {
            ClanMessageCell cell = cell_container.GetObject();
            cell_container.MoveNext();
            cell.Initial(list[i]);
            cell.transform.localPosition = new Vector3(0, -i * CELL_HEIGHT, 0);
        }
        cell_container.UnifyRest();
    }

    /// <summary>Donates to an ask as many of the asked hero's chips as the player picks.</summary>
    public void Donate(GuildMessage msg)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        DonateWin donateWin = MyPage.RootPopUp("DonateWin").GetComponent<DonateWin>();
        donateWin.Initial(Localization.Get("donate-chips"), string.Empty, Singleton<PlayerData>.Instance.ChipNum(msg.chip), 1, (int num) => {
            WebSocketClient.instance.GuildDonate(msg.id, num, null);
        });
    }

    /// <summary>Takes a share of a red packet and shows who has taken it.</summary>
    public void Take(GuildMessage msg)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.GuildRedpacket(msg.id, (success) => {
            if (success) {
                detail_view.gameObject.SetActive(true);
                detail_view.Refresh(Singleton<GuildData>.Instance.messageList.Find(m => m.id == msg.id));
            }
            return success;
        });
    }
}
