/*
 * Fills a LeaderboardDisplay with guild rankings fetched through LeaderboardFetcher, and clears it
 * when the fetch call returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildLeaderboardTab : TabSubviewBase
{
    public LeaderboardDisplay display;

    public override void Refresh()
    {
        if (!Singleton<LeaderboardFetcher>.Instance.FetchLeaderboardData(RankType.Guild, onGotData))
            _clearView();
    }

    private void _clearView()
    {
        display.Clear();
    }

    private void onGotData(System.Object data)
    {
        display.SetTopAnchor(-137);
        // The as-cast passes null when data is not a List<RankingGuild>.
        display.Display(data as List<RankingGuild>);
    }
}
