using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The matches: the quick match between two players or with AI seats, its battle
/// relayed by the room and its result page; private rooms; challenges; embattle level rewards.
/// The other player is a second device on the game socket.
/// </summary>
public class MatchTests : OnlineTest
{
    const int Port = 8221;

    static PlayerData Player { get { return Singleton<PlayerData>.Instance; } }

    // The match button, and another device that enlists too: the two are paired.
    Device QuickMatch()
    {
        Click("LobbyPage/free_btn");
        Until(() => Shown("BattleAndReadyWin/moduleReady") != null);
        var other = new Device(Url, "second-device");
        Assert.Null(other.Ask(SocketCmd.ENLIST, new { mode = 1 }));
        return other;
    }

    [Fact]
    public void AQuickMatchPairsTwoPlayersRelaysTheBattleAndEndsOnTheResultPage()
    {
        Lobby(Port, "{}", "--ai-wait", "60");
        using (Device other = QuickMatch())
        {
            Until(() => MyPage.root.currentPage.name == "IngamePage");
            Assert.Equal(new[] { "Player1", "Player2" }, RoomData.instance.players.Where(p => p.id > 0).Select(p => p.name));
            // Both heroes enter from the room's first frame, on both games.
            PlayerSyncData enemy = DFE.instance.GetPlayerSyncData(other.id);
            Until(() => enemy.boss != null && PlayerSyncData.self.boss != null);
            other.Wait(SocketCmd.ON_ROOM_FRAME, m => m["roomData"]["troops"] != null);

            // This game is the room's master: the enemy hero falls here, and the room decides.
            enemy.boss.die(-1);
            Until(() => Shown("IngamePage/gameWinResult") != null);
            Click("IngamePage/gameWinResult");
            Until(() => MyPage.root.currentPage.name == "ResultPage");
            Assert.NotNull(Shown("ResultPage/node_win"));
            Assert.Equal(new[] { "score", "gold", "exp" }, Scene.AllObjects().Where(g => g.activeInHierarchy && g.name == "spr_icon" && g.transform.parent.name.StartsWith("tempRewardIcon"))
                .Select(g => g.GetComponent<UISprite>().spriteName));
            JObject lost = other.Wait(SocketCmd.ON_UPDATE_DATA, m => m["roomData"]?["gameResult"] != null);
            Assert.False((bool)lost["roomData"]["gameResult"]["isWin"]);

            // The other likes this player; then back to the lobby with the win's gold and chest.
            other.Send(SocketCmd.LIKE, new { id = Player.id });
            Until(() => Text("players/player1/like_txt") == "+1");
            Click("ResultPage/btn_continue");
            Until(() => MyPage.root.currentPage.name == "LobbyPage");
            Assert.Equal(20, Player.gold);
            Assert.Equal(1, Player.win);
            Assert.Equal(new[] { 1, 0, 1, 30 }, new[] { Player.win1v1, Player.lose1v1, Player.maxAllWin, Player.maxScore });
            // The daily win task counts it: one win of one needed, not yet taken.
            Assert.Equal(new[] { 1, 0 }, Player.dailyTask.data["3"]);
            Assert.NotNull(Player.chestList[2]);
        }
    }

    [Fact]
    public void AQuickMatchIsCancelledOrFilledWithAISeatsAfterTheWait()
    {
        Lobby(Port, "{\"win\":3}", "--ai-wait", "1");
        Click("LobbyPage/free_btn");
        Click("moduleBattle/btn2v2");
        Until(() => Shown("moduleReady/flags/flag4")?.GetComponent<UISprite>().enabled == true);
        Click("BattleAndReadyWin/bntExit");
        Assert.Null(Shown("BattleAndReadyWin"));
        for (int i = 0; i < 60; i++)
        {
            System.Threading.Thread.Sleep(25);
            EngineLoop.Frame(0.03f);
        }
        Assert.Equal("LobbyPage", MyPage.root.currentPage.name);

        MyPage.RootPopClear();
        Click("LobbyPage/free_btn");
        Click("moduleBattle/btn2v2");
        Until(() => MyPage.root.currentPage.name == "IngamePage");
        Assert.Equal(new[] { false, true, true, true }, RoomData.instance.players.Select(p => p.ai));
    }

    [Fact]
    public void APrivateRoomIsMadeJoinedByNumberSetUpAndStarted()
    {
        Lobby(Port, "{\"exp\":30}");
        Click("LobbyPage/private_btn");
        Until(() => Shown("BattlePrivate/btn_create_normal") != null);
        Click("BattlePrivate/btn_create_normal");
        Until(() => MyPage.root.currentPage.name == "RoomPage");
        MatchingData room = MatchingData.instance;
        using (var other = new Device(Url, "second-device"))
        {
            Assert.Null(other.Ask(SocketCmd.JOIN_PRIVATE_MATCH, new { room = room.name }));
            Until(() => Text("playerIcon2/label") == "Player2");
            other.Send(SocketCmd.ROOM_CHAT, new { channel = 0, msg = "hello" });
            Until(() => Text("textChat/textList").EndsWith("hello"));
            Assert.Equal("not-room-master", other.Ask(SocketCmd.UPDATE_MATCHING_KICK, new { index = 0 }));

            // A side of two against one is not ready; an AI seat evens it; public, max income.
            Assert.Null(other.Ask(SocketCmd.PRIVATE_CHOOSE_SIDE, new { side = 0 }));
            Until(() => Text("playerIcon3/label") == "Player2" && Text("playerIcon2/label") == "");
            Assert.False(Shown("RoomPage/start_btn").GetComponent<UIButton>().isEnabled);
            Click("RoomPage/ai_btn");
            Until(() => room.players[1].ai);
            Click("RoomPage/ai_btn");
            Until(() => room.isReady && Shown("RoomPage/start_btn").GetComponent<UIButton>().isEnabled);
            Click("RoomPage/public_btn");
            Alert alert = Scene.AllObjects().Select(g => g.GetComponent<Alert>()).Last(a => a != null && a.gameObject.activeInHierarchy);
            alert.btn_ok.SendMessage("OnClick");
            Shown("RoomPage/toggle_max_income").GetComponent<UIToggle>().value = true;
            Until(() => room.pub && room.is_max_income);
            Assert.Null(other.Ask(SocketCmd.PRIVATE_MATCH_LIST, null));
            Assert.NotNull(other.Wait(SocketCmd.ON_UPDATE_DATA, m => m["serverData"]?["privateMatchDic"]?[room.name] != null));

            // Kicking an AI seat unbalances the room again.
            Click("playerIcon4");
            Click("kick_obj/kick_btn");
            Until(() => !room.isReady);
            Click("RoomPage/ai_btn");
            Until(() => room.isReady);

            Click("RoomPage/start_btn");
            Until(() => MyPage.root.currentPage.name == "IngamePage", 0.1f);
            Assert.Equal(4, RoomData.instance.players.Count(p => p.id > 0));
            Assert.Equal((int)DFE.RoomType.Invite_Game, RoomData.instance.type);
            Assert.NotNull(other.Wait(SocketCmd.ON_JOIN_ROOM, m => true));
        }
    }

    [Fact]
    public void ModesAboveThePlayersLevelAndUnknownRoomNumbersAreRefused()
    {
        Lobby(Port);
        Click("LobbyPage/private_btn");
        Assert.Equal("feature-limit-level 5", Alerted());
        Click("LobbyPage/embattle_btn");
        Assert.Equal("feature-limit-level 8", Alerted());
        LobbyPage.instance.JoinPrivateGame("000000");
        Until(() => Alerted() == "room-not-exist");
        using (var other = new Device(Url, "second-device"))
            Assert.Equal("feature-limit-level", other.Ask(SocketCmd.CREATE_PRIVATE_MATCH, new { mode = 0 }));
    }

    [Fact]
    public void AChallengeCostsItsGoldAndFightsTheAIHero()
    {
        Lobby(Port, "{\"gold\":500}");
        Click("LobbyPage/challenge_btn");
        Click("BattleChallenge/scrollview/challenge2");
        Click("PurchaseWin/btn_ok");
        Until(() => MyPage.root.currentPage.name == "IngamePage");
        Assert.Equal(400, Player.gold);
        Assert.Equal((int)DFE.RoomType.Challenge_Game, RoomData.instance.type);
        Assert.True(RoomData.instance.players[1].ai);
        using (var other = new Device(Url, "second-device"))
            Assert.Equal("challenge-not-exist", other.Ask(SocketCmd.CHALLENGE, new { challenge = 9 }));
    }

    [Fact]
    public void AnEmbattleLevelsRewardIsClaimedOnlineOnce()
    {
        Lobby(Port, "{\"exp\":30}");
        Click("LobbyPage/embattle_btn");
        Assert.Equal("EmbattleStageWin", Top);
        bool done = false;
        WebSocketClient.instance.LevelFinish(101, s => done = s);
        Until(() => done);
        Assert.Equal(100, Player.gold);
        Assert.True(Player.IsLevelFinished(101) && Player.IsLevelRewarded(101));
        done = false;
        WebSocketClient.instance.LevelFinish(101, s => done = s);
        Until(() => done);
        Assert.Equal(100, Player.gold);
    }

    // The battle's button of the troop (IngamePage's tempBtn and its clones).
    static Transform TroopButton(int troop)
    {
        return Scene.AllObjects().Select(g => g.GetComponent<IngameTroopBtn>()).First(b => b != null && b.gameObject.activeInHierarchy && b.ID == troop).transform;
    }

    [Fact]
    public void TroopSkillsAreRelayedToBothGamesAndASkillCoolingDownGetsItsTime()
    {
        Lobby(Port, "{\"troopSelected\":[0,1,2,3,4,38]}", "--ai-wait", "60");
        using (Device other = QuickMatch())
        {
            Until(() => MyPage.root.currentPage.name == "IngamePage" && TroopButton(38).Find("btn_skill").gameObject.activeSelf);
            Assert.False(TroopButton(0).Find("btn_skill").gameObject.activeSelf);

            // Thunder's timed skill turns active once the room relays it, to the other game too.
            TroopButton(2).Find("btn_skill").SendMessage("OnClick");
            Until(() => TroopButton(2).Find("progress").gameObject.activeSelf);
            other.Wait(SocketCmd.ON_ROOM_FRAME, m => (int?)m["roomData"]["tsTrigger"]?["id"] == Player.id && (int)m["roomData"]["tsTrigger"]["tid"] == 2);

            // Troop 38's switch shows its second sprite; the other's switch is on in this game.
            TroopButton(38).Find("btn_skill").SendMessage("OnClick");
            Until(() => TroopButton(38).Find("troop_spr").GetComponent<UISprite>().spriteName == "troop_38_1");
            other.Send(SocketCmd.TROOP_SKILL_SWITCH, new { troop = 38, active = true });
            Until(() => DFE.instance.GetPlayerSyncData(other.id).tsSwitch.IsActive(38));

            // Switched again within its switch_cd, it stays on and gets the time it can be used again.
            other.Send(SocketCmd.TROOP_SKILL_SWITCH, new { troop = 38, active = false });
            var frame = (JObject)other.Wait(SocketCmd.ON_ROOM_FRAME, m => m["roomData"]["tsAdjust"] != null)["roomData"];
            Assert.InRange((int)frame["tsAdjust"]["enable"] - (int)frame["gameTime"], 1, 8000);
            Assert.Null(frame["tsChange"]);
            Assert.True(DFE.instance.GetPlayerSyncData(other.id).tsSwitch.IsActive(38));
        }
    }

    [Fact]
    public void APlayerWhoLosesItsConnectionOrQuitsRejoinsTheBattleWhileItIsOnElseComesBackToTheLobby()
    {
        Lobby(Port, "{}", "--ai-wait", "60");
        using (Device other = QuickMatch())
        {
            Until(() => MyPage.root.currentPage.name == "IngamePage");
            string name = RoomData.instance.name;

            // The connection is lost as on a network loss (the other becomes the room's master):
            // the game logs in again, login gives playingRoom, and JOIN_ROOM clears it.
            Program.Drop();
            other.Wait(SocketCmd.ON_ROOM_FRAME, m => (int?)m["roomData"]["master"] == other.id);
            Until(() => WebSocketClient.instance.IsConnected && Player.playingRoom == null);
            Assert.Equal("IngamePage", MyPage.root.currentPage.name);
            // The catch-up's troops that the game holds already are not made again.
            Frames(5, 0.03f);
            var troops = DFE.instance.teamA.Concat(DFE.instance.teamB).Select(t => t.netId).ToList();
            Assert.Equal(troops.Distinct().Count(), troops.Count);

            // The game quits and starts again on this device: the battle is still on.
            EngineLoop.Quit();
            NewRun();
            Program.BuildScene(Url);
            Until(() => Shown("loggedView/btn_start_game") != null);
            Click("loggedView/btn_start_game");
            Until(() => MyPage.root.currentPage.name == "IngamePage");
            Assert.Equal(name, RoomData.instance.name);
            Until(() => DFE.instance.GetPlayerSyncData(other.id)?.boss != null);

            // The other game, the room's master since this one left, ends the battle here too.
            other.Send(SocketCmd.ROOM_SYNC, new { dead = new int[0], hp = new JObject { [Player.id.ToString()] = 0 } });
            Until(() => Shown("lose/gameLoseResult") != null);
            Assert.True(string.IsNullOrEmpty(Player.playingRoom));
            Assert.Equal("room-not-exist", other.Ask(SocketCmd.JOIN_ROOM, new { room = name }));

            // Lost after the battle's end, the game comes back to the lobby, free for a new match.
            Program.Drop();
            Until(() => WebSocketClient.instance.IsConnected && MyPage.root.currentPage.name == "LobbyPage");
            Click("LobbyPage/free_btn");
            Until(() => Shown("BattleAndReadyWin/moduleReady") != null);

            // Lost in the next battle, which the other ends before the game is back (it runs no
            // frame meanwhile, while the server hands the master's role on): back to the lobby.
            other.Send(SocketCmd.ROOM_LEAVE, null);
            Assert.Null(other.Ask(SocketCmd.ENLIST, new { mode = 1 }));
            Until(() => DFE.instance.gameRunning);
            Program.Drop();
            System.Threading.Thread.Sleep(500);
            other.Send(SocketCmd.ROOM_SYNC, new { dead = new int[0], hp = new JObject { [Player.id.ToString()] = 0 } });
            Until(() => WebSocketClient.instance.IsConnected && MyPage.root.currentPage.name == "LobbyPage");
        }
    }

    [Fact]
    public void APlayerKickedInABattleByAnotherLoginLeavesItForTheTitle()
    {
        Lobby(Port, "{}", "--ai-wait", "1");
        Click("LobbyPage/free_btn");
        Until(() => MyPage.root.currentPage.name == "IngamePage" && DFE.instance.gameRunning);
        using (new Device(Url, AccountData.UDID))
        {
            Until(() => Alerted() == "kick-by-login");
            Assert.Equal("StartPage", MyPage.root.currentPage.name);
            Assert.False(DFE.instance.gameRunning);
        }
    }

    [Fact]
    public void AStakedPrivateRoomTakesEachStakePaysTheWinnersAndRefusesOneWhoCannotPay()
    {
        Lobby(Port, "{\"exp\":30,\"crystal\":10}", "--private-bet", "1");
        Click("LobbyPage/private_btn");
        Until(() => Shown("BattlePrivate/btn_create_normal") != null);
        Click("BattlePrivate/btn_create_normal");
        Until(() => MyPage.root.currentPage.name == "RoomPage");
        MatchingData room = MatchingData.instance;
        Assert.Equal(1, room.bet);
        using (var other = new Device(Url, "second-device"))
        {
            Assert.Null(other.Ask(SocketCmd.JOIN_PRIVATE_MATCH, new { room = room.name }));
            Assert.Null(other.Ask(SocketCmd.UPDATE_MATCHING_READY, new { ready = true }));
            Until(() => room.isReady && Shown("RoomPage/start_btn").GetComponent<UIButton>().isEnabled);
            Click("RoomPage/start_btn");
            Until(() => MyPage.root.currentPage.name == "IngamePage", 0.1f);
            Until(() => Player.crystal == 0);

            // This game is the master: the other's hero falls, and this side takes both stakes.
            PlayerSyncData enemy = DFE.instance.GetPlayerSyncData(other.id);
            Until(() => enemy.boss != null);
            enemy.boss.die(-1);
            Until(() => Player.crystal == 20);
            Assert.Null(other.Ask(SocketCmd.ROOM_LEAVE, null));
            Assert.Equal("bet-not-enough", other.Ask(SocketCmd.CREATE_PRIVATE_MATCH, new { mode = 0 }));
        }
    }
}
