/*
 * Lists the check-in tasks whose reward has not yet been taken, reusing pooled cells. Refresh
 * subscribes to task-change notifications and rebuilds the list, and OnDisable unsubscribes. A
 * rebuild takes cells from the container in order, initialises and shows them, hides the ones left
 * over, then re-sorts the grid with the comparer set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckInTaskWin : TabSubviewBase {

	public CheckinTaskCell cell;
	private ListContainer<CheckinTaskCell> cell_container;

	public UIScrollView scrollview;
	public UIGrid grid;

	private void Awake() {
		cell_container = new ListContainer<CheckinTaskCell>( cell, true, null );

		// Grid order puts cells with btnActive first, then cells with btnEnable, then ascending
		// id; for example, an active cell with id 9 sorts ahead of an inactive one with id 2.
		grid.onCustomSort = 
			( a, b ) =>{
                CheckinTaskCell ca = a.GetComponent<CheckinTaskCell>();
                CheckinTaskCell cb = b.GetComponent<CheckinTaskCell>();
				if ( (ca.btnActive == true) && (cb.btnActive == false) )
					return -1;
				if ( (ca.btnActive == false) && (cb.btnActive == true) )
					return 1;
				if ( (ca.btnEnable == true) && (cb.btnEnable == false) )
					return -1;
				if ( (ca.btnEnable == false) && (cb.btnEnable == true) )
					return 1;
				if ( ca.id < cb.id ) 
					return -1;
				if ( ca.id > cb.id ) 
					return 1;
				return 0;
			};
	}

	public override void Refresh() {
		Singleton<NotificationCenter>.Instance.AddListener( NotificationID.CHECK_IN_TASK_CHANGE, OnTaskChanged );
		RefreshScrollview();
	}

	private void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener( NotificationID.CHECK_IN_TASK_CHANGE, OnTaskChanged );
	}

	private void OnTaskChanged( Notification no ) {
		RefreshScrollview();
	}

	private void RefreshScrollview() {
		// Reset rewinds the container so the loop below reuses cells from the start, and UnifyRest
		// later hides every cell not taken in this pass.
		cell_container.Reset();

        // checkin task
		CheckInTaskConfig[] ciTaskArray = Grid.GetAllCheckInTask();	
		for ( int i = 0; i < ciTaskArray.Length; ++i ) {
            // checkin task activity
            ActivityInfo taskActivity = Grid.GetActivityByType( (int)ActivityType.CHECK_IN_TASK );
            // A task is skipped only when the player's data for the check-in activity holds an
            // entry for its id with an "ra" key; with no activity entry, every task is listed.
            if ( Singleton<PlayerData>.Instance.activity.ContainsKey( taskActivity.id ) ) {
                //  check in task info dict with activity id as key
                var ciTaskInfo = DataParser.ToObject<Dictionary<string,object>>( Singleton<PlayerData>.Instance.activity[ taskActivity.id ] );
                //  task info with task id as key
                if ( ciTaskInfo.ContainsKey( ciTaskArray[i].id ) ) {
                    //  task status with status id as key
                    var taskStatus = DataParser.ToObject<Dictionary<string,object>>( ciTaskInfo[ciTaskArray[i].id] ); 
                    if ( taskStatus.ContainsKey( "ra" ) )  // ra - receive award
                        continue;
                }
            }
			CheckinTaskCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.Initial( ciTaskArray[i] );
			cell.gameObject.SetActive( true );
		}

		cell_container.UnifyRest( MoveAway );
		grid.Reposition();
		scrollview.ResetPosition();
	}

	private void MoveAway( MonoBehaviour unused ) {
		unused.gameObject.SetActive( false );
	}
}
