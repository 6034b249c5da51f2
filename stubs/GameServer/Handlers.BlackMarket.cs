// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// The black market (activity type 12): with --black-market a new player's market opens, its
/// record {time, items} holding the opening time and every offer of blackmarketconfig; for the
/// activity's "expiry" minutes an offer is bought (PURCHASE of its id) for its price.
/// </summary>
static partial class Handlers
{
    static partial void AddBlackMarket()
    {
        Handler purchase = table[SocketCmd.PURCHASE];
        table[SocketCmd.PURCHASE] = (s, args) =>
        {
            Dictionary<string, string> offer = Tables.Row("blackmarketconfig", (int)args["product"]);
            return offer != null ? BuyOffer(s, offer) : purchase(s, args);
        };
    }

    static Dictionary<string, string> Market()
    {
        return Tables.Rows("activityconfig").FirstOrDefault(r => Tables.Int(r, "type") == 12);
    }

    public static void OpenBlackMarket(Player player)
    {
        Dictionary<string, string> info = Market();
        if (Program.blackMarket && info != null)
            Obj(player.data, "activity")[info["id"]] = new JObject { ["time"] = Now(), ["items"] = new JArray(Tables.Rows("blackmarketconfig").Select(r => Tables.Int(r, "id"))) };
    }

    static string BuyOffer(Session s, Dictionary<string, string> offer)
    {
        Dictionary<string, string> info = Market();
        var market = info == null ? null : Obj(s, "activity")[info["id"]] as JObject;
        if (market == null || (long)market["time"] + 60 * (int)JObject.Parse(info["value1"])["expiry"] < Now()
            || !((JArray)market["items"]).Any(i => (int)i == Tables.Int(offer, "id")))
            return "activity-over";
        string currency = offer["pricetype"] == "(g)" ? "gold" : "crystal";
        if (!Inventory.Spend(s, currency, Tables.Int(offer, "price")))
            return "not-enough-" + currency;
        Inventory.GiveItem(s, Tables.Int(offer, "item"), Tables.Int(offer, "num"));
        return null;
    }
}
