/*
 * Shows a Halloween activity's dates and a chest that marks whether today's task is still open.
 * OnEnter loads the activity. Update then compares the player's last task time for that activity
 * with the server's current date. Once the task is done today, the chest hides and the text adds
 * the time left until the next server midnight; on a later day the chest returns. The challenge
 * handler closes the window and enlists in Halloween mode.
 */
using UnityEngine;
using System;

public class HelloweenWin : MonoBehaviour {

	public UIButton exit_btn;
	public UILabel desc_txt;
	public UILabel date_txt;
	public UISprite chest_spr;

	private ActivityInfo activity;

	void Awake() {
		this.exit_btn.onClick.Add(new EventDelegate(this.OnClickExit));
	}

	void Start() {

	}

	void Update() {
		if (this.activity == null) return;
		if (this.chest_spr.gameObject.activeSelf) {
			if (Singleton<PlayerData>.Instance.activity.ContainsKey(this.activity.id)) {
				DateTime lastTaskTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.activity[this.activity.id]);
				// A last task dated today or later counts as done for today.
				if (lastTaskTime.Date >= Singleton<ServerData>.Instance.Now.Date) {
					// Time left until the next server midnight: at 21:15:00 it is 2 h 45 min and
					// uses hour-minute; under an hour it uses minute-second, and under a minute
					// only seconds.
					TimeSpan ts1 = Singleton<ServerData>.Instance.Now.Date.AddDays(1) - Singleton<ServerData>.Instance.Now;
					string refreshTimeStr = string.Empty;
					if (ts1.TotalSeconds > 0) {
						if (ts1.Hours > 0) refreshTimeStr = Localization.Format("hour-minute", ts1.Hours, ts1.Minutes);
						else if (ts1.Minutes > 0) refreshTimeStr = Localization.Format("minute-second", ts1.Minutes, ts1.Seconds);
						else refreshTimeStr = Localization.Format("second", ts1.Seconds);
						
						this.desc_txt.text = Localization.Get("helloween-battle") + "\n" + Localization.Format("next-refresh-time", refreshTimeStr);
						// Hiding the chest moves later frames to the else branch, so this text is
						// written once and then only the date is watched.
						this.chest_spr.gameObject.SetActive(false);
					}
				}
			}
		}
		else {
			if (Singleton<PlayerData>.Instance.activity.ContainsKey(this.activity.id)) {
				DateTime lastTaskTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.activity[this.activity.id]);
				// While the last task is still today nothing changes; once the server date passes
				// it, the plain text and the chest come back.
				if (lastTaskTime.Date >= Singleton<ServerData>.Instance.Now.Date) return;
			}
			
			this.desc_txt.text = Localization.Get("helloween-battle");
			this.chest_spr.gameObject.SetActive(true);
		}
	}

	void OnEnter() {
		// Update skips its work while activity is null, as this lookup can return null.
		this.activity = Grid.GetActivityByType(4);
		if (this.activity != null) {
			this.date_txt.text = Localization.Format("activity-date",
			                                         DataParser.ParseDateTime(this.activity.begin).ToShortDateString(),
			                                         DataParser.ParseDateTime(this.activity.end).ToShortDateString());
			this.desc_txt.text = Localization.Get("helloween-battle");
		}
	}

	public void OnClickExit() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}

	public void OnClickChallenge() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		// The window is popped before enlisting, and Enlist gets no callback.
		MyPage.RootPopDown(string.Empty);
		WebSocketClient.instance.Enlist(GameMode.MODE_HALLOWEEN, null);
	}
}
