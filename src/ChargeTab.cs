/*
 * Builds the recharge screen. ChargeTab lays out products from PurchaseBridge in a three-column
 * grid. A side panel lets the player pick a friend or guild member as a gift recipient or spend a
 * coupon, and a separate panel lists VIP tiers. Refresh subscribes to charge results and
 * purchase-bridge init, then calls Show; picking a target goes through SetGiftTarget, which reruns
 * Show so every ChargeItem is reinitialised with the current gift_target. OnChargeClick sends a
 * purchase payload naming the buyer, recipient or coupon, and OnCharge turns the server's reply
 * into a result alert followed by a coupon prompt or account-binding advice.
 */
using System;
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

/// <summary>
/// 礼包商店
/// </summary>
public class ShopItem : MonoBehaviour {
    public int productId;
    public string productName;
    public string priceType;
    public int priceInt;
    public UISprite icon;
    public UILabel itemName_txt;
    public UILabel itemDes_txt;
    public UILabel price_txt;
    public UILabel num_txt;

    public System.Action<ShopItem> onClick;

    /// <summary>
    /// Stores the product data for the click handler and fills the labels; icon and price_txt must
    /// be assigned, while the name, description and count labels may be left empty. Price text is
    /// the price type followed directly by the number, e.g. type "$" and 60 give "$60". A count of
    /// 1 or less leaves num_txt blank, so a number appears only for bundles of two or more.
    /// </summary>
    public void Init(int id, string iconName, string itemName, string itemDes, string pricetype, int priceint, int itemNum = 1) {
        productId = id;
        productName = itemName;
        priceType = pricetype;
        priceInt = priceint;
        icon.spriteName = iconName;
        if (itemName_txt != null)
            itemName_txt.text = itemName;
        if (itemDes_txt != null)
            itemDes_txt.text = itemDes;

        price_txt.text = pricetype + priceint;
        if (num_txt != null)
            num_txt.text = itemNum <= 1 ? string.Empty : itemNum.ToString();
    }

    /// <summary>
    /// NGUI sends OnClick to the clicked collider's GameObject; this passes the cell itself to
    /// whoever assigned onClick and does nothing if nobody did.
    /// </summary>
    void OnClick() {
        if (onClick != null) {
            onClick(this);
        }
    }
}

public class ChargeTab : TabSubviewBase {
    public ChargeItem item;
    public Transform gridNode;
    
    public GameObject loading;
    public UILabel loading_txt;

    public GameObject option_btn;
    public GameObject vip_btn;
    public UILabel vip_lab;

    public UILabel gift_txt;
    public UILabel gift_to_txt;
    public GameObject charge_option, charge_vip;
    public UILabel lbl_no_gift_target;

    public LeaderboardTabGroup tab_group;
    public Transform subGridNode;

    public UIButton btn_option_close;
    public UIButton btn_vip_close;
    public FriendGiftItem friendCell;
    public CouponItem couponCell;

    public UILabel lbl_charge_amount;
    public VipCell temp_vip_cell;

    /// <summary>
    /// Each pool is created in Awake from its template cell; the layout methods call Reset, take
    /// cells with GetObject plus MoveNext, and hand the untaken remainder to UnifyRest.
    /// </summary>
    ListContainer<FriendGiftItem> friend_cell_container;
    ListContainer<CouponItem> coupon_cell_container;
    ListContainer<ChargeItem> container;
    ListContainer<VipCell> vip_cell_container;
    UIScrollView scrollview, sub_scrollview;
    public UIScrollView vip_scrollview;

    public UITexture bar_texture;
    public UILabel lbl_activity_desc;

    /// <summary>
    /// Grid step for product cells: three per row, CELL_WIDTH apart horizontally and CELL_HEIGHT
    /// apart vertically.
    /// </summary>
    const float CELL_WIDTH = 314f, CELL_HEIGHT = 267f;

    /// <summary>
    /// Crystal balance captured just before a coupon is used, so the success alert can show how
    /// much it added.
    /// </summary>
    int last_crystal;
    /// <summary>
    /// Player id of the gift recipient, 0 meaning a purchase for oneself; SetGiftTarget clears
    /// coupon and SetCoupon zeroes this, so the setters leave at most one of the two active.
    /// </summary>
    int gift_target;
    string gift_target_name;
    ItemInfo coupon;

    string productId, productInfo;

    /// <summary>
    /// Captured in Show from CanNewhandPack; OnCharge uses it to choose the notification-based
    /// follow-up and then clears it.
    /// </summary>
    bool newPlayerPack;
    /// <summary>
    /// Set once the bind-account advice has been shown, limiting it to one showing per instance.
    /// </summary>
    bool hintBindAccount;

    /// <summary>
    /// Creates the pools and wires the buttons; Refresh and Show depend on the containers and
    /// scroll views set here. Both the charge_option background and btn_option_close close the
    /// option panel and reset the gift target.
    /// </summary>
    void Awake() {
        container = new ListContainer<ChargeItem>(item);
        coupon_cell_container = new ListContainer<CouponItem>(couponCell);
        friend_cell_container = new ListContainer<FriendGiftItem>(friendCell);
        vip_cell_container = new ListContainer<VipCell>(temp_vip_cell);
        scrollview = gridNode.GetComponent<UIScrollView>();
        sub_scrollview = subGridNode.GetComponent<UIScrollView>();
        UIEventListener.Get(charge_option).onClick += OnChargeOptionClose;
        btn_option_close.onClick.Add(new EventDelegate(this.OnChargeOptionClose2));
        btn_vip_close.onClick.Add(new EventDelegate(this.OnChargeVIPClose));
        UIEventListener.Get(option_btn).onClick += OnOptionClick;
        UIEventListener.Get(vip_btn).onClick += OnVIPClick;
        tab_group.SetCallback(OnSelectTab);
    }

    public override void OnHide() {
        base.OnHide();
        // The "pay" switch defaults to 1. Any other value shows the coming-soon overlay. With 1
        // the list is rebuilt, the banner texture is replaced with black, and the subscriptions
        // made in Refresh and OnCharge are removed.
        bool loadingActive = BraneVioConfig.GetInt("pay", 1) != 1;
        if (loadingActive) {
            // show coming-soon logo
            loading_txt.text = Localization.Get("coming-soon");
            loading.SetActive(true);
        } else {
            loading.SetActive(false);
            Show();

            bar_texture.mainTexture = Texture2D.blackTexture;
            WebSocketClient.instance.onCharge -= OnCharge;
            PurchaseBridge.onInit -= Show;
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
        }
        
    }
    /// <summary>
    /// Leaving the tab drops any chosen recipient or coupon, which also rebuilds the product list
    /// through Show.
    /// </summary>
    public void OnDisable() {
        SetGiftTarget();
    }

    /// <summary>
    /// Removing each handler before adding it keeps a single OnCharge and a single Show
    /// subscription even when Refresh runs repeatedly.
    /// </summary>
    public override void Refresh() {
        gift_txt.text = Localization.Get("gift-others");
        gift_to_txt.text = string.Empty;

        WebSocketClient.instance.onCharge -= OnCharge;
        WebSocketClient.instance.onCharge += OnCharge;
        PurchaseBridge.onInit -= Show;
        PurchaseBridge.onInit += Show;

        charge_option.gameObject.SetActive (false);

        this.Show ();
    }

    /// <summary>
    /// Recycles every product cell and rebuilds the grid from PurchaseBridge.products, skipping
    /// products not marked shopped. The give-back banner appears only when that activity exists and
    /// no gift target is set; it sits at the origin and pushes the grid down 120 units.
    /// </summary>
    public void Show() {
        container.Reset();

        bool givingBack = Grid.GetActivityByType(ActivityType.Activity_Give_Back) != null;
        Vector3 pos = Vector3.zero;
        if (givingBack && gift_target == 0) {
            // show giving back Activity
            bar_texture.gameObject.SetActive(true);
            LoadBarTexture();
            bar_texture.transform.localPosition = pos;
            pos.y -= 120f;

            ActivityInfo activity = Grid.GetActivityByType(ActivityType.Activity_Give_Back);
            // value1 is deserialized into a string-to-float map; "times" is rounded up and "ratio"
            // is shown as a percentage, e.g. ratio 0.2 gives "20%". A missing key makes the
            // Dictionary indexer throw.
            Dictionary<string, float> data = DataParser.DeserializeObject<Dictionary<string, float>>(activity.value1);
            int times = Mathf.CeilToInt(data["times"]);
            float ratio = data["ratio"];
            lbl_activity_desc.text = Localization.Format("activity-charge-desc", times, string.Format("{0}%", ratio * 100));
        } else {
            bar_texture.gameObject.SetActive(false);
        }
        

        int colum = 0;
        newPlayerPack = Singleton<PlayerData>.Instance.CanNewhandPack();
        foreach (PurchaseProduct product in PurchaseBridge.products) {
            if (!product.shopped) continue;

            ChargeItem unit = container.GetObject();
            container.MoveNext();

            unit.Init(product, gift_target);
            unit.onClick = OnChargeClick;
            unit.transform.localPosition = pos;
            colum += 1;
            // Every third cell wraps to a new row: with no banner, five products land at (0,0),
            // (314,0), (628,0), (0,-267) and (314,-267).
            if (colum % 3 == 0) {
                // change to next line
                pos.x = 0.0f;
                pos.y -= CELL_HEIGHT;
            } else {
                pos.x += CELL_WIDTH;
            }
        }
        // Cells not taken in this pass go to MyUtils.MoveAway, then the panel anchors are
        // recomputed and the scroll position reset to fit the new grid.
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
        vip_lab.text = string.Format("VIP {0}", Singleton<PlayerData>.Instance.vipLv);
    }

    /// <summary>
    /// Uses the cached banner image directly when present, otherwise loads it asynchronously; both
    /// paths end in OnResourceLoaded.
    /// </summary>
    void LoadBarTexture() {
        string cachedResPath = "activity_charge_bar.jpg";
        if (ResourceCacheManager.Instance.IsCached(cachedResPath)) {
            OnResourceLoaded(true, cachedResPath);
        } else {
            ResourceCacheManager.Instance.CacheResAsync(cachedResPath, ResourceType.Texture, OnResourceLoaded, -1);
        }
    }

    /// <summary>
    /// On a failed load the banner shows a black texture rather than whatever it held before.
    /// </summary>
    void OnResourceLoaded(bool success, string path) {
        if (!success) {
            bar_texture.mainTexture = Texture2D.blackTexture;
        } else {
            Texture2D texture = ResourceCacheManager.Instance.Load(path);
            bar_texture.mainTexture = texture;
        }
    }

    /// <summary>
    /// Lists every VIP config downward from y = -29, stepping by each cell's cell_root height. The
    /// first tier whose charge exceeds the player's total is highlighted; other unreached tiers
    /// among the last three entries get indicator_top. E.g. ten configs with charges 0, 100, …, 900
    /// and a player total of 150 highlight index 2 and mark indices 7–9.
    /// </summary>
    void RefreshVIP() {
        int charge = Singleton<PlayerData>.Instance.charge;
        lbl_charge_amount.text = Localization.Format("title-desc-3", charge);
        float posx = 0f, posy = -29f;
        vip_cell_container.Reset();
        bool needToFind = true;
        VIPConfig[] configs = Grid.GetVIPConfigs();
        for (int index = 0; index < configs.Length; ++index) {
            VIPConfig config = configs[index];
            bool highlight = false;
            bool indicator_top = false;
            if (charge < config.charge) {
                if (needToFind) {
                    needToFind = false;
                    highlight = true;
                }

                indicator_top = index + 3 >= configs.Length && !highlight;
            }
            VipCell cell = vip_cell_container.GetObject();
            vip_cell_container.MoveNext();
            cell.Initial(config, highlight, indicator_top);
            cell.transform.localPosition = new Vector3(posx, posy, 0f);
            posy -= cell.cell_root.height;
        }

        vip_cell_container.UnifyRest(MyUtils.MoveAway);
        vip_scrollview.panel.ResetAnchors();
        vip_scrollview.panel.UpdateAnchors();
        vip_scrollview.ResetPosition();
    }

    /// <summary>
    /// Tab 0 lists gift recipients and tab 1 lists coupons; any other id does nothing.
    /// </summary>
    void OnSelectTab(int tabID) {
        if (tabID == 0) {
            RefreshFriend();
        } else if (tabID == 1){
            RefreshCoupon();
        }
    }

    /// <summary>
    /// Empties the coupon list first, since both lists use sub_scrollview. Friends come first, then
    /// guild members other than the player, stacked from y = 250 in 93-unit steps; e.g. two friends
    /// and one member sit at 250, 157 and 64.
    /// </summary>
    void RefreshFriend() {
        coupon_cell_container.Reset();
        coupon_cell_container.UnifyRest(null);
        friend_cell_container.Reset();
        float posy = 250f;
        foreach(ServerPlayer player in Singleton<PlayerData>.Instance.friendsInfo.Values) {
            FriendGiftItem comp = friend_cell_container.GetObject();
            friend_cell_container.MoveNext();
            comp.Init(player);
            UIEventListener.Get(comp.gameObject).onClick = OnClickFriend;
            comp.transform.localPosition = new Vector3(0f, posy, 0f);
            posy -= 93f;
            comp.gameObject.SetActive (true);
        }

        if (Singleton<GuildData>.Instance.id > 0) {
            // add guild members
            List<GuildMember> members = Singleton<GuildData>.Instance.playerList;
            // List.Sort reorders GuildData's own playerList in place, so other readers of that
            // list see the new order too.
            members.Sort();
            for (int i = 0; i < members.Count; ++i) {
                if (members[i].id == Singleton<PlayerData>.Instance.id) continue;
                FriendGiftItem comp = friend_cell_container.GetObject();
                friend_cell_container.MoveNext();
                comp.Init(members[i]);
                UIEventListener.Get(comp.gameObject).onClick = OnClickFriend;
                comp.transform.localPosition = new Vector3(0f, posy, 0f);
                posy -= 93f;
                comp.gameObject.SetActive(true);
            }
        }

        

        // The empty-state label shows only when neither friends nor other guild members produced a
        // cell.
        lbl_no_gift_target.gameObject.SetActive(friend_cell_container.UsingCount == 0);
        friend_cell_container.UnifyRest(null);
        sub_scrollview.panel.ResetAnchors();
        sub_scrollview.panel.UpdateAnchors();
        sub_scrollview.ResetPosition();
    }

    /// <summary>
    /// Shows only unexpired package items whose configured type is "coupon", skipping items with no
    /// item property; unlike the recipient list, the empty-state label is always hidden here.
    /// </summary>
    void RefreshCoupon() {
        friend_cell_container.Reset();
        friend_cell_container.UnifyRest(null);
        coupon_cell_container.Reset();
        lbl_no_gift_target.gameObject.SetActive(false);
        float posy = 250f;
        foreach(ItemInfo info in Singleton<PlayerData>.Instance.package) {
            if (info.IsExpire()) continue;
            ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(info.item);
            if (prop == null) continue;
            if (prop.type != (ObscuredString)"coupon") continue;

            CouponItem comp = coupon_cell_container.GetObject();
            coupon_cell_container.MoveNext();
            comp.Init(info);
            UIEventListener.Get(comp.gameObject).onClick = OnClickCoupon;
            comp.transform.localPosition = new Vector3(0f, posy, 0f);
            posy -= 93f;
            comp.gameObject.SetActive(true);
        }
        coupon_cell_container.UnifyRest(null);
        sub_scrollview.ResetPosition();
    }

    /// <summary>
    /// The cell's displayed name becomes the recipient name used in the confirmation alert; the
    /// option panel then closes.
    /// </summary>
    void OnClickFriend(GameObject go) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        FriendGiftItem comp = go.GetComponent<FriendGiftItem>();

        SetGiftTarget(comp.playerId, comp.name_txt.text);

        charge_option.gameObject.SetActive(false);
    }

    void OnClickCoupon(GameObject go) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        CouponItem comp = go.GetComponent<CouponItem>();
        // Captured before UseItem so the success alert shows the difference, e.g. 500 before and
        // 620 after gives "(c)120"; dismissing it leads to the bind-account advice.
        last_crystal = Singleton<PlayerData>.Instance.crystal;
        WebSocketClient.instance.UseItem(comp.item.id, string.Empty, 1, delegate (bool b) {
            if (b) {
                charge_option.gameObject.SetActive(false);
                Alert.Init(Localization.Format("coupon-crystal", string.Format("(c){0}", Singleton<PlayerData>.Instance.crystal - last_crystal)),
                    DoBindAcountAdvice);
                return true;
            } else {
                return false;
            }
        });
    }

    /// <summary>
    /// Adapter for UIEventListener's GameObject-taking signature.
    /// </summary>
    void OnChargeOptionClose(GameObject go) {
        OnChargeOptionClose2();
    }

    /// <summary>
    /// Closing the option panel also resets the recipient and coupon through SetGiftTarget.
    /// </summary>
    void OnChargeOptionClose2() {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        charge_option.transform.gameObject.SetActive(false);
        SetGiftTarget();
    }

    void OnChargeVIPClose() {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        charge_vip.transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the option panel with tab 0 selected and builds the recipient list directly.
    /// </summary>
    void OnOptionClick(GameObject go) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        charge_option.transform.gameObject.SetActive(true);
        tab_group.SetDefaultValue(0);
        OnSelectTab(0);
    }

    /// <summary>
    /// Rebuilt on every opening so highlighted tiers follow the current charge total.
    /// </summary>
    void OnVIPClick(GameObject go) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        charge_vip.transform.gameObject.SetActive(true);
        RefreshVIP();
    }

    /// <summary>
    /// With no arguments it clears recipient and coupon and restores the default caption. With an
    /// id it shows the "gift-to" caption, formatted with a line break, and the name. Either way
    /// Show reruns, so product cells and banner follow the new target.
    /// </summary>
    void SetGiftTarget(int playerId = 0, string name = "") {
        coupon = null;
        gift_target = playerId;
        gift_target_name = name;

        if (gift_target == 0) {
            gift_txt.text = Localization.Get("gift-others");
            gift_to_txt.text = string.Empty;
            gift_target_name = string.Empty;
        } else {
            gift_txt.text = Localization.Format("gift-to", '\n');
            gift_to_txt.text = name;
        }
        this.Show();
    }

    /// <summary>
    /// Selects a coupon instead of a recipient and shows its name and description; null restores
    /// the default caption.
    /// </summary>
    void SetCoupon(ItemInfo item, string name, string desc) {
        gift_target = 0;
        gift_target_name = string.Empty;
        coupon = item;
        if (item == null) {
            gift_txt.text = Localization.Get("gift-others");
            gift_to_txt.text = string.Empty;
            gift_target_name = string.Empty;
        } else {
            gift_txt.text = name + '\n';
            gift_to_txt.text = desc;
        }
        this.Show();
    }

    /// <summary>
    /// A gift asks for confirmation, fetches the recipient with PlayerInfo and purchases only if
    /// that succeeds, with payload "recipient_buyer" such as "42_7"; cancelling clears the target.
    /// A coupon purchase sends "buyer$couponId" such as "7$15", and a plain purchase sends id_str.
    /// </summary>
    void OnChargeClick(ChargeItem chargeItem) {
        if (gift_target > 0) {
            Alert.Init(Localization.Format("gift-confirm", gift_target_name), delegate {
                WebSocketClient.instance.PlayerInfo(gift_target, delegate (bool b) {
                    if (b) {
                        ShopTabPage.Purchase(string.Format("{0}_{1}", gift_target, Singleton<PlayerData>.Instance.id), chargeItem.product);
                        return true;
                    } else {
                        return false;
                    }
                });
            }, delegate {
                SetGiftTarget();
            });
        } else if (coupon != null) {
            ShopTabPage.Purchase(string.Format("{0}${1}", Singleton<PlayerData>.Instance.id, coupon.id), chargeItem.product);
        }else {
            ShopTabPage.Purchase(Singleton<PlayerData>.Instance.id_str, chargeItem.product);
        }
    }

    /// <summary>
    /// Refreshes the grid first; a message carrying charge_sender stops there with no alert.
    /// Missing keys count as 0.
    /// </summary>
    void OnCharge(IDictionary<string, object> data) {
        this.Show();

        if (data.ContainsKey("charge_sender")) return;

        int addCharge = 0;
        if (data.ContainsKey("charge")) addCharge = Convert.ToInt32(data["charge"]);
        string chargeResult = Localization.Get("purchase-success");

        int crystal = 0;
        int stoneCrystal = 0;
        if (data.ContainsKey("add_crystal")) crystal = Convert.ToInt32(data["add_crystal"]);
        if (data.ContainsKey("crystal_stone")) stoneCrystal = Convert.ToInt32(data["crystal_stone"]);

        // add_crystal includes the paid amount: charge 100 with add_crystal 130 shows a gain of
        // 100 plus 30 free, and there is no free line when add_crystal does not exceed charge.
        if (crystal > 0) {
            int freeCrystal = crystal - addCharge;
            chargeResult += string.Format("\n{0}(c){1}", Localization.Get("title-gain"), addCharge);

            if (freeCrystal > 0) {
                chargeResult += string.Format("\n{0}", Localization.Format("shop-free-gold", string.Format("(c){0}", freeCrystal)));
            }
        }

        if (stoneCrystal > 0) {
            chargeResult += '\n';
            chargeResult += Localization.Format("stone-crystal", string.Format("(c){0}", stoneCrystal));
        }

        if (data.ContainsKey("red_packet")) {
            chargeResult += '\n';
            int redPacket = Convert.ToInt32(data["red_packet"]);
            chargeResult += Localization.Format("shop-crystal-packet", redPacket);
        }

        // For the new-player pack the alert has no callback; the follow-up waits for the reward
        // window's close notification, through a handler that removes itself after one call.
        // Self-purchases with a positive charge go on to coupons, everything else to the
        // bind-account advice.
        if (newPlayerPack) {
            // show and register coupon
            Alert.Init(chargeResult);
            if (addCharge > 0 && gift_target == 0) {
                
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
            } else {
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
            }
            
            newPlayerPack = false;
        } else {
            if (addCharge > 0 && gift_target == 0) {
                Alert.Init(chargeResult, TryUseCoupon);
            } else {
                Alert.Init(chargeResult, DoBindAcountAdvice);
            }
            
        }
        
        // Resets recipient and coupon after every charge, which reruns Show, and refreshes the VIP
        // label because the charge may have raised the level.
        SetGiftTarget();
        coupon = null;
        gift_txt.text = Localization.Get("gift-others");
        gift_to_txt.text = string.Empty;
        vip_lab.text = string.Format("VIP {0}", Singleton<PlayerData>.Instance.vipLv);
    }

    /// <summary>
    /// One-shot: the listener removes itself, so it fires for only the first reward window closed
    /// after the charge.
    /// </summary>
    void OnCloseRewardHandler(Notification no) {
        TryUseCoupon();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardHandler);
    }

    void OnCloseRewardNoCoupon(Notification no) {
        DoBindAcountAdvice();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseRewardNoCoupon);
    }

    /// <summary>
    /// Counts package items of type "coupon" without the expiry check RefreshCoupon applies; if any
    /// exist it opens the option panel on the coupon list, otherwise it falls through to the
    /// bind-account advice.
    /// </summary>
    void TryUseCoupon() {
        List<ItemInfo> coupons = Singleton<PlayerData>.Instance.package.FindAll(delegate (ItemInfo m) {
            return m.type == "coupon";
        });
        if (coupons.Count > 0) {
            charge_option.gameObject.SetActive(true);
            tab_group.SetDefaultValue(0);
            OnSelectTab(1);
        } else {
            DoBindAcountAdvice();
        }
    }

    /// <summary>
    /// Only for unbound accounts not using third-party sign-on, and at most once per instance;
    /// confirming opens StatusWin on its tab 3.
    /// </summary>
    void DoBindAcountAdvice() {
        if (!AccountData.IsBinded && !hintBindAccount && !BuildSettings.instance.IsThirdPartySignOn) {
            Alert.Init(Localization.Get("bind-account-advise"), delegate {
                GameObject go = MyPage.RootPopUp("StatusWin");
                PlayerInfoWin win = go.GetComponent<PlayerInfoWin>();
                if (win != null) {
                    // show bind account page
                    win.SetInitTab(3);
                }
            });
            hintBindAccount = true;
        }
    }
}
