/*
 * Lists every configured title task in pooled cells inside a sorted grid. Refresh subscribes to
 * title-change and purchase notifications, and both of them rebuild the list. OnDisable removes
 * those subscriptions.
 */
using UnityEngine;

public class TitleTaskWin : TabSubviewBase {
	public TitleTaskCell titleCell;
	private ListContainer<TitleTaskCell> cell_container;

	public UIScrollView scrollview;
	public UIGrid grid;

	void Awake() {
		cell_container = new ListContainer<TitleTaskCell>(titleCell);
		// The grid's comparator puts cells with an active button first, then cells with an enabled
		// button, then orders by ascending id. For example, an active id 9 comes before an
		// inactive id 2.
		grid.onCustomSort = (Transform a, Transform b) => {
			TitleTaskCell ca = a.GetComponent<TitleTaskCell>();
			TitleTaskCell cb = b.GetComponent<TitleTaskCell>();
			if (ca.btnActive && !cb.btnActive) {
				return -1;
			} else if (!ca.btnActive && cb.btnActive) {
				return 1;
			}
			if (ca.btnEnable && !cb.btnEnable) {
				return -1;
			} else if (!ca.btnEnable && cb.btnEnable) {
				return 1;
			}
			if (ca.id < cb.id) {
				return -1;
			} else if (ca.id > cb.id) {
				return 1;
			}
			return 0;
		};
	}

	public override void Refresh() {
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TITLE_CHANGED, OnAchieveChanged);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FINISH_PURCHASE, OnAchieveChanged);
		
		RefreshScrollview();
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TITLE_CHANGED, OnAchieveChanged);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, OnAchieveChanged);
	}

	void OnAchieveChanged(Notification no) {
		RefreshScrollview();
	}

	void RefreshScrollview() {
		cell_container.Reset();
		
		TitleConfig[] titleList = Grid.GetTitleConfig();

		// One cell is built for each title config, and unused pooled cells are hidden afterwards.
		for (int i=0; i<titleList.Length; ++i) {
			TitleTaskCell cell = cell_container.GetObject();			
			cell_container.MoveNext();
			cell.Initial(titleList[i]);

			cell.gameObject.SetActive(true);
		}
		
		cell_container.UnifyRest(MoveAway);

		// The grid repositions after all cells are set up, so the ordering sees every cell's final
		// button state.
		grid.Reposition();
		scrollview.ResetPosition();
	}

	private void MoveAway(MonoBehaviour unused) {
		unused.gameObject.SetActive(false);
	}
}
