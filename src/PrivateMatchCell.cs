/*
 * A clickable lobby row for one private room. Init fills the labels and stores the room code,
 * arena level and bet. A click (hooked in Awake) checks the bet currency and the player's arena
 * before joining through LobbyPage.
 */
using System;
using UnityEngine;

public class PrivateMatchCell : MonoBehaviour
{
	private string code;

	public UILabel master_txt;
	public UILabel score_txt;
	public UILabel mode_txt;
	public UILabel num_txt;
	public UILabel ext_txt;
	public UILabel bet_txt;

	int arena_level;

	private string betInfo = string.Empty;

	void Awake()
	{
		UIEventListener.Get( this.gameObject ).onClick += JoinRoom;
	}
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void Init( PrivateMatchInfo info )
	{
		code = info.name;
		master_txt.text = info.master;
		arena_level = info.arena;
		var ac = Grid.GetArenaConfig( info.arena );
		// The arena name is shown only when a config exists with an id above 1.
		if( ac != null && ac.id > 1 )
		{
			score_txt.text = Localization.Get( ac.name );
		}
		else
		{
			score_txt.text = string.Empty;
		}
		mode_txt.text = GetMode( info.mode );
		num_txt.text = string.Format( "{0}/{1}", info.num, info.max );
		ext_txt.text = info.max_income ? Localization.Get( "max-income-mode" ) : string.Empty;
		if( info.bet > 0 )
		{
			// bet is a 1-based index into a '|'-separated list from the game config. With the
			// default "(c)10|(g)500", bet 2 selects "(g)500". A bet larger than the number of
			// entries throws IndexOutOfRangeException.
			var betstr = Grid.GetGameConfig<string>( "private_bet_list", "(c)10|(g)500" );
			string[] lines = betstr.Split( '|' );
			betInfo = lines[info.bet - 1];
			bet_txt.text = Localization.Format( "ticket", betInfo );
		}
		else
		{
			betInfo = string.Empty;
			bet_txt.text = string.Empty;
		}
	}

	string GetMode( int mode )
	{
		switch( mode )
		{
		case 0:
			return Localization.Get( "normal-mode" );
		case 1:
			return Localization.Get( "mono-troop-mode" );
		case 2:
			return Localization.Get( "max-income-mode" );
		case 11:
			return Localization.Get( "manual-mode" );
		default:
			// Unlisted mode codes show the literal text "unknow".
			return "unknow";
		}
	}

	void JoinRoom( GameObject go )
	{
		if( !string.IsNullOrEmpty( betInfo ) )
		{
			// The amount is read after the three-character prefix, so "(g)500" gives 500 and is
			// checked against gold, while "(c)" is checked against crystal.
			var num = int.Parse( betInfo.Substring( 3 ) );
			if( ( betInfo.StartsWith( "(c)" ) && Singleton<PlayerData>.Instance.crystal < num ) ||
			    ( betInfo.StartsWith( "(g)" ) && Singleton<PlayerData>.Instance.gold < num ) )
			{
				Alert.Init( Localization.Format( "bet-not-enough", string.Empty ), null );
				return;
			}
		}
		if( arena_level > 0 )
		{
			var self_arena = Grid.GetArenaByScore( Singleton<PlayerData>.Instance.score );
			var req_arena = Grid.GetArenaConfig( arena_level );
			// The arena reached by the player's score must be at least the room's arena. Rooms
			// with arena 0 skip this check.
			if( req_arena.id > self_arena.id )
			{
				Alert.Init( Localization.Format( "arena-not-enough", Localization.Get( req_arena.name ) ), null );
				return;
			}
		}
		if( !string.IsNullOrEmpty( betInfo ) )
		{
			// Rooms with a bet join only after the player confirms the ticket. Cancelling does
			// nothing.
			Alert.Init( Localization.Format( "ticket-confirm", betInfo ), () => { LobbyPage.instance.JoinPrivateGame( code ); }, () => { } );
			return;
		}
		LobbyPage.instance.JoinPrivateGame( code );
	}
}
