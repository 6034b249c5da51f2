/*
 * Drives the troop page end to end: each test starts a server process on one port with its own
 * switches, signs in a guest named "tester", then clicks widgets by path and waits on PlayerData
 * until the server's reply has landed. Refusals are checked by calling WebSocketClient directly
 * through Refused, which captures the reply's success flag and reads the alert it raises. The
 * server field links OnTroopPage to Dispose, and since xUnit makes a new instance per test, each
 * test stops its own server. Player builds the --player seed, so most assertions trace from 5000
 * gold, 500 crystal and 100 exp.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Troops and heroes through the scene that Player builds, against the stand-in server:
/// the troop page's deck and formations, troop and hero info, hero level and skill, a hero trial,
/// equipment, glyphs and halos, each run as a user would, then the rules the server keeps.
/// </summary>
public class TroopTests : SceneTest, IDisposable
{
    /// <summary>
    /// Every test's server listens on this one port, which works because xUnit runs the tests of
    /// one class one after another.
    /// </summary>
    const int Port = 8213;
    /// <summary>
    /// Set only by OnTroopPage; it stays null if a test fails before the server starts, hence the
    /// null check in Dispose.
    /// </summary>
    ServerProcess server;

    public void Dispose()
    {
        if (server != null)
            server.Dispose();
    }

    /// <summary>
    /// Filled from server replies, so tests poll it with Until instead of reading it straight after
    /// a click.
    /// </summary>
    static PlayerData Me { get { return Singleton<PlayerData>.Instance; } }

    // A new guest, named, on the troop page; the server started with its switches (--player ...).
    void OnTroopPage(params string[] args)
    {
        // The switches go to the server unchanged; with none it starts with its own default
        // player.
        server = ServerProcess.Start(Port, args);
        AtNamePrompt(server.Url);
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = "tester";
        Click("PurchaseWin/btn_ok");
        // Waits for the server to confirm the name before leaving the prompt for the troop page.
        Until(() => Me.nickname == "tester");
        Click("troop_btn");
        // Lets a few frames pass so the page's widgets exist before any test looks them up.
        Frames(3, 0.03f);
    }

    static string Player(string json)
    {
        // Player("") gives {"gold":5000,"crystal":500,"exp":100}; any other text is joined after a
        // comma into the same object, and an empty one skips the comma so no trailing comma is
        // left.
        return "{\"gold\":5000,\"crystal\":500,\"exp\":100" + (json.Length > 0 ? "," : "") + json + "}";
    }

    // A request sent as the page would, refused: the error the server gives, as the alert shows it.
    static string Refused(Action<Func<bool, bool>> send)
    {
        // Null means no reply yet, so the wait below can tell "not answered" from "answered
        // false".
        bool? ok = null;
        send(s => { ok = s; return false; });
        Until(() => ok != null);
        // Fails the test if the server accepted the request.
        Assert.False(ok);
        string error = Text("Alert/info_txt");
        // Dismissing the alert means a later Refused in the same test reads its own message, not
        // this one.
        Click("Alert/btn_ok");
        return error;
    }

    static int Held(int item)
    {
        // Adds num over every package entry with that item id, so split stacks count together;
        // with none held it is 0.
        return Me.package.Where(i => i.item == item).Sum(i => i.num);
    }

    const string Deck = "TroopArrayTab/";

    //--------------------------------------------------------------------------
    // the deck and the formations

    [Fact]
    public void ATroopChosenForTheDeckTakesTheSlotOfTheOneItReplaces()
    {
        OnTroopPage();
        Assert.Equal("formation-plan-txt 1", Text("lbl_formation_name"));
        // Picking troop 6 and pressing select, then clicking troop 2, puts troop 6 into the slot
        // troop 2 held.
        Click("troop6");
        Click(Deck + "tab_troop/btn_select");
        Click("troop2");
        Until(() => Me.troopSelected[2] == 6);
        // Slot 2 changed from 2 to 6 and every other slot kept its troop.
        Assert.Equal(new[] { 0, 1, 6, 3, 4, 5 }, Me.troopSelected);
        // Editing the deck marks the current plan with "(changed)".
        Assert.Equal("formation-plan-txt 1(changed)", Text("lbl_formation_name"));

        // The deck keeps its six slots: a slot past them, a troop not owned or one already in it are refused.
        Assert.Equal("troop-index-invalid", Refused(r => WebSocketClient.instance.ChooseTroop(7, 6, r)));
        Assert.Equal("troop-not-owned", Refused(r => WebSocketClient.instance.ChooseTroop(9, 0, r)));
        Assert.Equal("troop-already-selected", Refused(r => WebSocketClient.instance.ChooseTroop(6, 0, r)));
        // The refusals left the deck at six slots.
        Assert.Equal(6, Me.troopSelected.Length);
    }

    [Fact]
    public void FormationPlansAreUnlockedForCrystalAndRenamedForGoldUpToTheLimit()
    {
        // Player("") seeds 5000 gold and 500 crystal for the costs checked below.
        OnTroopPage("--player", Player(""));
        Click("btnFormation");
        Click("panFormation/btn_unlock");
        Click("PurchaseWin/btn_ok");
        Until(() => Me.formation.Count == 2);
        // Unlocking the second plan cost 500 - 400 = 100 crystal.
        Assert.Equal(400, Me.crystal);
        Assert.Equal("formation-empty", Text("panFormation/cell(Clone)/hero"));

        Click("panFormation/cell(Clone)");
        Shown("PurchaseWin/input_txt").GetComponent<UIInput>().value = "Rush";
        Click("PurchaseWin/btn_ok");
        Until(() => Text("panFormation/cell(Clone)/name") == "Rush");
        // Renaming cost 5000 - 4800 = 200 gold.
        Assert.Equal(4800, Me.gold);

        // formation_max (5): the unlock button goes, and the server refuses a sixth plan.
        for (int n = 3; n <= 5; n++)
        {
            Click("panFormation/btn_unlock");
            Click("PurchaseWin/btn_ok");
            // The loop variable is shared by every pass's lambda, but Until blocks inside the
            // pass, so each wait reads n before the loop moves it on.
            Until(() => Me.formation.Count == n);
        }
        Assert.Null(Shown("panFormation/btn_unlock"));
        // Asked directly, the server refuses a plan past five even though the page no longer
        // offers one.
        Assert.Equal("formation-max", Refused(r => WebSocketClient.instance.UnlockFormation(5, r)));
    }

    //--------------------------------------------------------------------------
    // troop and hero info

    [Fact]
    public void TroopAndHeroInfoShowTheirStatsSkillAndBuffs()
    {
        OnTroopPage();
        Click("troop6");
        Assert.Equal("MagicBall", Text(Deck + "tab_troop/name_txt"));
        Assert.Equal("anti-type-5", Text("tab_troop/category_property/lbl_value"));
        Assert.Equal("use", Text("tab_troop/btn_select/select_txt"));

        Click("spr_hero_icon");
        Assert.Equal("Lisa", Text("tab_hero/name_txt"));
        Assert.Equal("property-hp", Text("tab_hero/properties/hp/lbl_name"));
        Click("tab_hero/skill_cell");
        // StartsWith, since the description goes on past the first value, and the percentage
        // appears exactly as the float prints.
        Assert.StartsWith("skill_desc_1001 [24B8F8]30.000002%[-]", Text("SkillDescriptionWin/des_text"));
        Click("SkillDescriptionWin/exit_btn");

        Click("spr_buffDetail");
        Assert.Equal("skill_target_hero", Text("buffView/scrollview/tempTitle"));
        // Lisa's skill 101 targets all troops (-1).
        Assert.Contains("skill_des_101 [10C0EE]all_troops[-] 20", Text("buffView/scrollview/tempContent"));
        // The glyph section is a clone of the title template used for the hero's skill section.
        Assert.Equal("glyphs", Text("buffView/scrollview/tempTitle(Clone)"));
    }

    //--------------------------------------------------------------------------
    // hero level and skill

    [Fact]
    public void AHeroLevelsUpForGoldAndItsSkillForChipsAndCrystal()
    {
        OnTroopPage("--player", Player(""));
        Click("spr_hero_icon");
        Assert.Equal("(g)100\nupgrade", Text("tab_hero/btn_upgrade/upgrade_txt"));
        Click("tab_hero/btn_upgrade");
        Click("Alert/btn_ok");
        // 1001 is the hero that leads the deck of a new guest.
        Until(() => Me.heroList[1001].level == 2);
        // Level 1 to 2 cost the 100 gold the button showed: 5000 - 100 = 4900.
        Assert.Equal(4900, Me.gold);
        // The hp line shows the base value with the level's gain appended in green.
        Assert.Equal("4000[49B449]+120[-]", Text("tab_hero/properties/hp/lbl_value"));
        // The button now asks for the next level's cost, twice the last one.
        Assert.Equal("(g)200\nupgrade", Text("tab_hero/btn_upgrade/upgrade_txt"));

        // No chips held: the 10 chips of skill level 1 cost 10 x herochip_crystal_rate (6) crystal.
        Click("tab_hero/btn_select");
        Click("PurchaseWin/btn_ok");
        Until(() => Me.heroList[1001].skillLevel == 2);
        // With no chips, the whole cost is paid in crystal: 500 - 60 = 440.
        Assert.Equal(440, Me.crystal);
        // Skill level 2 asks for 20 chips.
        Assert.Equal("(chip)20\nskill-upgrade", Text("tab_hero/btn_select/select_txt"));
    }

    [Fact]
    public void AHeroUpgradeIsRefusedAtThePlayersLevelAndWhenItCannotBeAfforded()
    {
        // The seed is passed raw, without Player, so it sets only gold at 50.
        OnTroopPage("--player", "{\"gold\":50}");
        Click("spr_hero_icon");
        // A level 1 player: its level 1 hero may not pass it.
        Assert.Null(Shown("tab_hero/btn_upgrade"));
        Assert.Equal("can-not-upgrade-hero", Refused(r => WebSocketClient.instance.HeroLevelUp(1001, r)));
        // The same player cannot pay for a skill upgrade in crystal either.
        Assert.Equal("not-enough-crystal", Refused(r => WebSocketClient.instance.HeroSkillUpgrade(1001, false, r)));
        // A refused upgrade leaves the skill level as it was.
        Assert.Equal(1, Me.heroList[1001].skillLevel);
        Assert.Equal("hero-not-owned", Refused(r => WebSocketClient.instance.HeroLevelUp(1002, r)));
    }

    [Fact]
    public void AHeroUpgradeShortOfGoldOnlyAlerts()
    {
        // Exp 100 lets the hero pass level 1, so the button shows, but 50 gold is short of the 100
        // it costs.
        OnTroopPage("--player", "{\"gold\":50,\"exp\":100}");
        Click("spr_hero_icon");
        Click("tab_hero/btn_upgrade");
        Assert.Equal("not-enough-gold", Text("Alert/info_txt"));
        Click("Alert/btn_ok");
        // Waits some frames so any request sent anyway would have had time to change the data
        // checked below.
        Frames(10, 0.03f);
        Assert.Equal(1, Me.heroList[1001].level);
        Assert.Equal(50, Me.gold);
    }

    //--------------------------------------------------------------------------
    // the hero trial

    [Fact]
    public void AHeroTriedLeadsTheDeckUntilItsTrialExpires()
    {
        // A two-second trial lets the test see it expire.
        OnTroopPage("--trial-seconds", "2");
        Click("troop1002");
        Assert.Equal("trial", Text("tab_hero/btn_select/select_txt"));
        Click("tab_hero/btn_select");
        // Waits for both the data and the trial label, since the icon changes on a later frame.
        Until(() => Me.hasTrailHero() && Shown("spr_hero_icon/lbl_trial") != null);
        Assert.Equal("troop_1002", Shown("spr_hero_icon").GetComponent<UISprite>().spriteName);
        // A hero's trial can be used once; a second one is refused while it runs.
        Assert.Equal("trial-used", Refused(r => WebSocketClient.instance.Trial(1002, r)));

        // Expired by the client's clock, which follows the server's to the whole second.
        Until(() => !Me.hasTrailHero());
        // hasTrailHero turning false does not clear trialHero; the test reopens the troop tab and
        // then waits for it to become null.
        Click("TROOP");
        Until(() => Me.trialHero == null);
        Assert.Equal("troop_1001", Shown("spr_hero_icon").GetComponent<UISprite>().spriteName);
        Assert.Empty(Me.trialItems);
    }

    //--------------------------------------------------------------------------
    // equipment

    const string Equip = "ExploreTabWin/";
    /// <summary>
    /// 500 of item 31, the essence that equipment upgrades spend.
    /// </summary>
    const string Essence = "{\"id\":\"es\",\"item\":31,\"num\":500,\"level\":1,\"expire\":0,\"equipped\":0}";

    [Fact]
    public void EquipmentIsExploredForEquippedUpgradedAndItsSlotUnlocked()
    {
        OnTroopPage("--player", Player("\"package\":[" + Essence + "]"));
        Click("EQUIPMENT");
        Click(Equip + "explore_item/explore_btn");
        // Exploring gives one item 201, the equipment used below.
        Until(() => Held(201) == 1);
        Click(Equip + "equipPosList/weapon");
        Click("equipmentIcon");
        Click(Equip + "equipment_bag/btn_exit");
        // An empty string in a slot means nothing is equipped there.
        Until(() => Me.heroList[1001].equip["weapon"] != "");
        Assert.Equal("equip_201", Shown(Equip + "equipPosList/weapon/icon/spr_icon").GetComponent<UISprite>().spriteName);

        Click(Equip + "equipPosList/weapon");
        Click(Equip + "equipment_bag/btn_upgrade");
        Assert.Equal("(s)90", Text("equip_upgrade_view/lbl_cost"));
        Click("equip_upgrade_view/btn_confrim");
        Until(() => Me.package.Single(i => i.item == 201).level == 2);
        // The upgrade spent the 90 essence the view showed: 500 - 90 = 410.
        Assert.Equal(410, Held(31));
        Click(Equip + "equipment_bag/btn_exit");
        Assert.Equal("410", Text(Equip + "lbl_essence"));

        Click(Equip + "equipPosList/ring");
        // The ring slot starts locked, so clicking it offers to buy the slot.
        Click("PurchaseWin/btn_ok");
        Until(() => Me.heroList[1001].equip.ContainsKey("ring"));
        // Opening the ring slot cost 100 crystal: 500 - 400.
        Assert.Equal(400, Me.crystal);
        Assert.Null(Shown(Equip + "equipPosList/ring/spr_lock"));
    }

    [Fact]
    public void EquipmentRulesHold()
    {
        // Three copies of item 201 as s1, s2 and s3; s3 is seeded at level 5, which the server
        // will not upgrade past.
        string swords = string.Join(",", Enumerable.Range(1, 3).Select(i => "{\"id\":\"s" + i + "\",\"item\":201,\"num\":1,\"level\":" + (i == 3 ? 5 : 1) + ",\"expire\":0,\"equipped\":0}"));
        // Hero 1001 is seeded with empty weapon, armor and ring slots, the ring key included.
        OnTroopPage("--player", Player("\"package\":[" + swords + "],\"heroList\":{\"1001\":{\"id\":1001,\"level\":1,\"chip\":0,\"skillLevel\":1,\"hr\":0,\"equip\":{\"weapon\":\"\",\"armor\":\"\",\"ring\":\"\"}}}"));
        var three = new System.Collections.Generic.Dictionary<string, string> { { "weapon", "s1" }, { "armor", "s2" }, { "ring", "s3" } };
        // Filling all three slots at once is refused.
        Assert.Equal("equipment-equip-limit", Refused(r => WebSocketClient.instance.EquipSet(1001, three, r)));
        Assert.Equal("equip-level-max", Refused(r => WebSocketClient.instance.EquipUpgrade("s3", r)));
        // No essence is held, so the level 1 sword cannot be upgraded.
        Assert.Equal("not-enough-essence", Refused(r => WebSocketClient.instance.EquipUpgrade("s1", r)));
        // The ring slot is already in the seeded equip map, so unlocking it again is refused.
        Assert.Equal("equip-pos-invalid", Refused(r => WebSocketClient.instance.EquipPos(1001, "ring", r)));

        // A site explored sends the hero away for its hours.
        bool? ok = null;
        // Succeeds, and sends hero 1001 away for the site's hours.
        WebSocketClient.instance.Explore(1, 1001, s => (ok = s).Value);
        Until(() => ok == true);
        Assert.Equal("explore-cooldown", Refused(r => WebSocketClient.instance.Explore(2, 1001, r)));
    }

    //--------------------------------------------------------------------------
    // glyphs

    [Fact]
    public void GlyphsAreSwappedExploredAndTheirSeatsUnlocked()
    {
        OnTroopPage("--player", Player(""));
        Click("GLYPHS");
        // The drag is faked with the messages the widget gets: press on seat 0, drag by the offset
        // to seat 1, release.
        GameObject seat0 = Shown("seat_list/seat0"), seat1 = Shown("seat_list/seat1");
        seat0.SendMessage("OnPress", true);
        seat0.SendMessage("OnDrag", (Vector2)(seat1.transform.position - seat0.transform.position));
        seat0.SendMessage("OnPress", false);
        // The glyph that was in seat 1 lands in seat 0 of row 0.
        Until(() => Me.glyphsList[0][0] == 21);
        Assert.Equal("glyphs11", Shown("seat1/spr_icon").GetComponent<UISprite>().spriteName);

        Click("btn_explore_1");
        // The button text changing to the crystal price shows the free explore was used and the
        // reply arrived.
        Until(() => Text("btn_explore_1/explore_1").StartsWith("(c)20"));
        Assert.Equal(3, Me.glyphsBag.Values.Sum());
        Assert.Equal(4, Me.exploreNum);

        Click("seat3");
        Click("PurchaseWin/btn_ok");
        Until(() => Me.glyphsSeat[3] == 1);
        // The fourth seat, index 3, cost 50 crystal: 500 - 450.
        Assert.Equal(450, Me.crystal);

        Click("btn_bag");
        Assert.Equal("glyphs-bag", Text("GlyphsBagWin/lbl_title"));
        Click("GlyphsBagWin/btn_close");

        // The next free explore waits free_explore_cd; a locked seat takes no glyph, and only the
        // first locked seat opens.
        Assert.Equal("no-free-explore", Refused(r => WebSocketClient.instance.GlyphsExplore(1, true, r)));
        // Seat 5 is still locked, so no glyph can be swapped into it.
        Assert.Equal("glyphs-seat-locked", Refused(r => WebSocketClient.instance.GlyphsSwap(0, 0, 5, r)));
        // Seat 5 is not the first locked seat, so it cannot be opened.
        Assert.Equal("glyphs-seat-invalid", Refused(r => WebSocketClient.instance.GlyphsSeat(5, r)));
    }

    //--------------------------------------------------------------------------
    // halos

    const string Halos = "temp_cell";

    [Fact]
    public void AHaloIsChargedSelectedAndRepaired()
    {
        // 200 of item 51, spent on charging, and halo 1 at 300 energy and 60 durability.
        OnTroopPage("--player", Player("\"package\":[{\"id\":\"en\",\"item\":51,\"num\":200,\"level\":1,\"expire\":0,\"equipped\":0}],\"haloList\":[{\"id\":1,\"energy\":300,\"dur\":60,\"select\":false}]"));
        Click("HALO");
        // The first cell is halo 3 (the list shows 3, 2, 1).
        Assert.Equal("halo-name-3", Text(Halos + "/lbl_name"));
        Click(Halos + "/btn_charge");
        Click("ChargeEnergyWin/confrim_btn");
        Until(() => Text(Halos + "/lbl_energy_detail") == "200/600");
        // The charge spent all 200 of item 51.
        Assert.Equal(0, Held(51));

        Click(Halos + "/spr_hero_frame");
        Assert.Equal("unload-text", Text(Halos + "/lbl_select"));
        Click("TROOP");
        Until(() => Me.selectHaloInfo != null);
        // The halo selected on the halo tab is the one the troop page reports.
        Assert.Equal(3, Me.selectHaloInfo.id);

        Click("HALO");
        Click("btn_repair");
        Click("PurchaseWin/btn_ok");
        // Repair brings halo 1 from 60 to 100 durability.
        Until(() => Me.haloList.Single(h => h.id == 1).dur == 100);
        // The repair cost 5000 - 3000 = 2000 gold.
        Assert.Equal(3000, Me.gold);
    }

    [Fact]
    public void HaloRulesHold()
    {
        // No item 51 is held and halo 1 is at 100 durability, so charging and repair should both
        // be refused.
        OnTroopPage("--player", Player("\"haloList\":[{\"id\":1,\"energy\":300,\"dur\":100,\"select\":false}]"));
        Click("HALO");
        Click(Halos + "/btn_charge");
        // With nothing to charge with, the client alerts.
        Assert.Equal("out-of-morale", Text("Alert/info_txt"));
        Click("Alert/btn_ok");
        Click("btn_repair");
        Assert.Equal("full-of-durability", Text("Alert/info_txt"));
        Click("Alert/btn_ok");
        // Halo 2 is not in the seeded list, so it cannot be selected.
        Assert.Equal("unactivated-word", Refused(r => WebSocketClient.instance.SelectHalo(2, r)));
        // The server refuses the repair too, not only the page.
        Assert.Equal("full-of-durability", Refused(r => WebSocketClient.instance.RepairHalo(1, 1, r)));
    }
}
