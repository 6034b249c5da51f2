/*
 * Matchmaking wait screen: Show greys the four team flags, hides the second pair for 1v1, starts a
 * timer and subscribes to connection loss. Update shows the elapsed time as mm:ss each frame. Hide
 * and OnDisable notify -1 to move the friend button off layer 58, and OnDisable also unsubscribes.
 * A dropped connection pops the root page, and OnClose unlists from matchmaking.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
public class ReadyModule : MonoBehaviour {
    float roomReadyStartTime;
    float roomReadyTime;

    public UILabel info_txt;
    public UISprite[] flags;

    public void Show(bool is1V1)
    {
        NewPlayerTracking.Event("F_MatchingUI", null);
        gameObject.SetActive(true);

        flags[0].spriteName = "flag_blue_gray";
        flags[1].spriteName = "flag_red_gray";
        flags[2].spriteName = "flag_blue_gray";
        flags[3].spriteName = "flag_red_gray";

        flags[2].enabled = flags[3].enabled = !is1V1;
        roomReadyStartTime = Time.time;
        if (WebSocketClient.instance != null)
        {
            // Removing before adding keeps exactly one subscription, even when Show runs
            // repeatedly.
            WebSocketClient.instance.onConnectClosed -= OnDisconnected;
            WebSocketClient.instance.onConnectClosed += OnDisconnected;
        }
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FRIEND_BTN_CHANGE_TO_LAYER, 58);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FRIEND_BTN_CHANGE_TO_LAYER, -1);
    }
    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FRIEND_BTN_CHANGE_TO_LAYER, -1);
        if (WebSocketClient.instance != null)
        {
            WebSocketClient.instance.onConnectClosed -= OnDisconnected;
        }
    }

    public void OnClose()
    {
        WebSocketClient.instance.Unlist(null);
    }

    void Update()
    {
        roomReadyTime = Time.time - roomReadyStartTime;

        // Elapsed time is cut to whole seconds, and minutes wrap each hour, so 3725 seconds show
        // 02:05.
        TimeSpan t = new TimeSpan(0, 0, (int)roomReadyTime);
        string str = t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");

        info_txt.text = Localization.Format("enlist-time", "\n" + str);
    }

    public void OnDisconnected()
    {
        MyPage.RootPopDown(string.Empty);
    }
}
