using UnityEngine;

/// <summary>
/// Lobby board of the wishing well: the current wish step and whether it is done or cooling down.
/// Shown while the wishing-well tab of the activity window is; a click opens that tab.
/// </summary>
public class WishBoard : MonoBehaviour
{
    // The wishing-well tab of ActivityWin.
    const int WISH_TAB = 4;

    public UILabel lbl_title;
    public UILabel lbl_task;
    public UILabel lbl_state;

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickBoard;
    }

    public void Refresh()
    {
        WishModel wish = Singleton<PlayerData>.Instance.wishActivity;
        // The same rule as the wishing-well tab: the wish data, activity type 19 and fewer than 7
        // bonuses collected.
        bool open = wish != null && Grid.GetActivityByType(19) != null && wish.bonus.Count < 7;
        gameObject.SetActive(open);
        if (!open)
            return;

        lbl_title.text = Localization.Get("wishing-well");
        SubWishTask st = wish.curSubtask;
        lbl_task.text = st == null ? string.Empty : Localization.Format("wish-task-" + st.task, st.value);
        lbl_state.text = StateText(wish);
    }

    // The wish's state as its button says it: days of cooldown left, check in, or unfinished.
    public static string StateText(WishModel wish)
    {
        if (wish.inCooldown)
            return Localization.Format("day-left", wish.cooldown.Days);
        if (wish.isCurFinish)
            return Localization.Get("btn-checkin");
        return Localization.Get("btn-unfinished");
    }

    void OnClickBoard(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        ActivityWin win = MyPage.RootPopUp("ActivityWin").GetComponent<ActivityWin>();
        win.SetInitTab(WISH_TAB);
    }
}
