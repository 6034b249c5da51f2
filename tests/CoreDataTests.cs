/*
 * Tests the game's core data path: config tables loaded into Grid's lookups, server pushes
 * reaching the singleton models, the parsing and conversion helpers, and two UI components. xUnit
 * creates a new class instance for every fact, so the constructor builds a fresh scene before each
 * test and Dispose restores the shipped tables afterwards. Updates go through Push, which
 * serializes and unpacks a real socket frame, so each test exercises the same wire format the
 * server uses. Models are singletons, so state one test pushes stays visible until it is
 * overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The core: config tables and Grid's lookups, a server update reaching the data models
/// through DataCenter, Grid's rules, the conversions, MyUIInput and UIToggleGroup.
/// </summary>
public class CoreDataTests : SceneTest, IDisposable
{
    // The tables a test may replace; Dispose puts the shipped ones (or none) back.
    static readonly string[] Tables = { "troopconfig", "gameconfig", "vipconfig", "shopconfig", "arenaconfig", "hrpointconfig", "mentorlevelconfig", "guildpermissionconfig" };

    public CoreDataTests()
    {
        // Build the scene and run one frame through Frames so the singletons and components a test
        // touches exist before its first assertion.
        Program.BuildScene();
        Frames(1, 0.03f);
    }

    public void Dispose()
    {
        // Clearing the private static _instance means the next Singleton<ConfigManager>.Instance
        // is a new manager without tables pushed by the test. Reloading every name in Tables then
        // rebuilds Grid's lookups from that clean state, so later tests never see a table an
        // earlier one replaced.
        typeof(Singleton<ConfigManager>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        foreach (string table in Tables)
            Grid.OnConfigUpdated(table);
    }

    // A push from the game server as it arrives on the socket: a room frame goes to RoomClient,
    // which hands its MsgData to DataCenter.
    static void Push(object msgData)
    {
        // Round-tripping through Serialize and Unpack makes the anonymous payload take the same
        // form a real ON_ROOM_FRAME message would before RoomClient receives it.
        RoomClient.instance.Receive(SocketMsg.Unpack(new SocketMsg(SocketCmd.ON_ROOM_FRAME, msgData).Serialize()));
    }

    static void PushTables(params string[] nameThenText)
    {
        var tables = new Dictionary<string, object>();
        for (int i = 0; i < nameThenText.Length; i += 2)
            tables[nameThenText[i]] = nameThenText[i + 1];
        Push(new { configData = tables });
    }

    static int[] Ids(List<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> list)
    {
        // ObscuredInt values are cast to plain ints and sorted, so assertions compare sets of ids
        // regardless of the order Grid filled the list.
        return list.Select(i => (int)i).OrderBy(i => i).ToArray();
    }

    [Fact]
    public void ConfigTablesLoadAndAServerTableReplacesTheShippedOne()
    {
        // Loading the shipped tables first gives known starting values: hero 1001 belongs only to
        // heroAll, Wall is in antiType group 0, and the critical factor is 1.75.
        Grid.OnConfigUpdated("troopconfig");
        Grid.OnConfigUpdated("gameconfig");
        Assert.Contains(1001, Ids(Grid.heroAll));
        Assert.DoesNotContain(1001, Ids(Grid.troopAll));
        Assert.Contains((int)TroopID.Wall, Ids(Grid.antiTypeAll[0]));
        Assert.Equal("Lisa", Grid.GetEnetityInfoByID(1001).name);
        Assert.Equal(5f, Grid.GetGameConfig("glyphs_level_limit"));
        Assert.Equal("(c)10|(g)500", Grid.GetGameConfig<string>("private_bet_list"));
        Assert.Equal(7, Grid.GetGameConfig<int>("no_such_key", 7));
        Assert.Equal(1.75f, (float)Troop.criticalFactor);

        // The pushed troop table keeps ids 0, 20 and 1001. Both troops have antiType 2, which the
        // test expects to land in antiTypeAll[1], so group 0 ends up empty and id 1 disappears
        // from the lookups.
        PushTables("troopconfig", "id,name,antiType,cost\n0,Militia,2,40\n20,Knight,2,90\n1001,Lisa,6,0\n",
                   "gameconfig", "id,value\nentity_critical_factor,2\n");

        Assert.Equal(new[] { 0, 20 }, Ids(Grid.troopAll));
        Assert.Equal(new[] { 0, 20 }, Ids(Grid.antiTypeAll[1]));
        Assert.Empty(Grid.antiTypeAll[0]);
        Assert.Equal(new[] { 1001 }, Ids(Grid.heroAll));
        Assert.Null(Grid.GetEnetityInfoByID(1));
        Assert.Equal("Knight", Grid.GetEnetityInfoByID(20).name);
        // glyphs_level_limit is absent from the replacement gameconfig, so it reads as 0. The
        // critical factor follows the pushed value 2, while globalG, also absent, is expected to
        // keep -9.8.
        Assert.Equal(0f, Grid.GetGameConfig("glyphs_level_limit"));
        Assert.Equal(2f, (float)Troop.criticalFactor);
        Assert.Equal(-9.8f, FreeFallCom.globalG);
    }

    [Fact]
    public void AServerUpdateReachesEveryModel()
    {
        long serverTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
        // One payload carries every model's section, so one Push must route each section to its
        // own model.
        Push(new
        {
            playerData = new { id = 42, nickname = "Ann", exp = 10, charge = 30, gold = 500 },
            serverData = new { serverTime, seasonId = 3 },
            guildData = new { id = 7, name = "Knights", members = new[] { new { id = 42, nickname = "Ann", permission = 1 } } },
            matchingData = new { name = "8821", master = 42, players = new[] { new { id = 42, ready = true } } },
            roomData = new { name = "r1", state = RoomData.PREPARE, master = 42, bet = 100 },
            otherPlayer = new { id = 43, nickname = "Bo", lv = 9 },
        });

        PlayerData player = Singleton<PlayerData>.Instance;
        Assert.Equal(42, player.id);
        Assert.Equal("Ann", player.nickname);
        // Only exp = 10 is sent; level 5 is derived from the shipped level table, not taken from
        // the payload.
        Assert.Equal(5, player.lv);
        Assert.Equal(30, player.charge);
        Assert.Equal(500, player.gold);
        Assert.InRange((Singleton<ServerData>.Instance.Now - DateTime.Now).TotalMinutes, 59, 61);
        Assert.Equal(3, Singleton<ServerData>.Instance.seasonId);
        Assert.True(Singleton<GuildData>.Instance.InGuild);
        Assert.Equal("Knights", Singleton<GuildData>.Instance.name);
        // A member permission of 1 maps to GuildMember.Permission.Leader.
        Assert.Equal(GuildMember.Permission.Leader, Singleton<GuildData>.Instance.playerList[0].permission);
        Assert.True(Singleton<MatchingData>.Instance.isMaster);
        Assert.True(Singleton<MatchingData>.Instance.selfReady);
        Assert.Equal("8821", Singleton<MatchingData>.Instance.name);
        Assert.Equal("r1", Singleton<RoomData>.Instance.name);
        Assert.Equal(100, Singleton<RoomData>.Instance.bet);
        Assert.Equal(42, Singleton<RoomData>.Instance.master);
        Assert.Equal("Bo", OtherPlayer.GetPlayer(43).nickname);
    }

    [Fact]
    public void VipRightsFollowTheTotalCharge()
    {
        // Tiers are charge thresholds 60, 300 and 1000, with two rows sharing tier 1. A charge of
        // 299 reaches only tier 1, so vipLv is 1 and the chest limit stays 4. A charge of 2000
        // passes all three tiers, giving vipLv 3 and a chest limit of 5 from the chest_5 right at
        // tier 2. The charge_extra value comes from the highest tier reached, "0.2", and a charge
        // of 59 is below tier 1, so no_ad is not granted.
        PushTables("vipconfig", "id,charge,type,value\n1,60,no_ad,1\n2,300,chest_5,1\n1,60,charge_extra,0.1\n3,1000,charge_extra,0.2\n");
        PlayerData player = Singleton<PlayerData>.Instance;
        Push(new { playerData = new { charge = 299 } });
        Assert.Equal(4, player.chestNumLimit);
        Assert.Equal(1, player.vipLv);
        Push(new { playerData = new { charge = 2000 } });
        Assert.Equal(5, player.chestNumLimit);
        Assert.Equal(3, player.vipLv);
        Assert.Equal("0.2", Grid.GetVIPRightsValue(player.charge, VIPRights.charge_extra));
        Assert.False(Grid.HasVIPRights(59, VIPRights.no_ad));
    }

    [Fact]
    public void FriendSlotsCostMoreAsTheListGrows()
    {
        // The afriend row costs 100 gold with value 5. The test expects this price while the
        // friends limit is at its starting value, and 300 once the player's friendsLimit is 15.
        PushTables("shopconfig", "id,type,value,gold,crystal,display\n2,afriend,5,100,0,1\n");
        Assert.Equal(100, Grid.GetAFriendPrice());
        Push(new { playerData = new { friendsLimit = 15 } });
        Assert.Equal(300, Grid.GetAFriendPrice());
    }

    [Fact]
    public void DefaultFormationDecodesToItsLayout()
    {
        // The default formation is stored compressed and Base64-encoded. Decoding yields a
        // comma-separated line whose leading fields ParseLevelData reads as hero id, hero level
        // and then per-unit id and position.
        string text = MyUtils.DecompressStringFromBase64String(FormationInfo.Default.data);
        Assert.StartsWith("1001,1,30,18,3,3,-7.04,0.7", text);
        LevelData level = EmbattleConfig.ParseLevelData(text);
        Assert.Equal(1001, level.heroInfo.id);
        Assert.Equal(30, level.heroInfo.level);
        Assert.Equal(3, (int)level.levelData[0].id);
        Assert.Equal(-7.04f, (float)level.levelData[0].x, 3);
        string lineup = "1001,1,12,4,5,2,-3.5,0.25,-3.5,-0.25";
        // Compressing and then decompressing must return the exact input string.
        Assert.Equal(lineup, MyUtils.DecompressStringFromBase64String(MyUtils.CompressStringToBase64String(lineup)));
    }

    [Fact]
    public void LevelLookupsReadTheTables()
    {
        // The arena rows are deliberately out of id order. A score of 899 lies between the 300 and
        // 900 thresholds and picks arena 2, while 5000 exceeds every threshold and picks the top
        // arena 3. An hr of 249 is below the 250 of level 3, so hrLevel is 2, and a mentor point
        // of 60 passes 50 and gets title tutor.
        PushTables("arenaconfig", "id,score,income_max\n2,300,9000\n1,0,8000\n3,900,10000\n",
                   "hrpointconfig", "hr,point\n1,0\n2,100\n3,250\n",
                   "mentorlevelconfig", "id,point,title\n1,0,novice\n2,50,tutor\n");
        Assert.Equal(2, Grid.GetArenaByScore(899).id);
        Assert.Equal(3, Grid.GetArenaByScore(5000).id);
        Assert.Equal(2, new HeroInfo { hr = 249 }.hrLevel);
        Assert.Equal(250, Grid.GetHrPoint(3));
        Assert.Equal("tutor", new MentorShip { mentorPoint = 60 }.title);
        PlayerData player = Singleton<PlayerData>.Instance;
        // GetLv maps experience to level through the shipped table, from level 1 at 0 experience
        // up to a cap of 30 at 100000. With 12 experience the player is 40 percent of the way to
        // the next level.
        Assert.Equal(new[] { 1, 2, 2, 3, 5, 30 }, new[] { 0, 1, 2, 3, 10, 100000 }.Select(player.GetLv).ToArray());
        Assert.Equal(0.4f, player.GetLvUpPercent(12), 4);
    }

    [Fact]
    public void DatesConvertFromTheServersForms()
    {
        DateTime utc = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Integer times are Unix seconds in UTC; 1577836800 is midnight on 1 January 2020. A null
        // string gives default(DateTime), and CompareDateString returns 1 when the first date is
        // later.
        Assert.Equal(utc, DataParser.ParseDateTime(1577836800L));
        Assert.Equal(utc.AddSeconds(30), 1577836830L.ParseDateTime());
        Assert.Equal(new DateTime(2018, 6, 5), DataParser.ParseDateTime("2018-06-05"));
        Assert.Equal(new DateTime(), DataParser.ParseDateTime(null));
        Assert.Equal(1, MyUtils.CompareDateString("2018-06-05", "2018-06-04 23:59"));
        Push(new { playerData = new { createAt = 1577836800L } });
        Assert.Equal(utc, Singleton<PlayerData>.Instance.createAt);
    }

    [Fact]
    public void AnInputKeepsLegalCharactersAndStarsSensitiveWords()
    {
        GameObject go = new GameObject("notice_input");
        go.SetActive(false);
        MyUIInput input = go.AddComponent<MyUIInput>();
        input.label = go.AddComponent<UILabel>();
        go.SetActive(true);
        Frames(1, 0.03f);
        // A tab, a newline and a color tag are in the input. The test expects the result
        // "*Hi*******ok": each letter of BadWord becomes a star and the label shows the same text
        // as value.
        input.value = "[ff0000]Hi\tBadWord\nok";
        Assert.Equal("*Hi*******ok", input.value);
        Assert.Equal("*Hi*******ok", input.label.text);
        // SetExcept("\n") makes newline a permitted character, so it survives, while freegems is
        // still starred, one star per letter.
        input.SetExcept("\n");
        input.value = "a\nfreegems";
        Assert.Equal("a\n********", input.value);
    }

    [Fact]
    public void AToggleGroupSwitchesWithTheClickSound()
    {
        GameObject go = new GameObject("tabs");
        go.SetActive(false);
        UIToggleGroup group = go.AddComponent<UIToggleGroup>();
        group.spr_toggles = new UISprite[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject tab = new GameObject("tab" + i);
            tab.transform.parent = go.transform;
            group.spr_toggles[i] = tab.AddComponent<UISprite>();
        }
        group.selectSpriteName = "tab_on";
        group.unselectSpriteName = "tab_off";
        List<int> selected = new List<int>();
        group.onSelect = selected.Add;
        go.SetActive(true);

        // OnClick is delivered with SendMessage, as a click event would arrive, and the click
        // should switch sprite names and play the decide sound.
        group.spr_toggles[2].gameObject.SendMessage("OnClick");
        Assert.Equal(new[] { "tab_off", "tab_off", "tab_on" }, group.spr_toggles.Select(s => s.spriteName).ToArray());
        Assert.Equal("Sounds/sfx/decide", SoundManager.lastSFX);
        // Clicking the tab that is already selected again must not call onSelect a second time, so
        // the list holds a single 2.
        group.spr_toggles[2].gameObject.SendMessage("OnClick");
        Assert.Equal(new[] { 2 }, selected);
    }

    // ---- the rules these jobs rest on

    [Fact]
    public void CsvReadsQuotedCellsAndLeavesEmptyOnesAtTheirDefault()
    {
        // The text begins with a byte order mark, pads the name header with spaces, includes a
        // quoted cell holding a comma and one with doubled quotes, has a blank line and an unknown
        // column. The test expects two rows: the mark and padding are ignored, quotes are
        // unwrapped, both 1 and TRUE read as true, and empty cells leave fields at their defaults.
        EnetityRawInfo[] rows = CSV.ToClassArray<EnetityRawInfo>(
            "\uFEFFid, name ,hidden,range,unknown,skill2\r\n3,\"Wolf, grey\",1,0.3,x,\"{\"\"grow\"\":0.2}\"\r\n\r\n4,,TRUE,,y\r\n");
        Assert.Equal(2, rows.Length);
        Assert.Equal("Wolf, grey", rows[0].name);
        Assert.Equal("{\"grow\":0.2}", rows[0].skill2);
        Assert.Equal(0.3f, rows[0].range);
        Assert.True(rows[0].hidden && rows[1].hidden);
        Assert.Null(rows[1].name);
        Assert.Null(rows[1].skill2);
        LevelStageData stage = CSV.ToClassArray<LevelStageData>("id,lv_lock,num\n2,8,5")[0];
        Assert.Equal(8, (int)stage.lv_lock);
        // Null text yields an empty array rather than an exception.
        Assert.Empty(CSV.ToClassArray<GameConf>(null));
    }

    [Fact]
    public void ListenersOfNewTablesSeeEveryTableOfTheUpdate()
    {
        Assert.StartsWith("id,value", Singleton<ConfigManager>.Instance.GetConfig("gameconfig"));
        Assert.Null(Singleton<ConfigManager>.Instance.GetConfig("no_such_table"));
        List<string> seen = new List<string>();
        // The listener reads gameconfig while each table name is announced. Both entries ending in
        // True shows that every table of one update is stored before the first listener runs, even
        // when troopconfig comes first.
        Singleton<ConfigManager>.Instance.onConfigUpdating += name => seen.Add(name + ":" + Singleton<ConfigManager>.Instance.GetConfig("gameconfig").Contains("formation_max,9"));
        PushTables("troopconfig", "id,name,antiType\n0,Militia,3\n", "gameconfig", "id,value\nformation_max,9\n");
        Assert.Equal(new[] { "troopconfig:True", "gameconfig:True" }, seen);
    }

    [Fact]
    public void TroopSkillParametersConvertWhenRead()
    {
        // Skill parameters are kept as JSON and converted to the requested type on read; a missing
        // key returns the supplied default, and a JSON array produces no values.
        KeyValueDic wolf = Grid.GetEnetityInfoByID(3).GetTroopSkill();
        Assert.Equal(3, wolf.GetValue<int>("kill_num"));
        Assert.Equal(0.2f, wolf.GetValue("grow", 0f));
        Assert.Equal(5, wolf.GetValue("switch_cd", 5));
        Assert.False(Grid.GetEnetityInfoByID(0).GetTroopSkill().ContainsKey("grow"));
        Assert.Equal(new object[] { "20" }, KeyValueDic.CreateFromJson("{\"p1\":\"20\"}").Values());
        Assert.Equal(20f, KeyValueDic.CreateFromJson("{\"p1\":\"20\"}").GetValue<float>("p1"));
        Assert.Empty(KeyValueDic.CreateFromJson("[1,2]").Values());
    }

    [Fact]
    public void HeroStatsGrowPerLevelOnCopiesOfTheTableRow()
    {
        Assert.True(EnetityInfo.IsHero(1001));
        Assert.False(EnetityInfo.IsHero(1000) || EnetityInfo.IsHero(10000) || EnetityInfo.IsHero(15));
        // Level 3 adds two steps of growth to the level 1 row: hp 4000 + 2 × 120 = 4240 and
        // damage1 60 + 2 × 3 = 66. The table row itself keeps hp 4000, so the level copy is
        // separate.
        EnetityInfo lv3 = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(1001, 3);
        Assert.Equal(4000 + 2 * 120, (int)lv3.hp);
        Assert.Equal(60 + 2 * 3f, (float)lv3.damage1);
        Assert.Equal(4000, (int)Grid.GetEnetityInfoByID(1001).hp);
        // After Release, the next Clone returns that same object, showing copies are pooled.
        // Changing the reused copy leaves the table row of id 5 at hp 120.
        lv3.Release();
        EnetityInfo reused = Grid.GetEnetityInfoByID(5).Clone();
        Assert.Same(lv3, reused);
        reused.hp = 1;
        Assert.Equal(120, (int)Grid.GetEnetityInfoByID(5).hp);
        Assert.Null(Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(1999, 2));

        // A pushed battle entry for player 42 and hero 1001 is a copy distinct from the table row.
        // After ClearBattleEnetityInfos the test expects the lookup to produce level 7 stats, 4000
        // + 6 × 120 = 4720 hp.
        Grid.PushBattleEnetityInfo(42, 1001, 7);
        EnetityInfo battleHero = Grid.GetBattleEnetityInfo(42, 1001, 7);
        Assert.Equal(4000, (int)battleHero.hp);
        Assert.NotSame(Grid.GetEnetityInfoByID(1001), battleHero);
        Grid.ClearBattleEnetityInfos();
        Assert.Equal(4000 + 6 * 120, (int)Grid.GetBattleEnetityInfo(42, 1001, 7).hp);
    }

    [Fact]
    public void ModelsNotifyTheirListenersWithWhatChanged()
    {
        List<string> heard = new List<string>();
        Action<Notification> charge = n => heard.Add("charge");
        Action<Notification> deleted = n => heard.Add("deleted " + n.GetInfo(0));
        NotificationCenter center = Singleton<NotificationCenter>.Instance;
        center.AddListener(NotificationID.CHARGE_VALUE_CHANGED, charge);
        center.AddListener(NotificationID.GUILD_DELETE_MEMBER, deleted);
        // This listener removes the deleted listener while GUILD_DELETE_MEMBER is being
        // dispatched, so the delete of member 6 is heard but the later delete of member 5 is not.
        center.AddListener(NotificationID.GUILD_DELETE_MEMBER, n => center.RemoveListener(NotificationID.GUILD_DELETE_MEMBER, deleted));
        try
        {
            Push(new
            {
                playerData = new { charge = 60 },
                guildData = new { members = new[] { new { id = 5 }, new { id = 6 } }, manors = new[] { 6 }, deleteMember = 6 },
            });
            Push(new { guildData = new { deleteMember = 5 } });
        }
        finally
        {
            center.RemoveListener(NotificationID.CHARGE_VALUE_CHANGED, charge);
            // Removing without a handler clears every remaining listener for the id, including the
            // anonymous one added above.
            center.RemoveListener(NotificationID.GUILD_DELETE_MEMBER);
        }
        // The guild delete is heard before the charge change even though charge comes first in the
        // payload. Both members are removed, and manor 6 goes with member 6.
        Assert.Equal(new[] { "deleted 6", "charge" }, heard);
        Assert.Empty(Singleton<GuildData>.Instance.playerList);
        Assert.Empty(Singleton<GuildData>.Instance.manorList);
    }

    [Fact]
    public void GuildRightsFollowTheRankTable()
    {
        // Rank 1 has every right, rank 2 some, rank 3 none. The player (42) starts at rank 2, so
        // renaming is off but the notice can be changed; it may manage member 43 of rank 3, but
        // not member 44 of rank 1 or itself.
        PushTables("guildpermissionconfig", "id,rename,notice,upgrade,joinlimit,allow,kick,skill\n1,1,1,1,1,1,1,1\n2,0,1,0,0,1,1,0\n3,0,0,0,0,0,0,0\n");
        Push(new
        {
            playerData = new { id = 42 },
            guildData = new { id = 7, members = new object[] { new { id = 42, permission = 2 }, new { id = 43, permission = 3 }, new { id = 44, permission = 1 } } },
        });
        GuildData guild = Singleton<GuildData>.Instance;
        Assert.False(guild.EnableRename);
        Assert.True(guild.EnableChangeNotice);
        Assert.True(guild.IsAdministrable(guild.playerList[1]));
        Assert.False(guild.IsAdministrable(guild.playerList[2]));
        Assert.False(guild.IsAdministrable(guild.playerList[0]));
        // updateMember changes the permission of an existing member in place: rename becomes
        // allowed and the member count stays 3.
        Push(new { guildData = new { updateMember = new { id = 42, permission = 1 } } });
        Assert.True(guild.EnableRename);
        Assert.Equal(3, guild.playerList.Count);
    }

    [Fact]
    public void AWaitingRoomFillsItsSeatsInOrder()
    {
        // The room has four seats filled in the order players arrive; unfilled seats have id 0.
        // Player 42 is neither master nor ready, and Reset empties every seat and sets arena back
        // to 1.
        Push(new { playerData = new { id = 42 }, matchingData = new { master = 7, players = new[] { new { id = 7, ready = true }, new { id = 42, ready = false } } } });
        MatchingData room = Singleton<MatchingData>.Instance;
        Assert.Equal(new[] { 7, 42, 0, 0 }, room.players.Select(p => p.id).ToArray());
        Assert.False(room.isMaster || room.selfReady);
        room.Reset();
        Assert.All(room.players, p => Assert.Equal(0, p.id));
        Assert.Equal(1, room.arena);
    }

    [Fact]
    public void AdCooldownAndDailyLimitFollowGameConfig()
    {
        Grid.OnConfigUpdated("gameconfig");
        CooldownHelper cooldowns = Singleton<CooldownHelper>.Instance;
        TimesLimitHelper limits = Singleton<TimesLimitHelper>.Instance;
        Assert.False(cooldowns.InCooldown("Ads"));
        // ResetCooldown starts the Ads cooldown. Pushing ads_cooldown 0 ends it at once, which
        // shows the length is read from gameconfig when checked.
        cooldowns.ResetCooldown("Ads");
        Assert.True(cooldowns.InCooldown("Ads"));
        PushTables("gameconfig", "id,value\nads_cooldown,0\nads_bonus_time_max,2\n");
        Assert.False(cooldowns.InCooldown("Ads"));
        Assert.True(limits.HasTime("Ads"));
        limits.Use("Ads");
        limits.Use("Ads");
        Assert.False(limits.HasTime("Ads"));
        // The limit is stored under times_<key> as a yyyyMMdd date and a use count separated by a
        // bar. A record dated yesterday counts as no uses today, so time is available again. An
        // unknown key has no limit configured and reports no time.
        PlayerPrefs.SetString("times_Ads", DateTime.Now.AddDays(-1).ToString("yyyyMMdd") + "|2");
        Assert.True(limits.HasTime("Ads"));
        Assert.False(limits.HasTime("NoSuchLimit"));
    }

    [Fact]
    public void ACellListReusesItsCells()
    {
        GameObject parent = new GameObject("grid");
        GameObject template = new GameObject("cell");
        template.transform.parent = parent.transform;
        // The template cell's parent becomes the parent of every cell it creates. GetObject
        // returns the current cell, creating it when needed, and MoveNext advances past it.
        ListContainer<UISprite> cells = new ListContainer<UISprite>(template.AddComponent<UISprite>(), true);
        for (int i = 0; i < 3; i++)
        {
            cells.GetObject().spriteName = "row" + i;
            cells.MoveNext();
        }
        UISprite second = cells.list[1];
        // Reset lets the same cells be used again from the start; UnifyRest then deactivates every
        // cell after the used ones, so three cells exist but only the first is active.
        cells.Reset();
        cells.GetObject();
        cells.MoveNext();
        cells.UnifyRest();
        Assert.Equal(3, cells.list.Count);
        Assert.Equal(new[] { true, false, false }, cells.list.Select(c => c.gameObject.activeSelf).ToArray());
        Assert.All(cells.list, c => Assert.Same(parent.transform, c.transform.parent));
        cells.GetObject();
        cells.MoveNext();
        // Freeing the first cell takes it out of the list, so the cell that was second moves to
        // index 0 and one cell remains in use.
        cells.FreeObject(cells.list[0]);
        Assert.Equal(1, cells.UsingCount);
        Assert.Same(second, cells.list[0]);
        Assert.Same(second, cells.Find(c => c.spriteName == "row1"));
    }

    [Fact]
    public void SensitiveWordsAndSoundSettings()
    {
        // Matching ignores case and finds words inside longer text, but a space splits the word,
        // so "free gems" is not sensitive. Each match is replaced by one star per character.
        Assert.True(Utility.IsSensitiveWord("get FREEGEMS now"));
        Assert.False(Utility.IsSensitiveWord("free gems"));
        Assert.Equal("******* and *******", Utility.ReplaceSensitiveWords("badword and BadWord"));

        SoundManager.PlaySFX("Sounds/sfx/a");
        // With sound effects off, PlaySFX leaves lastSFX at the previous clip. Setting isClassic
        // to the value it already has does not call onClassicChanged again.
        SoundManager.isSfxOn = false;
        SoundManager.PlaySFX("Sounds/sfx/b");
        Assert.Equal("Sounds/sfx/a", SoundManager.lastSFX);
        int changes = 0;
        SoundManager.onClassicChanged = () => changes++;
        SoundManager.isClassic = true;
        SoundManager.isClassic = true;
        SoundManager.onClassicChanged = null;
        Assert.Equal(1, changes);
        Assert.True(SoundManager.isClassic);
    }

    [Fact]
    public void ConfigNumbersReadAlikeInEveryLocale()
    {
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator, so these assertions fail if
        // gameconfig, CSV or formation parsing read numbers with the current culture instead of an
        // invariant one.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Grid.OnConfigUpdated("gameconfig");
            Assert.Equal(0.01f, Grid.GetGameConfig("entity_move_spd_factor"));
            Assert.Equal(-9.8f, (float)FreeFallCom.globalG);
            Assert.Equal(0.3f, CSV.ToClassArray<EnetityRawInfo>("id,range\n1,0.3")[0].range);
            Assert.Equal(0.7f, (float)EmbattleConfig.ParseLevelData("3,1,-7.04,0.7").levelData[0].y);
        }
        finally
        {
            // Restoring the culture in finally keeps a failed assertion from changing the culture
            // seen by later tests.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}
