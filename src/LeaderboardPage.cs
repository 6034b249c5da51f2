/*
 * Shows a scrolling leaderboard for one ranking category at a time, from lists cached in
 * ServerData. SwitchRankView picks the category and calls GetRankingDataSource to load that
 * category's list and fetch time. It then either draws the cached list or asks the WebSocket
 * client for a new one, when the cache is older than REQUEST_INTERVAL. ShowResult lays the rows
 * out in reused cells. The season countdown label is rewritten every frame, and OnEnter subscribes
 * to season end while OnDisable unsubscribes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class LeaderboardPage : MonoBehaviour {
	public GameObject leaderboardResult;
	public Transform grid;

	//header button
	public GameObject btn_close;
	public GameObject btn_season;

	public LeaderboardTabGroup tab_group;
	public UILabel			season_txt;

	/// <summary>
	/// Row cells kept across category switches; rows past the current list length are moved
	/// offscreen, not removed.
	/// </summary>
	private List<LeaderboardResult> cellList = new List<LeaderboardResult>();
	private bool isLoading = false;

	/// <summary>
	/// Starts as Unknown, so the first SwitchRankView never returns early at the same-type check.
	/// </summary>
	private RankType crtType = RankType.Unknown;
	/// <summary>
	/// After GetRankingDataSource only one of these three holds a list: crtList for Global, Local,
	/// Kings and Charm, guildList for Guild, hrList for HR.
	/// </summary>
	private List<RankingPlayer> crtList;
	private List<RankingGuild> guildList;
	private List<RankingHR> hrList;
	/// <summary>
	/// Copied from ServerData for the current category; SwitchRankView compares it to now.
	/// </summary>
	private DateTime lastFetchTime;

	/// <summary>
	/// In seconds; a cached list fetched longer ago than this is requested again.
	/// </summary>
	public const float REQUEST_INTERVAL = 150;

	void Awake(){
		leaderboardResult.gameObject.SetActive (false);
	}
	// Use this for initialization
	void Start () {
		UIEventListener.Get(btn_close).onClick += OnClickExit;
		UIEventListener.Get(btn_season).onClick += OnClickSeasonBonus;

		tab_group.SetCallback(OnClickTab);

		this.leaderboardResult.transform.parent = this.transform;
		this.leaderboardResult.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () {
		RefreshSeasonTime();
	}

	void OnEnter(){
		this.isLoading = false;
		tab_group.SetDefaultValue(0);
		// Forced so that re-entering redraws even when Global was already the current type.
		this.SwitchRankView(RankType.Global, true);
		WebSocketClient.instance.onSeasonOver += OnSeasonOver;
	}

	void OnDisable(){
		if (WebSocketClient.instance) {
			WebSocketClient.instance.onSeasonOver -= OnSeasonOver;
		}
	}

	void OnSeasonOver(){
		MyPage.RootSwitchBack();
	}

	void RefreshSeasonTime() {
		season_txt.text = string.Format("{0}{1}", Localization.Get("time-left"), Singleton<ServerData>.Instance.SeasonLeftTime());
	}

	void OnClickExit(GameObject go){
		if (go == this.btn_close) {
			// The close sound is skipped while a request is pending, but the page still switches
			// back.
			if (!this.isLoading) {
				SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
			}
			MyPage.RootSwitchBack();
		}
	}

	void OnClickTab(int id) {
		// Tab index is offset by one to get the RankType value.
		this.SwitchRankView((RankType)(id + 1));
	}

	void SwitchRankView(RankType type, bool forceToRefresh = false){
		if (this.crtType == type && !forceToRefresh) {
			//type not change, cause no refresh
			return;
		}
		this.crtType = type;
		// Must run before the age check so lastFetchTime belongs to the new category. Example:
		// fetched 200 s ago is more than 150, so a request is sent; fetched 100 s ago shows the
		// cache.
		this.GetRankingDataSource();
		TimeSpan ts = DateTime.Now - this.lastFetchTime;
		double sec = ts.TotalSeconds;
		if (sec > REQUEST_INTERVAL) {
			this.isLoading = true;
			// The callback re-reads ServerData and draws only if the list for the requested type
			// is non-null; its return value reports success, and isLoading is cleared either way.
			WebSocketClient.instance.RequestRankingList(type, (s) => {
				this.isLoading = false;
				if(s){
					GetRankingDataSource();
					if (type == RankType.HR) {
						if (this.hrList != null) {
							this.ShowResult();
						}
					} else if (type == RankType.Guild) {
						if (this.guildList != null) {
							this.ShowResult();
						}
					} else {
						if (this.crtList != null) {
							this.ShowResult();
						}
					}
					return true;
				}else{
					return false;
				}
			});
		} else {
			this.ShowResult();
		}
	}

	void GetRankingDataSource() {
		this.hrList = null;
		this.guildList = null;
		this.crtList = null;
		if (this.crtType == RankType.Global) {
			this.crtList = Singleton<ServerData>.Instance.globalRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchGlobal;
		} else if (this.crtType == RankType.Local) {
			this.crtList = Singleton<ServerData>.Instance.localRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchLocal;
		} else if (this.crtType == RankType.Kings) {
			this.crtList = Singleton<ServerData>.Instance.kingsPartyList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchAllKings;
		} else if (this.crtType == RankType.Guild) {
			this.guildList = Singleton<ServerData>.Instance.guildRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchGuild;
		} else if (this.crtType == RankType.HR) {
			this.hrList = Singleton<ServerData>.Instance.hrRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchHR;
		} else if (this.crtType == RankType.Charm) {
			this.crtList = Singleton<ServerData>.Instance.charmRankingList;
			lastFetchTime = Singleton<ServerData>.Instance.lastTimeFetchCharm;
		}
	}

	private void ShowResult() {

		int cellNum = this.cellList.Count;
		int totalNum = 0;
		if (this.crtType == RankType.HR) {
			totalNum = this.hrList.Count;
		} else if (this.crtType == RankType.Guild) {
			totalNum = this.guildList.Count;
		} else {
			totalNum = this.crtList.Count;
		}
		
		for (int i = 0; i < totalNum; i++) {
			LeaderboardResult lrObj;
			// Existing cells are reused; extra ones are taken from GameObjectPool and kept in
			// cellList.
			if (i < cellNum) {
				lrObj = this.cellList[i];
			} else {
				lrObj = GameObjectPool.Instantiate<LeaderboardResult>(this.leaderboardResult, this.grid.transform, Vector3.zero);
				this.cellList.Add(lrObj);
			}
			lrObj.gameObject.SetActive(true);

			if (this.crtType == RankType.HR) {
				lrObj.Init(this.hrList[i], i);
			} else if (this.crtType == RankType.Guild) {
				lrObj.Init(this.guildList[i], i);
			} else {
				lrObj.Init(this.crtList[i], i);
			}

			Vector2 pos = Vector3.zero;
			// Rows sit 50 units apart going down, so row 3 is at y = -150.
			pos.y = -50 * i;
			lrObj.transform.localPosition = pos;
		}

		for (int i = totalNum; i < cellNum; i++) {
			// Unused cells are parked far off to the side instead of being deactivated.
			this.cellList[i].transform.localPosition = new Vector3(10000, 0, 0);
		}
		
		this.grid.GetComponent<UIScrollView>().ResetPosition();
	}

	public void OnClickSeasonBonus(GameObject go) {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// The sound plays on every click, but the popup opens only when last season's top data
		// exists.
		if (Singleton<ServerData>.Instance.lastSeasonTop != null) {
			MyPage.RootPopUp("SeasonBonusWin");
		}
	}

}
