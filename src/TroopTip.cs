using UnityEngine;

/// <summary>
/// The troop tooltip of the battle page: name, cost line and battle stats of one troop. It is a
/// widget, so its alpha fades the whole tip.
/// </summary>
public class TroopTip : UIWidget
{
    public UISprite spr_icon;
    public UILabel lbl_name;
    public UILabel lbl_resource;
    public UILabel lbl_property;
    // Shown over auto hints, which tell of a troop the enemy has just sent.
    public UILabel lbl_hint;

    public float Width
    {
        get { return width; }
    }

    public void ShowInfo(EnetityInfo info, bool isAutoHint)
    {
        spr_icon.spriteName = string.Format("troop_{0}", info.id);
        lbl_name.text = Localization.Get(info.name);
        lbl_resource.text = Localization.Format("trooptip-short", info.cost, info.population, info.income);
        lbl_property.text = string.Format("{0} {1}  {2} {3}-{4}  {5} {6}",
            Localization.Get("hp"), info.hp,
            Localization.Get("damage"), info.damage1, info.damage2,
            Localization.Get("range"), info.range);
        lbl_hint.gameObject.SetActive(isAutoHint);
        lbl_hint.text = isAutoHint ? Localization.Get("enemy-troop-hint") : string.Empty;
    }
}
