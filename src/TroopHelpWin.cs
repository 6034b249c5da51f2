/*
 * Help popup that refreshes its module on entry and closes itself when a battle ends.
 */
using UnityEngine;

public class TroopHelpWin : MonoBehaviour {
	public UIButton close_btn;
	public TroopHelpModule module;

	void Awake() {
		close_btn.onClick.Add(new EventDelegate(OnClickClose));
	}

	void OnEnter() {
		module.Refresh();
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.BATTLE_GAME_OVER, OnGetMessage);
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.BATTLE_GAME_OVER, OnGetMessage);
	}

	void OnGetMessage(Notification no) {
		if (no.id == NotificationID.BATTLE_GAME_OVER) {
			// The popup closes itself by its own object name when the battle-over notification
			// arrives.
			MyPage.RootPopDown(gameObject.name);
		}
	}

	void OnClickClose() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}
}
