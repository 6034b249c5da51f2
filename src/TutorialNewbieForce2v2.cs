/*
 * Drives a forced first-match walkthrough as a small state machine: it guides the player from the
 * lobby's free-match button to the 2v2 button, then waits until a room is joined. Every transition
 * goes through SetStep, which undoes the outgoing step before it builds the incoming one, and each
 * step moves on when its notification arrives. A button being highlighted is moved under the
 * tutorial canvas and later returned to the parent saved in _old_root. Update runs a single-shot
 * timer that delays the setup of the 2v2 step.
 */
using System;
using UnityEngine;

public class TutorialNewbieForce2v2 : ITutorial
{
    public const int TUTORIALID = 100;

    /// <summary>
    /// Steps advance by adding one to the current value, so their order and contiguous numbering
    /// define the flow; NOT_START + 1 is START_MATCH.
    /// </summary>
    private enum Step
    {
        NOT_START = -1,
        START_MATCH = 0,
        START_CHOOSE_2V2 ,
        WAIT_FOR_JOIN_GAME,
        END,
    }

    private Step crtStep;
    private float timer = 0f;
    private System.Action on_time_func = null;
    /// <summary>
    /// Original parent of the button currently lifted into the tutorial canvas, saved when a step
    /// is entered and used when it is left to put the button back.
    /// </summary>
    private GameObject _old_root;

    public TutorialNewbieForce2v2()
    {

    }

    public int GetTutorialID()
    {
        return TUTORIALID;
    }

    public void Reset()
    {
        SetStep(Step.NOT_START);
    }

    /// <summary>
    /// Fires only when the socket is connected, the player has no battles yet, the condition mask
    /// includes CONDITION_NORMAL, and the player is in A/B group "A" for the battle tutorial; a
    /// condition without that bit returns false even for a brand-new player.
    /// </summary>
    public bool IsTriggered(int condition)
    {
        if (!WebSocketClient.instance.IsConnected)
            return false;

        if (Singleton<PlayerData>.Instance.battleNum > 0)
            return false;

        if ((condition & TutorialManager.CONDITION_NORMAL) == 0)
            return false;

        return Singleton<MyABTest>.Instance.IsGroupInTag(MyABTest.TestID.BattleTutorial, "A");
    }

    private void NextStep()
    {
        SetStep(crtStep + 1);
    }

    /// <summary>
    /// Returns early when the step is unchanged; otherwise it clears canvas and voice, undoes the
    /// outgoing step's setup while crtStep still names it, then assigns and builds the new step.
    /// Assigning first would skip that teardown and leave listeners and moved buttons behind.
    /// </summary>
    private void SetStep(Step s)
    {
        if (s == crtStep)
            return;

        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        SoundManager.StopTalking();

        switch (crtStep)
        {
            case Step.START_MATCH:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_FREE_MATCH);
                // The button is deactivated around the parent change and reactivated under its
                // restored parent, mirroring the setup below.
                LobbyPage.instance.free_btn.gameObject.SetActive(false);
                LobbyPage.instance.free_btn.transform.parent = _old_root.transform;
                _old_root = null;
                LobbyPage.instance.free_btn.gameObject.SetActive(true);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
                break;
            case Step.START_CHOOSE_2V2:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SELECT_MATCH_2V2);
                var battle_win = BattleAndReadyWin.instance;
                battle_win.moduleBattle.btn2v2.gameObject.SetActive(false);
                battle_win.moduleBattle.btn2v2.transform.parent = _old_root.transform;
                _old_root = null;
                battle_win.moduleBattle.btn2v2.gameObject.SetActive(true);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
                break;
            case Step.WAIT_FOR_JOIN_GAME:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.JOIN_ROOM);
                break;
        }

        crtStep = s;
        switch (crtStep)
        {
            case Step.START_MATCH:
                var pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.free_btn.transform.position);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos, 0.7f);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
                // The parent is saved before the button moves into the tutorial container, so the
                // teardown above can return it.
                _old_root = LobbyPage.instance.free_btn.transform.parent.gameObject;
                LobbyPage.instance.free_btn.gameObject.SetActive(false);
                LobbyPage.instance.free_btn.transform.parent = TutorialCanvas.UIContainer.transform;
                LobbyPage.instance.free_btn.gameObject.SetActive(true);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(302, 152), UIWidget.Pivot.Bottom, Localization.Get("tutorial-force-match-1"), 400);
                SoundManager.Speak("tutorial-force-match-1");
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(521, 222));
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_FREE_MATCH, OnClickMatch);
                break;
            case Step.START_CHOOSE_2V2:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
                // The cover appears at once, but the 2v2 button is located and highlighted 0.3
                // seconds later, when Update's timer runs out.
                AddTimer(0.3f, () =>
                {
                    var battle_win = BattleAndReadyWin.instance;
                    var pos2 = GameCamera.instance.GetUIPosition(battle_win.moduleBattle.btn2v2.transform.position);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos2);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos2, 0.7f);
                    _old_root = battle_win.moduleBattle.btn2v2.transform.parent.gameObject;
                    battle_win.moduleBattle.btn2v2.gameObject.SetActive(false);
                    battle_win.moduleBattle.btn2v2.transform.parent = TutorialCanvas.UIContainer.transform;
                    battle_win.moduleBattle.btn2v2.gameObject.SetActive(true);
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(160, 150), UIWidget.Pivot.Bottom, Localization.Get("tutorial-force-match-2"));
                    SoundManager.Speak("tutorial-force-match-2");
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SELECT_MATCH_2V2, OnClickMatch2v2);
                    // The skip button is placed at a different height for the Chinese localization
                    // than for other languages.
                    if (Localization.language.Equals("中文"))
                    {
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(340, 197));
                    }
                    else
                    {
                        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true, new Vector3(340, 225));
                    }
                });
                break;
            case Step.WAIT_FOR_JOIN_GAME:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
                // Joining a room ends the tutorial through OnJoinRoom.
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.JOIN_ROOM, OnJoinRoom);
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FIRST_BATTLE_OVER, OnFirstBattleOver);
                break;
            case Step.END:
                OnEnd();
                break;
        }
    }

    public void Update()
    {
        if (LobbyPage.instance.chest_win.IsShow)
        {
            // 点击匹配时，关闭宝箱会直接出现对战界面，会导致盖子会出现在他上层
            return;
        }
        // The timer is frozen while the chest window is shown, so the delay counts only time spent
        // without it. With a 0.5 second frame the timer goes from 0.3 to -0.2, the callback runs
        // once, and later frames skip it because timer is no longer positive.
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f && on_time_func != null)
            {
                // The callback is cleared only if it did not install a new one through AddTimer
                // while running.
                var func = on_time_func;
                on_time_func();
                if (func == on_time_func)
                {
                    on_time_func = null;
                }
            }
        }
    }

    public void Skip()
    {
        // Marks this tutorial and tutorial 103 as finished, then jumps to END through SetStep so
        // the current step's teardown still runs.
        TutorialManager.Instance.ForceRecordTutorialFinish(TUTORIALID);
        TutorialManager.Instance.ForceRecordTutorialFinish(103);
        SetStep(Step.END);
    }

    private void AddTimer(float t, System.Action func)
    {
        timer = t;
        on_time_func = func;
    }

    private void ClearTimer()
    {
        timer = 0f;
        on_time_func = null;
    }

    private void OnClickMatch(Notification no)
    {
        NewPlayerTracking.Event("F_MatchButton");
        SetStep(Step.START_CHOOSE_2V2);
    }

    private void OnClickMatch2v2(Notification no)
    {
        NewPlayerTracking.Event("F_2V2Button");
        SetStep(Step.WAIT_FOR_JOIN_GAME);
    }

    private void OnJoinRoom(Notification no)
    {
        NewPlayerTracking.Event("F_InGame");
        SetStep(Step.END);
    }

    public void Play()
    {
        // Set directly rather than through SetStep, so no teardown runs for a step that was never
        // set up; NextStep then enters START_MATCH.
        crtStep = Step.NOT_START;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        NextStep();
    }

    private void OnEnd()
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, false);
    }

	private void OnFirstBattleOver(Notification no)
	{
		// Stores, under a per-player key, the tick count of the next local midnight in server
		// time; at 15:30, now.Date is today's midnight and adding one day gives tomorrow's
		// midnight.
		string ban_key = string.Format("{0}_ban_mess_popup", Singleton<PlayerData>.Instance.id);
		DateTime now = Singleton<ServerData>.Instance.LocalNow;
		DateTime next_day = now.Date + new TimeSpan (1, 0, 0, 0);

		PlayerPrefs.SetString (ban_key, next_day.Ticks.ToString());
	}
}
