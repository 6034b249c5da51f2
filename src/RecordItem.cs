/*
 * One row of match history. Init shows how long ago the match was, the local player's result, and
 * each player's hero, name and score. The optional share button posts the record to the guild and
 * hides itself on success. DisplayInfo indexes troop_icons, lbl_names and lbl_scores by player
 * position, so each array needs an entry for every player.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RecordItem : MonoBehaviour
{
	public UISprite spr_bg;
	public UILabel lbl_result;
	public UILabel lbl_date;
	public UIButton btn_share;
	public TroopIcon[] troop_icons;
	public UILabel[] lbl_names;
	public UILabel[] lbl_scores;

	protected int _recordID;

	public int recordId
	{
		get { return _recordID; }
		private set { _recordID = value; }
	}


	void Awake()
	{
		if( btn_share != null )
			btn_share.onClick.Add( new EventDelegate( new EventDelegate.Callback( ShareClick ) ) );
	}

	public virtual void Init( int key, bool canPlayback, DateTime dt, List<Dictionary<string, object>> players, List<Dictionary<string, object>> result )
	{
		recordId = key;
		if( btn_share != null )
			btn_share.gameObject.SetActive( canPlayback );
		TimeSpan ts = Singleton<ServerData>.Instance.Now - dt;
		lbl_date.text = MyUtils.GetTimeIntervalString( ts );
		// If the local player's id is not in result, the row shows a loss and a flipped
		// background.
		bool isWin = false;
		bool playdirection = false;
		for( int i = 0; i < result.Count; i++ )
		{
			int id = Convert.ToInt32( result[i]["id"] );
			if( id == Singleton<PlayerData>.Instance.id )
			{
				isWin = Convert.ToBoolean( result[i]["isWin"] );
				// The background is unflipped for a win at an even index or a loss at an odd
				// index. A player at index 1 who lost gets true, so the background is not flipped.
				playdirection = ( i % 2 == 0 ) ? isWin : !isWin;
				break;
			}
		}
		// Uses NGUI color tags: D6B661 for a win and DB1818 for a loss.
		lbl_result.text = isWin ? string.Format( "[D6B661FF]{0}[-]", Localization.Get( "result-win" ) ) : string.Format( "[DB1818FF]{0}[-]", Localization.Get( "result-lose" ) );
		spr_bg.flip = ( playdirection ) ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;

		for( int j = 0; j < players.Count; j++ )
		{
			int playerId = Convert.ToInt32( players[j]["id"] );
			// Players with an id of 0 or below are skipped, so their slot keeps whatever it showed
			// before.
			if( playerId <= 0 )
				continue;
			string name = Convert.ToString( players[j]["name"] ).Replace( "\n", string.Empty ).Replace( "\r", string.Empty );
			int score = Convert.ToInt32( players[j]["score"] );
			HeroInfo hero = DataParser.ToObject<HeroInfo>( players[j]["hero"] );
			DisplayInfo( j, hero, name, score );
		}
	}

	void ShareClick()
	{
		if( btn_share == null )
			return;

		WebSocketClient.instance.GuildShare( recordId,
			(b) =>
			{
				// Hides the button and shows a notice only when the share succeeded. The handler's
				// return value reflects that outcome.
				if( b )
				{
					btn_share.gameObject.SetActive( false );
					Alert.Init( Localization.Get( "record-has-shared" ), null );
					return true;
				}
				return false;
			} );
	}

	protected void DisplayInfo( int index, HeroInfo heroInfo, string name, int score )
	{
		troop_icons[index].SetHeroInfo( heroInfo );
		lbl_names[index].text = name;
		lbl_scores[index].text = string.Format( "(score){0}", score );
	}
}
