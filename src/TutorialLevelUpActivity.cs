/*
 * Points a connected player with exactly one win at the first activity cell whose button type is
 * OPEN, unless the activity data already holds key "1". Once the hint is up, opening the friend
 * list, a chest, enlisting or any view coming forward ends it. END notifies TUTORIAL_FINISH and
 * drops the view listener added in Play.
 */
using UnityEngine;

public class TutorialLevelUpActivity : ITutorial
{
	public const int TUTORIALID = 104;

	private enum Step {
		NOT_START = -1,
		CLICK_ACTIVITY = 0,
		END = 1,
	}

	private Step crtStep = Step.NOT_START;

	private GameObject _old_root;

	public int GetTutorialID() {
		return TUTORIALID;
	}

	public void Reset()
	{
		SetStep(Step.NOT_START);
	}

	/// <summary>
	/// It triggers when the player has no saved entry for the activity, or when the entry parsed as
	/// a dictionary lacks key "1". When the key is present, the tutorial is recorded finished.
	/// </summary>
	public bool IsTriggered(int condition)
	{
		if (WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.win == 1 && (condition & TutorialManager.CONDITION_NORMAL) != 0) {
			//取到升级宝箱活动
			ActivityInfo info = Grid.GetActivityByType(15); 
			if (!Singleton<PlayerData>.Instance.activity.ContainsKey(info.id))
				return true;
			var obj = DataParser.ToObject<System.Collections.Generic.Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[info.id]);

			if (obj.ContainsKey("1"))
				TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
			else 
				return true;
		}

		return false;
	}
		
	private void NextStep() {
		SetStep((Step)(crtStep+1));
	}

	private void SetStep(Step s) {
		if (s == crtStep) return;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);

		switch (crtStep) {
		case Step.CLICK_ACTIVITY:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENLIST);
			break;
		}

		crtStep = s;

		switch (crtStep) {
		case Step.CLICK_ACTIVITY:
			// 点击1号活动icon
			ActivityCell[] cells = LobbyPage.instance.gridActivity.GetComponentsInChildren<ActivityCell>();
			// If no cell is OPEN, nothing is pointed at, yet the ending listeners are still added.
			ActivityCell cell = null;
			foreach (var item in cells) {
				if(item.GetButtonType() == ActivityCellType.OPEN) {
					cell = item;
					break;
				}
			}

			if (cell != null) {
				Vector3 pos = GameCamera.instance.GetUIPosition(cell.transform.position, new Vector3(0,0,0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos, 0.7f);
			}
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_FRIEND_LIST, (Notification n) => {
				SetStep(Step.END);
			});
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_CHEST_VIEW, (Notification n) => {
				SetStep(Step.END);
			});

			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENLIST, (Notification n) => {
				SetStep(Step.END);
			});
			break;
		case Step.END:
			OnEnd();
			break;
		}
	}

	public void Update()
	{
		if (LobbyPage.instance.chest_win.IsShow)
			return;
	}

	public void Skip()
	{
	}

    private void OnChangeView(Notification no)
    {
		// Any view coming forward ends the tutorial unless it has already ended.
		if (crtStep != Step.END)
			SetStep(Step.END);
    }

	public void Play()
	{
		crtStep = Step.NOT_START;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		// The step starts before the view listener is added.
		NextStep();
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}


	private void OnEnd() {
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}
}
