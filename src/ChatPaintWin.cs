/*
 * A panel for spending the chat paint item (item 17) on a colour. Refresh reads how many are
 * owned, sorts the ChatPaintConfig entries, fills each colour swatch and cost, and enables a use
 * button only when the owned count covers its cost. OnClickUse maps the clicked button to the same
 * sorted index and uses the item. It asks for confirmation first when a different paint buff is
 * still active. It runs on every OnEnable, so counts are current each time the panel opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatPaintWin : MonoBehaviour
{
    public UILabel lbl_title;
    public UIButton btn_exit;

    public UISprite[] spr_color_arr;
    public UILabel[] lbl_cost_arr;
    public UIButton[] btn_use_arr;

    private List<ChatPaintProperty> propertyList;

    private void Awake()
    {
        btn_exit.onClick.Add(new EventDelegate(OnClickExit));

        foreach (var button in btn_use_arr)
        {
            // Assigns rather than adds, so any earlier onClick handler on these buttons is
            // replaced.
            UIEventListener.Get(button.gameObject).onClick = OnClickUse;
        }
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        ItemInfo paint = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == 17);
        int haveNum = paint != null ? paint.num : 0;
        propertyList = new List<ChatPaintProperty>(Singleton<ChatPaintConfig>.Instance.chatPaintDic.Values);
        propertyList.Sort();
        // The title uses the first sorted entry's time: it is divided by 2.4, rounded, and
        // multiplied by 0.1. Example: 240 gives 100, which gives 10. An empty config throws on
        // propertyList[0].
        lbl_title.text = string.Format("{0}({1})", Localization.Format("chat-paint-title", Mathf.RoundToInt(propertyList[0].time * 1f / 2.4f) * 0.1f), Localization.Format("owned-num", "(msg)" + haveNum));
        // Bounded by both counts, so extra entries or extra swatches are left untouched.
        for (int i = 0; i < propertyList.Count && i < spr_color_arr.Length; i++)
        {
            var p = propertyList[i];
            var color = MyUtils.GetColorFromCode(p.color);
            spr_color_arr[i].color = color;
            lbl_cost_arr[i].text = "(msg)" + p.cost;
            btn_use_arr[i].isEnabled = haveNum >= p.cost;
        }
    }

    private void OnClickUse(GameObject go)
    {
        // The button index is used as an index into propertyList from the last Refresh, which
        // fills swatches in the same sorted order.
        var index = Array.FindIndex(btn_use_arr, btn => btn.gameObject == go);
        if (index < 0) return;
        var paint = Singleton<PlayerData>.Instance.package.Find(obj => obj.item == 17);
        // Ownership is re-checked at click time, since the count may have changed since Refresh.
        if (paint == null || paint.num <= 0) return;

        var property = propertyList[index];
        var buff = Singleton<PlayerData>.Instance.GetBuffer(paint.type);
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Used directly when there is no buff, the buff has expired or it is the same paint.
        // Otherwise the player confirms replacing it.
        if (buff == null || Singleton<ServerData>.Instance.Now > buff.expireTime || property.id == buff.id)
        {
            WebSocketClient.instance.UseItem(paint.id, property.id.ToString(), (int)property.cost,
                s =>
                {
                    if (s)
                    {
                        Refresh();
                        Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
                    }
                    return true;
                });
        }
        else
        {
            Alert.Init(Localization.Get("reset-chat-paint"), () =>
            {
                WebSocketClient.instance.UseItem(paint.id, property.id.ToString(), (int)property.cost,
                    s =>
                    {
                        if (s)
                        {
                            Refresh();
                            Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
                        }
                        return true;
                    });
            });
        }
    }

    private void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        gameObject.SetActive(false);
    }
}
