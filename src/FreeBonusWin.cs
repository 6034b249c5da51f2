using UnityEngine;

/// <summary>
/// Tab page for free rewards with four tabs: check-in (0), invite (1), free gold (2) and WeChat
/// (3). RefreshTabButtonVisibility shows each tab from game mode, config flags, VIP rights and ad
/// support, and picks which tab to open. OnClickTab sets the title to match the chosen tab. While
/// enabled, the page listens for SHOW_HINT_WORDS and shows the text on a label that floats up and
/// fades out.
/// </summary>
public class FreeBonusWin : TabPageBase {

	public UILabel lbl_save_qr_info;
	public UILabel lbl_title;

	private TweenPosition save_info_pos_tween;
	private TweenAlpha save_info_alpha_tween;

	protected override int RefreshTabButtonVisibility () {

		int visible_tab_id = -1;

		UISprite spr_checkin = this.tab_group.spr_tab_array [0];
		UISprite spr_invite = this.tab_group.spr_tab_array [1];
		UISprite spr_bounus = this.tab_group.spr_tab_array [2];
		UISprite spr_wechat = this.tab_group.spr_tab_array [3];
		// The free-gold tab needs offline play, the config flag, no VIP no-ad right and at least
		// one supported ad format.
		spr_bounus.gameObject.SetActive (!RoomData.isOnlineGame && BraneVioConfig.ShowFreeGold && !Grid.HasVIPRights (PlayerData.Instance.charge, VIPRights.no_ad) && 
			(AdBridge.IsRewardedVideoSupported () || AdBridge.IsVideoInterstitialSupported () || AdBridge.IsStaticInterstitialSupported ()));
		spr_checkin.gameObject.SetActive (!RoomData.isOnlineGame);
		spr_invite.gameObject.SetActive (BraneVioConfig.ShareEnable);
		spr_wechat.gameObject.SetActive (BraneVioConfig.WechatShareEnable);

		// Preference is check-in (only if a check-in is available), then free gold, then invite,
		// then WeChat; -1 means no tab is visible.
		if (PlayerData.CanCheckIn && spr_checkin.gameObject.activeSelf)
			visible_tab_id = 0;
		else if (spr_bounus.gameObject.activeSelf)
			visible_tab_id = 2;
		else if (spr_invite.gameObject.activeSelf)
			visible_tab_id = 1;
		else if(spr_wechat.gameObject.activeSelf)
			visible_tab_id = 3;

		return visible_tab_id;
	}
	public void SetInitTab (int tabID)
	{
		// Sets the group's default, then runs the same handler as a click so the title follows.
		this.tab_group.SetDefaultValue (tabID);
		this.OnClickTab (tabID);
	}

	protected override void OnEnter () {
		base.OnEnter();
	}

	protected override string GetTabById (int tabID) {
		if (tabID == 0) return "checkin";
		if (tabID == 1) return "invite";
		if (tabID == 2) return "free-gold";
		if (tabID == 3) return "wechat";
		return string.Empty;
	}

	protected override void OnClickTab (int tabID) {
		base.OnClickTab(tabID);
		if (tabID == 0) {
			lbl_title.text = Localization.Get("checkin");
		}
		else if (tabID == 1) {
			lbl_title.text = Localization.Get("invite");
		}
		else if (tabID == 2) {
			lbl_title.text = Localization.Get("free-gold");
		}
		else if (tabID == 3) {
			// The WeChat label key depends on whether the build is Chinese; OnEnable applies the
			// same choice to the tab's label.
			lbl_title.text = BuildSettings.instance.IsChinese ? Localization.Get ("wechat") : Localization.Get ("wechat-foreign");
		}

	}

	void OnEnable () {
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_HINT_WORDS, OnNotification);
		UILabel lbl_wechat = tab_group.spr_tab_array[3].GetComponentInChildren<UILabel>();
		if (lbl_wechat != null)
		{	
			lbl_wechat.text = BuildSettings.instance.IsChinese ? Localization.Get ("wechat") : Localization.Get ("wechat-foreign");
		}
	}

	void OnDisable () {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_HINT_WORDS, OnNotification);
	}

	void OnNotification(Notification no) {

		if (no.id == NotificationID.SHOW_HINT_WORDS) {
			string text = (string)no.GetInfo(0);
			ShowHintWord(text);
		}
	}

	void ShowHintWord(string text) {
		lbl_save_qr_info.gameObject.SetActive (true);

		lbl_save_qr_info.text = text;

		// Tweens are created once and reused; their start point is the label position captured at
		// first creation.
		if (save_info_pos_tween == null) {
			save_info_pos_tween = lbl_save_qr_info.gameObject.AddComponent<TweenPosition>();
			save_info_pos_tween.from = lbl_save_qr_info.transform.localPosition;
			save_info_pos_tween.to = lbl_save_qr_info.transform.localPosition + new Vector3(0, 50f, 0);
			save_info_pos_tween.duration = 0.5f;
			save_info_pos_tween.delay = 0.5f;

		}
		if (save_info_alpha_tween == null) {
			save_info_alpha_tween = lbl_save_qr_info.gameObject.AddComponent<TweenAlpha>();
			save_info_alpha_tween.from = 1f;
			save_info_alpha_tween.to = 0.01f;
			save_info_alpha_tween.duration = 0.3f;
			// The fade starts at 0.7 s and ends at 1.0 s, the same time the 50-unit rise (0.5 s
			// delay plus 0.5 s) finishes.
			save_info_alpha_tween.delay = 0.7f;
		}

		// Resetting both tweens restarts the animation on every hint, even one that arrives
		// mid-animation.
		save_info_pos_tween.ResetToBeginning();
		save_info_alpha_tween.ResetToBeginning();

		save_info_pos_tween.PlayForward ();
		save_info_alpha_tween.PlayForward ();

	}
}
