/*
 * Runs a tabbed page whose tab buttons come from a LeaderboardTabGroup and whose content panels
 * are the TabSubviewBase entries in tab_views, paired by index. Awake measures the tab spacing
 * from the first two tab sprites and wires the group's callbacks, localization and the close
 * button. On each OnEnter, the subclass's RefreshTabButtonVisibility decides which tabs show;
 * visible tabs are then packed into consecutive slots and one tab is opened. OnClickTab shows the
 * matching subview and hides every other one, and OnClickExit tells the subviews they are hiding
 * before popping the page.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class TabPageBase : CustomUIBase {

	public LeaderboardTabGroup tab_group;
	public TabSubviewBase[] tab_views;
	public UIButton btn_close;

	private float tab_startX;
	private float tab_startY;
	private float tab_offsetX = 128;
	private float tab_offsetY = 64;

	protected abstract int RefreshTabButtonVisibility ();

	protected virtual void Awake () {
		tab_group.SetCallback (OnClickTab, OnClickTabBanned);

		Localization.onLocalize += OnLocalize;

		if (btn_close != null) {
			btn_close.onClick.Clear ();
			btn_close.onClick.Add (new EventDelegate (OnClickExit));
		}

		// Spacing is measured from the scene layout when two or more tab sprites exist; otherwise
		// the 128/64 field defaults stay.
		if (tab_group.spr_tab_array.Length > 0) {
			tab_startY = tab_group.spr_tab_array [0].transform.localPosition.y;
			tab_startX = tab_group.spr_tab_array [0].transform.localPosition.x;
		}

		if (tab_group.spr_tab_array.Length > 1) {
			tab_offsetY = tab_group.spr_tab_array [1].transform.localPosition.y - tab_startY;
			tab_offsetX = tab_group.spr_tab_array [1].transform.localPosition.x - tab_startX;
		}
	}

	protected virtual void OnDestroy () {
		Localization.onLocalize -= OnLocalize;
	}

	private void _anchorWidget(){
		if (btn_close != null) {
			UIWidget widget = btn_close.GetComponent<UIWidget> ();
			widget.SetAnchor (base.transform);
			widget.leftAnchor.Set (base.transform, 0f, 32f);
			widget.rightAnchor.Set (base.transform, 0f, 128f);
			widget.topAnchor.Set (base.transform, 1f, -6f);
			widget.bottomAnchor.Set (base.transform, 1f, -82f);
			widget.ResetAnchors ();
			widget.UpdateAnchors ();
		}
	}

	protected void BanTab(int tabID){
		tab_group.BanTab (tabID);
	}

	protected void UnbanTab(int tabID){
		tab_group.UnbanTab (tabID);
	}

	protected void ClearBanFlag(){
		tab_group.ClearBanFlag ();
	}

	protected override void OnEnter () {
		base.OnEnter ();

		//refresh ui
		int first_tab = RefreshTabButtonVisibility();
		// Counts only visible tabs, so hidden ones leave no gaps: with start 0, offsetX 128 and
		// tab 1 hidden, tab 2 lands at x=128.
		int visiable_tb_count = 0;
		for (int i = 0; i < tab_group.spr_tab_array.Length; i++) {
			if (tab_group.spr_tab_array [i].gameObject.activeSelf) {
				// A negative result from RefreshTabButtonVisibility means the first active tab is
				// opened; if no tab is active, -1 is passed on and every subview is hidden.
				if (first_tab < 0 ) {
					first_tab = i;
				}
				tab_group.spr_tab_array [i].transform.localPosition = new Vector3 (tab_startX+tab_offsetX * visiable_tb_count, tab_startY+ tab_offsetY * visiable_tb_count, 
				                                                                   tab_group.spr_tab_array [i].transform.localPosition.z);
				visiable_tb_count++;
			}
		}

		tab_group.SetDefaultValue (first_tab);
		OnClickTab(first_tab);
	}

	protected void SetOffset(float offsetX,float offsetY){
		tab_offsetX = offsetX;
		tab_offsetY = offsetY;
	}

	protected virtual void OnClickTabBanned (int tabID) {
	}

	protected virtual void OnLocalize () {
		if (gameObject.activeInHierarchy) {
			for (int i = 0; i < tab_views.Length; i++) {
				if (tab_views [i].gameObject.activeSelf) {
					tab_views [i].Refresh ();
				}
			}
		}
	}

	protected virtual string GetTabById(int tabID){
		return tabID + "";
	}

	protected virtual void OnClickTab (int tabID) {
		MyTracking.instance.EventUI ("ClickTab", tabID, new List<object> (new object[] {
			"type", GetTabById (tabID)
		}));
		// tabID indexes tab_views directly, so it must be below tab_views.Length and each button's
		// order must match its view's order.
		for (int i = 0; i < tab_views.Length; i++) {
			if (tabID != i) {
				tab_views [i].gameObject.SetActive(false);
			}
		}
		if (tabID >= 0) {
			tab_views [tabID].gameObject.SetActive(true);
			tab_views [tabID].Refresh ();
		}
	}

	protected virtual void OnClickExit () {

		SoundManager.PlaySFX("Sounds/sfx/cancel");

		// Gives every non-null subview a chance to clean up through OnHide before the page is
		// popped by its GameObject name.
		for(int i= 0; i<tab_views.Length;i++)
		{
			if(tab_views [i] != null)
			{
				TabSubviewBase base_tab = tab_views [i].GetComponent<TabSubviewBase>();
				if(base_tab != null)
				{
					base_tab.OnHide();
				}
			}
		}
		MyPage.RootPopDown(gameObject.name);
	}
}
