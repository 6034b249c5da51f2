/*
 * Check-in window that wires its buttons and daily chip choices in Awake, fills the reward slots
 * from the wheel config in OnEnter, and updates the next check-in time label every frame. The
 * check-in request sends selectChipIndex; picking a chip changes it and redraws the highlight.
 * After a successful check-in, and also on close, the FreeBonusWin popup is opened at its first
 * tab. OnExit raises the static onFinish event for any subscribers.
 */
using UnityEngine;
using System;

public class CheckInWin : MonoBehaviour {
	public static event Action onFinish;
	public GameObject rewards;
	public UILabel content_txt;
	public UIButton memberInfo;
	public UILabel memberCrystals;
	public UIButton btn_checkIn;
	public UIButton close_btn;
	public UISprite checkedIn;
	public UILabel nextLabel;

	public DailyChipItem[] chipItems;
	public UILabel chipDesc;
	public UILabel chipRefreshTxt;

	public int selectChipIndex;

	private void Awake() {
		close_btn.onClick.Add( new EventDelegate( CloseBtn ) );
		btn_checkIn.onClick.Add( new EventDelegate( onClick ) );
		memberInfo.onClick.Add( new EventDelegate( ClickMemberGift ) );
		// The window is reparented under the lobby page, so LobbyPage.instance must exist before
		// this Awake runs.
		transform.parent = LobbyPage.instance.transform;
		for(int i = 0; i < chipItems.Length; i++)
		{
			// item is declared inside the loop, so each click handler captures its own chip
			// instead of the last one.
			DailyChipItem item =chipItems[i];
			item.index = i;
            item.button.onClick.Add( new EventDelegate( () => {
				SoundManager.PlaySFX( "Sounds/sfx/common_switch_on" );
				selectChipIndex = item.index;
				RefreshDailyChip();
			} ) );
        }
	}

	private void Update() 
	{
		nextLabel.text = PlayerData.NextCheckInTime;
	}

	/// <summary>
	/// Returns true only for a non-negative id that has entity info and that the player does not
	/// yet own: a hero that HasHero rejects, or a troop with no troopsInfo entry. Every other case
	/// returns false.
	/// </summary>
	private bool otherReward( int id ) {
		if ( id >= 0 ) {
			EnetityInfo enInfo = Grid.GetEnetityInfoByID( id );
			if ( enInfo != null ) {
				if ( enInfo.IsHero() ) {
					if ( !Singleton<PlayerData>.Instance.HasHero( id ) ) {
						return true;
					}
				} else {
					if ( !Singleton<PlayerData>.Instance.troopsInfo.ContainsKey( id ) ) {
						return true;
					}
				}
			}
		}
		return false;
	}

	private void SetSelectFrame( int index ) {
		// The loop walks exactly 7 reward children, so rewards needs at least that many; only the
		// child at index gets the selected frame.
		for ( int i = 0; i < 7; ++i ) {
			CheckReward checkReward = rewards.GetChild( i ).GetComponent<CheckReward>();
			if ( i == index ) {
				checkReward.frameSpr.spriteName = "signin_select_frame";
			} else {
				checkReward.frameSpr.spriteName = "signin_frame";
			}
		}
	}

	private void OnEnter() {
		WheelConfig[] wheelData = Grid.GetWheelConfig();
		for ( int i = 0; i < wheelData.Length; ++i ) {
			CheckReward checkReward = rewards.GetChild( i ).GetComponent<CheckReward>();
			string gotText = string.Empty; 
			string iconName = string.Empty; 
			// Only the first parsed prize of each wheel entry is shown. For an id with the item_
			// prefix, the rest is parsed as an item number, so item_7 looks up property 7.
			ItemStruct itemStruct = Grid.ParseItems( wheelData[i].prize )[0];
			if ( itemStruct.id == "g" ) {
				gotText = string.Format( "(g){0}", itemStruct.num );
				iconName = string.Format( "signin_reward_{0}", 1 );
			} else if ( itemStruct.id == "c" ) {
				gotText = string.Format( "(c){0}", itemStruct.num );
				iconName = string.Format( "crystal" );
			} else if ( itemStruct.id.StartsWith( "item_" ) ) {
				string index = itemStruct.id.Substring( 5 );
				ItemProperty itemPro = Singleton<ItemConfig>.Instance.GetItemProperty( int.Parse( index ) );
				gotText = string.Format( "{0} {1}", Localization.Get( itemPro.name, true ), itemStruct.num );
				iconName = itemPro.icon;
			}
			checkReward.gotLab.text = gotText;
			checkReward.iconSpr.spriteName = iconName;
			// checkin icon size ajust 
			checkReward.iconSpr.MakePixelPerfect();
			// Scales the pixel-perfect icon so its diagonal becomes 120: a 90x120 sprite has a
			// diagonal of 150, so s = 0.8 and the result is 72x96.
			float s = 120 / Mathf.Sqrt( (float)(checkReward.iconSpr.width * checkReward.iconSpr.width + checkReward.iconSpr.height * checkReward.iconSpr.height ) );
			checkReward.iconSpr.width = Mathf.RoundToInt(s*checkReward.iconSpr.width);
			checkReward.iconSpr.height = Mathf.RoundToInt(s*checkReward.iconSpr.height);
		}
		content_txt.text = Localization.Format( "total-checkin", Singleton<PlayerData>.Instance.totalCheckIn );
		selectChipIndex = 0;
		Singleton<PlayerData>.Instance._has_checkin_shown = true;
	}

	private void RefreshDailyChip()
	{
		if( Singleton<PlayerData>.Instance.dailyChip!=null && Singleton<PlayerData>.Instance.dailyChip.Count>0 )
		{
			// Draws at most 3 chips, also bounded by the chip list length, and shows the select
			// mark only on selectChipIndex.
			for(int i = 0; i< 3 && i < Singleton<PlayerData>.Instance.dailyChip.Count ; i ++)
			{
				int id = Singleton<PlayerData>.Instance.dailyChip[i];
				EnetityInfo enInfo = Grid.GetEnetityInfoByID( id );
				chipItems[i].icon.spriteName = "troop_"+enInfo.id;
				chipItems[i].select.gameObject.SetActive(i==selectChipIndex);
			}
		}
	}

	private void OnExit() {
		SoundManager.PlaySFX( "Sounds/sfx/cancel" );
		if ( onFinish != null ) {
			onFinish();
		}
	}

	private void onClick () {
		WebSocketClient.instance.CheckIn ( selectChipIndex,( s ) => {
			if(s)
			{
				GameObject checkInAwardWin = MyPage.RootPopUp( "FreeBonusWin" );
				FreeBonusWin win = checkInAwardWin.GetComponent<FreeBonusWin>();
				if(win!=null)
				{
					win.SetInitTab(0);
				}
				return true;
			}
			return false;
		} );
	}

	private void ClickMemberGift() {
		if ( Singleton<PlayerData>.Instance.isMember == false ) {
			SoundManager.PlaySFX( "Sounds/sfx/decide" );
			Alert.Init( Localization.Get( "need-membership", true ), () => {
				// jump to member page
				MyPage.RootSwitchTo( "ChargePage" );
			} );
			return;
		}
	}

	private void CloseBtn () {		
		SoundManager.PlaySFX( "Sounds/sfx/cancel" );
		GameObject checkInAwardWin = MyPage.RootPopUp( "FreeBonusWin" );
		FreeBonusWin win = checkInAwardWin.GetComponent<FreeBonusWin>();
		if(win!=null)
		{
			win.SetInitTab(0);
		}
	}


}
