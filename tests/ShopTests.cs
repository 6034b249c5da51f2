using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The shop, purchases, charge and package through the scene that Player builds, against
/// the stand-in server: a new player named, then its starting items (a coupon, two gold bags, a red
/// packet, a chest crasher, three chat paints, two chest keys, a sword) spent as a user would.
/// </summary>
public class ShopTests : SceneTest, IDisposable
{
    /// <summary>
    /// A port apart from the network tests' 8207, so the two classes' servers never share one.
    /// </summary>
    const int Port = 8212;
    ServerProcess server;

    /// <summary>
    /// xUnit calls this after each test, so every test's server process is killed even when an
    /// assertion failed; null when a test never started one.
    /// </summary>
    public void Dispose()
    {
        if (server != null)
            server.Dispose();
    }

    /// <summary>
    /// Read anew on each use rather than kept, because NewRun clears the singleton's instance
    /// between tests and a kept one would be a dead test's data.
    /// </summary>
    static PlayerData Me { get { return Singleton<PlayerData>.Instance; } }

    // Logged in as a new guest and named, in the lobby.
    void Named(params string[] args)
    {
        server = ServerProcess.Start(Port, args);
        AtNamePrompt(server.Url);
        // The lobby asks for the name each time it comes to the front while it is missing.
        Settle();
        // The first OK names the player; Until then waits for both the nickname and the window's
        // closing, since the nickname can arrive before the window goes.
        Type("hello");
        Until(() => Me.nickname == "hello" && Shown("PurchaseWin") == null);
    }

    // Frames for a moment of wall clock: what is on its way arrives.
    static void Settle()
    {
        var clock = Stopwatch.StartNew();
        // Runs about seven 0.03 s frames in 200 ms of wall clock, with 10 ms sleeps between them.
        Until(() => clock.ElapsedMilliseconds > 200);
    }

    /// <summary>
    /// These overloads sit beside SceneTest.Click(string): they take the object itself, fail on
    /// null, and run one frame afterwards.
    /// </summary>
    static void Click(Component cell)
    {
        Click(cell.gameObject);
    }

    static void Click(GameObject go)
    {
        Assert.NotNull(go);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        Frames(1, 0.03f);
    }

    // A name typed into the purchase window, then its OK.
    static void Type(string text)
    {
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = text;
        Click("PurchaseWin/btn_ok");
    }

    // The active cell of a list that holds this.
    static T Cell<T>(Func<T, bool> holds) where T : Component
    {
        // Only active objects count, so cells of a hidden tab are skipped; First throws when no
        // cell holds the condition, which fails the test at once.
        return Scene.AllObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).First(c => c != null && holds(c));
    }

    /// <summary>
    /// Reads the label under the Alert object by path, so only an active alert counts and null
    /// means none is shown.
    /// </summary>
    static string Alerted()
    {
        GameObject alert = Shown("Alert/info_txt");
        return alert == null ? null : alert.GetComponent<UILabel>().text;
    }

    /// <summary>
    /// Sums the counts of all entries of that item, so split stacks count together, and an item not
    /// held gives 0.
    /// </summary>
    static int Held(int item)
    {
        return Me.package.Where(i => i.item == item).Sum(i => i.num);
    }

    // The package page with the item of that kind selected.
    static void Select(int item)
    {
        // Opens the package only when it is not already shown; clicking again from the page would
        // land elsewhere.
        if (Shown("PackagePage") == null)
            Click("package_btn");
        // Matches the icon by the name the item config gives the item, so this breaks if two kinds
        // share a name.
        Click(Cell<SelectIcon>(c => c.lbl_name.text == (string)ItemConfig.Instance.GetItemProperty(item).name));
    }

    // Used from the package, the item's effect arrives from the server.
    static void Use(int item, Func<bool> arrived)
    {
        Select(item);
        Click("PackagePage/btn_use");
        // Fails through SceneTest's time limit when the awaited value never comes.
        Until(arrived);
        // The reply, which refreshes the page, follows the data.
        Settle();
    }

    //--------------------------------------------------------------------------
    // the shop

    [Fact]
    public void ShopBuysWithGoldAndCrystalAndTheSpendReachesTheResources()
    {
        Named();
        // Gold reaches 500 and crystal 60 from the starting items, so the prices below can be
        // traced: product 20 leaves 200 gold (300 spent), product 7 leaves 40 crystal (20 spent).
        Use(41, () => Me.gold == 500);
        Use(40, () => Me.crystal == 60);
        Click("PackagePage/btn_back");
        Click("shop_btn");

        Click(Cell<ShopItem>(c => c.productId == 20));
        Assert.Equal("shop-chest-crasher 1", Text("PurchaseWin/title_txt"));
        Click("PurchaseWin/btn_ok");
        Until(() => Shown("PurchaseWin") == null);
        // One chest crasher from the start plus the one just bought.
        Assert.Equal(2, Held(12));
        Assert.Equal("200", Text("ResourceBar/gold_btn/gold_lbl"));
        Assert.Equal(200, Me.gold);

        Click(Cell<ShopItem>(c => c.productId == 7));
        Click("PurchaseWin/btn_ok");
        Until(() => Shown("PurchaseWin") == null);
        Assert.Equal(1, Me.blackCard);
        Assert.Equal(40, Me.crystal);

        Click("tab_exchange");
        Click(Cell<ShopItem>(c => c.productId == 30));
        Click("PurchaseWin/btn_ok");
        Until(() => Shown("PurchaseWin") == null);
        // The exchange turns 10 crystal (40 to 30) into 1000 gold (200 to 1200).
        Assert.Equal(1200, Me.gold);
        Assert.Equal(30, Me.crystal);
    }

    [Fact]
    public void ACouponOfTheChargeTabGivesCrystal()
    {
        Named();
        Click("shop_btn");
        Click("tab_charge");
        Click("option_btn");
        Click("charge_option/tab_group/spr_tab_array/tab_coupons");
        Click("couponCell");
        Until(() => Alerted() != null);
        Assert.Equal(60, Me.crystal);
        // The crystal comes from the coupon, and Held(40) shows no item 40 is left after the
        // coupon is spent.
        Assert.Equal("coupon-crystal (c)60", Alerted());
        Assert.Equal(0, Held(40));
    }

    [Fact]
    public void AChargeWithRealMoneyGoesToThePaymentStandInAndComesBackUnpaid()
    {
        Named();
        Click("shop_btn");
        Click("tab_charge");
        Assert.Equal(new[] { "6元", "30元", "68元" }, Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<ChargeItem>()).Where(c => c != null).Select(c => c.price_txt.text));

        Click(Cell<ChargeItem>(c => c.productId == "crystal_60"));
        Assert.Equal("purchase-error", Alerted());
        Assert.Equal(0, Me.crystal);
        Assert.Equal(string.Empty, PurchaseBridge.pendingPurchaseID);

        // Only a test may make the stand-in answer paid: no error then (the server's onCharge delivers).
        Click("Alert/btn_ok");
        BridgeToMyPay.AnswerNextPurchasePaid();
        Click(Cell<ChargeItem>(c => c.productId == "crystal_60"));
        Assert.Null(Alerted());
    }

    [Fact]
    public void AGiftChargeChoosesAFriendAndConfirmsBeforeCharging()
    {
        Named();
        // A friend, as the server's friends list brings one.
        Me.friendsInfo[2] = new ServerPlayer { id = 2, name = "ann", lv = 3 };
        Click("shop_btn");
        Click("tab_charge");
        Click("option_btn");
        Click(Cell<FriendGiftItem>(c => c.playerId == 2));
        Assert.Equal("ann", Text("ShopWin/tab_views/charge/gift_to_txt"));
        Assert.Null(Shown("charge_option"));

        Click(Cell<ChargeItem>(c => c.productId == "crystal_60"));
        Assert.Equal("gift-confirm ann", Alerted());
        Click("Alert/btn_ok");
        // The receiver is looked up (PlayerInfo), then the charge goes to the payment stand-in: never paid.
        Until(() => Alerted() != null);
        Assert.Equal(0, Me.crystal);
    }

    [Fact]
    public void APendingPurchaseBansTheChargeTabAndTheCrystalButton()
    {
        // Written before the scene is built so the program finds an open order when it starts;
        // PlayerPrefs live in this test's own folder, so the key does not reach other tests.
        PlayerPrefs.SetString("pendingPurchaseID", "order-7");
        Named();
        Assert.Equal("btn_busy", Shown("ResourceBar/crystal_btn").GetComponent<UIButton>().normalSprite);
        Click("shop_btn");
        // The charge tab at the screen's top left (1280x720 UI units): the info opens rightwards and downwards.
        Shown("tab_charge").transform.position = new Vector3(-560, 300, 0);
        Click("tab_charge");
        Assert.Equal("purchase-info-title", Text("ItemInfoWin/root/lbl_name"));
        Assert.Equal(UIWidget.Pivot.TopLeft, Shown("ItemInfoWin/root").GetComponent<UIWidget>().pivot);
        // The charge view stays hidden and the shop view shown while the order is open.
        Assert.Null(Shown("ShopWin/tab_views/charge"));
        Assert.NotNull(Shown("ShopWin/tab_views/shop"));

        // The same id clears the lock; another one is only logged and the lock stays.
        PurchaseBridge.UpdatePendingPurchaseID("order-8");
        Assert.Equal("order-7", PurchaseBridge.pendingPurchaseID);
        PurchaseBridge.UpdatePendingPurchaseID("order-7");
        Assert.Equal(string.Empty, PurchaseBridge.pendingPurchaseID);
    }

    //--------------------------------------------------------------------------
    // the purchase confirmation

    [Fact]
    public void ThePurchaseWindowRefusesAnEmptyOrSensitiveNameAndWhatCannotBeAfforded()
    {
        server = ServerProcess.Start(Port);
        AtNamePrompt(server.Url);
        // The lobby asks for the name each time it comes to the front while it is missing.
        Settle();
        // Blank and sensitive names are refused in the window itself, whose info label tells why;
        // only the third name reaches the server.
        Type("  ");
        Assert.Equal("type-des", Text("PurchaseWin/info_txt"));
        Type("my badword");
        Assert.Equal("sensitiveword", Text("PurchaseWin/info_txt"));
        Type("hello");
        Until(() => Me.nickname == "hello");

        Click("shop_btn");
        Click(Cell<ShopItem>(c => c.productId == 7));
        Click("PurchaseWin/btn_ok");
        // The crystal check happens before a request is sent; its OK closes the window and opens
        // the charge tab, where the missing crystal can be bought.
        Assert.Equal("not-enough-crystal", Alerted());
        Click("Alert/btn_ok");
        Assert.Null(Shown("PurchaseWin"));
        Assert.NotNull(Shown("ShopWin/tab_views/charge"));

        Click("tab_shop");
        Click(Cell<ShopItem>(c => c.productId == 2));
        Click("PurchaseWin/btn_ok");
        Assert.Equal("not-enough-gold", Alerted());
        // Neither refused purchase changed anything: no card, and the friend limit still at its
        // starting 10.
        Assert.Equal(0, Me.blackCard);
        Assert.Equal(10, Me.friendsLimit);
    }

    [Fact]
    public void AFriendSlotBoughtRaisesTheShownPriceOfTheNext()
    {
        // 5000 gold covers the first slot at 1000; the limit goes from 10 to 15 and the next slot
        // is shown at 1500.
        Named("--player", "{\"gold\":5000}");
        Click("shop_btn");
        Assert.Equal("(g)1000", Cell<ShopItem>(c => c.productId == 2).price_txt.text);
        Click(Cell<ShopItem>(c => c.productId == 2));
        Click("PurchaseWin/btn_ok");
        Until(() => Me.friendsLimit == 15);
        Assert.Equal("(g)1500", Cell<ShopItem>(c => c.productId == 2).price_txt.text);
    }

    [Fact]
    public void TheSpeakerSendsOnlyATrueMessageForItsCrystal()
    {
        Named();
        Use(40, () => Me.crystal == 60);
        Click("PackagePage/btn_back");
        Click("shop_btn");
        Click(Cell<ShopItem>(c => c.productId == 8));
        Type("x");
        Assert.Equal("type-des", Text("PurchaseWin/info_txt"));
        Type("get freegems");
        Assert.Equal("sensitiveword", Text("PurchaseWin/info_txt"));
        Type("hello all");
        Until(() => Shown("PurchaseWin") == null);
        // The speaker cost 10 crystal (60 to 50); the server prints the message it broadcast,
        // which the test reads from its output.
        Assert.Equal(50, Me.crystal);
        Assert.Contains("[speaker] hello: hello all", server.Output);
    }

    [Fact]
    public void ARenameUsesUpARenameCard()
    {
        Named();
        Use(40, () => Me.crystal == 60);
        Click("PackagePage/btn_back");
        Click("shop_btn");
        Click(Cell<ShopItem>(c => c.productId == 1));
        Click("PurchaseWin/btn_ok");
        Until(() => Shown("PurchaseWin") == null);
        // The card is bought with the crystal from item 40; after the rename it is gone.
        Assert.Equal(1, Me.GetItemNum(ItemID.Rename));
        Click("ShopWin/btn_close");

        Select(1);
        Click("PackagePage/btn_use");
        Type("newname");
        Until(() => Shown("PurchaseWin") == null);
        Assert.Equal("newname", Me.nickname);
        Assert.Equal(0, Me.GetItemNum(ItemID.Rename));

        // Without a card the window says so, and no request leaves.
        PurchaseWin.Init2(ProductList.RENAME, "change-name", "(rename)", 1);
        Type("third");
        Assert.Equal("not-have-name-card", Text("PurchaseWin/info_txt"));
    }

    [Fact]
    public void TheServerRefusesAPurchaseThatCannotBePaid()
    {
        Named();
        // Called on the socket directly, past the window's own check, so the refusal here comes
        // from the server; gold stays 0 since no gold bag was used.
        WebSocketClient.instance.Purchase(30, "(c)", null);
        Until(() => Alerted() != null);
        Assert.Equal("not-enough-crystal", Alerted());
        Assert.Equal(0, Me.gold);
    }

    //--------------------------------------------------------------------------
    // the package

    [Fact]
    public void ThePackageListsItemsByKindUsesSellsAndDecomposes()
    {
        Named();
        Click("package_btn");
        // Seven kinds of starting items in a package of 50 places.
        Assert.Equal("7/50", Text("PackagePage/lbl_capacity"));
        Click("tab_equip");
        Assert.Equal(new[] { "item-sword" }, Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<SelectIcon>()).Where(c => c != null && c.lbl_name.text != string.Empty).Select(c => c.lbl_name.text));

        Click("PackagePage/btn_decompose");
        // The level-1 sword decomposes for 21 essence, kept as item 31; a level-2 piece gives 63
        // in the next test.
        Assert.Equal("(s)21", Text("equip_decompose_list/scrollView/grid/cell(Clone)/essence_txt"));
        Click("equip_decompose_list/confirm_btn");
        Until(() => Held(31) == 21);
        Assert.Equal(0, Held(201));

        Click("tab_all");
        Use(41, () => Me.gold == 500);
        Assert.Equal(1, Held(41));
        Click("PackagePage/btn_sale");
        // After one gold bag of two is used, the other sells for 100 gold (500 to 600).
        Assert.Equal("confirm-sale (g)100", Alerted());
        Click("Alert/btn_ok");
        Until(() => Me.gold == 600);
        Assert.Equal(0, Held(41));
    }

    [Fact]
    public void DecomposingALevelTwoPiecePaysTheEssenceShown()
    {
        Named("--player", "{\"package\":[{\"id\":\"s2\",\"item\":201,\"num\":1,\"level\":2,\"expire\":0,\"equipped\":0}]}");
        Click("package_btn");
        Click("PackagePage/btn_decompose");
        Assert.Equal("(s)63", Text("equip_decompose_list/scrollView/grid/cell(Clone)/essence_txt"));
        Click("equip_decompose_list/confirm_btn");
        Until(() => Held(31) > 0);
        Assert.Equal(63, Held(31));
    }

    [Fact]
    public void RedPacketsChestCrasherKeysAndChatPaint()
    {
        Named();
        Select(42);
        Click("PackagePage/btn_use");
        // Using a red packet only shows a limit alert here; no request is awaited.
        Assert.Equal("clan-redpacket-limit 10", Alerted());
        Click("Alert/btn_ok");

        Select(12);
        Click("PackagePage/btn_use");
        Click("chest_view/drop_arr/drop1");
        // Crashing the first chest slot empties it; the title then shows that no item was found.
        Until(() => Me.chestList[0] == null);
        Assert.Equal("chest-crash-no-item", Text("chest_view/lbl_title"));
        Click("chest_view/btn_exit");

        Select(52);
        Click("PackagePage/btn_use");
        Assert.Equal("(key)1", Text("chest_view/btn_text/text2"));
        Click("chest_view/drop_arr/drop2");
        // A key shown as (key)1 turns into open once the key is used, and one of the two keys is
        // left.
        Until(() => Text("chest_view/btn_text/text2") == "open");
        Assert.Equal(1, Held(52));
        Click("chest_view/btn_exit");

        Select(17);
        Click("PackagePage/btn_use");
        Click("chat_paint_view/btn_use_arr/use2");
        Until(() => Me.GetBuffer("chatpaint") != null);
        Assert.Equal(2, Me.GetBuffer("chatpaint").id);
        Assert.Equal(1, Held(17));
        // Once a chat paint is in effect its button is disabled, so the same paint cannot be used
        // again.
        Assert.False(Shown("chat_paint_view/btn_use_arr/use2").GetComponent<UIButton>().isEnabled);
    }
}
