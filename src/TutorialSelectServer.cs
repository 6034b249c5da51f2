/*
 * Guides a connected player, when a ping condition triggers it, from a high-latency alert to the
 * settings button and then to the server list button. SetStep first undoes the outgoing step and
 * then builds the incoming one; each step advances by one on a notification or an alert choice.
 * Each highlighted button is moved under the tutorial canvas and returned to the parent saved in
 * _old_root when its step is left.
 */
using System;
using UnityEngine;

public class TutorialSelectServer : ITutorial
{
    public const int TUTORIALID = 2001;

    private enum Step
    {
        NOT_START = -1,
        SHOW_ALERT = 0,
        GUIDE_TO_SETTING,
        GUIDE_TO_SELECT_SERVER,
        END,
    }

    private Step crtStep;
    private float timer = 0f;
    private System.Action on_time_func = null;
    private GameObject _old_root;
    private Vector3 _old_offset;

    public TutorialSelectServer()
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
    /// Triggers only when the condition mask includes CONDITION_PING and the socket is connected; a
    /// connection alone is not enough.
    /// </summary>
    public bool IsTriggered(int condition)
    {
        if ((condition & TutorialManager.CONDITION_PING) == 0)
            return false;

        if (WebSocketClient.instance.IsConnected)
            return true;

        return false;
    }

    private void NextStep()
    {
        SetStep(crtStep + 1);
    }

    private void SetStep(Step s)
    {
        if (s == crtStep)
            return;

        // On every transition, screen-click listening is switched off and OnClickScreen is
        // dropped, whichever step is being left.
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, OnClickScreen);

        switch (crtStep)
        {
            case Step.SHOW_ALERT:
                // Leaving the alert for the guide clears popups and switches to the lobby page;
                // going straight to END leaves the pages as they are.
                if (s != Step.END)
                {
                    MyPage.RootPopClear();
                    MyPage.RootSwitchTo("LobbyPage");
                }
                break;
            case Step.GUIDE_TO_SETTING:
                var config_btn = ResourceBar._instance.config_btn;
                config_btn.gameObject.SetActive(false);
                config_btn.transform.parent = _old_root.transform;
                config_btn.gameObject.SetActive(true);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_SETTING);
                break;
            case Step.GUIDE_TO_SELECT_SERVER:
                var select_server_btn = SettingsWin._instance.servers_btn;
                select_server_btn.gameObject.SetActive(false);
                select_server_btn.transform.parent = _old_root.transform;
                select_server_btn.gameObject.SetActive(true);
                Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_SELECT_SERVER);
                break;
        }

        crtStep = s;
        switch (crtStep)
        {
            case Step.SHOW_ALERT:
                MyPage.RootPopClear();
                // The first callback advances to GUIDE_TO_SETTING, the second ends the tutorial.
                Alert.Init(Localization.Get("tutorial-high-latency-alert"), () =>
                {
                    NextStep();
                }, () =>
                {
                    SetStep(Step.END);
                }, 0);
                break;
            case Step.GUIDE_TO_SETTING:
                // The parent is saved before the config button is lifted into the tutorial
                // container, so leaving the step can restore it.
                _old_root = ResourceBar._instance.config_btn.transform.parent.gameObject;
                ResourceBar._instance.config_btn.gameObject.SetActive(false);
                ResourceBar._instance.config_btn.transform.parent = TutorialCanvas.UIContainer.transform;
                ResourceBar._instance.config_btn.gameObject.SetActive(true);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
                var v3 = GameCamera.instance.GetUIPosition(ResourceBar._instance.config_btn.transform.position);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, v3);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, v3);
                // Opening the settings advances to GUIDE_TO_SELECT_SERVER, whose setup then reads
                // the server button from SettingsWin._instance.
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_SETTING, (Notification no) =>
                {
                    NextStep();
                });
                break;
            case Step.GUIDE_TO_SELECT_SERVER:
                _old_root = SettingsWin._instance.servers_btn.transform.parent.gameObject;
                SettingsWin._instance.servers_btn.gameObject.SetActive(false);
                SettingsWin._instance.servers_btn.transform.parent = TutorialCanvas.UIContainer.transform;
                SettingsWin._instance.servers_btn.gameObject.SetActive(true);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
                // Screen-click listening is switched on here, and the hint and hand use the server
                // button's position with an extra (-95, 0) offset passed to GetUIPosition.
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, true);
                var v3_2 = GameCamera.instance.GetUIPosition(SettingsWin._instance.servers_btn.transform.position, new Vector3(-95, 0));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, v3_2);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, v3_2);
                // Opening the server list moves to END, which first restores the server button and
                // then finishes.
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_SELECT_SERVER, (Notification no) =>
                {
                    NextStep();
                });
                break;
            case Step.END:
                OnEnd();
                break;
        }
    }

    private void OnClickScreen(Notification no)
    {
        NextStep();
    }

    public void Play()
    {
        // Set directly so SetStep finds no step to tear down; NextStep then enters SHOW_ALERT.
        crtStep = Step.NOT_START;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
        NextStep();
    }

    public void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f && on_time_func != null)
            {
                var func = on_time_func;
                on_time_func();
                if (func == on_time_func)
                {
                    on_time_func = null;
                }
            }
        }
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

    public void Skip()
    {
        // Jumping to END still undoes the current step; from SHOW_ALERT it does not switch pages.
        SetStep(Step.END);
    }

    private void OnEnd()
    {
        // Drops any pending timed callback so nothing runs after the finish notification.
        on_time_func = null;
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, true);
    }
}
