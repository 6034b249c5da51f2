/*
 * Lists candidate guilds from GuildData.matchList in a horizontal row and shows the guild's season
 * ranking. On entry, a null list is requested from the server with false and an empty list with
 * true, while a non-empty cached list is drawn without any request. The refresh button always
 * requests with true. The own-field button swaps this window for GVGEnlistWin.
 */
using UnityEngine;
using System.Collections.Generic;

public class GVGMatchWin: MonoBehaviour {

	public UILabel lbl_ranking;
	public UIButton btn_exit;
	public UIButton btn_selfField;
	public UIButton btn_refresh;
	public UIScrollView scrollview;

	public GuildMatchCell original_cell;
	ListContainer<GuildMatchCell> cell_container;

	void Awake() {
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
		btn_selfField.onClick.Add(new EventDelegate(OnClickSelfField));
		btn_refresh.onClick.Add(new EventDelegate(OnClickRefreshMatchList));
		cell_container = new ListContainer<GuildMatchCell>(original_cell);
	}

	void OnEnter() {
		RefreshInfo();
		// Only a successful reply redraws the row; a failed request leaves the cells as they were.
		if (Singleton<GuildData>.Instance.matchList == null) {
			WebSocketClient.instance.GuildMatchList(false, (bool s) => {
				if (s) {
					RefreshScrollview();
				}
				return false;
			});
		} else if (Singleton<GuildData>.Instance.matchList.Count == 0) {
			WebSocketClient.instance.GuildMatchList(true, (bool s) => {
				if (s) {
					RefreshScrollview();
				}
				return false;
			});
		} else {
			RefreshScrollview();
		}
	}

	void RefreshInfo() {
		lbl_ranking.text = Localization.Format("season-rank", Singleton<GuildData>.Instance.ranking);
	}
	
	void RefreshScrollview() {
		cell_container.Reset();
		List<BattleGuildInfo> matchList = Singleton<GuildData>.Instance.matchList;
		for (int i = 0; i < matchList.Count; i++) {
			var info = matchList[i];
			GuildMatchCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.Initial(info);
			// Uses the same 206-unit spacing from x = -381 as the manor rows, but no drag widget
			// is resized here.
			cell.transform.localPosition = new Vector3(-381 + i * 206, cell.transform.localPosition.y, 0);
			cell.gameObject.SetActive(true);
		}
		cell_container.UnifyRest(MoveAway);
		scrollview.ResetPosition();
	}
	
	void MoveAway(MonoBehaviour behaviour) {
		behaviour.gameObject.SetActive(false);
	}

	void OnClickExit() {
		MyPage.RootPopDown(string.Empty);
	}

	void OnClickSelfField() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// This window is popped before GVGEnlistWin is pushed.
		MyPage.RootPopDown(string.Empty);
		MyPage.RootPopUp("GVGEnlistWin");
	}

	void OnClickRefreshMatchList() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// This request runs whatever the cached list holds, and each successful reply redraws from
		// matchList.
		WebSocketClient.instance.GuildMatchList(true, (bool s) => {
			if (s) {
				RefreshScrollview();
			}
			return false;
		});
	}
}
