/*
 * Shows a confirmation popup for spending gold, crystal or chips on a product, then sends the
 * matching request. Callers use Init, which looks the product up in Grid and picks a currency and
 * price, or Init2, which takes those values directly. Both go through PopUp, which opens the root
 * popup and calls SetInfo to fill the labels, store product-specific parameters and show the name
 * input where needed. The OK button runs Purchase, which checks the player's balance for the
 * chosen currency and then dispatches on productId to a WebSocketClient request. On success most
 * handlers close the window and run onPurchaseComplete; onGotoCharge runs only inside the
 * callbacks given to the gold and crystal shortfall alerts.
 */
using UnityEngine;

public class PurchaseWin : MonoBehaviour
{
    /// <summary>
    /// Has the same value as ProductList.REPAIR_HALO.
    /// </summary>
    public static class WinContentType { public const int REPAIR_HALO_DUR = ProductList.REPAIR_HALO; }
    public UILabel title_txt;
    public UILabel info_txt;
    public UIInput input_txt;
    public UIButton random_btn;
    public UIButton btn_ok;
    public UIButton btn_close;
    public UIToggle toggle_general;
    public UILabel txt_general;
    public UILabel chip_txt;

    /// <summary>
    /// Both SetInfo and Purchase branch on this id, so it must be set through SetInfo before OK is
    /// pressed.
    /// </summary>
    public int productId;
    private string productName;
    private string pricetype;
    /// <summary>
    /// The price in units of pricetype. For UNLOCK_HERO_CHIP the label shows this value scaled by a
    /// config rate, but the request sends it unscaled.
    /// </summary>
    private int priceInt;
    /// <summary>
    /// Chips the player owns for heroId. This is assigned only in SetInfo's HERO_COMPOUND and
    /// HERO_UPGRADE branch.
    /// </summary>
    private int ownInt;
    private int heroId;
    private int generalChip;
    private int haloID;
    private int haloRepairValue;
    private int exploreId;
    /// <summary>
    /// The crystal needed to cover the chips still missing after general chips. SetChipInfo
    /// recomputes it, and Purchase compares it with the player's crystal.
    /// </summary>
    private int chip_crystal;
    private string equipPos;
    private int productNum;

    /// <summary>
    /// Filled only for FORMATION_RENAME, from the object[] param: index 0 is the int sent with the
    /// rename, and index 1 is the string that prefills the input.
    /// </summary>
    private int iParam;
    private string sParam;

    /// <summary>
    /// Each PopUp call overwrites both callbacks, so one opening's callbacks never carry over to
    /// the next.
    /// </summary>
    private System.Action onPurchaseComplete;
    private System.Action onGotoCharge;

    /// <summary>
    /// Wires the buttons once per instance. Changing the general-chip toggle recomputes the chip
    /// breakdown shown in the labels.
    /// </summary>
    void Awake()
    {
        this.btn_ok.onClick.Add(new EventDelegate(Purchase));
        this.btn_close.onClick.Add(new EventDelegate(Close));
        this.toggle_general.onChange.Add(new EventDelegate(SetChipInfo));
    }

    public void OnEnter()
    {
    }

    /// <summary>
    /// The caller supplies the name, currency and price. param is passed on to SetInfo and must
    /// have the type that product's branch casts to: int, EquipPos or object[].
    /// </summary>
    public static void Init2(int productId, string itemname, string currency, int price, object param = null, System.Action onComplete = null, System.Action onGotoCharge = null)
    {
        PopUp(productId, currency, itemname, price, onComplete, onGotoCharge, param);
    }

    /// <summary>
    /// Builds the display name from the Grid product. Troop and hero products use the entity's
    /// localized name for p.value; a value of 0 uses the card key alone; any other value is
    /// formatted into the card text.
    /// </summary>
    public static void Init(int productId, System.Action onComplete = null, string currency = null, System.Action onGotoCharge = null)
    {
        var p = Grid.GetProduct(productId);
        string itemname;
        if (p.type == "troop" || p.type == "hero")
        {
            itemname = Localization.Get(Grid.GetEnetityInfoByID(p.value).name);
        }
        else if (p.value == 0)
        {
            itemname = Localization.Get(p.card);
        }
        else
        {
            itemname = Localization.Format(p.card, p.value);
        }

        string pricetype;
        int price;
        // An explicit "(g)" or "(c)" currency wins. Otherwise "afriend" products use a computed
        // gold price, then crystal is used when p.crystal > 0, else gold. Example: currency null,
        // crystal 30, gold 500 gives "(c)" and 30.
        if (currency == "(g)")
        {
            pricetype = "(g)";
            price = p.gold;
        }
        else if (currency == "(c)")
        {
            pricetype = "(c)";
            price = p.crystal;
        }
        else if (p.type == "afriend")
        {
            pricetype = "(g)";
            price = p.GetAFriendPrice();
        }
        else if (p.crystal > 0)
        {
            pricetype = "(c)";
            price = p.crystal;
        }
        else
        {
            pricetype = "(g)";
            price = p.gold;
        }

        // No param is passed here, so Init suits only products whose SetInfo branch reads no
        // param.
        PopUp(productId, pricetype, itemname, price, onComplete, onGotoCharge);
    }

    /// <summary>
    /// If RootPopUp returns null, nothing is set and both callbacks are dropped. The callbacks are
    /// assigned after SetInfo, which does not use them.
    /// </summary>
    private static void PopUp(int productId, string pricetype, string itemname, int price, System.Action onComplete, System.Action onGotoCharge, object param = null)
    {
        var page = MyPage.RootPopUp("PurchaseWin");
        if (page != null)
        {
            var win = page.GetComponent<PurchaseWin>();
            win.SetInfo(productId, pricetype, itemname, price, param);
            win.onPurchaseComplete = onComplete;
            win.onGotoCharge = onGotoCharge;
        }
    }

    public void SetInfo(int pid, string pricetype, string itemname, int price, object param)
    {
        // Resets the state SetChipInfo may have left from an earlier opening: left alignment and
        // the chip column text.
        this.info_txt.alignment = NGUIText.Alignment.Center;
        this.chip_txt.text = string.Empty;

        productId = pid;
        productName = itemname;
        this.pricetype = pricetype;
        priceInt = price;
        if (productId == ProductList.HERO_COMPOUND || productId == ProductList.HERO_UPGRADE)
        {
            heroId = (int)param;

            // Heroes the player does not have count as owning 0 chips.
            ownInt = Singleton<PlayerData>.Instance.heroList.ContainsKey(heroId) ? Singleton<PlayerData>.Instance.heroList[heroId].chip : 0;
        }
        else if (productId == ProductList.PAYSNATCH)
        {
            productNum = (int)param;
        }
        else if (productId == ProductList.EXPLORE)
        {
            exploreId = (int)param;
        }
        else if (productId == ProductList.UNLOCK_EQUIP_POS)
        {
            EquipPos data = (EquipPos)param;
            heroId = data.heroId;
            equipPos = data.pos;
        }
        else if (productId == ProductList.REPAIR_HALO)
        {
            // The repair amount is the price divided by a config rate, which defaults to 50.
            // Example: price 120 at rate 50 gives 2.4, which rounds to 2.
            int rate = Grid.GetGameConfig("halo-repair-price", 50);
            haloID = (int)param;
            haloRepairValue = Mathf.RoundToInt(price / (float)rate);
        }
        else if (productId == ProductList.FORMATION_RENAME)
        {
            object[] objs = (object[])param;
            iParam = (int)objs[0];
            sParam = (string)objs[1];
        }
        // The toggle is hidden by default; only the chip branch below shows it again.
        toggle_general.gameObject.SetActive(false);
        // The name input appears only for the five products that take typed text.
        input_txt.gameObject.SetActive(productId == ProductList.RENAME || productId == ProductList.FORMATION_RENAME || productId == ProductList.CREATE_CLAN || productId == ProductList.GUILD_RENAME || productId == ProductList.SPEAKER);
        // Forced rename mode: the close button is hidden so the window can only end through a
        // submitted name. A suggested name is prefilled and the random button is shown.
        if (productId == ProductList.RENAME && Singleton<PlayerData>.Instance.needRename)
        {
            this.title_txt.text = Localization.Get("type-a-name");//我给自己取个名字
            this.info_txt.text = string.Empty;
            if (BuildSettings.instance.IsChinese)
            {
                this.input_txt.value = GenName.Gen();
            }
            else
            { 
                // Non-Chinese builds suggest a lowercase letter followed by an eight-digit number.
                this.input_txt.value = ((char)Random.Range((int)'a', (int)'z')).ToString() + Random.Range(10000000, 99999999).ToString();
            }
            this.btn_close.gameObject.SetActive(false);
            this.random_btn.gameObject.SetActive(true);
        }
        else
        {
            this.random_btn.gameObject.SetActive(false);
            this.title_txt.text = productName;
            // Chip pricing offers general chips only when the hero's own chips fall short and the
            // player holds at least one general chip. The toggle starts checked.
            if (pricetype == "(chip)")
            {
                generalChip = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GeneralChip);
                if (priceInt > ownInt && generalChip > 0)
                {
                    txt_general.text = Localization.Format("use-general-chip", generalChip);
                    toggle_general.gameObject.SetActive(true);
                    toggle_general.value = true;
                }

                SetChipInfo();
            }
            else if (productId == ProductList.RENAME || productId == ProductList.FORMATION_RENAME)
            {
                this.info_txt.text = string.Empty;
            }
            else if (productId == ProductList.UNLOCK_HERO_CHIP)
            {
                // The shown cost is priceInt times the config rate, truncated. Example: 10 at rate
                // 1.5 shows 15.
                float rate = Grid.GetGameConfig("signet_crystal_rate");
				this.info_txt.text = Localization.Format("purchase-cost", pricetype + (int)(priceInt * rate));
            }
            else
            {
			    this.info_txt.text = Localization.Format("purchase-cost", pricetype + priceInt);
            }

            // Sets the per-product defaults and character limits for the input. Products without
            // text entry just clear it.
            if (productId == ProductList.CREATE_CLAN)
            {
                this.input_txt.defaultText = Localization.Get("type-clan-name");
                this.input_txt.characterLimit = GlobalConfig.CLAN_NAME_LEN_LIMIT;
                this.input_txt.value = string.Empty;
            }
            else if (productId == ProductList.RENAME)
            {
                this.input_txt.value = Singleton<PlayerData>.Instance.nickname;
                this.input_txt.characterLimit = 10;
            }
            else if (productId == ProductList.GUILD_RENAME)
            {
                this.input_txt.value = Singleton<GuildData>.Instance.name;
                this.input_txt.characterLimit = 16;
            }
            else if (productId == ProductList.SPEAKER)
            {
                this.input_txt.value = string.Empty;
                this.input_txt.characterLimit = 50;
            }
            else if (productId == ProductList.FORMATION_RENAME)
            {
                this.input_txt.defaultText = Localization.Get("change-formation-default-word");
                this.input_txt.value = sParam;
                this.input_txt.characterLimit = 10;
            }
            else
            {
                this.input_txt.value = string.Empty;
            }

            // Shows the close button again, since forced rename mode may have hidden it.
            this.btn_close.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Builds two parallel columns line by line: info_txt holds the labels and chip_txt the
    /// amounts. When chips fall short, the general chips cover as much of the gap as they can if
    /// the toggle is checked, and the rest is converted to crystal and truncated. Example: need 50,
    /// own 20, general 10 with the toggle on, rate 2 gives 10 general chips and 20 chips bought for
    /// 40 crystal.
    /// </summary>
    private void SetChipInfo()
    {
        // Cleared first so that toggling, or having enough chips, leaves no stale crystal cost for
        // Purchase to check.
        chip_crystal = 0;

        string info = string.Empty;
        string chip = string.Empty;

        int need = this.priceInt;

        if (need > this.ownInt)
        {
            // Left alignment keeps each label row level with its amount in chip_txt.
            this.info_txt.alignment = NGUIText.Alignment.Left;

            info = Localization.Get("hero-chip-need");
            chip = "(chip)" + need.ToString();

            info += "\n" + Localization.Get("hero-chip-own");
            chip += "\n(chip)" + ownInt.ToString();

            int num = need - ownInt;
            if (this.toggle_general.value)
            {
                int useChip = 0;
                if (num > generalChip)
                {
                    num -= generalChip;
                    useChip = generalChip;
                }
                else
                {
                    useChip = num;
                    num = 0;
                }

                chip += "+(chip2)" + useChip.ToString();
            }

            if (num > 0)
            {
                float rate = Grid.GetGameConfig("herochip_crystal_rate");
                chip_crystal = (int)(num * rate);
                info += "\n" + Localization.Format("hero-chip-crystal", num);
                chip += "\n(c)" + chip_crystal.ToString();
            }
        }
        else
        { 
            // With enough chips, a single cost line is shown and chip_txt stays empty.
            info = Localization.Format("purchase-cost", pricetype + need);
        }

        this.info_txt.text = info;
        this.chip_txt.text = chip;
    }

    /// <summary>
    /// Generates a new suggestion using the same rule as SetInfo's forced-rename prefill.
    /// </summary>
    public void OnClickRandom()
    {
        if (BuildSettings.instance.IsChinese)
        {
            this.input_txt.value = GenName.Gen();
        }
        else
        {
            this.input_txt.value = ((char)Random.Range((int)'a', (int)'z')).ToString() + Random.Range(10000000, 99999999).ToString();
        }
    }

    private void Purchase()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // A forced rename skips the balance checks entirely.
        if (productId == ProductList.RENAME && Singleton<PlayerData>.Instance.needRename)
        {
        }
        else if (pricetype == "(c)")
        {
            // When currency is short, the window stays open behind the alert, and the alert's
            // callback closes it.
            if (priceInt > Singleton<PlayerData>.Instance.crystal)
            {
                this.Warning();
                GotoCharge();
                return;
            }
        }
        else if (pricetype == "(g)")
        {
            if (priceInt > Singleton<PlayerData>.Instance.gold)
            {
                this.Warning();
                GotoExchange();
                return;
            }
        }
        else if (pricetype == "(chip)" && priceInt > ownInt && Singleton<PlayerData>.Instance.crystal < chip_crystal)
        {
            Alert.Init(Localization.Get("not-enough-crystal"),
                delegate()
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
                });
            Close();
            return;
        }

        // Each product id has its own request. Any id not listed falls through to the generic
        // purchase with productId and pricetype.
        if (productId == ProductList.RENAME)
        {
            this.Rename();
        }
        else if (productId == ProductList.CREATE_CLAN)
        {
            this.CreateClan();
        }
        else if (productId == ProductList.UNLOCK_GLYPH)
        {
            UnlockGlyphsSeat();
        }
        else if (productId == ProductList.UNLOAD_FORMATION)
        {
            UnloadFormation();
        }
        else if (productId == ProductList.GLYPHS)
        {
            GlyphsPage();
        }
        else if (productId == ProductList.EXPLORE)
        {
            Explore();
        }
        else if (productId == ProductList.GUILD_RENAME)
        {
            GuildRename();
        }
        else if(productId == ProductList.FORMATION_RENAME)
        {
            FormationRename();
        }
        else if (productId == ProductList.SPEAKER)
        {
            Speaker();
        }
        else if (productId == ProductList.UNLOCK_HERO_CHIP)
        {
            GuildSignet();
        }
        else if (productId == ProductList.DAILYCHIP_REFRESH)
        {
            DailyChip();
        }
        else if (productId == 100006)
        {
            Challenge();
        }
        else if (productId == ProductList.HERO_COMPOUND)
        {
            CompoundHero();
        }
        else if (productId == ProductList.HERO_UPGRADE)
        {
            UpgradeHeroSkill();
        }
        else if (productId == ProductList.PAYSNATCH)
        {
            PaySnatch();
        }
        else if (productId == ProductList.UNLOCK_EQUIP_POS)
        {
            UnlockEquipPos();
        }
        else if (productId == ProductList.REPAIR_HALO)
        {
            RepairHalo(haloID, haloRepairValue);
        }
        else
        {
            // Closes and runs onPurchaseComplete only on success. The callback hands the success
            // flag back to the client.
            WebSocketClient.instance.Purchase(productId, pricetype, (bool s) =>
            {
                if (s)
                {
                    Close();
                    if (onPurchaseComplete != null)
                    {
                        onPurchaseComplete();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
    }

    /// <summary>
    /// The alert callback closes the window, raises SHOW_CHARGE and then runs onGotoCharge.
    /// </summary>
    private void GotoCharge()
    {
        Alert.Init(Localization.Get("not-enough-crystal"),
            delegate()
            {
                Close();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
                if (onGotoCharge != null)
                {
                    onGotoCharge();
                }
            });
    }

    /// <summary>
    /// Same flow as GotoCharge, but it raises SHOW_EXCHANGE; onGotoCharge is reused for this case
    /// too.
    /// </summary>
    private void GotoExchange()
    {
        Alert.Init(Localization.Get("not-enough-gold"),
            delegate()
            {
                Close();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
                if (onGotoCharge != null)
                {
                    onGotoCharge();
                }
            });
    }

    /// <summary>
    /// Requires the toggle to be both visible and checked, so a checked but hidden toggle never
    /// asks for general chips.
    /// </summary>
    private bool useGeneral
    {
        get
        {
            return this.toggle_general.gameObject.activeSelf && this.toggle_general.value;
        }
    }

    /// <summary>
    /// Sends only the hero and the general-chip choice; the client gets no price or crystal amount
    /// from here.
    /// </summary>
    private void CompoundHero()
    {
        WebSocketClient.instance.CompoundHero(heroId, useGeneral, (bool s) =>
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    private void UpgradeHeroSkill()
    {
        WebSocketClient.instance.HeroSkillUpgrade(heroId, useGeneral, (bool s) =>
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Combines the current snatch id from ServerData with the number stored from param.
    /// </summary>
    private void PaySnatch()
    {
        WebSocketClient.instance.PaySnatch(Singleton<ServerData>.Instance.snatchInfo.id, productNum, (bool s) =>
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    private void UnlockEquipPos()
    {
        WebSocketClient.instance.EquipPos(heroId, equipPos, (bool b) =>
        {
            if (b)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// The name is trimmed, and suspected BBCode is stripped before sending. No length or word
    /// check is made here.
    /// </summary>
    private void CreateClan()
    {
        string clanName = this.input_txt.value.Trim();
        if (MyUtils.CheckBBCode(clanName))
        {
            clanName = MyUtils.ClearSuspectedBBCode(clanName);
        }
        WebSocketClient.instance.GuildCreate(clanName, (bool s) =>
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// The seat index comes from the static GlyphsSeat.selectIndex. Success raises GLYPHS_SEAT
    /// instead of running onPurchaseComplete.
    /// </summary>
    private void UnlockGlyphsSeat()
    {
        WebSocketClient.instance.GlyphsSeat(GlyphsSeat.selectIndex, (bool s) =>
        {
            if (s)
            {
                Close();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_SEAT);
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    private void GlyphsPage()
    {
    }

    /// <summary>
    /// Sends the current formation count. The completion callback runs before Close here.
    /// </summary>
    private void UnloadFormation()
    {
        WebSocketClient.instance.UnlockFormation(Singleton<PlayerData>.Instance.formation.Count, (bool s) =>
        {
            if (s)
            {
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                Close();
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Success raises GLYPHS_EXPLORE instead of running onPurchaseComplete.
    /// </summary>
    private void Explore()
    {
        WebSocketClient.instance.GlyphsExplore(exploreId, false, (bool s) =>
        {
            if (s)
            {
                Close();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_EXPLORE);
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Checks run in order: an unchanged name, fewer than 3 characters, a sensitive word, then a
    /// guild signet balance below priceInt. Only a name that passes all four is sent.
    /// </summary>
    private void GuildRename()
    {
        string clanName = this.input_txt.value.Trim();
        if (clanName == Singleton<GuildData>.Instance.name)
        {
            MyUtils.Bob(this.input_txt.gameObject);
        }
        else if (clanName.Length < 3)
        {
            this.info_txt.text = Localization.Get("type-des");
            this.Warning();
        }
        else if (Utility.IsSensitiveWord(clanName))
        {
            this.info_txt.text = Localization.Get("sensitiveword");
            this.Warning();
        }
        else if (Singleton<GuildData>.Instance.signet < priceInt)
        {
            Alert.Init(Localization.Get("guild-signet-not-enough"));
        }
        else
        {
            WebSocketClient.instance.GuildRename(clanName, (bool s) =>
            {
                if (s)
                {
                    if (onPurchaseComplete != null)
                    {
                        onPurchaseComplete();
                    }
                    Close();
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
    }

    private void FormationRename()
    {
        // Sends the raw input without trimming, together with the int taken from param index 0.
        WebSocketClient.instance.RenameFormation(iParam, this.input_txt.value, (bool s) =>
            {
                if (s)
                {
                    if (onPurchaseComplete != null)
                    {
                        onPurchaseComplete();
                    }
                    Close();
                    return true;
                }

                return false;
            });
    }

    /// <summary>
    /// The message is trimmed and stripped of suspected BBCode before checks. It must be at least 2
    /// characters, contain no sensitive word and be affordable in crystal. Success only closes the
    /// window.
    /// </summary>
    private void Speaker()
    {
        string msg = this.input_txt.value.Trim();
        if (MyUtils.CheckBBCode(msg))
        {
            msg = MyUtils.ClearSuspectedBBCode(msg);
        }
        if (msg.Length < 2)
        {
            this.info_txt.text = Localization.Get("type-des");
            this.Warning();
        }
        else if (Utility.IsSensitiveWord(msg))
        {
            this.info_txt.text = Localization.Get("sensitiveword");
            this.Warning();
        }
        else if (Singleton<PlayerData>.Instance.crystal < priceInt)
        {
            this.info_txt.text = Localization.Format("item-cost", priceInt);
            this.Warning();
        }
        else
        {
            WebSocketClient.instance.Speaker(msg, (bool s) =>
            {
                if (s)
                {
                    Close();
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
    }

    private void DailyChip()
    {
        WebSocketClient.instance.DailyChipRefresh((bool s) =>
        {
            if (s)
            {
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                Close();
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Makes no server request; the caller's completion callback does the work before the window
    /// closes.
    /// </summary>
    private void Challenge()
    {
        if (onPurchaseComplete != null)
        {
            onPurchaseComplete();
        }
        Close();
    }

    private void GuildSignet()
    {
        // Sends priceInt as stored, not the rate-scaled amount shown in SetInfo.
        WebSocketClient.instance.GuildSignet(true, priceInt, (bool s) =>
        {
            if (s)
            {
                Close();
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// value is haloRepairValue, which SetInfo derived from the price.
    /// </summary>
    private void RepairHalo(int haloID, int value)
    {
        WebSocketClient.instance.RepairHalo(haloID, value, (bool s) =>
        {
            if (s)
            {
                Close();
                return true;
            }
            else
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Logs a tracking event, then cleans the name the same way as CreateClan. Checks run in order:
    /// unchanged name, under 3 characters, sensitive word, and a missing rename card unless a
    /// rename is forced.
    /// </summary>
    private void Rename()
    {
        NewPlayerTracking.Event("F_NameButton");
        string name = this.input_txt.value.Trim();
        if (MyUtils.CheckBBCode(name))
        {
            name = MyUtils.ClearSuspectedBBCode(name);
        }
        if (name == Singleton<PlayerData>.Instance.nickname)
        {
            MyUtils.Bob(this.input_txt.gameObject);
        }
        else if (name.Length < 3)
        {
            this.info_txt.text = Localization.Get("type-des");
            this.Warning();
        }
        else if (Utility.IsSensitiveWord(name))
        {
            this.info_txt.text = Localization.Get("sensitiveword");
            this.Warning();
        }
        else if (!Singleton<PlayerData>.Instance.needRename && Singleton<PlayerData>.Instance.GetItemNum(ItemID.Rename) < 1)
        {
            this.info_txt.text = Localization.Get("not-have-name-card");
            this.Warning();
        }
        else
        {
            WebSocketClient.instance.SetName(name, (bool s) =>
            {
                if (s)
                {
                    Close();                    
                    if (onPurchaseComplete != null)
                    {
                        onPurchaseComplete();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
    }

    /// <summary>
    /// Passes the info label to MyUtils.Bob after each rejected input or balance check.
    /// </summary>
    private void Warning()
    {
        MyUtils.Bob(this.info_txt.gameObject);
    }

    /// <summary>
    /// Plays the cancel sound and pops this popup by name. Every success path ends here.
    /// </summary>
    private void Close()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("PurchaseWin");
    }
}
