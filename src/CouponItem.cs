/*
 * Fills one coupon row from an ItemInfo. It shows the level text before the localized name, the
 * item description plus a line with the time left until item.expire measured against
 * ServerData.Now, the icon, and a frame sprite picked by item level.
 */
using UnityEngine;

public class CouponItem : MonoBehaviour {
    public UILabel lab_name;
    public UILabel lab_desc;
    public UISprite spr_icon;
    public UISprite spr_frame;

    public ItemInfo item;

	void Start () {
	    
	}
	
	void Update () {
	    
	}

    public void Init(ItemInfo item)
    {
        this.item = item;
        ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(item.item);
        // Placeholders {1} and {0} are swapped so the level text comes first.
        lab_name.text = string.Format("{1}{0}", Localization.Get((string)prop.name,true), Localization.Format("lv-display",prop.level));
        lab_desc.text = prop.GetDescribtion();
        System.DateTime date = DataParser.ParseDateTime(item.expire);
        lab_desc.text += string.Format("\n[A0C12B]{0}[-]",Localization.Format("coupon-expire",DataParser.GetLeftTime(date - Singleton<ServerData>.Instance.Now)));
        spr_icon.spriteName = (string)prop.icon;
        // The frame name is built from the level, so level 2 gives "icon_quality_2".
        spr_frame.spriteName = string.Format("icon_quality_{0}", prop.level);
    }
}
