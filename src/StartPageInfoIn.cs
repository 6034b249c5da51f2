/// <summary>
/// What the title page shows next: the login selector or the logged view, and whether that view
/// offers a choice of game server (when the launcher lists more than one).
/// </summary>
public class StartPageInfoIn
{
    public bool isLogged;
    public string nickname;
    // The view that made this info: "StartPageSelector" or "StartPageLogged".
    public string entrance;
    public bool isGuest;
    public bool needVersionUpgrade;
    // Read when used, so that an info made before the launcher answered follows the list loaded since.
    public bool needServerSelector
    {
        get { return GameServerListWin.ServerList != null && GameServerListWin.ServerList.Count > 1; }
    }

    public StartPageInfoIn(bool isLogged, string nickname, string entrance)
    {
        this.isLogged = isLogged;
        this.nickname = nickname;
        this.entrance = entrance;
    }
}
