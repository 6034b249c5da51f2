/*
 * Shows a player profile, either the local player's or another player's. The choice comes from the
 * static isOther and otherPlayer fields, which ShowStatus sets before opening the page. Refresh
 * picks the data source and passes every stat to Load. Refresh also subscribes to title changes
 * and account binding, and OnDisable removes those subscriptions. A title picker fills pooled
 * TitleCell objects from the player's title list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StatusWin : TabSubviewBase {
	/// <summary>
	/// isOther and otherPlayer are static, so they carry the chosen target from ShowStatus into the
	/// instance that the page opens.
	/// </summary>
	public static bool isOther;
	public static OtherPlayer otherPlayer;

	public UILabel name_txt;
	public UILabel id_txt;
	public UILabel liked_text;
	public UILabel charm_text;
	public UILabel lv_text;
	public UILabel score_text;
	public UILabel arena_text;
	public UISprite country_img;
	public UISprite player_icon_spr;
	public UIButton rename_btn;
	public UIButton close_btn;
	public UISprite level_progress_spr;
	public UIButton title_btn;

	public UILabel win1v1_txt;
	public UILabel win2v2_txt;
	public UILabel maxAllWin_txt;
	public UILabel maxScore_txt;
	public UILabel numHeroes_txt;
	public UILabel numTroops_txt;

	public GameObject title_view;
	public UIScrollView title_scroll;
	public UIGrid title_grid;

	public UIButton playback_btn;

	public GameObject info;
	public UIButton account_btn;
	public UILabel warning_txt;

	private Vector3 node_base_pos;
	private Vector3 node_offset;
	public TitleCell titleCell;
	public UIWidget titleBG;
	public UIButton titleCloseBtn;

	private ListContainer<TitleCell> cell_container;
	private int crtID;
	protected int playerScore;
	public UIButton arenaBtn;

	public static void ShowStatus(int targetId) {
		// A cached player opens at once. Otherwise the player info is fetched first, and the
		// window opens only if the fetch succeeds.
		otherPlayer = OtherPlayer.GetPlayer(targetId);
		if (otherPlayer != null) {
			SoundManager.PlaySFX("Sounds/sfx/decide");
			isOther = true;
			MyPage.RootPopUp("StatusWin");
		} else {
			WebSocketClient.instance.PlayerInfo(targetId, (bool s) => {
				if (s) {
					SoundManager.PlaySFX("Sounds/sfx/decide");
					isOther = true;
					otherPlayer = OtherPlayer.GetPlayer(targetId);
					MyPage.RootPopUp("StatusWin");
					return true;
				}
				return false;
			});
		}
	}

    protected virtual void Awake() {
		rename_btn.onClick.Add(new EventDelegate(Rename));
		title_btn.onClick.Add(new EventDelegate(ShowTitle));
		account_btn.onClick.Add(new EventDelegate(ShowAccountInfo));

		UIEventListener.Get(titleCloseBtn.gameObject).onClick = HideTitle;
		UIEventListener.Get(titleBG.gameObject).onClick = HideTitle;

		cell_container = new ListContainer<TitleCell>(titleCell);
    }

	private void Rename() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		int remain = Singleton<PlayerData>.Instance.GetItemNum(ItemID.Rename);
		if (remain > 0) {
			// The callback rewrites the name line so that a title change made during the rename
			// shows immediately.
			PurchaseWin.Init2(100010, Localization.Get("change-name"), "(rename)", 1, null, () => {
				if (Singleton<PlayerData>.Instance.title > 0) {
					string title = Localization.Get("title" + Singleton<PlayerData>.Instance.showTitle);
					name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, Singleton<PlayerData>.Instance.nickname);
				} else {
					name_txt.text = Singleton<PlayerData>.Instance.nickname;
				}
			});
		} else {
			// With no rename item, confirming the alert closes this window and opens the shop on
			// its SHOP tab.
			Alert.Init(Localization.Get("no-rename-card-quest"), () => {
				MyPage.RootPopDown("StatusWin");
				var FragmentWin = MyPage.RootPopUp("ShopWin");
				ShopTabPage tabPage = FragmentWin.GetComponent<ShopTabPage>();
				tabPage.SetCurTab(ShopTabPage.TabID.SHOP);
			});
		}
    }

    private void ShowTitle() {
    	SoundManager.PlaySFX("Sounds/sfx/decide");
    	RefreshTitle();
		title_view.SetActive(true);
	}

	public void HideTitle(GameObject go) {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		title_view.SetActive(false);
	}

	public override void Refresh() {
		// Only the player's own profile can use the arena button; Load also hides that button for
		// other players.
		arenaBtn.enabled = !isOther;
		if (isOther) {
			// Other players have no level progress, so the bar fill passed to Load is 0.
			Load(otherPlayer.id, otherPlayer.title, otherPlayer.nickname, otherPlayer.country, otherPlayer.currentHero, otherPlayer.lv, otherPlayer.good, otherPlayer.charm, otherPlayer.score, otherPlayer.win1v1, otherPlayer.lose1v1, otherPlayer.win2v2, otherPlayer.lose2v2, 
				otherPlayer.maxAllWin, otherPlayer.maxScore, otherPlayer.heroCount, otherPlayer.troopCount, 0, isOther);
		} else {
			Load(Singleton<PlayerData>.Instance.id, Singleton<PlayerData>.Instance.showTitle, Singleton<PlayerData>.Instance.nickname, Singleton<PlayerData>.Instance.country, Singleton<PlayerData>.Instance.currentHero, Singleton<PlayerData>.Instance.lv, Singleton<PlayerData>.Instance.good, Singleton<PlayerData>.Instance.charm, Singleton<PlayerData>.Instance.score, 
				Singleton<PlayerData>.Instance.win1v1, Singleton<PlayerData>.Instance.lose1v1, Singleton<PlayerData>.Instance.win2v2, Singleton<PlayerData>.Instance.lose2v2, Singleton<PlayerData>.Instance.maxAllWin, Singleton<PlayerData>.Instance.maxScore, Singleton<PlayerData>.Instance.HeroCount, Singleton<PlayerData>.Instance.troopsInfo.Count, 
				Singleton<PlayerData>.Instance.GetLvUpPercent(Singleton<PlayerData>.Instance.exp), isOther);
		}
		// Each Refresh adds these subscriptions, and OnDisable is where they are removed.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHANGE_TITLE, OnChangeTitle);

		if(WebSocketClient.instance != null)
		{
			WebSocketClient.instance.onBindAccount += onBindAccount;
		}
		// Reset is an empty virtual hook that runs after the subscriptions, so subclasses can add
		// work at the end of a refresh.
		Reset();
	}

	private void RefreshTitle() {
		cell_container.Reset();

		// 默认的空位
		TitleCell cell = cell_container.GetObject();
		// The first cell is always present, ahead of the player's titles.
		cell.Init(0, 1);
        cell_container.MoveNext();
		cell.gameObject.SetActive(true);

		Dictionary<int, Dictionary<string, object>>.Enumerator enumerator = Singleton<PlayerData>.Instance.titleList.GetEnumerator();
		while (enumerator.MoveNext()) {
			int lv = Convert.ToInt32(enumerator.Current.Value["lv"]);
			// Only titles with a level above 0 get a cell.
			if (lv > 0) {
				cell = cell_container.GetObject();
				cell.Init(enumerator.Current.Key, lv);
				cell_container.MoveNext();
				cell.gameObject.SetActive(true);
			}
		}
		
		// Pooled cells that were not used in this pass are hidden, so titles from an earlier,
		// longer list do not linger.
		cell_container.UnifyRest(MoveAway);

		title_grid.Reposition();
		title_scroll.ResetPosition();
	}

    protected virtual void OnDisable() {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHANGE_TITLE, OnChangeTitle);

        if(WebSocketClient.instance != null)
		{
			WebSocketClient.instance.onBindAccount -= onBindAccount;
		}
    }

	void OnChangeTitle(Notification no) {
		if (Singleton<PlayerData>.Instance.title > 0) {
			string title = Localization.Get("title" + Singleton<PlayerData>.Instance.showTitle);
			// The title appears in brackets and tinted, before the nickname. For example, title
			// "Hero" and nickname "Bob" show as "[Hero]Bob".
			name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, Singleton<PlayerData>.Instance.nickname);
		} else {
			name_txt.text = Singleton<PlayerData>.Instance.nickname;
		}
	}
	
	private void MoveAway(MonoBehaviour unused) {
		unused.gameObject.SetActive(false);
	}

    /// <summary>
    /// crtID is kept so that onBindAccount can redraw the id line later without the guest tag.
    /// </summary>
    private void Load(int id, string titleIndex, string name, string country, int hero, int lv, int good, int charm, int score, int win1v1, int lose1v1, int win2v2, int lose2v2, int maxAllWin, int maxScore, int heroCount, int troopCount, float fillAmount, bool isOther) {
		crtID = id;

		rename_btn.gameObject.SetActive(!isOther);
		title_btn.gameObject.SetActive(!isOther);
		if (!string.IsNullOrEmpty(titleIndex)) {
			string title = Localization.Get("title" + titleIndex);
			name_txt.text = string.Format("[[F0FB31]{0}[-]]{1}", title, name);
		} else {
			name_txt.text = name;
		}

		// The local player's guest account gets a green guest tag in front of the id.
		if(!isOther && AccountData.IsGuestUser)
		{
			id_txt.text = string.Format("[11EE00][{2}][-] [0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID, Localization.Get("guest"));
		}else
		{
			id_txt.text = string.Format("[0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID);
		}

		player_icon_spr.spriteName = string.Format("troop_{0}_circle", hero);

		country_img.spriteName = MyUtils.GetCountrySprite(country);
		country_img.MakePixelPerfect();
		charm_text.text = "[b]" + charm;
		lv_text.text = string.Format("[b]{0}", lv);
		score_text.text = "[b]" + score;
		playerScore = score;
		ArenaConfig arena = Grid.GetArenaByScore(score);
		arena_text.text = Localization.Format("arena-level", Localization.Get(arena.name));
		arenaBtn.gameObject.SetActive(!isOther);

		int totalGame1v1 = win1v1 + lose1v1;
		// For example, 3 wins and 1 loss give 75.0%. With no games played the division gives no
		// usable number, and the check below replaces it with 100%.
		float winPercent1v1 = (1f * win1v1 / totalGame1v1) * 100;
		if (totalGame1v1 <= 0)
			winPercent1v1 = 100f;
		win1v1_txt.text = string.Format("[b]{0}[/b] [3470A2][sub]({1:F1}%)",win1v1,winPercent1v1);

		int totalGame2v2 = win2v2 + lose2v2;
		float winPercent2v2 = (1f * win2v2 / totalGame2v2) * 100;
		if (totalGame2v2 <= 0)
			winPercent2v2 = 100f;
		win2v2_txt.text = string.Format("[b]{0}[/b] [3470A2][sub]({1:F1}%)",win2v2,winPercent2v2);

		maxAllWin_txt.text = "[b]" + maxAllWin;
		maxScore_txt.text = "[b]" + maxScore;
		numHeroes_txt.text = "[b]" + heroCount;
		numTroops_txt.text = "[b]" + troopCount;
		liked_text.text = "[b]" + good;
		level_progress_spr.fillAmount = fillAmount;

		bool hasEmail = !string.IsNullOrEmpty(Singleton<AccountData>.Instance.email);
		bool hasPhone = !string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone);
		// A bound email or phone number clears the warning to bind an account.
		bool hasAccount = (hasEmail || hasPhone); 
		if(hasAccount)
		{
			warning_txt.text = string.Empty;
		}
		else
		{
			warning_txt.text = Localization.Get("bind-account-warning");
		}
		info.SetActive(!isOther);

		// Under third-party sign-on, a nonzero config flag keeps the info block and clears the
		// warning. A zero flag hides the whole info block.
		if (BuildSettings.instance.IsThirdPartySignOn) {
			if (Grid.GetGameConfig<int>("third_party_bind_account_flag", 0) != 0) {
				warning_txt.text = string.Empty;
			} else {
				info.SetActive(false);
			}
		}
	}

	protected virtual void Reset() {
        
    }

	void onBindAccount()
	{
		// Binding changes only the local player's display.
		if(isOther) return;

		// The id line is rewritten in the non-guest format, which drops the guest tag.
		id_txt.text = string.Format("[0062A2]{0}: {1}[-]", Localization.Get("player-id"), crtID);
		warning_txt.text = string.Empty;
		title_scroll.ResetPosition();
	}

	void ShowAccountInfo() 
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// The top popup is assumed to host a PlayerInfoWin. If it does, that window switches to
		// tab 3, and otherwise nothing happens.
		PlayerInfoWin playerInfoWin = MyPage.root.popups.Peek().GetComponent<PlayerInfoWin>();
		if(playerInfoWin != null)
		{
			playerInfoWin.SetInitTab(3);
		}
	}

	private void CloseWin() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}

	public void PlayBack() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopUp("RecordWin");
	}

	public void ShowArena() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopUp("ArenaLevelWin");
	}
}
