using System;
using UnityEngine;

/// <summary>
/// One equipment slot of a hero: the item it holds, empty, or locked. A click on an open slot
/// selects it; a locked slot offers its unlock for crystals (the shop table's UNLOCK_EQUIP_POS
/// product).
/// </summary>
public class EquipPos : MonoBehaviour
{
    /// <summary>The slot's key in HeroInfo.equip.</summary>
    public string pos;
    public IconBase icon;
    public UISprite spr_lock;

    public Action<string> onClickEquip;

    [HideInInspector]
    public int heroId;

    bool locked;

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickPos;
    }

    /// <param name="itemUid">The uid of the item in the slot, empty for an empty slot, null for
    /// a slot the hero has not unlocked.</param>
    public void Init(int heroId, string itemUid)
    {
        this.heroId = heroId;
        locked = itemUid == null;
        spr_lock.gameObject.SetActive(locked);
        if (string.IsNullOrEmpty(itemUid))
            icon.SetEmpty();
        else
            icon.SetItemInfo(Singleton<PlayerData>.Instance.FindItemInPackage(itemUid));
    }

    void OnClickPos(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (locked)
        {
            ShopProductInfo product = Grid.GetProduct(ProductList.UNLOCK_EQUIP_POS);
            PurchaseWin.Init2(ProductList.UNLOCK_EQUIP_POS, Localization.Get(product.card), "(c)", product.crystal, this, () =>
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.EQUIP_LOAD);
            });
            return;
        }
        if (onClickEquip != null)
            onClickEquip(pos);
    }
}
