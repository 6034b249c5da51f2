/*
 * Builds the chest drop popup. Show lists every chest bonus config that IsCertainlyDrop accepts
 * for the level under a guaranteed heading, then all remaining configs under a probable heading,
 * each line made by GetDropText. It then places the popup at the given world position and picks a
 * pivot corner from where that point falls.
 */
using UnityEngine;

public class ArenaChestDetail : MonoBehaviour
{
    public UIWidget root;
    public UILabel detail_txt;

    void Start()
    {
    }

    void Update()
    {
    }

    string GetDropText(ChestBonusConfig config, int value, int equipmentLv )
    {
        string dtxt = string.Empty;

        // The amount is pct times the chest value, truncated; a name that matches no case below
        // adds nothing.
        int v = (int)(config.pct * value);
        if( config.name == "gold" )
        {
            dtxt = string.Format("\n(g) {0}", DataParser.GetValueRange(v));
        }
        else if( config.name == "crystal" )
        {
            dtxt = string.Format("\n(c) {0}", DataParser.GetValueRange(v));
        }
        else if( config.name == "herochip" )
        {
            dtxt = string.Format("\n(chip) {0}", DataParser.GetValueRange(v));
        }
        else if ( config.name == "equipment" )
        {
            // equipmentLv indexes quality_colors from 1, so level 1 uses the first color.
            dtxt = string.Format("\n{0}[{1}][-]{2}", MyUtils.quality_colors[equipmentLv - 1], Localization.Get("item_quality_" + equipmentLv), Localization.Get("equip"));
        }
        else if( config.name == "coupon" )
        {
            dtxt = "\n(giftc)" + Localization.Get("coupon");
        }
        
        if( config.name.StartsWith("item") ) 
        {
            // The item id is the rest of the name, e.g. "item12" gives 12; a rest that isn't a
            // number makes Convert throw.
            int itemId = System.Convert.ToInt32(config.name.Replace("item", string.Empty));
            ItemProperty item = Singleton<ItemConfig>.Instance.GetItemProperty(itemId);

            // Guild signet items add no line for players without a guild.
            if (item.type == "guildsignet" && Singleton<PlayerData>.Instance.guildId <= 0)
            {
                // Continue.
            }
            else
            {
                dtxt = string.Format("\n({0}) {1}", item.font, DataParser.GetValueRange(v));
            }
        }

        return dtxt;
    }

    bool IsCertainlyDrop(ChestBonusConfig config, int lv)
    {
        // A drop is certain only at probability 1 or more, when its type isn't 2 and it isn't
        // equipment; everything else goes in the probable list.
        if (config.GetProbByLv(lv) < 1.0f) return false;
        if(config.type == 2) return false;
        if (config.name == "equipment") return false;

        return true;
    }

    public void Show(int lv, int value, int equipmentLv, Vector3 pos)
    {
        detail_txt.text = Localization.Get("drop-certainly");
         
        // 必掉。
        foreach(ChestBonusConfig config in Grid.GetChestBonusConfig())
        {
            if (!IsCertainlyDrop(config, lv)) continue;
            detail_txt.text += GetDropText(config, value, equipmentLv);
        }

        detail_txt.text += "\n" + Localization.Get("drop-probably");

        // 随机。
        foreach (ChestBonusConfig config in Grid.GetChestBonusConfig())
        {
            if (IsCertainlyDrop(config, lv)) continue;
            detail_txt.text += GetDropText(config, value, equipmentLv);
        }

        // Screen pixel width scaled by the root's pixel-size adjustment, giving a width in UI
        // units to compare with local x.
        float actualWidth = UIRoot.list[0].pixelSizeAdjustment * GameCamera.instance.uiCamera.pixelWidth;

        root.pivot = UIWidget.Pivot.Center;
        // Setting the world position and then reading localPosition turns the point into the
        // parent's coordinates for the side checks below.
        root.transform.position = pos;
        pos = root.transform.localPosition;

        // x.
        if (pos.x < actualWidth * 0.2f) {
            root.pivot = UIWidget.Pivot.Right;
        } else {
            root.pivot = UIWidget.Pivot.Left;
        }

        // y.
        if (pos.y > 0) {
            root.pivot = root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.BottomRight : UIWidget.Pivot.BottomLeft;
        } else {
            root.pivot = root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.TopRight : UIWidget.Pivot.TopLeft;
        }

        gameObject.SetActive(true);
    }
}
