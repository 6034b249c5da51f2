using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Round trips to hosts (ICMP echo), measured in the background: GetPing gives the last one in ms,
/// or -1 while none has come back, and starts a new measure once the last is PING_INTERVAL old.
/// </summary>
public class PingCenter : MonoSingleton<PingCenter>
{
    const float PING_INTERVAL = 5f;
    const int TIMEOUT_MS = 2000;

    class Entry
    {
        public long ms = -1;
        public float time = -PING_INTERVAL;
        public Task<long> task;
    }

    readonly Dictionary<string, Entry> hosts = new Dictionary<string, Entry>();

    public static PingCenter instance
    {
        get { return Instance; }
    }

    public long GetPing(string host)
    {
        Entry entry;
        if (!hosts.TryGetValue(host, out entry))
            hosts[host] = entry = new Entry();
        if (entry.task != null && entry.task.IsCompleted)
        {
            entry.ms = entry.task.Result;
            entry.task = null;
        }
        if (entry.task == null && Time.realtimeSinceStartup - entry.time >= PING_INTERVAL)
        {
            entry.time = Time.realtimeSinceStartup;
            entry.task = Measure(host);
        }
        return entry.ms;
    }

    static async Task<long> Measure(string host)
    {
        try
        {
            using (var ping = new System.Net.NetworkInformation.Ping())
            {
                var reply = await ping.SendPingAsync(host, TIMEOUT_MS);
                return reply.Status == System.Net.NetworkInformation.IPStatus.Success ? reply.RoundtripTime : -1;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Ping " + host + ": " + e.Message);
            return -1;
        }
    }
}
