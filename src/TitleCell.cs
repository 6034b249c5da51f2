/*
 * One selectable title row. Each enabled row listens for CHANGE_TITLE and highlights itself when
 * the player's current title equals its index; a click asks the server to change the title and, on
 * success, broadcasts CHANGE_TITLE so every row rechecks.
 */
using UnityEngine;

public class TitleCell : MonoBehaviour
{
    public UILabel title_txt;
    public UISprite bg_spr;
    public int titleIndex;

    void Awake()
    {
        UIEventListener.Get(bg_spr.gameObject).onClick = ClickSelf;
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHANGE_TITLE, OnChangeTitle);
    }

    void OnChangeTitle(Notification no)
    {
        bg_spr.spriteName = Singleton<PlayerData>.Instance.title == titleIndex ? "title_bg" : "title_bg_dark";
    }

    public void Init(int index, int level = 1)
    {
        titleIndex = index;

        if (titleIndex > 0)
        {
            // Key is built from index and level, e.g. index 3 at level 2 reads "title3_2"; index 0
            // or below shows "none".
            title_txt.text = "[F0FB31]" + Localization.Get(string.Format("title{0}_{1}", titleIndex, level)) + "[-]";
        }
        else
        {
            title_txt.text = Localization.Get("none");
        }
        // The handler ignores its argument, so null is passed to set the initial highlight.
        OnChangeTitle(null);
    }

    public void ClickSelf(GameObject go)
    {
        WebSocketClient.instance.ChangeTitle(titleIndex, delegate(bool s)
        {
            if (s)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHANGE_TITLE);
                return true;
            }
            return false;
        });
    }
}
