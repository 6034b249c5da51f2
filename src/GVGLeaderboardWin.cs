/*
 * Shows the GVG guild ranking as a vertical list from ServerData.gvgRankingList. A fresh list is
 * requested only when the last fetch is more than 150 seconds old. While a request is pending the
 * scroll view stays hidden, and RefreshScrollview shows it again and lays out the rows.
 */
using UnityEngine;
using System.Collections.Generic;

public class GVGLeaderboardWin: MonoBehaviour {
	
	public UIButton btn_exit;
	public UIScrollView scrollview;
	public LeaderboardResult originals_cell;
	ListContainer<LeaderboardResult> cell_container;
	
	void Awake() {
		cell_container = new ListContainer<LeaderboardResult>(originals_cell); 
		btn_exit.onClick.Add(new EventDelegate(OnClickClose));
	}
	
	void OnEnter() {
		// Compares the local clock with lastTimeFetchGVG; a fetch 200 s ago gives 200 > 150 and
		// triggers a request.
		System.TimeSpan datespan = System.DateTime.Now - Singleton<ServerData>.Instance.lastTimeFetchGVG;
		double secondInterval = datespan.TotalSeconds;
		
		if (secondInterval > 150)
		{
			// Stays hidden until a successful reply calls RefreshScrollview; if the request fails,
			// it remains hidden.
			scrollview.gameObject.SetActive(false);
			RequestData();
		}
		else {
			RefreshScrollview();
		}
	}
	
	void RequestData() {
		WebSocketClient.instance.RequestRankingList(RankType.GVG, (bool s) => {
			if (s) {
				RefreshScrollview();
			}
			return false;
		});
	}
	
	void RefreshScrollview() {
		scrollview.gameObject.SetActive(true);
		cell_container.Reset();
		List<RankingGuild> rankList = Singleton<ServerData>.Instance.gvgRankingList;
		for (int i = 0; i < rankList.Count; i++) {
			LeaderboardResult cell = cell_container.GetObject();
			cell_container.MoveNext();
			var info = rankList[i];
			
			cell.gameObject.SetActive(true);
			
			cell.Init(info, i);
			// update cell position
			Vector2 _pos = Vector3.zero;
			// Rows step 50 units downward, so row 3 sits at y = -150.
			_pos.y = - 50 * i;
			cell.transform.localPosition = _pos;
		}
		cell_container.UnifyRest(MoveAway);
		scrollview.ResetPosition();
	}

	void MoveAway(MonoBehaviour behaviour) {
		behaviour.gameObject.SetActive(false);
	}
	
	void OnClickClose() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopDown(string.Empty);
	}
	
}
