/*
 * Shows a window for breaking down one equipment item, where the player chooses between a gold
 * payout and an essence payout. Initial stores the item, fills both reward icons from the item and
 * equipment configs, selects essence and calls Refresh. Refresh then moves the selection sprite
 * onto the chosen button and enables confirm. Initial must run before confirm, since OnClickOK
 * reads _targetItem and OnDisable clears it. Confirming sends a sale or decompose request and
 * hides the window on success.
 */
using UnityEngine;

public class EquipmentDecomposeWin : MonoBehaviour
{
	private enum Case
	{
		none = 0,
		gold = 1,
		ess = 2
	}

	public UIButton btn_confrim;
	public UIButton btn_gold;
	public UIButton btn_ess;
	public UIButton btn_close;
	public UISprite spr_select;
	public IconBase icon_gold;
	public IconBase icon_ess;
	public UILabel lbl_title;
	private Case _selectCase;
	/// <summary>
	/// Set only by Initial and cleared when the window is disabled, so each reopening needs a fresh
	/// Initial call.
	/// </summary>
	private ItemInfo _targetItem;

	private void Awake()
	{
		// Handlers are added once in Awake, so repeated Initial calls do not stack click handlers.
		btn_confrim.onClick.Add(new EventDelegate(OnClickOK));
		btn_gold.onClick.Add(new EventDelegate(OnClickGold));
		btn_ess.onClick.Add(new EventDelegate(OnClickEss));
		btn_close.onClick.Add(new EventDelegate(OnClickExit));
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		_targetItem = null;
	}

	public void Initial(ItemInfo targetItem)
	{
		_targetItem = targetItem;
		btn_gold.isEnabled = true;
		btn_ess.isEnabled = true;
		ItemProperty itemProperty = Singleton<ItemConfig>.Instance.GetItemProperty(targetItem.item);
		if (itemProperty != null)
		{
			// Gold value scales linearly with level: sale 100 at level 3 gives 300.
			icon_gold.SetIconInfo("g", (int)itemProperty.sale * targetItem.level, IconBase.Shape.Square);
			lbl_title.text = Localization.Get(itemProperty.name);
		}
		EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(targetItem.item);
		if (config != null)
		{
			float gameConfig = Grid.GetGameConfig("equip_decompose_factor", 0.7f);
			// Essence scales exponentially with level, then the decompose factor: essence 10,
			// factor 3, level 2, default 0.7 gives 10*9*0.7 = 63.
			int iconValue = (int)((int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), targetItem.level) * gameConfig);
			icon_ess.SetIconInfo("item31", iconValue, IconBase.Shape.Square);
		}
		// Essence is the default choice each time the window opens.
		_selectCase = Case.ess;
		Refresh();
	}

	private void Refresh()
	{
		switch (_selectCase)
		{
		case Case.none:
			spr_select.gameObject.SetActive(false);
			btn_confrim.isEnabled = false;
			break;
		case Case.gold:
			spr_select.gameObject.SetActive(true);
			// Reparenting and then zeroing localPosition centres the sprite on the chosen button,
			// whatever its previous parent was.
			spr_select.transform.SetParent(btn_gold.transform);
			spr_select.transform.localPosition = Vector3.zero;
			btn_confrim.isEnabled = true;
			break;
		case Case.ess:
			spr_select.gameObject.SetActive(true);
			spr_select.transform.SetParent(btn_ess.transform);
			spr_select.transform.localPosition = Vector3.zero;
			btn_confrim.isEnabled = true;
			break;
		}
	}

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		// Hiding the window runs OnDisable, which drops the item reference.
		base.gameObject.SetActive(false);
	}

	private void OnClickGold()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		_selectCase = Case.gold;
		Refresh();
	}

	private void OnClickEss()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		_selectCase = Case.ess;
		Refresh();
	}

	private void OnClickOK()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// With nothing selected, confirm does nothing beyond the click sound.
		if (_selectCase == Case.none)
		{
			return;
		}
		// The server request waits for the safety code check to complete.
		Singleton<PlayerData>.Instance.CheckSafetyCode(delegate
		{
			if (_selectCase == Case.gold)
			{
				WebSocketClient.instance.SaleItem(_targetItem.id, 1, delegate(bool b)
				{
					if (b)
					{
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
						base.gameObject.SetActive(false);
						return true;
					}
					// On failure the window stays open with its selection kept, so the player can
					// confirm again.
					return false;
				});
			}
			else if (_selectCase == Case.ess)
			{
				WebSocketClient.instance.EquipDecompose(_targetItem.id, delegate(bool b)
				{
					if (b)
					{
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
						base.gameObject.SetActive(false);
						// The loot sound plays only for a successful decompose, not for a sale.
						SoundManager.PlaySFX("Sounds/sfx/battle_loot");
						return true;
					}
					return false;
				});
			}
		});
	}
}
