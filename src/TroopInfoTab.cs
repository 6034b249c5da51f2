/*
 * Fills the troop detail tab. RefreshInfo writes the cost and usage text, the category property
 * and the detail icon, and picks which buttons show and what they say from ownership, trial state,
 * troop cards and product prices. It then lays out the list of related troops and resizes the
 * panel. OnClickSelect and OnClickUpgrade read the same states to switch the troop into the lineup
 * or start a crystal or gold purchase. Two static helpers find related troops through a four-step
 * anti type cycle, and the panel adjusts its depth on VIEW_BRING_TO_FRONT only while enabled.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class TroopInfoTab : EntityInfoTab
{
	public UILabel lbl_hint;
	public UILabel resource_txt;
	public UILabel usestat_txt;
	public PropertyCell category_property;
	public PropertyCell skill_property;
	public UIScrollView scroll_view;
	public TroopIcon anti_icon;
	/// <summary>
	/// Pool of icons built around anti_icon, reused for the related troop list.
	/// </summary>
	private ListContainer<TroopIcon> container;
	private UIPanel cur_panel;
	public UISprite spr_bg;
	public UIWidget wid_container_up;
	public UIWidget wid_container_down;

    protected override void Awake()
    {
        base.Awake();

		cur_panel = GetComponent<UIPanel>();
		if (container == null)
		{
			container = new ListContainer<TroopIcon>(anti_icon);
		}
    }

	protected override EnetityInfo GetBattleEntityInfo(int id)
	{
		// Battle info is looked up with the current player's id.
		return Grid.GetBattleEnetityInfo(
			Singleton<PlayerData>.Instance.id, id);
	}

	private void OnEnable()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	private void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="troopID">Troop I.</param>
	/// <param name="trialId">当trialId大于0的时候认为是试用，否则就是买入</param>
	public override void RefreshInfo(int troopID, int trialId = 0)
	{
		base.RefreshInfo(troopID, trialId);

		var info = GetEntityInfo(troopID);
		var battle_info = GetBattleEntityInfo(troopID);
		// A troop counts as owned when troopsInfo has an entry for its id; the usage text and the
		// buttons depend on this.
		bool exist = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(troopID);
		bool selected = Singleton<PlayerData>.Instance.IsTroopSelected(troopID);
		resource_txt.text = Localization.Format("trooptip-short", info.cost, info.population, info.income);

		category_property.SetTroop(battle_info, info);

        var icon_comp = icon as TroopDetailIcon;
        if (icon_comp != null)
        {
            icon_comp.SetDetail(battle_info);
        }

		if (usestat_txt != null)
		{
			if (exist)
			{
				// Total uses and recent uses go on two lines.
				usestat_txt.text = Localization.Get("use-total") + Singleton<PlayerData>.Instance.troopsInfo[troopID].total;
				usestat_txt.text += "\n";
				usestat_txt.text += Localization.Get("use-recent") + Singleton<PlayerData>.Instance.troopsInfo[troopID].recent_sum;
			}
			else
			{
				usestat_txt.text = string.Empty;
			}
		}

		// Owned and trial troops can't be bought, so only the use button can appear, and it hides
		// when the troop is already selected.
		if (exist || trialId > 0)
		{
			lbl_hint.gameObject.SetActive(false);
			// 购买和试用隐藏后，是否选中功能没啥用
			btn_upgrade.gameObject.SetActive(false);
			if (selected)
			{
				btn_select.gameObject.SetActive(false);
			}
			else
			{
				btn_select.normalSprite = "friends_btn_watch";
				btn_select.gameObject.SetActive(true);
				select_txt.text = Localization.Get("use");
				// Centers the select button; the buy path below moves it to x 98.
				btn_select.transform.localPosition = new Vector3(0, btn_select.transform.localPosition.y, 0);
			}
		}
		else
		{
			lbl_hint.gameObject.SetActive(true);
			int reward_day;
			// The hint has text only when this troop is the check-in reward, tinted with an NGUI
			// colour tag.
			int reward_troop = Grid.GetCheckInRewardTroop(out reward_day);
			if (troopID == reward_troop)
			{
				lbl_hint.text = string.Format("[00A9DF]{0}[-]", Localization.Format("rewarded-by-checkin",reward_day));
			}
			else
			{
				lbl_hint.text = string.Empty;
			}
			var product = Grid.GetProductWithValueID("troop",troopID);
			// Holding a troop card turns the select button into a free purchase and hides the gold
			// button, whatever the product prices.
			if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.TroopsCard) > 0)
			{
				btn_select.gameObject.SetActive(true);
				select_txt.text = string.Format("{0}\n{1}", Localization.Get("free"), Localization.Get("btn-buy"));
				btn_upgrade.gameObject.SetActive(false);
			}
			else if (product != null)
			{
				// Each price button shows only when its price is above 0. Without a product,
				// neither button appears.
				btn_upgrade.gameObject.SetActive(product.gold > 0);
				if (product.gold > 0)
				{
					upgrade_txt.text = string.Format("(g){0}\n{1}",
						product.gold,
						Localization.Get("btn-buy"));
				}
				btn_select.normalSprite = "btn_2";
				btn_select.gameObject.SetActive(product.crystal>0);
				btn_select.transform.localPosition = new Vector3(98, btn_select.transform.localPosition.y, 0);
				if (product.crystal > 0)
				{
					select_txt.text =string.Format("(c){0}\n{1}",
						product.crystal,
						Localization.Get("btn-buy"));
				}
			}
			else
			{
				btn_upgrade.gameObject.SetActive(false);
				btn_select.gameObject.SetActive(false);
			}
		}

		RefreshAntiTroop();
		RefreshSize();
	}

	/// <summary>
	/// Uses one of two fixed layouts. With the skill property visible, the background is 566 high
	/// and the containers sit at y -6 and -193; otherwise it is 526 high with -32 and -174. The x
	/// and z positions are kept.
	/// </summary>
	private void RefreshSize()
	{
		var is_skill_active = skill_property.gameObject.activeSelf;
		if (is_skill_active)
		{
			spr_bg.height = 566;
			Vector3 localPosition = wid_container_up.transform.localPosition;
			localPosition.y = -6f;
			wid_container_up.transform.localPosition = localPosition;
			localPosition = wid_container_down.transform.localPosition;
            localPosition.y = -193f;
			wid_container_down.transform.localPosition = localPosition;
		}
		else
		{
			spr_bg.height = 526;
			Vector3 localPosition = wid_container_up.transform.localPosition;
			localPosition.y = -32f;
			wid_container_up.transform.localPosition = localPosition;
			localPosition = wid_container_down.transform.localPosition;
			localPosition.y = -174f;
			wid_container_down.transform.localPosition = localPosition;
		}
	}

	private void RefreshAntiTroop()
	{
		// Also created here in case this runs before Awake.
		if (container == null)
		{
			container = new ListContainer<TroopIcon>(anti_icon);
		}

		// Reset before filling so icons from the previous troop are reused from the start.
		container.Reset();

		float start_x = 0f;
		float real_y = 0f;
		float space = 50f;

		var anti_list = GetAntiTroopList(crt_id);
		for (int i = 0; i < anti_list.Count; i++)
		{
			var icon = container.GetObject();
			container.MoveNext();
			icon.SetTroopID(anti_list[i], true, false);
			// Icons go in a row 50 apart from x 0, so the third sits at x 100. Only the inner
			// sprite is moved.
			icon.spr_icon.transform.localPosition = new Vector3(start_x, real_y, 0f);

			start_x += space;
		}
		// Icons left over from a longer earlier list are deactivated by MoveAway.
		container.UnifyRest(MoveAway);

		scroll_view.ResetPosition();
	}

	private void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}

	protected override void OnClickSelect()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		bool exist = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(crt_id);
		// For an owned or trial troop the button toggles lineup editing. From Normal it sends
		// TRY_TO_CHANGE_TROOP, enters SwitchTroop and closes this view; from any other state it
		// returns the page to Normal.
		if (exist || trial_id > 0)
		{
			if (parent_page.crtState == TroopArrayTab.State.Normal)
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.TRY_TO_CHANGE_TROOP);
				parent_page.SetState(TroopArrayTab.State.SwitchTroop);
				CloseView();
			}
			else
			{
				parent_page.SetState(TroopArrayTab.State.Normal);
			}
		}
		else
		{
			var product = Grid.GetProductWithValueID("troop",crt_id);
			if (product == null)
			{
				return;
			}
			int product_id = product.id;
			// With a troop card, the purchase is sent directly in crystal currency; the callback
			// calls OnPurchaseFinished on success and returns whether it succeeded. Without a
			// card, the crystal purchase dialog opens.
			if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.TroopsCard) > 0)
			{
				WebSocketClient.instance.Purchase(product_id, "(c)", (bool s) =>
				{
					if (s)
					{
						OnPurchaseFinished();
						return true;
					}
					else
					{
						return false;
					}
				});
			}
			else
			{
				this.ShowPurchase(product, "(c)");
			}
		}
	}

	protected override void OnClose()
	{
		base.OnClose();
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.CLOSE_TROOP_INFO);
	}

	protected override void OnClickUpgrade()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		bool exist = Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(crt_id);
		// 已拥有不处理
		if (!exist)
		{
			var product = Grid.GetProductWithValueID("troop",crt_id);
			ShowPurchase(product, "(g)");
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.TRY_TO_BUY_TROOP);
		}
	}

	private void ShowPurchase(ShopProductInfo product, string currency)
	{
		// check rewarded by checkin
		int product_value = product.value;
		int reward_day = -1;
		int reward_troop = Grid.GetCheckInRewardTroop(out reward_day);

		// If the product's value is the check-in reward troop, an alert naming the reward day
		// comes first. The purchase window then opens only from the alert's confirm action.
		if (product_value == reward_troop)
		{
			Alert.Init(
				Localization.Format("hint-rewarded-by-checkin",reward_day),
				() =>
				{
					PurchaseWin.Init(product.id, OnPurchaseFinished, currency);
				}, null, 0);
		}
		else
		{
			PurchaseWin.Init(product.id, OnPurchaseFinished, currency);
		}
	}

	/// <summary>
	/// 获取对该士卡有增益效果（增加其HP和攻击力）的士卡ID列表
	/// </summary>
	/// <returns>The anti troop list.</returns>
	/// <param name="troopID">Troop I.</param>
	public static List<int> GetAntiTroopList(int troopID)
	{
		var list = new List<int>();
		var info = Grid.GetEnetityInfoByID(troopID);
		if (info == null)
		{
			return list;
		}
		// 群敌和首领无效
		if ((int)info.antiType == (int)AntiType.FIGHT_ALL
			|| (int)info.antiType == (int)AntiType.BOSS)
		{
			return list;
		}
		int aiming_anti_type = 0;
		// Population is capped at 3, so 3 and above fall into one bucket.
		int population = Mathf.Min((int)info.population, 3);

		// The aim follows the cycle building to vehicle to soldier to fly to building; any other
		// type leaves the aim at 0.
		if ((int)info.antiType == (int)AntiType.FIGHT_BUILDING)
		{
			aiming_anti_type = (int)AntiType.FIGHT_VEHICLE;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_VEHICLE)
		{
			aiming_anti_type = (int)AntiType.FIGHT_SOLDIER;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_SOLDIER)
		{
			aiming_anti_type = (int)AntiType.FIGHT_FLY;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_FLY)
		{
			aiming_anti_type = (int)AntiType.FIGHT_BUILDING;
		}
		int mover_index = 0;
		foreach (var enetity_info in Grid.eneityInfos)
		{
			if (enetity_info.id == troopID)
			{
				continue;
			}
			if ((int)enetity_info.antiType != aiming_anti_type)
			{
				continue;
			}
			if (enetity_info.IsHero())
			{
				continue;
			}
			int the_population = Mathf.Min((int)enetity_info.population, 3);
			// Example: a population-2 troop keeps candidates of population 1, 2 and 3, while a
			// population-1 troop drops candidates of 3 and above.
			if (Mathf.Abs(population - the_population) > 1)
			{
				continue;
			}
			if (population == the_population)
			{
				// Equal populations are inserted at the front in encounter order, ahead of the
				// appended neighbours.
				list.Insert(mover_index, enetity_info.id);
				mover_index++;
			}
			else
			{
				list.Add((int)enetity_info.id);
			}
		}

		return list;
	}

    /// <summary>
    /// 获取被该士卡增益（增加其HP和攻击力）的士卡ID列表
    /// </summary>
    /// <returns>The anti troop list.</returns>
    /// <param name="troopID">Troop I.</param>
	public static List<int> GetAntiByTroopList(int troopID)
	{
		var list = new List<int>();
		var info = Grid.GetEnetityInfoByID(troopID);
		if (info == null)
		{
			return list;
		}
		// 群敌和首领无效
		if ((int)info.antiType == (int)AntiType.FIGHT_ALL
			|| (int)info.antiType == (int)AntiType.BOSS)
		{
			return list;
		}
		int aiming_anti_type = 0;
		int population = Mathf.Min((int)info.population, 3);

		// The reverse of GetAntiTroopList's cycle: building to fly, vehicle to building, soldier
		// to vehicle and fly to soldier, so each list answers the other's question.
		if ((int)info.antiType == (int)AntiType.FIGHT_BUILDING)
		{
            aiming_anti_type = (int)AntiType.FIGHT_FLY;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_VEHICLE)
		{
            aiming_anti_type = (int)AntiType.FIGHT_BUILDING;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_SOLDIER)
		{
            aiming_anti_type = (int)AntiType.FIGHT_VEHICLE;
		}
		else if ((int)info.antiType == (int)AntiType.FIGHT_FLY)
		{
            aiming_anti_type = (int)AntiType.FIGHT_SOLDIER;
		}

		// Filtering and ordering match GetAntiTroopList.
		int mover_index = 0;
		foreach (var enetity_info in Grid.eneityInfos)
		{
			if (enetity_info.id == troopID)
			{
				continue;
			}
			if ((int)enetity_info.antiType != aiming_anti_type)
			{
				continue;
			}
			if (enetity_info.IsHero())
			{
				continue;
			}
			int the_population = Mathf.Min((int)enetity_info.population, 3);
			if (Mathf.Abs(population - the_population) > 1)
			{
				continue;
			}
			if (population == the_population)
			{
				list.Insert(mover_index, enetity_info.id);
				mover_index++;
			}
			else
			{
				list.Add((int)enetity_info.id);
			}
		}

		return list;
	}

	private void OnViewBringToFront(Notification no)
	{
		// Other notification ids are ignored.
		if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
		{
			return;
		}
		var view_name = (string)no.GetInfo(0);
		// Under the shop window the panel drops to depth 25, otherwise it goes to 41; the scroll
		// panel is always set above it.
		if (view_name.Equals("ShopWin"))
		{
			cur_panel.depth = 25;
			scroll_view.panel.depth = 28;
		}
		else
		{
			cur_panel.depth = 41;
			scroll_view.panel.depth = 42;
		}
	}
}
