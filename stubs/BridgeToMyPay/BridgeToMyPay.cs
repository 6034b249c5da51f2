// Stand-in for the MyPay payment SDK bridge: no billing service exists here, so every purchase answers "not paid".
using System;

public static class BridgeToMyPay
{
    /// <summary>The failure code a purchase answers with: no billing service can take the payment.</summary>
    public const string NOT_PAID = "PurchasingUnavailable";

    static bool initialized;

    // Set only by a test, through AnswerNextPurchasePaid; used up by the next purchase.
    static bool nextPaid;

    public static void Init()
    {
        initialized = true;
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
