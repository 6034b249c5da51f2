/*
 * Draws a chat bubble whose background is sized to fit the message text, and copies that text to
 * the clipboard when the bubble is held down. Initial lays out the bubble and returns its height.
 * onPress records when a press starts, and Update fires the copy once the hold has lasted more
 * than two seconds.
 */
using UnityEngine;

public class FriendChatMessage : FriendMessageBase
{
    public UISprite bg_spr;
    public UILabel lbl_title;
    public UILabel chat_txt;
    public bool is_other = false;

    GuildMessage crt_message;

    const int MIN_WIDTH = 154;
    const int MAX_WIDTH = 493;
    const int BOLDER_WIDTH = 55;

    /// <summary>
    /// Time.time when the current press began, or 0 when nothing is held down.
    /// </summary>
    float pressTime = 0;

    void Awake()
    {
        UIEventListener.Get(bg_spr.gameObject).onPress += onPress;
    }

    void Update()
    {
        // pressTime goes back to 0 on release and right after copying, so one long hold copies
        // only once.
        if(pressTime > 0 && Time.time - pressTime > 2)
        {
            pressTime = 0;
            MobileNative.SetClipboard(chat_txt.text);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_HINT_WORDS, Localization.Get("copy-success", true));
        }
    }

    void onPress(GameObject go, bool state)
    {
        if(state)
        {
            pressTime = Time.time;
        }
        else
        {
            pressTime = 0;
        }
    }

    public override float Initial(object obj)
    {
        float height = 0;
        // obj must be a ChatInfo, because the cast result is used without a null check.
        ChatInfo chatInfo = obj as ChatInfo;

        // The title label is filled only to measure the text's unwrapped width, and is then
        // emptied again.
        lbl_title.text = chatInfo.m;
        int width = lbl_title.width + BOLDER_WIDTH;
        lbl_title.text = string.Empty;

        // Example: a measured width of 60 gives 115, which is raised to 154, leaving 99 for the
        // text. A width of 500 gives 555, which is cut to 493, leaving 438.
        int realWidth = Mathf.Max(width, MIN_WIDTH);
        realWidth = Mathf.Min(realWidth, MAX_WIDTH);
        bg_spr.width = realWidth;
        chat_txt.width = realWidth - BOLDER_WIDTH;

        if (!is_other)
        {
            // For the local player's own bubbles, the text moves left by the bubble's width.
            chat_txt.transform.localPosition = new Vector3(16 - realWidth, chat_txt.transform.localPosition.y, 0);
        }
        chat_txt.text = chatInfo.m;

        // The height comes from the wrapped text plus a fixed margin, rounded up to whole pixels.
        bg_spr.height = Mathf.CeilToInt(chat_txt.localSize.y + 36);

        height = bg_spr.height;

        return height;
    }
}
