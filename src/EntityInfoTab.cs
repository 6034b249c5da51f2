/*
 * Shows one troop entry's details in a tab: its icon, localized name and property cells, plus the
 * remaining trial time when the troop is on trial. RefreshInfo stores the shown id and fills every
 * part. The close and purchase paths report back to the parent TroopArrayTab, and subclasses
 * supply the select and upgrade behavior.
 */
using System;
using UnityEngine;

public class EntityInfoTab : TabView
{
	public UIButton btn_close;
	public UIWidget bg_close;
	public TroopIcon icon;
	public UILabel name_txt;
	public UILabel trial_txt;
	public UIButton btn_upgrade;
	public UILabel upgrade_txt;
	public UIButton btn_select;
	public UILabel select_txt;
	public PropertyCell[] properties;
	public TroopArrayTab parent_page;
	public int crt_id;
	public int trial_id;

	public int CrtID
	{
		get
		{
			return crt_id;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		btn_close.onClick.Add(new EventDelegate(OnClickExit));
		btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
		btn_select.onClick.Add(new EventDelegate(OnClickSelect));
		if (bg_close != null)
		{
			UIEventListener.Get(bg_close.gameObject).onClick = OnClickBGExit;
		}
	}

	private void OnClickExit()
	{
		CloseView();
		// Closing works without a parent page; the parent's selection is cleared only when one is
		// set.
		if (parent_page != null)
		{
			parent_page.ClearID();
		}
		SoundManager.PlaySFX("Sounds/sfx/cancel");
	}

	private void OnClickBGExit(GameObject go)
	{
		OnClickExit();
	}

	protected virtual EnetityInfo GetEntityInfo(int id)
	{
		return Grid.GetEnetityInfoByID(id);
	}

	protected virtual EnetityInfo GetBattleEntityInfo(int id)
	{
		// A separate copy lets property cells compare battle values against the base entry without
		// changing the grid's shared data.
		return GetEntityInfo(id).Clone();
	}

	public virtual void RefreshInfo(int troopID, int trialId = 0)
	{
		crt_id = troopID;
		trial_id = trialId;
		EnetityInfo ei = GetEntityInfo(troopID);
		EnetityInfo entityInfo = GetBattleEntityInfo(troopID);
		icon.SetTroopID(troopID);
		name_txt.text = Localization.Get(ei.name);
		for (int i = 0; i < properties.Length; i++)
		{
			PropertyCell propertyCell = properties[i];
			propertyCell.SetTroop(entityInfo, ei);
		}
		// Only HeroInfoTab releases the clone, and only after the cells have used it.
		if (this is HeroInfoTab)
		{
			entityInfo.Release();
		}
		if (trial_txt != null)
		{
			// Trial time shows only for a positive trial id that the player still holds in
			// trialItems; otherwise the label is hidden.
			if (trialId > 0 && Singleton<PlayerData>.Instance.trialItems.ContainsKey(trialId))
			{
				DateTime expireDate = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.trialItems[trialId]);
				trial_txt.text = Localization.Get("time-left") + GetExpireTime(expireDate);
				trial_txt.gameObject.SetActive(true);
			}
			else
			{
				trial_txt.gameObject.SetActive(false);
			}
		}
	}

	protected virtual void OnClickSelect()
	{
	}

	protected virtual void OnClickUpgrade()
	{
	}

	protected void OnPurchaseFinished()
	{
		// The trial id is dropped here, because RefreshInfo defaults it to zero. parent_page must
		// be set on this path.
		RefreshInfo(crt_id);
		parent_page.OnPurchaseEntity();
	}

	protected string GetExpireTime(DateTime expireDate)
	{
		string result = string.Empty;
		int iSeconds = (int)(expireDate - Singleton<ServerData>.Instance.Now).TotalSeconds;
		TimeSpan timeSpan = new TimeSpan(0, 0, iSeconds);
		// At an hour or more, and for any span of a day or longer, the time shows as total hours
		// and minutes: 26h05m gives Days 1 and Hours 2, so 26 and 5. Below an hour the minutes are
		// rounded up, so 90 seconds shows 2.
		if (timeSpan.Hours > 0 || timeSpan.TotalDays >= 1.0)
		{
			result = Localization.Format("hour-minute", timeSpan.Hours + timeSpan.Days * 24, timeSpan.Minutes);
		}
		else
		{
			result = Localization.Format("minutes", timeSpan.Minutes + 1);
		}
		return result;
	}
}
