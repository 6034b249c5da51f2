/*
 * Hosts the shop's tab group and the platform purchase flow. The charge tab is banned while
 * PurchaseBridge reports a pending purchase. Clicking the banned tab shows the pending id in a
 * popup, or lifts the ban if the purchase has cleared. Purchase hands a product to PurchaseBridge
 * behind a loading overlay, which is hidden by the purchase callback, by a server charge message,
 * or by a timeout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shop tab page.
/// </summary>
public class ShopTabPage : TabPageBase
{
	#region TabID
	/// <summary>
	/// The tab I.
	/// </summary>
	public enum TabID
	{
		/// <summary>
		/// Declaration order sets each tab's integer id: CHARGE 0, EXCHANGE 1, SHOP 2, GOODY 3,
		/// Gift 4. GetTabById turns an id back into the enum name.
		/// </summary>
		CHARGE,
		EXCHANGE,
		SHOP,
		GOODY,
        Gift,
	}
    #endregion
	
	/// <summary>
	/// The _instance.
	/// </summary>
	static private ShopTabPage _instance;
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	static private ShopTabPage instance
	{
		// Found through HUD.FindObject on first use and cached; the static Purchase method relies
		// on it.
		get
		{
			if (_instance == null){
				_instance = HUD.instance.FindObject<ShopTabPage>();
			}
			return _instance;
		}
	}

	Coroutine loadingTimer = null;

	/// <summary>
	/// Gets the type of the tab by.
	/// </summary>
	/// <returns>The tab by I.</returns>
	/// <param name="tabID">Tab I.</param>
	protected override string GetTabById(int tabID)
	{
		return ((TabID)tabID).ToString();
	}
	protected override int RefreshTabButtonVisibility() {
		// All bans are cleared first, so the charge tab is banned only while a purchase id is
		// still pending.
		ClearBanFlag();

		if (!string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID)) {
			BanTab((int) TabID.CHARGE);
		}

		return -1;
	}
	

	protected override void Awake ()
	{
		base.Awake ();
	}

	/// <summary>
	/// Sets the current tab.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void SetCurTab(TabID id)//将GroupID设置为当前tab，同时请求显示指定的道具界面
	{
		// Skipped when the tab is already current, so OnClickTab is not run again.
		if(tab_group.CrtID != (int)id)
		{
			tab_group.SetDefaultValue((int)id);
			OnClickTab((int)id);
		}
	}
	
	/// <summary>
	/// Raises the click tab banned event.
	/// </summary>
	/// <param name="tabID">Tab I.</param>
	protected override void OnClickTabBanned(int tabID)
	{
		base.OnClickTabBanned (tabID);
		// If the pending purchase has cleared, the charge tab is unbanned. Otherwise an info popup
		// with a 400-wide content label, placed at the tab's position, shows the pending id.
		if (tabID == (int)TabID.CHARGE) {
			if (string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID)) {
				UnbanTab((int)TabID.CHARGE);
			} else {
				// show msg
				GameObject go = MyPage.RootPopUp ("ItemInfoWin");
				if (go != null) {
					ItemInfoPopup iip = go.GetComponent< ItemInfoPopup >();
					if (iip != null) {
						string title = Localization.Get("purchase-info-title");
						string info = Localization.Format ("purchase-info-content", PurchaseBridge.pendingPurchaseID);
						iip.lbl_content.width = 400;
						iip.Init(title, info, tab_group.spr_tab_array[tabID].transform.position, true);
					}
				}
			}
		} 
	}

	/// <summary>
	/// Raises the enter event.
	/// </summary>
	protected override void OnEnter() {
		base.OnEnter();

		// Removing before adding means re-entering never attaches the handler twice.
		WebSocketClient.instance.onCharge -= OnCharge;
		WebSocketClient.instance.onCharge += OnCharge;
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable() {
		if (WebSocketClient.instance != null) {
			WebSocketClient.instance.onCharge -= OnCharge;
		}
		// OnRelease is called only on the first GoodyTab found.
		foreach (TabSubviewBase tab in tab_views) {
			if (tab is GoodyTab) {
				(tab as GoodyTab).OnRelease();
				break;
			}
		}
	}

	private void ShowLoading() {
		Loading.Show (Localization.Get ("purchasing"));
		if (loadingTimer != null) { StopCoroutine (loadingTimer); }
        // The timeout is 2 seconds when M4399_Enabled is set, else purchase_loading_seconds from
        // config, 30 by default. Any running timer is stopped first, so only one timer can hide
        // the overlay.
        int t = 2;
	    if (!BuildSettings.instance.M4399_Enabled)
	    {
	        t = Grid.GetGameConfig<int>("purchase_loading_seconds", 30);
        }
		loadingTimer = StartCoroutine (LoadingTimeout (t));
	}

	private void HideLoading() {
		if (loadingTimer != null) { StopCoroutine(loadingTimer); }
		loadingTimer = null;
		Loading.Hide ();
	}

	/// <summary>
	/// Hides the overlay after the wait, even if neither the purchase callback nor a charge message
	/// has arrived.
	/// </summary>
	private IEnumerator LoadingTimeout(float seconds) {
		yield return new WaitForSeconds (seconds);
		Loading.Hide ();
		loadingTimer = null;
	}

	/// <summary>
	/// Purchase the specified targetId and product.
	/// </summary>
	/// <param name="targetId">Target identifier.</param>
	/// <param name="product">Product.</param>
	static public void Purchase(string targetId, PurchaseProduct product){
		// On Android, when BraneVioConfig's "transfer" setting is 1 (the default) and this build
		// has charging disabled, no purchase is made. An alert instead offers to open the
		// FullBuild URL, and does nothing if that URL is empty.
		PurchaseBridge.SetUserId (targetId);

		if (Application.platform == RuntimePlatform.Android) {
			bool needTransfer = BraneVioConfig.GetInt("transfer", 1) == 1;
			if (needTransfer && !BuildSettings.instance.IsChargeEnabled) {
				MobileNative.Alert (string.Empty, Localization.Get ("transfer-popup"), Localization.Get ("btn-yes"), 
				                    () => {
					string url = BraneVioConfig.FullBuild;
					if (!string.IsNullOrEmpty(url)) {
						MobileNative.ShowApp(url);
					}
				}, Localization.Get ("btn-no"), null, null, null);
				return;
			}
		}

		instance.ShowLoading ();

		PurchaseBridge.PurchaseConsumableProduct(product, delegate(bool success, string info) {
			
			print(product.id + " success: " + success + " info: " + info);
			instance.HideLoading ();
			// On failure, VerifyCancelled shows a cancel alert and UserCancelled stays silent.
			// Three payment-app error codes get fixed messages, and any other code gets the
			// localized generic error. Success shows nothing here.
			if (!success) {
				if (info == "VerifyCancelled") { 
					Alert.Init(Localization.Get("purchase-cancel")); } 
				else if (info == "UserCancelled") {

				} else {
					string error_msg;
					if (info == "PurchaseErrorAli") {
						error_msg = "支付失败！请检查支付宝是否正常或升级到新版支付宝！";
					} else if (info == "PurchaseErrorWX") {
						error_msg = "支付失败！请检查微信是否正常或升级到新版微信！";
					} else if (info == "PurchaseErrorQQ") {
						error_msg = "支付失败！请检查QQ是否正常或升级到新版QQ！";
					} else {
						error_msg = Localization.Get("purchase-error");
					}
					Alert.Init(error_msg);
				}
			}
		});
	}

	private void OnCharge(IDictionary<string, object> data) {
		// Messages carrying charge_sender are ignored; any other charge notice hides the loading
		// overlay.
		if (data.ContainsKey ("charge_sender")) {
			return;
		}
		HideLoading ();
	}

}
