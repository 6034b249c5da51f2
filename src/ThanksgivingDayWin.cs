/*
 * Shows the type-8 activity, which has daily login rewards and charge-threshold rewards.
 * RefreshActivityView reads the reward layout from the activity's value1 and value2 and the
 * player's progress from PlayerData.activity. From these it works out which day is current and
 * whether that day is claimed. OnClickDailyReward claims only that current day and updates its
 * node in place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ThanksgivingDayWin : MonoBehaviour {
	public UILabel desc_txt;
	public UILabel charge_desc_txt;
	public UIScrollView scrool;

	public InterfaceBinder[] icon_nodes;

	/// <summary>
	/// This maps each reward node's object to its array position, so one click handler can tell
	/// which day was tapped.
	/// </summary>
	private Dictionary<GameObject, int> node_index;

	private int crtDailyBonusIndex;
	private bool hasReceived;

	public ChargeBonus chargeItem;
	private ListContainer<ChargeBonus> charge_container;

	void Awake() {
		charge_container = new ListContainer<ChargeBonus>(chargeItem);

		node_index = new Dictionary<GameObject, int>();
		for (int i = 0; i < icon_nodes.Length; ++i) {
			InterfaceBinder node = icon_nodes[i];
			UIEventListener.Get(node.gameObject).onClick += OnClickDailyReward;
			node_index.Add(node.gameObject, i);
		}
	}

	void OnEnter() {
		RefreshActivityView();
	}

	void RefreshActivityView() {
		ActivityInfo activityInfo = Grid.GetActivityByType(8);

		desc_txt.text = Localization.Format("activity-date", DataParser.ParseDateTime(activityInfo.begin).ToShortDateString(), DataParser.ParseDateTime(activityInfo.end).ToShortDateString());
		desc_txt.text += "\n" + Localization.Get("activity-login-bonus");

		List<string> dailyBonusList = DataParser.DeserializeObject<List<string>>(activityInfo.value1);

		crtDailyBonusIndex = 0;
		hasReceived = false;

		int totalCharge = 0;
		List<int> hasGotLuxuryBonus = null;
		if (Singleton<PlayerData>.Instance.activity.ContainsKey(activityInfo.id)) {
			Dictionary<string, Dictionary<string, object>> progress = DataParser.ToObject<Dictionary<string, Dictionary<string, object>>>(Singleton<PlayerData>.Instance.activity[activityInfo.id]);
			if (progress.ContainsKey("login")) {
				// If the last claim is later than today's midnight, the claim happened today. For
				// example, 3 days claimed today highlights index 2 as collected. If the last claim
				// was yesterday, index 3 is claimable. After 7 days the last day stays shown as
				// collected.
				int days = Convert.ToInt32(progress["login"]["days"]);
				if (days > 0) {
					DateTime lastDate = DataParser.ParseDateTime(progress["login"]["dt"]);
					if (days >= 7 || lastDate > DateTime.Now.Date) {
						// highlight已领取的最后一天
						crtDailyBonusIndex = days - 1;
						hasReceived = true;
					} else {
						// 表示今天可以领取
						crtDailyBonusIndex = days;
						hasReceived = false;
					}
				}
			}

			if (progress.ContainsKey("charge")) {
				totalCharge = Convert.ToInt32(progress["charge"]["value"]);
				hasGotLuxuryBonus = DataParser.ToObject<List<int>>(progress["charge"]["get"]);
			}
		}

		charge_desc_txt.text = (Localization.Get("activity-charge-bonus") + "\n" + Localization.Format("charge-reach", totalCharge));

		for (int i = 0; i < dailyBonusList.Count; ++i) {
			// Each daily entry is "kind|label", and kind "c" selects the crystal sprite. The
			// entries are matched to icon_nodes by position.
			string[] splitStr = dailyBonusList[i].Split('|');

			icon_nodes[i].sprites[1].spriteName = splitStr[0].Equals("c") ? "charge_crystals1" : "signin_reward_3";

			icon_nodes[i].labels[0].text = splitStr[1];
			// Days before the current one show as collected, the current one shows as collected or
			// in bright claim text, and later days show in dim claim text.
			if (i < crtDailyBonusIndex || (i == crtDailyBonusIndex && hasReceived)) {
				icon_nodes[i].labels[1].text = string.Format("[FF325D]{0}[-]", Localization.Get("has-get"));
			} else if (i == crtDailyBonusIndex) {
				icon_nodes[i].labels[1].text = string.Format("[FFE8C1]{0}[-]", Localization.Get("btn-get"));
			} else {
				icon_nodes[i].labels[1].text = string.Format("[BDB0B0]{0}[-]", Localization.Get("btn-get"));
			}
			icon_nodes[i].sprites[0].spriteName = i == crtDailyBonusIndex ? "signin_select_frame" : "signin_frame";
			icon_nodes[i].sprites[0].color = (i == crtDailyBonusIndex && hasReceived) ? Color.gray : Color.white;
		}

		scrool.ResetPosition();

		charge_container.Reset();

		// Each key is a charge threshold, parsed to int. The rows stack 56 units apart from the
		// template's height. For example, the third row sits at the template's y minus 112.
		Dictionary<string, Dictionary<string, int>> chargeBonus = DataParser.DeserializeObject<Dictionary<string, Dictionary<string, int>>> (activityInfo.value2);
		int distance = 0;
		Dictionary<string, Dictionary<string, int>>.Enumerator enumerator = chargeBonus.GetEnumerator();
		while (enumerator.MoveNext()) {
			var node = charge_container.GetObject();
			charge_container.MoveNext();
			node.Initial(int.Parse(enumerator.Current.Key), enumerator.Current.Value, totalCharge, hasGotLuxuryBonus);
			node.transform.localPosition = new Vector3(0, chargeItem.transform.localPosition.y - distance * 56, 0f);
			node.gameObject.SetActive(true);
			++distance;
		}
		// Leftover pooled rows from an earlier refresh are hidden.
		charge_container.UnifyRest(MoveAway);
	}

	void OnClickDailyReward(GameObject go) {
		int id = node_index[go];
		// Only the current, unclaimed day sends a claim. On success just that node is restyled,
		// and the rest of the view is not rebuilt.
		if (id == crtDailyBonusIndex && !hasReceived) {
			WebSocketClient.instance.Activity(8, "login", 0, b => {
				if (b) {
					hasReceived = true;
					icon_nodes[id].labels[1].text = string.Format("[FF0000]{0}[-]", Localization.Get("has-get"));
					icon_nodes[id].sprites[0].color = Color.gray;
					return true;	
				}
				return false;
			});
		}
	}

	private void MoveAway(MonoBehaviour unused) {
		unused.gameObject.SetActive(false);
	}

	public void OnClickExit() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}
}
