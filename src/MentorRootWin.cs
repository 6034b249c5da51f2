/*
 * Runs the mentorship tab page. The player counts as entered when mentorShip exists and has a
 * mentor or at least one apprentice. Otherwise only the introduce view is shown and every tab and
 * view is hidden. When entered, tab 0 is always shown, tab 1 only with a mentor and tab 2 only
 * with apprentices. While entered, away, kick and allow notifications re-run OnEnter, and
 * OnDisable removes those listeners.
 */
using UnityEngine;

public class MentorRootWin : TabPageBase {
	public MentorIntroduceView introduceView;

	public void Refresh() {
		OnEnter ();
	}

	protected override int RefreshTabButtonVisibility() {
		bool enter = Singleton<PlayerData>.Instance.mentorShip != null && (Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null || (Singleton<PlayerData>.Instance.mentorShip.apprentices != null && Singleton<PlayerData>.Instance.mentorShip.apprentices.Count > 0));
		if (enter) {
			tab_group.spr_tab_array [0].gameObject.SetActive (true);
			tab_group.spr_tab_array [1].gameObject.SetActive (true);
			tab_group.spr_tab_array [2].gameObject.SetActive (true);
			// All three tabs are switched on first, then the mentor and apprentice tabs are turned
			// off when their data is missing.
			if (Singleton<PlayerData>.Instance.mentorShip.mentorInfo == null) {
				tab_group.spr_tab_array [1].gameObject.SetActive (false);
			}
			if (Singleton<PlayerData>.Instance.mentorShip.apprentices == null || Singleton<PlayerData>.Instance.mentorShip.apprentices.Count == 0) {
				tab_group.spr_tab_array [2].gameObject.SetActive (false);
			}
			bool doingTask = Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null && Singleton<PlayerData>.Instance.mentorShip.finish == 0;
			// Tab 0 is titled as the apprentice task while a task is running and as mentor info
			// otherwise, using the same test as MentorInfoView.
			tab_group.lbl_title_array [0].text = doingTask?Localization.Get("apprentice-task"):Localization.Get("mentor-info");
		} else {
			tab_group.spr_tab_array [0].gameObject.SetActive (false);
			tab_group.spr_tab_array [1].gameObject.SetActive (false);
			tab_group.spr_tab_array [2].gameObject.SetActive (false);
		}
		return -1;
	}
	
	protected override void OnEnter() {
		bool enter = Singleton<PlayerData>.Instance.mentorShip != null && (Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null || (Singleton<PlayerData>.Instance.mentorShip.apprentices != null && Singleton<PlayerData>.Instance.mentorShip.apprentices.Count > 0));
		if (enter) {
			// The introduce view is hidden before base OnEnter shows the tabs.
			this.introduceView.gameObject.SetActive (false);
			base.OnEnter ();
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_AWAY, OnLeaveNotification);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_KICK, OnKickNotification);
			Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_ALLOW, OnAllowNotification);
		} else {
			this.introduceView.gameObject.SetActive (true);
			this.introduceView.Refresh ();
			// Without mentorship, every tab button and view is hidden so only the introduce view
			// remains.
			for (int i = 0; i < tab_group.spr_tab_array.Length; ++i) {
				tab_group.spr_tab_array[i].gameObject.SetActive(false);
			}
			for (int j = 0; j < tab_views.Length; ++j) {
				tab_views[j].gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Pairs with the AddListener calls in OnEnter so a disabled window receives none of these
	/// notifications.
	/// </summary>
	private void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_AWAY, OnLeaveNotification);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_KICK, OnKickNotification);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_ALLOW, OnAllowNotification);
	}

	void OnLeaveNotification(Notification no) {
		// Each handler ignores notifications whose id is not its own.
		if(no.id != NotificationID.MENTOR_AWAY)
			return;
		OnEnter ();
	}

	void OnAllowNotification(Notification no) {
		if(no.id != NotificationID.MENTOR_ALLOW)
			return;
		OnEnter ();
		// Opens tab 2 only if the page is entered and that tab is visible, which
		// RefreshTabButtonVisibility allows only when apprentices exist.
		if (!this.introduceView.gameObject.activeSelf && this.tab_group.spr_tab_array [2].gameObject.activeSelf) {
			OnClickTab (2);
		}
	}

	void OnKickNotification(Notification no) {
		if(no.id != NotificationID.MENTOR_KICK)
			return;
		OnEnter ();
		if (!this.introduceView.gameObject.activeSelf && this.tab_group.spr_tab_array [2].gameObject.activeSelf) {
			OnClickTab (2);
		}
	}
}
