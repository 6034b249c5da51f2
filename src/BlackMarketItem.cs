/*
 * One shop entry: Init stores the product id and price, fills the icon and picks a description
 * text; clicks are forwarded to whatever handler was set in onClick.
 */
using UnityEngine;
using System;
public class BlackMarketItem : MonoBehaviour {
    public int productId;
    public string priceType;
    public int priceInt;
    public IconBase item_icon;
    public UILabel itemDes_txt;
    public UILabel price_txt;

    public Action<BlackMarketItem> onClick;

    public void Init(int id,string pricetype ,int priceint, int num,int level,ItemProperty property)
    {
        productId = id;
        priceType = pricetype;
        priceInt = priceint;
        item_icon.SetItemInfo(property, num,level);
        var s = Localization.Get(property.desc);
        // For equipment, num is used as the level, so the effect text comes from the equipment
        // config at that level; the icon was already set with the passed level, and without a
        // config the localized description stays.
        if (property.type == "equipment")
        {
            level = num;
            var ef = Singleton<EquipmentConfig>.Instance.GetConfig((int)property.id);
            if (ef != null)
            {
                s = ef.GetEffectDesc(level);
            }
        }
        itemDes_txt.text = s;
        price_txt.text = pricetype + priceint;
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
