/*
 * Builds a horizontal row of stage cells from EmbattleConfig's stage dictionary, each named by its
 * stage key. Clicking a stage opens EmbattleEnterWin and asks its EmbattleWin to list that stage's
 * levels.
 */
using UnityEngine;

public class EmbattleStageWin :MonoBehaviour 
{
	public UIButton close_btn;
	public UIWidget drag_scroll;
	public UIScrollView srollview;
	public EmbattleStageCell		stageCell;
	ListContainer<EmbattleStageCell> cell_container;

	public void Awake () {
		close_btn.onClick.Add (new EventDelegate (this.OnClickClose));
		cell_container = new ListContainer<EmbattleStageCell>(stageCell, true);
	}

	public void OnEnter() {
		RefershReward ();
	}

	public void RefershReward() {

		cell_container.Reset ();

		System.Collections.Generic.Dictionary<int,LevelStageData> dic =  EmbattleConfig.Instance.GetStageDic ();
		// Only integer keys present in the dictionary produce cells; missing keys are skipped.
		for(int i = 0; i <= dic.Count;i++) {
			if (!dic.ContainsKey(i)) continue;
			LevelStageData cellData = dic[i];
			EmbattleStageCell cell = cell_container.GetObject ();
			cell_container.MoveNext ();
			cell.RefreshCell(i, (int)cellData.lv_lock);
			// The stage key is stored in the name so OnClickStage can parse it back.
			cell.name = i.ToString();
			// Cells are 206 units apart, key 0 at x = -175, so key 2 sits at 237.
			cell.transform.localPosition = new Vector3(-175 + i * 206, cell.transform.localPosition.y, 0);
			cell.gameObject.SetActive (true);
		}
		// The drag area spans one 206-unit slot per stage.
		drag_scroll.width = Mathf.RoundToInt (dic.Count * 206);
		drag_scroll.transform.localPosition = new Vector3 (-270, drag_scroll.transform.localPosition.y, 0);

		cell_container.UnifyRest (MoveAway);
		srollview.ResetPosition ();
	}

	private void MoveAway (MonoBehaviour unused)
	{
		unused.gameObject.SetActive (false);
	}

	void OnClickStage (GameObject go) {
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		if (go.GetComponent<UILabel> ().text == "锁") return;
		
		// Parses the stage key back from the clicked object's name.
		int stageID = int.Parse (go.name);		
		GameObject win = MyPage.RootPopUp("EmbattleEnterWin");
		EmbattleWin scipt = win.GetComponent<EmbattleWin>();
		scipt.RefershLevel(stageID);
	}

	void OnClickClose() {
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		MyPage.RootPopDown (string.Empty);
	}
}
