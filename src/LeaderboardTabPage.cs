/*
 * Leaderboard tab page that returns -1 from RefreshTabButtonVisibility and plays a close sound
 * before going back.
 */
using UnityEngine;


public class LeaderboardTabPage : TabPageBase {

	protected override int RefreshTabButtonVisibility() {
		return -1;
	}

	protected override void OnClickExit(){
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack();
	}

}
