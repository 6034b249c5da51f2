// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The launcher: GET /?id=&amp;channel=&amp;version=... answers the servers' addresses on this machine
/// (CloudNet's ServerPath) with STATUS 200; the same body is the remote config BraneVioConfig
/// reads (its values are strings). With --require-version, an older client gets STATUS 600 with
/// the version to install and where from.
/// </summary>
static class Launcher
{
    public static void Serve(HttpListenerContext context)
    {
        string clientVersion = context.Request.QueryString["version"];
        Version version;
        if (Program.requiredVersion != null
            && (!Version.TryParse(clientVersion, out version) || version < Program.requiredVersion))
        {
            var upgrade = new JObject
            {
                ["version"] = Program.requiredVersion.ToString(),
                ["build"] = "http://" + Program.Host + "/download",
            };
            Console.WriteLine("[launcher] version {0}: upgrade to {1} (600)", clientVersion, Program.requiredVersion);
            Http.Answer(context, 600, upgrade.ToString(Formatting.None), "application/json");
            return;
        }

        string host = Program.Host;
        var gameServers = new JArray
        {
            new JObject
            {
                ["id"] = host,
                ["host"] = "127.0.0.1",
                ["tag"] = "Local",
                ["index"] = 1,
                ["city"] = "Localhost",
                ["flag"] = "US",
                ["maintain"] = false,
            },
        };
        if (Program.secondServer)
            gameServers.Add(new JObject
            {
                ["id"] = "127.0.0.2:" + Program.port,
                ["host"] = "127.0.0.2",
                ["tag"] = "Local 2",
                ["index"] = 3,
                ["city"] = "Localhost",
                ["flag"] = "US",
                ["maintain"] = false,
            });
        if (Program.downServer)
            gameServers.Add(new JObject
            {
                ["id"] = "127.0.0.1:" + (Program.port + 1),
                ["host"] = "127.0.0.1",
                ["tag"] = "Down",
                ["index"] = 2,
                ["city"] = "Localhost",
                ["flag"] = "US",
                ["maintain"] = true,
            });
        var body = new JObject
        {
            ["Command"] = "0",
            ["Message"] = string.Empty,
            ["AccountServer"] = "http://" + host + "/account",
            ["GameServer"] = "ws://" + host + "/game",
            ["IAPServer"] = "http://" + host + "/iap",
            ["TrackingServer"] = "http://" + host + "/tracking",
            ["version"] = Program.requiredVersion != null ? Program.requiredVersion.ToString() : clientVersion ?? string.Empty,
            ["multi"] = "1",
            ["servertime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["serverdate"] = DateTime.UtcNow.ToString("yyyy-MM-dd"),
            ["gameservers"] = gameServers.ToString(Formatting.None),
        };
        if (Program.realname != null)
            body["realname"] = Program.realname;
        foreach (var pair in Program.remote)
            body[pair.Key] = pair.Value;
        Http.Answer(context, 200, body.ToString(Formatting.None), "application/json");
    }
}
