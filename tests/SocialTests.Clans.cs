using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Clans of many members: joining, the clan's team battle, chips donated to an ask,
/// the clan's messages and red packets; Annie is the scene's player, the others Bots.
/// </summary>
public partial class SocialTests
{
    // Annie opens her clan's page from the lobby, once she is in one.
    void EnterClan()
    {
        // Found only sends the create request, so waiting for InGuild first makes sure the lobby's
        // clan button is pressed once she belongs to a clan.
        Until(() => Singleton<GuildData>.Instance.InGuild);
        Click("ClanListPage/btn_close");
        Click("LobbyPage/clan_btn");
    }

    // A bot that joins Annie's clan.
    Bot Member(string name)
    {
        Bot bot = NewBot(name);
        // A null result means the server answered ok; the wait that follows is on Annie's copy of
        // the clan, not the bot's, so the scene has seen the join before the bot is returned.
        Assert.Null(bot.Call(SocketCmd.GUILD_JOIN, new { id = Singleton<GuildData>.Instance.id }));
        Until(() => Singleton<GuildData>.Instance.playerList.Exists(m => m.nickname == name));
        return bot;
    }

    static string[] MemberNames()
    {
        // Only active name labels under the member cells count, read in scene order, so a member
        // whose cell is hidden no longer appears.
        return Scene.AllObjects().Where(g => g.activeInHierarchy && PathOf(g).Contains("members/source_cell") && g.name == "lbl_name")
            .Select(g => g.GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void AClanIsJoinedFromTheListOnceTheScoreReachesItsJoinLimit()
    {
        Start("--player", Rich);
        Bot bob = NewBot("Bobby");
        // Bobby founds Tigers and sets its join score to 1000, which Annie's player does not
        // reach, so her first join is refused.
        Assert.Null(bob.Call(SocketCmd.GUILD_CREATE, new { name = "Tigers" }));
        Assert.Null(bob.Call(SocketCmd.GUILD_JOIN_LIMIT, new { limit = 1000 }));
        Click("LobbyPage/clan_btn");
        Until(() => Text("clan_cell/lbl_name") == "Tigers");
        // One of twenty places is taken, by Bobby alone.
        Assert.Equal("1/20", Text("clan_cell/lbl_member_num"));
        Assert.Equal("1000", Text("clan_cell/lbl_join_limit"));
        Click("clan_cell/btn_join");
        Until(() => Alerted() == "guild-score-not-enough");
        Ok();

        // With the limit back at 0 the same cell's join button succeeds; the wait needs both the
        // member tab shown and Bobby in it.
        Assert.Null(bob.Call(SocketCmd.GUILD_JOIN_LIMIT, new { limit = 0 }));
        Click("clan_cell/btn_join");
        Until(() => Shown("ClanPage/tab_views/members") != null && MemberNames().Contains("Bobby"));
        // Bobby, already a member, gets the guildData push whose addMember entry carries Annie's
        // id.
        bob.Pushed("guildData", d => (int?)d["addMember"]?["id"] == Me);
        // Bobby leaves: he is gone from her list, and she leads.
        Assert.Null(bob.Call(SocketCmd.GUILD_LEAVE, null));
        Until(() => !MemberNames().Contains("Bobby"));
        // The first member cell is now hers with permission 1, the founder's rank also shown after
        // founding.
        Assert.Equal("guild-permission-1", Text("source_cell/lbl_permission"));
    }

    [Fact]
    public void TheClansBattleInvitesItsOnlineMembersAndPlaysWithTheOneWhoAccepts()
    {
        Start("--player", Rich);
        Found("Lions");
        EnterClan();
        Bot bob = Member("Bobby");
        // Carol joins and disconnects at once, and the wait below checks that she is listed
        // offline before the battle starts.
        Member("Carol").Dispose();
        Until(() => Singleton<GuildData>.Instance.playerList.Exists(m => m.nickname == "Carol" && !m.online));

        Click("members/btn_battle");
        // Only Bobby, who is online, is checked for the invite notice.
        Assert.True(Wait(() => (string)bob.Got(SocketCmd.ON_NOTICE)?["type"] == "notice_guild_match_invite"));
        Until(() => Singleton<GuildData>.Instance.isBattle);
        // Switching to settings and back rebuilds the member tab, which during the battle lists
        // Bobby and leaves offline Carol out.
        Click("spr_tab_array/settings");
        Click("spr_tab_array/members");
        Until(() => MemberNames().Contains("Bobby") && !MemberNames().Contains("Carol"));

        // Nobody accepts: the invitation lapses with Bobby's notice (10 s), and the tab lists Carol again.
        Until(() => !Singleton<GuildData>.Instance.isBattle);
        Click("spr_tab_array/settings");
        Click("spr_tab_array/members");
        Until(() => MemberNames().Contains("Carol"));
        // A host who goes offline takes his invitation with him, before it lapses.
        Bot dave = Member("Dave");
        // Dave hosts this battle through the socket rather than Annie's button.
        Assert.Null(dave.Call(SocketCmd.GUILD_MATCH_START, null));
        Until(() => Singleton<GuildData>.Instance.isBattle);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        dave.Dispose();
        Until(() => !Singleton<GuildData>.Instance.isBattle);
        // Ending in under 5 seconds shows that his disconnect, not the 10-second lapse, closed the
        // battle.
        Assert.True(clock.Elapsed.TotalSeconds < 5);

        Click("members/btn_battle");
        Until(() => Singleton<GuildData>.Instance.isBattle);
        // Annie hosts again and Bobby accepts, which seats both in a room and opens IngamePage.
        Assert.Null(bob.Call(SocketCmd.GUILD_MATCH_ACCEPT, null));
        Until(() => Shown("IngamePage") != null);
        var seats = Singleton<RoomData>.Instance.players;
        // Equal seat-index parity means the two sit on one side.
        Assert.Equal(seats.FindIndex(p => p.id == Me) % 2, seats.FindIndex(p => p.id == bob.id) % 2);
    }

    [Fact]
    public void ChipsDonatedToAnAskReachTheAskerAndCountInTheWeeklyTotals()
    {
        // Annie starts with 20 chips of hero 1001 and 1000 crystals.
        Start("--player", "{\"exp\":100,\"crystal\":1000,\"heroList\":{\"1001\":{\"chip\":20}}}");
        Found("Lions");
        EnterClan();
        Bot bob = Member("Bobby");
        // Bobby's ask shows as a message cell with a donate button.
        Assert.Null(bob.Call(SocketCmd.GUILD_DONATE_REQUEST, new { chip = 1001 }));
        Click("spr_tab_array/messages");
        Until(() => Shown("message_cell/btn_donate") != null);
        Click("message_cell/btn_donate");
        Click("DonateWin/confrim_btn");

        JObject notice = null;
        // The notice is captured inside the wait, so the assertions below read the same push that
        // matched.
        Assert.True(Wait(() => (string)(notice = bob.Got(SocketCmd.ON_NOTICE))?["type"] == "notice_guild_donate"));
        Assert.Equal("1001", (string)notice["card"]);
        Assert.Equal("20", (string)notice["num"]);
        // All 20 were given, so her count goes from 20 to 0.
        Until(() => Singleton<PlayerData>.Instance.ChipNum(1001) == 0);
        Click("spr_tab_array/members");
        Until(() => Text("source_cell/lbl_chip") == "20");

        // Annie asks in turn; Bobby's 12 chips are listed in her package with their count.
        Click("ClanPage/btn_ask_chips");
        Click("select_chip/root/confrim_btn");
        // Her ask reaches Bobby as a guildData message whose pid is her id; its id is what
        // GUILD_DONATE names.
        JObject ask = bob.Pushed("guildData", d => (int?)d["message"]?["pid"] == Me)["message"] as JObject;
        Assert.Null(bob.Call(SocketCmd.GUILD_DONATE, new { id = (int)ask["id"], num = 12 }));
        // From 0 after her donation, Bobby's 12 bring her to 12.
        Until(() => Singleton<PlayerData>.Instance.ChipNum(1001) == 12);
        Click("ClanPage/btn_close");
        Click("package_btn");
        Click("tab_chip");
        Assert.Equal("12", Text("scrollview/icon_cell/lbl_amount"));
    }

    [Fact]
    public void TheClansMessagesShowChatsAndARedPacketIsTakenOnceAMember()
    {
        Start("--player", Rich);
        Found("Lions");
        EnterClan();
        Bot bob = Member("Bobby");
        Click("spr_tab_array/messages");
        Assert.Null(bob.Call(SocketCmd.GUILD_CHAT, new { msg = "room 12" }));
        Until(() => Text("message_cell/lbl_msg") == "room 12");
        // Bobby sends a red packet, which shows in the message list with a take button.
        Assert.Null(bob.Call(SocketCmd.RED_PACKET, new { id = "start-redpacket" }));
        Until(() => Shown("message_cell(Clone)/btn_take") != null);

        Click("message_cell(Clone)/btn_take");
        Until(() => Shown("detail_view/scrollview/tempCell") != null);
        Assert.Equal("Annie", Text("tempCell/lbl_name"));
        // Founding took Rich's 1000 crystals to 800, so 810 means the packet gave her 10.
        Assert.Equal(810, Singleton<PlayerData>.Instance.crystal);
        // A second take by the same member is refused with an alert.
        Click("message_cell(Clone)/btn_take");
        Until(() => Alerted() == "redpacket-received");
        Ok();

        // A private room's number posted to the clan reaches the members with the number.
        Click("ClanPage/btn_close");
        Click("LobbyPage/private_btn");
        Until(() => Shown("BattlePrivate/btn_create_normal") != null);
        Click("BattlePrivate/btn_create_normal");
        // The room is created on the server; MatchingData's name is the room number that send_btn
        // posts to the clan.
        Until(() => MyPage.root.currentPage.name == "RoomPage");
        Click("RoomPage/send_btn");
        bob.Pushed("guildData", d => (string)d["message"]?["msg"] == "invite-member-to-room " + MatchingData.instance.name);
    }
}
