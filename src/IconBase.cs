using UnityEngine;

/// <summary>
/// An icon cell: a sprite in a frame with an amount, used for troops, items and rewards.
/// </summary>
public class IconBase : MonoBehaviour
{
    public enum Shape
    {
        Square,
        Circle
    }

    public UISprite spr_icon;
    public UISprite spr_icon_bg;
    public UISprite spr_icon_frame;
    public UILabel lbl_amount;
    public UILabel lbl_trial;
    public UILabel lbl_name;

    protected virtual void Awake()
    {
        // The trial mark shows only for trial items.
        if (lbl_trial != null)
            lbl_trial.gameObject.SetActive(false);
    }

    /// <summary>
    /// id is a troop id (a number) or a reward key: "itemN" shows item N, any other key
    /// ("g", "exp", "chest3", "glyphs5", "herochip1001", ...) is the sprite itself.
    /// An amount above 1 is shown.
    /// </summary>
    public void SetIconInfo(object id, int amount = 1, Shape shape = Shape.Square)
    {
        string key = id.ToString();
        int troopID;
        if (int.TryParse(key, out troopID))
        {
            SetSprite(shape == Shape.Circle ? string.Format("troop_{0}_circle", troopID) : string.Format("troop_{0}", troopID));
            if (spr_icon_frame != null)
            {
                // Circle icons carry their own rim.
                spr_icon_frame.gameObject.SetActive(shape == Shape.Square);
                spr_icon_frame.spriteName = EnetityInfo.IsHero(troopID) ? "icon_frame_1" : MyUtils.GetTroopFrame(0);
            }
            SetAmount(amount);
            return;
        }

        int itemID;
        if (key.StartsWith("item") && int.TryParse(key.Substring(4), out itemID))
        {
            ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
            if (ip != null)
            {
                SetItemInfo(ip, amount, (int)ip.level);
                return;
            }
        }

        SetSprite(key);
        if (spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(shape == Shape.Square);
            spr_icon_frame.spriteName = "icon_quality_1";
        }
        SetAmount(amount);
    }

    /// <summary>
    /// An item of the package; null leaves the icon empty. Equipment shows its own level.
    /// </summary>
    public void SetItemInfo(ItemInfo info)
    {
        if (info == null)
        {
            SetEmpty();
            return;
        }
        ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty(info.item);
        SetItemInfo(ip, info.num, info.level > 0 ? info.level : (int)ip.level);
    }

    /// <summary>
    /// An item from the table: its icon, a frame of its quality level, its name and the amount.
    /// </summary>
    public void SetItemInfo(ItemProperty property, int num, int level)
    {
        SetSprite((string)property.icon);
        if (spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(true);
            spr_icon_frame.spriteName = string.Format("icon_quality_{0}", Mathf.Clamp(level, 1, MyUtils.quality_colors.Length));
        }
        if (lbl_name != null)
            lbl_name.text = Localization.Get((string)property.name);
        if (lbl_trial != null)
            lbl_trial.gameObject.SetActive((string)property.type == "trial");
        SetAmount(num);
    }

    /// <summary>
    /// An empty slot: the background alone.
    /// </summary>
    public void SetEmpty()
    {
        spr_icon.spriteName = string.Empty;
        spr_icon.gameObject.SetActive(false);
        if (spr_icon_frame != null)
            spr_icon_frame.spriteName = "icon_quality_1";
        if (lbl_amount != null)
            lbl_amount.text = string.Empty;
        if (lbl_name != null)
            lbl_name.text = string.Empty;
        if (lbl_trial != null)
            lbl_trial.gameObject.SetActive(false);
    }

    private void SetSprite(string spriteName)
    {
        spr_icon.gameObject.SetActive(true);
        spr_icon.spriteName = spriteName;
    }

    private void SetAmount(int amount)
    {
        if (lbl_amount != null)
            lbl_amount.text = amount > 1 ? amount.ToString() : string.Empty;
    }
}
