/*
 * Shows a shared prize pool that players buy shares of with crystals, and lets the player buy
 * more. RefreshView rebuilds every label, the progress bar and the buyer log from
 * ServerData.snatchInfo, and it runs on Refresh and on each SNATCH_INFO notification. A
 * SNATCH_UPDATE notification only asks the server for snatch data. OnClickPay opens a quantity
 * picker whose callback checks crystals, then pays and refreshes. itemId, payNum, freeNum and
 * price are stored by RefreshView for OnClickPay, so the view must have refreshed at least once
 * before a purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SnatchWin : TabSubviewBase {
	public UILabel lbl_desc;
	public IconBase icon_prize;
	public UILabel lbl_amount;
	public UILabel lbl_left;
	public UILabel lbl_status;
	public UIButton btn_pay;
	public UISprite spr_bar;
	public UILabel lbl_current;
	public UITextList list_txt;

	private int itemId;
	private int payNum;
	private int freeNum;
	private int price;
	private List<Dictionary<string, object>> payList = new List<Dictionary<string, object>>();

	void Awake() {
		// The handler is added once in Awake, so a purchase click gives one OnClickPay call.
		btn_pay.onClick.Add(new EventDelegate(OnClickPay));
	}

	public override void Refresh() {
		RefreshView();
	}
	
	void OnEnable() {
		// The listeners exist only while the object is enabled, and OnDisable removes the same
		// pair.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SNATCH_INFO, OnSnatchInfo);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SNATCH_UPDATE, OnSnatchUpdate);
	}
	
	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SNATCH_INFO, OnSnatchInfo);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SNATCH_UPDATE, OnSnatchUpdate);
	}

	void OnSnatchUpdate(Notification no) {
		// The callback hands back the success flag unchanged and touches no UI; the view redraws
		// only when SNATCH_INFO arrives.
		WebSocketClient.instance.GetSnatch(b => { return b; });
	}

	void OnSnatchInfo(Notification no) {
		RefreshView();
	}

	void RefreshView() {
		// Without snatch data there is nothing to draw, so the enclosing ActivityWin page is
		// closed.
		if (Singleton<ServerData>.Instance.snatchInfo == null) {
			MyPage.RootPopDown("ActivityWin");
			return;
		}

		// The list is cleared first because the last-winner line and the log are appended below,
		// and without this each refresh would stack another copy.
		list_txt.Clear();

		itemId = 0;
		int itemNum = 1;
		// The prize item is either "id_count" or a bare id. For example, "1005_3" gives itemId
		// 1005 and itemNum 3, and "1005" keeps the default itemNum of 1. A count that fails to
		// parse becomes 0, because TryParse writes 0 on failure.
		string itemStr = Convert.ToString(Singleton<ServerData>.Instance.snatchInfo.prize["item"]);
		if (itemStr.Contains("_")) {
			string[] sp = itemStr.Split('_');
			int.TryParse(sp[0], out itemId);
			int.TryParse(sp[1], out itemNum);
		} else {
			int.TryParse(itemStr, out itemId);
		}
		// payNum is the total number of shares in the pool, and price is the crystal cost of one
		// share.
		payNum = Convert.ToInt32(Singleton<ServerData>.Instance.snatchInfo.prize["num"]);
		price = Convert.ToInt32(Singleton<ServerData>.Instance.snatchInfo.prize["price"]);
		ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(itemId);
		icon_prize.SetIconInfo(string.Format("item{0}", prop.id), itemNum, IconBase.Shape.Square);
		lbl_desc.text = Localization.Format("snatch-desc", price, Localization.Get(prop.name));

		int selfPay = Singleton<ServerData>.Instance.snatchInfo.selfPay;
		int totalPay = Singleton<ServerData>.Instance.snatchInfo.payNum;
		string log = Localization.Get("snatch-current");
		if (Singleton<ServerData>.Instance.snatchInfo.playerPay != null) {
			payList = new List<Dictionary<string, object>>(Singleton<ServerData>.Instance.snatchInfo.playerPay.Values);
		} else {
			payList = new List<Dictionary<string, object>>();
		}
		// Buyers are sorted in ascending order of their "index" and then read back to front, so
		// the log shows the highest index first.
		payList.Sort((a, b) => {
			int index1 = Convert.ToInt32(a["index"]);
			int index2 = Convert.ToInt32(b["index"]);
			return index1.CompareTo(index2);
		});
		for (int i = payList.Count - 1; i >= 0; --i) {
			log += string.Format("{0} {1}\n", MyUtils.NicknameHide(MyUtils.NicknameFormat((string)payList[i]["name"])), Localization.Format("total-amount", payList[i]["num"]));
		}

		// For example, payNum 120 and totalPay 30 give 90 shares left and a bar fill of 0.25.
		freeNum = payNum - totalPay;
		spr_bar.fillAmount = (float)totalPay / payNum;
		lbl_amount.text = Localization.Format("total-amount", payNum);
		lbl_left.text = Localization.Format("left-number", freeNum);
		// The status line shows the player's own share count once they have bought any, and
		// otherwise shows a prompt to join.
		if (selfPay > 0) {
			lbl_status.text = Localization.Format("snatch-info", selfPay);
		} else {
			lbl_status.text = Localization.Get("snatch-mobilization");
		}

		// An id of 0 or less counts as "no previous winner". When there is one, a blank line
		// separates the winner line from the log.
		if (Singleton<ServerData>.Instance.snatchInfo.lastWinner != null && Singleton<ServerData>.Instance.snatchInfo.lastWinner.id > 0) {
			list_txt.Add(Localization.Format("snatch-last-winner", MyUtils.NicknameHide(MyUtils.NicknameFormat(Singleton<ServerData>.Instance.snatchInfo.lastWinner.name))));
			list_txt.Add(" ");
		}
		list_txt.Add(log);
	}

	void OnClickPay() {
		// A maintenance flag of 1 stops the purchase before any sound or popup.
		if (Singleton<ServerData>.Instance.guildMaintenance == 1) {
			Alert.Init(Localization.Get("system-maintenance"));
			return;
		}
		SoundManager.PlaySFX("Sounds/sfx/decide");
		var pageObj = MyPage.RootPopUp("DonateWin");
		DonateWin donateWin = pageObj.GetComponent<DonateWin>();
		donateWin.Initial (Localization.Get ("activity-snatch"), 
			string.Empty, 
			freeNum > 100 ? 100 : freeNum, 
			1, 
			(int num) => {
				// With 5 shares at price 20 the cost is 100. If the player holds 80 crystals, the
				// alert closes all popups and then requests the charge screen.
				if (num * price > Singleton<PlayerData>.Instance.crystal) {
					Alert.Init(Localization.Get("not-enough-crystal"), () => {
						MyPage.RootPopClear();
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
					});
				} else {
					// The request targets the current pool's id. A successful payment redraws
					// through Refresh, and a failure leaves the view as it is.
					WebSocketClient.instance.PaySnatch(Singleton<ServerData>.Instance.snatchInfo.id, num, s => {
						if (s) {
							Refresh();
							return true;
						}
						return false;
					});
				}
			}, 0f, "snatch" + price.ToString()); 
	}

}
