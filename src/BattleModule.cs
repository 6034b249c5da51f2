/*
 * Match-type picker: each button plays a click sound, broadcasts which match size was chosen and
 * asks the lobby to create a free game.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class BattleModule : MonoBehaviour {
    public UIButton btn1v1;
    public UIButton btn2v2;

    void Awake()
    {
        btn1v1.onClick.Add(new EventDelegate(OnClick1V1));
        btn2v2.onClick.Add(new EventDelegate(OnClick2V2));
    }

    public void Show()
    {
        NewPlayerTracking.Event("F_MatchUI", null);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    void OnClick1V1()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SELECT_MATCH_1V1);
        // The argument is the player count: 2 here for 1v1, and 4 below for 2v2.
        LobbyPage.instance.CreateFreeGame(2);
    }
    void OnClick2V2()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SELECT_MATCH_2V2);
        LobbyPage.instance.CreateFreeGame(4);
    }
}
