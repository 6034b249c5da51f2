/*
 * Lays out one ShopItem per exchange product, reusing the container's cells and stacking them
 * downward ROW_HEIGHT apart. A click plays a sound and opens the purchase window for that product.
 */
using UnityEngine;

/// <summary>
/// The shop's exchange tab: the shop table's "exchange" products, gold bought with crystal.
/// </summary>
public class ExchangeTab : TabSubviewBase
{
    const float ROW_HEIGHT = 120f;

    public ShopItem item;
    public UIScrollView scrollview;

    ListContainer<ShopItem> container;

    void Awake()
    {
        container = new ListContainer<ShopItem>(item);
    }

    public override void Refresh()
    {
        // Rewinds the container so this pass reuses cells from the first one.
        container.Reset();
        float posy = 0f;
        foreach (ShopProductInfo product in Grid.ShopExchangeInfo())
        {
            ShopItem cell = container.GetObject();
            container.MoveNext();
            cell.Init(product.id, product.icon, Localization.Format(product.card, product.value), Localization.Get(product.desc), "(c)", product.crystal);
            cell.onClick = OnClickItem;
            cell.transform.localPosition = new Vector3(0f, posy, 0f);
            // Each row sits lower than the one before it: the third product lands at y = -240.
            posy -= ROW_HEIGHT;
        }
        // Cells this pass did not reach go to MyUtils.MoveAway.
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.ResetPosition();
    }

    void OnClickItem(ShopItem cell)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PurchaseWin.Init(cell.productId, null, "(c)");
    }
}
