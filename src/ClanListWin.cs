using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ClanListPage's list of the server's clans (the clans' leaderboard), each row with its join
/// button; a clan joined opens ClanPage.
/// </summary>
public class ClanListWin : TabSubviewBase
{
    public ClanListCell clan_cell;
    private ListContainer<ClanListCell> cell_container;

    private const float CELL_HEIGHT = 60;

    private void Awake()
    {
        cell_container = new ListContainer<ClanListCell>(clan_cell);
        clan_cell.gameObject.SetActive(false);
    }

    public override void Refresh()
    {
        // The fetch leaves the leaderboard's own timing (lastTimeFetchGuild) as it was.
        System.DateTime fetched = Singleton<ServerData>.Instance.lastTimeFetchGuild;
        WebSocketClient.instance.RequestRankingList(RankType.Guild, (success) => {
            Singleton<ServerData>.Instance.lastTimeFetchGuild = fetched;
            if (success) {
                RefreshList();
            }
            return success;
        });
    }

    private void RefreshList()
    {
        cell_container.Reset();
        List<RankingGuild> list = Singleton<ServerData>.Instance.guildRankingList;
        for (int i = 0; i < list.Count; i++) {
            ClanListCell cell = cell_container.GetObject();
            cell_container.MoveNext();
            cell.Initial(list[i]);
            cell.transform.localPosition = new Vector3(0, -i * CELL_HEIGHT, 0);
        }
        cell_container.UnifyRest();
    }

    /// <summary>Joins the clan of that id; on success the clan's page replaces the list.</summary>
    public void Join(int id)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.GuildJoin(id, (success) => {
            if (success) {
                MyPage.RootSwitchBack();
                MyPage.RootSwitchTo("ClanPage");
            }
            return success;
        });
    }
}
