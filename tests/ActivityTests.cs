/*
 * Drives the lobby scene end to end against a server process started for each test, then checks
 * both the windows' text and PlayerData after check-in, tasks, achievements, activities, the black
 * market, sharing and the online tutorials. Most tests call Lobby, which starts the server and
 * logs a guest in. Until advances engine frames on the wall clock while the server answers.
 * Request turns a WebSocketClient call's callback into a bool, and Refused waits for the server to
 * log its refusal. Dispose stops the server and resets the system language, which one test
 * switches to Chinese Simplified.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Activities, check-in, tasks, achievements, free bonus and share, events and the online
/// tutorials, through the scene that Player builds, against the stand-in server.
/// </summary>
public class ActivityTests : SceneTest, IDisposable
{
    // Each test's server on the other port than the test before, which the last server may still hold.
    static int tests;
    /// <summary>
    /// The counter is static, so it is shared by all instances, and xUnit builds a new instance for
    /// each test. The first instance gets 8216 (count 0 is even), the second 8226, the third 8216
    /// again.
    /// </summary>
    readonly int Port = tests++ % 2 == 0 ? 8216 : 8226;
    ServerProcess server;

    /// <summary>
    /// xUnit calls this after each test. The server is null when a test failed before starting one.
    /// </summary>
    public void Dispose()
    {
        if (server != null)
            server.Dispose();
        Application.systemLanguage = SystemLanguage.English;
    }

    /// <summary>
    /// Not cached: each use reads the current singleton.
    /// </summary>
    static PlayerData Me { get { return Singleton<PlayerData>.Instance; } }

    static int TutorialID { get { return TutorialManager.Instance.TutorialID; } }

    // A named guest in the lobby of a server started with these switches.
    void Lobby(params string[] args)
    {
        // The server must be running before AtNamePrompt connects to its Url. The static copy lets
        // the static Until print this server's output when it times out.
        server = last = ServerProcess.Start(Port, args);
        AtNamePrompt(server.Url);
        // Names the new guest at the name prompt and waits until the nickname is stored and the
        // prompt has closed.
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = "hello";
        Click("PurchaseWin/btn_ok");
        Until(() => Me.nickname == "hello" && Shown("PurchaseWin") == null);
    }

    // Frames on the wall clock (the server answers meanwhile) until done, at most 20 s.
    static ServerProcess last;

    /// <summary>
    /// The condition is checked before each frame, so no frame runs if it already holds. Each pass
    /// sleeps 5 ms and then advances 0.05 s of game time.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(5))
        {
            // The failure message carries the server's output, the names of the active objects
            // directly under HUD, and any alert text.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out; " + (last == null ? "" : last.Output) + " shown: " + string.Join(",", Scene.AllObjects().Where(g => g.activeInHierarchy && g.transform.parent != null && g.transform.parent.name == "HUD").Select(g => g.name)) + " " + (Shown("Alert/info_txt") == null ? "" : Text("Alert/info_txt")));
            EngineLoop.Frame(0.05f);
        }
    }

    // A button of the lobby's activity bar, and the window it opens (the activities' after the raffle's fetch).
    static void OpenCell(ActivityCell.TopButtonType type)
    {
        // First throws if no active cell has this type. Inactive cells are filtered out because
        // cells for hidden activities stay in the scene.
        ActivityCell cell = UnityEngine.Object.FindObjectsOfType<ActivityCell>().First(c => c.gameObject.activeInHierarchy && c.GetButtonType() == type);
        cell.icon_btn.SendMessage("OnClick");
        // TopActivity maps to ActivityWin and TopTask to DailyTaskPage. Any other type, TopReward
        // here, maps to FreeBonusWin.
        string window = type == ActivityCell.TopButtonType.TopActivity ? "ActivityWin" : type == ActivityCell.TopButtonType.TopTask ? "DailyTaskPage" : "FreeBonusWin";
        Until(() => Shown(window + "/lbl_title") != null);
    }

    // A request sent as a page sends it; its answer, without the alert a refusal brings.
    static bool Request(Action<Func<bool, bool>> send)
    {
        // null means the server has not answered yet. The callback sets the flag, so Until polls
        // until the answer arrives, and only then is ok.Value read.
        bool? ok = null;
        send(s => { ok = s; return true; });
        Until(() => ok != null);
        return ok.Value;
    }

    void Refused(string cmd, string error)
    {
        // Matches the server's log line "CMD refused: error". If the server never logs it, the
        // test fails through Until's timeout.
        Until(() => server.Output.Contains(cmd + " refused: " + error));
    }

    // The reward popup of a claim, closed.
    static void Rewarded()
    {
        Until(() => Shown("RewardWin/exit_btn") != null);
        Click("RewardWin/exit_btn");
    }

    static long DaysAgo(int days)
    {
        // Unix seconds for now minus the given days. For example, DaysAgo(2) is 172800 seconds
        // before now.
        return DateTimeOffset.UtcNow.AddDays(-days).ToUnixTimeSeconds();
    }

    //--------------------------------------------------------------------------
    // check-in, its tasks, daily tasks, achievements, level tasks

    [Fact]
    public void TheWheelSpinsToThePrizeOnceADay()
    {
        Lobby();
        OpenCell(ActivityCell.TopButtonType.TopReward);
        Assert.Equal("checkin", Text("FreeBonusWin/lbl_title"));
        Click("checkin/btn_reward");
        Until(() => Shown("RewardWin/exit_btn") != null);
        // The wheel stopped on the prize that the server drew, and that is what was given.
        string prize = Grid.GetWheelConfig()[Me.tempInt - 1].prize;
        // The selected sprite sits under the icon named for the same slot number.
        Assert.Equal("icon" + Me.tempInt, Shown("checkin/icon_list").GetComponentsInChildren<UISprite>().First(c => c.name == "spr_selected").transform.parent.name);
        Assert.Equal(prize.Split('|')[1], Text("RewardWin/grid/original_icon/lbl_amount"));
        Assert.Equal(int.Parse(prize.Split('|')[1]), prize.StartsWith("g") ? Me.gold : Me.crystal);
        Assert.Equal(1, Me.totalCheckIn);
        Assert.False(PlayerData.CanCheckIn);
        Assert.False(Shown("checkin/btn_reward").GetComponent<UIButton>().isEnabled);
        // A second check-in on the same day is refused.
        Assert.False(Request(cb => WebSocketClient.instance.CheckIn(0, cb)));
        Refused("CHECK_IN", "checked-in");
    }

    [Fact]
    public void ANewDayOpensTheCheckInAgainAndEmptiesTheDailyTasks()
    {
        // Both the last check-in and the daily tasks' refresh are two days back, and task "1"
        // holds [1,1].
        Lobby("--player", "{\"checkInAt\":" + DaysAgo(2) + ",\"totalCheckIn\":1,\"dailyTask\":{\"refreshAt\":" + DaysAgo(2) + ",\"data\":{\"1\":[1,1]}}}");
        Assert.True(PlayerData.CanCheckIn);
        // Logging in on a later day has already emptied the daily tasks before any request.
        Assert.Empty(Me.dailyTask.data);
        Assert.True(Request(cb => WebSocketClient.instance.CheckIn(0, cb)));
        Assert.Equal(2, Me.totalCheckIn);
        // The new check-in adds task "1" again as [1,0], and the count rises from 1 to 2.
        Assert.Equal(new[] { 1, 0 }, Me.dailyTask.data["1"]);
    }

    [Fact]
    public void ACheckInTaskIsTakenOnceItsCheckInsAreReached()
    {
        // One check-in already reached, so the first check-in task can be claimed.
        Lobby("--player", "{\"totalCheckIn\":1}");
        OpenCell(ActivityCell.TopButtonType.TopActivity);
        Click("tab_checkin_task");
        Assert.Equal("btn-checkin", Text("checkin_task/scrollview/grid/cell/button_txt"));
        Click("checkin_task/scrollview/grid/cell/bonus_btn");
        Rewarded();
        Assert.Equal(500, Me.gold);
        // The task taken leaves the list; the next needs 3 check-ins.
        Until(() => Text("checkin_task/scrollview/grid/cell/button_txt") == "btn-unfinished");
        // Two cells stay active after the claimed task leaves the list.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<CheckinTaskCell>().Count(c => c.gameObject.activeInHierarchy));
        // Task "2" is refused as unfinished, and task "1" because its bonus was already taken.
        Assert.False(Request(cb => WebSocketClient.instance.CheckinTask("2", cb)));
        Refused("CHECKIN_TASK", "task-unfinished");
        Assert.False(Request(cb => WebSocketClient.instance.CheckinTask("1", cb)));
        Refused("CHECKIN_TASK", "bonus-received");
    }

    [Fact]
    public void TheCheckInDailyTaskPaysOnceAndTheMemberTaskWantsAMember()
    {
        Lobby();
        // The check-in completes daily task 1, and its claim then adds 100 gold to whatever the
        // check-in gave.
        Assert.True(Request(cb => WebSocketClient.instance.CheckIn(0, cb)));
        int gold = Me.gold;
        OpenCell(ActivityCell.TopButtonType.TopTask);
        Assert.Equal("daily-task", Text("DailyTaskPage/lbl_title"));
        DailyTaskCell cell = UnityEngine.Object.FindObjectsOfType<DailyTaskCell>().First(c => c.id == 1);
        Assert.True(cell.bonus_btn.isEnabled);
        cell.bonus_btn.SendMessage("OnClick");
        Rewarded();
        Assert.Equal(gold + 100, Me.gold);
        Assert.False(cell.bonus_btn.gameObject.activeSelf);
        Assert.False(Request(cb => WebSocketClient.instance.DailyBonus("1", cb)));
        Refused("DAILY_BONUS", "bonus-received");
        // Task "2" is not done yet, and task "4" is refused for lack of a membership.
        Assert.False(Request(cb => WebSocketClient.instance.DailyBonus("2", cb)));
        Refused("DAILY_BONUS", "task-unfinished");
        Assert.False(Request(cb => WebSocketClient.instance.DailyBonus("4", cb)));
        Refused("DAILY_BONUS", "need-membership");
    }

    [Fact]
    public void AnAchievementTierIsTakenInTurn()
    {
        Lobby();
        OpenCell(ActivityCell.TopButtonType.TopTask);
        Click("tab_achievement");
        // The plain player holds 8 troops: the troop achievement's first tier (8) pays 20 crystal.
        AchievementCell troops = UnityEngine.Object.FindObjectsOfType<AchievementCell>().First(c => c.id == 2);
        Assert.True(troops.btnEnable);
        troops.bonus_btn.SendMessage("OnClick");
        Rewarded();
        Assert.Equal(20, Me.crystal);
        // The claimed tier is stored under the key "achievement id_tier index", so id 2, first
        // tier, is "2_0".
        Assert.True(Me.achievement.ContainsKey("2_0"));
        // Progress now shows the next tier's target of 12 against the 8 troops held.
        Until(() => troops.process_txt.text == "8/12");
        // Tier 8 of achievement 2 was just taken, and tier 5 of achievement 3 is not reached.
        Assert.False(Request(cb => WebSocketClient.instance.AchieveBonus("2", "8", cb)));
        Refused("ACHIEVE_BONUS", "bonus-received");
        Assert.False(Request(cb => WebSocketClient.instance.AchieveBonus("3", "5", cb)));
        Refused("ACHIEVE_BONUS", "task-unfinished");
    }

    [Fact]
    public void TheLevelUpTutorialPointsAtTheActivitiesAndIsRecordedWithTheFirstLevelTask()
    {
        // A player after its first win (no pack: it has charged), past the guide (exp 16, level 6).
        Lobby("--player", "{\"win\":1,\"exp\":16,\"charge\":1}");
        // The free bonus window that opens on login has to be closed before the level-up tutorial
        // shows its hand.
        Click("FreeBonusWin/btn_close");
        Until(() => TutorialID == TutorialLevelUpActivity.TUTORIALID);
        Assert.True(TutorialManager.Instance.IsTutorialFinished(TutorialGuide.TUTORIALID));
        Assert.NotNull(Shown("TutorialCanvas/hand"));
        OpenCell(ActivityCell.TopButtonType.TopActivity);
        // Opening the activity window moves the tutorial off its step, but it is only recorded as
        // finished once the window closes.
        Until(() => TutorialID != TutorialLevelUpActivity.TUTORIALID);
        Assert.Equal("user-level-task", Text("ActivityWin/lbl_title"));
        Click("level/scrollview/grid/cell/bonus_btn");
        Rewarded();
        Assert.Equal(20, Me.crystal);
        // Level task "3" of activity 15 is not reached at this level.
        Assert.False(Request(cb => WebSocketClient.instance.Activity(15, "3", 0, cb)));
        Refused("ACTIVITY", "task-unfinished");
        Click("ActivityWin/btn_close");
        Until(() => TutorialManager.Instance.IsTutorialFinished(TutorialLevelUpActivity.TUTORIALID));
    }

    //--------------------------------------------------------------------------
    // the activity window and the events

    [Fact]
    public void TheActivityTabsShowTheRebateCopyTheAlipayCodeAndTheWish()
    {
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        // Activity 19 is given score 0 and a crystal bonus, and the remote config carries the code
        // to copy.
        Lobby("--remote", "ali_code=ALI123", "--player", "{\"activity\":{\"19\":{\"id\":1,\"score\":0,\"task\":0,\"bonus\":[\"c|10\"],\"hero\":-1,\"troop\":-1,\"cond\":0,\"completeAt\":0}}}");
        // The lobby's wish board opens the wishing-well tab.
        Assert.Equal("wish-task-score 30", Text("wishBoard/lbl_task"));
        Click("LobbyPage/wishBoard");
        Assert.Equal("wishing-well", Text("ActivityWin/lbl_title"));
        Assert.Equal("btn-unfinished", Text("wish/lbl_state"));
        Click("tab_charge");
        Assert.Equal("activity-charge-desc 2 15.000001%", Text("charge/lab_desc"));
        // The clipboard is emptied first, so the later assertion proves the button itself wrote
        // the code.
        MobileNative.SetClipboard(string.Empty);
        Click("tab_alipay");
        Click("alipay/btn_play");
        Assert.Equal("ALI123", MobileNative.GetClipboard());
    }

    [Fact]
    public void TheRaffleSellsSharesForCrystalAndTheLastShareDrawsTheWinner()
    {
        Lobby("--player", "{\"crystal\":100}");
        OpenCell(ActivityCell.TopButtonType.TopActivity);
        Click("tab_snatch");
        Assert.Equal("snatch-mobilization", Text("snatch/lbl_status"));
        // One share costs 5 crystal here, so 100 drops to 95.
        Click("snatch/btn_pay");
        Click("DonateWin/confrim_btn");
        Until(() => Me.crystal == 95);
        Until(() => Text("snatch/lbl_status") == "snatch-info 1");
        Assert.Equal(1, Singleton<ServerData>.Instance.snatchInfo.selfPay);
        // The other 9 shares: the player holds all 10, wins the 5 gold bags, and a new round starts.
        Assert.True(Request(cb => WebSocketClient.instance.PaySnatch(1, 9, cb)));
        Until(() => Singleton<ServerData>.Instance.snatchInfo.id == 2);
        // The 2 subtracted are the count held before the draw.
        Assert.Equal(5, Me.GetItemNum((ItemID)41) - 2);
        Assert.Equal(50, Me.crystal);
        // 11 shares in round 2 is more than the round's 10, so the server refuses.
        Assert.False(Request(cb => WebSocketClient.instance.PaySnatch(2, 11, cb)));
        Refused("PAY_SNATCH", "snatch-not-enough");
    }

    [Fact]
    public void TheBlackMarketSellsItsOffersForTheirPriceThroughThePurchaseWindow()
    {
        // 20 crystal pays the 10 crystal offer once and leaves 10.
        Lobby("--black-market", "--player", "{\"crystal\":20}");
        ActivityCell cell = UnityEngine.Object.FindObjectsOfType<ActivityCell>().First(c => c.gameObject.activeInHierarchy && c.GetButtonType() == ActivityCell.TopButtonType.TopBlackMarket);
        Assert.Equal("black-market", cell.name_txt.text);
        cell.icon_btn.SendMessage("OnClick");
        Assert.Equal("(c)10", Text("BlackMarket/grid/item/price_txt"));
        Assert.Equal("item-gold-bag-desc", Text("BlackMarket/grid/item/itemDes_txt"));
        Click("BlackMarket/grid/item");
        Assert.Equal("item-gold-bag", Text("PurchaseWin/title_txt"));
        Click("PurchaseWin/btn_ok");
        // Waits for both the purchase window to close and the item count to reach 4.
        Until(() => Shown("PurchaseWin") == null && Me.GetItemNum((ItemID)41) == 4);
        Assert.Equal(10, Me.crystal);
        // The chest crasher's 100 gold, with none held: the shop's refusal, and nothing is asked.
        Assert.Equal("(g)100", Text("BlackMarket/grid/item(Clone)/price_txt"));
        Click("BlackMarket/grid/item(Clone)");
        Click("PurchaseWin/btn_ok");
        Assert.Equal("not-enough-gold", Text("Alert/info_txt"));
        Assert.Equal(1, Me.GetItemNum((ItemID)12));
        Assert.DoesNotContain("PURCHASE refused", server.Output);
    }

    [Fact]
    public void TheHolidayLoginBonusIsOncePerDayAndTheTopUpMilestoneOnceReached()
    {
        // 6 already charged for activity 8, with no milestone taken yet.
        Lobby("--player", "{\"activity\":{\"8\":{\"charge\":{\"value\":6,\"get\":[]}}}}");
        OpenCell(ActivityCell.TopButtonType.TopActivity);
        Click("btn_thanksgiving");
        Click("icon_nodes/day1");
        Rewarded();
        // Day 1's login bonus gives 200 gold, and its state turns to the red "has-get".
        Assert.Equal(200, Me.gold);
        Assert.Equal("[FF0000]has-get[-]", Text("day1/state"));
        Assert.False(Request(cb => WebSocketClient.instance.Activity(8, "login", 0, cb)));
        Refused("ACTIVITY", "bonus-received");
        Click("ThanksgivingDayWin/chargeItem/get_btn");
        Rewarded();
        Assert.Equal(10, Me.crystal);
        // The 30 milestone is above the 6 charged.
        Assert.False(Request(cb => WebSocketClient.instance.Activity(8, "charge", 30, cb)));
        Refused("ACTIVITY", "task-unfinished");
        Click("ThanksgivingDayWin/btn_exit");
        Click("btn_helloween");
        Assert.Equal("helloween-battle", Text("HelloweenWin/desc_txt"));
        // The Halloween challenge leads to the battle preparation window.
        Click("HelloweenWin/btn_challenge");
        Until(() => Shown("BattleAndReadyWin") != null);
    }

    //--------------------------------------------------------------------------
    // free bonus: the share tab

    [Fact]
    public void TheShareTabsQrCodeDecodesToTheShareAddressAndTheRecruitRewardIsTakenOnce()
    {
        Lobby("--player", "{\"shareRewards\":{\"recruitGold\":200,\"recruitCrystal\":10,\"totalNum\":1}}");
        OpenCell(ActivityCell.TopButtonType.TopReward);
        Click("tab_invite");
        // The link is built from the test's port and the player id, so it changes with both.
        string link = "http://127.0.0.1:" + Port + "/share?id=" + Me.id;
        Assert.Equal(link, Text("invite/lbl_link"));
        Click("invite/btn_copy");
        Assert.Equal(link, MobileNative.GetClipboard());
        Assert.Equal("copy-success", Text("FreeBonusWin/lbl_save_qr_info"));
        Click("invite/btn_copy_image");
        Assert.Equal("save-success", Text("FreeBonusWin/lbl_save_qr_info"));
        // Single also asserts that exactly one photo was saved.
        string png = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "photos")).Single();
        Assert.Equal(link, DecodeQr(File.ReadAllBytes(png)));
        Click("invite/btn_gain_reward");
        Rewarded();
        Assert.Equal(200, Me.gold);
        Assert.Equal(10, Me.crystal);
        Assert.False(Shown("invite/btn_gain_reward").GetComponent<UIButton>().isEnabled);
        Assert.False(Request(cb => WebSocketClient.instance.GainShareReward(cb)));
        Refused("GAIN_SHARE_REWARD", "no-share-reward");
    }

    // The text of the QR code in an RGBA PNG as Texture2D writes it (rows unfiltered), read with a quiet zone around it.
    static string DecodeQr(byte[] png)
    {
        // In a PNG, the 8-byte signature is followed by IHDR's length and type, so width and
        // height are big-endian ints at bytes 16–19 and 20–23.
        int width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
        var idat = new MemoryStream();
        // Each chunk is length (4), type (4), data and CRC (4), so the next one starts 12 bytes
        // past its data. Every IDAT's data is appended to one stream.
        for (int at = 8; at < png.Length; )
        {
            int length = png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            if (System.Text.Encoding.ASCII.GetString(png, at + 4, 4) == "IDAT")
                idat.Write(png, at + 8, length);
            at += length + 12;
        }
        idat.Position = 0;
        var raw = new MemoryStream();
        // IDAT data is a zlib stream with a header, so ZLibStream inflates it, which raw
        // DeflateStream would not.
        using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            z.CopyTo(raw);
        byte[] pixels = raw.ToArray();
        const int pad = 16;
        int w = width + 2 * pad, h = height + 2 * pad;
        // Padding with 16 white pixels on each side gives the reader a blank margin. For example,
        // a 100×100 image becomes 132×132.
        byte[] gray = Enumerable.Repeat((byte)255, w * h).ToArray();
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                gray[(y + pad) * w + x + pad] = pixels[y * (width * 4 + 1) + 1 + x * 4];
        // The gray bytes serve directly as luminance for the whole padded area. HybridBinarizer
        // then thresholds them to black and white for the QR reader.
        var bitmap = new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new ZXing.PlanarYUVLuminanceSource(gray, w, h, 0, 0, w, h, false)));
        return new ZXing.QrCode.QRCodeReader().decode(bitmap).Text;
    }

    //--------------------------------------------------------------------------
    // the online tutorials

    [Fact]
    public void TheGuidePointsAtTheMatchButtonAndEndsWhenAnotherPageOpens()
    {
        Lobby();
        // The guide starts on its own for a new guest once the lobby settles.
        Until(() => TutorialID == TutorialGuide.TUTORIALID && Shown("TutorialCanvas/hand") != null);
        OpenCell(ActivityCell.TopButtonType.TopTask);
        // Opening another page ends the guide in the client without recording it.
        Until(() => TutorialID == -1);
        Assert.Null(Shown("TutorialCanvas/hand"));
        // Only a player past 15 exp has it recorded.
        Assert.False(TutorialManager.Instance.IsTutorialFinished(TutorialGuide.TUTORIALID));
    }

    [Fact]
    public void TheGuideMovesToThe2v2ChoiceAndEndsWhenItIsChosen()
    {
        // Past the newcomer battles the match button opens the choice; player 1's lobby popups are banned.
        PlayerPrefs.SetString("1_ban_mess_popup", DateTime.MaxValue.Ticks.ToString());
        Lobby("--player", "{\"win\":3}");
        Until(() => TutorialID == TutorialGuide.TUTORIALID && Shown("TutorialCanvas/hand") != null);
        Click("free_btn");
        Until(() => Shown("BattleAndReadyWin/moduleBattle/btn2v2") != null);
        Assert.NotNull(Shown("TutorialCanvas/hand"));
        Click("BattleAndReadyWin/moduleBattle/btn2v2");
        // Choosing 2v2 ends the guide at once, with no wait for the server.
        Assert.Equal(-1, TutorialID);
        Assert.Null(Shown("TutorialCanvas/hand"));
    }

    [Fact]
    public void TheNewbieForceTutorialLeadsGroupAToA2v2MatchUntilTheRoomIsJoined()
    {
        // Started without Lobby, so the static last still refers to the previous test's server.
        server = ServerProcess.Start(Port, "--ai-wait", "1");
        // An earlier guest takes id 1: this player, id 2, is in group A of the battle tutorial test.
        using (var other = new ClientWebSocket())
        {
            // A raw socket logs in a second device first, so that device takes id 1. The socket is
            // closed once the server logs the login.
            other.ConnectAsync(new Uri("ws://127.0.0.1:" + Port + "/game"), CancellationToken.None).Wait();
            byte[] login = new SocketMsg(SocketCmd.LOGIN, new { device = "another", createUser = true }, 1).Serialize();
            other.SendAsync(new ArraySegment<byte>(login), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            Until(() => server.Output.Contains("player 1 logged in"));
        }
        AtNamePrompt(server.Url);
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = "world";
        Click("PurchaseWin/btn_ok");
        Until(() => TutorialID == TutorialNewbieForce2v2.TUTORIALID);
        Assert.Equal("tutorial-force-match-1", Text("TutorialCanvas/text"));
        // The tutorial's own copy of the match button opens the mode choice inside the tutorial
        // container.
        Click("TutorialCanvas/container/free_btn");
        Until(() => Shown("TutorialCanvas/container/btn2v2") != null);
        Assert.Null(Shown("TutorialCanvas/container/free_btn"));
        Click("TutorialCanvas/container/btn2v2");
        // Choosing 2v2 ends the tutorial, then the match starts and the in-game page opens without
        // the tutorial cover.
        Until(() => TutorialID == -1);
        Until(() => Shown("IngamePage") != null);
        Assert.Null(Shown("TutorialCanvas/cover"));
    }

    [Fact]
    public void TheBuyTroopTutorialLeadsToATroopAndIsRecordedOnceItIsBought()
    {
        // Exp 16 is past the guide, and 500 gold is enough to buy the troop.
        Lobby("--player", "{\"gold\":500,\"exp\":16}");
        // The battle array tutorial (1102) comes first for a deck that leaves troops out: skip it.
        Until(() => TutorialID == TutorialBattleArray.TUTORIALID);
        TutorialManager.Instance.Skip();
        OpenCell(ActivityCell.TopButtonType.TopTask);
        // Opening and closing the task page lets the buy troop tutorial start afterwards.
        Click("DailyTaskPage/btn_close");
        Until(() => TutorialID == TutorialBuyTroop.TUTORIALID && Shown("TutorialCanvas/scroll_text") != null);
        Click("TutorialCanvas/scroll_text");
        Click("TutorialCanvas/container/hero_btn2");
        Until(() => Shown("TutorialCanvas/container/troop8") != null);
        Click("TutorialCanvas/container/troop8");
        // Waits until the upgrade button is shown and the tutorial hand points at it.
        Until(() => Shown("tab_troop/btn_upgrade") != null && Shown("TutorialCanvas/hand") != null);
        Click("tab_troop/btn_upgrade");
        Click("PurchaseWin/btn_ok");
        Rewarded();
        Until(() => TutorialManager.Instance.IsTutorialFinished(TutorialBuyTroop.TUTORIALID));
        Assert.True(Me.HasTroop(8));
        // Buying troop 8 takes gold from 500 down to 200.
        Assert.Equal(200, Me.gold);
    }
}
