/*
 * Confirms upgrading one piece of equipment by one level for an essence cost. Initial stores the
 * item, computes the cost and fills the before and after icons and names. Confirming sends the
 * upgrade, and on success posts USE_ITEM_IN_SUBVIEW, which EquipmentBag uses to redraw.
 */
using UnityEngine;

public class EquipmentUpgradeWin : MonoBehaviour
{
	public UIButton btn_confrim;
	public UIButton btn_close;
	public IconBase icon_old;
	public IconBase icon_new;
	public UILabel lbl_old_name;
	public UILabel lbl_new_name;
	public UILabel lbl_title;
	public UILabel lbl_cost;
	private ItemInfo _targetItem;
	private int cost;

	private void Awake()
	{
		btn_confrim.onClick.Add(new EventDelegate(OnClickOK));
		btn_close.onClick.Add(new EventDelegate(OnClickExit));
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		// The target is dropped when the window hides, so Initial must run again before a confirm.
		_targetItem = null;
	}

	public void Initial(ItemInfo targetItem)
	{
		_targetItem = targetItem;
		ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(targetItem.item);
		if (itemProperty != null)
		{
			lbl_title.text = Localization.Get(itemProperty.name);
		}
		EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(targetItem.item);
		if (config != null)
		{
			// The cost grows geometrically with level: essence 10, factor 3 and level 1 give 10 ×
			// 3² = 90.
			cost = Mathf.RoundToInt((int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), targetItem.level + 1));
			lbl_cost.text = string.Format("(s){0}", cost);
		}
		icon_old.SetItemInfo(itemProperty, 1, targetItem.level);
		icon_new.SetItemInfo(itemProperty, 1, targetItem.level + 1);
		lbl_old_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[targetItem.level - 1], Localization.Get(itemProperty.name), MyUtils.GetQualityDisplay(targetItem.level));
		// The new name uses the next level's colour, at index level instead of level - 1.
		lbl_new_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[targetItem.level], Localization.Get(itemProperty.name), MyUtils.GetQualityDisplay(targetItem.level + 1));
		Refresh();
	}

	private void Refresh()
	{
		// Confirm is enabled only when the player has at least the cost.
		btn_confrim.isEnabled = cost <= Singleton<PlayerData>.Instance.essence;
	}

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		base.gameObject.SetActive(false);
	}

	private void OnClickOK()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		WebSocketClient.instance.EquipUpgrade(_targetItem.id, delegate(bool b)
		{
			if (b)
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
				base.gameObject.SetActive(false);
				SoundManager.PlaySFX("Sounds/sfx/battle_loot");
				return true;
			}
			return false;
		});
	}
}
