using System;
using System.Collections.Generic;

/// <summary>
/// The player's guild, kept up to date from the guild part of server updates (MsgData.guildData).
/// Keys the update reads: id, name, level, signet, notice, joinLimit, ranking, isBattle, members
/// (all of them), addMember, updateMember, deleteMember (an id), skills, manors (player ids),
/// matchList, battle, battleEnd, messages (all of them), message (one new or changed), donated.
/// </summary>
public class GuildData : Singleton<GuildData>
{
    public int id;
    public string name = string.Empty;
    public int level = 1;
    public int signet;
    public string notice = string.Empty;
    public int joinLimit;
    public int ranking;
    // The guild is matching for, or fighting, a guild battle.
    public bool isBattle;
    public List<GuildMember> playerList = new List<GuildMember>();
    public List<GuildSkill> skillList = new List<GuildSkill>();
    // Members chosen to defend the manors, by player id.
    public List<int> manorList = new List<int>();
    public List<GuildMessage> messageList = new List<GuildMessage>();
    // Opponents offered for a guild battle; null until the server sends them.
    public List<BattleGuildInfo> matchList;
    public GuildBattleData crtBattleData;

    public event Action onFightDataChanged;

    // Card donations received from members, shown one at a time by CheckDonateCard.
    private Queue<Dictionary<string, string>> _donated = new Queue<Dictionary<string, string>>();

    public bool InGuild
    {
        get { return id > 0; }
    }

    public bool EnableRename { get { return HasPermission("rename"); } }
    public bool EnableChangeNotice { get { return HasPermission("notice"); } }
    public bool EnableUpgradeGuild { get { return HasPermission("upgrade"); } }
    public bool EnableChangeJoinType { get { return HasPermission("joinlimit"); } }
    public bool EnableSkill { get { return HasPermission("skill"); } }

    private GuildMember self
    {
        get { return FindMember(Singleton<PlayerData>.Instance.id); }
    }

    private GuildMember FindMember(int playerId)
    {
        return playerList.Find(m => m.id == playerId);
    }

    private bool HasPermission(string operation)
    {
        GuildMember me = self;
        return me != null && Grid.CheckGuildPermission(me.permission, operation);
    }

    /// <summary>
    /// Whether the player may manage (kick) member: only a member of lower rank.
    /// </summary>
    public bool IsAdministrable(GuildMember member)
    {
        GuildMember me = self;
        return me != null && me.id != member.id && me.permission < member.permission
            && Grid.CheckGuildPermission(me.permission, "kick");
    }

    /// <summary>
    /// Shows the next card donation received, unless a game is running and force is not set.
    /// </summary>
    public void CheckDonateCard(bool force)
    {
        if (_donated.Count == 0 || (!force && DFE.instance.gameRunning))
            return;
        NoticeWin.Show(NoticeWin.NoticeType.notice_guild_donate, _donated.Dequeue(), true);
    }

    public void Reset()
    {
        id = 0;
        name = string.Empty;
        level = 1;
        signet = 0;
        notice = string.Empty;
        joinLimit = 0;
        ranking = 0;
        isBattle = false;
        playerList.Clear();
        skillList.Clear();
        manorList.Clear();
        messageList.Clear();
        matchList = null;
        crtBattleData = null;
        _donated.Clear();
    }

    public void Update(IDictionary<string, object> data)
    {
        if (data == null)
            return;

        if (data.ContainsKey("id"))
            id = Convert.ToInt32(data["id"]);
        if (data.ContainsKey("name"))
            name = Convert.ToString(data["name"]);
        if (data.ContainsKey("level"))
            level = Convert.ToInt32(data["level"]);
        if (data.ContainsKey("notice"))
            notice = Convert.ToString(data["notice"]);
        if (data.ContainsKey("joinLimit"))
            joinLimit = Convert.ToInt32(data["joinLimit"]);
        if (data.ContainsKey("ranking"))
            ranking = Convert.ToInt32(data["ranking"]);
        if (data.ContainsKey("isBattle"))
            isBattle = Convert.ToBoolean(data["isBattle"]);
        if (data.ContainsKey("skills"))
            skillList = DataParser.ToObject<List<GuildSkill>>(data["skills"]);
        if (data.ContainsKey("manors"))
            manorList = DataParser.ToObject<List<int>>(data["manors"]);
        if (data.ContainsKey("matchList"))
            matchList = DataParser.ToObject<List<BattleGuildInfo>>(data["matchList"]);

        if (data.ContainsKey("signet"))
        {
            signet = Convert.ToInt32(data["signet"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_SIGNET);
        }

        if (data.ContainsKey("members"))
        {
            playerList = DataParser.ToObject<List<GuildMember>>(data["members"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_ADD_MEMBER);
        }
        if (data.ContainsKey("addMember"))
        {
            GuildMember member = DataParser.ToObject<GuildMember>(data["addMember"]);
            playerList.RemoveAll(m => m.id == member.id);
            playerList.Add(member);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_ADD_MEMBER, member);
        }
        if (data.ContainsKey("updateMember"))
        {
            GuildMember member = DataParser.ToObject<GuildMember>(data["updateMember"]);
            int index = playerList.FindIndex(m => m.id == member.id);
            if (index >= 0)
                playerList[index] = member;
            else
                playerList.Add(member);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_UPDATE_MEMBER, member);
        }
        if (data.ContainsKey("deleteMember"))
        {
            int memberId = Convert.ToInt32(data["deleteMember"]);
            playerList.RemoveAll(m => m.id == memberId);
            manorList.Remove(memberId);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_DELETE_MEMBER, memberId);
        }

        if (data.ContainsKey("battle"))
        {
            crtBattleData = DataParser.ToObject<GuildBattleData>(data["battle"]);
            if (onFightDataChanged != null)
                onFightDataChanged();
        }
        if (data.ContainsKey("battleEnd"))
        {
            isBattle = false;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GVG_END);
        }

        if (data.ContainsKey("messages"))
        {
            messageList = DataParser.ToObject<List<GuildMessage>>(data["messages"]);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_CHANGE);
        }
        if (data.ContainsKey("message"))
        {
            GuildMessage message = DataParser.ToObject<GuildMessage>(data["message"]);
            messageList.RemoveAll(m => m.id == message.id);
            messageList.Add(message);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_MESSAGE_CHANGE, message);
        }
        // Each donation holds the donor's "id" and "name", the "card" (an entity id) and "num".
        if (data.ContainsKey("donated"))
        {
            foreach (Dictionary<string, string> donation in DataParser.ToObject<List<Dictionary<string, string>>>(data["donated"]))
                _donated.Enqueue(donation);
        }
    }
}
