/*
 * Points a connected player with exp of 15 or less first at the free-match button and then at the
 * 2v2 button, after a wait that grows with exp. WAIT_SECONDS uses a one-slot timer that Update
 * pauses while the chest window is shown, and it keeps re-checking while the friend list is open.
 * START_MATCH and START_CHOOSE_2V2 advance on match-selection notifications, while the friend
 * list, chests or enlisting end the tutorial. Play also subscribes to VIEW_BRING_TO_FRONT, which
 * ends the tutorial on most view changes and is unsubscribed in OnEnd.
 */
using UnityEngine;
using System;

public class TutorialGuide : ITutorial
{
	public const int TUTORIALID = 101;

	private enum Step {
		NOT_START = -1,
		WAIT_SECONDS = 0,
		START_MATCH = 1,
		START_CHOOSE_2V2 = 2,
		END = 3,
	}

	private Step crtStep = Step.NOT_START;
	private float timer;
	private Action on_time_func;

	private GameObject _old_root;

	public int GetTutorialID() {
		return TUTORIALID;
	}

	public void Reset()
	{
		SetStep(Step.NOT_START);
	}

	/// <summary>
	/// With exp above 15 the tutorial is recorded finished and never triggers. Otherwise it
	/// triggers only when connected with the normal condition bit; for example, exp 16 records it
	/// and exp 15 can trigger.
	/// </summary>
	public bool IsTriggered(int condition)
	{
		if (WebSocketClient.instance.IsConnected && Singleton<PlayerData>.Instance.exp > 15)
			TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
		else if (WebSocketClient.instance.IsConnected && (condition & TutorialManager.CONDITION_NORMAL) != 0) {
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
		case Step.START_MATCH:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_FREE_MATCH);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENLIST);
			break;
		case Step.START_CHOOSE_2V2:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_MATCH_2V2);
			break;
		}

		crtStep = s;

		switch (crtStep) {
		case Step.WAIT_SECONDS:
			// The wait grows with exp: 0 gives 1 s, 1–2 give 3 s, 3–4 give 5 s, 5–6 give 7 s, 7–8
			// give 9 s, and anything higher gives 10 s.
			float wait_time = 1.0f;   

			int exp = Singleton<PlayerData>.Instance.exp;
			if (exp == 0) {
				wait_time = 1;
			} else if (exp <= 2) {
				wait_time = 3;
			} else if (exp <= 4) {
				wait_time = 5;
			} else if (exp <= 6) {
				wait_time = 7;
			} else if (exp <= 8) {
				wait_time = 9;
			} else {
				wait_time = 10;
			}

			AddTimer(wait_time, OnFinishWaiting);
			break;
		case Step.START_MATCH:
            Vector3 pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.free_btn.transform.position, new Vector3(0,0,0));
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos, 0.7f);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_FREE_MATCH, OnClickMatch);

			// Opening the friend list, a chest or enlisting ends the tutorial instead of
			// advancing.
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
		case Step.START_CHOOSE_2V2:
            // The second step points at the 2v2 button inside BattleAndReadyWin's battle module.
            BattleAndReadyWin bw = BattleAndReadyWin.instance;
            Vector3 pos2 = GameCamera.instance.GetUIPosition(bw.moduleBattle.btn2v2.transform.position, new Vector3(0,0,0));
            TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos2);
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos2, 0.7f);
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_MATCH_2V2, OnClickMatch2v2);
            break;
		case Step.END:
			OnEnd();
			break;
		}
	}

	public void Update()
	{
		// While the chest window is shown the timer does not count down at all.
		if (LobbyPage.instance.chest_win.IsShow)
			return;

		if (timer > 0) {
			timer -= Time.deltaTime;
			if (timer <= 0 && on_time_func != null) {
                // The wait callbacks re-arm the timer, so the slot is cleared only if it is
                // unchanged.
                Action c = on_time_func;
                on_time_func();
                if( c == on_time_func)
				    on_time_func = null;
			}
		}
	}

	private void OnFinishWaiting() {
		// While the friend list is open, checks repeat after 1 s and then 2 s, alternating, until
		// it closes; then NextStep moves to START_MATCH.
		if (LobbyPage.instance.friend_list_panel.IsOpen()) {
			AddTimer(1f, OnFinishWaiting2);
		} else {
			NextStep();
		}
	}
	private void OnFinishWaiting2() {
		if (LobbyPage.instance.friend_list_panel.IsOpen()) {
			AddTimer(2f, OnFinishWaiting);
		} else {
			NextStep();
		}
	}

	public void Skip()
	{
	}

	private void AddTimer(float t, Action func) {
		timer = t;
		on_time_func = func;
	}

	private void ClearTimer() {
		timer = 0;
		on_time_func = null;
	}

	private void OnClickMatch(Notification no)
	{
		// Choosing the free match moves straight to the 2v2 pointer.
		SetStep(Step.START_CHOOSE_2V2);
	}

	private void OnClickMatch1v1(Notification no) {
		SetStep(Step.END);
	}

	private void OnClickMatch2v2(Notification no) {
		SetStep(Step.END);
	}

    private void OnChangeView(Notification no)
    {
		// During the wait a view change stops the timer; the tutorial is then finished below
		// through SetStep(Step.END).
		if (crtStep == Step.WAIT_SECONDS) {
			ClearTimer();
		}

		// Info slot 0 carries the name of the panel brought to the front.
		string panelName = (string)no.GetInfo(0);
		bool checkMatch = true;
		// During the match steps, BattleAndReadyWin coming forward is not treated as leaving; any
		// other panel, or any panel during the wait, ends the tutorial.
		if (crtStep == Step.START_MATCH || crtStep == Step.START_CHOOSE_2V2) {
			if (panelName.Equals("BattleAndReadyWin")) {
				checkMatch = false;
			}
		}
		if (checkMatch && crtStep != Step.END)
			SetStep(Step.END);
    }

	public void Play()
	{
		crtStep = Step.NOT_START;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		NextStep();
		// Subscribed after the first step starts and removed only in OnEnd.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}

	private void OnEnd() {
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
	}
}
