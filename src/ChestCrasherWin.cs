/*
 * Chest slot popup with two modes chosen by Show: dropping a chest using the package item numbered
 * 12, or opening one with keys, item 52. Show stores the mode and activates the object; OnEnable
 * then calls Refresh, which sizes the window, binds each slot to the player's chest list and
 * enables only the buttons that can act. A click finds the slot index, rechecks the item count,
 * sends a UseItem request with that index, and on success refreshes and posts a notification.
 */
using UnityEngine;
using System;

public class ChestCrasherWin : MonoBehaviour {

	public enum ChestOperation {
		ChestCrash  = 0 ,
		ChestKey		= 1 ,
	}

	private ChestOperation _op;
	public UILabel lbl_title;
	public UIButton btn_exit;
	public UISprite spr_window;
	public Chest[] chest_arr;
	public UIButton[] drop_arr;
	public UILabel[] btn_text;

	private void Awake() {
		btn_exit.onClick.Add( new EventDelegate( OnClickExit ) );
		foreach ( UIButton btn in drop_arr ) {
			UIEventListener.Get( btn.gameObject ).onClick = OnClickDrop;
		}
	}

	/// <summary>
	/// Set the mode before activating, because OnEnable reads _op. If the object is already active,
	/// SetActive(true) does not raise OnEnable, so the view is not refreshed.
	/// </summary>
	public void Show( ChestOperation op ) {
		_op = op;
		gameObject.SetActive( true );
	}

	private void OnEnable() {
		Refresh();
	}

	private void Refresh() {
		switch ( _op ) {
		case ChestOperation.ChestCrash :
			// Shows four slots, or five with the chest_5 VIP right; the window is 170 units per
			// slot, so 680 or 850 wide.
			int crashChestNum = Grid.HasVIPRights( Singleton<PlayerData>.Instance.charge, VIPRights.chest_5 ) ? 5 : 4;
			for ( int i = 0 ; i < chest_arr.Length ; ++i ) {
				chest_arr[i].transform.parent.gameObject.SetActive( i < crashChestNum );
			}

			spr_window.width = 170 * crashChestNum;
			spr_window.transform.localPosition = Vector3.zero;
			for ( int i = 0 ; i < chest_arr.Length ; ++i ) {
				// Slots past the end of the chest list get null info and a disabled button.
				ChestInfo info = i >= Singleton<PlayerData>.Instance.chestList.Count ? null : Singleton<PlayerData>.Instance.chestList[i];
				chest_arr[i].SetChestInfo( info );
				btn_text[i].text = Localization.Get( "chest-drop", true );
				drop_arr[i].isEnabled = info != null;
			}

			ItemInfo crashItemInfo = Singleton<PlayerData>.Instance.package.Find( ( ItemInfo obj ) => {
				return obj.item == 12;
			} );
			// Holding none of item 12 disables every drop button, overriding the per-slot enabling
			// above.
			if ( crashItemInfo == null || crashItemInfo.num <= 0 ) {
				lbl_title.text = Localization.Get( "chest-crash-no-item", true );
				for ( int i = 0 ; i < drop_arr.Length ; ++i )
					drop_arr[i].isEnabled = false;
			} else {
				lbl_title.text = string.Format( "{0} ({1})",
											Localization.Get( "chest-crash-title", true ),
											Localization.Format( "owned-num", crashItemInfo.num ) );
			}
			break;
		case ChestOperation.ChestKey :
			int keyChestNum = Grid.HasVIPRights( Singleton<PlayerData>.Instance.charge, VIPRights.chest_5 ) ? 5 : 4;
			for ( int i = 0 ; i < chest_arr.Length ; ++i ) {
				chest_arr[i].transform.parent.gameObject.SetActive( i < keyChestNum );
			}

			spr_window.width = 170 * keyChestNum;
			spr_window.transform.localPosition = Vector3.zero;

			ItemInfo openItemInfo = Singleton<PlayerData>.Instance.package.Find( ( ItemInfo obj ) => {
				return obj.item == 52;
			} );
			int keyCount = openItemInfo == null ? 0 : openItemInfo.num;
			ItemProperty openItemPro = Singleton<ItemConfig>.Instance.GetItemProperty( 52 );
			// Reads the "time" value from item 52's property, defaulting to 3, and passes it to
			// KeyForOpen for each chest.
			float reduceTime = openItemPro.GetValue<float>( "time", 3 );
			for ( int i = 0 ; i < chest_arr.Length ; ++i ) {
				ChestInfo info = i >= Singleton<PlayerData>.Instance.chestList.Count ? null : Singleton<PlayerData>.Instance.chestList[i];
				chest_arr[i].SetChestInfo( info );
				btn_text[i].text = Localization.Get( "open", true );
				bool enable = info != null;
				if(info!=null)
				{
					// need keys to open is small than cash num
					int num = chest_arr[i].KeyForOpen( reduceTime );
					if(num<=0)
					{
						btn_text[i].text = Localization.Get( "open", true );
					}
					else
					{
						btn_text[i].text = string.Format("(key){0}",num);
					}
					// A slot is enabled only when its key cost does not exceed the keys held; with
					// 2 keys, a chest needing 3 is disabled and one needing 2 stays enabled.
					if(num > keyCount) enable = false;
				}
				drop_arr[i].isEnabled = enable;
			}
			lbl_title.text = string.Format( "{0} ({1})",
											Localization.Get( "chest-key-title", true ),
											Localization.Format( "owned-num", "(key)"+keyCount ) );
			break;
		}
	}

	private void OnClickDrop( GameObject go ) {
		switch ( _op ) {
		case ChestOperation.ChestCrash :
			// get index
			int crashChestIndex = Array.FindIndex( drop_arr, ( btn ) => {
				return btn.gameObject == go;
			} );
			if ( crashChestIndex < 0 ) {
				return;
			}

			// check item
			ItemInfo crashItemInfo = Singleton<PlayerData>.Instance.package.Find( ( ItemInfo obj ) => {
				return obj.item == 12;
			} );
			if ( crashItemInfo == null || crashItemInfo.num <= 0 ) {
				return;
			}

			SoundManager.PlaySFX( "Sounds/sfx/decide" );

			// drop chest
			WebSocketClient.instance.UseItem( crashItemInfo.id, crashChestIndex.ToString(), 1, ( s ) => {
				if ( s ) {
					Refresh();
					Singleton<NotificationCenter>.Instance.Notify( NotificationID.USE_ITEM_IN_SUBVIEW );
				}
				return true;
			} );
			break;
		case ChestOperation.ChestKey :
			// get index
			int keyChestIndex = Array.FindIndex( drop_arr, ( btn ) => {
				return btn.gameObject == go;
			} );
			if ( keyChestIndex < 0 ) {
				return;
			}

			// check item
			ItemInfo openItemInfo = Singleton<PlayerData>.Instance.package.Find( ( ItemInfo obj ) => {
				return obj.item == 52;
			} );
			// This check only requires at least one key; the per-chest key cost is applied through
			// the button enabling in Refresh.
			if ( openItemInfo == null || openItemInfo.num <= 0 ) {
				return;
			}

			SoundManager.PlaySFX( "Sounds/sfx/decide" );

			// open chest
			WebSocketClient.instance.UseItem( openItemInfo.id, keyChestIndex.ToString(), 1, ( s ) => {
				if ( s ) {
					Refresh();
					Singleton<NotificationCenter>.Instance.Notify( NotificationID.GET_ITEM_IN_SUBVIEW );
				}
				return true;
			} );
			break;
		}
	}

	private void OnClickExit() {
		SoundManager.PlaySFX( "Sounds/sfx/decide" );
		gameObject.SetActive( false );
	}
}
