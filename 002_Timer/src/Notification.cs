using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum NotificationID
{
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
	TASKS_UPDATE
}

/// <summary>
/// Instances come only from CreateNotification and go back to a shared pool through Release, so a
/// notification must not be used after it is released.
/// </summary>
public class Notification : IPoolable
{
	private Notification() {}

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
		// The array is a fresh copy; changing it leaves the notification unchanged.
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
	/// The id and info are reset before the push, so an instance reused from the pool holds no data
	/// from an earlier event.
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
		if(infos != null)
			noti._infoList.AddRange(infos);
		return noti;
	}
}
