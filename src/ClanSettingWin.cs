/*
 * Shows the guild's settings tab: name, notice, join limit, signet progress toward the next guild
 * level, and the rename and upgrade buttons. Refresh copies GuildData into the widgets and enables
 * each control only for members allowed to use it. Refresh also subscribes to GUILD_SIGNET so the
 * upgrade button and progress bar follow signet changes. OnDisable unsubscribes and sends any
 * changed join limit or notice to the server. Rename and upgrade go through purchase or confirm
 * dialogs before calling the server.
 */
using UnityEngine;
using System;

public class ClanSettingWin : TabSubviewBase
{
	public UILabel name_txt;
	public UILabel set_name_txt;
	public UIButton set_name_btn;
	public UIInput notice_input;
	public UILabel limit_txt;
	public UISlider slider;
	public UIButton upgrade_btn;
	public UISprite exp_bar;
	public UILabel exp_txt;
	public UIButton btn_exit;

	/// <summary>
	/// Slider range for the join limit; Refresh sets it to 0..2000.
	/// </summary>
	private int max_value;
	private int min_value;
	/// <summary>
	/// Join limit picked on the slider, compared with GuildData on disable to decide whether to
	/// send it.
	/// </summary>
	private int value;
	private int join_limit;
	/// <summary>
	/// Set in Refresh from the join-type permission; it gates both the slider's visibility and the
	/// join-limit send on disable.
	/// </summary>
	private bool enableChangeLimit;

	private void Awake ()
	{
		set_name_btn.onClick.Add (new EventDelegate (this.OnClickRename));
		slider.onChange.Add (new EventDelegate (this.OnSliderChanged));
		upgrade_btn.onClick.Add (new EventDelegate (this.OnClickUpgradeGuild));
		btn_exit.onClick.Add (new EventDelegate (this.OnClickExit));
	}

	void Start ()
	{
		notice_input.defaultText = Localization.Get ("tap-to-type");
		MyUIInput my_input = notice_input as MyUIInput;
		if (my_input != null) {
			// Passes a newline to SetExcept, only when the input is the MyUIInput subclass.
			my_input.SetExcept ("\n");
		}
	}

	private void OnDisable ()
	{
		NotificationCenter.Instance.RemoveListener(NotificationID.GUILD_SIGNET, this.OnSignetChanged);

		// Pending edits are committed here, so closing or switching away from the tab is what
		// saves them; each edit is sent only by members allowed to make it.
		if (enableChangeLimit) {
			if (value != GuildData.Instance.joinLimit)
			{
				WebSocketClient.instance.GuildJoinLimit (value);
			}
		}
		if (GuildData.Instance.EnableChangeNotice) {
			if (notice_input.value != GuildData.Instance.notice) {
				WebSocketClient.instance.GuildNotice (notice_input.value, delegate(bool success) {
					if (success)
					{
						return true;
					}
					else
					{
						return false;
					}
				});
			}	
		}
	}

	public override void Refresh ()
	{

		name_txt.text = GuildData.Instance.name;
		set_name_txt.text = Localization.Get ("change-name");
		notice_input.value = GuildData.Instance.notice;
		// Slider maps linearly to min..max: a join limit of 500 puts the slider at 500 / 2000 =
		// 0.25.
		max_value = 2000;
		min_value = 0;
		value = GuildData.Instance.joinLimit;
		limit_txt.text = Localization.Format ("guild-join-limit", value);
		slider.value = (float)GuildData.Instance.joinLimit / (float)max_value;

		enableChangeLimit = GuildData.Instance.EnableChangeJoinType;

		set_name_btn.isEnabled = GuildData.Instance.EnableRename;
		notice_input.enabled = GuildData.Instance.EnableChangeNotice;

		slider.gameObject.SetActive (enableChangeLimit);
		RefreshExp ();
		// Called once directly so the upgrade button and bar are correct before any notification
		// arrives.
		OnSignetChanged (null);
		NotificationCenter.Instance.AddListener(NotificationID.GUILD_SIGNET, this.OnSignetChanged);
	}

	public void OnSliderChanged ()
	{
		RefreshNumber ();
	}

	void RefreshNumber ()
	{
		// Truncates toward zero: slider 0.2503 gives 0.2503 * 2000 + 0 = 500.6, stored as 500.
		value = (int)(slider.value * (max_value - min_value) + min_value);
		limit_txt.text = Localization.Format ("guild-join-limit", value);

	}

	public void OnClickRename ()
	{
		System.Action OnPaySucceed = delegate() {
			name_txt.text = GuildData.Instance.name;
		};
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		PlayerData.Instance.CheckSafetyCode (() => {
			// Rename price scales with guild level, e.g. a configured 100 at level 3 costs 300;
			// OnPaySucceed then reloads the shown name.
			int cost = (int)Grid.GetGameConfig("guild_rename_signet") * GuildData.Instance.level;
			PurchaseWin.Init2(PurchaseID.rgd, Localization.Get("change-name"), "(sig)", cost, null, OnPaySucceed);
			}
		);
	}

	void OnClickExit ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		gameObject.SetActive (false);
	}

	void RefreshExp ()
	{
		// At or above the max level there is no next cost, so the bar is shown full.
		bool is_more = GuildData.Instance.level >= Grid.GuildLevelMax;
		if (is_more) {
			exp_txt.text = Localization.Get("max-level");
			exp_bar.fillAmount = 1;
		}
		else {
			int upgrade_signet = Grid.GetGuildUpgradeSignet(GuildData.Instance.level);
			exp_txt.text = string.Format("(sig){0}/{1}", GuildData.Instance.signet, upgrade_signet);
			// Fill is the fraction of the next level's cost held, e.g. 150 of 300 signets gives
			// 0.5.
			exp_bar.fillAmount = (float)GuildData.Instance.signet / (float)upgrade_signet;
		}
	}

	void OnSignetChanged (Notification no)
	{
		// The button needs both the upgrade permission and enough signets for the current level's
		// cost.
		if (GuildData.Instance.EnableUpgradeGuild && GuildData.Instance.signet >= Grid.GetGuildUpgradeSignet(GuildData.Instance.level))
		{
			upgrade_btn.isEnabled = true;
		}
		else
		{
			upgrade_btn.isEnabled = false;
		}
		RefreshExp ();
	}

	void OnClickUpgradeGuild ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		int cost = Grid.GetGuildUpgradeSignet (GuildData.Instance.level);
		// The server level-up request is sent only from the confirm callback of the cost alert.
		Alert.Init (Localization.Format("purchase-cost", string.Format("(sig){0}", cost)), delegate() {
				WebSocketClient.instance.GuildLevelup(delegate(bool s) {
					if (s)
						SoundManager.PlaySFX ("Sounds/sfx/battle_loot");
					return true;
				});
			});
	}
}
