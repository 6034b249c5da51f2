/*
 * Runs the inventory screen. It lays out a five-column grid of item cells, keeps one selected
 * item, shows that item's details and action buttons, and sends use, sell, decompose and upgrade
 * actions to the server. RefreshScrollview is the single rebuild path: tab changes, handbook
 * toggles, notifications and every successful server callback end in it, and it tries to reselect
 * the previous item by id. selectItem, crtTab and index_dic are the shared state behind it.
 * OnEnter resets the selection and tab and registers three notification listeners, and OnDisable
 * removes the same three.
 */
using System.Collections.Generic;
using UnityEngine;

public class PackagePage : MonoBehaviour {
    public SelectIcon icon_cell;
    /// <summary>
    /// Pool of grid cells cloned from icon_cell. Each rebuild calls Reset, then GetObject plus
    /// MoveNext once per cell, then UnifyRest after the last cell.
    /// </summary>
    ListContainer<SelectIcon> cell_container;

    public IconBase info_icon;
    public UIScrollView scrollview;
    public UILabel lbl_describtion;
    public UIButton btn_use;
    public UILabel lbl_use;
    public UIButton btn_sale;
    public UILabel lbl_sell;
    public UIButton btn_back;
    public UILabel lbl_capacity;
    public UIWidget drag;
    public UIButton btn_decompose;
    public UILabel lbl_decompose;
    public UIButton btn_upgrade;

    public UIButton btn_book;
    public UILabel lbl_book;

    public LeaderboardTabGroup tab_group;
    public UISprite spr_selected;

    public UISprite spr_icon_bg;
    public UIWidget right_bg;

    IconBase crtIcon;

    public PackageSelectHero hero_view;
    public ChestCrasherWin chest_view;
    public ChatPaintWin chat_paint_view;
    public EquipmentUpgradeWin equip_upgrade_view;

    public EquipmentDecomposeWin equip_decompose_view;

    public PackageDecompose equip_decompose_list;

    /// <summary>
    /// Maps each filled cell to the item it shows, so OnSelectItem can find the item from a clicked
    /// GameObject. It is cleared on every rebuild, and empty padding cells never get an entry, so
    /// clicks on them do nothing.
    /// </summary>
    Dictionary<IconBase, ItemInfo> index_dic = new Dictionary<IconBase, ItemInfo>();

    private void Awake() {
        cell_container = new ListContainer<SelectIcon>(icon_cell, true);

        btn_use.onClick.Add(new EventDelegate(OnClickUse));
        btn_sale.onClick.Add(new EventDelegate(OnClickSale));
        btn_decompose.onClick.Add(new EventDelegate(OnClickDecompose));
        btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
        btn_back.onClick.Add(new EventDelegate(OnClickBack));

        btn_book.onClick.Add(new EventDelegate(OnClickBook));

        hero_view.callback = SelectHeroCallback;

        // Localization.onLocalize is a static event, so this subscription outlives the page unless
        // OnDestroy removes it.
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy() {
        Localization.onLocalize -= OnLocalize;
    }

    /// <summary>
    /// Redraws the texts of the current selection in the new language; while the page is hidden
    /// nothing is redrawn.
    /// </summary>
    void OnLocalize() {
        if (gameObject.activeInHierarchy) {
            RefreshInfo(selectItem);
        }
    }

    /// <summary>
    /// OTHER and TRIAL take 3 and 4 by implicit increment. The values double as tab indices for
    /// tab_group. NOT_INIT matches no tab, so the next OnSelectTab cannot take its same-tab early
    /// return.
    /// </summary>
    public enum TabType {
        NOT_INIT = -1,
        ALL = 0,
        EQUIP = 1,
        CHIP = 2,
        OTHER,
        TRIAL
    }

    /// <summary>
    /// When true, the grid shows the handbook catalogue instead of owned items. OnClickBook toggles
    /// it and any tab change clears it.
    /// </summary>
    bool showBook;

    void OnEnter() {
        selectItem = null;
        spr_selected.gameObject.SetActive(false);
        // The selection frame is parked under the scroll view so it does not stay attached to a
        // pooled cell that gets reused.
        spr_selected.transform.SetParent(scrollview.transform);

        crtTab = TabType.NOT_INIT;
        tab_group.SetCallback(OnSelectTab);
        tab_group.SetDefaultValue(0);
        // crtTab is forced back to NOT_INIT right before OnSelectTab, whatever SetDefaultValue
        // did, so the first tab is always built.
        crtTab = TabType.NOT_INIT;
        OnSelectTab((int)TabType.ALL);

        hero_view.SetEnable(false, string.Empty, PackageSelectHero.Mode.HeroTop);
        chest_view.gameObject.SetActive(false);
        chat_paint_view.gameObject.SetActive(false);

        // The scroll position is reset 0.1 seconds later instead of at once, after the grid built
        // above has been laid out.
        Invoke("InitialScroll", 0.1f);

        lbl_decompose.text = string.Format("{0}", Localization.Get("decompose"));

        NotificationCenter.Instance.AddListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
        NotificationCenter.Instance.AddListener(NotificationID.REDPACKAGE_UPDATE, OnRefreshPackage);
        NotificationCenter.Instance.AddListener(NotificationID.GET_ITEM_IN_SUBVIEW, OnRefreshPackage);
    }

    void OnDisable() {
        // A decompose selection still open when the page hides is cancelled, so it does not carry
        // over to the next visit.
        if (equip_decompose_list.gameObject.activeSelf) {
            equip_decompose_list.OnClickCancel();
        }
        NotificationCenter.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
        NotificationCenter.Instance.RemoveListener(NotificationID.REDPACKAGE_UPDATE, OnRefreshPackage);
        NotificationCenter.Instance.RemoveListener(NotificationID.GET_ITEM_IN_SUBVIEW, OnRefreshPackage);
    }

    void OnRefreshPackage(Notification no) {
        RefreshScrollview(crtTab);
    }

    void InitialScroll() {
        scrollview.ResetPosition();
    }

    ItemInfo selectItem;

    /// <summary>
    /// Fills the right-hand detail panel. A null argument hides the panel and returns early without
    /// clearing selectItem. Any other argument becomes the new selectItem.
    /// </summary>
    void RefreshInfo(ItemInfo info) {
        if (info == null) {
            info_icon.gameObject.SetActive(false);
            info_icon.lbl_name.text = string.Empty;
            btn_use.gameObject.SetActive(false);
            btn_sale.gameObject.SetActive(false);
            lbl_describtion.text = string.Empty;
            spr_icon_bg.gameObject.SetActive(false);
            btn_decompose.gameObject.SetActive(false);
            btn_upgrade.gameObject.SetActive(false);
            return;
        }
        spr_icon_bg.gameObject.SetActive(true);

        selectItem = info;

        info_icon.gameObject.SetActive(true);
        var property = ItemConfig.Instance.GetItemProperty(info.item);
        // property.useable is the quantity one use consumes. With useable 3 and num 2, the button
        // shows "2/3", is visible, and is disabled because 2 < 3.
        btn_use.gameObject.SetActive(property.useable != 0);
        btn_use.isEnabled = info.num >= property.useable;
        lbl_use.gameObject.SetActive(btn_use.gameObject.activeSelf);
        if (property.useable > 1) {
            var n = Mathf.Min(info.num, property.useable);
            lbl_use.text = string.Format("{0}/{1}\n{2}", n, property.useable, Localization.Get("use"));
        } else {
            lbl_use.text = Localization.Get("use");
        }
        // The button sprite grows to the label height plus 24. Its centre is placed so that its
        // bottom edge sits 47 units above -right_bg.height/2. For a 40-high label the sprite is 64
        // high and the centre is at 47 + 32 - right_bg.height/2.
        var _sp = btn_use.GetComponent<UISprite>();
        _sp.height = lbl_use.height + 24;
        btn_use.transform.localPosition = new Vector3(0, 47 + (lbl_use.height + 24) * 0.5f - right_bg.height * 0.5f, 0);

        // Equipment never shows a sell button here, even when it has a sale price. For other
        // items, when the use button is also visible it moves up by 100 and the sell button takes
        // the lower slot.
        if (property.sale > 0) {
            if (property.type.Equals("equipment")) {
                btn_sale.gameObject.SetActive(false);
            } else {
                var price = property.sale;
                lbl_sell.text = string.Format("(g){0}\n{1}", price, Localization.Get("glyphs-sell"));
                btn_sale.gameObject.SetActive(true); ;
                if (btn_use.gameObject.activeSelf) {
                    btn_use.transform.localPosition = new Vector3(0, 147 + (lbl_use.height + 24) * 0.5f - right_bg.height * 0.5f, 0);
                    btn_sale.transform.localPosition = new Vector3(0, 47 + (lbl_use.height + 24) * 0.5f - right_bg.height * 0.5f, 0);
                } else {
                    btn_sale.transform.localPosition = new Vector3(0, 47 + (lbl_use.height + 24) * 0.5f - right_bg.height * 0.5f, 0);
                }
            }
        } else {
            btn_sale.gameObject.SetActive(false);
        }

        // Decompose needs an owned equipment instance with an id; catalogue entries built in
        // RefreshScrollview never set one. Upgrade is offered only below level 5.
        if (property.type.Equals("equipment") && string.IsNullOrEmpty(info.id) == false) {
            btn_decompose.gameObject.SetActive(true);
            if (selectItem.level < 5) {
                btn_upgrade.gameObject.SetActive(true);
                // With upgrade visible, decompose mirrors upgrade's x. Otherwise it takes the sell
                // button's x.
                btn_decompose.transform.localPosition = new Vector3(-btn_upgrade.transform.localPosition.x, btn_decompose.transform.localPosition.y, btn_decompose.transform.localPosition.z);
            } else {
                btn_upgrade.gameObject.SetActive(false);
                btn_decompose.transform.localPosition = new Vector3(btn_sale.transform.localPosition.x, btn_decompose.transform.localPosition.y, btn_decompose.transform.localPosition.z);
            }
        } else {
            btn_decompose.gameObject.SetActive(false);
            btn_upgrade.gameObject.SetActive(false);
        }

        info_icon.SetItemInfo(info);

        if (property.type.Equals("coupon")) {
            lbl_describtion.text = property.GetDescribtion(false);
            info_icon.lbl_name.text = string.Format("{1}{0}", Localization.Get(property.name), Localization.Format("lv-display", property.level));
        } else if (property.type.Equals("equipment")) {
            var tip = property.GetDescribtion(false);
            var config = EquipmentConfig.Instance.GetConfig(info.item);
            if (config != null) {
                lbl_describtion.text = string.Format("[5EB4A9]{1}[-]\n\n[72C5FC]{0}[-]", tip, config.GetEffectDesc(info.level));
            }
            // quality_colors is indexed by level - 1, so level 1 uses index 0; a level of 0 would
            // fall outside the array.
            info_icon.lbl_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[info.level - 1], Localization.Get(property.name), MyUtils.GetQualityDisplay(info.level));
        } else if (property.type.Equals("redpacket")){
            // The redpacket description is a format string that receives the total bonus,
            // GetBonusNum(0) * red_total. Once a code exists it also appends the claimed count:
            // red_total 10 and red_num 4 give "6/10". The names in red_players follow, one per
            // line.
            lbl_describtion.text = string.Format("[72C5FC]{0}[-]", string.Format(property.GetDescribtion(false), info.GetBonusNum(0) * info.red_total));
            if (string.IsNullOrEmpty(info.code) == false) {
                lbl_describtion.text += string.Format("\n{0} {1}/{2}", Localization.Get("has-get"), info.red_total - info.red_num, info.red_total);
            }
            if (info.red_players != null) {
                foreach (var name in info.red_players.Values) {
                    lbl_describtion.text += "\n" + name;
                }
            }
        } else {
            lbl_describtion.text = string.Format("[72C5FC]{0}[-]", property.GetDescribtion(false));
        }

        // Remaining time is expiry minus server time, appended under whatever description the type
        // branch wrote.
        if (info.expire > 0) {
            var expire_time = DataParser.ParseDateTime(info.expire);
            var left = expire_time - ServerData.instance.Now;
            lbl_describtion.text += string.Format("\n[A0C12B]{0}[-]", Localization.Format("coupon-expire", DataParser.GetLeftTime(left)));
        }
    }
    TabType crtTab;
    /// <summary>
    /// Rebuilds the whole grid for the given tab and reselects the previous item by id. It falls
    /// back to the first shown cell, and hides the panel when nothing is shown.
    /// </summary>
    void RefreshScrollview(TabType tab) {
        var last_selected_id = default(string);
        if (selectItem != null) {
            last_selected_id = selectItem.id;
        }

        // The selection is cleared first so the frame is not left on a pooled cell while the cells
        // are refilled.
        SetSelectIcon(null);
        IconBase scroll_to_item = null;

        RefreshInfo(null);
        cell_container.Reset();
        index_dic.Clear();

        lbl_capacity.text = string.Format("{0}/{1}", PlayerData.instance.packageCount, PlayerData.instance.packageSize);

        // Rows are 120 units apart and five cells wide, starting half of (screen height - 221)
        // above centre. On a 1334-unit screen the top row is at 556.5. _x runs 0, 120 … 480; after
        // the fifth cell 600 / 120 = 5 wraps it to a new row 120 lower.
        var scroll_margin = 221f;
        var icon_height = 120f;
        var screen_height = UIRoot.list[0].pixelSizeAdjustment * GameCamera.instance.uiCamera.pixelHeight;
        var start_pos_x = 0f;
        var start_pos_y = (screen_height - scroll_margin) * 0.5f;

        var _pkg = PlayerData.instance.package;
        // Sorts the player's package list in place, so the grid order follows that list's sort
        // order.
        _pkg.Sort();

        var count = 0;
        float _x = start_pos_x;
        float _y = start_pos_y;

        var counter = 0;
        ItemInfo first_item = null;
        IconBase first_icon = null;
        var has_selected_item = false;

        btn_book.gameObject.SetActive(tab == TabType.EQUIP);

        // Handbook mode creates one catalogue entry for each equipment config at each level from 1
        // to 5, so every equipment fills five cells. These entries are never matched against the
        // previous id; the first one is either selected or used as the fallback.
        if (showBook) {
            foreach (var item in ItemConfig.Instance.GetEnumerator()) {
                for (int i = 0; i < 5; ++i) {
                    if (item.Value.type.Equals("equipment") == false) {
                        continue;
                    }
                    var info = new ItemInfo();
                    info.item = item.Key;
                    info.num = 1;
                    info.level = i + 1;

                    var cell = cell_container.GetObject();
                    cell_container.MoveNext();
                    cell.SetItemInfo(info);
                    cell.isSelect = false;
                    UIEventListener.Get(cell.gameObject).onClick = OnSelectItem;
                    index_dic[cell] = info;
                    cell.transform.localPosition = new Vector3(_x, _y, 0);
                    _x += icon_height;
                    if (_x / icon_height >= 5) {
                        _y -= icon_height;
                        _x = start_pos_x;
                    }

                    if (counter == 0) {
                        if (string.IsNullOrEmpty(last_selected_id)) {
                            scroll_to_item = cell;
                            RefreshInfo(info);
                            last_selected_id = info.id;
                            has_selected_item = true;
                        } else {
                            first_item = info;
                            first_icon = cell;
                        }
                    }
                    counter++;
                }
            }
        } else {
            // Equipped, expired or unconfigured items are skipped. EQUIP keeps only "equipment",
            // TRIAL only "trial", OTHER drops "equipment" and "herochip", and ALL keeps everything
            // else.
            if (tab == TabType.ALL || tab == TabType.TRIAL || tab == TabType.EQUIP || tab == TabType.OTHER) {
                // count is the loop index here, so it ends at _pkg.Count whether or not entries
                // were skipped. The chip loop below keeps adding to it.
                for (count = 0; count < _pkg.Count; count++) {
                    var item = _pkg[count];
                    if (item.equipped != 0) {
                        continue;
                    }
                    
                    if (item.IsExpire()) {
                        continue;
                    }

                    var property = ItemConfig.Instance.GetItemProperty(item.item);
                    if (property == null) {
                        continue;
                    }

                    if (tab == TabType.EQUIP && property.type != "equipment") {
                        continue;
                    }

                    if (tab == TabType.TRIAL && property.type != "trial") {
                        continue;
                    }

                    if (tab == TabType.OTHER && (property.type == "equipment" || property.type == "herochip")) {
                        continue;
                    }

                    var cell = cell_container.GetObject();
                    cell_container.MoveNext();
                    cell.SetItemInfo(item);
                    cell.isSelect = false;
                    UIEventListener.Get(cell.gameObject).onClick = OnSelectItem;
                    index_dic[cell] = item;
                    cell.transform.localPosition = new Vector3(_x, _y, 0);
                    _x += icon_height;
                    if (_x / icon_height >= 5) {
                        _y -= icon_height;
                        _x = start_pos_x;
                    }

                    // The first shown cell is selected straight away when there is no previous id.
                    // Otherwise it is kept as the fallback, and later cells are compared with the
                    // previous id.
                    if (counter == 0) {
                        if (string.IsNullOrEmpty(last_selected_id)) {
                            scroll_to_item = cell;
                            RefreshInfo(item);
                            last_selected_id = item.id;
                            has_selected_item = true;
                        } else {
                            first_item = item;
                            first_icon = cell;
                        }
                    } else {
                        // last_selected_id can be null here: an item without an id that is
                        // selected first leaves it unset. It is checked before the comparison, as
                        // in the chip loop below.
                        if (last_selected_id != null && last_selected_id.Equals(item.id)) {
                            scroll_to_item = cell;
                            RefreshInfo(item);
                            has_selected_item = true;
                        }
                    }
                    counter++;
                }
            }
            // Hero chips are not package items: each hero holding chips gets a new ItemInfo whose
            // item is the hero key and whose num is the chip count, and its id is not set.
            if (tab == TabType.ALL || tab == TabType.CHIP) {
                foreach (var item in PlayerData.instance.heroList) {
                    if (item.Value.chip <= 0) {
                        continue;
                    } else {
                        var info = new ItemInfo();
                        info.item = item.Key;
                        info.num = item.Value.chip;
                        var cell = cell_container.GetObject();
                        cell_container.MoveNext();
                        cell.SetItemInfo(info);
                        cell.isSelect = false;
                        UIEventListener.Get(cell.gameObject).onClick = OnSelectItem;
                        index_dic[cell] = info;
                        cell.transform.localPosition = new Vector3(_x, _y, 0);
                        _x += icon_height;
                        if (_x / icon_height >= 5) {
                            _y -= icon_height;
                            _x = start_pos_x;
                        }

                        if (counter == 0) {
                            if (string.IsNullOrEmpty(last_selected_id)) {
                                scroll_to_item = cell;
                                RefreshInfo(info);
                                last_selected_id = info.id;
                                has_selected_item = true;
                            } else {
                                first_item = info;
                                first_icon = cell;
                            }
                        } else {
                            if (last_selected_id != null && last_selected_id.Equals(info.id)) {
                                scroll_to_item = cell;
                                RefreshInfo(info);
                                has_selected_item = true;
                            }
                        }
                        counter++;
                        count++;
                    }
                }
            }
        }

        // If the previous id matched nothing, the first shown cell is selected. An empty grid
        // leaves first_item null, which hides the detail panel.
        if (!has_selected_item) {
            scroll_to_item = first_icon;
            RefreshInfo(first_item);
        }

        // The grid is padded to at least the number of rows that fit on screen, and otherwise up
        // to a multiple of five. On a 1334-unit screen floor(1113 / 120) = 9 rows gives 45 cells;
        // a count of 47 becomes ceil(9.4) * 5 = 50, so three empty cells are added.
        var num = Mathf.FloorToInt((screen_height - scroll_margin) / icon_height) * 5;
        if (count > num) {
            num = Mathf.CeilToInt(count / 5.0f) * 5;
        }

        for (; count < num; count++) {
            var bg = cell_container.GetObject();
            cell_container.MoveNext();
            bg.SetEmpty();
            bg.isSelect = false;
            bg.transform.localPosition = new Vector3(_x, _y, 0);
            _x += icon_height;
            if (_x / icon_height >= 5) {
                _y -= icon_height;
                _x = start_pos_x;
            }
        }

        // After a final wrap _y sits one row below the last row. With 50 cells _y = start - 1200,
        // so the drag area is 1200 - 120 = 1080 high.
        drag.height = Mathf.RoundToInt(start_pos_y - _y - icon_height);
        drag.transform.localPosition = new Vector3(start_pos_x, start_pos_y, 0);

        // Called once, after the last MoveNext of this pass.
        cell_container.UnifyRest();

        if (scroll_to_item != null) {
            // The frame is attached only now, when the chosen cell has its final position.
            SetSelectIcon(scroll_to_item.transform);
        }
        // Anchors are recomputed before the reset so the scroll bounds match the new drag height.
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
    }

    void ShareRedpacket(ItemInfo redpackInfo) {
        // The red packet code is wrapped in stars in both messages. The text for other players
        // goes to the clipboard first, and the alert's confirm action shares that same text.
        var content_self = Localization.Get("redpacket-desc") + "\n" + string.Format("★{0}★", selectItem.code);
        HUD.instance.red_package_self = content_self;
        var num = redpackInfo.GetBonusNum(0) * redpackInfo.red_total;
        var copyMsg = string.Format("{0}\n{1}", Localization.Format("redpacket-desc-copy", num, PlayerData.instance.nickname), string.Format("★{0}★", selectItem.code));
        MobileNative.SetClipboard(copyMsg);
        Alert.Init(string.Format("{0}\n{1}", content_self, Localization.Get("redpacket-share")), ()=>{ MobileNative.ShareMessage(copyMsg); });
    }

    void OnClickUse() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Items are routed by config number first, then by type. Both hero modes return the chosen
        // hero through SelectHeroCallback.
        if (selectItem.item == 6) {
            var info = ItemConfig.Instance.GetItemProperty(selectItem.item);
            hero_view.SetEnable(true, Localization.Get(info.name), PackageSelectHero.Mode.HeroTop);
        } else if (selectItem.item == 30) {
            var own_all = true;
            // The exchange is refused only when the player owns every hero entity in
            // Grid.enetityDic; the first hero not owned ends the check.
            foreach (var e in Grid.enetityDic) {
                if (e.Value.IsHero() == false) {
                    continue;
                }
                if (PlayerData.instance.HasHero(e.Key) == false) {
                    own_all = false;
                    break;
                }
            }
            if (own_all) {
                Alert.Init(Localization.Get("own-hero-all"), null);
            } else {
                var info = ItemConfig.Instance.GetItemProperty(selectItem.item);
                hero_view.SetEnable(true, Localization.Get(info.name), PackageSelectHero.Mode.HeroExchange);
            }
        } else if (selectItem.item == 12) {
            chest_view.Show(ChestCrasherWin.ChestOperation.ChestCrash);
        } else if (selectItem.item == 52) {
            chest_view.Show(ChestCrasherWin.ChestOperation.ChestKey);
        } else if (selectItem.type == "redpacket") {
            // A red packet without a code has not been sent yet. Sending needs a guild, and on
            // success the page switches to ClanPage. A red packet with a code is shared again.
            if (string.IsNullOrEmpty(selectItem.code)) {
                if (PlayerData.instance.guildId <= 0) {
                    var _lv =(int)Grid.GetGameConfig("guild_limit_level");
                    Alert.Init(Localization.Format("clan-redpacket-limit", _lv), null);
                } else {
                    WebSocketClient.instance.RedPacket(selectItem.id, (b) => {
                        if (b) {
                            MyPage.RootSwitchBack();
                            MyPage.RootSwitchTo("ClanPage");
                        }
                        return b;
                    });
                }
            } else {
                ShareRedpacket(selectItem);
            }
        } else if (selectItem.type == "chatpaint") {
            chat_paint_view.gameObject.SetActive(true);
        } else if (selectItem.type == "treasuremap") {
            // The map is refused when chestNum equals chestNumLimit exactly.
            if(PlayerData.instance.chestNum == PlayerData.instance.chestNumLimit) {
                Alert.Init(Localization.Get("chest-full"), null);
            } else {
                WebSocketClient.instance.UseItem(selectItem.id, string.Empty, 1, (b) => {
                    if (b) {
                        RefreshScrollview(crtTab);
                    }
                    return b;
                }); 
            }
        } else if (selectItem.type == "rename") {
            PurchaseWin.Init2(100010, Localization.Get("change-name"), "(rename)", 1, null, () => { RefreshScrollview(crtTab); });
        } else {
           // Each server callback returns its success flag unchanged, and only a success rebuilds
           // the grid.
           WebSocketClient.instance.UseItem(selectItem.id, string.Empty, 1, (b) => {
                if (b) {
                    RefreshScrollview(crtTab);
                }
                return b;
            });
        }
    }

    /// <summary>
    /// Reacts only to a VIEW_BRING_TO_FRONT notification whose first info equals this GameObject's
    /// name, and then stops USE_ITEM_IN_SUBVIEW refreshes.
    /// </summary>
    void OnBringToFront(Notification no) {
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT) {
            return;
        }
        var msg = (string)no.GetInfo(0);
        if (msg != gameObject.name) {
            return;
        }
        NotificationCenter.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnRefreshSelectItem);
    }

    /// <summary>
    /// Without a selected item the notification is ignored and the grid is not rebuilt.
    /// </summary>
    void OnRefreshSelectItem(Notification no) {
        if (no.id != NotificationID.USE_ITEM_IN_SUBVIEW) {
            return;
        }
        if (selectItem == null) {
            return;
        }
        RefreshScrollview(crtTab);
    }

    void OnClickSale() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PlayerData.instance.CheckSafetyCode(() => {
            var info = ItemConfig.Instance.GetItemProperty(selectItem.item);
            // Equipment price scales with level: sale 50 at level 3 shows 150.
            var price = info.type.Equals("equipment") ? info.sale * selectItem.level : info.sale;
            Alert.Init(Localization.Format("confirm-sale", string.Format("(g){0}", price)), () => {
                WebSocketClient.instance.SaleItem(selectItem.id, 1, (b) => {
                    if (b) {
                        // selectItem is cleared before the rebuild, so no previous id is kept and
                        // the first shown cell becomes the selection.
                        selectItem = null;
                        RefreshScrollview(crtTab);
                    }
                    return b;
                });
            });
        });
    }

    void OnClickDecompose() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PlayerData.instance.CheckSafetyCode(() => {
            // The tab switch has to come first. OnSelectTab cancels an open decompose list, and
            // the rebuild moves spr_selected onto the reselected cell, whose SelectIcon is read as
            // its parent below.
            if (crtTab != TabType.EQUIP) {
                tab_group.SetDefaultValue((int)TabType.EQUIP);
                OnSelectTab((int)TabType.EQUIP);
            }
            equip_decompose_list.Show();
            equip_decompose_list.AddItem(selectItem, spr_selected.transform.parent.GetComponent<SelectIcon>());
        });
    }

    void OnClickUpgrade() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        equip_upgrade_view.gameObject.SetActive(true);
        equip_upgrade_view.Initial(selectItem);
    }

    void SelectHeroCallback(int heroId) {
        // The chosen hero id is sent to the server as the string argument of UseItem.
        WebSocketClient.instance.UseItem(selectItem.id, heroId.ToString(), 1, (b) => {
            if (b) {
                RefreshScrollview(crtTab);
            }
            return b;
        });
    }

    void OnClickBack() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }

    void OnClickBook() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Turning the handbook on closes the decompose list. The rebuild keeps crtTab, and
        // OnSelectTab's early return is skipped while showBook is true, so choosing any tab, even
        // the current one, leaves the handbook.
        showBook = !showBook;
        lbl_book.text = Localization.Get(showBook ? "btn-close" : "open") + "\n" + Localization.Get("handbook");
        if (showBook) {
            equip_decompose_list.Hide();
        }
        RefreshScrollview(crtTab);
    }

    void OnSelectItem(GameObject go) {
        var icon = go.GetComponent<SelectIcon>();
        if (index_dic.ContainsKey(icon)) {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            var info = index_dic[icon];
            // While the decompose list is open, clicks add items to it instead of changing the
            // selection.
            if (equip_decompose_list.gameObject.activeSelf) {
                equip_decompose_list.AddItem(info, icon);
            } else {
                SetSelectIcon(go.transform);
                RefreshInfo(info);
            }
        }
    }

    void OnSelectTab(int tabID) {
        var tab = (TabType)tabID;
        MyTracking.instance.EventUI("ClickTab", tabID, new List<object> { "type", tab.ToString() });
        // A click on the current tab does nothing unless the handbook is showing. crtTab is
        // updated only after the rebuild, which works from the argument.
        if (crtTab == tab && !showBook) {
            return;
        }
        showBook = false;
        lbl_book.text = Localization.Get("open") + "\n" + Localization.Get("handbook");
        if (equip_decompose_list.gameObject.activeSelf) {
            equip_decompose_list.OnClickCancel();
        }
        RefreshScrollview(tab);
        crtTab = tab;
    }

    /// <summary>
    /// A null parent parks the frame under the page and hides it. Otherwise the frame moves onto
    /// the cell at (-12, 12), and OnClickDecompose relies on that cell being the frame's parent.
    /// </summary>
    void SetSelectIcon(Transform p) {
        if (p == null) {
            spr_selected.transform.SetParent(transform);
            spr_selected.gameObject.SetActive(false);
        } else {
            spr_selected.transform.SetParent(p);
            spr_selected.transform.localPosition = new Vector3(-12, 12, 0);
            spr_selected.gameObject.SetActive(true);
        }
    }
}
