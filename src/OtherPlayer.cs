using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Profiles of other players, cached by id as the server sends them (MsgData.otherPlayer, keyed
/// like the fields).
/// </summary>
[Serializable]
public class OtherPlayer
{
    private static Dictionary<int, OtherPlayer> _players = new Dictionary<int, OtherPlayer>();

    public int id;
    public string title;
    public string nickname;
    public string country;
    public int currentHero;
    public int lv;
    public int good;
    public int charm;
    public int score;
    public int win1v1;
    public int lose1v1;
    public int win2v2;
    public int lose2v2;
    public int maxAllWin;
    public int maxScore;
    public int heroCount;
    public int troopCount;

    /// <summary>
    /// The cached profile of id, or null when the server has not sent it.
    /// </summary>
    public static OtherPlayer GetPlayer(int id)
    {
        OtherPlayer player;
        _players.TryGetValue(id, out player);
        return player;
    }

    public static void Update(IDictionary<string, object> data)
    {
        OtherPlayer player = JObject.FromObject(data).ToObject<OtherPlayer>();
        _players[player.id] = player;
    }
}
