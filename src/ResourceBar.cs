/*
 * Drives the top currency bar. Awake caches the two add sprites and registers notification
 * listeners for visibility, front-view changes, shop requests and currency changes, then hides the
 * bar in NOT_INIT until a notification shows it. SetState and SetMode pick which labels, the
 * settings button and the add sprites appear, and crtMode gates purchase clicks. Gold and crystal
 * clicks route to the exchange or charge tab of the shop window. While enabled, purchase and
 * charge callbacks swap the crystal button between its add and busy sprites.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceBar : MonoBehaviour {
	public UIButton	    config_btn;
	public UIButton		gold_btn;
	public UIButton		crystal_btn;

	public UILabel		gold_lbl;
	public UILabel		crystal_lbl;
    public UILabel      dust_lbl;
    public UILabel      essence_lbl;
    public UILabel      energy_lbl;

	public UIPanel		root_pan;

	UISprite			add_gold_spr;
	UISprite 			add_crystal_spr;

    /// <summary>
    /// Views in which the bar stays active but hides everything (DISABLE_ALL); matched against the
    /// view name sent with VIEW_BRING_TO_FRONT.
    /// </summary>
    readonly string[] MODE_DISABLE_VIEWS = 
    {
        "ResultPage","IngamePage","StartPage","RewardWin","HaloWin"
    };

    /// <summary>
    /// Views that get CONFIG_AND_RESOURCE_PURCHASE; this list is checked first in
    /// OnNotifyFrontViewChanged, so a name here wins over the other lists.
    /// </summary>
    readonly string[] MODE_0_VIEWS =
    {
        "PackagePage","LobbyPage","PurchaseWin","RoomPage","ShopPage","ExchangePage","ChargePage",
        "LeaderboardPage","ClanPage","ClanListPage","GlyphsPage","TroopArrayPage","ShopWin","ActivityWin","DailyTaskPage"
    };

    /// <summary>
    /// Empty, so a front-view change never selects NO_CONFIG_NO_RESOURCE_PURCHASE; only an
    /// ENABLE_RESOURCE_BAR notification carrying that mode can set it.
    /// </summary>
    readonly string[] MODE_1_VIEWS = 
    {   
    };

    /// <summary>
    /// Views whose extra currency label depends on the parent name passed as the second
    /// notification argument.
    /// </summary>
    readonly string[] MODE_SPECIAL_CURRENCY =
    {
        "TroopTabPage"
    };

    /// <summary>
    /// Last values seen by the GOLD_CHANGED and CRYSTAL_CHANGED handlers; the bob and sound play
    /// only when a new value differs from these. They start at 0, so the first notification with a
    /// non-zero amount counts as a change.
    /// </summary>
    int player_gold_num;
    int player_crystal_num;

    const string    SPRITE_BTN_ADD = "btn_add";
    const string    SPRITE_BTN_BUSY = "btn_busy";

    /// <summary>
    /// The notification's second argument is cast straight to this enum, so senders must pass these
    /// numeric values.
    /// </summary>
    public enum Mode
    {
        NOT_INIT = -1,
        DISABLE_ALL = 0,
        CONFIG_AND_RESOURCE_PURCHASE = 1,
        NO_CONFIG_NO_RESOURCE_PURCHASE = 2,
        NORMAL_WITH_DUST = 3,
        NORMAL_WITH_ENERGY = 4,
        NORMAL_WITH_ESSENCE = 5
    }

    /// <summary>
    /// Read by EnablePurchase and reapplied when ENABLE_RESOURCE_BAR carries no mode.
    /// </summary>
    Mode         crtMode;

	/// <summary>
	/// Holds whichever instance ran Awake last.
	/// </summary>
	public static ResourceBar _instance;
    /// <summary>
    /// True only in CONFIG_AND_RESOURCE_PURCHASE and the three NORMAL_WITH_* modes.
    /// </summary>
    private bool EnablePurchase()
    {
        return crtMode != Mode.NOT_INIT && crtMode != Mode.DISABLE_ALL && crtMode != Mode.NO_CONFIG_NO_RESOURCE_PURCHASE;
    }


	public void Awake ()
    {	
		_instance = this;

		// Cached so SetMode can show or hide the add icons without toggling the buttons
		// themselves.
		add_gold_spr = gold_btn.GetComponent<UISprite>();
		add_crystal_spr = crystal_btn.GetComponent<UISprite>();

		gold_btn.onClick.Add (new EventDelegate (OnClickExchange));
		crystal_btn.onClick.Add (new EventDelegate (OnClickCharge));
		config_btn.onClick.Add(new EventDelegate(ShowSettings));

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENABLE_RESOURCE_BAR, OnNotifyChangeVisible);
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.VIEW_BRING_TO_FRONT, OnNotifyFrontViewChanged);

		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.SHOW_CHARGE, delegate(Notification no) 
        {
            ShowCharge();
        });

		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.SHOW_EXCHANGE, delegate(Notification no) 
        {
            ShowExchange();
        });

		// The label is rewritten on every notification, but the bob and loot sound happen only
		// when gold differs from the stored value and argument 0 is true; that argument must be a
		// boxed bool or the cast throws.
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GOLD_CHANGED, delegate(Notification no) 
        {
			int curGoldNum = Singleton<PlayerData> .Instance.gold;
            if (player_gold_num != curGoldNum)
            {
                player_gold_num = curGoldNum;
                bool dyn_change = (bool)no.GetInfo(0);
                if (dyn_change)
                {
                    MyUtils.Bob(gold_lbl.gameObject, false);
                    SoundManager.PlaySFX("Sounds/sfx/battle_loot");
                }
            }
            gold_lbl.text = curGoldNum.ToString();
        });

		// Same flow as gold: the crystal label is always refreshed, and the animation and sound
		// happen only on a real change flagged as dynamic.
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.CRYSTAL_CHANGED,delegate(Notification no)
        {
			int curCrystalNum = Singleton<PlayerData>.Instance.crystal;
            if (player_crystal_num != curCrystalNum)
            {
                player_crystal_num = curCrystalNum;
                bool dyn_change = (bool)no.GetInfo(0);
                if (dyn_change)
                {
                    MyUtils.Bob(crystal_lbl.gameObject, false);
                    SoundManager.PlaySFX("Sounds/sfx/battle_loot");
                }
            }
			crystal_lbl.text = curCrystalNum.ToString();
        });

        // Extra currencies are refreshed without animation, even while their labels are hidden.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.DUST_CHANGED, delegate(Notification no)
        {
            _changeCurrencyText(dust_lbl, ItemID.GlyphsDust);
        });

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ESSENCE_CHANGED, delegate(Notification no)
        {
            _changeCurrencyText(essence_lbl, ItemID.Essence);
        });

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENERGY_CHANGED, delegate(Notification no)
        {
            _changeCurrencyText(energy_lbl, ItemID.Energy);
        });


        // Set directly because SetState(false, ...) only deactivates the object and never calls
        // SetMode.
        crtMode = Mode.NOT_INIT;
        SetState(false, Mode.NOT_INIT);
	}

    void OnEnable()
    {
        // The crystal button is refreshed on enable because purchase or charge events fired while
        // disabled were not received.
        PurchaseBridge.onPurchaseConsumableProduct      += onPurchase;
        WebSocketClient.instance.onCharge               += onCharge;
        UpdateChargeBtn();
    }

    void OnDisable()
    {
        PurchaseBridge.onPurchaseConsumableProduct      -= onPurchase;

        if (WebSocketClient.instance != null)
        {
            WebSocketClient.instance.onCharge -= onCharge;
        }
    }
    

    void onPurchase(bool success, string info)
    {
        UpdateChargeBtn();
    }

    /// <summary>
    /// Charges whose data has a "charge_sender" key are ignored.
    /// </summary>
    void onCharge(IDictionary<string, object> data)
    {
        if (data.ContainsKey("charge_sender"))
            return;

        UpdateChargeBtn();
    }

    void UpdateChargeBtn()
    {
        // Any pending purchase id shows the busy sprite; null or empty shows the add sprite.
        crystal_btn.normalSprite = string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID) ? SPRITE_BTN_ADD : SPRITE_BTN_BUSY;
    }

    /// <summary>
    /// Starts from defaults (gold and crystal shown, nothing else), then widens or narrows them by
    /// mode. NOT_INIT keeps the defaults. For example, NORMAL_WITH_ENERGY shows config, the add
    /// sprites, gold, crystal and a freshly read energy label.
    /// </summary>
    void SetMode(Mode m)
    {
        crtMode = m;
        bool showConfig         = false;
        bool showPurchase       = false;
        bool showGoldCurrency   = true;
        bool showCrystal        = true;
        bool showDust           = false;
        bool showEnergy         = false;
        bool showEssence        = false;

        if (crtMode == Mode.CONFIG_AND_RESOURCE_PURCHASE || 
            crtMode == Mode.NORMAL_WITH_DUST || 
            crtMode == Mode.NORMAL_WITH_ENERGY || 
            crtMode == Mode.NORMAL_WITH_ESSENCE)
        {
            showConfig = true;
            showPurchase = true;
        }
        else if (crtMode == Mode.NO_CONFIG_NO_RESOURCE_PURCHASE)
        {
            showConfig = false;
            showPurchase = false;
        }
        else if (crtMode == Mode.DISABLE_ALL)
        {
            showConfig = false;
            showPurchase = false;
            showGoldCurrency = false;
            showCrystal = false;
        }

        // The extra label is refreshed whenever it is shown, since changes may have arrived while
        // it was hidden.
        if (crtMode == Mode.NORMAL_WITH_DUST)
        {
            showDust = true;
            _changeCurrencyText(dust_lbl, ItemID.GlyphsDust);
        }
        else if (crtMode == Mode.NORMAL_WITH_ENERGY)
        {
            showEnergy = true;
            _changeCurrencyText(energy_lbl, ItemID.Energy);
        }
        else if (crtMode == Mode.NORMAL_WITH_ESSENCE)
        {
            showEssence = true;
            _changeCurrencyText(essence_lbl, ItemID.Essence);
        }

		gold_btn.gameObject.SetActive(showGoldCurrency);
		crystal_btn.gameObject.SetActive(showCrystal);
        dust_lbl.gameObject.SetActive(showDust);
        energy_lbl.gameObject.SetActive(showEnergy);
        essence_lbl.gameObject.SetActive(showEssence);
		config_btn.gameObject.SetActive(showConfig);

		// Only the add sprites are hidden; the buttons stay clickable, and their clicks are gated
		// by EnablePurchase instead.
		add_gold_spr.enabled = showPurchase;
		add_crystal_spr.enabled = showPurchase;
    }

    /// <summary>
    /// Disabling leaves crtMode untouched. Deactivating the object also runs OnDisable, which drops
    /// the purchase and charge callbacks.
    /// </summary>
    void SetState(bool enable, Mode mode)
    {
        gameObject.SetActive(enable);

        if (enable)
        {
            SetMode(mode);
        }
    }

    /// <summary>
    /// Argument 0 is the visibility bool and the optional argument 1 is a Mode. Without argument 1,
    /// the current mode is reapplied; for example, (true) while in NORMAL_WITH_DUST re-shows the
    /// dust label with a fresh count.
    /// </summary>
    void OnNotifyChangeVisible(Notification no)
    {
        bool show = (bool)no.GetInfo(0);
        Mode mode = no.infoLen > 1 ? (Mode)no.GetInfo(1) : crtMode;

        SetState(show, mode);
    }

    /// <summary>
    /// Argument 0 is the new front view and argument 1 its parent. A view in none of the lists
    /// leaves the bar unchanged. TroopTabPage maps parent GlyphsTab to dust, ExploreTabWin to
    /// essence, HaloTab to energy, and any other or empty parent to CONFIG_AND_RESOURCE_PURCHASE.
    /// </summary>
    void OnNotifyFrontViewChanged(Notification no)
    {
        string cur = no.GetInfo(0) as string;
        string parent = no.GetInfo(1) as string;

        if (System.Array.IndexOf(MODE_0_VIEWS, cur) >= 0)
        {
            SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
        }
        else if (System.Array.IndexOf(MODE_1_VIEWS, cur) >= 0)
        {
            SetState(true, Mode.NO_CONFIG_NO_RESOURCE_PURCHASE);
        }
        else if (System.Array.IndexOf(MODE_DISABLE_VIEWS, cur) >= 0)
        {
            SetState(true, Mode.DISABLE_ALL);
        }
        else if (System.Array.IndexOf(MODE_SPECIAL_CURRENCY,cur) >= 0)
        {
            if (string.IsNullOrEmpty(parent))
                SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
            else
            {
                if (cur.Equals("TroopTabPage"))
                {
                    if (parent.Equals("GlyphsTab"))
                        SetState(true, Mode.NORMAL_WITH_DUST);
                    else if (parent.Equals("ExploreTabWin"))
                        SetState(true, Mode.NORMAL_WITH_ESSENCE);
                    else if (parent.Equals("HaloTab"))
                        SetState(true, Mode.NORMAL_WITH_ENERGY);
                    else
                        SetState(true, Mode.CONFIG_AND_RESOURCE_PURCHASE);
                }
            }
        }
    }

    /// <summary>
    /// Opens the exchange tab only when matching is not in READY and the mode allows purchases.
    /// </summary>
    void OnClickExchange()
    {
        if (IsTouchEnable())
        {
            if (EnablePurchase())
            {
                ShowExchange();
            }
        }
    }

    void OnClickCharge()
    {
        // A pending purchase is checked first and bypasses both the touch and mode gates, showing
        // an info popup with the pending id anchored at the crystal add sprite.
        if (!string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID))
        {
            GameObject go = MyPage.RootPopUp("ItemInfoWin");
            if (go != null)
            {
                ItemInfoPopup itemInfoPopup = go.GetComponent<ItemInfoPopup>();
                if (itemInfoPopup != null)
                {
                    string title    = Localization.Get("purchase-info-title");
                    string content  = Localization.Format("purchase-info-content", PurchaseBridge.pendingPurchaseID);
                    itemInfoPopup.lbl_content.width = 400;
                    itemInfoPopup.Init(title, content, add_crystal_spr.transform.position, true);
                }
            }
        }
        else if (IsTouchEnable())
        {
            if (EnablePurchase())
            {
                ShowCharge();
            }
        }       
    }

    /// <summary>
    /// Reads the count from PlayerData's item table by id.
    /// </summary>
    void _changeCurrencyText(UILabel label, ItemID currencyID)
    {
        int itemNum = Singleton<PlayerData>.Instance.GetItemNum(currencyID);
        label.text = itemNum.ToString();
    }

	/// <summary>
	/// If the shop window is already the current popup, only its tab is switched; otherwise a new
	/// shop popup is opened. The check compares the popup's GameObject name.
	/// </summary>
	void ShowExchange()
	{
		SoundManager.PlaySFX ("Sounds/sfx/common_switch_on");

		MyPage curPage = MyPage.root.currentPopup;
		if (curPage != null && curPage.name.Equals("ShopWin"))
		{
			ShopTabPage shopPage = curPage.GetComponent<ShopTabPage>();
			if (shopPage != null) shopPage.SetCurTab(ShopTabPage.TabID.EXCHANGE);
		}
		else
		{
			ShopTabPage shopPage = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
 			shopPage.SetCurTab (ShopTabPage.TabID.EXCHANGE);
		}
	}

	void ShowCharge()
	{
		SoundManager.PlaySFX ("Sounds/sfx/common_switch_on");

		MyPage curPage = MyPage.root.currentPopup;
		if (curPage != null && curPage.name.Equals("ShopWin"))
		{
			ShopTabPage shopPage = curPage.GetComponent<ShopTabPage>();
			if (shopPage != null) shopPage.SetCurTab(ShopTabPage.TabID.CHARGE);
		}
		else
		{
			ShopTabPage shopPage = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
			shopPage.SetCurTab (ShopTabPage.TabID.CHARGE);
		}
    }

    void ShowSettings()
    {
        if (IsTouchEnable())
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            MyPage.RootPopUp("SettingsWin");
        }
    }

    /// <summary>
    /// Touch input is refused only while MatchingData is in the READY state.
    /// </summary>
    bool IsTouchEnable()
    {
        if (Singleton<MatchingData>.Instance.state == MatchingData.READY)
        {
            return false;
        }

        return true;
    }
}
