/*
 * Lists the guild's manor slots in a horizontal row and lets the player assign a guild member to
 * one of them. A manor cell's callback stores its slot index in crtSlot and opens the member
 * panel. Picking a member sends that player and slot to the server, and on success the panel
 * closes and the manor row is rebuilt from GuildData. crtSlot is -1 whenever the member panel is
 * hidden, and GetParameters/Reappear carry it so that a restored window reopens the panel for the
 * same slot. The window closes itself when the server reports a GVG fight start.
 */
using UnityEngine;
using System.Collections.Generic;

public class GVGEnlistWin: MonoBehaviour, IReappear {

	public UIButton btn_exit;
	public UIButton btn_enlist_exit;

	public UIScrollView manor_scrollview;
	public UIWidget manor_drag;
	public UIScrollView enlist_scrollview;
	public UIWidget enlist_drag;

	public UIPanel pan_member_node;

	//initial member
	public GuildManorCell manor_cell;
	ListContainer<GuildManorCell> manor_cell_container;

	public GuildEnlistCell enlist_cell;
	ListContainer<GuildEnlistCell> enlist_cell_container;

	/// <summary>
	/// Starts at 0, but OnEnter sets it to -1 through HideMemberList; -1 means no slot is being
	/// edited.
	/// </summary>
	int crtSlot = 0;

	void Awake() {
		manor_cell_container = new ListContainer<GuildManorCell>(manor_cell); 
		enlist_cell_container = new ListContainer<GuildEnlistCell>(enlist_cell); 

		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
		btn_enlist_exit.onClick.Add(new EventDelegate(OnClickEnlistExit));
	}

	void OnEnter() {
		HideMemberList();
		RefreshManorScroll();
		// Removing before adding keeps a single subscription if OnEnter runs again without an
		// OnDisable in between.
		WebSocketClient.instance.onGVGFightStart -= _onGVGFightStart;
		WebSocketClient.instance.onGVGFightStart += _onGVGFightStart;
	}

	void OnDisable() {
		WebSocketClient.instance.onGVGFightStart -= _onGVGFightStart;
	}

	public void RefreshManorScroll() {
		manor_cell_container.Reset();

		List<int> activeManorList = Singleton<GuildData>.Instance.manorList;
		for (int i = 0; i < activeManorList.Count; i++) {
			int uid = activeManorList[i];
			GuildManorCell cell = manor_cell_container.GetObject();
			manor_cell_container.MoveNext();
			cell.Initial(uid, i, OnChangeManorMember);
			// Cells sit 206 units apart from x = -381, so slot 2 lands at -381 + 412 = 31; the
			// drag width below uses the same 206 step, so 4 manors give 824.
			cell.transform.localPosition = new Vector3(-381 + i * 206f, cell.transform.localPosition.y, 0);
			cell.gameObject.SetActive(true);
		}
		// Pooled cells not reused in this pass go to MoveAway, which deactivates them, so a
		// shorter list leaves no stale cells visible.
		manor_cell_container.UnifyRest(MoveAway);
		manor_drag.width = Mathf.FloorToInt(activeManorList.Count * 206f);
		manor_scrollview.ResetPosition();
	}

	void RefreshMemberScroll() {
		enlist_cell_container.Reset();
		
		List<GuildMember> memberList = Singleton<GuildData>.Instance.playerList;
		for (int i = 0; i < memberList.Count; i++) {
			var info = memberList[i];
			GuildEnlistCell cell = enlist_cell_container.GetObject();
			enlist_cell_container.MoveNext();
			cell.Initial(info, OnSelectManorMember);
			// Rows step 80 units along y, while the drag height uses 100 per member: 5 members
			// span 400 units and get a 500-unit drag area.
			cell.transform.localPosition = new Vector3(cell.transform.localPosition.x, i * 80f, 0);
			cell.gameObject.SetActive(true);
		}
		enlist_cell_container.UnifyRest(MoveAway);
		enlist_drag.height = Mathf.FloorToInt(memberList.Count * 100f);
		enlist_scrollview.ResetPosition();
	}

	void ShowMemberList() {
		pan_member_node.gameObject.SetActive(true);
		RefreshMemberScroll();
	}

	void HideMemberList() {
		pan_member_node.gameObject.SetActive(false);
		// Reappear skips reopening the panel for a negative slot, so this value also marks a
		// closed panel for restore.
		crtSlot = -1;
	}

	void OnClickExit() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopDown(string.Empty);
	}

	void OnClickEnlistExit() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		HideMemberList();
	}

	void OnSelectManorMember(int playerID) {
		// A player already in manorList is ignored, so this window cannot place one player in two
		// slots.
		if (IsInManor(playerID)) {
			return;
		}

		WebSocketClient.instance.GuildSetBattleSlot(playerID, crtSlot, (bool s) => {
			if (s) {
				HideMemberList();
				RefreshManorScroll();
			}
			return false;
		});
	}

	void OnChangeManorMember(int slotID) {
		crtSlot = slotID;
		ShowMemberList();
		RefreshMemberScroll();
	}

	void MoveAway(MonoBehaviour behaviour) {
		behaviour.gameObject.SetActive(false);
	}

	bool IsInManor(int playerID) {
		if (Singleton<GuildData>.Instance.manorList == null) {
			return false;
		}
		return Singleton<GuildData>.Instance.manorList.Contains(playerID);
	}

	void _onGVGFightStart() {
		MyPage.RootPopDown("GVGEnlistWin");
	}

	#region IReappear 成员

	public List<object> GetParameters() {
		var paramList = new List<object>();
		paramList.Add(crtSlot);
		return paramList;
	}

	public void Reappear(List<object> parameterList) {
		// The first element is the boxed crtSlot from GetParameters; -1 leaves the panel closed,
		// and any slot of 0 or more reopens the member list for it.
		var slotID = (int)parameterList[0];
		if (slotID >= 0) {
			OnChangeManorMember(slotID);
		}
	}

	#endregion

}
