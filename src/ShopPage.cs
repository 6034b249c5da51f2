/*
 * Lists shop products as a scrolling grid of ShopItem entries and sends a click on one to a
 * purchase window. Show rebuilds the list from Grid.GetShopProduct(1), reusing pooled entries
 * through a ListContainer built around one template ShopItem loaded from Resources, and hides any
 * entries left over. The list is rebuilt when the language changes while the page is active, on
 * friend-info updates while entered, and whenever the tab refreshes. The product id constants are
 * ids that code compares against, such as the friend and black products checked here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop page.
/// </summary>
public class ShopPage : TabSubviewBase
{
	private static ShopPage _instance;
	/// <summary>
	/// Found through HUD.FindObject on first use and cached.
	/// </summary>
	static public ShopPage instance
	{
		get
		{
			if (_instance == null){
				_instance = HUD.instance.FindObject<ShopPage>();
			}
			return _instance;
		}
	}

	public const int PRODUCT_RENAME_CARD	= 1;
	public const int PRODUCT_AFRIEND		= 2;
	public const int PRODUCT_BLACK			= 7;
	public const int PRODUCT_SPEAKER		= 8;
	public const int PRODUCT_CREATE_CLAN    = 11;
	public const int PRODUCT_EXPLORE        = 12;
	public const int PRODUCT_GLYPHS_PAGE	= 15;

	public const int PRODUCT_HERO			= 1000;
	public const int PRODUCT_HERO_SKILL		= 2000;

	public const int PRODUCT_GLYPHS_SEAT	    = 100001;
	public const int PRODUCT_GLYPHS_COMPOSE     = 100002;
	public const int PRODUCT_GUILD_RENAME       = 100003;
	public const int PRODUCT_GUILD_SIGNET       = 100004;
	public const int PRODUCT_DAILY_CHIP       	= 100005;
	public const int PRODUCT_CHALLENGE        	= 100006;
	public const int PRODUCT_SNATCH        		= 100007;
	public const int PRODUCT_EQUIP_POS        	= 100008;
	public const int PRODUCT_PRIVATE_TICKET     = 100009;
	public const int PRODUCT_RENAME             = 100010;
	public const int PRODUCT_REPAIR_HALO        = 100011;
	public const int PRODUCT_UNLOCK_FORMATION   = 100012;
	public const int PRODUCT_RENAME_FORMATION   = 100013;

	private ShopItem item;
	public Transform grid;

	public GameObject btn_close;

	private ListContainer<ShopItem> container;

	void Awake()
	{
		UIEventListener.Get (btn_close).onClick += OnClose;
		Localization.onLocalize += OnLocalize;
	}

	void OnDestroy()
	{
		Localization.onLocalize -= OnLocalize;
	}

	void OnLocalize()
	{
		if (gameObject.activeSelf) {
			Show ();
		}
	}
	
	/// <summary>
	/// Stays true until the first Show finishes. OnEnter uses it to delay only the very first Show.
	/// </summary>
	private bool _first_initial = true;//mark first initial

	void OnEnter()
	{
		// One product's price depends on friends, so friend updates trigger a rebuild. On the
		// first entry, Show runs through Invoke after 0.001 seconds instead of immediately.
		Singleton<PlayerData>.Instance.onFriendsInfo += Show;
		if (_first_initial) {
			Invoke ("Show", 0.001f);
		} else {
			Show ();
		}
	}
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable()
	{
		// Drops the pool and the template reference, so the next Show instantiates a new template
		// and container. Both OnDisable and OnExit remove the friend handler.
		if (container != null) {
			container.Clear();
			container = null;
		}
		item = null;
		Singleton<PlayerData>.Instance.onFriendsInfo -= Show;
	}
	void OnExit()
	{
		Singleton<PlayerData>.Instance.onFriendsInfo -= Show;
	}

	void OnClose(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack ();
	}
	
	// The shop tab of ShopWin shows the list each time it is chosen, and again while shown when
	// the friends' slots change (their price follows them).
	public override void Refresh()
	{
		// Removing before adding keeps exactly one subscription, however often Refresh runs.
		Singleton<PlayerData>.Instance.onFriendsInfo -= Show;
		Singleton<PlayerData>.Instance.onFriendsInfo += Show;
		Show();
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show()
	{
		if(item == null){
			item = (Instantiate(Resources.Load<GameObject>("Prefabs/shopItem")) as GameObject).GetComponent<ShopItem>();
			item.transform.SetParent(grid.transform);
			item.transform.localScale = Vector3.one;

		}
		
		if(container == null) {
			container = new ListContainer<ShopItem>(item);
		}
		
		// Reset rewinds the pool so the loop refills entries from the first one. UnifyRest then
		// passes every entry the loop did not reach to MoveAway, which hides it.
		container.Reset ();
		
		List<ShopProductInfo> products = Grid.GetShopProduct (1);
		foreach (ShopProductInfo product in products) {
				string item_name;
				// A value of 0 uses the card key's text as is; otherwise the value is formatted
				// into it. The price is in crystal when that is above 0, else in gold. The friend
				// product replaces the amount with GetAFriendPrice but keeps the currency tag
				// chosen above.
				if (product.value == 0) {
					item_name = Localization.Get (product.card);
				} else {
					item_name = Localization.Format(product.card, product.value);
				}
				
				string description = Localization.Get (product.desc);
				string pre_type;
				int pre_int;
				if (product.crystal > 0) {
					pre_type ="(c)";
					pre_int = product.crystal;
				} else {
					pre_type ="(g)";
					pre_int = product.gold;
				}
				if(product.id == PRODUCT_AFRIEND){
					pre_int = product.GetAFriendPrice();
				}
				ShowItem(product.id,product.icon,item_name,description,pre_type,pre_int,product.value);
		}
		
		container.UnifyRest(new Action<MonoBehaviour>(MoveAway));
		
		// Reposition lays out the visible entries, and ResetPosition returns the scroll view to
		// its start.
		grid.GetComponent<UIGrid>().Reposition();
		grid.GetComponent<UIScrollView>().ResetPosition();
		_first_initial = false;
	}
	
	
	private void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive (false);
	}

	/// <summary>
	/// Shows the item.
	/// </summary>
	/// <param name="id">Item id.</param>
	/// <param name="iconname">Iconname.</param>
	/// <param name="itemname">Itemname.</param>
	/// <param name="description">Description.</param>
	/// <param name="pricetype">Shop price type.</param>
	/// <param name="priceint">Price int.</param>
	/// <param name="itemNum">Item number.</param>
	private void ShowItem(int id, string iconname, string itemname, string description, string pricetype,int priceint,int itemNum)
	{
		// This local item is the next pooled entry, not the template field. Each entry gets
		// Purchase as its click handler.
		ShopItem item = container.GetObject();
		container.MoveNext();
		
		item.Init(id, iconname, itemname, description, pricetype, priceint,itemNum);
		item.onClick = Purchase;
	}
	
	private void Purchase(ShopItem shopItem)
	{
		// The black product is refused with an alert once blackCard reaches the max of item
		// property 4. Every other product opens PurchaseWin by id.
		if (shopItem.productId == PRODUCT_BLACK) {
			ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty (4);
			int blackMax = (int)ip.max;
			if (Singleton<PlayerData>.Instance.blackCard >= blackMax) {
				Alert.Init(Localization.Get("purchase-black-max"));
				return;
			}
		}
		//switch confirm to my panel confirm
		PurchaseWin.Init (shopItem.productId);
	}
}
