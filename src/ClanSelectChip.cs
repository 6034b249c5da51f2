/*
 * Shows a popup grid of hero chips and sends the chosen chip to a guild donate request. SetEnable
 * shows the root, and on enabling it lays out one TroopIcon for each hero entry in
 * Grid.eneityInfos and preselects the first icon. Clicking an icon moves the select frame onto it
 * and stores its id in crt_select_id, which OnClickConfrim sends. A successful reply hides the
 * popup again.
 */
using UnityEngine;

public class ClanSelectChip : MonoBehaviour 
{
    public GameObject root;
    public UIButton confrim_btn;
    public UIButton exit_btn;

    public UIScrollView scrollview;
    public TroopIcon troop_icon;
    public UISprite select_frame_spr;
    public UIWidget drag_view;

    ListContainer<TroopIcon> container;

    private int crt_select_id;

    const float START_OFFSET_X = -458;
    const float START_OFFSET_Y = -30;
    const float ICON_DISTANCE_X = 120;
    const float ICON_DISTANCE_Y = 120;
    const int NUM_PER_LINE = 5;
    private bool has_init;

    void Awake()
    {
        container = new ListContainer<TroopIcon>(troop_icon);
        exit_btn.onClick.Add(new EventDelegate(OnClickExit));
        confrim_btn.onClick.Add(new EventDelegate(OnClickConfrim));
        has_init = false;
    }

    void ShowChipList()
    {
        container.Reset();
        float offset_x = START_OFFSET_X;
        float offset_y = START_OFFSET_Y;
        int index = 1;
        foreach (EnetityInfo info in Grid.eneityInfos)
        {
            if (!info.IsHero())
                continue;
            TroopIcon icon = container.GetObject();
            container.MoveNext();
            icon.SetChipID((int)info.id, true);
            icon.SetClickCallback(OnClickChipIcon);
            icon.transform.localPosition = new Vector3(offset_x,offset_y,0);
            // Icons run left to right from x = -458 in steps of 120, and every fifth icon wraps.
            // For example, icon 5 sits at x = 22, and then x resets and y drops by 120 to -150.
            if (index % NUM_PER_LINE == 0)
            {
                offset_x = START_OFFSET_X;
                offset_y -= ICON_DISTANCE_Y;
            }
            else 
            {
                offset_x += ICON_DISTANCE_X;
            }
            index++;
        }
        // The height covers every row plus one spare row of 120. With 7 heroes the last y is -150,
        // so the height is 270. Exactly 5 heroes also give 270, because the wrap has already
        // lowered y.
        drag_view.height = Mathf.CeilToInt(ICON_DISTANCE_Y - offset_y);
        scrollview.ResetPosition();
    }

    void OnClickChipIcon(GameObject go,int chipID)
    {
        // Reparenting the frame to the clicked icon makes it scroll with that icon.
        select_frame_spr.transform.parent = go.transform;
        select_frame_spr.transform.localPosition = Vector3.zero;
        crt_select_id = chipID;
    }

    void OnClickConfrim()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The popup closes only when the request succeeds. On failure it stays open with the same
        // selection.
        WebSocketClient.instance.GuildDonateRequest(crt_select_id, success =>
        {
            if (success)
            {
                SetEnable(false);
                return true;
            }
            else 
            {
                return false;
            }
        });
    }

    void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        SetEnable(false);
    }

    public void SetEnable(bool enable)
    {
        root.SetActive(enable);
        // Enabling with has_init false rebuilds the list and selects the first icon through the
        // same handler as a click.
        if (enable && !has_init)
        {
            ShowChipList();
            OnClickChipIcon(container.list[0].gameObject, container.list[0].GetTroopID());
        }
    }
}
