// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// The shop and the package: purchases with gold and crystal from shopconfig, and the items of
/// itemconfig the player holds (package entries {id, item, num, level, expire, equipped, code,
/// red_num, red_total, bonus}), used, sold, sent as red packets and decomposed. A changed entry is
/// pushed under "items" (num 0 removes it).
/// </summary>
static partial class Handlers
{
    static partial void AddShop()
    {
        table[SocketCmd.PURCHASE] = Purchase;
        table[SocketCmd.USE_ITEM] = UseItem;
        table[SocketCmd.SALE_ITEM] = SaleItem;
        table[SocketCmd.RED_PACKET] = RedPacket;
        table[SocketCmd.EQUIP_DECOMPOSE] = EquipDecompose;
        table[SocketCmd.SPEAKER] = Speaker;
    }

    /// <summary>
    /// {product, currency}: buys a shopconfig product for its "(g)" gold or "(c)" crystal price.
    /// An "exchange" product gives value gold, "afriend" value friend slots (its gold price grows
    /// with the slots held, as the client shows it), any other type value items of the itemconfig
    /// kind of that type (a black card only below its max).
    /// </summary>
    static string Purchase(Session s, JObject args)
    {
        Dictionary<string, string> product = Tables.Row("shopconfig", (int)args["product"]);
        if (product == null)
            return "product-not-found";
        string type = product["type"];
        int value = Tables.Int(product, "value");
        string currency = (string)args["currency"] == "(g)" ? "gold" : (string)args["currency"] == "(c)" ? "crystal" : null;
        int price = currency == null ? 0 : Tables.Int(product, currency);
        if (type == "afriend" && currency == "gold")
            price *= Math.Max(1, Inventory.Num(s, "friendsLimit") / Math.Max(1, value));
        Dictionary<string, string> kind = Tables.Rows("itemconfig").FirstOrDefault(r => r["type"] == type);
        if (price <= 0 || type != "exchange" && type != "afriend" && kind == null)
            return "not-supported";
        if (kind != null && Tables.Int(kind, "max") > 0 && Inventory.ItemCount(s, Tables.Int(kind, "id")) + value > Tables.Int(kind, "max"))
            return type == "black" ? "purchase-black-max" : "item-max";
        if (!Inventory.Spend(s, currency, price))
            return "not-enough-" + currency;
        if (type == "exchange")
            s.UpdatePlayer("gold", Inventory.Num(s, "gold") + value);
        else if (type == "afriend")
            s.UpdatePlayer("friendsLimit", Inventory.Num(s, "friendsLimit") + value);
        else
            Inventory.GiveItem(s, Tables.Int(kind, "id"), value);
        return null;
    }

    /// <summary>
    /// {id, param, num}: uses num of a held item. A coupon or a bag gives the crystal and gold of
    /// its value; chat paint (param a chatpaintconfig id, num its cost) colours the player's chat
    /// for the colour's time; a chest crasher drops the chest at index param; chest keys open the
    /// chest at index param, one key for each "time" hours it still has to wait.
    /// </summary>
    static string UseItem(Session s, JObject args)
    {
        JObject entry = Inventory.FindItem(s, (string)args["id"]);
        Dictionary<string, string> kind = entry == null ? null : Tables.Row("itemconfig", (int)entry["item"]);
        if (kind == null)
            return "item-not-found";
        if (Tables.Int(kind, "useable") == 0)
            return "item-not-useable";
        int num = Math.Max(1, (int?)args["num"] ?? 1);
        string param = (string)args["param"] ?? string.Empty;
        JObject value = Tables.ItemValue(kind);
        var chests = s.player.data["chestList"] as JArray;
        int index;
        bool atChest = int.TryParse(param, out index) && chests != null && index >= 0 && index < chests.Count && chests[index].Type == JTokenType.Object;
        switch (kind["type"])
        {
            case "chatpaint":
                int.TryParse(param, out index);
                Dictionary<string, string> colour = Tables.Row("chatpaintconfig", index);
                if (colour == null || num != Tables.Int(colour, "cost"))
                    return "item-not-useable";
                if (!Inventory.TakeItem(s, entry, num))
                    return "item-not-enough";
                var effect = (JObject)s.player.data["effect"];
                effect["chatpaint"] = new JObject { ["item"] = index, ["expire"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Tables.Int(colour, "time") };
                s.UpdatePlayer("effect", effect);
                return null;
            case "crasher":
                if (!atChest)
                    return "chest-not-found";
                if (!Inventory.TakeItem(s, entry, 1))
                    return "item-not-enough";
                chests[index] = JValue.CreateNull();
                s.UpdatePlayer("chestList", chests);
                return null;
            case "chestkey":
                if (!atChest)
                    return "chest-not-found";
                var chest = (JObject)chests[index];
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                double hours = chest["unlock"] == null || chest["unlock"].Type == JTokenType.Null
                    ? Tables.Double(Tables.Row("chestconfig", (int)chest["level"]), "time")
                    : Math.Max(0, (long)chest["unlock"] - now) / 3600.0;
                int keys = (int)Math.Ceiling(hours / ((double?)value["time"] ?? 3));
                if (keys > 0 && !Inventory.TakeItem(s, entry, keys))
                    return "item-not-enough";
                // Opened: its unlock time has passed.
                chest["unlock"] = now - 1;
                s.UpdatePlayer("chestList", chests);
                return null;
            case "coupon":
            case "goldbag":
                if (!Inventory.TakeItem(s, entry, num))
                    return "item-not-enough";
                foreach (string currency in new[] { "gold", "crystal" })
                    if (value[currency] != null)
                        s.UpdatePlayer(currency, Inventory.Num(s, currency) + (int)value[currency] * num);
                return null;
        }
        return "item-not-useable";
    }

    /// <summary>
    /// {id, num}: sells num of a held item for its sale price in gold (equipment: times its level).
    /// </summary>
    static string SaleItem(Session s, JObject args)
    {
        JObject entry = Inventory.FindItem(s, (string)args["id"]);
        Dictionary<string, string> kind = entry == null ? null : Tables.Row("itemconfig", (int)entry["item"]);
        if (kind == null)
            return "item-not-found";
        int num = Math.Max(1, (int?)args["num"] ?? 1);
        int price = Tables.Int(kind, "sale") * (kind["type"] == "equipment" ? Math.Max(1, (int?)entry["level"] ?? 1) : 1) * num;
        if (price <= 0 || (int?)entry["equipped"] > 0)
            return "item-not-saleable";
        if (!Inventory.TakeItem(s, entry, num))
            return "item-not-enough";
        s.UpdatePlayer("gold", Inventory.Num(s, "gold") + price);
        return null;
    }

    /// <summary>
    /// {id}: sends a red packet to the player's clan: it gets a code and its value's num shares,
    /// each worth 10 crystal, taken from the clan's messages. Only a clan member can send one, and only once.
    /// </summary>
    static string RedPacket(Session s, JObject args)
    {
        JObject entry = Inventory.FindItem(s, (string)args["id"]);
        Dictionary<string, string> kind = entry == null ? null : Tables.Row("itemconfig", (int)entry["item"]);
        if (kind == null || kind["type"] != "redpacket")
            return "item-not-found";
        if (Inventory.Num(s, "guildId") <= 0)
            return "clan-redpacket-limit";
        if (!string.IsNullOrEmpty((string)entry["code"]))
            return "redpacket-sent";
        int shares = (int?)Tables.ItemValue(kind)["num"] ?? 1;
        const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        var random = new Random();
        entry["code"] = new string(Enumerable.Range(0, 6).Select(i => letters[random.Next(letters.Length)]).ToArray());
        entry["red_total"] = shares;
        entry["red_num"] = shares;
        entry["bonus"] = "c|10";
        Inventory.PushItems(s, entry);
        PostGuildMessage(GuildOf(s.player), s.player, 23, new JObject { ["bonus"] = entry["bonus"], ["num"] = shares });
        return null;
    }

    /// <summary>
    /// {ids}: breaks the player's unequipped equipment into essence (item 31): its essence times
    /// equip_compose_factor to the power of its level, times equip_decompose_factor, truncated; in
    /// float, as the client shows it (10 x 9 x 0.7 is 63).
    /// </summary>
    static string EquipDecompose(Session s, JObject args)
    {
        var entries = new List<JObject>();
        foreach (JToken id in (JArray)args["ids"] ?? new JArray())
        {
            JObject entry = Inventory.FindItem(s, (string)id);
            Dictionary<string, string> kind = entry == null ? null : Tables.Row("itemconfig", (int)entry["item"]);
            if (kind == null || kind["type"] != "equipment" || (int?)entry["equipped"] > 0 || entries.Contains(entry))
                return "item-not-found";
            entries.Add(entry);
        }
        if (entries.Count == 0)
            return "item-not-found";
        float compose = (float)Tables.GameConfig("equip_compose_factor", 3), decompose = (float)Tables.GameConfig("equip_decompose_factor", 0.7);
        int essence = 0;
        foreach (JObject entry in entries)
        {
            Dictionary<string, string> equipment = Tables.Row("equipmentconfig", (int)entry["item"]);
            essence += (int)(Tables.Int(equipment, "essence") * (float)Math.Pow(compose, (int?)entry["level"] ?? 1) * decompose);
            Inventory.TakeItem(s, entry, (int)entry["num"]);
        }
        Inventory.GiveItem(s, 31, essence);
        return null;
    }

    /// <summary>
    /// {msg}: a world message for the speaker product's crystal price.
    /// </summary>
    static string Speaker(Session s, JObject args)
    {
        string msg = ((string)args["msg"] ?? string.Empty).Trim();
        if (msg.Length < 2)
            return "type-des";
        if (!Inventory.Spend(s, "crystal", Tables.Int(Tables.Row("shopconfig", 8), "crystal")))
            return "not-enough-crystal";
        Console.WriteLine("[speaker] {0}: {1}", s.player.data["nickname"], msg);
        return null;
    }

}

/// <summary>
/// A player's resources (gold, crystal, ...) and package, changed and pushed to the client.
/// </summary>
static class Inventory
{
    static int nextItemUid = 1;

    public static int Num(Session s, string key)
    {
        return (int?)s.player.data[key] ?? 0;
    }

    public static bool Spend(Session s, string currency, int price)
    {
        if (Num(s, currency) < price)
            return false;
        s.UpdatePlayer(currency, Num(s, currency) - price);
        return true;
    }

    public static JArray Package(Session s)
    {
        if (!(s.player.data["package"] is JArray))
            s.player.data["package"] = new JArray();
        return (JArray)s.player.data["package"];
    }

    public static JObject FindItem(Session s, string uid)
    {
        return Package(s).OfType<JObject>().FirstOrDefault(e => (string)e["id"] == uid);
    }

    public static int ItemCount(Session s, int item)
    {
        return Package(s).OfType<JObject>().Where(e => (int)e["item"] == item).Sum(e => (int)e["num"]);
    }

    /// <summary>
    /// Adds num of an item kind: onto the stack the player holds, or as a new entry (each piece of
    /// equipment is an entry of its own, at level 1).
    /// </summary>
    public static void GiveItem(Session s, int item, int num)
    {
        bool equipment = Tables.Row("itemconfig", item)?["type"] == "equipment";
        JObject entry = equipment ? null : Package(s).OfType<JObject>().FirstOrDefault(e => (int)e["item"] == item);
        if (entry == null)
        {
            for (int i = 0; i < (equipment ? num : 1); i++)
            {
                entry = new JObject { ["id"] = "it" + nextItemUid++, ["item"] = item, ["num"] = equipment ? 1 : num, ["level"] = 1, ["expire"] = 0, ["equipped"] = 0 };
                Package(s).Add(entry);
                PushItems(s, entry);
            }
            return;
        }
        entry["num"] = (int)entry["num"] + num;
        PushItems(s, entry);
    }

    /// <summary>Takes num from an entry (none when it holds fewer); an emptied entry leaves the package.</summary>
    public static bool TakeItem(Session s, JObject entry, int num)
    {
        if ((int)entry["num"] < num)
            return false;
        entry["num"] = (int)entry["num"] - num;
        if ((int)entry["num"] <= 0)
            Package(s).Remove(entry);
        PushItems(s, entry);
        return true;
    }

    public static void PushItems(Session s, JObject entry)
    {
        s.Update(new JObject { ["playerData"] = new JObject { ["items"] = new JArray(entry.DeepClone()) } });
    }

}

/// <summary>
/// The config tables sent to the client (Config.tables), read as rows by column name.
/// </summary>
static class Tables
{
    public static JObject ItemValue(Dictionary<string, string> kind)
    {
        string value;
        return kind.TryGetValue("value", out value) && value.Length > 0 ? JObject.Parse(value) : new JObject();
    }

    public static double GameConfig(string id, double defaultValue)
    {
        Dictionary<string, string> row = Rows("gameconfig").FirstOrDefault(r => r["id"] == id);
        return row == null ? defaultValue : Double(row, "value");
    }

    public static Dictionary<string, string> Row(string table, int id)
    {
        return Rows(table).FirstOrDefault(r => Int(r, "id") == id);
    }

    public static int Int(Dictionary<string, string> row, string column)
    {
        return (int)Double(row, column);
    }

    public static double Double(Dictionary<string, string> row, string column)
    {
        string cell;
        double value;
        return row != null && row.TryGetValue(column, out cell) && double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    /// <summary>A table's rows by column name (cells may be quoted, "" a quote inside).</summary>
    public static List<Dictionary<string, string>> Rows(string table)
    {
        var rows = new List<List<string>>();
        string text = (string)Config.tables[table] ?? string.Empty;
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i <= text.Length; i++)
        {
            char c = i < text.Length ? text[i] : '\n';
            if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"')
            {
                cell.Append('"');
                i++;
            }
            else if (c == '"')
                quoted = !quoted;
            else if (quoted || c != ',' && c != '\n' && c != '\r')
                cell.Append(c);
            else if (c != '\r')
            {
                row.Add(cell.ToString());
                cell.Length = 0;
                if (c == '\n')
                {
                    if (row.Count > 1 || row[0].Length > 0)
                        rows.Add(row);
                    row = new List<string>();
                }
            }
        }
        return rows.Skip(1).Select(r => rows[0].Select((name, i) => new { name, i })
            .ToDictionary(x => x.name, x => x.i < r.Count ? r[x.i] : string.Empty)).ToList();
    }
}
