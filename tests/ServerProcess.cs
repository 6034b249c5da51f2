using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

/// <summary>
/// The built stand-in game server (stubs/GameServer) run as a process of its own, for a test:
///   using (var server = ServerProcess.Start(8207, "--require-version", "2.0.0"))
///       Program.BuildScene(server.Url);   // "http://127.0.0.1:8207/", the launcher
/// Start returns once it listens on 127.0.0.1:port (take a port of your own); Output is what it
/// printed so far (e.g. a verification code); Dispose stops it.
/// </summary>
public sealed class ServerProcess : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public string Url { get; private set; }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    ServerProcess(int port, string[] args)
    {
        Url = "http://127.0.0.1:" + port + "/";
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        foreach (string arg in new[] { ServerDll(), "--port", port.ToString() }.Concat(args))
            start.ArgumentList.Add(arg);
        process = new Process { StartInfo = start };
        process.OutputDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static ServerProcess Start(int port, params string[] args)
    {
        var server = new ServerProcess(port, args);
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 20; Thread.Sleep(50))
        {
            if (server.process.HasExited)
                break;
            // Its first line tells that it listens (a connection made while the listener starts
            // can break its start).
            if (server.Output.Contains("Game server on"))
                return server;
        }
        server.Dispose();
        throw new InvalidOperationException("The stand-in server did not listen on port " + port + ":\n" + server.Output);
    }

    // Beside the tests' own output: <artifacts>/bin/GameServer/<config>/ when built with
    // --artifacts-path, else stubs/GameServer/bin/<Config>/<tfm>/.
    static string ServerDll()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string[] candidates =
        {
            Path.Combine(dir.Parent.Parent.FullName, "GameServer", dir.Name, "GameServer.dll"),
            Path.Combine(dir.Parent.Parent.Parent.Parent.FullName, "stubs", "GameServer", "bin", dir.Parent.Name, dir.Name, "GameServer.dll"),
        };
        return candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("GameServer.dll, built with the tests, is not at " + string.Join(" or ", candidates));
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }
        process.Dispose();
    }
}
