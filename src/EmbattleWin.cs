/*
 * Lists the levels of one stage in a horizontal row and marks the level after the last one the
 * player finished. RefershLevel does all the work and is called with the stage id by
 * EmbattleStageWin.
 */
using UnityEngine;

public class EmbattleWin : MonoBehaviour 
{
	public UIButton close_btn;
	public UIWidget select_circle;
	public UIWidget drag_scroll;
	public UILabel lbl_title;
	public UIScrollView srollview;
	public EmbattleLevelCell		levelCell;
	ListContainer<EmbattleLevelCell> cell_container;

	public void Awake () {
		close_btn.onClick.Add (new EventDelegate (this.OnClickClose));
		cell_container = new ListContainer<EmbattleLevelCell>(levelCell, true);
	}

	public void OnEnter() {

	}

	public void RefershLevel(int stageID) {
		if (stageID <= 0)
		{
			// Stage ids of 0 or below get the newbie title instead of a numbered one.
			lbl_title.text = Localization.Get("newbie-stage");
		}
		else
		{
			lbl_title.text = Localization.Format("stage-level", stageID);
		}
		cell_container.Reset ();

		EmbattleLevelCell select_cell = null;
		LevelStageData stageData = EmbattleConfig.Instance.GetStageData(stageID);
		int last_level = PlayerData.Instance.GetLastFinishedLevelInStage(stageID);

		// The stage's num field sets how many level cells are built.
		int enum_num = (int)stageData.num;
		for(int i = 0; i < enum_num;i++) {
			// Level ids are stage * 100 plus a 1-based index, so stage 3 yields 301, 302, and so
			// on.
			int level = stageID * 100 + i + 1;
			LevelData cellData = EmbattleConfig.Instance.GetLevelData(level);
			EmbattleLevelCell cell = cell_container.GetObject ();
			cell_container.MoveNext ();
			cell.RefreshCell(level, cellData.reward, last_level);
			cell.transform.localPosition = new Vector3(-381 + i * 206, cell.transform.localPosition.y, 0);
			cell.gameObject.SetActive (true);
			// The next playable level gets the marker, e.g. last finished 302 puts it on 303.
			if (level == last_level + 1)  
			{
				select_cell = cell;
			}
		}
		if (select_cell != null) {
			select_circle.gameObject.SetActive(true);
			// Parenting the circle to the cell's icon makes it scroll with the cell.
			select_circle.transform.parent = select_cell.spr_icon.transform;
			select_circle.transform.localPosition = Vector3.zero;
		} else {
			// With no next level in this stage, the circle is moved back under the window and
			// hidden.
			select_circle.transform.parent = transform;
			select_circle.gameObject.SetActive(false);
		}
		// One 206-unit slot per level, matching the cell spacing above.
		drag_scroll.width = Mathf.RoundToInt (enum_num * 206);
		drag_scroll.transform.localPosition = new Vector3 (-381, drag_scroll.transform.localPosition.y, 0);

		cell_container.UnifyRest (MoveAway);
		srollview.ResetPosition ();
	}

	private void MoveAway (MonoBehaviour unused)
	{
		unused.gameObject.SetActive (false);
	}
		
	void OnClickClose() {
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		MyPage.RootPopDown (string.Empty);
	}
}
