/*
 * Refresh fills the reason list and lays out one pooled button for each reportable player,
 * selecting the first of them. A click on a player button picks the target, and submit sends the
 * chosen pair and closes. targetId and btn_players are rebuilt on every Refresh and read by Select
 * and OnClickSubmit.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Report window after a match: choose one of the other real players and a reason; the report is
/// sent as an analytics event ("report", "playerId|reason").
/// </summary>
public class ReportView : MonoBehaviour
{
    /// <summary>
    /// Localization keys, which are also the reason values that the report sends.
    /// </summary>
    static readonly string[] REASONS = { "report-cheat", "report-abuse", "report-afk" };

    public UILabel lbl_title;
    public UIButton player_btn;
    public UIPopupList reason_list;
    public UIButton btn_submit;
    public UIButton btn_close;

    ListContainer<UIButton> container;
    Dictionary<GameObject, int> btn_players = new Dictionary<GameObject, int>();
    int targetId;

    void Awake()
    {
        container = new ListContainer<UIButton>(player_btn);
        btn_submit.onClick.Add(new EventDelegate(OnClickSubmit));
        btn_close.onClick.Add(new EventDelegate(Close));
    }

    public void Refresh(List<ServerRoomPlayer> players)
    {
        lbl_title.text = Localization.Get("report");
        reason_list.Clear();
        foreach (string reason in REASONS)
            reason_list.AddItem(Localization.Get(reason), reason);
        // The popup is selected by its shown text, and OnClickSubmit reads the key back through
        // data.
        reason_list.value = Localization.Get(REASONS[0]);

        // 0 means no target. It stays 0 when no player qualifies, which leaves submit disabled.
        targetId = 0;
        btn_players.Clear();
        container.Reset();
        float posy = 0f;
        foreach (ServerRoomPlayer player in players)
        {
            // Only other people can be reported: not oneself, not an AI, not an empty seat.
            if (player.id <= 0 || player.ai || player.id == Singleton<PlayerData>.Instance.id)
                continue;
            UIButton btn = container.GetObject();
            container.MoveNext();
            btn.GetComponentInChildren<UILabel>().text = player.name;
            btn.transform.localPosition = new Vector3(0f, posy, 0f);
            // Buttons stack downward 70 units apart: 0, then -70, then -140.
            posy -= 70f;
            btn_players[btn.gameObject] = player.id;
            // Assigned with = rather than +=, so a reused button does not gather handlers over
            // repeated refreshes.
            UIEventListener.Get(btn.gameObject).onClick = OnClickPlayer;
            if (targetId == 0)
                Select(btn.gameObject);
        }
        container.UnifyRest(MyUtils.MoveAway);
        btn_submit.isEnabled = targetId > 0;
    }

    void OnClickPlayer(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Select(go);
    }

    void Select(GameObject go)
    {
        // go must be a key of btn_players. Only the selected button gets "btn_1", and the others
        // get "btn_7".
        targetId = btn_players[go];
        foreach (KeyValuePair<GameObject, int> pair in btn_players)
            pair.Key.GetComponent<UIButton>().normalSprite = pair.Key == go ? "btn_1" : "btn_7";
    }

    void OnClickSubmit()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        string reason = (string)reason_list.data;
        // For example, target 42 with reason "report-afk" sends "42|report-afk".
        Tracking.Event("report", string.Format("{0}|{1}", targetId, reason));
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("report-success", true));
        Close();
    }

    void Close()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("ReportView");
    }
}
