/*
 * Walks a player with enough gold, who owns no troop that has a "troop" shop product, through
 * buying one. The flow is a scrolling hint, then the hero button, then an affordable unowned troop
 * icon, then the buy button. SetStep is the single transition point: it clears the canvas, screen
 * listening, the timer and speech, undoes what the leaving step set up (reparented widgets,
 * z-order, scroll offset, listeners), and then sets up the entering step. Notifications drive most
 * transitions, and delayed setup runs through a one-slot timer that only advances when Update is
 * called each frame. Reaching END notifies TUTORIAL_FINISH with whether a shop troop is now owned.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialBuyTroop : ITutorial
{
	public const int TUTORIALID = 1103;

	/// <summary>
	/// Values must stay consecutive because NextStep adds one; BUY_TROOP does not use NextStep but
	/// jumps straight to END or JUMP_TO_TUTORIAL_BATTLE_ARRAY.
	/// </summary>
	private enum Step {
		NOT_START = -1,
		HINT_BUY_TROOP = 0,
		GOTO_TROOP = 1,		// 指向英雄按钮
		SELECT_TROOP = 2,	// 指向可以购买的兵种
		BUY_TROOP = 3,		// 指向购买按钮
		END = 4,
		HIDE_HINT = 5,
		JUMP_TO_TUTORIAL_BATTLE_ARRAY = 6,
	}

	/// <summary>
	/// timer and on_time_func form a single pending callback, so a later AddTimer replaces any
	/// earlier one.
	/// </summary>
	private Step crtStep = Step.NOT_START;
	private float timer;
	private Action on_time_func;

	/// <summary>
	/// Parent of whichever widget is currently lifted onto the tutorial canvas: the hero button in
	/// GOTO_TROOP, then the troop icon in SELECT_TROOP. It is restored when that step is left.
	/// </summary>
	private GameObject _old_root;
	private TroopArrayTab troopPage;
	/// <summary>
	/// Scroll view position saved before SELECT_TROOP shifts it, so the shift can be undone on
	/// exit.
	/// </summary>
	private Vector3 _old_offset;
	private TroopIcon targetTroopIcon;
	private int _oldZOrder;

    /// <summary>
    /// Handle of the delayed-hand coroutine, which runs on TutorialManager rather than on this
    /// plain class.
    /// </summary>
    private Coroutine _showHand;

	public int GetTutorialID() {
		return TUTORIALID;
	}

	public void Reset()
	{
		SetStep(Step.NOT_START);
	}

	/// <summary>
	/// Returns true only with the normal condition bit, a live connection, no owned troop that has
	/// a shop product, and gold of at least gold_limit. For example, gold 100 with a gold_limit of
	/// 100 triggers.
	/// </summary>
	public bool IsTriggered(int condition)
	{
		if ((condition & TutorialManager.CONDITION_NORMAL) == 0 || !WebSocketClient.instance.IsConnected)
			return false;

		foreach (var pair in Singleton<PlayerData>.Instance.troopsInfo) {
			int valueID = pair.Key;
			ShopProductInfo product = Grid.GetProductWithValueID("troop", valueID);
			if (product != null)
			{
				// Owning any shop troop marks the tutorial finished, so it is never offered again.
				TutorialManager.Instance.ForceRecordTutorialFinish(GetTutorialID());
				return false;
			}
		}

		int gold = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
		if (Singleton<PlayerData>.Instance.gold >= gold)
			return true;

		return false;
	}
		
	private void NextStep() {
		SetStep((Step)(crtStep+1));
	}

	private void SetStep(Step s) {
		// Re-entering the current step is a no-op, so a repeated notification cannot redo setup.
		if (s == crtStep) return;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SCREEN_LISTEN, false);
		ClearTimer();
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCREEN_CLICK, OnClickScreen);
		SoundManager.StopTalking();

		// This switch still sees the old step, because crtStep is only replaced after it.
		switch (crtStep) {
		case Step.HINT_BUY_TROOP:
            _stopShowHand();

			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnCloseHint);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_FRIEND_LIST);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_CHEST_VIEW);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK);
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD);
			break;
		case Step.GOTO_TROOP:
            (LobbyPage.instance.hero_btn2.gameObject as GameObject).SetActive(false);
            // The hero button goes back under the parent saved on entry, and its sprite gets its
            // saved z-order back.
            LobbyPage.instance.hero_btn2.transform.parent = _old_root.transform;
            (LobbyPage.instance.hero_btn2.gameObject as GameObject).SetActive(true);
            LobbyPage.instance.spr_hero.SetZOrder(_oldZOrder);

			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_TROOP_LIST);
			break;
		case Step.SELECT_TROOP:
			// Null when SELECT_TROOP's delayed setup never ran or found no affordable troop; then
			// there is nothing to put back.
			if (targetTroopIcon != null) {
				targetTroopIcon.gameObject.SetActive(false);
				targetTroopIcon.transform.parent = _old_root.transform;
				targetTroopIcon.gameObject.SetActive(true);
				troopPage.scrollView.transform.localPosition = _old_offset;
			}

			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_TROOP_INFO);
			break;
		case Step.BUY_TROOP:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_TROOP_INFO);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TRY_TO_BUY_TROOP);
			break;
		case Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY:
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_TROOP_INFO);
			Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
			break;
		}

		crtStep = s;

		switch (crtStep) {
		case Step.HINT_BUY_TROOP:
            NewPlayerTracking.Event("F_PushsalesUI");

			int gold = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
			// The scrolling hint shows gold_limit inside the localized text.
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_SCROLL_TEXT, new Vector3(591f, -172f, 0f), new Vector3(228f, -172f, 0f), UIWidget.Pivot.TopLeft, Localization.Format("tutorial-buy-troop-1", gold));

			// Bringing another view forward, or opening the friend list, chests or guild, ends the
			// tutorial through OnCloseHint. Tapping the hint text advances instead.
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnCloseHint);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_FRIEND_LIST, OnCloseHint);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_CHEST_VIEW, OnCloseHint);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD, OnCloseHint);

			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK, (Notification n)=>{
                NewPlayerTracking.Event("F_PushsalesClick");
				NextStep();
			});

            // Any earlier hand coroutine is stopped first, so at most one is pending.
            _stopShowHand();
            _showHand = TutorialManager.Instance.StartCoroutine(_showHandInStep1());

			break;
		case Step.GOTO_TROOP:
			// The hero button is moved under the tutorial container while the cover is up, with
			// its parent and z-order saved for restoring on exit.
			_old_root = LobbyPage.instance.hero_btn2.transform.parent.gameObject;
            (LobbyPage.instance.hero_btn2.gameObject as GameObject).SetActive(false);
			LobbyPage.instance.hero_btn2.transform.parent = TutorialCanvas.UIContainer.transform;
            (LobbyPage.instance.hero_btn2.gameObject as GameObject).SetActive(true);
			_oldZOrder = LobbyPage.instance.spr_hero.zOrder;
			LobbyPage.instance.spr_hero.SetZOrder(301);

			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-216f, -234f, 0f), UIWidget.Pivot.BottomLeft, Localization.Get("tutorial-buy-troop-2"));
			SoundManager.Speak("tutorial-buy-troop-2");
			// Hint and hand both sit 150 units right of the hero button's UI position.
			Vector3 pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.hero_btn2.transform.position, new Vector3(150, 0, 0));
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos);
			pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.hero_btn2.transform.position, new Vector3(150, 0, 0));
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos);


			// Opening the troop list advances to SELECT_TROOP.
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_TROOP_LIST, (Notification no) => {
                NewPlayerTracking.Event("F_PrepareWarButton");
				NextStep();
			});

			break;
		case Step.SELECT_TROOP:
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, false);
			// The cover stays off during the 0.7 s wait. If no TroopArrayTab is found afterwards,
			// an error is logged and the tutorial stays in this step.
			AddTimer(0.7f, () => {
				troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
				if (troopPage == null) {
					Debug.LogError("Page Error!!");
					return;
				}

				// get suite troop
				int goldLimit = Singleton<TutorialConfig>.Instance.GetConfig<int>(GetTutorialID(), "gold_limit");
				// The first unowned troop priced at or below gold_limit is picked; if none is found
				// the tutorial ends.
				HashSet<TroopIcon> nset = troopPage.NotOwnSet;
				// Cleared before the search, so only an icon found now is targeted.
				targetTroopIcon = null;
				foreach(var tIcon in nset) {
					ShopProductInfo product = Grid.GetProductWithValueID("troop", tIcon.GetTroopID());
					// HashSet order is unspecified, so the pick is the first affordable icon in
					// enumeration order. For example, with a gold_limit of 200 and prices of 300
					// and 150, the 150 troop is chosen.
					if (product != null && product.gold <= goldLimit) {
						targetTroopIcon = tIcon;
						break;
					}
				}
				if (targetTroopIcon == null) {
					SetStep(Step.END);
					return;
				}
				// dy is the icon's height relative to spr_hero_icon; moving the scroll view by -dy
				// lines them up. For example, icon y -400 and hero icon y -100 give dy -300, so
				// the view moves up by 300.
				float dy = targetTroopIcon.transform.localPosition.y - troopPage.spr_hero_icon.transform.localPosition.y;
				_old_offset = troopPage.scrollView.transform.localPosition;
				troopPage.scrollView.transform.localPosition = _old_offset - Vector3.up * dy;

				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_COVER, true);
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-425f, 307f, 0f), UIWidget.Pivot.TopLeft, Localization.Get("tutorial-buy-troop-3"));
				SoundManager.Speak("tutorial-buy-troop-3");

				// Overwriting _old_root is fine here because the hero button was already restored
				// when GOTO_TROOP was left.
				_old_root = targetTroopIcon.transform.parent.gameObject;
				targetTroopIcon.gameObject.SetActive(false);
				targetTroopIcon.transform.parent = TutorialCanvas.UIContainer.transform;
				targetTroopIcon.gameObject.SetActive(true);
				Vector3 pos2 = GameCamera.instance.GetUIPosition(targetTroopIcon.transform.position, new Vector3(0,0,0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos2);
				pos2 = GameCamera.instance.GetUIPosition(targetTroopIcon.transform.position, new Vector3(0,0,0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos2);

				// Opening the troop's info advances to BUY_TROOP.
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_TROOP_INFO, (Notification no) => {
                    NewPlayerTracking.Event("F_ArmsButton");
					NextStep();
				});
			});
			break;
		case Step.BUY_TROOP:
			// After 0.7 s the hint points at the info tab's upgrade button. This relies on
			// troopPage from SELECT_TROOP, and the listeners exist only once the delay has passed.
			AddTimer(0.7f, () => {
				UIButton btn = troopPage.tab_troop.btn_upgrade;
				Vector3 pos2 = GameCamera.instance.GetUIPosition(btn.transform.position, new Vector3(0,0,0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, pos2);
				pos2 = GameCamera.instance.GetUIPosition(btn.transform.position, new Vector3(0,0,0));
				TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos2);

				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_TROOP_INFO, (Notification no) => {
					// Closing the info without buying ends the tutorial; a purchase attempt moves
					// on to the reward-wait step.
					SetStep(Step.END);
				});
				Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TRY_TO_BUY_TROOP, (Notification no) => {
                    NewPlayerTracking.Event("F_SoldierBuyButton");

					SetStep(Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY);
				});
			});

			break;
		case Step.HIDE_HINT:
			// Hides the scroll text, passing 0.5, then ends one second later.
			TutorialCanvas.DoCommand(TutorialCanvas.TCommand.HIDE_SCROLL_TEXT, 0.5f);
			AddTimer(1f, () => {SetStep(Step.END);});
			break;
		case Step.JUMP_TO_TUTORIAL_BATTLE_ARRAY:
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_TROOP_INFO, (Notification no) => {
				SetStep(Step.END);
			});
			// Closing the reward window goes through OnCloseReward, which may hand over to another
			// tutorial.
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CLOSE_REWARD_WIN, OnCloseReward);
			break;
		case Step.END:
			OnEnd();
			break;
		}
	}

    /// <summary>
    /// Stops the hand coroutine if one is pending, and can be called when nothing runs.
    /// </summary>
    private void _stopShowHand()
    {
        if (_showHand != null)
        {
            TutorialManager.Instance.StopCoroutine(_showHand);
            _showHand = null;
        }
    }

    private IEnumerator _showHandInStep1()
    {
        // Waits 0.6 s, then points the hand at embattle_btn offset by (20, -100).
        yield return new WaitForSeconds(0.6f);

        Vector3 pos = GameCamera.instance.GetUIPosition(LobbyPage.instance.embattle_btn.transform.position, new Vector3(20, -100, 0));
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, pos);
    }

    private void OnClickScreen(Notification no)
    {
        NextStep();
    }

    private void OnCloseHint(Notification no)
    {
        NewPlayerTracking.Event("F_PushsalesClose");
        
        SetStep(Step.END);
    }

	private void OnChangeView(Notification no) {
		SetStep(Step.END);
	}

	private void OnCloseReward(Notification no) {
		// Ending first makes this tutorial report TUTORIAL_FINISH before tutorial 1102 is checked.
		// If 1102 triggers, it is switched in and started at USE_NEW_TROOP.
		SetStep(Step.END);
        NewPlayerTracking.Event("F_BackArmsUI");

        // 业务需求：购买兵种后，部分玩家没有及时出战。弹出兵种教程提示，需要引导他可以出战

		ITutorial t = TutorialManager.Instance.FindTutorial(1102);
		if (t != null && t.IsTriggered(TutorialManager.CONDITION_NORMAL)) {
			TutorialBattleArray tba = t as TutorialBattleArray;
			TutorialManager.Instance.SwitchTutorial(tba);
			tba.Play(TutorialBattleArray.Step.USE_NEW_TROOP);

		}
	}

	public void Play()
	{
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);
		// crtStep is set directly, skipping SetStep's teardown, so NextStep always lands on
		// HINT_BUY_TROOP.
		crtStep = Step.NOT_START;
        _stopShowHand();
		NextStep();
	}

	public void Update()
	{
		if (timer > 0) {
			timer -= Time.deltaTime;
			// The callback may call AddTimer or ClearTimer. The slot is cleared only if it still
			// holds the callback that just ran, so a newly armed timer survives.
			if (timer <= 0 && on_time_func != null) {
				var tmp = on_time_func;
				on_time_func();
				if (tmp == on_time_func)
					on_time_func = null;
			}
		}
	}

	private void AddTimer(float t, Action func) {
		timer = t;
		on_time_func = func;
	}

	private void ClearTimer() {
		timer = 0;
		on_time_func = null;
	}

	public void Skip()
	{
		SetStep(Step.END);
	}

	private void OnEnd() {
		on_time_func = null;
		troopPage = null;
		TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
		// Same ownership check as IsTriggered; the result is passed with TUTORIAL_FINISH.
		bool hasTroopGte3 = false;
		foreach (var pair in Singleton<PlayerData>.Instance.troopsInfo) {
			int valueID = pair.Key;
			ShopProductInfo product = Grid.GetProductWithValueID("troop", valueID);
			if (product != null)
			{
				hasTroopGte3 = true;
				break;
			}
		}
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, hasTroopGte3);
	}
}
