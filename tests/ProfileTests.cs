/*
 * Runs the profile and leaderboard screens against a local server and checks both what the scene
 * shows and what the server accepts or refuses. Tests that call Lobby with Port and player-data
 * overrides drive the game by clicks, pumping frames with Until or ShowsRows while server answers
 * arrive, and extra Device sockets act as other players that enlist, found clans or follow. Rule
 * tests start their own server process on RulesPort and speak to it only through devices: a null
 * answer from Ask is an accepted command, and a string is the refusal key. Active and Rows find
 * cells by component and position, since cells repeat under the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile and the leaderboards through the scene that Player builds and the stand-in server: the status page (the
/// player's and another's), titles, arena tiers and their chests, the leaderboards and the season,
/// watching a live battle and following its player, the battle records, shared and played back.
/// Other players are bare socket devices.
/// </summary>
public class ProfileTests : OnlineTest
{
    const int Port = 8215;
    const int RulesPort = 8225;

    /// <summary>
    /// Read anew on each use, so it always gives the instance the current run holds.
    /// </summary>
    static PlayerData Player { get { return Singleton<PlayerData>.Instance; } }

    public ProfileTests()
    {
        // Other players' status outlives a scene: the ids start again with each server.
        ((System.Collections.IDictionary)typeof(OtherPlayer).GetField("_players", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    /// <summary>
    /// Yields at most one component per active object, the one GetComponent returns, and skips
    /// objects without one.
    /// </summary>
    static IEnumerable<T> Active<T>() where T : Component
    {
        return Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null);
    }

    [Fact]
    public void TheStatusPageShowsThePlayerAndAnotherPlayerFetchedFromTheServer()
    {
        Lobby(Port, "{\"score\":350,\"charm\":7}");
        using (var other = new Device(Url, "other-device"))
        {
            Click("LobbyPage/flag");
            Assert.Equal("StatusWin", Top);
            Assert.Equal("Player1", Text("status/name_txt"));
            Assert.Equal("[b]350", Text("status/score_text"));
            Assert.Equal("[b]7", Text("status/charm_text"));
            // Rename and settings appear only on the player's own status.
            Assert.NotNull(Shown("status/rename_btn"));
            Assert.NotNull(Shown("spr_tab_array/setting"));

            // A friend's or clan mate's cell: another player's status, from the server.
            MyPage.RootPopDown();
            // This status comes from the server, so the window opens only once its answer has
            // arrived.
            StatusWin.ShowStatus(other.id);
            Until(() => Top == "StatusWin");
            Assert.Equal("Player2", Text("status/name_txt"));
            Assert.Null(Shown("status/rename_btn"));
            Assert.Null(Shown("spr_tab_array/setting"));

            MyPage.RootPopDown();
            // No player has id 99, so the refusal shows as an alert and no window opens over the
            // lobby.
            StatusWin.ShowStatus(99);
            Until(() => Alerted() == "player-not-exist");
            Assert.Equal("LobbyPage", Top);
        }
    }

    [Fact]
    public void ATitleTaskIsClaimedLevelByLevelAndTheChosenTitleShowsBeforeTheName()
    {
        Lobby(Port, "{\"totalCheckIn\":1}");
        Click("LobbyPage/flag");
        Click("spr_tab_array/title");
        // With one check-in, title 2's task can be claimed and title 3's cannot.
        TitleTaskCell checkin = Active<TitleTaskCell>().Single(c => c.id == 2);
        Assert.True(checkin.btnEnable);
        Assert.False(Active<TitleTaskCell>().Single(c => c.id == 3).btnEnable);
        checkin.bonus_btn.SendMessage("OnClick");
        Until(() => Player.gold == 200);
        // After the claim, the cell names the next level and shows the progress towards it. The
        // status name later shows the level actually held, title2_1.
        Assert.Equal("[F0FB31]title2_2[-]", checkin.title_txt.text);
        Assert.Equal("1/7", checkin.process_txt.text);

        Click("spr_tab_array/status");
        Click("status/title_btn");
        TitleCell cell = Active<TitleCell>().Single(c => c.titleIndex == 2);
        cell.bg_spr.SendMessage("OnClick");
        Until(() => Text("status/name_txt") == "[[F0FB31]title2_1[-]]Player1");
        Assert.Equal(2, Player.title);
        // Only the chosen title's cell is lit, and the others go dark.
        Assert.Equal("title_bg", cell.bg_spr.spriteName);
        Assert.Equal("title_bg_dark", Active<TitleCell>().Single(c => c.titleIndex == 0).bg_spr.spriteName);
    }

    [Fact]
    public void TitlesAreGivenOnlyWhenTheirConditionIsMetAndShownOnlyWhenHeld()
    {
        using (var server = ServerProcess.Start(RulesPort, "--player", "{\"needRename\":false,\"totalCheckIn\":30}"))
        using (var device = new Device(server.Url, "device"))
        {
            Assert.Equal("title-not-exist", device.Ask(SocketCmd.GET_TITLE, new { id = 9 }));
            Assert.Equal("title-not-reach", device.Ask(SocketCmd.GET_TITLE, new { id = 3 }));
            Assert.Equal("title-not-reach", device.Ask(SocketCmd.GET_TITLE, new { id = 1 }));
            Assert.Equal("title-not-own", device.Ask(SocketCmd.CHANGE_TITLE, new { title = 2 }));
            // Thirty check-ins reach every level of title 2, so three claims pass and a fourth is
            // refused as title-max. Changing to it was refused until it was held.
            for (int level = 1; level <= 3; level++)
                Assert.Null(device.Ask(SocketCmd.GET_TITLE, new { id = 2 }));
            Assert.Equal("title-max", device.Ask(SocketCmd.GET_TITLE, new { id = 2 }));
            Assert.Null(device.Ask(SocketCmd.CHANGE_TITLE, new { title = 2 }));
            Assert.Null(device.Ask(SocketCmd.CHANGE_TITLE, new { title = 0 }));
        }
    }

    [Fact]
    public void TheArenaTiersPageThroughTheirIncomeAndChestsWhoseDropsShowWhilePressed()
    {
        Lobby(Port, "{\"score\":350}");
        Click("LobbyPage/flag");
        Click("status/arenaBtn");
        // A score of 350 falls in tier 2, whose range starts at 300. The fill is compared to three
        // decimal places.
        Assert.Equal("arena-level arena-name-2  (score)300+", Text("arenaNode/arenaLevelCell/arena_txt"));
        Assert.Equal(0.1f, Shown("arenaNode/arenaLevelCell/score_bar").GetComponent<UISprite>().fillAmount, 3);
        Click("arenaNode/btn_prev_arena");
        Assert.Equal("arena-level arena-name-1  (score)0-299", Text("arenaNode/arenaLevelCell/arena_txt"));
        // Tier 1 comes first, so it has no previous button.
        Assert.Null(Shown("arenaNode/btn_prev_arena"));
        GameObject chest = Shown("arenaNode/arenaLevelCell/chests/chest1");
        // The drop detail is shown only while the chest is pressed.
        chest.SendMessage("OnPress", true);
        Assert.StartsWith("drop-certainly", Text("arenaNode/chestDetail/detail_txt"));
        chest.SendMessage("OnPress", false);
        Assert.Null(Shown("arenaNode/chestDetail"));

        // The list of tiers: the player's is lit; another's income and chests on a click.
        Click("status/arena_list_btn");
        Assert.Equal("ArenaLevelWin", Top);
        ArenaPageCell[] cells = Active<ArenaPageCell>().ToArray();
        Assert.Equal(7, cells.Length);
        // The player's tier, 2, is the one with the orange background.
        Assert.Equal("btn_1_orange", cells.Single(c => c.name_txt.text == "2").bg_spr.spriteName);
        cells.Single(c => c.name_txt.text == "5").SendMessage("OnClick");
        Assert.Equal("arena-level arena-name-5  (score)2300+", Text("ArenaLevelWin/arenaLevelCell/arena_txt"));
        Assert.Equal("income-init:800  income-max:12000  population:120", Text("ArenaLevelWin/arenaLevelCell/info_txt"));
        Shown("ArenaLevelWin/arenaLevelCell/chests/chest4").SendMessage("OnPress", true);
        Assert.NotNull(Shown("ArenaLevelWin/chestDetail"));
    }

    // The leaderboard's rows, top first (spare rows stay far to the side), once they are these.
    static void ShowsRows(params string[] rows)
    {
        // Tries up to 300 times, each a 10 ms sleep and a 0.03 s frame, so it gives up after at
        // least three seconds. The final assertion then reports the rows actually shown.
        for (int i = 0; i < 300 && !Rows().SequenceEqual(rows); i++)
        {
            System.Threading.Thread.Sleep(10);
            EngineLoop.Frame(0.03f);
        }
        Assert.Equal(rows, Rows());
    }

    static string[] Rows()
    {
        // Rows at x 5000 or more are spare ones parked aside. Higher y means higher on the board,
        // so descending y puts the top first, and each row reads as name, a space, then the score
        // text.
        return Active<LeaderboardResult>().Where(r => r.transform.localPosition.x < 5000).OrderByDescending(r => r.transform.localPosition.y)
            .Select(r => r.playerName.text + " " + r.score.text).ToArray();
    }

    [Fact]
    public void EachLeaderboardTabShowsItsRanking()
    {
        Lobby(Port, "{\"exp\":100,\"crystal\":500}", "--ai-wait", "0", "--battle-limit", "1");
        using (var a = new Device(Url, "device-a"))
        using (var b = new Device(Url, "device-b"))
        {
            // Player2 wins a battle (30 score); Player3 founds a clan, and Player2 another once the
            // clan list has fetched the clans' ranking: the guild tab fetches its own.
            Assert.Null(a.Ask(SocketCmd.ENLIST, new { mode = 1 }));
            // Waits for Player2's battle to end so that its score exists before any board is
            // fetched.
            a.Wait(SocketCmd.ON_ROOM_RESULT, m => true);
            Assert.Null(b.Ask(SocketCmd.GUILD_CREATE, new { name = "Knights" }));
            Click("LobbyPage/clan_btn");
            Until(() => Shown("clan_cell/lbl_name")?.GetComponent<UILabel>().text == "Knights");
            Click("ClanListPage/btn_close");
            Assert.Null(a.Ask(SocketCmd.GUILD_CREATE, new { name = "Otters" }));

            Click("LobbyPage/leaderboard_btn");
            ShowsRows("Player2 30", "Player1 0", "Player3 0");
            Click("spr_tab_array/local");
            // Waits for localRankingList before checking, because the local rows come from it.
            Until(() => ServerData.instance.localRankingList.Count == 3);
            ShowsRows("Player2 30", "Player1 0", "Player3 0");
            Click("spr_tab_array/kings");
            ShowsRows();
            Click("spr_tab_array/guild");
            // Otters, founded by Player2, ranks first with 30, and Knights follows with 0.
            ShowsRows("Otters 30", "Knights 0");
            Click("spr_tab_array/hr");
            ShowsRows("Player1 hr-display 0", "Player2 hr-display 0", "Player3 hr-display 0");
            Assert.Equal("troop_1001", Active<LeaderboardResult>().First().troopIcon.GetComponentsInChildren<UISprite>().First().spriteName);
            Click("spr_tab_array/charm");
            ShowsRows("Player1 0", "Player2 0", "Player3 0");
        }
    }

    [Fact]
    public void TheSeasonEndsWithABonusByRankClaimedOnceAndLastSeasonsTopShown()
    {
        // The season lasts 8 seconds, within the 15 s that Until allows, so the lobby sees it end
        // and claims first place's bonus.
        Lobby(Port, "{\"score\":10}", "--season-seconds", "8");
        using (var other = new Device(Url, "other-device"))
        {
            // First of the season: the lobby claims the title won, 500 crystals and 5000 gold.
            Until(() => Player.gold == 5000);
            Assert.Equal(500, Player.crystal);
            // The season win also counts towards title 1's condition.
            Assert.Equal(1L, Convert.ToInt64(Player.titleList[1]["cond"]));
            Click("LobbyPage/leaderboard_btn");
            Click("LeaderboardPage/btn_season");
            Assert.Equal("SeasonBonusWin", Top);
            Assert.Equal("Player1", Text("top_items/top1/playerName"));
            Assert.Equal("Player2", Text("top_items/top2/playerName"));
            Assert.Equal(2, ServerData.instance.lastSeasonTop.Count);
            // Only two players took part, so there is no third top slot.
            Assert.Null(Shown("top_items/top3"));
            Assert.Equal(new[] { "title[title1](c)500(g)5000", "(c)300(g)3000", "(c)100(g)1000", "(g)500" },
                Active<SeasonBonusCell>().OrderByDescending(c => c.transform.localPosition.y).Select(c => c.bonus_txt.text));

            // The second's bonus, once.
            other.Wait(SocketCmd.ON_SEASON_OVER, m => true);
            Assert.Null(other.Ask(SocketCmd.SEASON_BONUS, null));
            // A second claim is refused, so the bonus is given once.
            Assert.Equal("season-bonus-none", other.Ask(SocketCmd.SEASON_BONUS, null));
        }
    }

    [Fact]
    public void ALiveBattleOfTwoOthersIsWatchedAndItsPlayerFollowed()
    {
        // A score of 2400 sits in tier 5, whose range, as the arena test shows, starts at 2300.
        Lobby(Port, "{\"score\":2400}", "--battle-limit", "60");
        using (var a = new Device(Url, "device-a"))
        using (var b = new Device(Url, "device-b"))
        {
            Assert.Null(a.Ask(SocketCmd.ENLIST, new { mode = 1 }));
            Assert.Null(b.Ask(SocketCmd.ENLIST, new { mode = 1 }));
            // Each enlisted device starts a live battle, and Until waits until the lobby holds
            // both.
            Until(() => ServerData.instance.lives != null && ServerData.instance.lives.Count == 2);
            Click("LobbyPage/live_btn");
            Assert.Equal("LiveWin", Top);
            Assert.Null(Shown("spr_tab_array/arena4"));
            // Names are sorted, since the order of the cells is not what is checked.
            Assert.Equal(new[] { "Player2", "Player3" }, Active<InterfaceBinder>().Select(c => c.labels[0].text).OrderBy(n => n));

            Click("arena5/scrollview/cell");
            Until(() => MyPage.root.currentPage.name == "IngamePage" && Shown("liveBoard/lbl_target_name") != null);
            Assert.True(DFE.instance.liveMode);
            string watched = Text("liveBoard/lbl_target_name");
            Assert.Equal("follow", Text("liveBoard/btn_follow/label"));
            Click("liveBoard/btn_follow");
            // The label changes only after the server accepts the follow.
            Until(() => Text("liveBoard/btn_follow/label") == "follow-cancel");
            Assert.Equal(1, Player.followNum);
            Assert.Equal(watched, Player.follows.Values.Single().name);
        }
    }

    [Fact]
    public void FollowingAndWatchingRefuseWhatTheRulesForbid()
    {
        using (var server = ServerProcess.Start(RulesPort, "--player", "{\"needRename\":false}"))
        using (var a = new Device(server.Url, "device-a"))
        using (var b = new Device(server.Url, "device-b"))
        {
            // Following oneself is refused with player-not-exist.
            Assert.Equal("player-not-exist", a.Ask(SocketCmd.FAN_FOLLOW, new { id = a.id }));
            Assert.Null(a.Ask(SocketCmd.FAN_FOLLOW, new { id = b.id }));
            // b learns of its new fan through an update push, and Wait skips pushes that carry no
            // fanNum.
            Assert.Equal(1, (int)b.Wait(SocketCmd.ON_UPDATE_DATA, m => m["playerData"]?["fanNum"] != null)["playerData"]["fanNum"]);
            Assert.Equal("already-follow", a.Ask(SocketCmd.FAN_FOLLOW, new { id = b.id }));
            Assert.Null(a.Ask(SocketCmd.FAN_UNFOLLOW, new { id = b.id }));
            Assert.Equal(0, (int)b.Wait(SocketCmd.ON_UPDATE_DATA, m => m["playerData"]?["fanNum"] != null)["playerData"]["fanNum"]);
            Assert.Equal("not-follow", a.Ask(SocketCmd.FAN_UNFOLLOW, new { id = b.id }));
            Assert.Equal("live-not-exist", a.Ask(SocketCmd.WATCH, new { room = "123456", id = b.id }));
        }
    }

    [Fact]
    public void APastBattleIsListedSharedToTheClanAndPlayedBackToItsEnd()
    {
        Lobby(Port, "{\"win\":3,\"exp\":100,\"crystal\":500}", "--ai-wait", "0", "--battle-limit", "3");
        // Sharing needs a clan, as not-in-clan below shows, so the player founds one and waits for
        // its guild id.
        WebSocketClient.instance.GuildCreate("Knights", ok => ok);
        Until(() => Player.guildId > 0);
        Click("LobbyPage/free_btn");
        Click("moduleBattle/btn1v1");
        // Frames of 0.1 s reach the end in fewer steps. Either outcome is accepted, since only the
        // record matters here.
        Until(() => Shown("IngamePage/gameWinResult") != null || Shown("lose/gameLoseResult") != null, 0.1f);
        Click(Shown("IngamePage/gameWinResult") != null ? "IngamePage/gameWinResult" : "lose/gameLoseResult");
        Until(() => MyPage.root.currentPage.name == "ResultPage");
        Click("ResultPage/btn_continue");
        Until(() => MyPage.root.currentPage.name == "LobbyPage");

        Click("LobbyPage/flag");
        Click("spr_tab_array/record");
        Until(() => Shown("record_scrollview/recordCell1v1") != null);
        // The single record shows the player against the AI.
        Assert.Equal(new[] { "Player1", "ai-name" }, Active<RecordItem>().Single().lbl_names.Select(l => l.text));
        Click("recordCell1v1/btn_share");
        Until(() => Alerted() == "record-has-shared");
        Assert.Null(Shown("recordCell1v1/btn_share"));
        Click("Alert/btn_ok");
        Click("record_scrollview/recordCell1v1");
        Until(() => MyPage.root.currentPage.name == "IngamePage" && GamePlayback.IsPlayback());
        Until(() => Shown("IngamePage/gameWinResult") != null || Shown("lose/gameLoseResult") != null, 0.1f);
        Click(Shown("IngamePage/gameWinResult") != null ? "IngamePage/gameWinResult" : "lose/gameLoseResult");
        // Playback returns straight to the lobby, not to ResultPage, and playback mode is then
        // off.
        Until(() => MyPage.root.currentPage.name == "LobbyPage");
        Assert.False(GamePlayback.IsPlayback());
    }

    [Fact]
    public void RecordsArePlayedBackOnlyByTheirPlayersAndSharedOnceToAClan()
    {
        using (var server = ServerProcess.Start(RulesPort, "--player", "{\"needRename\":false,\"exp\":100,\"crystal\":500}", "--ai-wait", "0", "--battle-limit", "1"))
        using (var a = new Device(server.Url, "device-a"))
        using (var b = new Device(server.Url, "device-b"))
        {
            Assert.Null(a.Ask(SocketCmd.ENLIST, new { mode = 1 }));
            a.Wait(SocketCmd.ON_ROOM_RESULT, m => true);
            // The records arrive as an update push, keyed by record id.
            Assert.Null(a.Ask(SocketCmd.RECORD, null));
            JToken record = a.Wait(SocketCmd.ON_UPDATE_DATA, m => m["playerData"]?["record"] != null)["playerData"]["record"]["1"];
            Assert.True((bool)record["result"][0]["isWin"]);
            Assert.Equal("not-in-clan", a.Ask(SocketCmd.GUILD_SHARE, new { record = 1 }));
            // A player who was not in the battle cannot play its record back.
            Assert.Equal("record-not-exist", b.Ask(SocketCmd.PLAYBACK, new { id = 1 }));

            Assert.Null(a.Ask(SocketCmd.PLAYBACK, new { id = 1 }));
            string frames = GamePlayback.Decompress((string)a.Wait(SocketCmd.ON_PLAYBACK, m => true)["record"]);
            // The playback comes compressed, and its last frame's t reaches at least 1.0, the
            // value passed as --battle-limit.
            Assert.True((double)JArray.Parse(frames).Last["t"] >= 1.0);

            Assert.Null(a.Ask(SocketCmd.GUILD_CREATE, new { name = "Knights" }));
            Assert.Null(a.Ask(SocketCmd.GUILD_SHARE, new { record = 1 }));
            // A record is shared to a clan only once.
            Assert.Equal("record-already-shared", a.Ask(SocketCmd.GUILD_SHARE, new { record = 1 }));
        }
    }
}
