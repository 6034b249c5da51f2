using System;
using UnityEngine;

/// <summary>
/// Asks before a live gift that the player has to buy: the gift, its price, a "don't ask again"
/// toggle, and confirm or cancel.
/// </summary>
public class GiftConfirmView : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_cost;
    public UIToggle hint_toggle;
    public UIButton btn_confirm;
    public UIButton btn_cancel;
    public IconBase icon;

    private Action onConfirm;

    void Awake()
    {
        EventDelegate.Add(btn_confirm.onClick, OnClickConfirm);
        EventDelegate.Add(btn_cancel.onClick, OnClickCancel);
    }

    public void Show(int itemID, string name, string cost, Action confirm)
    {
        gameObject.SetActive(true);
        var ip = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
        icon.SetItemInfo(ip, 1, (int)ip.level);
        lbl_name.text = name;
        lbl_cost.text = cost;
        hint_toggle.value = false;
        onConfirm = confirm;
    }

    void OnClickConfirm()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        gameObject.SetActive(false);
        if (onConfirm != null)
        {
            onConfirm();
        }
    }

    void OnClickCancel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive(false);
    }
}
