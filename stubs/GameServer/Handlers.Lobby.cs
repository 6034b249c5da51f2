// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The lobby's commands: the chest slots (a slot holds a chest or null): unlock over time, open
/// when unlocked or by crystals (keys are items: USE_ITEM); the embattle levels' rewards.
/// </summary>
static partial class Handlers
{
    static readonly Random random = new Random();

    static partial void AddLobby()
    {
        table[SocketCmd.UNLOCK_CHEST] = UnlockChest;
        table[SocketCmd.OPEN_CHEST_BY_CRYSTAL] = OpenChestByCrystal;
        table[SocketCmd.LEVEL_FINISH] = LevelFinish;
        AddMatches();
    }

    static partial void AddMatches();

    static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>The rows of a config table, each a column name to cell text.</summary>
    public static List<Dictionary<string, string>> Rows(string name)
    {
        var rows = new List<Dictionary<string, string>>();
        string[] lines = ((string)Config.tables[name] ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToArray();
        if (lines.Length == 0)
            return rows;
        string[] head = Cells(lines[0]);
        foreach (string line in lines.Skip(1))
        {
            string[] cells = Cells(line);
            var row = new Dictionary<string, string>();
            for (int i = 0; i < head.Length; i++)
                row[head[i]] = i < cells.Length ? cells[i] : string.Empty;
            rows.Add(row);
        }
        return rows;
    }

    // A CSV line's cells; a quoted cell may hold commas ("" for a quote).
    static string[] Cells(string line)
    {
        var cells = new List<string>();
        var cell = new System.Text.StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                cell.Append(line[++i]);
            else if (c == '"')
                quoted = !quoted;
            else if (c == ',' && !quoted)
            {
                cells.Add(cell.ToString());
                cell.Clear();
            }
            else
                cell.Append(c);
        }
        cells.Add(cell.ToString());
        return cells.ToArray();
    }

    static float Number(string text, float fallback = 0f)
    {
        float value;
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
    }

    public static float GameConfig(string key, float fallback)
    {
        var row = Rows("gameconfig").Find(r => r["id"] == key);
        return row == null ? fallback : Number(row["value"], fallback);
    }

    static JArray Chests(Session s)
    {
        var list = s.player.data["chestList"] as JArray;
        if (list == null)
            s.player.data["chestList"] = list = new JArray();
        return list;
    }

    static JObject Chest(Session s, JObject args)
    {
        JArray list = Chests(s);
        int index = (int?)args["index"] ?? -1;
        return index >= 0 && index < list.Count ? list[index] as JObject : null;
    }

    static long? UnlockAt(JObject chest)
    {
        return chest["unlock"] == null || chest["unlock"].Type == JTokenType.Null ? (long?)null : (long)chest["unlock"];
    }

    /// <summary>Seconds until the chest opens by itself: its whole time (chestconfig, hours) while locked.</summary>
    public static double ChestSecondsLeft(JObject chest)
    {
        long? unlock = UnlockAt(chest);
        if (unlock == null)
        {
            var row = Rows("chestconfig").Find(r => r["id"] == (string)chest["level"]);
            return Number(row == null ? null : row["time"]) * 3600.0;
        }
        return Math.Max(0, unlock.Value - Now());
    }

    /// <summary>
    /// {index}: starts a locked chest's unlock; only one chest unlocks at a time.
    /// </summary>
    static string UnlockChest(Session s, JObject args)
    {
        JObject chest = Chest(s, args);
        if (chest == null)
            return "chest-not-exist";
        if (UnlockAt(chest) != null)
            return "chest-unlocking";
        if (Chests(s).OfType<JObject>().Any(c => UnlockAt(c) > Now()))
            return "other-chest-unlocking";
        chest["unlock"] = Now() + (long)Math.Ceiling(ChestSecondsLeft(chest));
        s.UpdatePlayer("chestList", Chests(s));
        return null;
    }

    /// <summary>
    /// {index}: opens the chest: free once unlocked, else for chest_crystal_per_hour crystals an
    /// hour left (an hour begun counts whole).
    /// </summary>
    static string OpenChestByCrystal(Session s, JObject args)
    {
        JObject chest = Chest(s, args);
        if (chest == null)
            return "chest-not-exist";
        int price = (int)Math.Ceiling(ChestSecondsLeft(chest) / 3600.0 * GameConfig("chest_crystal_per_hour", 10));
        if ((int)s.player.data["crystal"] < price)
            return "not-enough-crystal";
        s.player.data["crystal"] = (int)s.player.data["crystal"] - price;
        OpenChest(s, chest);
        return null;
    }

    /// <summary>
    /// Empties the chest's slot and gives its certain drops (chestbonusconfig rows whose
    /// chance at its level is 1): pct of the arena's chest value, ±20%.
    /// </summary>
    static void OpenChest(Session s, JObject chest)
    {
        int level = (int)chest["level"];
        var arena = Rows("arenaconfig").Find(r => r["id"] == (string)chest["arena"]) ?? Rows("arenaconfig").FirstOrDefault();
        string[] values = arena == null ? new string[0] : arena["chest"].Split('|');
        float value = level >= 1 && level <= values.Length ? Number(values[level - 1]) : 0f;
        var reward = new JObject();
        foreach (var row in Rows("chestbonusconfig"))
        {
            string[] probs = row["prob"].Split('|');
            if (level > probs.Length || Number(probs[level - 1]) < 1f || (row["name"] != "gold" && row["name"] != "crystal"))
                continue;
            int amount = Math.Max(1, (int)(Number(row["pct"]) * value * (0.8 + 0.4 * random.NextDouble())));
            reward[row["name"]] = amount;
            s.player.data[row["name"]] = (int)s.player.data[row["name"]] + amount;
        }
        chest.Replace(JValue.CreateNull());
        s.Update(new JObject
        {
            ["playerData"] = new JObject
            {
                ["chestList"] = Chests(s).DeepClone(),
                ["gold"] = s.player.data["gold"],
                ["crystal"] = s.player.data["crystal"],
                ["showreward"] = reward,
            },
        });
    }

    /// <summary>
    /// {level}: an embattle level won (embattleconfig); the first win gives its reward (g|N gold,
    /// c|N crystal), recorded in levelData as finished (rank) and rewarded (rwd).
    /// </summary>
    static string LevelFinish(Session s, JObject args)
    {
        string level = (string)args["level"];
        var row = Rows("embattleconfig").Find(r => r["id"] == level);
        if (row == null)
            return "level-not-exist";
        var levels = (JObject)(s.player.data["levelData"] ?? (s.player.data["levelData"] = new JObject()));
        var data = new JObject { ["playerData"] = new JObject() };
        if (levels[level] == null)
        {
            foreach (string item in row["reward"].Split('#').Where(i => i.Contains('|')))
            {
                string[] pair = item.Split('|');
                string key = pair[0] == "g" ? "gold" : pair[0] == "c" ? "crystal" : pair[0];
                if (key != "gold" && key != "crystal")
                    continue;
                s.player.data[key] = (int)s.player.data[key] + (int)Number(pair[1]);
                data["playerData"][key] = s.player.data[key];
            }
        }
        levels[level] = new JObject { ["rank"] = 1, ["rwd"] = 1 };
        data["playerData"]["levelData+"] = new JObject { [level] = levels[level].DeepClone() };
        s.Update(data);
        return null;
    }
}
