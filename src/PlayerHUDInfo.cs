/*
 * A match HUD entry for one player. Initial fills it from PlayerSyncData, and Update then
 * refreshes the hp and income bars every frame from that same object, so Initial must run before
 * the first Update. While enabled, it listens for follow and look-target notifications, and both
 * re-evaluate the follow flag.
 */
using System;
using UnityEngine;

public class PlayerHUDInfo : MonoBehaviour
{
	public int playerId;

	public UIButton head_btn;
	public UISprite playerIcon;
	public UISprite countryFlag;

	public UISprite hpBar;
	public UISprite incomeBar;
	public UILabel playerName;
	public UILabel money_txt;
	public UILabel income_txt;
	public UILabel population_txt;
	public UILabel liked_txt;
	public UISprite spr_follow_flag;

	public UISprite guild_spr;
	public UILabel guild_txt;
	public HintView hintView;

	public PlayerSyncData playerData;

	public bool IsAI()
	{
		return playerData.ai;
	}

	void OnEnable()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FOLLOW_INFO_CHANGED, onFollowChanged);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LOOK_TARGET_CHANGED, onLookTargetChanged);
	}

	void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FOLLOW_INFO_CHANGED, onFollowChanged);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.LOOK_TARGET_CHANGED, onLookTargetChanged);
	}

	public void Initial(PlayerSyncData data)
	{
		playerData = data;
		// A dead player's entry is hidden, but its fields are still filled in.
		gameObject.SetActive(playerData.isAlive);
		playerId = playerData.playerUserId;

		hintView.Init( playerId );

		// remove enter from name.
		string _nickname = playerData.playerNickName.Replace( "\n", string.Empty );
		_nickname = _nickname.Replace( "\r", string.Empty );
		playerName.text = _nickname;
		int heroId = playerData.currentHero;
		// Hero ids 2001 and 2002 map to "troop_9" and "troop_2". Any other id uses the
		// "troop_<id>_circle" form, so 1005 becomes "troop_1005_circle".
		if (heroId == 2001)
		{
			playerIcon.spriteName = string.Format("troop_{0}", 9);
		}
		else if (heroId == 2002)
		{
			playerIcon.spriteName = string.Format ("troop_{0}", 2);
		}
		else
		{
			playerIcon.spriteName = string.Format ("troop_{0}_circle", heroId);
		}
		guild_spr.gameObject.SetActive(!string.IsNullOrEmpty(playerData.guildName));
		guild_txt.text = playerData.guildName;
		// The country flag is shown only while the socket is connected. Otherwise the
		// "hp_bar_scale" sprite is used.
		countryFlag.spriteName = WebSocketClient.instance.IsConnected ? MyUtils.GetCountrySprite( playerData.country ) : "hp_bar_scale";
		countryFlag.MakePixelPerfect();

		_refreshFollowFlag( data.playerUserId );
	}

	void Update()
	{
		hpBar.fillAmount = playerData.hp;
		// Shows income as a fraction of DFE.instance.incomeLimit.
		incomeBar.fillAmount = playerData.income / DFE.instance.incomeLimit;
	}

	/// <summary>
	/// Values under 1000 are printed as is. Larger values are floored to thousands, so 1500 gives
	/// "1k+" and 12345 gives "12k+".
	/// </summary>
	string Numbers(int wins)
	{
		if (wins < 1000)
		{
			return wins.ToString();
		}
		else
		{
			return (wins / 1000).ToString() + "k+";
		}
	}

	void _refreshFollowFlag( int playerID )
	{
		// The flag is visible only in liveMode, and only for a player the local user follows.
		if( DFE.instance.liveMode )
		{
			if( Singleton<PlayerData>.Instance.IsFollow( playerID ) )
			{
				spr_follow_flag.gameObject.SetActive( true );
			}
			else
			{
				spr_follow_flag.gameObject.SetActive( false );
			}
		}
		else
		{
			spr_follow_flag.gameObject.SetActive( false );
		}
	}
	void onLookTargetChanged( Notification no )
	{
		// Both handlers accept either notification id and do the same refresh. Before Initial,
		// playerData is null and the refresh is skipped.
		if( no.id != NotificationID.FOLLOW_INFO_CHANGED && no.id != NotificationID.LOOK_TARGET_CHANGED )
			return;

		if( playerData == null )
			return;

		_refreshFollowFlag( playerData.playerUserId );
	}
	void onFollowChanged( Notification no )
	{
		if( no.id != NotificationID.FOLLOW_INFO_CHANGED && no.id != NotificationID.LOOK_TARGET_CHANGED )
			return;

		if( playerData == null )
			return;

		_refreshFollowFlag( playerData.playerUserId );
	}
}
