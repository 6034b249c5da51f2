// Stand-in for the analytics SDK's Tracking component: see README.md. It records each event in
// `events`, one line each, and sends nothing anywhere.
using System.Collections.Generic;
using UnityEngine;

public class Tracking : MonoBehaviour
{
    public static readonly List<string> events = new List<string>();

    public string appId { get; private set; }
    public string channel { get; private set; }

    public void Init(string appId, string channel, bool deviceAccount, bool enableLog)
    {
        this.appId = appId;
        this.channel = channel;
        Record("init " + appId + " " + channel);
    }

    public static void Event(string eventId, string label)
    {
        Record("event " + eventId + " " + label);
    }

    public static void Buy(string item, int amount, int price)
    {
        Record("buy " + item + " " + amount + " " + price);
    }

    public static void Use(string item, int amount, int price)
    {
        Record("use " + item + " " + amount + " " + price);
    }

    public static void Bonus(int amount, int source)
    {
        Record("bonus crystal " + amount + " " + source);
    }

    public static void Bonus(string item, int amount, int price, int source)
    {
        Record("bonus " + item + " " + amount + " " + price + " " + source);
    }

    static void Record(string line)
    {
        lock (events)
            events.Add(line);
    }
}
