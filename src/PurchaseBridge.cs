/*
 * Static front for consumable purchases that hands the real work to BridgeToMyPay. A scene
 * instance must exist first, since Awake sets instance and Init reads instance.debugLog. Init
 * stores the server and game identifiers, SetUserId supplies the user, and isInit must be true
 * before PurchaseConsumableProduct accepts a purchase. Each purchase keeps one completion handler,
 * which OnPurchaseConsumableProductComplete calls once and clears before raising the static
 * onPurchaseConsumableProduct event. A pending purchase ID is persisted in PlayerPrefs, so an
 * unfinished purchase is still known after a restart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseBridge : MonoBehaviour
{
    /// <summary>
    /// Strings passed as the info argument of completion callbacks; only PURCHASING_UNAVAILABLE is
    /// produced in this class.
    /// </summary>
    public const string PURCHASING_UNAVAILABLE = "PurchasingUnavailable";
    public const string EXISTING_PURCHASE_PENDING = "ExistingPurchasePending";
    public const string USER_CANCELLED = "UserCancelled";
    public const string VERIFY_CANCELLED = "VerifyCancelled";

    public const string PURCHASE_ERROR_ALI = "PurchaseErrorAli";
    public const string PURCHASE_ERROR_WX = "PurchaseErrorWX";
    public const string PURCHASE_ERROR_QQ = "PurchaseErrorQQ";

    public static PurchaseBridge instance;

    public static List<PurchaseProduct> products = new List<PurchaseProduct>();

    public static event Action onInit;
    public static event Action<bool, string> onPurchaseConsumableProduct;

    private static bool _isInit;
    /// <summary>
    /// Kept in PlayerPrefs and written only through the three pending-ID methods below.
    /// </summary>
    public static string pendingPurchaseID
    {
        get { return PlayerPrefs.GetString("pendingPurchaseID"); }
        private set { PlayerPrefs.SetString("pendingPurchaseID", value); }
    }
    public static bool isInit
    {
        get { return _isInit; }
        set
        {
            // Only a false-to-true change has effect, so onInit fires at most once and assigning
            // false afterwards is ignored.
            if (!_isInit && value)
            {
                _isInit = true;
                if (onInit != null)
                    onInit();
            }
        }
    }
    public static string iapServer { get; private set; }
    public static string gameServer { get; private set; }
    public static string gameId { get; private set; }
    public static string userId { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public static void ProductAdd(int chargeId, string id, string title, float price, int amount, string icon, string description, int extra = 0, bool shopped = true)
    {
        PurchaseProduct product = new PurchaseProduct(chargeId, id, title, price, amount, icon, description, extra, shopped);
        products.Add(product);
    }
    public static void ProductClear()
    {
        products.Clear();
    }

    public static void Init(string iapServer, string gameServer, string gameId)
    {
        if (instance.debugLog)
            Debug.LogFormat("PurchaseBridge :: Init : iapServer={0}, gameServer={1}, gameId={2}", iapServer, gameServer, gameId);

        PurchaseBridge.iapServer = iapServer;
        PurchaseBridge.gameServer = gameServer;
        PurchaseBridge.gameId = gameId;

        // Init only records identifiers and starts the payment bridge; it does not set isInit.
        BridgeToMyPay.Init();
    }

    public static string PurchaseManagerName()
    {
        return "MyPay";
    }

    public static void SetUserId(string userId)
    {
        PurchaseBridge.userId = userId;
    }

    public static void UpdateProducts()
    {
    }

    private static Action<bool, string> onPurchaseConsumableProductComplete;
    public static void PurchaseConsumableProduct(PurchaseProduct product, Action<bool, string> completionHandler)
    {
        if (instance.debugLog)
            Debug.LogFormat("PurchaseBridge :: PurchaseConsumableProduct : isInit={0}, gameId={1}, userId={2}", isInit, gameId, userId);
        // Rejects synchronously through the handler and records a tracking event, so callers get
        // the same callback shape on failure.
        if (!isInit || string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(userId))
        {
            if (completionHandler != null)
                completionHandler(false, PURCHASING_UNAVAILABLE);
            Tracking.Event(PurchaseManagerName(), "error:not_init");
            return;
        }
        // A second purchase before the first completes only logs a warning; the earlier handler is
        // replaced and will not be called.
        if (onPurchaseConsumableProductComplete != null)
        {
            Debug.LogWarningFormat("Unfinished purchase: {0}", pendingPurchaseID);
        }

        onPurchaseConsumableProductComplete = completionHandler;
        BridgeToMyPay.PurchaseConsumableProduct(product, OnPurchaseConsumableProductComplete);
    }

    private static void OnPurchaseConsumableProductComplete(bool success, string info)
    {
        if (onPurchaseConsumableProductComplete != null)
        {
            onPurchaseConsumableProductComplete(success, info);
            // Cleared after the call so a repeated completion from the bridge does not reach the
            // caller twice.
            onPurchaseConsumableProductComplete = null;
        }
        if (onPurchaseConsumableProduct != null)
        {
            onPurchaseConsumableProduct(success, info);
        }
    }

    private static Action<bool, string> onVerifyReceive;

    public static void UpdatePendingPurchaseID(string purchaseID)
    {
        var oldPurchaseID = pendingPurchaseID;
        // Acts as a toggle: an empty slot takes the ID, the same ID again clears it, and a
        // different ID is logged and left unstored.
        if (string.IsNullOrEmpty(oldPurchaseID))
        {
            pendingPurchaseID = purchaseID;
        }
        else if (oldPurchaseID.Equals(purchaseID))
        {
            pendingPurchaseID = null;
        }
        else
        {
            Debug.LogErrorFormat("Unfinished purchase: {0}", oldPurchaseID);
        }
    }

    public static void SetPendingPurchaseID(string purchaseID)
    {
        // Unlike UpdatePendingPurchaseID, a different ID overwrites the stored one after being
        // logged.
        if (!string.IsNullOrEmpty(pendingPurchaseID) && !pendingPurchaseID.Equals(purchaseID))
            Debug.LogErrorFormat("Unfinished purchase: {0}", pendingPurchaseID);
        pendingPurchaseID = purchaseID;
    }

    public static void UnsetPendingPurchaseID(string purchaseID)
    {
        // Clears unconditionally; a mismatched ID is only logged.
        if (!string.IsNullOrEmpty(pendingPurchaseID) && !pendingPurchaseID.Equals(purchaseID))
            Debug.LogErrorFormat("Unfinished purchase: {0}", pendingPurchaseID);
        pendingPurchaseID = null;
    }

    #region GUI:DURING_DEVELOPER_DEBUG
    public bool debugLog = false;
    public bool debugUI = false;

    private PurchaseProduct selectedProduct;
    private void OnGUI()
    {
        if (debugUI)
        {
            GUILayout.Label(isInit ? "Init Successed!" : "Init Failed!");
            foreach (var product in PurchaseBridge.products)
            {
                // The button of the already selected product is drawn disabled, and GUI.enabled is
                // restored before the next one.
                if (selectedProduct != null && product.id == selectedProduct.id)
                    GUI.enabled = false;
                if (GUILayout.Button(product.id, GUILayout.Height(50), GUILayout.Height(100)))
                    selectedProduct = product;
                GUI.enabled = true;
            }
            GUILayout.Label("Selected Product Id:" + (selectedProduct != null ? selectedProduct.id : null));

            if (GUILayout.Button("Init", GUILayout.Height(40), GUILayout.MaxWidth(Screen.width)))
            {
                Init("https://iap.store.example/",
                        "ws://ws.store.example",
                        "YOUR_GAME_ID");
            }
            if (GUILayout.Button("Purchase Consumable", GUILayout.Height(40), GUILayout.MaxWidth(Screen.width)))
                PurchaseConsumableProduct(selectedProduct, delegate(bool didSucceed, string error)
                {
                    if (instance.debugLog)
                        Debug.Log("purchasing Consumable " + selectedProduct.id + " result: " + didSucceed);
                });
        }
    }
    #endregion
}

public class PurchaseProduct
{
    public int chargeId;            //	充值id
	
	public string id;				//	产品Id
    public string icon;             //	icon

    public string title;			//	Display Name
	public string description;		//  description

	public float rmb;				//	充值RMB金额
	public int amount;				//	获得的钻石数量
	public int extra;				//	额外赠送的钻石数量
	
	public string priceString;      //	商品显示的价格

    public bool shopped;		//	配表控制，有些商品需要隐藏掉
    
    public PurchaseProduct(int chargeId, string id, string title, float price, int amount, string icon, string description, int extra, bool shopped)
    {
        this.chargeId = chargeId;
		this.id = id;
        this.icon = icon;
        this.title = title;
        this.description = description;
        this.rmb = price;
        this.amount = amount;
        this.extra = extra;
        this.shopped = shopped;
        // price is concatenated using the current culture's float formatting, so 6 gives "6" and
        // 6.5 gives "6.5" or "6,5", followed by the fixed suffix.
        this.priceString = price + "元";
    }
}
