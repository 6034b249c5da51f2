/*
 * Defines plain data records meant for JSON deserialization with Newtonsoft.Json, with some
 * DateTime fields read through DateTimeConverter. Small derived members on these records either
 * look up config tables (Grid, ItemConfig) or parse packed strings such as SystemReward.value and
 * ItemInfo.bonus. Several classes only hold string or int constants used as keys and IDs.
 * NewPlayerTracking is the stateful part: Init must run before Event, because Event reads the
 * static _data map that Init loads from PlayerPrefs. Each tracked event is then sent once per
 * player id and written back to PlayerPrefs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
class TrackingBonusItem
{
    public string type;
    public string item;
    public int amount;
    public int price;
    public int source;
}

[System.Serializable]
public class ChestReward
{
    public int id;
    public int num;
}
[System.Serializable]
public class TroopInfo
{
    public int id;
    public int total;
    public int[] recent;

    /// <summary>
    /// Recomputed on every read by summing recent, so recent {2, 3, 5} gives 10; a null recent
    /// array makes the foreach throw.
    /// </summary>
    public int recent_sum
    {
        get
        {
            int i = 0;
            foreach (int n in recent)
            {
                i += n;
            }
            return i;
        }
    }
}
[System.Serializable]
public class HeroInfo
{
    public int id;
    public int level;
    public int chip;
    public int skillLevel;
    public int hr;
    public Dictionary<string, string> equip;
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime explore;
    /// <summary>
    /// Newtonsoft.Json uses this public parameterless constructor when deserializing, so it stays
    /// alongside the parameterized one.
    /// </summary>
    public HeroInfo() { }
    public HeroInfo(int id, int level, int skillLv)
    {
        this.id = id;
        this.level = level;
        this.skillLevel = skillLv;
    }
    /// <summary>
    /// Looked up from Grid on every read, so it follows any change to hr without being stored.
    /// </summary>
    public int hrLevel
    {
        get { return Grid.GetHrLevel(hr); }
    }
    /// <summary>
    /// Clamps to at least 1, so an unset or zero skillLevel reads as level 1.
    /// </summary>
    public int skillLV
    {
        get
        {
            return Mathf.Max(1, skillLevel);
        }
    }
}
[System.Serializable]
public class ServerPlayer
{
    public int id;
    public string name;
    public int lv;

    public string playingRoom;
    public int currentHero;
    public int score;

    public bool online;
    public bool hasMsg;
    /// <summary>
    /// Keeps IDLE when the payload has no state value.
    /// </summary>
    public PlayerState state = PlayerState.IDLE;
}
[System.Serializable]
public class FriendRequestInfo
{
    public string name;
    public int hero;
    public long date;
}
[System.Serializable]
public class PlayingRoom
{
    public string name;
    public string address;
}
[System.Serializable]
public class DailyTask
{
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime refreshAt;
    public Dictionary<string, int[]> data;
}
[System.Serializable]
public class ChestInfo
{
    public int level;// for userinfo
    public int arena;// for userinfo
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime unlock;
}
[System.Serializable]
public class SystemReward
{
    public string name;
    public string desc;
    public string value;
    public int offline;
    public int season;
    public int rank;
    public int arena;
    /// <summary>
    /// Parses value as '#'-separated "key|number" pairs, so "a|3#b|5" gives {a:3, b:5}. A repeated
    /// key keeps its last number. An entry without '|' or with a non-numeric number throws, as does
    /// a null value.
    /// </summary>
    public Dictionary<string, int> GetDic()
    {
        Dictionary<string, int> dic = new Dictionary<string, int>();
        string[] arr = value.Split('#');
        for (int i = 0; i < arr.Length; i++)
        {
            string[] temp = arr[i].Split('|');
            dic[temp[0]] = int.Parse(temp[1]);
        }
        return dic;
    }
}

[System.Serializable]
public class ItemInfo : IComparable<ItemInfo>
{
    public string id;
    public int item;
    public int num;
    public long expire;
    public int equipped;
    public int level;
    public string code;

    public int red_num;
    public int red_total;
    public string bonus;
    public Dictionary<int, string> red_players;// for userinfo

    public static bool IsSpendable(int itemID)
    {
        return false;
    }

    /// <summary>
    /// An expire of zero or less means the item never expires. Otherwise it is converted with
    /// ParseDateTime and compared strictly against ServerData.LocalNow, so an item is not yet
    /// expired at the exact end time.
    /// </summary>
    public bool IsExpire()
    {
        if (expire > 0)
        {
            DateTime endTime = expire.ParseDateTime();
            if (endTime < Singleton<ServerData>.Instance.LocalNow)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Items with id up to 1000 sort first, ascending by item id, ignoring level. Higher ids
    /// follow, by level descending and then item id descending. The string id breaks remaining
    /// ties. Example: 5, 1200 lv2, 1300 lv2 and 1100 lv3 order as 5, 1100, 1300, 1200.
    /// </summary>
    public int CompareTo(ItemInfo other)
    {
        int ret = 0;
        if (this.item <= 1000 && other.item <= 1000)
        {
            ret = this.item.CompareTo(other.item);
        }
        else if (this.item <= 1000 && other.item > 1000)
        {
            ret = -1;
        }
        else if (this.item > 1000 && other.item <= 1000)
        {
            ret = 1;
        }
        else if (other.level == this.level)
        {
            ret = other.item.CompareTo(this.item);
        }
        else
        {
            ret = other.level.CompareTo(this.level);
        }
        if (ret == 0)
        {
            ret = this.id.CompareTo(other.id);
        }
        return ret;
    }

    /// <summary>
    /// Queries ItemConfig on every read and yields null when the item id has no property entry.
    /// </summary>
    public string type
    {
        get
        {
            var item = Singleton<ItemConfig>.Instance.GetItemProperty(this.item);
            if (item != null)
            {
                return item.type;
            }
            return null;
        }
    }

    /// <summary>
    /// bonus holds alternating "key|value" fields, and index picks the value at position index*2+1.
    /// With "a|10|b|20", index 1 reads "20". An empty bonus, an out-of-range or negative index, or
    /// a non-numeric value all give 0, because TryParse leaves 0 on failure.
    /// </summary>
    public int GetBonusNum(int index)
    {
        int ret = 0;
        if (!string.IsNullOrEmpty(bonus))
        {
            var arr = bonus.Split('|');
            if (index >= 0 && arr.Length > index * 2 + 1)
            {
                int.TryParse(arr[index * 2 + 1], out ret);
            }
        }
        return ret;
    }

    // {n}Name
    // {lv}Lv
    // {LV}LV
    // {f}Font
    // {num}Num
    // {use}Use
    // {n/u}Num/Use
    // {pc}Price
    public string ToString(string format)
    {
        // The item must exist in ItemConfig whenever the format uses {n}, {f}, {use}, {n/u} or
        // {pc}; those branches dereference item. Replacements are case-sensitive, so {lv} and {LV}
        // stay distinct.
        ItemProperty item = Singleton<ItemConfig>.Instance.GetItemProperty(this.item);
        if (format.Contains("{n}"))
        {
            format = format.Replace("{n}", Localization.Get(item.name));
        }
        if (format.Contains("{lv}"))
        {
            format = format.Replace("{lv}", Localization.Format("lv-display", level));
        }
        if (format.Contains("{LV}"))
        {
            format = format.Replace("{LV}", MyUtils.GetQualityDisplay(level));
        }
        if (format.Contains("{f}"))
        {
            // The doubled braces keep literal braces around the font, so font "x" becomes "{x}".
            format = format.Replace("{f}", string.Format("{{{0}}}", item.font));
        }
        if (format.Contains("{num}"))
        {
            format = format.Replace("{num}", num.ToString());
        }
        if (format.Contains("{use}"))
        {
            format = format.Replace("{use}", item.useable.ToString());
        }
        if (format.Contains("{n/u}"))
        {
            // Shows num/useable only for multi-use items: num 2 with useable 5 gives "2/5", while
            // a useable of 1 or less removes the tag.
            if (item.useable <= 1)
            {
                format = format.Replace("{n/u}", string.Empty);
            }
            else
            {
                format = format.Replace("{n/u}", string.Format("{0}/{1}", num, item.useable));
            }
        }
        if (format.Contains("{pc}"))
        {
            // A sale price of zero or less removes the tag instead of showing 0.
            if (item.sale > 0)
            {
                format = format.Replace("{pc}", item.sale.ToString());
            }
            else
            {
                format = format.Replace("{pc}", string.Empty);
            }
        }
        return format;
    }
}
[System.Serializable]
public class Formation
{
    public bool used;
    public string name;
    public int hero;
    public List<int> troops;
    public List<int> glyphs;

    /// <summary>
    /// Only a null list counts as empty; non-null but empty troops and glyphs lists report false.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            return troops == null || glyphs == null;
        }
    }
}
[System.Serializable]
public class FormationInfo
{
    public int heroId;
    public int glyphsPage;
    public string data;
    public static FormationInfo _default;
    /// <summary>
    /// Builds the default once, on first read, and returns that same shared instance afterwards.
    /// Changes a caller makes to it are seen by every later caller. _default is public, so it can
    /// also be replaced directly.
    /// </summary>
    public static FormationInfo Default
    {
        get
        {
            if (_default == null)
            {
                _default = new FormationInfo();
                _default.heroId = 1001;
                _default.glyphsPage = 0;
                _default.data = "7L0HYBxJliUmL23Ke39K9UrX4HShCIBgEyTYkEAQ7MGIzeaS7B1pRyMpqyqBymVWZV1mFkDM7Z28995777333nvvvfe6O51OJ/ff/z9cZmQBbPbOStrJniGAqsgfP358Hz8idnd2dke7o3s7o92D0T36b/vBeGd/tDN+sMO/fkq/7t3nX6nJeHfv/wkAAP//";
            }
            return _default;
        }
    }
}
// Type of Player Item which can be add to Inventory or used directly.
public class ItemType
{
    public const string Coupon = "coupon";
    public const string ChatPaint = "chatpaint";
    public const string TreasureMap = "treasuremap";
    public const string Trial = "trial";
    public const string Rename = "rename";
    public const string Equipment = "equipment";
    public const string RedPacket = "redpacket";
    public const string Gift = "gift";
    public const string Member = "member";
    public const string DGold = "dgold";
    public const string DExp = "dexp";
}
public class EffectType
{
    public const string ChatPaint = "chatpaint";
    public const string Trial = "trial";
    public const string EquipExploreFree = "EquipExploreFree";
    public const string Live = "live";
    public const string Halo = "halo";
}
[System.Serializable]
public class ShareRewards
{
    public int recruitGold;
    public int recruitCrystal;
    public int totalRecruitGold;
    public int totalRecruitCrystal;
    public int totalNum;
}
public class PlayerBuffStatus
{
    public int id;
    public DateTime expireTime;
}
public class ChatInfo
{
    public int p; // id
    public string n; // nickname
    public int t;// type
    public string c; // hero
    public string m;// msg
    public long time; // msg time

    /// <summary>
    /// Joins nickname and message as "n:m".
    /// </summary>
    public string Text()
    {
        return string.Format("{0}:{1}", n, m);
    }
    /// <summary>
    /// Converted from the stored time value on every read.
    /// </summary>
    public DateTime dateTime
    {
        get
        {
            return time.ParseDateTime();
        }
    }
}
public class MentorShip
{
    public int mentor;// other player
    public int mentorPoint;// total
    public int finish;// task stage
    public Dictionary<string, Dictionary<string, int>> task;//<apr id, <taskid, finish num>>
    public object kickAt;
    public object awayAt;// apr

    public List<MentorPlayerInfo> apprentices;
    public MentorPlayerInfo mentorInfo;
    public List<MentorPlayerInfo> classmates;

    /// <summary>
    /// Each read resolves the mentor config from the current mentorPoint; level is that config's
    /// id.
    /// </summary>
    public int level
    {
        get
        {
            return Grid.GetMentorConfig(mentorPoint).id;
        }
    }
    public string title
    {
        get
        {
            return Grid.GetMentorConfig(mentorPoint).title;
        }
    }
}
public class MentorPlayerInfo
{
    /// <summary>
    /// Values stored in MentorPlayerInfo.type.
    /// </summary>
    public static class MentorType { public const int Mentor = 0, Apprentice = 1, FellowApprentice = 2; }
    public int id;
    public string nickname;
    public int lv;
    public int currentHero;
    public int finish;
    public int type;
}

public class VIPRights
{
    public static string team_free = "team_free";
    public static string daily_first = "daily_first";
    public static string no_ad = "no_ad";
    public static string glyphs_explore = "glyphs_explore";
    public static string equip_explore = "equip_explore";
    public static string charge_extra = "charge_extra";
    public static string chest_5 = "chest_5";
    public static string unlock_2 = "unlock_2";
    public static string glyphs_7 = "glyphs_7";
    public static string glyphs_8 = "glyphs_8";
}

public class NewPlayerTracking
{
    public const string F_Lobby = "F_Lobby";
    public const string F_NameUI = "F_NameUI";
    public const string F_NameButton = "F_NameButton";
    public const string F_MatchButton = "F_MatchButton";
    public const string F_MatchUI = "F_MatchUI";
    public const string F_2V2Button = "F_2V2Button";
    public const string F_MatchingUI = "F_MatchingUI";
    public const string F_InGame = "F_InGame";
    public const string F_BattleResult = "F_BattleResult";
    public const string F_GameOverButton = "F_GameOverButton";
    public const string F_ResultUI = "F_ResultUI";
    public const string F_LvUpUI = "F_LvUpUI";
    public const string F_LvUpButton = "F_LvUpButton";
    public const string F_ResultContinueButton = "F_ResultContinueButton";
    public const string F_BackLobby = "F_BackLobby";
    public const string F_PushsalesUI = "F_PushsalesUI";
    public const string F_PushsalesClick = "F_PushsalesClick";
    public const string F_PushsalesClose = "F_PushsalesClose";
    public const string F_PushsalesTimeOut = "F_PushsalesTimeOut";
    public const string F_PrepareWarButton = "F_PrepareWarButton";
    public const string F_LineUpUI = "F_LineUpUI";
    public const string F_ArmsButton = "F_ArmsButton";
    public const string F_SoldierUI = "F_SoldierUI";
    public const string F_SoldierBuyButton = "F_SoldierBuyButton";
    public const string F_BackArmsUI = "F_BackArmsUI";
    public const string F_SoldierUseUI = "F_SoldierUseUI";
    public const string F_SoldierUseButton = "F_SoldierUseButton";
    public const string F_SoldierChangeButton = "F_SoldierChangeButton";
    
    /// <summary>
    /// True while battleNum is below 1, meaning no battle has been counted yet.
    /// </summary>
    private static bool isFirstBattle
    {
        get
        {
            return Singleton<PlayerData>.Instance.battleNum < 1;
        }
    }

    /// <summary>
    /// Maps a player id string to the event IDs already sent, each with its seconds since account
    /// creation. It is persisted as JSON under the PlayerPrefs key "NewPlayerTracking".
    /// </summary>
    private static Dictionary<string, Dictionary<string, int>> _data;

    /// <summary>
    /// Loads the stored map, or starts an empty one when nothing is saved. It also clears
    /// isGameOver.
    /// </summary>
    public static void Init()
    {
        string j = PlayerPrefs.GetString("NewPlayerTracking");
        if (string.IsNullOrEmpty(j))
        {
            _data = new Dictionary<string, Dictionary<string, int>>();
        }
        else
        {
            _data = j.DeserializeObject<Dictionary<string, Dictionary<string, int>>>();
        }
        // A player id is registered only before its first battle. An id that is not in the map is
        // never tracked, because Event returns early for it.
        if (!_data.ContainsKey(Singleton<PlayerData>.Instance.id_str) && isFirstBattle)
        {
            _data.Add(Singleton<PlayerData>.Instance.id_str, new Dictionary<string, int>());
            PlayerPrefs.SetString("NewPlayerTracking", _data.ObjectToJson());
        }
        isGameOver = false;
    }
    /// <summary>
    /// Skips sending while disconnected, and a skipped event is not recorded, so a later call can
    /// still send it.
    /// </summary>
    public static void Event(string ID, object param = null)
    {
        if (!WebSocketClient.instance.IsConnected)
        {
            return;
        }
        if (!_data.ContainsKey(Singleton<PlayerData>.Instance.id_str))
        {
            return;
        }
        // After the result continue button, the next lobby event first raises F_BackLobby. That
        // nested call goes through the same once-only check.
        if (isGameOver && ID.Equals(F_Lobby))
        {
            Event(F_BackLobby);
        }
        if (_data[Singleton<PlayerData>.Instance.id_str].ContainsKey(ID))
        {
            return;
        }
        // Elapsed seconds between account creation and ServerData.Now; this value is both sent and
        // stored.
        int seconds = (int)(Singleton<ServerData>.Instance.Now - Singleton<PlayerData>.Instance.createAt).TotalSeconds;
        MyTracking.instance.Event(ID, null, seconds, param);
        // The ID is recorded only after sending and then saved at once, so the same ID is never
        // sent twice for this player across sessions.
        _data[Singleton<PlayerData>.Instance.id_str].Add(ID, seconds);
        PlayerPrefs.SetString("NewPlayerTracking", _data.ObjectToJson());
        // Marks the game over so the next F_Lobby event also emits F_BackLobby.
        if (ID.Equals(F_ResultContinueButton))
        {
            isGameOver = true;
        }
    }
    /// <summary>
    /// Reports first-battle length every call, with no once-only check or recording. It sends
    /// nothing while disconnected, after the first battle, or for a non-positive time.
    /// </summary>
    public static void EventTime(float gameTime)
    {
        if (!WebSocketClient.instance.IsConnected)
        {
            return;
        }
        if (!isFirstBattle)
        {
            return;
        }
        if (gameTime <= 0)
        {
            return;
        }
        // Subtracts 5 and divides by 30.99, truncating toward zero. A gameTime of 65 gives
        // 60/30.99 ≈ 1.94, which becomes 1; a gameTime of 3 gives a small negative value, which
        // becomes 0.
        int minutes = (int)((gameTime - 5) / 30.99);
        string ID = "F_GameRound";
        MyTracking.instance.Event(ID, null, minutes, null);
    }
    /// <summary>
    /// Set by Event on F_ResultContinueButton and reset to false by Init.
    /// </summary>
    public static bool isGameOver = false;
}
