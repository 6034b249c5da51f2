// Stand-in for the game's servers: see README.md. One HTTP listener on 127.0.0.1 (port 8080) serves
// the launcher (GET /), the account server (POST /account), the tracking server (POST /tracking)
// and the game socket (a WebSocket on /game). Switches: --port N; --require-version X.Y.Z, which
// makes the launcher answer STATUS 600 (forced upgrade) to a client older than X.Y.Z.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

static class Program
{
    public static int port = 8080;
    public static Version requiredVersion;
    // Every handler of the accounts, players and sessions runs under this lock.
    public static readonly object sync = new object();

    public static string Host
    {
        get { return "127.0.0.1:" + port; }
    }

    static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
                port = int.Parse(args[++i]);
            else if (args[i] == "--require-version")
                requiredVersion = Version.Parse(args[++i]);
        }

        var listener = new HttpListener();
        listener.Prefixes.Add("http://" + Host + "/");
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
