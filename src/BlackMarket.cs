using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The black market page: the offers of the player's open black-market activity (type 12, its
/// record's "items", rows of blackmarketconfig), each bought for its price through the purchase
/// window.
/// </summary>
public class BlackMarket : MonoBehaviour
{
    public BlackMarketItem item;
    public UIGrid grid;

    private ListContainer<BlackMarketItem> item_container;

    void Awake()
    {
        item_container = new ListContainer<BlackMarketItem>(item, true);
    }

    void OnEnter()
    {
        item_container.Reset();
        ActivityInfo info = Grid.GetActivityByType(12);
        var market = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[info.id]);
        foreach (int id in DataParser.ToObject<List<int>>(market["items"]))
        {
            BlackMarketConfig offer = Grid.GetBlackMarketByID(id);
            BlackMarketItem cell = item_container.GetObject();
            item_container.MoveNext();
            cell.Init(offer.id, offer.pricetype, offer.price, offer.num, offer.level, Singleton<ItemConfig>.Instance.GetItemProperty(offer.item));
            cell.onClick = Buy;
        }
        item_container.UnifyRest();
        grid.Reposition();
    }

    void Buy(BlackMarketItem cell)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        ItemProperty property = Singleton<ItemConfig>.Instance.GetItemProperty(Grid.GetBlackMarketByID(cell.productId).item);
        PurchaseWin.Init2(cell.productId, Localization.Get((string)property.name), cell.priceType, cell.priceInt);
    }
}
