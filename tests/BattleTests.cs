using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CodeStage.AntiCheat.Detectors;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle engine and offline play through the scene that Player builds: a single game
/// against the AI, the tutorial battles, the in-game settings popup, the speed-hack detector, an
/// embattle level and a replayed record; then the rules they rest on. Long battles run frames of a
/// large dt in a bounded loop.
/// </summary>
public class BattleTests : SceneTest, IDisposable
{
    const int Port = 8209;
    // Nothing listens here in the offline tests: the title falls back to offline play.
    const string Launcher = "http://127.0.0.1:8209/";
    ServerProcess server;

    public BattleTests()
    {
        ResetStatics();
    }

    public void Dispose()
    {
        if (server != null)
            server.Dispose();
        ResetStatics();
    }

    // What outlives a scene: the cheat flag, the tables Grid read.
    static void ResetStatics()
    {
        typeof(SpeedHackDectecting).GetField("_isCheat", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(Singleton<ConfigManager>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Grid.OnConfigUpdated("gameconfig");
        HeroSkillController.ReleaseSkillData();
    }

    static DFE Dfe { get { return DFE.instance; } }
    static PlayerSyncData Me { get { return Dfe.GetPlayerSyncData(0); } }
    static PlayerSyncData Ai { get { return Dfe.GetPlayerSyncData(int.MaxValue); } }

    // The battle in frames of dt until done, at most `seconds` of game time.
    static void Play(Func<bool> done, float seconds, float dt = 0.2f)
    {
        for (float t = 0f; !done(); t += dt)
        {
            Assert.True(t < seconds, "not done in " + seconds + " s");
            EngineLoop.Frame(dt);
        }
    }

    // The nth (from 1) active object at a path ending so.
    static GameObject Shown(string path, int nth = 1)
    {
        return Scene.AllObjects().Where(go => go.activeInHierarchy && ("/" + PathOf(go)).EndsWith("/" + path)).Skip(nth - 1).FirstOrDefault();
    }

    static void Click(string path, int nth = 1)
    {
        GameObject go = Shown(path, nth);
        Assert.True(go != null, path);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        EngineLoop.Frame(0.03f);
    }

    new static string Text(string path)
    {
        return Shown(path).GetComponent<UILabel>().text;
    }

    static string Current
    {
        get { return MyPage.root.currentPopup != null ? MyPage.root.currentPopup.name : MyPage.root.currentPage.name; }
    }

    // What the hero health bars show: the left side's, then the right side's.
    static string[] HeroHp()
    {
        return new[] { Text("hero_health_bars/hp1/lbl_hp"), Text("hero_health_bars/hp2/lbl_hp") };
    }

    static int[] TroopButtons()
    {
        return Scene.AllObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<IngameTroopBtn>()).Where(b => b != null).Select(b => b.ID).ToArray();
    }

    static GameObject Result()
    {
        return Shown("gameWinResult") ?? Shown("gameLoseResult");
    }

    // The title offline: no launcher answers and cancel leaves offline play. Frames run ahead of the
    // wall clock, which the armed speed-hack detector is told to bear unless a test wants it.
    static void Offline(bool tutorialsDone = true, bool bearSpeed = true)
    {
        Program.BuildScene(Launcher);
        if (bearSpeed)
            SpeedHackDetector.Instance.tolerance = float.MaxValue;
        Until(() => Shown("Alert/btn_cancel") != null);
        Click("Alert/btn_cancel");
        for (ITutorial t; tutorialsDone && (t = TutorialManager.Instance.GetUnfinishedTutorial(TutorialManager.CONDITION_BATTLE)) != null; )
            TutorialManager.Instance.ForceRecordTutorialFinish(t.GetTutorialID());
    }

    static void SingleGame(int difficulty)
    {
        Offline();
        Click("btn_single_game");
        Click("btn_mode" + difficulty);
    }

    static Troop Unit(PlayerSyncData side, int troopId)
    {
        return Dfe.CreateUnit(side, 100 + Dfe.teamA.Count + Dfe.teamB.Count, troopId);
    }

    static void Kill(Troop troop)
    {
        troop.hurt(1e6f, false, DodgeState.Hit, 0f, Troop.DamageType.Normal, true);
    }

    [Fact]
    public void ASingleGameAgainstTheAIIsFoughtToAHeroFallAndLeavesToTheTitle()
    {
        SingleGame(4);
        Assert.Equal("IngamePage", Current);
        Assert.Equal(new[] { "4000/4000", "4000/4000" }, HeroHp());
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, TroopButtons());
        Assert.Equal(1100f, Ai.income);

        // The first round (at 6 s) pays the income; both sides spend it on troops, each adding its own.
        Play(() => Dfe.teamA.Count > 1 && Dfe.teamB.Count > 1, 8f);
        Assert.True(Me.income > 600f && Ai.income > 1100f);

        // The third troop button sends Thunders (id 2) from then on.
        Click("tempBtn(Clone)", 2);
        Assert.Equal(2, Me.selectedId);
        Play(() => Dfe.teamA.Exists(t => t.troopId == 2), 40f);

        // With an enemy near the hero, the hero's skill (1001) slows what its ring reaches.
        Play(() => Dfe.teamB.Exists(t => !t.isBoss && t.isAlive && t._x < Me.boss._x + 4f), 300f);
        Click("btn_skill");
        Assert.Equal(SkillBtn.State.COOLDOWN, IngamePage.Instance.btn_skill.state);
        Play(() => Dfe.teamB.Exists(t => t.anim.TimeScale < 1f), 3f, 0.05f);

        // A hero falls: its bar shows 0, and the result button leaves for the title (no result page offline).
        Play(() => Result() != null, 1200f);
        Assert.Contains(HeroHp(), hp => hp.StartsWith("0/"));
        Click(Result().name);
        Assert.Equal("StartPage", Current);
        Assert.False(Dfe.gameRunning || SingleGameManager.instance.enabled);
        Assert.Empty(Dfe.teamA.Concat(Dfe.teamB));
    }

    [Fact]
    public void ANewPlayersOfflineClicksPlayTheTwoTutorialBattlesBeforeTheDifficulties()
    {
        Offline(tutorialsDone: false);

        // The first: room -10 against a boss at 40% hp, with two troops and no quit.
        Click("btn_single_game");
        Assert.Equal(DFE.RoomType.Tutorial_1, Dfe.roomType);
        Assert.Equal(new[] { "4000/4000", "1600/1600" }, HeroHp());
        Assert.Equal(new[] { 0, 3 }, TroopButtons());
        Assert.Null(Shown("config_btn"));
        // The AI answers Militia with Wolves once its income passes 500; it answers Wolves only
        // with dearer troops, so a player who keeps sending them wins in a few minutes.
        Click("tempBtn(Clone)");
        Assert.Equal(3, Me.selectedId);
        Play(() => Result() != null, 600f);
        Assert.Equal("gameWinResult", Result().name);
        Click(Result().name);
        Assert.Equal("StartPage", Current);

        // The second: room -11 against hero 1002, with three troops; played to its end, even lost,
        // it is done.
        Click("btn_single_game");
        Assert.Equal(DFE.RoomType.Tutorial_2, Dfe.roomType);
        Assert.Equal(new[] { "4000/4000", "1440/1440" }, HeroHp());
        Assert.Equal(new[] { 0, 1, 3 }, TroopButtons());
        Kill(Me.boss);
        Play(() => Shown("gameLoseResult") != null, 5f);
        Click("gameLoseResult");

        Click("btn_single_game");
        Assert.Equal("BattleSingle", Current);
    }

    [Fact]
    public void TheInGameSettingsPopupQuitsTheBattle()
    {
        SingleGame(1);
        Click("config_btn");
        Click("configPanelObj/game_quit_btn");
        Assert.Equal("StartPage", Current);
        Assert.False(Dfe.gameRunning || SingleGameManager.instance.enabled);
        Assert.Empty(Dfe.teamA.Concat(Dfe.teamB));
    }

    // Six seconds of game time in about one and a half of the wall clock.
    static void RunAhead()
    {
        for (int i = 0; i < 15; i++)
        {
            EngineLoop.Frame(0.4f);
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void TheSpeedHackDetectorIsArmedInSingleGamesWhenTheConfigSaysSo()
    {
        Offline(bearSpeed: false);
        RunAhead();
        Assert.False(SpeedHackDectecting.IsCheat);

        // speed_hack_checker 0: a single game is not watched.
        string config = Singleton<ConfigManager>.Instance.GetConfig("gameconfig");
        Singleton<ConfigManager>.Instance.Update(new Dictionary<string, object> { { "gameconfig", config.Replace("speed_hack_checker,1", "speed_hack_checker,0") } });
        Click("btn_single_game");
        Click("btn_mode1");
        RunAhead();
        Assert.False(SpeedHackDectecting.IsCheat);
        Click("config_btn");
        Click("configPanelObj/game_quit_btn");

        // speed_hack_checker 1: a game clock running ahead of the wall clock is caught, and the
        // alert's buttons both quit.
        Singleton<ConfigManager>.Instance.Update(new Dictionary<string, object> { { "gameconfig", config } });
        Click("btn_single_game");
        Click("btn_mode1");
        RunAhead();
        Assert.True(SpeedHackDectecting.IsCheat);
        Assert.Equal("speed-hack", Text("Alert/info_txt"));
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Click("Alert/btn_ok");
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void AnEmbattleLevelIsPreparedStartedAndFoughtLocally()
    {
        server = ServerProcess.Start(Port, "--player", "{\"exp\":30,\"needRename\":false}");
        Program.BuildScene(server.Url);
        SpeedHackDetector.Instance.tolerance = float.MaxValue;
        Until(() => Shown("btn_login") != null);
        Click("btn_login");
        Click("btn_guest");
        Until(() => WebSocketClient.instance.IsConnected && MyPage.root.currentPage.name == "LobbyPage");

        // Stage 1: three levels, the first open.
        Click("LobbyPage/embattle_btn");
        Click("EmbattleStageWin/1/btn_enter");
        Assert.Equal("(g)100  ", Text("levelCell/lbl_reward"));
        Click("levelCell/btn_enter");
        Assert.Equal(DFE.GameMode.Embattle_Prepare, Dfe.gameMode);
        Assert.Equal(DFE.RoomType.Embattle_Level, Dfe.roomType);
        PlayerSyncData me = PlayerSyncData.self;
        Assert.Equal(new[] { 400, 10 }, new[] { me.money, me.population });
        Assert.Single(Dfe.teamA);
        Assert.Equal(new[] { 0, 0, 0, 0, 1001 }, Dfe.teamB.Select(t => (int)t.troopId).OrderBy(id => id));
        Assert.True(Dfe.teamB.TrueForAll(t => t._x > 0f));

        // With the hero alone the battle does not start.
        Click("start_game_btn");
        Assert.Equal(DFE.GameMode.Embattle_Prepare, Dfe.gameMode);

        // Wolves (120, 2 population) tapped into the range: a fourth is not covered by the 40 left,
        // and a tap outside the range places nothing.
        Click("tempBtn(Clone)", 3);
        Tap(-6f, 0.2f);
        Tap(-6f, 0.8f);
        Tap(-5.5f, 0.5f);
        Tap(-5f, 1.2f);
        Click("tempBtn");
        Tap(-3f, 0.5f);
        Assert.Equal(new[] { 40, 4 }, new[] { me.money, me.population });
        Assert.Equal(new[] { -6f, -6f, -5.5f }, Dfe.teamA.Where(t => !t.isBoss).Select(t => t._x));
        // The rubber takes back the one tapped, and its price.
        Click("remove_troop_spr");
        Tap(-5.45f, 0.55f);
        Assert.Equal(new[] { 160, 6 }, new[] { me.money, me.population });
        Click("tempBtn(Clone)", 3);
        Assert.False(EmbattleHelper.RemoveTroopMode);
        Tap(-5.5f, 0.5f);

        Click("start_game_btn");
        Assert.Equal(DFE.GameMode.Embattle_Mode, Dfe.gameMode);
        Play(() => Result() != null, 300f, 0.1f);
        Assert.True(Dfe.isLeftWin);

        // The win claims the level's reward and opens the next level.
        Click("gameWinResult");
        Until(() => Singleton<PlayerData>.Instance.gold == 100);
        Assert.True(Singleton<PlayerData>.Instance.IsLevelRewarded(101));
    }

    [Fact]
    public void GamePlaybackReplaysTheFramesOfAnEmbattleRecord()
    {
        Offline();
        // Left: hero 1001 and two Elf Archers; right: hero 1001 and two Militia, placed near the left hero.
        var data = new Dictionary<string, object>
        {
            { "embattle", JsonConvert.SerializeObject(new[] { "1001,1,1,1,5,2,-6.0,0.4,-6.0,1.0", "1001,1,1,1,0,2,6.5,0.4,6.5,1.0" }) },
            { "record", JsonConvert.SerializeObject(new object[] { new { t = 1.0, skill = 1 } }) },
            { "player", new[] { new[] { "1", "ann", "cn", "0", "" }, new[] { "2", "bob", "cn", "0", "" } } },
        };
        GamePlayback.BeginPlayback(new Dictionary<string, object> { { "data", JsonConvert.SerializeObject(data) } }, 100);
        Assert.True(GamePlayback.IsPlayback());
        Assert.Equal(1.5f, GamePlayback.instance.durationTime);
        Assert.Equal("IngamePage", Current);
        Assert.Equal(DFE.GameMode.Embattle_Mode, Dfe.gameMode);
        Assert.Equal(3, Dfe.teamA.Count);
        Assert.Equal(3, Dfe.teamB.Count);

        // At 1 s the record's frame casts the left hero's skill: its ring slows the Militia near it.
        Play(() => Dfe.teamB.Exists(t => t.anim.TimeScale < 1f), 4f, 0.05f);

        Kill(Dfe.teamB.Find(t => t.isBoss));
        Play(() => Shown("gameWinResult") != null, 5f);
        Click("gameWinResult");
        Assert.False(GamePlayback.IsPlayback());
    }

    [Fact]
    public void ADamageTakesTheArmourKindAndHeroBonusesArmourAndACriticalHit()
    {
        SingleGame(1);
        Troop rifleman = Unit(Me, 8), militia = Unit(Ai, 0), wall = Unit(Ai, 1), hero = Ai.boss;
        rifleman.attack_factor = 0f;
        rifleman.critical = 0f;
        bool critical;
        Func<Troop, float> damage = target => TroopNormal.GetDamage(rifleman, target, out critical);

        // damage1 (40) hits light armour, damage2 (20) heavy armour, less the target's armour.
        Assert.Equal(40f, damage(militia), 3);
        Assert.Equal(14f, damage(wall), 3);      // 20 * (1 - 0.3)
        Assert.Equal(18f, damage(hero), 3);      // 20 * (1 - 0.1)

        // Bonuses against light armour, heavy armour and heroes add up to one factor; a hero's own
        // protection takes its part away.
        rifleman.attack_lite_factor = 0.5f;
        rifleman.attack_heavy_factor = 0.25f;
        rifleman.attack_to_hero_factor = 0.5f;
        hero.anti_attack_to_hero_factor = 0.25f;
        Assert.Equal(60f, damage(militia), 3);
        Assert.Equal(17.5f, damage(wall), 3);    // 20 * 1.25 * 0.7
        Assert.Equal(27f, damage(hero), 3);      // 20 * (1 + 0.25 + 0.5 - 0.25) * 0.9

        // A sure critical hit multiplies by the critical factor less the target's anti_cri_damage;
        // anti_cri at the chance prevents it.
        rifleman.attack_lite_factor = 0f;
        rifleman.critical = 1f;
        Assert.Equal(70f, TroopNormal.GetDamage(rifleman, militia, out critical), 3);
        Assert.True(critical);
        militia.anti_cri_damage = 0.25f;
        Assert.Equal(60f, damage(militia), 3);
        militia.anti_cri = 1f;
        Assert.Equal(40f, TroopNormal.GetDamage(rifleman, militia, out critical), 3);
        Assert.False(critical);
    }

    [Fact]
    public void AHitTakesTheHurtReductionAndADodgeableOneMissesOnTheTargetsDodge()
    {
        SingleGame(1);
        Troop archer = Unit(Me, 5), militia = Unit(Ai, 0);
        float hp = militia.hp;
        militia.hurt_factor = 0.5f;
        Assert.Equal(10f, militia.hurt(20f, false, DodgeState.Hit, 0f, Troop.DamageType.Normal));
        Assert.Equal(hp - 10f, (float)militia.hp);

        // Dodge 1 beats no anti-dodge: a dodgeable hit misses, a sure one lands, Dodge always misses.
        militia.dodge = 1f;
        Assert.Equal(0f, militia.hurt(20f, false, DodgeState.CanBeDodge, 0f, Troop.DamageType.Normal));
        Assert.Equal(0f, militia.hurt(20f, false, DodgeState.Dodge, 1f, Troop.DamageType.Normal));
        Assert.Equal(hp - 10f, (float)militia.hp);
        Assert.Equal(10f, militia.hurt(20f, false, DodgeState.CanBeDodge, 1f, Troop.DamageType.Normal));

        // A normal strike that the target may dodge (TroopNormal's isDodge) is rolled on arrival.
        Attack.InitAttackNormal(string.Empty, archer, militia, 20f, false, 0f, null, true);
        Attack.InitAttackNormal(string.Empty, archer, militia, 20f, false, 0f, null, false);
        Play(() => militia.hp < hp - 20f, 2f, 0.05f);
        Assert.Equal(hp - 30f, (float)militia.hp);
    }

    [Fact]
    public void ATroopDiesAtNoHpASnakeRevivesOnceAndAHerosFallEndsTheGame()
    {
        SingleGame(1);
        Troop militia = Unit(Ai, 0), snake = Unit(Ai, 12);
        Kill(militia);
        Assert.False(militia.isAlive);
        Play(() => !Dfe.teamB.Contains(militia), 3f, 0.1f);

        // The Snake's skill brings it back once, at full hp.
        Kill(snake);
        Play(() => snake.isAlive, 3f, 0.1f);
        Assert.Equal((float)snake.maxHp, (float)snake.hp);
        Kill(snake);
        Assert.False(snake.isAlive);
        Play(() => !Dfe.teamB.Contains(snake), 3f, 0.1f);

        // Only a hero's fall ends the game: the other side wins.
        Assert.True(Dfe.gameRunning);
        Kill(Ai.boss);
        Play(() => Shown("gameWinResult") != null, 5f);
        Assert.True(Dfe.isWin);
        Assert.Equal(0f, Ai.hp);
    }

    [Fact]
    public void EachRoundPaysTheIncomeAndRefillsThePopulationAndATroopBoughtRaisesTheIncome()
    {
        SingleGame(1);
        Me.selected = Ai.selected = false;
        Assert.Equal(new[] { 0, 80 }, new[] { Me.money, Me.population });
        Play(() => Me.money > 0, 7f);
        Assert.Equal(new[] { 600, 80 }, new[] { Me.money, Me.population });
        Assert.Equal(550, Ai.money);
        Me.population = 10;
        Play(() => Me.money > 600, 32f);
        Assert.Equal(new[] { 1200, 80 }, new[] { Me.money, Me.population });

        // A Thunder costs 90 and one place and adds its income of 9, up to the income limit.
        Me.selected = true;
        Me.selectedId = 2;
        SingleGameManager.instance.TryCreateUnit(Me);
        Assert.Equal(new[] { 1110, 79 }, new[] { Me.money, Me.population });
        Assert.Equal(609f, Me.income);
        Me.income = 7995f;
        SingleGameManager.instance.TryCreateUnit(Me);
        Assert.Equal(8000f, Me.income);
        Me.money = 50;
        SingleGameManager.instance.TryCreateUnit(Me);
        Assert.Equal(new[] { 50, 78 }, new[] { Me.money, Me.population });
    }

    static HashSet<int> Picks(int times)
    {
        var picks = new HashSet<int>();
        for (int i = 0; i < times; i++)
        {
            SingleGameManager.instance.AI(Ai);
            picks.Add(Ai.selectedId);
        }
        return picks;
    }

    [Fact]
    public void TheAICountersTheTroopTheEnemyFieldsMost()
    {
        SingleGame(4);
        // Three Walls (id 1) against one Militia: it answers with 1, 3 or 5.
        Unit(Me, 0);
        for (int i = 0; i < 3; i++) Unit(Me, 1);
        Assert.Subset(new HashSet<int> { 1, 3, 5 }, Picks(30));

        // Militia most: Militia on an income under 500, Wolves (3) from 500.
        for (int i = 0; i < 3; i++) Unit(Me, 0);
        Ai.income = 400f;
        Assert.Equal(new HashSet<int> { 0 }, Picks(5));
        Ai.income = 600f;
        Assert.Equal(new HashSet<int> { 3 }, Picks(5));

        // Over 15000 money: Golems (14) or Dragons (15), whatever the enemy fields.
        Ai.money = 16000;
        Assert.Subset(new HashSet<int> { 14, 15 }, Picks(10));

        // On the easiest difficulty it never counters: one of the first eight troops at random.
        Ai.money = 0;
        Dfe.roomType = DFE.RoomType.Difficult_1;
        Assert.Subset(new HashSet<int> { 0, 1, 2, 3, 4, 5, 6, 7 }, Picks(30));
        Assert.True(Picks(30).Count > 2);
    }
}
