using System;

/// <summary>
/// Hands a leaderboard to a tab: the list kept in ServerData when it was fetched less than
/// LeaderboardPage.REQUEST_INTERVAL ago, else the list the server sends again. Gives false,
/// fetching nothing, while the game server is not connected.
/// </summary>
public class LeaderboardFetcher
{
    public bool FetchLeaderboardData(RankType type, Action<object> onGotData)
    {
        if (!WebSocketClient.instance.IsConnected)
            return false;

        DateTime fetchTime;
        object list = GetList(type, out fetchTime);
        if ((DateTime.Now - fetchTime).TotalSeconds <= LeaderboardPage.REQUEST_INTERVAL)
        {
            onGotData(list);
            return true;
        }
        WebSocketClient.instance.RequestRankingList(type, ok =>
        {
            if (ok)
                onGotData(GetList(type, out fetchTime));
            return ok;
        });
        return true;
    }

    static object GetList(RankType type, out DateTime fetchTime)
    {
        var server = Singleton<ServerData>.Instance;
        switch (type)
        {
            case RankType.Global:
                fetchTime = server.lastTimeFetchGlobal;
                return server.globalRankingList;
            case RankType.Local:
                fetchTime = server.lastTimeFetchLocal;
                return server.localRankingList;
            case RankType.Kings:
                fetchTime = server.lastTimeFetchAllKings;
                return server.kingsPartyList;
            case RankType.Guild:
                fetchTime = server.lastTimeFetchGuild;
                return server.guildRankingList;
            case RankType.GVG:
                fetchTime = server.lastTimeFetchGVG;
                return server.gvgRankingList;
            case RankType.HR:
                fetchTime = server.lastTimeFetchHR;
                return server.hrRankingList;
            case RankType.Charm:
                fetchTime = server.lastTimeFetchCharm;
                return server.charmRankingList;
            default:
                fetchTime = DateTime.MinValue;
                return null;
        }
    }
}
