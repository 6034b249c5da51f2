/*
 * Tab page for live views, with a follow tab and five arena tabs. Arena tabs below a configured
 * minimum are hidden. The follow tab opens first when the player follows anyone. Arena tab labels
 * get a "+" after their localized text. LIVE_CHANGE_TAB notifications switch tabs while the page
 * is enabled.
 */
using UnityEngine;


public class LiveTabPage : TabPageBase {
	public UILabel fans_txt;
	
	/// <summary>
	/// Indexed like the tab buttons; entry 0, for follow, is never read because the label loop
	/// starts at 1.
	/// </summary>
	static readonly string[] TAB_BTN_KEY = new string[] {/*follow*/
		string.Empty,
		"arena5","arena4","arena3","arena2","arena1"};

	public enum TabID {
		FOLLOW,
		ARENA_5_7,
		ARENA_4,
		ARENA_3,
		ARENA_2,
		ARENA_1,
	}

	protected override string GetTabById (int tabID){
		return ((LiveTabPage.TabID)tabID).ToString();
	}

	protected override void OnLocalize() {
		base.OnLocalize();
		// Text is refreshed only while the page is active; OnEnter sets it again on entry.
		if (this.gameObject.activeInHierarchy) {
			this.fans_txt.text = Localization.Format("fans-num", Singleton<PlayerData>.Instance.fanNum);
			this._refreshTabLabel();
		}
	}

	protected override int RefreshTabButtonVisibility(){
		int min_arena = Grid.GetGameConfig<int>("live_arena_limit",5);
		for (int i=1;i<=5;++i) {
			
			// Tab i shows arena 6 - i. With the default minimum of 5 only tab 1 shows; with a
			// minimum of 3, tabs 1 to 3 show.
			int arena = 6 - i;
			this.tab_group.spr_tab_array[i].gameObject.SetActive(arena >= min_arena);
		}
		if (Singleton<PlayerData>.Instance.followNum > 0) {
			LiveTabBase followTab = this.tab_views[(int)LiveTabPage.TabID.FOLLOW] as LiveTabBase;
			// The follow view is flagged as first entered before it is chosen as the starting tab.
			if (followTab != null) followTab.firstEnter = true;
			return (int)LiveTabPage.TabID.FOLLOW;
		} else {
			return (int)LiveTabPage.TabID.ARENA_5_7;
		}
	}

	private void _refreshTabLabel() {
		for (int i=1;i<=5;++i) {
			UILabel l = this.tab_group.spr_tab_array[i].GetComponentInChildren<UILabel>();
			if (l!=null) l.text = string.Format("{0}+",Localization.Get(TAB_BTN_KEY[i]));
		}
	}

	protected override void OnClickExit(){
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack();
	}

	protected override void OnEnter() {
		this.fans_txt.text = Localization.Format("fans-num", Singleton<PlayerData>.Instance.fanNum);
		this._refreshTabLabel();
		
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LIVE_CHANGE_TAB,OnNotifyChangeTab);

		base.OnEnter();
	}
	private void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.LIVE_CHANGE_TAB,OnNotifyChangeTab);
	}

	void OnNotifyChangeTab(Notification no) {
		// The first info item of the notification is taken as the tab index.
		TabID tab_id = (TabID)no.GetInfo(0);
		this.SetCurTab(tab_id);
	}

	private void SetCurTab(TabID id) {
		// Nothing happens if the tab is already current; otherwise the group is set and the click
		// handler runs as if the tab were pressed.
		if (this.tab_group.CrtID != (int)id) {
			this.tab_group.SetDefaultValue((int)id);
			this.OnClickTab((int)id);
		}
	}
	
}
