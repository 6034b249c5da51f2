/*
 * Clan member list tab. Refresh asks the server for the member list at most once per REFRESH_CD
 * seconds and otherwise rebuilds from the cached GuildData. Member add, delete and update
 * notifications, subscribed while the tab is enabled, rebuild all rows or patch a single cell, and
 * leaving the clan switches the page back. Rows come from a pooled ListContainer, and the
 * weekly/total toggle relabels the headers and tells every cell in use which figures to show.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClanMemberListWin : TabSubviewBase {

	public UIScrollView scrollview;
	private UIPanel scroll_panel;
	public ClanMemberCell source_cell;
	private ListContainer<ClanMemberCell> cell_container;
	public UIButton leave_clan_btn;
	public UILabel lbl_member_num;

	public UIButton btn_weekly;
	public UILabel lbl_weekly;
	public UILabel title_chip_txt;
	public UILabel title_st_txt;

	/// <summary>
	/// Starts at DateTime(0) so the first Refresh always requests fresh data.
	/// </summary>
	private System.DateTime last_time_data_refreshed;
	private const float REFRESH_CD = 60;  // 1 min

	private bool isWeekly;

	/// <summary>
	/// Static request list shared by every instance; it is cleared and refilled before each refresh
	/// request.
	/// </summary>
	private static List<string> strList = new List<string>();

	private void Awake() {
		scroll_panel = scrollview.GetComponent<UIPanel>();
		cell_container = new ListContainer<ClanMemberCell>( source_cell, true, null );
		leave_clan_btn.onClick.Add( new EventDelegate( OnClickLeaveClan ) );
		last_time_data_refreshed = new System.DateTime( 0 );
		btn_weekly.onClick.Clear();
		btn_weekly.onClick.Add( new EventDelegate( OnClickWeekly ) );
	}

	public override void Refresh() {
		isWeekly = true;
		if ( ( Singleton<ServerData>.Instance.Now - last_time_data_refreshed ).TotalSeconds >= REFRESH_CD ) {
			strList.Clear();
			strList.Add("playerList");
			// Old rows are hidden before the request, and the list is rebuilt only if it succeeds;
			// on failure it stays empty.
			ClearScrollview();
			WebSocketClient.instance.GuildRefreshData( strList, (success) => {
				if ( success ) {
					last_time_data_refreshed = Singleton<ServerData>.Instance.Now;
					RefreshScrollview();
					return true;
				}
				return false;
			} );
		} else {
			RefreshScrollview();
		}
		// The panel stays nearly transparent until ShowScrollview, invoked by name, restores full
		// alpha 0.08 s later; renaming that method breaks the Invoke.
		scroll_panel.alpha = 0.01f;
		Invoke( "ShowScrollview", 0.08f );
		// The count is read now, before any server reply, so it reflects the cached member list.
		lbl_member_num.text = string.Format( "{0}({1}/{2})", Localization.Get( "member-num" , true ), Singleton<GuildData>.Instance.playerList.Count, Grid.GetGuildMemberLimit( Singleton<GuildData>.Instance.level ) ); 
	}

	private void ShowScrollview() {
		scroll_panel.alpha = 1;
	}

	private void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener( NotificationID.GUILD_ADD_MEMBER, OnAddMember );
		Singleton<NotificationCenter>.Instance.RemoveListener( NotificationID.GUILD_DELETE_MEMBER, OnDeleteMember );
		Singleton<NotificationCenter>.Instance.RemoveListener( NotificationID.GUILD_UPDATE_MEMBER, OnUpdateMember );
		Singleton<NotificationCenter>.Instance.RemoveListener( NotificationID.GUILD_LEAVE, OnLeave );
		scroll_panel.alpha = 0.01f;
	}

	private void OnEnable() {
		Singleton<NotificationCenter>.Instance.AddListener( NotificationID.GUILD_ADD_MEMBER, OnAddMember );
		Singleton<NotificationCenter>.Instance.AddListener( NotificationID.GUILD_DELETE_MEMBER, OnDeleteMember );
		Singleton<NotificationCenter>.Instance.AddListener( NotificationID.GUILD_UPDATE_MEMBER, OnUpdateMember );
		Singleton<NotificationCenter>.Instance.AddListener( NotificationID.GUILD_LEAVE, OnLeave );
	}

	// Out of the clan: its page closes.
	private void OnLeave( Notification no ) {
		MyPage.RootSwitchBack();
	}

	private void OnAddMember( Notification no ) {
		RefreshScrollview();
	}

	private void OnDeleteMember( Notification no ) {
		RefreshScrollview();
	}

	private void OnUpdateMember( Notification no ) {
		GuildMember member = (GuildMember)no.GetInfo(0);
		// An update to the player's own entry rebuilds every row. Another member's update
		// reinitialises only that cell, which stays expanded only if it was expanded and the
		// member is still administrable.
		if ( member.id.Equals( Singleton<PlayerData>.Instance.id ) ) {
			RefreshScrollview();
		} else {
			ClanMemberCell cell = FindCell( member.id );
			if ( cell != null ) {
				bool expand = cell.is_expand;
				cell.Initial( member );
				cell.is_expand = expand && Singleton<GuildData>.Instance.IsAdministrable( member );
			}
		}
	}

	private int _find_id;
	/// <summary>
	/// The predicate _is_member_cell reads _find_id, so FindCell sets that field before calling
	/// Find.
	/// </summary>
	private ClanMemberCell FindCell( int id ) {
		_find_id = id;
		ClanMemberCell cell = cell_container.Find( _is_member_cell );
		return cell;
	}

	private bool _is_member_cell( ClanMemberCell cell ) {
		return cell.MemberID.Equals( _find_id );
	}

	private void ClearScrollview() {
		cell_container.Reset();
		RefreshWeekly();
		cell_container.UnifyRest( MyUtils.MoveAway );
	}

	private void RefreshScrollview() {
		cell_container.Reset();
		RefreshWeekly();
		List<GuildMember> list = Singleton<GuildData>.Instance.playerList;
		// Sorts GuildData's shared list in place, using GuildMember's own ordering.
		list.Sort();
		for ( int i = 0 ; i < list.Count ; ++i ) {
			GuildMember member = list[i];
			// During a clan battle, offline members are skipped.
			if ( Singleton<GuildData>.Instance.isBattle && !member.online ) {
				continue;
			}
			ClanMemberCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.gameObject.SetActive( true );
			cell.Initial( member );
			cell.SetWeekly( isWeekly );
			// Y comes from the index in the full list, 50 units per row down from 1145 (index 2
			// sits at 1045), so a skipped member leaves its slot empty.
			cell.transform.localPosition = new Vector3( 0, i * -50 + 1145, 0 );
		}
		cell_container.UnifyRest( MyUtils.MoveAway );
		scrollview.panel.ResetAnchors();
		scrollview.panel.UpdateAnchors();
		scrollview.ResetPosition();
	}

	private void OnClickLeaveClan() {
		SoundManager.PlaySFX( "Sounds/sfx/decide" );
		Alert.Init( Localization.Get( "leave-clan-hint", true ) + "\n" + Localization.Get("guild-signet-clear", true), () => {
			WebSocketClient.instance.GuildLeave();
		} );
	}

	private void OnClickBattle() {
		SoundManager.PlaySFX( "Sounds/sfx/decide" );
		WebSocketClient.instance.GuildMatchStart( ( success ) => {
			if ( success ) {
				if ( BattleAndReadyWin.instance.mode == BattleAndReadyWin.Mode.READY ) {
					Singleton<GuildData>.Instance.isBattle = false;
					MyPage.RootPopDown();
				}
				return true;
			}
			return false;
		} );
	}

	#region weekly sort

	private void OnClickWeekly() {
		SoundManager.PlaySFX( "Sounds/sfx/decide" );
		isWeekly = !isWeekly;
		RefreshWeekly();
	}

	private void RefreshWeekly() {
		// Both modes set the same column titles; only the toggle label differs.
		if ( isWeekly ) {
			title_chip_txt.text = Localization.Get( "chip-donated", true );
			title_st_txt.text = Localization.Get( "signet-donated", true );
			lbl_weekly.text = Localization.Get( "weekly", true );
		} else {
			title_chip_txt.text = Localization.Get( "chip-donated", true );
			title_st_txt.text = Localization.Get( "signet-donated", true );
			lbl_weekly.text = Localization.Get( "totally", true );
		}
		// Only the first UsingCount cells are in use; the rest are pooled and hidden.
		for ( int i = cell_container.UsingCount , j = 0 ; j < i ; ++j ) {
			ClanMemberCell cell = cell_container.list[j];
			if ( cell != null ) {
				cell.SetWeekly( isWeekly );
			}
		}
	}
	#endregion
}
