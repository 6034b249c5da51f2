/*
 * Collects the equipment the player picks for decomposition and shows a running essence total.
 * AddItem toggles a selection, adding a cell or removing it; clicking a cell also removes it, and
 * Confirm sends every selected id to the server. item_list and icon_list are parallel lists that
 * share indexes and must change together. Removing the last item hides the whole panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PackageDecompose : MonoBehaviour
{
	public UILabel title_txt;

	public UIGrid grid;

	public UIScrollView scrollView;

	public DecomposeCell cell;

	public UIButton confirm_btn;

	public UIButton cancel_btn;

	private List<ItemInfo> item_list = new List<ItemInfo>();

	private List<SelectIcon> icon_list = new List<SelectIcon>();

	private ListContainer<DecomposeCell> cell_container;

	/// <summary>
	/// The running essence total; Show resets it to 0, but Hide does not.
	/// </summary>
	private int _essence;

	private void Awake()
	{
		cell_container = new ListContainer<DecomposeCell>(cell, hidePrefab: true);
		confirm_btn.onClick.Add(new EventDelegate((EventDelegate.Callback)OnClickConfirm));
		cancel_btn.onClick.Add(new EventDelegate((EventDelegate.Callback)OnClickCancel));
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnClickConfirm()
	{
		List<string> list = new List<string>();
		foreach (ItemInfo item in item_list)
		{
			list.Add(item.id);
		}
		// On success, the panel is hidden (clearing the selection), subview users are notified and
		// a sound plays.
		WebSocketClient.instance.EquipDecompose(list, delegate(bool b)
		{
			if (b)
			{
				OnClickCancel();
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
				SoundManager.PlaySFX("Sounds/sfx/battle_loot");
				return true;
			}
			return false;
		});
	}

	public void OnClickCancel()
	{
		Hide();
	}

	public void Hide()
	{
		foreach (SelectIcon icon_item in icon_list)
		{
			// Every selected icon is deselected before the lists are cleared, so icons don't stay
			// marked after the panel closes.
			icon_item.isSelect = false;
		}
		item_list.Clear();
		icon_list.Clear();
		base.gameObject.SetActive(value: false);
	}

	public void Show()
	{
		item_list.Clear();
		icon_list.Clear();
		_essence = 0;
		base.gameObject.SetActive(value: true);
		cell_container.Reset();
		// Cells left over from an earlier show are moved out of view instead of destroyed.
		cell_container.UnifyRest(MyUtils.MoveAway);
		grid.Reposition();
		scrollView.SetDragAmount(1f, -1f, updateScrollbars: false);
	}

	public void AddItem(ItemInfo item, SelectIcon icon)
	{
		// Items that are not equipment are ignored; picking an already selected item removes it,
		// so AddItem acts as a toggle.
		if (!(item.type != "equipment"))
		{
			if (item_list.Contains(item))
			{
				RemoveItem(item);
				return;
			}
			EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
			float gameConfig = Grid.GetGameConfig("equip_decompose_factor", 0.7f);
			// The value is essence × compose_factor^level × decompose_factor, truncated to an int.
			// For example, with factors 3 and 0.5, an item with essence 10 at level 2 gives 10 × 9
			// × 0.5 = 45.
			float essenceAmount = (float)(int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), item.level) * gameConfig;
			int essenceValue = (int)essenceAmount;
			_essence += essenceValue;
			title_txt.text = Localization.Format("equipment-confirm-decompose", "(s)" + _essence);
			icon.isSelect = true;
			item_list.Add(item);
			icon_list.Add(icon);
			DecomposeCell decomposeCell = cell_container.GetObject();
			cell_container.MoveNext();
			decomposeCell.Init(item, essenceValue);
			// Removing before adding keeps a single handler on cells that the container reuses.
			UIEventListener.Get(decomposeCell.gameObject).onClick -= OnClickCell;
			UIEventListener.Get(decomposeCell.gameObject).onClick += OnClickCell;
			grid.Reposition();
			scrollView.panel.ResetAnchors();
			scrollView.panel.UpdateAnchors();
			if (item_list.Count <= 1)
			{
				scrollView.ResetPosition();
			}
			else
			{
				scrollView.SetDragAmount(1f, -1f, updateScrollbars: false);
			}
		}
	}

	private void RemoveItem(ItemInfo item)
	{
		// Removing the only selected item closes the panel instead of updating the total.
		if (item_list.Count == 1)
		{
			OnClickCancel();
			return;
		}
		// The same index is used for both parallel lists.
		int index = item_list.IndexOf(item);
		icon_list[index].isSelect = false;
		item_list.RemoveAt(index);
		icon_list.RemoveAt(index);
		DecomposeCell decomposeCell = cell_container.Find((DecomposeCell o) => o.id.Equals(item.id));
		if (decomposeCell != null)
		{
			// The id is cleared before the cell is freed, so a later Find or cell click no longer
			// matches it.
			decomposeCell.id = string.Empty;
			cell_container.FreeObject(decomposeCell);
			grid.Reposition();
			scrollView.RestrictWithinBounds(instant: true);
		}
		EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
		float gameConfig = Grid.GetGameConfig("equip_decompose_factor", 0.7f);
		// Recomputed with AddItem's formula, so the same amount is subtracted as was added, as
		// long as the config values have not changed.
		int essenceValue = (int)((float)(int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), item.level) * gameConfig);
		_essence -= essenceValue;
		title_txt.text = Localization.Format("equipment-confirm-decompose", "(s)" + _essence);
	}

	private void OnClickCell(GameObject go)
	{
		string s = go.GetComponent<DecomposeCell>().id;
		ItemInfo itemInfo = item_list.Find((ItemInfo m) => m.id == s);
		// A cell whose id matches no selected item, such as a freed one, is ignored.
		if (itemInfo != null)
		{
			RemoveItem(itemInfo);
		}
	}
}
