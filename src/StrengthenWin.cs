/// <summary>
/// Popup with three shortcuts that leave the current game and open a troop-page tab: troops with
/// the current hero view, glyphs, or equipment. Each handler clears HUD.needGotoLobby, calls Leave,
/// then switches to LobbyPage and then TroopTabPage before choosing the tab. Clicking the cover
/// only hides the popup.
/// </summary>
public class StrengthenWin : UnityEngine.MonoBehaviour
{
    public UIButton btn_hero;
    public UIButton btn_glyphs;
    public UIButton btn_explorer;
    public UIWidget cover;

    void Awake()
    {
        UIEventListener.Get(cover.gameObject).onClick += OnClickCover;
        btn_hero.onClick.Add(new EventDelegate(OnClickHero));
        btn_glyphs.onClick.Add(new EventDelegate(OnClickGlyphs));
        btn_explorer.onClick.Add(new EventDelegate(OnClickExplorer));
    }

    void OnClickHero()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        var troopTabPage = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        troopTabPage.SetCurTab(TroopTabPage.TabID.TROOP);
        // The first tab view holds the troop array; the hero view opens there before both list
        // notifications fire.
        TroopArrayTab troopTab = troopTabPage.tab_views[0].GetComponent<TroopArrayTab>();
        troopTab.OpenCurrentHeroView();
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_HERO_LIST);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_TROOP_LIST);
    }

    void OnClickGlyphs()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        var troopTabPage = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        troopTabPage.SetCurTab(TroopTabPage.TabID.GLYPHS);
    }

    void OnClickExplorer()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        var troopTabPage = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        troopTabPage.SetCurTab(TroopTabPage.TabID.EQUIPMENT);
    }

    void OnClickCover(UnityEngine.GameObject go)
    {
        gameObject.SetActive(false);
    }

    void Leave()
    {
        // Online rooms are left through RoomLeave; offline games end with LeaveGame(true).
        if (RoomData.isOnlineGame)
        { //联网状态离开房间
            DFE.instance.RoomLeave(null);
        }
        else
        {
            DFE.instance.LeaveGame(true);
        }
    }
}
