/*
 * Lists achievements that still have an unclaimed bonus in a sorted NGUI grid. Awake builds the
 * cell pool from a template and sets the grid's sort. Refresh subscribes to achievement changes
 * and rebuilds the list, and OnDisable unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class AchievementWin : TabSubviewBase
{
	public AchievementCell achievementCell;
	ListContainer<AchievementCell> cell_container;
	public UIScrollView scrollview;
	public UIGrid grid;

	// Use this for initialization
	void Awake ()
	{
		cell_container = new ListContainer<AchievementCell> (achievementCell);

		// Cells with btnActive come first, then btnEnable, then ascending id, so an active id 9
		// precedes an inactive id 2.
		grid.onCustomSort = delegate (Transform a, Transform b) {
			AchievementCell c = a.GetComponent <AchievementCell> ();
			AchievementCell d = b.GetComponent <AchievementCell> ();

			if (c.btnActive && !d.btnActive) {
				return -1;
			}
            
			if (!c.btnActive && d.btnActive) {
				return 1;
			}

			if (c.btnEnable && !d.btnEnable) {
				return -1;
			}

			if (!c.btnEnable && d.btnEnable) {
				return 1;
			}

			if (c.id < d.id) {
				return -1;
			}

			if (c.id > d.id) {
				return 1;
			}

			return 0;
		};
	}

	public override void Refresh ()
	{
        
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.ACHIEVE_CHANGED, OnAchieveChanged);

		RefreshScrollview ();
	}

	void OnDisable ()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.ACHIEVE_CHANGED, OnAchieveChanged);
	}


	void OnAchieveChanged (Notification no)
	{
		RefreshScrollview ();
	}

	void RefreshScrollview ()
	{
        
		cell_container.Reset ();
        
		AchievementConfig[] configs = Grid.GetAllAchievement ();
        
		for (int i = 0; i < configs.Length; i++) {
			AchievementConfig config = configs [i];
                
			// Achievement "8" shows only in Chinese builds without third-party sign-on.
			if (config.id.Equals ("8") && (!BuildSettings.instance.IsChinese || BuildSettings.instance.IsThirdPartySignOn)) {
				continue;
			}
                
			var dic = DataParser.DeserializeObject<Dictionary<string, object>> (config.bonus);
            
			bool hasBonusUnTake = false;
			List<string> keys = new List<string> (dic.Keys);
			// Only the bonus count matters here: entry j counts as claimed when
			// PlayerData.achievement has "<id>_<j>". For id 3 with two entries, a cell appears
			// unless both "3_0" and "3_1" exist.
			for (int j = 0; j < keys.Count; j++) {
				string id = string.Format ("{0}_{1}", config.id, j);
                
				if (PlayerData.Instance.achievement.ContainsKey (id)) {
					continue;
				}
                
				hasBonusUnTake = true;
				break;
                
			}
                
			if (hasBonusUnTake) {
				AchievementCell cell = cell_container.GetObject ();
				cell_container.MoveNext ();
				cell.Initial (configs [i]);
				cell.gameObject.SetActive (true);
			}
		}
        
		// MoveAway hides the pooled cells unused in this pass, and Reposition then applies the
		// custom sort.
		cell_container.UnifyRest (MoveAway);

		grid.Reposition ();
		scrollview.ResetPosition ();
	}

	void MoveAway (MonoBehaviour unused)
	{
		unused.gameObject.SetActive (false);
	}

}
