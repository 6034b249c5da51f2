/// <summary>
/// One game server of the launcher's list (the remote config's "gameservers"), kept in
/// GameServerListWin.ServerList under its id, "host:port".
/// </summary>
public class GameServerInfo
{
    public string id;
    public string host;
    // The name shown, also kept as the player's choice.
    public string tag;
    // The list's order.
    public int index;
    public string city;
    // The country code whose flag is shown.
    public string flag;
    public bool maintain;

    public bool IsActive
    {
        get { return !maintain; }
    }
}
