// Stand-in for the game's servers: see README.md. One HTTP listener on 127.0.0.1 (port 8080) serves
// the launcher (GET /), the account server (POST /account), the tracking server (POST /tracking)
// and the game socket (a WebSocket on /game). Switches: --port N; --require-version X.Y.Z, which
// makes the launcher answer STATUS 600 (forced upgrade) to a client older than X.Y.Z;
// --realname X.Y.Z, the build that the remote config asks for real names; --notice TEXT (again for
// more), the startup notices that a login gets; --down-server, a second listed server, in maintenance;
// --second-server, another listed server, open, that is this one on 127.0.0.2; --player JSON, keys
// that new players start with; --trial-seconds N, the length of a hero trial; --remote KEY=VALUE
// (again for more), a key of the remote config that the launcher answers (ali_code, share, ...);
// --reward JSON (again for more), a system reward {name, desc, value} that each new player gets;
// --black-market, a new player's black market opens.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

static class Program
{
    public static int port = 8080;
    public static Version requiredVersion;
    public static string realname;
    public static readonly List<string> notices = new List<string>();
    public static readonly List<string> rewards = new List<string>();
    public static bool downServer;
    public static bool secondServer;
    public static bool blackMarket;
    // --player JSON: keys that each new player starts with over newplayer.json (a richer player for
    // a test or a demo); --trial-seconds N: how long a hero trial lasts instead of its item's minutes.
    public static string playerStart;
    public static int trialSeconds;
    public static readonly Dictionary<string, string> remote = new Dictionary<string, string>();
    // Every handler of the accounts, players and sessions runs under this lock.
    public static readonly object sync = new object();

    public static string Host
    {
        get { return "127.0.0.1:" + port; }
    }

    static void Main(string[] args)
    {
        downServer = Array.IndexOf(args, "--down-server") >= 0;
        secondServer = Array.IndexOf(args, "--second-server") >= 0;
        blackMarket = Array.IndexOf(args, "--black-market") >= 0;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
                port = int.Parse(args[++i]);
            else if (args[i] == "--require-version")
                requiredVersion = Version.Parse(args[++i]);
            else if (args[i] == "--realname")
                realname = args[++i];
            else if (args[i] == "--notice")
                notices.Add(args[++i]);
            else if (args[i] == "--reward")
                rewards.Add(args[++i]);
            else if (args[i] == "--player")
                playerStart = args[++i];
            else if (args[i] == "--trial-seconds")
                trialSeconds = int.Parse(args[++i]);
            else if (args[i] == "--remote")
            {
                string[] pair = args[++i].Split(new[] { '=' }, 2);
                remote[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
        }

        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + Host + "/");
        if (secondServer)
            listener.Prefixes.Add("http://127.0.0.2:" + port + "/");
        listener.Start();
        Console.WriteLine("Game server on http://{0}/ (launcher GET /, account POST /account, game socket ws://{0}/game)", Host);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            Task.Run(() => Serve(context));
        }
    }

    static async Task Serve(HttpListenerContext context)
    {
        try
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (request.IsWebSocketRequest)
                await Session.Run(context);
            else if (request.HttpMethod == "GET" && path == "/")
                Launcher.Serve(context);
            else if (request.HttpMethod == "POST" && path == "/account")
                Accounts.Serve(context);
            else if (request.HttpMethod == "POST" && path == "/tracking")
            {
                string content = Http.Form(request).GetValueOrDefault("content", string.Empty);
                Console.WriteLine("[tracking] " + string.Join(" ", content.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
                Http.Answer(context, 200, "ok");
            }
            else
                Http.Answer(context, 404, "not-found");
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }
}
