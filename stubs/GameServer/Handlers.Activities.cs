// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The activities: the daily check-in wheel (wheelconfig) and its chips, the check-in tasks
/// (signintaskconfig, kept in activity "14"), the daily tasks (dailytaskconfig, reset each day),
/// the achievements (achievementconfig), the level tasks (leveltaskconfig, activity "15"), the
/// holiday login track and top-up milestones (activity type 8), the raffle, the share rewards,
/// and the troop products (shopconfig type "troop") that the buy-troop tutorial leads to. A day
/// is the client's: server time (UTC+8) shifted by the player's tzOffset.
/// </summary>
static partial class Handlers
{
    // The raffle round all players buy shares of, and the round number.
    static JObject snatch;
    static int snatchRound;
    static JObject lastWinner = new JObject { ["id"] = 0, ["name"] = string.Empty };

    static partial void AddActivities()
    {
        table[SocketCmd.CHECK_IN] = CheckIn;
        table[SocketCmd.DAILY_CHIP_REFRESH] = DailyChipRefresh;
        table[SocketCmd.CHECKIN_TASK] = CheckinTask;
        table[SocketCmd.DAILY_BONUS] = DailyBonus;
        table[SocketCmd.ACHIEVE_BONUS] = AchieveBonus;
        table[SocketCmd.ACTIVITY] = Activity;
        table[SocketCmd.GET_SNATCH] = GetSnatch;
        table[SocketCmd.PAY_SNATCH] = PaySnatch;
        table[SocketCmd.GAIN_SHARE_REWARD] = GainShareReward;
        Handler purchase = table[SocketCmd.PURCHASE];
        table[SocketCmd.PURCHASE] = (s, args) =>
        {
            Dictionary<string, string> product = Tables.Row("shopconfig", (int)args["product"]);
            return product != null && product["type"] == "troop" ? BuyTroop(s, product, (string)args["currency"]) : purchase(s, args);
        };
    }

    /// <summary>The client's day of a server time (epoch seconds).</summary>
    static DateTime Day(JObject player, long time)
    {
        return DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime.AddHours(((int?)player["tzOffset"] ?? 0) - 8).Date;
    }

    static DateTime Day(Session s, long time)
    {
        return Day(s.player.data, time);
    }

    static JObject Obj(JObject player, string key)
    {
        if (!(player[key] is JObject))
            player[key] = new JObject();
        return (JObject)player[key];
    }

    static JObject Obj(Session s, string key)
    {
        return Obj(s.player.data, key);
    }

    /// <summary>A reward "kind|num#kind|num" (g gold, c crystal, itemN items, troop|id a troop) given and pushed.</summary>
    static JObject Give(Session s, string bonus)
    {
        var reward = new JObject();
        foreach (string part in bonus.Split('#'))
        {
            string[] pair = part.Split('|');
            int num = int.Parse(pair[1]);
            string currency = pair[0] == "g" ? "gold" : pair[0] == "c" ? "crystal" : null;
            if (currency != null)
            {
                s.UpdatePlayer(currency, Inventory.Num(s, currency) + num);
                reward[currency] = (int?)reward[currency] + num ?? num;
            }
            else if (pair[0] == "troop")
            {
                GiveTroop(s, num);
                reward[num.ToString()] = 1;
            }
            else if (pair[0].StartsWith("item"))
            {
                Inventory.GiveItem(s, int.Parse(pair[0].Substring(4)), num);
                reward[pair[0]] = num;
            }
        }
        return reward;
    }

    static void ShowReward(Session s, JObject reward)
    {
        s.Update(new JObject { ["playerData"] = new JObject { ["showreward"] = reward } });
    }

    static void GiveTroop(Session s, int troop)
    {
        JObject troops = Obj(s, "troopsInfo");
        if (troops[troop.ToString()] == null)
            troops[troop.ToString()] = new JObject { ["id"] = troop, ["total"] = 0, ["recent"] = new JArray() };
        s.UpdatePlayer("troopsInfo", troops);
    }

    /// <summary>A troop product: its gold price for the troop, once.</summary>
    static string BuyTroop(Session s, Dictionary<string, string> product, string currency)
    {
        int troop = Tables.Int(product, "value");
        if (Obj(s, "troopsInfo")[troop.ToString()] != null)
            return "troop-owned";
        string key = currency == "(c)" ? "crystal" : "gold";
        if (!Inventory.Spend(s, key, Tables.Int(product, key)))
            return "not-enough-" + key;
        GiveTroop(s, troop);
        ShowReward(s, new JObject { [troop.ToString()] = 1 });
        return null;
    }

    /// <summary>
    /// {index}: once a day, a prize of the wheel drawn at random (its id, as playerData.index too), shown
    /// by ON_CHECK_IN {index, checkInReward}. The check-in counts toward the daily "checkin" task.
    /// </summary>
    static string CheckIn(Session s, JObject args)
    {
        long? last = (long?)s.player.data["checkInAt"];
        if (last != null && Day(s, last.Value) >= Day(s, Now()))
            return "checked-in";
        var wheel = Tables.Rows("wheelconfig");
        var prize = wheel[random.Next(wheel.Count)];
        JObject reward = Give(s, prize["prize"]);
        s.player.data["checkInAt"] = Now();
        s.player.data["totalCheckIn"] = ((int?)s.player.data["totalCheckIn"] ?? 0) + 1;
        s.Update(new JObject
        {
            ["playerData"] = new JObject
            {
                ["checkInAt"] = Now(),
                ["totalCheckIn"] = s.player.data["totalCheckIn"],
                ["index"] = Tables.Int(prize, "id"),
            },
        });
        Progress(s.player, "checkin", 1);
        s.Push(SocketCmd.ON_CHECK_IN, new JObject { ["index"] = Tables.Int(prize, "id"), ["checkInReward"] = reward });
        return null;
    }

    /// <summary>Three other troops offered as the check-in's chips, for daily_chip_refresh_crystal crystals.</summary>
    static string DailyChipRefresh(Session s, JObject args)
    {
        if (!Inventory.Spend(s, "crystal", (int)Tables.GameConfig("daily_chip_refresh_crystal", 20)))
            return "not-enough-crystal";
        var troops = Tables.Rows("troopconfig").Where(r => r["hidden"] != "1" && Tables.Int(r, "id") < 1000).Select(r => Tables.Int(r, "id"))
            .OrderBy(t => random.Next()).Take(3);
        s.UpdatePlayer("dailyChip", new JArray(troops));
        return null;
    }

    static JObject Record(Session s, string activity)
    {
        JObject all = Obj(s, "activity");
        if (!(all[activity] is JObject))
            all[activity] = new JObject();
        return (JObject)all[activity];
    }

    /// <summary>{id}: a check-in task's bonus, once its total of check-ins is reached.</summary>
    static string CheckinTask(Session s, JObject args)
    {
        var task = Tables.Rows("signintaskconfig").FirstOrDefault(r => r["id"] == (string)args["id"]);
        if (task == null)
            return "task-not-found";
        JObject record = Record(s, "14");
        if (record[task["id"]] != null)
            return "bonus-received";
        if (((int?)s.player.data["totalCheckIn"] ?? 0) < Tables.Int(task, "value"))
            return "task-unfinished";
        record[task["id"]] = new JObject { ["ra"] = Now() };
        JObject reward = Give(s, task["bonus"]);
        s.UpdatePlayer("activity", Obj(s, "activity"));
        ShowReward(s, reward);
        return null;
    }

    /// <summary>The daily tasks, emptied when their day is over.</summary>
    static JObject DailyTasks(JObject player)
    {
        JObject daily = Obj(player, "dailyTask");
        if (!(daily["data"] is JObject) || Day(player, (long?)daily["refreshAt"] ?? 0) < Day(player, Now()))
        {
            daily["refreshAt"] = Now();
            daily["data"] = new JObject();
        }
        return daily;
    }

    /// <summary>Adds to the progress [count, finished] of today's daily tasks of a type.</summary>
    static void Progress(Player p, string type, int add)
    {
        JObject data = (JObject)DailyTasks(p.data)["data"];
        foreach (var task in Tables.Rows("dailytaskconfig").Where(r => r["type"] == type))
        {
            var entry = data[task["id"]] as JArray ?? new JArray(0, 0);
            entry[0] = (int)entry[0] + add;
            data[task["id"]] = entry;
        }
        p.session?.UpdatePlayer("dailyTask", p.data["dailyTask"]);
    }

    /// <summary>
    /// Before a login's state is sent: the daily tasks of a day that is over are emptied.
    /// </summary>
    static partial void BeforeLogin(Player player)
    {
        DailyTasks(player.data);
    }

    /// <summary>
    /// {id}: a daily task's bonus, once a day: a member task for members (memberAt ahead), any
    /// other once its count reaches the condition.
    /// </summary>
    static string DailyBonus(Session s, JObject args)
    {
        var task = Tables.Rows("dailytaskconfig").FirstOrDefault(r => r["id"] == (string)args["id"]);
        if (task == null)
            return "task-not-found";
        JObject data = (JObject)DailyTasks(s.player.data)["data"];
        var entry = data[task["id"]] as JArray;
        if (task["isMember"] == "1")
        {
            if (((long?)s.player.data["memberAt"] ?? 0) <= Now())
                return "need-membership";
            if (entry != null)
                return "bonus-received";
            entry = new JArray(1, 0);
        }
        else if (entry == null || (int)entry[0] < Tables.Int(task, "condition"))
            return "task-unfinished";
        else if ((int)entry[1] == 1)
            return "bonus-received";
        entry[1] = 1;
        data[task["id"]] = entry;
        JObject reward = Give(s, task["bonus"]);
        s.UpdatePlayer("dailyTask", s.player.data["dailyTask"]);
        ShowReward(s, reward);
        return null;
    }

    /// <summary>An achievement's value as the client counts it (PlayerData.AchieveValue).</summary>
    static int AchieveValue(Session s, string type)
    {
        JObject data = s.player.data;
        switch (type)
        {
            case "lv":
                return Math.Min(30, (int)(Math.Sqrt(2 * Inventory.Num(s, "exp") + 0.25) - 0.5) + 1);
            case "1v1":
                return Inventory.Num(s, "win1v1");
            case "2v2":
                return Inventory.Num(s, "win2v2");
            case "like":
                return Inventory.Num(s, "good");
            case "checkin":
                return Inventory.Num(s, "totalCheckIn");
            case "hero":
                return Obj(s, "heroList").Properties().Count(p => (int?)p.Value["level"] > 0);
            case "troop":
                return Obj(s, "troopsInfo").Count;
        }
        return 0;
    }

    /// <summary>
    /// {id, key}: the bonus of an achievement's tier key (a target value), once reached and not yet
    /// taken; tiers are taken in order, recorded as "{id}_{tier index}". A plain number is crystals.
    /// </summary>
    static string AchieveBonus(Session s, JObject args)
    {
        var config = Tables.Rows("achievementconfig").FirstOrDefault(r => r["id"] == (string)args["id"]);
        if (config == null)
            return "achievement-not-found";
        JObject tiers = JObject.Parse(config["bonus"]);
        string key = (string)args["key"];
        int index = tiers.Properties().Select(p => p.Name).ToList().IndexOf(key);
        JObject taken = Obj(s, "achievement");
        if (index < 0 || Enumerable.Range(0, index).Any(i => taken[config["id"] + "_" + i] == null))
            return "achievement-not-found";
        if (taken[config["id"] + "_" + index] != null)
            return "bonus-received";
        if (AchieveValue(s, config["type"]) < int.Parse(key))
            return "task-unfinished";
        taken[config["id"] + "_" + index] = 1;
        string bonus = (string)tiers[key];
        JObject reward = Give(s, bonus.Contains("|") ? bonus : "c|" + bonus);
        s.UpdatePlayer("achievement", taken);
        ShowReward(s, reward);
        return null;
    }

    /// <summary>
    /// {type, key, value}: type 8 "login" takes the holiday's next daily bonus (one a day, 7 at
    /// most), "charge" the top-up milestone value once the holiday's top-ups reach it; type 15 takes
    /// the level task key once the player's level reaches it.
    /// </summary>
    static string Activity(Session s, JObject args)
    {
        int type = (int)args["type"];
        string key = (string)args["key"];
        var info = Tables.Rows("activityconfig").FirstOrDefault(r => Tables.Int(r, "type") == type);
        if (info == null)
            return "activity-over";
        JObject record = Record(s, info["id"]);
        JObject reward;
        if (type == 8 && key == "login")
        {
            var bonus = JArray.Parse(info["value1"]);
            var login = record["login"] as JObject ?? new JObject { ["days"] = 0, ["dt"] = 0 };
            int days = (int)login["days"];
            if (days >= bonus.Count || days > 0 && Day(s, (long)login["dt"]) >= Day(s, Now()))
                return "bonus-received";
            reward = Give(s, (string)bonus[days]);
            record["login"] = new JObject { ["days"] = days + 1, ["dt"] = Now() };
        }
        else if (type == 8 && key == "charge")
        {
            int milestone = (int)args["value"];
            var bonus = JObject.Parse(info["value2"])[milestone.ToString()] as JObject;
            var charge = record["charge"] as JObject ?? new JObject { ["value"] = 0, ["get"] = new JArray() };
            if (bonus == null)
                return "activity-over";
            if (((JArray)charge["get"]).Any(g => (int)g == milestone))
                return "bonus-received";
            if ((int)charge["value"] < milestone)
                return "task-unfinished";
            ((JArray)charge["get"]).Add(milestone);
            record["charge"] = charge;
            reward = Give(s, string.Join("#", bonus.Properties().Select(p => p.Name + "|" + p.Value)));
        }
        else if (type == 15)
        {
            var task = Tables.Rows("leveltaskconfig").FirstOrDefault(r => r["id"] == key);
            if (task == null)
                return "task-not-found";
            if (record[key] != null)
                return "bonus-received";
            if (AchieveValue(s, "lv") < Tables.Int(task, "level"))
                return "task-unfinished";
            record[key] = Now();
            reward = Give(s, task["bonus"]);
        }
        else
            return "not-supported";
        s.UpdatePlayer("activity", Obj(s, "activity"));
        ShowReward(s, reward);
        return null;
    }

    /// <summary>A new raffle round: snatch_item (item_count) for snatch_num shares of snatch_price crystals.</summary>
    static JObject NewSnatch()
    {
        return new JObject
        {
            ["id"] = ++snatchRound,
            ["prize"] = new JObject
            {
                ["item"] = (string)Tables.Rows("gameconfig").Where(r => r["id"] == "snatch_item").Select(r => r["value"]).FirstOrDefault() ?? "41_5",
                ["num"] = (int)Tables.GameConfig("snatch_num", 10),
                ["price"] = (int)Tables.GameConfig("snatch_price", 5),
            },
            ["payNum"] = 0,
            ["playerPay"] = new JObject(),
            ["lastWinner"] = lastWinner.DeepClone(),
            ["createAt"] = Now(),
            ["enable"] = true,
        };
    }

    /// <summary>The raffle as this player sees it (selfPay its own shares), in serverData.</summary>
    static void PushSnatch(Session s)
    {
        var info = (JObject)snatch.DeepClone();
        var own = snatch["playerPay"][s.player.id.ToString()];
        info["selfPay"] = own == null ? 0 : (int)own["num"];
        s.Update(new JObject { ["serverData"] = new JObject { ["snatchInfo"] = info } });
    }

    static string GetSnatch(Session s, JObject args)
    {
        if (snatch == null)
            snatch = NewSnatch();
        PushSnatch(s);
        return null;
    }

    /// <summary>
    /// {id, num}: buys num shares of the round id for their crystals. The last share sold draws the
    /// winner (each share a chance), who gets the prize; a new round starts, and the other players
    /// on line are told to fetch it.
    /// </summary>
    static string PaySnatch(Session s, JObject args)
    {
        if (snatch == null || (int)snatch["id"] != (int)args["id"])
            return "snatch-over";
        int num = (int)args["num"], free = (int)snatch["prize"]["num"] - (int)snatch["payNum"];
        if (num <= 0 || num > free)
            return "snatch-not-enough";
        if (!Inventory.Spend(s, "crystal", num * (int)snatch["prize"]["price"]))
            return "not-enough-crystal";
        var pays = (JObject)snatch["playerPay"];
        string pid = s.player.id.ToString();
        var own = pays[pid] as JObject ?? new JObject { ["name"] = s.player.data["nickname"], ["num"] = 0 };
        own["num"] = (int)own["num"] + num;
        own["index"] = (int)snatch["payNum"];
        pays[pid] = own;
        snatch["payNum"] = (int)snatch["payNum"] + num;
        if (num == free)
        {
            int ticket = random.Next((int)snatch["payNum"]);
            var winner = pays.Properties().First(p => (ticket -= (int)p.Value["num"]) < 0);
            Player won = Players.Find(p => p.id.ToString() == winner.Name);
            string[] prize = ((string)snatch["prize"]["item"]).Split('_');
            if (won.session != null)
            {
                Inventory.GiveItem(won.session, int.Parse(prize[0]), prize.Length > 1 ? int.Parse(prize[1]) : 1);
                ShowReward(won.session, new JObject { ["item" + prize[0]] = prize.Length > 1 ? int.Parse(prize[1]) : 1 });
            }
            lastWinner = new JObject { ["id"] = won.id, ["name"] = won.data["nickname"] };
            snatch = NewSnatch();
            Players.Find(p =>
            {
                if (p.session != null && p != s.player)
                    p.session.Update(new JObject { ["serverData"] = new JObject { ["snatchUpdate"] = true } });
                return false;
            });
        }
        PushSnatch(s);
        return null;
    }

    /// <summary>The gold and crystal that the player's recruits earned it, taken once.</summary>
    static string GainShareReward(Session s, JObject args)
    {
        JObject share = Obj(s, "shareRewards");
        int gold = (int?)share["recruitGold"] ?? 0, crystal = (int?)share["recruitCrystal"] ?? 0;
        if (gold <= 0 && crystal <= 0)
            return "no-share-reward";
        share["totalRecruitGold"] = ((int?)share["totalRecruitGold"] ?? 0) + gold;
        share["totalRecruitCrystal"] = ((int?)share["totalRecruitCrystal"] ?? 0) + crystal;
        share["recruitGold"] = 0;
        share["recruitCrystal"] = 0;
        JObject reward = Give(s, "g|" + gold + "#c|" + crystal);
        s.UpdatePlayer("shareRewards", share);
        ShowReward(s, reward);
        return null;
    }
}
