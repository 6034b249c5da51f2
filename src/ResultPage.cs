/*
 * Runs the post-match result screen. On entry it works out, from local cooldown and use-count
 * limits, whether an extra-bonus ad and a forced ad may be offered, and asks the server about the
 * extra bonus when one might be. It then fills the player rows, win/lose nodes, experience bar and
 * reward icons from the room data, and plays a staged coroutine: icons, then experience fill, then
 * the bonus button. The button appears only after both the server reply has arrived
 * (hasCheckExtraReward) and the animation has reached the button stage (hasShownExtraBonusBtn),
 * whichever comes last. Every ad or reward request first goes through Leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELVIVIA.TimeLine;

public class ResultPage : MonoBehaviour {

	public Transform node_win;
	public Transform node_lose;
	public ParticleVector bonus_btn_vfx;
	public UIGrid grid;
	public IconBase tempRewardIcon;
	/// <summary>
	/// Pool of reward icons built from tempRewardIcon; UsingCount is how many PushReward has taken
	/// since the last Reset, and it drives the animation timing.
	/// </summary>
	ListContainer<IconBase> iconContainer;

	public UISprite spr_exp_bar;
	public Transform btn_continue;
	public Transform btn_extra_bonus;
	public Transform btn_share;

	public UILabel lbl_left_title;
	public UILabel lbl_right_title;

	public ResultPlayer player1;
	public ResultPlayer player2;
	public ResultPlayer player3;
	public ResultPlayer player4;
	public UILabel lbl_level;

	public UIButton btn_strengthen;
	public Transform pan_strengthen;
	public UIButton btn_report;

	/// <summary>
	/// Each "TimesAvailable" flag means a use remains; each "is...Available" flag additionally
	/// needs no cooldown, the config switch on and some ad ready. _refreshBonusInfo sets both, and
	/// onGetExtraBonusAvailiable overwrites them.
	/// </summary>
	bool isForceRewardAvailable;
	bool forceRewardTimesAvailable;
	bool isExtraRewardAvailable;
	bool extraRewardTimesAvailable;
	/// <summary>
	/// Sent to the server as an int when claiming a bonus.
	/// </summary>
	ExtraBonusType crtBonusType;
	string entrance;

	/// <summary>
	/// Set when the server's availability reply arrives; paired with hasShownExtraBonusBtn so
	/// whichever of reply or animation comes second starts ButtonProcess.
	/// </summary>
	bool hasCheckExtraReward;
	bool hasShownExtraBonusBtn;

	void Awake() {
		iconContainer = new ListContainer<IconBase>(tempRewardIcon, keepFirst:true, containerTrans:null);

		// 设置玩家位置
		_pos_result_player_1_base = player1.transform.localPosition;
		_pos_result_player_2_base = player2.transform.localPosition;

		// Holds player3's y despite its name. The mid positions move players 1 and 2 halfway
		// toward it for two-player layouts, e.g. base y 100 and player3 y -100 give mid y 0.
		float originX = player3.transform.localPosition.y;
		_pos_result_player_1_mid = _pos_result_player_1_base;
		_pos_result_player_2_mid = _pos_result_player_2_base;
		_pos_result_player_1_mid.y = (originX + _pos_result_player_1_base.y) * 0.5f;
		_pos_result_player_2_mid.y = (originX + _pos_result_player_2_base.y) * 0.5f;

		// 动画组件
		_tween_share = btn_share.GetComponent<TweenPosition>();
		_tween_continue 	= btn_continue.GetComponent<TweenPosition>();
		_tween_extra_bonus = btn_extra_bonus.GetComponent<TweenScale>();
		exp_particle = spr_exp_bar.GetComponentInChildren<ParticleVector>();

		btn_strengthen.onClick.Add(new EventDelegate(OnClickStrengthen));
		btn_report.onClick.Add(new EventDelegate(OnClickReport));

		UIEventListener.Get(btn_continue.gameObject).onClick 	+= OnClickContinue;
		UIEventListener.Get(btn_extra_bonus.gameObject).onClick 	+= OnClickExtraBonus;
		UIEventListener.Get(btn_share.gameObject).onClick 	+= OnClickShare;

		// Subscribed for the component's lifetime rather than while enabled, so OnRoomResult
		// checks activeInHierarchy before touching the page.
		WebSocketClient.instance.onRoomResult	+= OnRoomResult;
		WebSocketClient.instance.onGetExtraBonusAvailiable += onGetExtraBonusAvailiable;
	}

	void OnDestroy() {
		WebSocketClient.instance.onRoomResult -= OnRoomResult;
		WebSocketClient.instance.onGetExtraBonusAvailiable -= onGetExtraBonusAvailiable;
	}

	/// <summary>
	/// Resets all per-visit state; the listener added at the end is removed in OnDisable.
	/// </summary>
	void OnEnter() {
		NewPlayerTracking.Event("F_ResultUI");
		ClearAnim();

		_exp_addition = 0;
		pan_strengthen.gameObject.SetActive(false);
		btn_share.gameObject.SetActive(BraneVioConfig.WechatShareEnable || BraneVioConfig.ShareEnable);

		// entrance becomes the tracking category for every event this page sends.
		if (DFE.instance.embattleActivity || DFE.instance.embattleGVG) {
			entrance = "EmbattleExtraBonus";
		} else if (DFE.instance.isMatching) {
			entrance = "MatchingExtraBonus";
		} else {
			entrance = "PrivateExtraBonus";
		}

		crtBonusType = ExtraBonusType.Other ;
		if(DFE.instance.isMatching)
			crtBonusType  = ExtraBonusType.Matching;

		if ( AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady){
			// Enum arithmetic: moves Other or Matching to the next declared ExtraBonusType member
			// when a video ad is ready.
			crtBonusType = crtBonusType + 1 ;
		}

		Tracking.Event(entrance, "showResultPage");

		isForceRewardAvailable = false;
		isExtraRewardAvailable = false;

		hasCheckExtraReward = false;
		hasShownExtraBonusBtn = false;

		_refreshBonusInfo();

		// The server is queried only when the local check found an offer; without a reply
		// hasCheckExtraReward stays false and ButtonProcess is not started by the animation path.
		if((extraRewardTimesAvailable && isExtraRewardAvailable) || (forceRewardTimesAvailable && isForceRewardAvailable )) {
			WebSocketClient.instance.HasExtraBonus(null);
		}
		RefreshResult();
		
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	void OnDisable() {
		ClearAnim();

		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnViewBringToFront);
	}

	/// <summary>
	/// Besides the timeline, this stops every coroutine on the component, including a pending
	/// DisableConfirm; ButtonProcess re-enables the collider itself.
	/// </summary>
	void ClearAnim() {
		if (!string.IsNullOrEmpty(timelineGuid)) {
			MonoSingleton<TimeLineMgr>.Instance.Remove(timelineGuid);
		}
		timelineGuid = string.Empty;
		StopAllCoroutines();
	}

	/// <summary>
	/// RefreshResult already calls PlayAnim when data exists, so this second call restarts the
	/// sequence through ClearAnim.
	/// </summary>
	void OnRoomResult() {
		if (gameObject.activeInHierarchy) {
			RefreshResult();
			PlayAnim();
		}
	}

	/// <summary>
	/// A positive hasExtra means available; zero means no uses left; a negative value counts as
	/// uses left but unavailable. For example -1 gives extraRewardTimesAvailable true and logs
	/// "AdsChanceButOutOfCD".
	/// </summary>
	void onGetExtraBonusAvailiable(int hasExtra, int hasForce) {
		extraRewardTimesAvailable = (hasExtra != 0);

		isExtraRewardAvailable = false;
		hasCheckExtraReward = true;
		bool isStaticReady = AdBridge.isStaticInterstitialReady || AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;
		if(hasExtra > 0 && BraneVioConfig.ShowExtraBonus && isStaticReady)
			isExtraRewardAvailable = true;

		if(extraRewardTimesAvailable == false && BraneVioConfig.ShowExtraBonus && isStaticReady) {
			Tracking.Event(entrance, "AdsChanceButOutOfTimes");
		} else if(hasExtra <= 0 && BraneVioConfig.ShowExtraBonus && isStaticReady) {
			Tracking.Event(entrance, "AdsChanceButOutOfCD");
		}

		// If the animation already reached the button stage, show the button now; otherwise
		// PlayButtonAnim will.
		if(hasShownExtraBonusBtn && isExtraRewardAvailable) {
			StartCoroutine(ButtonProcess());
		}

		forceRewardTimesAvailable = (hasForce != 0 );
		isForceRewardAvailable = (hasForce > 0 && BraneVioConfig.ShowForcedAds && isStaticReady );
	}

	/// <summary>
	/// Configures the "Ads" limits from game config (VIP values when the player has no_ad rights;
	/// cooldown seconds converted to ticks) and then decides eligibility locally.
	/// </summary>
	void _refreshBonusInfo(){
		bool isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);

		float cd = isVip ? Grid.GetGameConfig<float>("ads_vip_cooldown", 0f) : Grid.GetGameConfig<float>("ads_cooldown", 0f);
		Singleton<CooldownHelper>.Instance.SetCooldown("Ads", MyUtils.Sec2Tick(cd));

		int times = isVip ? Grid.GetGameConfig<int>("ads_vip_bonus_time_max", 0) : Grid.GetGameConfig<int>("ads_bonus_time_max", 0);
		Singleton<TimesLimitHelper>.Instance.SetMax("Ads", times);

		bool isStaticReady = AdBridge.isStaticInterstitialReady || AdBridge.isVideoInterstitialReady || AdBridge.isRewardedVideoReady;

		extraRewardTimesAvailable = false;
		isExtraRewardAvailable = false;
		if(Singleton<TimesLimitHelper>.Instance.HasTime("Ads")) {
			extraRewardTimesAvailable = true;
		}
		// During cooldown no offer is made; the out-of-cooldown event is logged only when uses
		// remain.
		if(Singleton<CooldownHelper>.Instance.InCooldown("Ads")) {
			if(extraRewardTimesAvailable) {
				Tracking.Event(entrance, "AdsChanceButOutOfCD");
			}
		} else if(BraneVioConfig.ShowExtraBonus && isStaticReady) {
			isExtraRewardAvailable = true;
		} else {
			Tracking.Event(entrance, "AdsChanceButNoAds");
		}
		if(extraRewardTimesAvailable == false && BraneVioConfig.ShowExtraBonus && isStaticReady) {
			Tracking.Event(entrance, "AdsChanceButOutOfTimes");
		}

		forceRewardTimesAvailable = false;
		isForceRewardAvailable = false;
		// Forced ads apply only to non-VIP players when the result page feature is on; the
		// "AdsForce" limits are not configured here.
		if(isVip == false && Grid.hasResultPageForceAds) {
			if(Singleton<TimesLimitHelper>.Instance.HasTime("AdsForce")) {
				forceRewardTimesAvailable = true;
			}
			if(Singleton<CooldownHelper>.Instance.InCooldown("AdsForce") == false && BraneVioConfig.ShowForcedAds && isStaticReady) {
				isForceRewardAvailable = true;
			}
		}
	}

	void PlayAnim() {
		ClearAnim();
		StartCoroutine(AnimCoroutine());
	}

	/// <summary>
	/// With three icons the reward animation starts at once and the wait is 0.9s, covering
	/// RewardProcess's three 0.2s steps. With none, a 0.1s pause precedes it. The experience and
	/// button stages each add 0.4s and run only when relevant.
	/// </summary>
	IEnumerator AnimCoroutine() {
		if (iconContainer.UsingCount > 0) {
			PlayRewardAnim();
			yield return new WaitForSeconds(0.3f * iconContainer.UsingCount);
		} else {
			yield return new WaitForSeconds(0.1f);
			PlayRewardAnim();
		}

		if (_exp_addition > 0f) {
			PlayEXPAnim();
			yield return new WaitForSeconds(0.4f);
		}

		if (isExtraRewardAvailable) {
			PlayButtonAnim();
			yield return new WaitForSeconds(0.4f);
		}
	}

	private void RefreshResult() {
		bool embattle = DFE.instance.embattleActivity || DFE.instance.embattleGVG;

		// Normal experience is shown only while the player level is below this limit.
		int limit_hr = (int)Grid.GetGameConfig("hero_level_limit");

		bool isWin = DFE.instance.isLeftWin;

		// Titles are relative to the left side winning, independent of the local player's own win
		// flag.
		lbl_left_title.text = Localization.Get(isWin ? "result-win" : "result-lose");
		lbl_right_title.text = Localization.Get(isWin ? "result-lose" : "result-win");

		_exp_addition = 0;
		_exp_new = 0;
		_exp_old = 0;
		_is_hr_exp = false;

		bool win = false;
		// Layout uses the sync-data player count in both modes.
		int playerCount = DFE.instance.playerSyncDataDic.Count;

		lbl_level.text = string.Empty;

		// Embattle modes show no experience gain: old equals new and addition stays 0, which hides
		// the bar below.
		if (embattle) {
			win = isWin;
			_exp_old = Singleton<PlayerData>.Instance.exp;
			_exp_new = _exp_old;

			player1.InitFromSyncData(DFE.instance.GetPlayerSyncDataByPos(1));
			player2.InitFromSyncData(DFE.instance.GetPlayerSyncDataByPos(2));
			player3.InitFromSyncData(null);
			player4.InitFromSyncData(null);

			btn_report.gameObject.SetActive(false);
		} else {
			GameResult result = Singleton<RoomData>.Instance.myGameResult;

			// With no result the page shows a loss and the end of this method does not start the
			// animation; OnRoomResult refreshes once the result arrives.
			win = result != null && result.isWin;
			if (result != null) {
				// Hero rank takes precedence over player experience. The old value is the current
				// total minus the gain, clamped at 0, and the gain is clamped to the real gap. For
				// example, a gain of 50 with hero hr 30 gives old 0 and addition 30.
				if (result.hr > 0) {
					_is_hr_exp = true;
					_exp_addition = result.hr;
					HeroInfo currentHero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
                    _exp_new = currentHero.hr;
					_exp_old = _exp_new - _exp_addition;
					_exp_old = _exp_old < 0 ? 0 : _exp_old;
					_exp_addition = Mathf.Min(_exp_addition, _exp_new - _exp_old);

					lbl_level.text = Localization.Format("hr-display", currentHero.hrLevel);
				} else if (result.exp > 0 && Singleton<PlayerData>.Instance.lv < limit_hr) {
					_exp_addition = result.exp;
					_exp_new = Singleton<PlayerData>.Instance.exp;
					_exp_old = _exp_new  - _exp_addition;
                    _exp_old = _exp_old < 0 ? 0 : _exp_old;
                    _exp_addition = Mathf.Min(_exp_addition, _exp_new - _exp_old);

					lbl_level.text = Localization.Format("lv-display", Singleton<PlayerData>.Instance.lv);
				} else {
					_exp_old = Singleton<PlayerData>.Instance.exp;
					_exp_new = _exp_old;
				}
			}

			// Indexes four entries of players unconditionally.
			player1.Init(Singleton<RoomData>.Instance.players[0]);
			player2.Init(Singleton<RoomData>.Instance.players[1]);
			player3.Init(Singleton<RoomData>.Instance.players[2]);
			player4.Init(Singleton<RoomData>.Instance.players[3]);

			btn_report.gameObject.SetActive(true);
		}


		// 设置 经验部分
		if (_is_hr_exp) {
			lbl_level.gradientBottom = MyUtils.GetColor(255, 0, 237, 255);
			spr_exp_bar.fillAmount = HeroHrPercent(_exp_old);
			spr_exp_bar.color = MyUtils.GetColor(184, 125, 246, 255);

			// MainModule and MinMaxGradient are structs, so the gradient is copied, changed and
			// assigned back; the assignment through MainModule writes to the particle system.
			ParticleSystem.MainModule startColor = exp_particle.particles[0].main;
			ParticleSystem.MinMaxGradient minMaxGradient = startColor.startColor;
			minMaxGradient.color = MyUtils.GetColor(114, 61, 255, 255);
			startColor.startColor = minMaxGradient;

			startColor = exp_particle.particles[1].main;
			minMaxGradient = startColor.startColor;
			minMaxGradient.color = MyUtils.GetColor(157, 96, 246, 160);
			startColor.startColor = minMaxGradient;
		} else {
			lbl_level.gradientBottom = MyUtils.GetColor(179, 179, 179, 255);
			spr_exp_bar.fillAmount = Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old);
			spr_exp_bar.color = MyUtils.GetColor(238, 226, 0, 255);

			ParticleSystem.MainModule startColor = exp_particle.particles[0].main;
			ParticleSystem.MinMaxGradient minMaxGradient = startColor.startColor;
			minMaxGradient.color = Color.white;
			startColor.startColor = minMaxGradient;

			startColor = exp_particle.particles[1].main;
			minMaxGradient = startColor.startColor;
			minMaxGradient.color = MyUtils.GetColor(255, 220, 75, 160);
			startColor.startColor = minMaxGradient;
		}

		// No gain hides both the bar and the level label, and AnimCoroutine then skips the
		// experience stage.
		spr_exp_bar.gameObject.SetActive(_exp_addition > 0);
		lbl_level.gameObject.SetActive(_exp_addition > 0);

		if (win) {
			node_win.gameObject.SetActive(true);
			node_lose.gameObject.SetActive(false);
			btn_strengthen.gameObject.SetActive(false);

			UILabel label = node_win.GetComponent<UILabel>();
			if (label != null) {
				label.text = Localization.Get("result-win");
			}
		} else {
			node_win.gameObject.SetActive(false);
			node_lose.gameObject.SetActive(true);
			btn_strengthen.gameObject.SetActive(true);

			UILabel label = node_lose.GetComponent<UILabel>();
			if (label != null) {
				label.text = Localization.Get("result-lose");
			}
		}

		// Two or fewer players use the centred mid positions and hide rows 3 and 4.
		if (playerCount <= 2) {
			player1.transform.localPosition = _pos_result_player_1_mid;
			player2.transform.localPosition = _pos_result_player_2_mid;

			player3.gameObject.SetActive(false);
			player4.gameObject.SetActive(false);
		} else {
			player1.transform.localPosition = _pos_result_player_1_base;
			player2.transform.localPosition = _pos_result_player_2_base;

			player3.gameObject.SetActive(true);
			player4.gameObject.SetActive(true);
		}
		// Returns continue and share to their tween start; ButtonProcess plays them forward when
		// the bonus button appears.
		_tween_continue.ResetToBeginning();
		_tween_share.ResetToBeginning();

		btn_extra_bonus.gameObject.SetActive(false);

		iconContainer.Reset();
		if (!embattle) {
			GameResult result = Singleton<RoomData>.Instance.myGameResult;
			// Rewards are shown only on a win, in the order score, gold, exp, chest, which is also
			// the order they animate in.
			if (result != null && result.isWin) {
				if (result.score > 0)
				{
					PushReward("score", result.score);
				}
				if (result.gold > 0)
				{
					PushReward("gold", result.gold);
				}
				if (result.exp > 0)
				{
					PushReward("exp", result.exp);
				}
				if (result.chest != null)
					PushReward("chest" + result.chest.level, 1);
			}
		}

		// 隐藏未使用的物品，并且移动到屏幕之外
		iconContainer.UnifyRest(MyUtils.MoveAway);

		// Same condition under which something was filled in above.
		if (embattle || Singleton<RoomData>.Instance.myGameResult != null) {
			PlayAnim();
		}
	}

	/// <summary>
	/// Always leaves the room. The forced ad is shown afterwards only when connected, the feature
	/// and config allow it, the player lacks glyphs_explore rights and isForceRewardAvailable
	/// holds.
	/// </summary>
	private void OnClickContinue(GameObject go) {
		
		NewPlayerTracking.Event("F_ResultContinueButton");
		SoundManager.PlaySFX("Sounds/sfx/decide");
		Action callback = () => {
			if(WebSocketClient.instance.IsConnected && Grid.hasResultPageForceAds 
			&& !Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.glyphs_explore) 
			&& BraneVioConfig.ShowForcedAds && isForceRewardAvailable) {
				HUD.instance.ShowLeaveGameAds("AdsForce", OnRewardedByForceAds);
			}
		};
		Leave(callback);
	}

	/// <summary>
	/// Online games pass the callback to RoomLeave; offline games leave and invoke it directly.
	/// </summary>
	private void Leave(Action callback) {
		if (RoomData.isOnlineGame) {
			DFE.instance.RoomLeave(callback);
		} else {
			DFE.instance.LeaveGame();
			callback?.Invoke();
		}
	}

	/// <summary>
	/// The collider is disabled for 2s to absorb repeat taps. VIP players claim directly; others
	/// leave and then watch a rewarded video whose completion calls OnRewarded, which calls Leave
	/// again before claiming.
	/// </summary>
	private void OnClickExtraBonus(GameObject go) {
		SoundManager.PlaySFX("Sounds/sfx/decide");

		bool isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);

		StartCoroutine(DisableConfirm());

		if (isVip) {
			OnRewarded();

			Tracking.Event(entrance, "vipSkipAds");
		} else {
			Tracking.Event(entrance, "showAds");
			Action callback = () => {
				AdBridge.ShowRewardedVideo("AdsRewarded", OnRewarded);
			};
			Leave(callback);
		}
	}

	void OnClickShare(GameObject go) {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		GameObject view = MyPage.RootPopUp("FreeBonusWin");
		FreeBonusWin freeBonusWin = view.GetComponent<FreeBonusWin>();
		if(freeBonusWin != null) {
			// ShareEnable wins when both share options are on.
			if(BraneVioConfig.ShareEnable) {
				freeBonusWin.SetInitTab(1);
			} else if(BraneVioConfig.WechatShareEnable) {
				freeBonusWin.SetInitTab(3);
			}
		}
	}

	void OnClickStrengthen() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		pan_strengthen.gameObject.SetActive(true);
	}

	void OnClickReport() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		GameObject go = MyPage.RootPopUp("ReportView");
		ReportView rv = go.GetComponent<ReportView>();
		rv.Refresh(Singleton<RoomData>.Instance.players);
	}

	/// <summary>
	/// Takes the next pooled icon and hides it via ResetIconTween until RewardProcess animates it.
	/// Square sprites become 88x88; other sprites with a side over 88 scale so the longer side is
	/// 88, e.g. 176x110 becomes 88x55; smaller non-square sprites keep their native size.
	/// </summary>
	public void PushReward(string key, int amount) {
		IconBase temp = iconContainer.GetObject();
		iconContainer.MoveNext();
		temp.SetIconInfo(key, amount);
		ResetIconTween(temp);

		temp.spr_icon.MakePixelPerfect();
		if (temp.spr_icon.width == temp.spr_icon.height) {
			temp.spr_icon.width = 88;
			temp.spr_icon.height = 88;
		} else if (temp.spr_icon.width > 88 || temp.spr_icon.height > 88) {
			float temp2 = temp.spr_icon.width > temp.spr_icon.height ? temp.spr_icon.width / 88f : temp.spr_icon.height / 88f;
			temp.spr_icon.width = Mathf.RoundToInt(temp.spr_icon.width / temp2);
			temp.spr_icon.height = Mathf.RoundToInt(temp.spr_icon.height / temp2);
		}

		grid.Reposition();
	}

	/// <summary>
	/// Progress within the current hero rank level, e.g. point 150 with level bounds 100 and 300
	/// gives 0.25. A next-level point of 0 returns 0.
	/// </summary>
	private float HeroHrPercent(int point)
	{
		int hrLevel = Grid.GetHrLevel(point);
		int min = Grid.GetHrPoint(hrLevel);
		int max = Grid.GetHrPoint(hrLevel + 1);

		if (max == 0)
		{
			return 0;
		}

		return (float)(point - min) / (max - min);
	}

	IEnumerator DisableConfirm() {
		BoxCollider col = btn_extra_bonus.GetComponent<BoxCollider>();
		col.enabled = false;
		yield return new WaitForSeconds(2);
		col.enabled = true;
	}

	/// <summary>
	/// Claims in mode 0; only on success is one "Ads" use consumed and its cooldown restarted.
	/// </summary>
	void OnRewarded() {
		Action callback = () => {
			WebSocketClient.instance.GetExtraBonus((int)crtBonusType, 0, (success) => {
				if (success) {
					Singleton<TimesLimitHelper>.Instance.Use("Ads");
					Singleton<CooldownHelper>.Instance.ResetCooldown("Ads");
					Tracking.Event(entrance, "gainExtraBonus");
				}

				return false;
			});
		};
		Leave(callback);
	}

	/// <summary>
	/// Same as OnRewarded but claims in mode 1 and charges the "AdsForce" limits.
	/// </summary>
	void OnRewardedByForceAds() {
		Action callback = () => {
			WebSocketClient.instance.GetExtraBonus((int)crtBonusType, 1, (success) => {
				if (success) {
					Singleton<TimesLimitHelper>.Instance.Use("AdsForce");
					Singleton<CooldownHelper>.Instance.ResetCooldown("AdsForce");
				}

				return false;
			});
		};
		Leave(callback);
	}

	/// <summary>
	/// Keeps the button effect running only while this page is the front view and the button is
	/// visible.
	/// </summary>
	void OnViewBringToFront(Notification no) {
		if (no.id != NotificationID.VIEW_BRING_TO_FRONT) return ;

		string viewName = (string)no.GetInfo(0);
		if (viewName.Equals("ResultPage")) {
			if (btn_extra_bonus.gameObject.activeInHierarchy) {
				effectNode.gameObject.SetActive(true);
				bonus_btn_vfx.Play();
			}
		} else {
			if (btn_extra_bonus.gameObject.activeInHierarchy) {
				effectNode.gameObject.SetActive(false);
				bonus_btn_vfx.Stop();
			}
		}
	}

	void PlayRewardAnim() {
		StartCoroutine(RewardProcess());
	}
	void PlayEXPAnim() {
		StartCoroutine(ExpProcess());
	}
	/// <summary>
	/// Marks the button stage reached; the button only appears once the server reply has also
	/// arrived.
	/// </summary>
	void PlayButtonAnim() {
		hasShownExtraBonusBtn = true;
		if(hasCheckExtraReward) {
			StartCoroutine(ButtonProcess());
		}
	}

	/// <summary>
	/// Animates each icon in use, 0.2s apart.
	/// </summary>
	IEnumerator RewardProcess() {
		List<IconBase> list = iconContainer.list;
		for (int i = 0; i < list.Count && i < iconContainer.UsingCount; i++) {
			IconBase icon = list[i];
			PlayIconTween(icon);
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// For each level crossed, fills the bar to full. The first level starts at the old fraction
	/// and takes proportionally less time (start 0.25 takes 0.75s); later levels start at 0 and
	/// take 1s. The level-up notice shows once. Then the bar fills from 0, or from the old fraction
	/// if no level was gained, to the new fraction, e.g. 0.2 to 0.6 in 0.4s.
	/// </summary>
	IEnumerator ExpProcess() {
		const float totalTime = 1.0f;
		int crtLevel = _is_hr_exp ? Grid.GetHrLevel(_exp_new) : Singleton<PlayerData>.Instance.GetLv(_exp_new);
		int oldLevel = _is_hr_exp ? Grid.GetHrLevel(_exp_old) : Singleton<PlayerData>.Instance.GetLv(_exp_old);
		int lvUpNum = 0;
		
		for (int temp_lv = oldLevel; temp_lv < crtLevel; ++temp_lv) {
			float startPercent = _is_hr_exp ? HeroHrPercent(_exp_old) : Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old);
			spr_exp_bar.fillAmount = temp_lv == oldLevel ? startPercent : 0;

			float spendTime = totalTime * (1 - spr_exp_bar.fillAmount);
			TweenFill.Begin(this.spr_exp_bar.gameObject, spendTime, 1);
			yield return new WaitForSeconds(spendTime + 0.05f );

			if( 0 == lvUpNum )
			{
				if (_is_hr_exp) {
					string text = Localization.Format("congratulate-lv-up", oldLevel, crtLevel);
					Alert.Init(text);
				} else {
					Singleton<PlayerData>.Instance.ShowLevelUp();
				}
			}
			++lvUpNum;
		}

		float old_p = (oldLevel < crtLevel) ? 0 : _is_hr_exp ? HeroHrPercent(_exp_old) : Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_old);
		float crt_p = _is_hr_exp ? HeroHrPercent(_exp_new) : Singleton<PlayerData>.Instance.GetLvUpPercent(_exp_new);

		spr_exp_bar.fillAmount = old_p;
		float time = totalTime * (crt_p - old_p);

		TweenFill.Begin(this.spr_exp_bar.gameObject, time, crt_p);
	}

	/// <summary>
	/// The label shows the plain title for VIP players and the formatted offer text otherwise.
	/// Share and continue slide first, and the button appears 0.2s later with its collider
	/// re-enabled. The finish handler is cleared before being added so handlers do not pile up
	/// across visits.
	/// </summary>
	IEnumerator ButtonProcess() {
		Tracking.Event(entrance, "openExtraBonusView");

		bool isVip = Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.no_ad);
		var btnText = isVip ? Localization.Get("extra-bonus-title") : Localization.Format("free-gold-content", Localization.Get("extra-bonus-title"));
		btn_extra_bonus.GetComponentInChildren<UILabel>().text = btnText;

		_tween_share.ResetToBeginning();
		_tween_continue.ResetToBeginning();

		_tween_share.PlayForward();
		_tween_continue.PlayForward();

		yield return new WaitForSeconds(0.2f);
		
		btn_extra_bonus.gameObject.SetActive(true);

		BoxCollider col = btn_extra_bonus.GetComponent<BoxCollider>();
		col.enabled = true;
		
		_tween_extra_bonus.ResetToBeginning();

		yield return new WaitForSeconds(0.01f);
		_tween_extra_bonus.PlayForward();

		_tween_extra_bonus.onFinished.Clear();
		_tween_extra_bonus.onFinished.Add(new EventDelegate(OnBonusTweenFinish));
	}

	/// <summary>
	/// Starts the button effect only if this page is the top view; OnViewBringToFront toggles it
	/// later.
	/// </summary>
	void OnBonusTweenFinish() {
		btn_extra_bonus.GetComponent<UISprite>().color = Color.white;

		if (MyUtils.IsTopView(this.gameObject.name)) {
			effectNode.gameObject.SetActive(true);
			bonus_btn_vfx.Play();
		} else {
			effectNode.gameObject.SetActive(false);
		}
	}

	void ResetIconTween(IconBase icon) {
		// 复位动画
		TweenColor tc = icon.GetComponent<TweenColor>();
		if (tc != null) {
			tc.ResetToBeginning();
		}
		TweenScale ts = icon.GetComponent<TweenScale>();
		if (ts != null) {
			ts.ResetToBeginning();
		}
		// A clear colour keeps the icon invisible until PlayIconTween fades it in.
		icon.spr_icon.color = Color.clear;
	}

	void PlayIconTween(IconBase icon) {
		// 填色动画
		icon.spr_icon.color = new Color(1, 1, 1, 0.6f);
		TweenColor.Begin(icon.gameObject, 0.2f, Color.white);

		// 伸缩动画
		icon.transform.localScale = Vector3.one * 0.8f;
		TweenScale.Begin(icon.gameObject, 0.2f, Vector3.one);

		// 火花
		GameObjectPool.Instantiate("Particles/itmlight", icon.transform, Vector3.zero);
	}

	/// <summary>
	/// Runs after this frame's fill tweens, keeping the particle at the bar's fill edge: x is width
	/// times fill, clamped to 6.2..704. For example, width 700 at fill 0.5 gives 350.
	/// </summary>
	void LateUpdate() {
		if (spr_exp_bar.gameObject.activeInHierarchy) {
			int width = spr_exp_bar.width;
			Vector3 pos = exp_particle.transform.localPosition;
			pos.x = width * spr_exp_bar.fillAmount;
			pos.x = Mathf.Max(pos.x, 6.2f);
			pos.x = Mathf.Min(pos.x, 704f);
			exp_particle.transform.localPosition = pos;
		}
	}

	Vector3 _pos_result_player_1_base;
	Vector3 _pos_result_player_2_base;
	Vector3 _pos_result_player_1_mid;
	Vector3 _pos_result_player_2_mid;
	TweenPosition _tween_share;
	TweenPosition _tween_continue;
	TweenScale _tween_extra_bonus;

	int _exp_old;
	int _exp_new;
	int _exp_addition;
	bool _is_hr_exp;
	ParticleVector exp_particle;
	/// <summary>
	/// Only ever cleared here; ClearAnim removes the timeline when one is set.
	/// </summary>
	string timelineGuid;
	/// <summary>
	/// Effect root for the bonus button, shown with bonus_btn_vfx.
	/// </summary>
	public Transform effectNode;
}
