using UnityEngine;

/// <summary>
/// Shop tab of goody bags: the products of the shop table's goody slot under a cached banner.
/// </summary>
public class GoodyTab : TabSubviewBase
{
    // Display slot of the shop table that holds the goody bags (the plain shop uses 1).
    const int DISPLAY_GOODY = 3;
    const string BANNER_PATH = "goody_banner.png";
    const float ROW_HEIGHT = 120f;

    public UITexture banner;
    public ShopItem item;
    public UIScrollView scrollview;

    ListContainer<ShopItem> container;

    void Awake()
    {
        container = new ListContainer<ShopItem>(item);
    }

    public override void Refresh()
    {
        if (ResourceCacheManager.Instance.IsCached(BANNER_PATH))
            OnBannerLoaded(true, BANNER_PATH);
        else
            ResourceCacheManager.Instance.CacheResAsync(BANNER_PATH, ResourceType.Texture, OnBannerLoaded);

        container.Reset();
        float posy = 0f;
        foreach (ShopProductInfo product in Grid.GetShopProduct(DISPLAY_GOODY))
        {
            ShopItem cell = container.GetObject();
            container.MoveNext();
            string name = product.value == 0 ? Localization.Get(product.card) : Localization.Format(product.card, product.value);
            // A crystal price wins over gold, as in the plain shop.
            if (product.crystal > 0)
                cell.Init(product.id, product.icon, name, Localization.Get(product.desc), "(c)", product.crystal, product.value);
            else
                cell.Init(product.id, product.icon, name, Localization.Get(product.desc), "(g)", product.gold, product.value);
            cell.onClick = OnClickItem;
            cell.transform.localPosition = new Vector3(0f, posy, 0f);
            posy -= ROW_HEIGHT;
        }
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.ResetPosition();
    }

    void OnBannerLoaded(bool success, string path)
    {
        banner.mainTexture = success ? ResourceCacheManager.Instance.Load(path) : Texture2D.blackTexture;
    }

    void OnClickItem(ShopItem cell)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PurchaseWin.Init(cell.productId);
    }

    /// <summary>
    /// Lets the banner go when the shop closes: it drops below every kept priority.
    /// </summary>
    public void OnRelease()
    {
        banner.mainTexture = null;
        ResourceCacheManager.Instance.UpdatePriority(BANNER_PATH, 0);
        ResourceCacheManager.Instance.ReleaseCachedLowerPriority(1);
    }
}
