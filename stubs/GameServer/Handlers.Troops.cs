// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Troops and heroes: the deck (troopSelected, six slots), the hero's level and skill, hero chips,
/// trials, the formation plans, equipment (slots in heroList[hero].equip, items in the package),
/// glyphs (seats of glyphsList pages, copies in glyphsBag) and halos (haloList). Prices come from
/// shopconfig, costs from the config tables.
/// </summary>
static partial class Handlers
{
    // Products whose price the commands take (PurchaseWin shows the same rows).
    const int UNLOCK_GLYPH = 100001, UNLOCK_EQUIP_POS = 100008, UNLOCK_FORMATION = 100012, FORMATION_RENAME = 100013;
    const int SKILL_LEVEL_MAX = 18, EQUIPMENT_LEVEL_MAX = 5, EQUIPMENT_TYPE_LIMIT = 2, DURABILITY_MAX = 100;
    const int GENERAL_CHIP = 11, ESSENCE = 31, ENERGY = 51;

    static readonly Random glyphsRandom = new Random();

    static long Seconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    static partial void AddTroops()
    {
        table[SocketCmd.CHOOSE_TROOP] = ChooseTroop;
        table[SocketCmd.HERO_LEVEL_UP] = HeroLevelUp;
        table[SocketCmd.TRIAL] = Trial;
        table[SocketCmd.COMPOUND_HERO] = CompoundHero;
        table[SocketCmd.HERO_SKILL_UPGRADE] = HeroSkillUpgrade;
        table[SocketCmd.UNLOCK_FORMATION] = UnlockFormation;
        table[SocketCmd.RENAME_FORMATION] = RenameFormation;
        table[SocketCmd.EQUIP_SET] = EquipSet;
        table[SocketCmd.EQUIP_UPGRADE] = EquipUpgrade;
        table[SocketCmd.EQUIP_POS] = EquipPos;
        table[SocketCmd.EXPLORE] = Explore;
        table[SocketCmd.GLYPHS_SWAP] = GlyphsSwap;
        table[SocketCmd.GLYPHS_EXPLORE] = GlyphsExplore;
        table[SocketCmd.GLYPHS_SEAT] = GlyphsSeat;
        table[SocketCmd.SELECT_HALO] = SelectHalo;
        table[SocketCmd.ENERGY_HALO] = EnergyHalo;
        table[SocketCmd.REPAIR_HALO] = RepairHalo;
    }

    // The player's level from exp, as PlayerData.GetLv.
    static int PlayerLevel(Session s)
    {
        return Math.Min(30, (int)(Math.Sqrt(2 * Inventory.Num(s, "exp") + 0.25) - 0.5) + 1);
    }

    static JObject HeroOf(Session s, int id)
    {
        return s.player.data["heroList"]?[id.ToString()] as JObject;
    }

    static bool Owns(JObject hero)
    {
        return hero != null && (int)hero["level"] > 0;
    }

    static void PushHero(Session s, JObject hero)
    {
        ((JObject)s.player.data["heroList"])[(string)hero["id"]] = hero;
        s.Update(new JObject { ["playerData"] = new JObject { ["hero"] = hero.DeepClone() } });
    }

    static JObject Effect(Session s)
    {
        if (!(s.player.data["effect"] is JObject))
            s.player.data["effect"] = new JObject();
        return (JObject)s.player.data["effect"];
    }

    // The trial items (item id to expiry) and the hero on trial, in effect.trial.
    static JObject TrialOf(Session s)
    {
        JObject effect = Effect(s);
        if (!(effect["trial"] is JObject))
            effect["trial"] = new JObject { ["hero"] = 0, ["items"] = new JObject() };
        return (JObject)effect["trial"];
    }

    static bool OnTrial(Session s, int itemId)
    {
        JToken expire = TrialOf(s)["items"][itemId.ToString()];
        return expire != null && (long)expire > Seconds();
    }

    /// <summary>
    /// {troop, index}: puts an owned troop (or one on trial, item 30000 + id) that is not in the
    /// deck into slot index; the deck keeps its six slots.
    /// </summary>
    static string ChooseTroop(Session s, JObject args)
    {
        int troop = (int)args["troop"], index = (int)args["index"];
        var selected = (JArray)s.player.data["troopSelected"];
        if (index < 0 || index >= selected.Count)
            return "troop-index-invalid";
        if (s.player.data["troopsInfo"]?[troop.ToString()] == null && !OnTrial(s, 30000 + troop))
            return "troop-not-owned";
        if (selected.Any(t => (int)t == troop))
            return "troop-already-selected";
        selected[index] = troop;
        s.UpdatePlayer("troopSelected", selected);
        return null;
    }

    /// <summary>
    /// {hero}: one level more for the hero_upgrade_cost gold of its level, below the game's
    /// hero_level_limit and below the player's own level.
    /// </summary>
    static string HeroLevelUp(Session s, JObject args)
    {
        JObject hero = HeroOf(s, (int)args["hero"]);
        if (!Owns(hero))
            return "hero-not-owned";
        int level = (int)hero["level"];
        if (level >= Tables.GameConfig("hero_level_limit", 30) || level >= PlayerLevel(s))
            return "can-not-upgrade-hero";
        Dictionary<string, string> cost = Tables.Rows("hero_upgrade_cost").FirstOrDefault(r => Tables.Int(r, "lv") == level);
        if (!Inventory.Spend(s, "gold", Tables.Int(cost, "gold")))
            return "not-enough-gold";
        hero["level"] = level + 1;
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// Pays need chips of the hero: its own first, then (useGeneral) general chips, the rest in
    /// crystal at herochip_crystal_rate, as PurchaseWin shows it.
    /// </summary>
    static string PayChips(Session s, JObject hero, int need, bool useGeneral)
    {
        int own = (int)hero["chip"];
        int shortfall = Math.Max(0, need - own);
        JObject general = Inventory.Package(s).OfType<JObject>().FirstOrDefault(e => (int)e["item"] == GENERAL_CHIP);
        int generalUsed = useGeneral && general != null ? Math.Min(shortfall, (int)general["num"]) : 0;
        int crystal = (int)((shortfall - generalUsed) * Tables.GameConfig("herochip_crystal_rate", 6));
        if (!Inventory.Spend(s, "crystal", crystal))
            return "not-enough-crystal";
        if (generalUsed > 0)
            Inventory.TakeItem(s, general, generalUsed);
        hero["chip"] = own - Math.Min(need, own);
        return null;
    }

    /// <summary>
    /// {hero, useGeneral}: the hero's active skill one level up, for the chips that
    /// activeskilllevelconfig asks at its level, up to level 18.
    /// </summary>
    static string HeroSkillUpgrade(Session s, JObject args)
    {
        JObject hero = HeroOf(s, (int)args["hero"]);
        if (!Owns(hero))
            return "hero-not-owned";
        int level = Math.Max(1, (int)hero["skillLevel"]);
        if (level >= SKILL_LEVEL_MAX)
            return "skill-level-max";
        Dictionary<string, string> row = Tables.Rows("activeskilllevelconfig").FirstOrDefault(r => Tables.Int(r, "Level") == level);
        string error = PayChips(s, hero, Tables.Int(row, "chip"), (bool?)args["useGeneral"] == true);
        if (error != null)
            return error;
        hero["skillLevel"] = level + 1;
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// {hero, useGeneral}: a hero not owned yet, made of hero_compound_chip chips.
    /// </summary>
    static string CompoundHero(Session s, JObject args)
    {
        int id = (int)args["hero"];
        if (Tables.Row("troopconfig", id) == null || id <= 1000)
            return "hero-not-found";
        JObject hero = HeroOf(s, id) ?? new JObject { ["id"] = id, ["level"] = 0, ["chip"] = 0, ["skillLevel"] = 0, ["hr"] = 0 };
        if (Owns(hero))
            return "hero-owned";
        string error = PayChips(s, hero, (int)Tables.GameConfig("hero_compound_chip", 30), (bool?)args["useGeneral"] == true);
        if (error != null)
            return error;
        hero["level"] = 1;
        hero["skillLevel"] = 1;
        hero["equip"] = new JObject { ["weapon"] = "", ["armor"] = "" };
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// {hero}: a hero id tries that hero for its trial item's minutes (itemconfig type "trial",
    /// value {id, level, skillLevel, minutes}; --trial-seconds shortens it), once; 0 drops the
    /// trial items that have expired, and with them an expired hero on trial.
    /// </summary>
    static string Trial(Session s, JObject args)
    {
        int heroId = (int)args["hero"];
        JObject trial = TrialOf(s);
        var items = (JObject)trial["items"];
        if (heroId == 0)
        {
            foreach (JProperty item in items.Properties().Where(p => (long)p.Value <= Seconds()).ToList())
            {
                items.Remove(item.Name);
                if ((string)trial["hero"] == item.Name)
                    trial["hero"] = 0;
            }
        }
        else
        {
            Dictionary<string, string> kind = Tables.Rows("itemconfig").FirstOrDefault(r => r["type"] == "trial" && (int?)Tables.ItemValue(r)["id"] == heroId);
            if (kind == null)
                return "trial-not-found";
            if (Owns(HeroOf(s, heroId)))
                return "hero-owned";
            var tried = s.player.data["trialTried"] as JArray ?? new JArray();
            if (tried.Any(t => (string)t == kind["id"]))
                return "trial-used";
            tried.Add(kind["id"]);
            s.player.data["trialTried"] = tried;
            long seconds = Program.trialSeconds > 0 ? Program.trialSeconds : 60L * ((int?)Tables.ItemValue(kind)["minutes"] ?? 30);
            items[kind["id"]] = Seconds() + seconds;
            trial["hero"] = Tables.Int(kind, "id");
        }
        s.UpdatePlayer("effect", Effect(s));
        return null;
    }

    static JArray Formations(Session s)
    {
        return (JArray)s.player.data["formation"];
    }

    /// <summary>
    /// {index}: one formation plan more (index is the number held), up to formation_max, for the
    /// UNLOAD_FORMATION product's crystal.
    /// </summary>
    static string UnlockFormation(Session s, JObject args)
    {
        JArray formations = Formations(s);
        if ((int)args["index"] != formations.Count)
            return "formation-index-invalid";
        if (formations.Count >= Tables.GameConfig("formation_max", 5))
            return "formation-max";
        if (!Inventory.Spend(s, "crystal", Tables.Int(Tables.Row("shopconfig", UNLOCK_FORMATION), "crystal")))
            return "not-enough-crystal";
        formations.Add(new JObject { ["used"] = false, ["name"] = "", ["hero"] = 0, ["troops"] = null, ["glyphs"] = null });
        s.UpdatePlayer("formation", formations);
        return null;
    }

    /// <summary>
    /// {index, name}: names a plan, for the FORMATION_RENAME product's gold.
    /// </summary>
    static string RenameFormation(Session s, JObject args)
    {
        JArray formations = Formations(s);
        int index = (int)args["index"];
        string name = ((string)args["name"] ?? string.Empty).Trim();
        if (index < 0 || index >= formations.Count)
            return "formation-index-invalid";
        if (name.Length == 0 || name.Length > 10)
            return "type-des";
        if (!Inventory.Spend(s, "gold", Tables.Int(Tables.Row("shopconfig", FORMATION_RENAME), "gold")))
            return "not-enough-gold";
        formations[index]["name"] = name;
        s.UpdatePlayer("formation", formations);
        return null;
    }

    static JObject Equipment(Session s, string uid)
    {
        JObject entry = Inventory.FindItem(s, uid);
        return entry != null && Tables.Row("itemconfig", (int)entry["item"])?["type"] == "equipment" ? entry : null;
    }

    /// <summary>
    /// {hero, equip: {slot: uid}}: puts the hero's unlocked slots as given ("" empties one). An
    /// item worn by another hero, or more than two of one equipment type, is refused.
    /// </summary>
    static string EquipSet(Session s, JObject args)
    {
        int heroId = (int)args["hero"];
        JObject hero = HeroOf(s, heroId);
        if (!Owns(hero))
            return "hero-not-owned";
        var slots = (JObject)hero["equip"];
        var wanted = (JObject)args["equip"];
        var types = new Dictionary<int, int>();
        foreach (JProperty slot in wanted.Properties())
        {
            if (slots[slot.Name] == null)
                return "equip-pos-locked";
            string uid = (string)slot.Value;
            if (string.IsNullOrEmpty(uid))
                continue;
            JObject item = Equipment(s, uid);
            if (item == null || (int)item["equipped"] != 0 && (int)item["equipped"] != heroId)
                return "item-not-found";
            int type = (int?)Tables.ItemValue(Tables.Row("itemconfig", (int)item["item"]))["type"] ?? 0;
            types[type] = types.TryGetValue(type, out int n) ? n + 1 : 1;
            if (types[type] > EQUIPMENT_TYPE_LIMIT)
                return "equipment-equip-limit";
        }
        foreach (JProperty slot in wanted.Properties())
        {
            JObject old = Equipment(s, (string)slots[slot.Name]);
            if (old != null)
            {
                old["equipped"] = 0;
                Inventory.PushItems(s, old);
            }
            slots[slot.Name] = (string)slot.Value ?? string.Empty;
        }
        foreach (JProperty slot in slots.Properties())
        {
            JObject item = Equipment(s, (string)slot.Value);
            if (item != null)
            {
                item["equipped"] = heroId;
                Inventory.PushItems(s, item);
            }
        }
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// {id}: an equipment one level up (to 5), for essence (item 31): its equipmentconfig essence
    /// times equip_compose_factor to the power of the new level.
    /// </summary>
    static string EquipUpgrade(Session s, JObject args)
    {
        JObject item = Equipment(s, (string)args["id"]);
        if (item == null)
            return "item-not-found";
        int level = (int)item["level"];
        if (level >= EQUIPMENT_LEVEL_MAX)
            return "equip-level-max";
        int essence = Tables.Int(Tables.Row("equipmentconfig", (int)item["item"]), "essence");
        int cost = (int)Math.Round(essence * Math.Pow(Tables.GameConfig("equip_compose_factor", 3), level + 1));
        JObject owned = Inventory.Package(s).OfType<JObject>().FirstOrDefault(e => (int)e["item"] == ESSENCE);
        if (owned == null || !Inventory.TakeItem(s, owned, cost))
            return "not-enough-essence";
        item["level"] = level + 1;
        Inventory.PushItems(s, item);
        return null;
    }

    /// <summary>
    /// {hero, pos}: unlocks an equipposconfig slot of the hero, for the UNLOCK_EQUIP_POS
    /// product's crystal.
    /// </summary>
    static string EquipPos(Session s, JObject args)
    {
        JObject hero = HeroOf(s, (int)args["hero"]);
        string pos = (string)args["pos"];
        if (!Owns(hero))
            return "hero-not-owned";
        if (!Tables.Rows("equipposconfig").Any(r => r["id"] == pos) || hero["equip"][pos] != null)
            return "equip-pos-invalid";
        if (!Inventory.Spend(s, "crystal", Tables.Int(Tables.Row("shopconfig", UNLOCK_EQUIP_POS), "crystal")))
            return "not-enough-crystal";
        hero["equip"][pos] = string.Empty;
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// {id, hero}: the hero explores an exploreconfig site and brings back its equipment item;
    /// then it rests for the site's hours (HeroInfo.explore, when it may go again).
    /// </summary>
    static string Explore(Session s, JObject args)
    {
        Dictionary<string, string> site = Tables.Row("exploreconfig", (int)args["id"]);
        JObject hero = HeroOf(s, (int)args["hero"]);
        if (site == null)
            return "explore-not-found";
        if (!Owns(hero))
            return "hero-not-owned";
        if ((long?)hero["explore"] > Seconds())
            return "explore-cooldown";
        hero["explore"] = Seconds() + (long)(Tables.Double(site, "hours") * 3600);
        Inventory.GiveItem(s, Tables.Int(site, "item"), 1);
        PushHero(s, hero);
        return null;
    }

    /// <summary>
    /// {page, from, to}: swaps the glyphs of two open seats of a glyphsList page.
    /// </summary>
    static string GlyphsSwap(Session s, JObject args)
    {
        var pages = (JArray)s.player.data["glyphsList"];
        var seats = (JArray)s.player.data["glyphsSeat"];
        int page = (int)args["page"], from = (int)args["from"], to = (int)args["to"];
        if (page < 0 || page >= pages.Count)
            return "glyphs-page-invalid";
        var glyphs = (JArray)pages[page];
        foreach (int seat in new[] { from, to })
        {
            if (seat < 0 || seat >= glyphs.Count || seat >= seats.Count || (int)seats[seat] <= 0)
                return "glyphs-seat-locked";
        }
        JToken moved = glyphs[from];
        glyphs[from] = glyphs[to];
        glyphs[to] = moved;
        s.UpdatePlayer("glyphsList", pages);
        return null;
    }

    /// <summary>
    /// {id, free}: glyphsexploreconfig id's times explores (id 4 three more), each a level 1 glyph
    /// of glyphsconfig into glyphsBag. Free: explore 1, while exploreNum lasts and free_explore_cd
    /// minutes after the last free one; else its crystal price.
    /// </summary>
    static string GlyphsExplore(Session s, JObject args)
    {
        int id = (int)args["id"];
        Dictionary<string, string> config = Tables.Row("glyphsexploreconfig", id);
        if (config == null)
            return "explore-not-found";
        if ((bool)args["free"])
        {
            long freeAt = (long?)s.player.data["exploreFreeAt"] ?? 0;
            if (id != 1 || Inventory.Num(s, "exploreNum") <= 0 || freeAt + 60 * (long)Tables.GameConfig("free_explore_cd", 30) > Seconds())
                return "no-free-explore";
            s.UpdatePlayer("exploreNum", Inventory.Num(s, "exploreNum") - 1);
            s.UpdatePlayer("exploreFreeAt", Seconds());
        }
        else if (!Inventory.Spend(s, "crystal", Tables.Int(config, "price")))
            return "not-enough-crystal";
        List<Dictionary<string, string>> kinds = Tables.Rows("glyphsconfig");
        var bag = s.player.data["glyphsBag"] as JObject ?? new JObject();
        var found = new JArray();
        for (int i = Tables.Int(config, "times") + (id == 4 ? 3 : 0); i > 0; i--)
        {
            string glyph = (Tables.Int(kinds[glyphsRandom.Next(kinds.Count)], "id") * 10 + 1).ToString();
            bag[glyph] = ((int?)bag[glyph] ?? 0) + 1;
            found.Add(int.Parse(glyph));
        }
        s.player.data["glyphsBag"] = bag;
        s.Update(new JObject { ["playerData"] = new JObject { ["glyphsBag"] = bag.DeepClone(), ["glyphs"] = found } });
        return null;
    }

    /// <summary>
    /// {index}: opens the first locked glyph seat, for the UNLOCK_GLYPH product's crystal.
    /// </summary>
    static string GlyphsSeat(Session s, JObject args)
    {
        var seats = (JArray)s.player.data["glyphsSeat"];
        int index = (int)args["index"];
        if (index < 0 || index >= seats.Count || (int)seats[index] > 0 || seats.Take(index).Any(t => (int)t <= 0))
            return "glyphs-seat-invalid";
        if (!Inventory.Spend(s, "crystal", Tables.Int(Tables.Row("shopconfig", UNLOCK_GLYPH), "crystal")))
            return "not-enough-crystal";
        seats[index] = 1;
        s.UpdatePlayer("glyphsSeat", seats);
        return null;
    }

    static JArray Halos(Session s)
    {
        if (!(s.player.data["haloList"] is JArray))
            s.player.data["haloList"] = new JArray();
        return (JArray)s.player.data["haloList"];
    }

    // A halo's evolution level: how many of its haloconfig energy steps its energy reaches.
    static int EvoLevel(int haloId, int energy)
    {
        Dictionary<string, string> row = Tables.Row("haloconfig", haloId);
        return row == null ? 0 : row["energy"].Split('|').Count(e => energy >= int.Parse(e));
    }

    /// <summary>
    /// {id}: wears an activated halo (its energy at the first step), -1 none.
    /// </summary>
    static string SelectHalo(Session s, JObject args)
    {
        int id = (int)args["id"];
        JArray halos = Halos(s);
        JToken halo = halos.FirstOrDefault(h => (int)h["id"] == id);
        if (id != -1 && (halo == null || EvoLevel(id, (int)halo["energy"]) == 0))
            return "unactivated-word";
        foreach (JToken h in halos)
            h["select"] = (int)h["id"] == id;
        s.UpdatePlayer("haloList", halos);
        return null;
    }

    /// <summary>
    /// {id, num}: charges a halo with num energy items (item 51), up to its last energy step.
    /// </summary>
    static string EnergyHalo(Session s, JObject args)
    {
        int id = (int)args["id"], num = (int)args["num"];
        Dictionary<string, string> row = Tables.Row("haloconfig", id);
        if (row == null || num <= 0)
            return "halo-not-found";
        JArray halos = Halos(s);
        var halo = (JObject)halos.FirstOrDefault(h => (int)h["id"] == id);
        int energy = halo == null ? 0 : (int)halo["energy"];
        num = Math.Min(num, row["energy"].Split('|').Select(int.Parse).Max() - energy);
        if (num <= 0)
            return "full-of-energy";
        JObject items = Inventory.Package(s).OfType<JObject>().FirstOrDefault(e => (int)e["item"] == ENERGY);
        if (items == null || !Inventory.TakeItem(s, items, num))
            return "out-of-morale";
        if (halo == null)
            halos.Add(halo = new JObject { ["id"] = id, ["energy"] = 0, ["dur"] = DURABILITY_MAX, ["select"] = false });
        halo["energy"] = energy + num;
        s.UpdatePlayer("haloList", halos);
        return null;
    }

    /// <summary>
    /// {id, value}: value points more durability (to 100) for halo-repair-price gold each.
    /// </summary>
    static string RepairHalo(Session s, JObject args)
    {
        int id = (int)args["id"], value = (int)args["value"];
        JArray halos = Halos(s);
        JToken halo = halos.FirstOrDefault(h => (int)h["id"] == id);
        if (halo == null || EvoLevel(id, (int)halo["energy"]) == 0)
            return "unactivated-word";
        if (value <= 0 || (int)halo["dur"] + value > DURABILITY_MAX)
            return "full-of-durability";
        if (!Inventory.Spend(s, "gold", value * (int)Tables.GameConfig("halo-repair-price", 50)))
            return "not-enough-gold";
        halo["dur"] = (int)halo["dur"] + value;
        s.UpdatePlayer("haloList", halos);
        return null;
    }
}
