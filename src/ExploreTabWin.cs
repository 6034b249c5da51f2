using UnityEngine;

/// <summary>
/// The equipment tab of the troop page: the current hero's equipment slots (a click opens the bag
/// on that slot), the explore sites (an ExploreItem a row of the explore table), the essence owned
/// and whether today's free explore is left.
/// </summary>
public class ExploreTabWin : TabSubviewBase
{
    public UITexture big_icon;
    public EquipPos[] equipPosList;
    public EquipmentBag equipment_bag;
    public ExploreItem explore_item;
    public UILabel lbl_essence;
    public UILabel lbl_free;

    ListContainer<ExploreItem> container;
    string iconPath;

    void Awake()
    {
        container = new ListContainer<ExploreItem>(explore_item);
        foreach (EquipPos pos in equipPosList)
            pos.onClickEquip = OnClickEquip;
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ESSENCE_CHANGED, OnEssenceChanged);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ESSENCE_CHANGED, OnEssenceChanged);
    }

    public override void Refresh()
    {
        MyPage.ReplaceSubview("TroopTabPage", "ExploreTabWin");
        RefreshEquip();

        container.Reset();
        float posy = 0f;
        foreach (ExploreConfig config in Grid.GetExploreConfig())
        {
            ExploreItem item = container.GetObject();
            container.MoveNext();
            item.Initial(config);
            item.transform.localPosition = new Vector3(0f, posy, 0f);
            posy -= 140f;
        }
        container.UnifyRest(MyUtils.MoveAway);

        OnEssenceChanged(null);
        lbl_free.text = Singleton<PlayerData>.Instance.HasFreeExplore() ? Localization.Get("free-explore-today") : string.Empty;
    }

    void RefreshEquip()
    {
        int heroID = Singleton<PlayerData>.Instance.currentHero;
        HeroInfo hero = Singleton<PlayerData>.Instance.heroList[heroID];
        foreach (EquipPos pos in equipPosList)
        {
            string uid;
            // A slot missing from the hero's equipment is still locked.
            if (hero.equip != null && hero.equip.TryGetValue(pos.pos, out uid))
                pos.Init(heroID, uid ?? string.Empty);
            else
                pos.Init(heroID, null);
        }
    }

    void OnEquipLoad(Notification no)
    {
        RefreshEquip();
    }

    void OnEssenceChanged(Notification no)
    {
        lbl_essence.text = Singleton<PlayerData>.Instance.essence.ToString();
    }

    void OnClickEquip(string pos)
    {
        equipment_bag.Initial(Singleton<PlayerData>.Instance.currentHero, pos);
    }

    /// <summary>
    /// Shows the big explore picture once the cache has it.
    /// </summary>
    public void OnResourceLoaded(bool success, string path)
    {
        iconPath = path;
        big_icon.mainTexture = success ? ResourceCacheManager.Instance.Load(path) : Texture2D.blackTexture;
    }

    /// <summary>
    /// The troop page closes: the picture is let go, to be released with the page's other art.
    /// </summary>
    public void OnLeavePage()
    {
        big_icon.mainTexture = null;
        if (iconPath != null)
            ResourceCacheManager.Instance.UpdatePriority(iconPath, 0);
    }
}
