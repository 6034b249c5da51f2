/*
 * Edits one hero's equipment slots as a draft and sends it to the server only when it changes.
 * Initial copies the hero's current slot contents into two maps: oldEquipmentDic is the baseline
 * and newEquipmentDic is the draft. Slot clicks, bag icon clicks and unload change only the draft,
 * while RefreshEquip redraws the slots and RefreshScrollview lists the equipment still free to
 * pick. On exit the draft is compared with the baseline. Notifications keep the slots current
 * after loads and upgrades, and they set panel depths when another view comes to the front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EquipmentBag : MonoBehaviour
{
	public UISprite spr_selected;
	public EquipPos[] equipPosList;
	public IconBase cur_icon;
	public UILabel lbl_description;
	public UIButton btn_upgrade;
	public UIButton btn_unload;
	public UIScrollView scrollview;
	public IconBase equipmentIcon;
	public UIWidget drag;
	public Transform cover;
	public UIButton btn_exit;
	public EquipmentUpgradeWin equip_upgrade_view;
	private ListContainer<IconBase> cell_container;
	private int heroID;
	private string curPos;
	private UIPanel cur_panel;
	/// <summary>
	/// Maps each visible bag icon to its item so click handlers can look up what was tapped. It is
	/// rebuilt on every RefreshScrollview.
	/// </summary>
	private Dictionary<GameObject, ItemInfo> icon_index_dic = new Dictionary<GameObject, ItemInfo>();
	private Dictionary<string, string> oldEquipmentDic = new Dictionary<string, string>();
	private Dictionary<string, string> newEquipmentDic = new Dictionary<string, string>();
	/// <summary>
	/// Holds the resting local position of each slot. It is captured once in Awake so slots can be
	/// put back after the equip animation.
	/// </summary>
	private Dictionary<string, Vector3> seatPosDic = new Dictionary<string, Vector3>();
	private string targetItemUid;

	private void Awake()
	{
		cell_container = new ListContainer<IconBase>(equipmentIcon);
		cur_panel = GetComponent<UIPanel>();
		btn_unload.onClick.Add(new EventDelegate(OnClickUnload));
		btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
		UIEventListener.Get(cover.gameObject).onClick += OnClickBG;
		EquipPos[] array = equipPosList;
		foreach (EquipPos equipPos in array)
		{
			equipPos.onClickEquip = OnClickEquipPos;
			seatPosDic[equipPos.pos] = equipPos.transform.localPosition;
		}
	}

	private void OnEnable()
	{
		// The listeners exist only while the bag is active; OnDisable removes the same three.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipUpgrade);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	private void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipUpgrade);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	public void Initial(int heroID, string pos)
	{
		base.gameObject.SetActive(true);
		this.heroID = heroID;
		// Cleared so that SelectPos below does not skip the requested slot as already selected,
		// and so SetTargetItem redraws from scratch.
		curPos = string.Empty;
		targetItemUid = string.Empty;
		icon_index_dic.Clear();
		oldEquipmentDic.Clear();
		newEquipmentDic.Clear();
		equip_upgrade_view.gameObject.SetActive(false);
		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
		for (int i = 0; i < equipPosList.Length; i++)
		{
			string text = equipPosList[i].pos;
			// Missing or empty slots are stored as empty strings, so later Equals comparisons and
			// key lookups never meet a null value or a missing key.
			if (heroInfo.equip.ContainsKey(text) && !string.IsNullOrEmpty(heroInfo.equip[text]))
			{
				oldEquipmentDic[text] = heroInfo.equip[text];
				newEquipmentDic[text] = heroInfo.equip[text];
			}
			else
			{
				oldEquipmentDic[text] = string.Empty;
				newEquipmentDic[text] = string.Empty;
			}
			// Puts back any slot left mid-flight by an earlier equip tween, and removes the tween
			// so it cannot keep moving the slot.
			equipPosList[i].transform.localPosition = seatPosDic[text];
			TweenPosition component = equipPosList[i].GetComponent<TweenPosition>();
			if (component != null)
			{
				UnityEngine.Object.DestroyImmediate(component);
			}
		}
		RefreshEquip();
		SelectPos(pos);
		RefreshScrollview();
	}

	private void OnClickEquipPos(string pos)
	{
		SelectPos(pos);
	}

	private void OnEquipLoad(Notification no)
	{
		RefreshEquip();
	}

	private void OnEquipUpgrade(Notification no)
	{
		RefreshEquip();
		// Cleared first because SetTargetItem returns early when given the uid it already targets;
		// clearing forces the upgraded item's level and description to redraw.
		string uuid = targetItemUid;
		targetItemUid = string.Empty;
		SetTargetItem(uuid);
	}

	private void RefreshEquip()
	{
		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
		for (int i = 0; i < equipPosList.Length; i++)
		{
			string key = equipPosList[i].pos;
			// Slots missing from the hero's equip map are shown empty instead of being read from
			// the draft.
			if (heroInfo.equip.ContainsKey(key))
			{
				equipPosList[i].Init(heroID, newEquipmentDic[key]);
			}
			else
			{
				equipPosList[i].Init(heroID, null);
			}
		}
	}

	private void SelectPos(string pos)
	{
		if (curPos.Equals(pos))
		{
			return;
		}
		curPos = pos;
		EquipPos equipPos = null;
		for (int i = 0; i < equipPosList.Length; i++)
		{
			EquipPos equipPos2 = equipPosList[i];
			if (!(equipPos2 == null) && equipPos2.pos.Equals(pos))
			{
				equipPos = equipPos2;
				break;
			}
		}
		if (equipPos == null)
		{
			// An unknown slot hides the selection marker and clears the detail panel.
			spr_selected.transform.SetParent(base.transform);
			spr_selected.gameObject.SetActive(false);
			SetTargetItem(string.Empty);
			return;
		}
		spr_selected.transform.SetParent(equipPos.transform.parent);
		spr_selected.transform.localPosition = equipPos.transform.localPosition;
		spr_selected.gameObject.SetActive(true);
		SetTargetItem(newEquipmentDic[pos]);
	}

	private EquipPos GetPosCom(string pos)
	{
		for (int i = 0; i < equipPosList.Length; i++)
		{
			EquipPos equipPos = equipPosList[i];
			if (!(equipPos == null) && equipPos.pos.Equals(pos))
			{
				return equipPos;
			}
		}
		return null;
	}

	private void RefreshScrollview(bool resetPos = true)
	{
		cell_container.Reset();
		icon_index_dic.Clear();
		int num = 0;
		int num2 = 0;
		// Grid cell spacing in x and y; each row holds four icons.
		int num3 = 118;
		int num4 = 113;
		List<ItemInfo> package = Singleton<PlayerData>.Instance.package;
		package.Sort();
		int num5 = 1;
		foreach (ItemInfo item in package)
		{
			ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(item.item);
			if (itemProperty == null)
			{
				continue;
			}
			string type = itemProperty.type;
			if (type == "equipment")
			{
				// An equipped item is listed only if it started on this hero, and any item already
				// in a draft slot is hidden, so one item cannot fill two slots.
				if (item.equipped != 0 && !oldEquipmentDic.ContainsValue(item.id))
				{
					continue;
				}
				if (newEquipmentDic.ContainsValue(item.id))
				{
					continue;
				}
				IconBase iconBase = cell_container.GetObject();
				cell_container.MoveNext();
				iconBase.SetItemInfo(item);
				UIEventListener.Get(iconBase.gameObject).onClick = OnClickEquipIcon;
				icon_index_dic[iconBase.gameObject] = item;
				iconBase.gameObject.SetActive(true);
				iconBase.transform.localPosition = new Vector3(num, num2);
				// num5 is the 1-based index of the cell just placed; after every fourth cell the
				// next row starts.
				if (num5 % 4 == 0)
				{
					num2 -= num4;
					num = 0;
				}
				else
				{
					num += num3;
				}
				num5++;
			}
		}
		// The drag area height covers all rows. With 4 items num2 ends at -113, so the height is
		// 113. With 5 items num5 ends at 6, so the height is 113 + 113 = 226. With no items it is
		// 0.
		if (num5 % 4 == 1)
		{
			drag.height = -num2;
		}
		else
		{
			drag.height = -num2 + num4;
		}
		cell_container.UnifyRest();
		if (resetPos)
		{
			scrollview.ResetPosition();
		}
	}

	private void OnClickEquipIcon(GameObject go)
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		ItemInfo itemInfo = icon_index_dic[go];
		if (CheckEquipmentTypeLimit(itemInfo))
		{
			Alert.Init(Localization.Format("equipment-equip-limit", GlobalConfig.EQUIPMENT_TYPE_LIMIT));
			return;
		}
		newEquipmentDic[curPos] = itemInfo.id;
		RefreshEquip();
		EquipPos posCom = GetPosCom(curPos);
		// Places the slot at the tapped icon's spot, converted into the slot parent's space
		// through the scroll view offset, and then tweens it back to its seat.
		posCom.transform.localPosition = go.transform.localPosition + scrollview.transform.localPosition - posCom.transform.parent.localPosition;
		TweenPosition.Begin(posCom.gameObject, 0.2f, seatPosDic[curPos]);
		// Passing false keeps the scroll position while the chosen item drops out of the list.
		RefreshScrollview(false);
		SetTargetItem(itemInfo.id);
	}

	private bool CheckEquipmentTypeLimit(ItemInfo equip)
	{
		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
		if (heroInfo.equip == null)
		{
			return false;
		}
		ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(equip.item);
		int value = itemProperty.GetValue("type", 0);
		// The count starts at one for the candidate itself. Each other slot holding an item of the
		// same type value adds one, and the current slot is skipped because the candidate replaces
		// it. With a limit of 2 and two other slots of that type, num reaches 3 and equipping is
		// refused.
		int num = 1;
		foreach (KeyValuePair<string, string> item in newEquipmentDic)
		{
			if (item.Key.Equals(curPos))
			{
				continue;
			}
			if (string.IsNullOrEmpty(item.Value))
			{
				continue;
			}
			ItemInfo itemInfo = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => obj.id.Equals(item.Value));
			if (itemInfo == null)
			{
				continue;
			}
			ItemProperty itemProperty2 = Singleton<ItemConfig>.Instance.GetItemProperty(itemInfo.item);
			int value2 = itemProperty2.GetValue("type", 0);
			if (value2 == value)
			{
				num++;
				if (num > GlobalConfig.EQUIPMENT_TYPE_LIMIT)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void SetTargetItem(string uuid)
	{
		// Clears the detail panel. targetItemUid then equals uuid, so the check below returns.
		if (string.IsNullOrEmpty(uuid))
		{
			targetItemUid = uuid;
			cur_icon.SetItemInfo(null);
			lbl_description.text = string.Empty;
			btn_unload.gameObject.SetActive(false);
			btn_upgrade.gameObject.SetActive(false);
		}
		if (targetItemUid.Equals(uuid))
		{
			return;
		}
		ItemInfo itemInfo = Singleton<PlayerData>.Instance.FindItemInPackage(uuid);
		if (itemInfo == null)
		{
			return;
		}
		targetItemUid = uuid;
		btn_upgrade.gameObject.SetActive(true);
		btn_unload.gameObject.SetActive(true);
		// The upgrade button stays visible but is disabled at the maximum level.
		btn_upgrade.isEnabled = itemInfo.level < GlobalConfig.EQUIPMENT_LEVEL_MAX;
		ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(itemInfo.item);
		cur_icon.SetItemInfo(itemInfo);
		// The colour tag is indexed by level - 1, so the level must be at least 1.
		cur_icon.lbl_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[itemInfo.level - 1], Localization.Get(itemProperty.name), MyUtils.GetQualityDisplay(itemInfo.level));
		EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(itemInfo.item);
		if (config != null)
		{
			lbl_description.text = string.Format("[5EB4A9]{0}[-]", config.GetEffectDesc(itemInfo.level));
		}
	}

	private void OnClickUnload()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if (newEquipmentDic.ContainsKey(curPos))
		{
			newEquipmentDic[curPos] = string.Empty;
			SetTargetItem(string.Empty);
			RefreshScrollview(false);
			RefreshEquip();
		}
	}

	private void OnClickUpgrade()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		ItemInfo targetItem = Singleton<PlayerData>.Instance.FindItemInPackage(targetItemUid);
		equip_upgrade_view.gameObject.SetActive(true);
		equip_upgrade_view.Initial(targetItem);
	}

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		bool flag = false;
		foreach (KeyValuePair<string, string> item in oldEquipmentDic)
		{
			// Any slot whose draft differs from the baseline means the server must be updated.
			if (!item.Value.Equals(newEquipmentDic[item.Key]))
			{
				flag = true;
				break;
			}
		}
		if (flag)
		{
			HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (int i = 0; i < equipPosList.Length; i++)
			{
				string key = equipPosList[i].pos;
				// Only slots found in the hero's equip map are sent.
				if (heroInfo.equip.ContainsKey(key))
				{
					dictionary[key] = newEquipmentDic[key];
				}
			}
			WebSocketClient.instance.EquipSet(heroID, dictionary, delegate(bool b)
			{
				if (b)
				{
					base.gameObject.SetActive(false);
					Singleton<NotificationCenter>.Instance.Notify(NotificationID.EQUIP_LOAD);
				}
				else
				{
					// On failure the bag is rebuilt from the hero's stored equipment, which drops
					// the draft, and the bag stays open.
					Initial(heroID, curPos);
				}
				return false;
			});
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OnClickBG(GameObject go)
	{
		OnClickExit();
	}

	private void OnViewBringToFront(Notification no)
	{
		if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
		{
			return;
		}
		string text = (string)no.GetInfo(0);
		if (text.Equals("ShopWin"))
		{
			// The scroll view panel is kept one depth above the bag's panel, and the lower pair is
			// used while the shop is in front.
			cur_panel.depth = 30;
			scrollview.panel.depth = 31;
		}
		else
		{
			cur_panel.depth = 41;
			scrollview.panel.depth = 42;
		}
	}
}
