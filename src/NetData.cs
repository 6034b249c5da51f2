/*
 * Holds server-pushed global state in a singleton: the clock offset to the server, notice and
 * notification lists, several ranking lists with the local time each was fetched, and season,
 * snatch, private match and live data. Update merges any subset of keys from a server message,
 * overwrites only the fields whose keys are present, and fires NotificationCenter events for
 * snatch changes. The time helpers add the stored offset to the device clock. The notification
 * helpers cycle through queued notifications until each has been shown its set number of times.
 * The small serializable classes below are the shapes those lists are parsed into.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Msgpack;

[Serializable]
public class ServerData : Singleton<ServerData>
{
	public List<string> notice;
	public List<SystemNotification> notification;
	public List<RankingPlayer> globalRankingList = new List<RankingPlayer>();
	public List<RankingPlayer> kingsPartyList = new List<RankingPlayer>();
	public List<RankingPlayer> localRankingList = new List<RankingPlayer>();
	public List<RankingGuild> guildRankingList = new List<RankingGuild>();
	public List<RankingGuild> gvgRankingList = new List<RankingGuild>();
	public List<RankingHR> hrRankingList = new List<RankingHR>();
	public List<RankingPlayer> charmRankingList = new List<RankingPlayer>();

	public DateTime lastTimeFetchGlobal;
	public DateTime lastTimeFetchAllKings;
	public DateTime lastTimeFetchLocal;
	public DateTime lastTimeFetchGuild;
	public DateTime lastTimeFetchGVG;
	public DateTime lastTimeFetchHR;
	public DateTime lastTimeFetchCharm;

	/// <summary>
	/// Server time minus device time at the last serverTime message; zero until one arrives.
	/// </summary>
	public TimeSpan serverTimeSpan;

	/// <summary>
	/// Device clock shifted to server time; e.g. a server 5 seconds ahead gives DateTime.Now plus 5
	/// seconds.
	/// </summary>
	public DateTime Now { get{ return DateTime.Now+serverTimeSpan; } }
	public DateTime LocalNow
	{ 
		get{
			var now = DateTime.Now+serverTimeSpan;
			// Shifts by tzOffset minus 8 hours: a tzOffset of 9 moves the time one hour forward,
			// and 8 leaves it unchanged.
			now = now.AddHours(-8+Singleton<PlayerData>.Instance.tzOffset);
			return now; 
		}
	}

	public static DateTime LocalTime(DateTime dt)
	{
		// Applies the same shift as LocalNow to any given time.
		dt = dt.AddHours(-8+Singleton<PlayerData>.Instance.tzOffset);
		return dt;
	}

	public int seasonId;
	public DateTime seasonOver;
	public bool isSeasonOver;
	/// <summary>
	/// Returns an empty string when seasonId is not positive or seasonOver has passed. Otherwise it
	/// formats the largest nonzero unit with the next one, e.g. 1 day 3 hours uses "day-hour" with
	/// 1 and 3, and 45 seconds uses "second".
	/// </summary>
	public string SeasonLeftTime()
	{
		string str = string.Empty;
		if (Singleton<ServerData>.Instance.seasonId>0)
		{
			string txt = string.Empty;
			// Reads through the singleton instance rather than through this object.
			var dt = Singleton<ServerData>.Instance.seasonOver - Singleton<ServerData>.Instance.Now;
			if(dt.TotalSeconds<=0)
				str = string.Empty;
			else
			{
				if(dt.Days>0)
					txt = Localization.Format("day-hour", dt.Days, dt.Hours);
				else if(dt.Hours>0)
					txt = Localization.Format("hour-minute", dt.Hours, dt.Minutes);
				else if(dt.Minutes>0)
					txt = Localization.Format("minute-second", dt.Minutes, dt.Seconds);
				else
					txt = Localization.Format("second", dt.Seconds);
				str = txt;
			}
		}
		return str;
	}
	
	public List<Dictionary<string,object>> lastSeasonTop;

	public int guildMaintenance;	//军团副本停服维护

	//狩猎副本
	public SnatchInfo snatchInfo;
	/// <summary>
	/// Set to true by Reset and by a snatchUpdate key; nothing in this class sets it to false.
	/// </summary>
	[HideInInspector]
	public bool snatchUpdate = true;

	//对战室
	public Dictionary<string, PrivateMatchInfo> privateMatchDic;

	//大神
	public List<LiveInfo> lives;
	public List<LiveInfo> sec_lives;	//第二服大神
	
	private static void AddSystemNotification(SystemNotification sn){
		// A notification whose content is "clear" empties the queue and rewinds the cursor instead
		// of being queued.
		if(sn.content=="clear"){
			Singleton<ServerData>.Instance.notification.Clear();
			systemNotificationIndex=0;
		} else {
			Singleton<ServerData>.Instance.notification.Add(sn);	
		}
	}

	/// <summary>
	/// Cursor into notification for round-robin display, wrapped to zero when it runs past the end.
	/// </summary>
	private static int systemNotificationIndex = 0;
	/// <summary>
	/// Returns the next notification text and counts down its times. At zero the entry is dropped
	/// without advancing the cursor, since the next entry shifts into its slot. E.g. with A (times
	/// 2) and B (times 1), calls give A, then B (removed), then A (removed), then null. An entry
	/// whose times is already zero or less yields null and leaves the cursor in place.
	/// </summary>
	public static string GetSystemNotification(){
		if(Singleton<ServerData>.Instance.notification.Count>0){
			if(systemNotificationIndex>=Singleton<ServerData>.Instance.notification.Count){
				systemNotificationIndex = 0;
			}
			SystemNotification sn = Singleton<ServerData>.Instance.notification[systemNotificationIndex];
			if(sn.times>0){
				sn.times--;
				if(sn.times<=0){
					Singleton<ServerData>.Instance.notification.Remove(sn);
				} else {
					systemNotificationIndex++;
				}
				return sn.content;
			}
		}
		return null;
	}

	/// <summary>
	/// Clears only the snatch flag, the guild ranking list and its fetch time; the other lists keep
	/// their contents.
	/// </summary>
	public void Reset(){
		snatchUpdate = true;
		lastTimeFetchGuild = default(System.DateTime);
		guildRankingList.Clear();
	}

	public void Update(IDictionary<string,object> data)
	{
		if (data == null){
			return;
		}

		if (data.ContainsKey("serverTime")){
			var dt = DataParser.ParseDateTime(data["serverTime"]);
			// Stores the offset rather than the time itself, so Now keeps advancing with the
			// device clock.
			serverTimeSpan = dt-DateTime.Now;
		}

		if (data.ContainsKey("notice"))
		{
			notice = DataParser.ToObject<List<string>>(data["notice"]);
		}

		if (data.ContainsKey("notification"))
		{
			// notification replaces the whole queue, while notification+ passes one entry to
			// AddSystemNotification, which appends it or clears the queue.
			notification = DataParser.ToObject<List<SystemNotification>>(data["notification"]);
		}

		if (data.ContainsKey("notification+"))
		{
			var sn = DataParser.ToObject<SystemNotification>(data["notification+"]);
			AddSystemNotification(sn);
		}

		if (data.ContainsKey("globalRankingList"))
		{
			globalRankingList = DataParser.ToObject<List<RankingPlayer>>(data["globalRankingList"]);
			// Each ranking list records DateTime.Now, the device time rather than server time,
			// when it arrives.
			lastTimeFetchGlobal = DateTime.Now;
		}

		if (data.ContainsKey("kingsPartyList"))
		{
			kingsPartyList = DataParser.ToObject<List<RankingPlayer>>(data["kingsPartyList"]);
			lastTimeFetchAllKings = DateTime.Now;
		}

		if (data.ContainsKey("localRankingList"))
		{
			localRankingList = DataParser.ToObject<List<RankingPlayer>>(data["localRankingList"]);
			lastTimeFetchLocal = DateTime.Now;
		}

        if (data.ContainsKey("guildRankingList"))
        {
			guildRankingList = DataParser.ToObject<List<RankingGuild>>(data["guildRankingList"]);
			lastTimeFetchGuild = DateTime.Now;
		}

		if (data.ContainsKey("gvgRankingList"))
		{
			gvgRankingList = DataParser.ToObject<List<RankingGuild>>(data["gvgRankingList"]);
			lastTimeFetchGVG = DateTime.Now;
		}

		if (data.ContainsKey("hrRankingList"))
		{
			hrRankingList = DataParser.ToObject<List<RankingHR>>(data["hrRankingList"]);
			lastTimeFetchHR = DateTime.Now;
		}

		if (data.ContainsKey("charmRankingList"))
		{
			charmRankingList = DataParser.ToObject<List<RankingPlayer>>(data["charmRankingList"]);
			lastTimeFetchCharm = DateTime.Now;
		}

		if(data.ContainsKey("seasonId"))
        {
			seasonId = Convert.ToInt32(data["seasonId"]);
        }

		if(data.ContainsKey("seasonOver"))
		{
			seasonOver = DataParser.ParseDateTime(data["seasonOver"]);
		}

		if(data.ContainsKey("lastSeasonTop"))
        {
			lastSeasonTop = DataParser.ToObject<List<Dictionary<string,object>>>(data["lastSeasonTop"]);
		}

		if (data.ContainsKey("guildMaintenance"))
		{
			guildMaintenance = Convert.ToInt32(data["guildMaintenance"]);
		}

		if (data.ContainsKey("snatchInfo"))
		{
			snatchInfo = DataParser.ToObject<SnatchInfo>(data["snatchInfo"]);
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SNATCH_INFO,null);
		}

		if (data.ContainsKey("snatchEnable"))
		{
			var snatchEnable = DataParser.ToObject<bool>(data["snatchEnable"]);
			// snatchEnable only updates an existing snatchInfo, and is dropped if none has arrived
			// yet.
			if(snatchInfo!=null && snatchInfo.enable!=snatchEnable)
			{
				snatchInfo.enable = snatchEnable;
			}
		}

		// Only the key's presence matters; its value is not read.
		if(data.ContainsKey("snatchUpdate"))
		{
			snatchUpdate = true;
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SNATCH_UPDATE,null);
		}

		if (data.ContainsKey("privateMatchDic"))
		{
			privateMatchDic = DataParser.ToObject<Dictionary<string, PrivateMatchInfo>>(data["privateMatchDic"]);
		}

		if(data.ContainsKey("lives")){
			// A lives update clears sec_lives. Because secondlives is checked afterwards, a
			// message carrying both keys keeps the new second list.
			sec_lives = null;
			lives = DataParser.ToObject<List<LiveInfo>>(data["lives"]);
		}
		if(data.ContainsKey("secondlives")){
			sec_lives = DataParser.ToObject<List<LiveInfo>>(data["secondlives"]);
		}
	}
}

[System.Serializable]
public class Combat
{
	public string id;
	[JsonIgnore]
	public string ip{ get{
			int start = id.IndexOf("//")+2;
			int end = id.IndexOf(":",start);
			return id.Substring(start,end-start);
		}}
	public int ping;
}

[Serializable]
public class SystemNotification
{
	public string content;
	public int times;
}

[Serializable]
public class RankingPlayer
{
	public int  id;
	public string name;
	public int lv;
	public int score;
	public string country;
	public string guildId;
	public string guildName;
}

[Serializable]
public class RankingGuild  
{
	public int id;
	public string name;
	public int level;
	public int num;
	public int score;
	public int joinLimit;
}

[Serializable]
public class RankingHR  
{
	public int id;
	public string name;
	public int hero;
	public int hr;
	public int skill;
	public int guildId;
	public string guildName;
}

[Serializable]
public class SnatchInfo
{
	public int id;
	public Dictionary<string,object> prize;
	public int payNum;
	public int selfPay;
	public Dictionary<string,Dictionary<string,object>> playerPay;
	public SnatchWinner lastWinner;
	public long receiveAt;
	/// <summary>
	/// createAt goes through DateTimeConverter, while receiveAt and overAt stay raw longs.
	/// </summary>
	[JsonConverter(typeof(DateTimeConverter))]
	public DateTime createAt;
	public long overAt;
	public bool enable;
}

[Serializable]
public class SnatchWinner
{
	public int id;
	public string name;
}

[Serializable]
public class PrivateMatchInfo
{
	public string name; //房间名
	public string master;   //房主
	public int arena;   //竞技场 0 经典
	public int mode;    //0 战力 1 名将战
	public int state;   //房间状态 0=1v2准备 1=2v2准备 2=对战中
	public int num; //每队进入的人数
	public int max; //房间容纳人数
	public int bet; //赌金
	public bool pub;    //是否显示在公开对战
	public bool max_income; //全体最大输赢产出控制
}

[Serializable]
public class LiveInfo
{
	public string room;
	public long created;
	public int num;
	public int id;
	public string name;
	public int score;
	public HeroInfo hero;
}
