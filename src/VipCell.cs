using UnityEngine;

/// <summary>
/// One VIP right in the charge tab: the total charge that grants it and what it gives. The next
/// tier to reach is highlighted; tiers near the top can carry an indicator.
/// </summary>
public class VipCell : MonoBehaviour
{
    public UIWidget cell_root;
    public UILabel lbl_charge;
    public UILabel lbl_right;
    public UISprite spr_highlight;
    public UISprite spr_indicator_top;

    public void Initial(VIPConfig config, bool highlight, bool indicator_top)
    {
        bool reached = Singleton<PlayerData>.Instance.charge >= config.charge;
        lbl_charge.text = string.Format("{0}{1}[-]", reached ? "[49B449]" : "[FFFFFF]", Localization.Format("vip-charge", config.charge));
        lbl_right.text = Localization.Format("vip-right-" + config.type, config.value);
        spr_highlight.gameObject.SetActive(highlight);
        spr_indicator_top.gameObject.SetActive(indicator_top);
    }
}
