/*
 * Defines the event identifiers and a pooled message that carries one identifier plus a list of
 * arguments. CreateNotification takes an instance from a static stack, or allocates one, then sets
 * the id and copies the arguments in. Release clears both and pushes the instance back for reuse,
 * so a caller must stop reading a notification once it has released it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum NotificationID
{
	/// <summary>
	/// Id held by a released notification sitting in the pool.
	/// </summary>
	NONE,
	//信息变更
	GLOBAL_INFO_UPDATE,
	//页面播放动画
	PAGE_ANIMATION_COMPLETE,
	//区间动画
	ANIMATION_EVENT_O_N,
	//周活动
	WEEK_ACTIVITY_EXCHANGED,
	//密友信息撰写成功
	CONFIDANT_SEND_LETTER_UPDATE,
	CONFIDANT_WALL_BUY_OP,
	//敌人漏怪死亡事件
	ENEMY_LEAK_KILL,

	//商城商品购买成功
	MALL_BUY_SUCCESS,
	//商城物品赠送成功
	MALL_PRESENT_SUCCESS,

	//比赛得分
	COMPETITION_SCORE_UPDATE,
	//比赛排名
	COMPETITION_RANK_UPDATE,
	//获取礼包成功
	GET_ANNOUNCEMENT_GIFT_SUCCESS,

	//签到翻牌
	SIGNIN_FLIP,
	//签到重置
	SIGNIN_RESET,

	//同步用户数据成功
	SYNCDATA_UPDATE,

	//充值
	PAY_SUCCESS,

	//激活广告成功
	AD_ACTIVE_SUCCESS,

	//公会重置
	RESETGUILD,

	//任务数据更新
	TASKS_UPDATE,

	// Used by this game's screens
	ACHIEVE_CHANGED, ACTIVITY, ARENA_CHEST_DETAIL, ARENA_SELECT,
	BATTLE_GAME_OVER, BATTLE_ROUND_UP, CHANGE_TITLE, CHANGE_TROOP,
	CHARGE_VALUE_CHANGED, CHECK_IN_TASK_CHANGE, CHOOSE_TROOP, CLOSE_REWARD_WIN,
	CLOSE_TROOP_INFO, CONTROL_EMBATTLE_HINT, CRYSTAL_CHANGED, CURRENT_HERO_CHANGED,
	DAILY_TASK_CHANGED, DUST_CHANGED, EMBATTLE_FADE_IN, EMBATTLE_FADE_OUT,
	EMBATTLE_GAME_START, ENABLE_RESOURCE_BAR, ENABLE_SHOW_TIP, ENERGY_CHANGED,
	ENLIST, ENTER_ACTIVITY_VIEW, EQUIP_LOAD, ESSENCE_CHANGED,
	FINISH_PURCHASE, FIRST_BATTLE_OVER, FOLLOW_INFO_CHANGED, FORCE_UPGRADE_APP,
	FORMATION_CHANGED, FORMATION_CHANGE_VISIBLE, FRIEND_BTN_CHANGE_TO_LAYER, FRIEND_TAB_CLOSE,
	GAME_LOADING, GAME_MODE_CHANGED, GET_ITEM_IN_SUBVIEW, GET_PRIVATE_LIST,
	GET_REWARD, GET_TITLE, GLYPHS_CHANGE, GLYPHS_EXPLORE,
	GLYPHS_SEAT, GLYPHS_SELECT, GOLD_CHANGED, GUILD_ADD_MEMBER,
	GUILD_DELETE_MEMBER, GUILD_LEAVE, GUILD_MESSAGE_CHANGE, GUILD_SIGNET,
	GUILD_UPDATE_ID, GUILD_UPDATE_MEMBER, GVG_END, HALO_INFO_CHANGED,
	HERO_INFO_CHANGED, JOIN_ROOM, LIVE_CHANGE_TAB, LOOK_TARGET_CHANGED,
	MENTOR_ACCEPT, MENTOR_ALLOW, MENTOR_AWAY, MENTOR_KICK,
	ON_HIDE_INGAME_CONFIG, ON_HIDE_INGAME_PLAYER_INFO, ON_SHOW_INGAME_CONFIG, ON_SHOW_INGAME_PLAYER_INFO,
	OPEN_FRIEND_LIST, OPEN_HERO_LIST, OPEN_SELECT_SERVER, OPEN_SETTING,
	OPEN_TROOP_LIST, REDPACKAGE_UPDATE, SELECT_FREE_MATCH, SELECT_MATCH_1V1,
	SELECT_MATCH_2V2, SHOW_CHARGE, SHOW_CHEST_VIEW, SHOW_EXCHANGE,
	SHOW_HERO_INFO, SHOW_HINT_WORDS, SHOW_TROOP_INFO, SIGNET_CHANGED,
	SKILL_NUMBER_CHANGED, SKILL_SILENCE, SNATCH_INFO, SNATCH_UPDATE,
	TERRAIN_CHANGE_VISIBLE, TERRAIN_LOAD, TERRAIN_UNLOAD, TITLE_CHANGED,
	TROOP_CREATIVE, TROOP_SELECT_CHANGED, TROOP_SIGN_SCALE, TROOP_SKILL_ADJUST_CD,
	TROOP_SKILL_SWITCH, TROOP_SKILL_TRIGGER, TRY_TO_BUY_TROOP, TRY_TO_CHANGE_TROOP,
	TUTORIAL_CHECK, TUTORIAL_FINISH, TUTORIAL_ONCLICK_LOBBY_GUILD, TUTORIAL_SCREEN_CLICK,
	TUTORIAL_SCROLL_TEXT_CLICK, USE_ITEM_IN_SUBVIEW, VIEW_BRING_TO_FRONT, VIEW_TROOP_INFO,
	WEBSOCKET_CONNECT_TIME_OUT,
}

public class Notification : IPoolable
{
	/// <summary>
	/// Private so instances come only from the pool through CreateNotification.
	/// </summary>
	private Notification() {}

	/// <summary>
	/// Holds released instances for reuse; one stack is shared by all callers.
	/// </summary>
	static Stack<Notification> _pool = new Stack<Notification>();

	NotificationID _id;
	public NotificationID id
	{
		get { return _id; }
		private set { _id = value; }
	}

	List<object> _infoList = new List<object>();
	public object GetInfo(int index)
	{
		// An out-of-range index returns null instead of throwing, so null can mean either a
		// missing argument or a stored null.
		if(index < 0 || index >= _infoList.Count)
			return null;
	
		return _infoList[index];
	}

	public int infoLen 
	{
		get
		{
			return _infoList.Count;
		}
	}

	public object[] InfoData
	{
		// Builds a new array on each read.
		get { if(_infoList != null) return _infoList.ToArray(); return null; }
	}

	static Notification Obtain()
	{
		if(_pool.Count > 0) {
			return _pool.Pop();
		}
		return new Notification();
	}
	
	/// <summary>
	/// Clears the id and arguments before pooling, so a reused instance starts empty.
	/// </summary>
	public void Release()
	{
		_id = NotificationID.NONE;
		_infoList.Clear();
		_pool.Push(this);
	}

	public static Notification CreateNotification(NotificationID id, params object[] infos)
	{
		Notification noti = Obtain();
		noti.id = id;
		// A call like CreateNotification(id, null) passes a null array, so no argument is stored.
		if(infos != null)
			noti._infoList.AddRange(infos);
		return noti;
	}
}
