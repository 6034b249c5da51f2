/*
 * Drives one lobby top-bar button whose behaviour depends on its TopButtonType. Initial resets the
 * visual state, then sets sprite, label, red-point type and effects for the given type. Awake
 * wires the click to OnClickSelf, which plays a sound, opens the page or window for that type, and
 * then broadcasts ENTER_ACTIVITY_VIEW. While the type is TopBlackMarket, Update checks expiryTime
 * against server time.
 */
using UnityEngine;
using System;

public class ActivityCell : MonoBehaviour
{
    public enum TopButtonType {
        TopActivity,
        TopReward,
        TopTask,
        TopAccount,
        TopBlackMarket,
        TopNewbiePack,
        /// <summary>
        /// TopCount follows the real button kinds; the three names after it are aliases sharing the
        /// values of TopAccount, TopBlackMarket and TopNewbiePack.
        /// </summary>
        TopCount,
        SPECIAL = TopAccount, RECHARGE = TopBlackMarket, NEWPLAYER = TopNewbiePack
    };

    public UIButton icon_btn;   // 按钮背景。
    public UILabel name_txt;    // 名字。
    public RedPoint point;    // 红点。

    public TweenRotation tween_rot;  //旋转。
    public Transform trans_eff;  //旋转光亮。

    TopButtonType type;

    /// <summary>
    /// Set from outside; only Update reads it, for the black-market type, comparing it with
    /// ServerData time.
    /// </summary>
    public DateTime expiryTime;

    public TopButtonType GetButtonType() { return type; }

    private void Awake()
    {
        icon_btn.onClick.Clear();
        icon_btn.onClick.Add(new EventDelegate(OnClickSelf));
    }

    private void Update()
    {
        switch( type )
        {
            case TopButtonType.TopBlackMarket:
                // Check expiry time.
                if(expiryTime < Singleton<ServerData>.Instance.Now)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACTIVITY);
                }
                break;
        }
    }

    public void Initial( TopButtonType t)
    {
        type = t;
        // Red point, glow and rotation are reset first so a cell reused for another type doesn't
        // keep the previous type's effects; only the cases below turn them back on.
        point.type = RedPoint.PointType.None;
        if(trans_eff != null) {
            trans_eff.gameObject.SetActive(false);
        }
        if(tween_rot != null) {
            tween_rot.enabled = false;
        }

        switch( type )
        {
        case TopButtonType.TopActivity:
            icon_btn.normalSprite = "activity_gift_box";
            name_txt.text = Localization.Get("btn-activity");
            point.type = RedPoint.PointType.LobbyActivity;
            break;
        case TopButtonType.TopReward:
            icon_btn.normalSprite = "activity_charge";
            name_txt.text = Localization.Get("reward");
            point.type = RedPoint.PointType.AllFreeBonus;
            break;
        case TopButtonType.TopTask:
            icon_btn.normalSprite = "activity_checkin";
            name_txt.text = Localization.Get("task");
            point.type = RedPoint.PointType.LobbyTask;
            break;
        // The account button sets no red-point type, so the type stays None from the reset above.
        case TopButtonType.TopAccount:
            icon_btn.normalSprite = "activity_bind_account";
            name_txt.text = Localization.Get("bind-account");
            break;
        case TopButtonType.TopBlackMarket:
            icon_btn.normalSprite = "activity_gift_box";
            name_txt.text = Localization.Get("black-market");
            tween_rot.enabled = true;
            break;
        case TopButtonType.TopNewbiePack:
            if (trans_eff != null) {
                icon_btn.normalSprite = "activity_newbie_pack";
            }
            name_txt.text = Localization.Get("new-player-pack"); // New player pack.
            trans_eff.gameObject.SetActive(true);
            break;
        }
    }

    public void OnClickSelf()
    {
        switch (type)
        {
            case TopButtonType.TopActivity:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                // snatchUpdate is cleared before the request, so later clicks open ActivityWin
                // directly whether or not this fetch succeeds; on failure the window isn't opened
                // this time.
                if (Singleton<ServerData>.Instance.snatchUpdate)
                {
                    Singleton<ServerData>.Instance.snatchUpdate = false;
                    WebSocketClient.instance.GetSnatch((bool b) =>
                    {
                        if (b)
                        {
                            MyPage.RootPopUp("ActivityWin");
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                }
                else
                {
                    MyPage.RootPopUp("ActivityWin");
                }
                break;
            case TopButtonType.TopReward:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                MyPage.RootPopUp("FreeBonusWin");
                break;
            case TopButtonType.TopTask:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                GameObject go = MyPage.RootPopUp("DailyTaskPage");
                DailyTaskPage component = go.GetComponent<DailyTaskPage>();
                break;
            case TopButtonType.TopAccount:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                // Existing popups are closed before StatusWin opens, and the settings tab is
                // preselected only if that window carries a PlayerInfoWin.
                MyPage.RootPopDown("");
                GameObject statusWin = MyPage.RootPopUp("StatusWin");
                PlayerInfoWin infoWin = statusWin.GetComponent<PlayerInfoWin>();
                if(infoWin != null) {
                    infoWin.SetInitTab((int)PlayerInfoWin.TabType.SETTING);
                }
                break;
            case TopButtonType.TopBlackMarket:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                MyPage.RootSwitchTo("BlackMarket");
                break;
            case TopButtonType.TopNewbiePack:
                SoundManager.PlaySFX("Sounds/sfx/decide");
                MyPage.RootPopUp("NewhandPackWin");
                break;
        }
        // Sent after every click, whatever the type.
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENTER_ACTIVITY_VIEW);
    }

}
