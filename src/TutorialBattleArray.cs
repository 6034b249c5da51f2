/*
 * Walks a player who owns a troop missing from their deck through swapping it in, as a chain of
 * steps shown on the tutorial overlay and moved on by notifications. SetStep is the one place a
 * step changes: it clears the overlay, the pending timer and any speech, removes the listeners the
 * old step added, then shows the new step's text and pointer and adds the listeners that move it
 * on. Two steps wait 0.7 s on the timer that Update counts down, and the troop page found in one
 * step is kept for the next. Reaching END notifies TUTORIAL_FINISH with true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial 1102: the player owns a troop that is not in the deck; it points at the troop button,
/// that troop, its "use" button, and asks which deck troop to replace. Leaving the troop info or
/// any skip ends it.
/// </summary>
public class TutorialBattleArray : ITutorial
{
    public const int TUTORIALID = 1102;

    public enum Step
    {
        NOT_START = -1,
        GOTO_TROOP = 0,     // points at the lobby's troop button
        USE_NEW_TROOP = 1,  // points at an owned troop that is not in the deck
        CLICK_USE = 2,      // points at the "use" button of the troop info
        CHOOSE_SLOT = 3,    // asks which deck troop to replace
        END = 4,
    }

    private Step crtStep = Step.NOT_START;
    private float timer;
    private Action on_time_func;
    private TroopArrayTab troopPage;

    public int GetTutorialID()
    {
        return TUTORIALID;
    }

    public void Reset()
    {
        SetStep(Step.NOT_START);
    }

    public bool IsTriggered(int condition)
    {
        // Offered only on a normal-condition check while the socket is connected, and only if at
        // least one owned troop (a key of troopsInfo) is not selected into the deck.
        if ((condition & TutorialManager.CONDITION_NORMAL) == 0 || !WebSocketClient.instance.IsConnected)
            return false;
        foreach (KeyValuePair<int, TroopInfo> pair in Singleton<PlayerData>.Instance.troopsInfo)
        {
            if (!Singleton<PlayerData>.Instance.IsTroopSelected(pair.Key))
                return true;
        }
        return false;
    }

    public void Play()
    {
        Play(Step.GOTO_TROOP);
    }

    /// <summary>
    /// Starts at step s; USE_NEW_TROOP when the troop page is already open.
    /// </summary>
    public void Play(Step s)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        // Forgetting the current step means SetStep removes no listeners and cannot return early
        // when s equals the old step, so the chosen step always runs its setup.
        crtStep = Step.NOT_START;
        SetStep(s);
    }

    public void Update()
    {
        // The timer runs once: it fires a single time as it crosses zero and then stays at or
        // below zero until AddTimer sets it again.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0 && on_time_func != null)
            {
                // The callback is cleared before it runs so that a timer set by the callback, or
                // by a SetStep it calls, is not wiped out afterwards.
                Action func = on_time_func;
                on_time_func = null;
                func();
            }
        }
    }

    public void Skip()
    {
        SetStep(Step.END);
    }

    private void NextStep()
    {
        // Steps advance by enum value, for example GOTO_TROOP (0) becomes USE_NEW_TROOP (1);
        // CHOOSE_SLOT (3) moves on only through OnEnd, straight to END.
        SetStep(crtStep + 1);
    }

    private void SetStep(Step s)
    {
        // Returning early on the same step keeps listeners from being added twice for one step.
        if (s == crtStep) return;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        // Dropping the pending callback stops a delayed setup from running after its step has been
        // left, for example a skip during the 0.7 s wait.
        timer = 0;
        on_time_func = null;
        SoundManager.StopTalking();

        // The listeners of the step being left.
        switch (crtStep)
        {
            case Step.GOTO_TROOP:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST, OnNext);
                break;
            case Step.USE_NEW_TROOP:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_TROOP_INFO, OnNext);
                break;
            case Step.CLICK_USE:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TRY_TO_CHANGE_TROOP, OnNext);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_TROOP_INFO, OnEnd);
                break;
            case Step.CHOOSE_SLOT:
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SELECT_CHANGED, OnEnd);
                break;
        }

        crtStep = s;

        switch (crtStep)
        {
            case Step.GOTO_TROOP:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-216f, -234f, 0f), UIWidget.Pivot.BottomLeft, Localization.Get("tutorial-battle-array-1"));
                SoundManager.Speak("tutorial-battle-array-1");
                PointAt(LobbyPage.instance.troop_btn.transform);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, OnNext);
                break;
            case Step.USE_NEW_TROOP:
                // Waits for the troop page to open before searching it.
                AddTimer(0.7f, () =>
                {
                    // Takes the first troop in the page's unselected set; with none, the tutorial
                    // ends at once. The page is stored because CLICK_USE finds its select button
                    // through it.
                    troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
                    TroopIcon target = null;
                    foreach (TroopIcon icon in troopPage.UnselectSet)
                    {
                        target = icon;
                        break;
                    }
                    if (target == null)
                    {
                        SetStep(Step.END);
                        return;
                    }
                    TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-425f, 307f, 0f), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-battle-array-2"));
                    SoundManager.Speak("tutorial-battle-array-2");
                    PointAt(target.transform);
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_TROOP_INFO, OnNext);
                });
                break;
            case Step.CLICK_USE:
                AddTimer(0.7f, () =>
                {
                    // Opening the troop info moves on to CHOOSE_SLOT, while closing it ends the
                    // tutorial.
                    PointAt(troopPage.tab_troop.btn_select.transform);
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TRY_TO_CHANGE_TROOP, OnNext);
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_TROOP_INFO, OnEnd);
                });
                break;
            case Step.CHOOSE_SLOT:
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-425f, 307f, 0f), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-battle-array-3"));
                SoundManager.Speak("tutorial-battle-array-3");
                // Any change to the deck selection ends the tutorial.
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SELECT_CHANGED, OnEnd);
                break;
            case Step.END:
                troopPage = null;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, true);
                break;
        }
    }

    private void PointAt(Transform target)
    {
        // Maps the target's world position to overlay coordinates so that the hint and the hand
        // both sit on it.
        Vector3 pos = GameCamera.instance.GetUIPosition(target.position, Vector3.zero);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos);
    }

    private void AddTimer(float t, Action func)
    {
        timer = t;
        on_time_func = func;
    }

    private void OnNext(Notification no)
    {
        NextStep();
    }

    private void OnEnd(Notification no)
    {
        SetStep(Step.END);
    }
}
