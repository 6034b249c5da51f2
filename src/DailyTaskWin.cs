/*
 * Lists up to five daily tasks in a grid and keeps them ordered by a custom sort. Refresh builds
 * the cells and subscribes to DAILY_TASK_CHANGED; each notification only re-sorts the grid and
 * scrolls back to the start. OnDisable unsubscribes.
 */
using UnityEngine;
using System;

public class DailyTaskWin : TabSubviewBase
{
	public DailyTaskCell cell;
	private ListContainer<DailyTaskCell> cell_container;
	public UIScrollView scrollview;
	public UIGrid grid;

	void Awake ()
	{
		cell_container = new ListContainer<DailyTaskCell> (cell, true);
		// Sort order: member tasks first, then cells with btnActive, then with btnEnable, then
		// ascending id.
		grid.onCustomSort = delegate(Transform a, Transform b) {
			DailyTaskCell cellA = a.GetComponent<DailyTaskCell>();
			DailyTaskCell cellB = b.GetComponent<DailyTaskCell>();
			if (cellA.IsMemberTask())
			{
				// Two member tasks compare equal here and are not ordered further by the later
				// keys.
				return cellB.IsMemberTask() ? 0 : -1;
			}
			else
			{
				if (cellB.IsMemberTask())
					return 1;
			}
			if (cellA.btnActive && !cellB.btnActive)
				return -1;
			else if (!cellA.btnActive && cellB.btnActive)
				return 1;
			if (cellA.btnEnable && !cellB.btnEnable)
				return -1;
			else if (!cellA.btnEnable && cellB.btnEnable)
				return 1;

			if (cellA.id < cellB.id) return -1;
			else if (cellA.id > cellB.id) return 1;
			return 0;
		};
	}

	public override void Refresh ()
	{
		NotificationCenter.Instance.AddListener(NotificationID.DAILY_TASK_CHANGED, this.OnDailyTaskChanged);
		RefreshScrollview ();
	}

	void OnDisable ()
	{
		NotificationCenter.Instance.RemoveListener(NotificationID.DAILY_TASK_CHANGED, this.OnDailyTaskChanged);
	}

	void OnDailyTaskChanged (Notification no)
	{
		grid.Reposition ();
		scrollview.ResetPosition ();
	}

	void RefreshScrollview ()
	{
		cell_container.Reset ();
		DailyTaskConfig[] configs = Grid.GetAllDailyTask ();
		// Only the first five configs are considered; skipped ones still count toward the five.
		for (int i = 0; i < configs.Length && i < 5; i++) {
			DailyTaskConfig t = configs [i];

			// A member-first task is shown only when the player has an entry for it whose first
			// value, parsed as a time, is not before the local now.
			if (t.isMemberFirst) {
				if (PlayerData.Instance.dailyTask.data.ContainsKey (t.id)) {
					DateTime time = DataParser.ParseDateTime ((long)PlayerData.Instance.dailyTask.data [t.id] [0]);
					if (time < ServerData.Instance.LocalNow) {
						continue;
					}
				} else {
					continue;
				}
			}

			DailyTaskCell cell = cell_container.GetObject ();
			cell_container.MoveNext ();
			cell.Initial (t);
			cell.gameObject.SetActive (true);
		}
		
		// Hands MoveAway, which deactivates the cell it is given, to UnifyRest.
		cell_container.UnifyRest (MoveAway);
		grid.Reposition ();
		scrollview.ResetPosition ();
	}

	private void MoveAway (MonoBehaviour unused)
	{
		unused.gameObject.SetActive (false);
	}
}
