// Stand-in for the MyPay payment SDK bridge: no billing service exists here, so every purchase answers "not paid".
using System;
using System.Linq;

public static class BridgeToMyPay
{
    /// <summary>The failure code a purchase answers with: no billing service can take the payment.</summary>
    public const string NOT_PAID = "PurchasingUnavailable";

    static bool initialized;

    // Set only by a test, through AnswerNextPurchasePaid; used up by the next purchase.
    static bool nextPaid;

    // The store's products, as the SDK hands them to the game's PurchaseBridge.ProductAdd:
    // charge id, product id, title key, price in yuan, crystal, icon, description key, extra crystal, shown.
    static readonly object[][] catalogue =
    {
        new object[] { 1, "crystal_60", "charge-crystal", 6f, 60, "charge_crystals1", "charge-desc", 0, true },
        new object[] { 2, "crystal_300", "charge-crystal", 30f, 300, "charge_crystals2", "charge-desc", 30, true },
        new object[] { 3, "crystal_680", "charge-crystal", 68f, 680, "charge_crystals3", "charge-desc", 100, true },
    };

    /// <summary>
    /// Readies the bridge and, as the SDK's glue does once its store answers, gives the game's
    /// PurchaseBridge (found by name, as the SDK reaches it) the products and marks it initialised.
    /// </summary>
    public static void Init()
    {
        initialized = true;
        Type bridge = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("PurchaseBridge")).FirstOrDefault(t => t != null);
        if (bridge == null)
            return;
        bridge.GetMethod("ProductClear").Invoke(null, null);
        foreach (object[] product in catalogue)
            bridge.GetMethod("ProductAdd").Invoke(null, product);
        bridge.GetProperty("isInit").SetValue(null, true);
    }

    /// <summary>
    /// Answers the purchase of product (the game's PurchaseProduct) at once: not paid, unless the
    /// bridge was initialised and a test asked for the next purchase to be paid.
    /// </summary>
    public static void PurchaseConsumableProduct(object product, Action<bool, string> onComplete)
    {
        bool paid = initialized && nextPaid;
        nextPaid = false;
        if (onComplete != null)
            onComplete(paid, paid ? string.Empty : NOT_PAID);
    }

    /// <summary>For tests only: the next purchase answers paid.</summary>
    public static void AnswerNextPurchasePaid()
    {
        nextPaid = true;
    }
}
