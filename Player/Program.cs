// The start: plays the engine's part. It builds the main scene, runs frames on the wall clock and
// reads typed commands, one a line: click PATH, type PATH TEXT, drag PATH TOPATH, press/release PATH,
// tap X Y, wait SECONDS, show, drop, quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CodeStage.AntiCheat.Detectors;
using UnityEngine;

public static class Program
{
    // The main scene's objects, each built by the prefab rule, in this order.
    static readonly string[] SceneObjects =
    {
        "CloudNet", "WebSocketClient", "RoomClient", "DataCenter", "DFE", "SingleGameManager", "GamePlayback",
        "MyTracking", "PurchaseBridge", "SpeedHackDectecting", "TerrainMgr", "GameCamera", "TutorialManager", "TestComponent", "HUD",
    };

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double last;

    /// <summary>
    /// Builds the main scene: its objects with the scene's settings (CloudNet asks the local
    /// launcher, 127.0.0.1:8080, or the dev launcher given), and the speed-hack detector reporting
    /// to SpeedHackDectecting. The HUD opens the title page on the first frame.
    /// </summary>
    public static void BuildScene(string launcher = null)
    {
        CloudNet cloudNet = Resources.Load<GameObject>("CloudNet").GetComponent<CloudNet>();
        cloudNet.launcherType = launcher == null ? CloudNet.LaumcherType.local : CloudNet.LaumcherType.dev;
        if (launcher != null) cloudNet.launcher = launcher;
        foreach (string name in SceneObjects)
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>(name)).name = name;
        SpeedHackDetector.StartDetection(UnityEngine.Object.FindObjectOfType<SpeedHackDectecting>().OnSpeedHackDetected);
    }

    // --launcher URL: another launcher on this machine (a stand-in server on another port).
    static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--launcher");
        BuildScene(at >= 0 && at + 1 < args.Length ? args[at + 1] : null);

        bool quit = false;
        Application.quitting += () => quit = true;
        BlockingCollection<string> input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!quit)
        {
            Frame();
            if (input.TryTake(out string command, FrameTime)) Run(command.Trim());
            else if (input.IsCompleted) Application.Quit();
        }
        return 0;
    }

    static int FrameTime { get { return 1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

    static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        EngineLoop.Frame((float)(now - last));
        last = now;
    }

    static void Run(string command)
    {
        string[] parts = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        switch (parts[0])
        {
            case "quit":
                Application.Quit();
                break;
            case "wait":
                double until = clock.Elapsed.TotalSeconds + double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                while (clock.Elapsed.TotalSeconds < until)
                {
                    Thread.Sleep(FrameTime);
                    Frame();
                }
                break;
            case "show":
                Show();
                break;
            case "click":
                Click(command.Substring(6).Trim());
                break;
            case "type":
                TypeInto(parts[1], parts.Length > 2 ? parts[2] : "");
                break;
            case "drag":
                Drag(parts[1], parts.Length > 2 ? parts[2] : parts[1]);
                break;
            case "tap":
                // A touch on the field at a world point, which no widget takes: the battle camera gets it.
                Find("GameCamera")?.SendMessage("OnTap", new Vector3(Coordinate(parts[1]), Coordinate(parts.Length > 2 ? parts[2] : "0"), 0f), SendMessageOptions.DontRequireReceiver);
                break;
            case "press":
            case "release":
                // A touch held down on PATH (an arena chest shows its drops while held), let go.
                Find(parts[1])?.SendMessage("OnPress", parts[0] == "press", SendMessageOptions.DontRequireReceiver);
                break;
            case "drop":
                Drop();
                break;
            default:
                Console.WriteLine("? " + command);
                break;
        }
    }

    /// <summary>The game socket is lost as on a network loss: it is aborted, and no close frame
    /// passes either way.</summary>
    public static void Drop()
    {
        object socket = typeof(WebSocketClient).GetField("socket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WebSocketClient.instance);
        if (socket != null) ((System.Net.WebSockets.ClientWebSocket)typeof(MyWebSocket).GetField("socket", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(socket)).Abort();
    }

    static float Coordinate(string text)
    {
        return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A hierarchy path from a root, or the name of one active object; PATH#N is the Nth
    /// (from 1, in the order show lists them) of several, as the cells of a list.</summary>
    static GameObject Find(string path)
    {
        int hash = path.LastIndexOf('#'), nth = 0;
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out nth)) path = path.Substring(0, hash);
        GameObject[] matches = Scene.AllObjects()
            .Where(go => go.activeInHierarchy && (PathOf(go) == path || go.name == path)).ToArray();
        if (nth > 0 && nth <= matches.Length) return matches[nth - 1];
        if (nth == 0 && matches.Length == 1) return matches[0];
        Console.WriteLine(nth > 0 || matches.Length == 0 ? "no active object " + path + (nth > 0 ? "#" + nth : "") : "several objects are named " + path + "; give the path");
        return null;
    }

    static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }

    // A click is the OnClick message that the UI camera sends to what was touched (nothing, when
    // its button is disabled, as show lists it); an OnGUI button is pressed by its text, or by the
    // start of it when one button's text starts so.
    static void Click(string path)
    {
        string[] buttons = GUI.Recorded.Where(c => c.kind == "button").Select(c => c.text).ToArray();
        string[] starting = buttons.Where(t => t.StartsWith(path)).Distinct().ToArray();
        if (buttons.Contains(path) || starting.Length == 1)
        {
            GUI.Press(buttons.Contains(path) ? path : starting[0]);
            return;
        }
        GameObject go = Find(path);
        if (go != null && go.GetComponents<Component>().Any(c => !(c is Behaviour b && !b.enabled) && c.GetType().GetProperty("isEnabled")?.GetValue(c) as bool? == false))
            Console.WriteLine(path + " is disabled");
        else
            go?.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    // A drag presses the object, moves the touch to where the other one is, and lets go.
    static void Drag(string path, string toPath)
    {
        GameObject from = Find(path), to = Find(toPath);
        if (from == null || to == null) return;
        from.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        from.SendMessage("OnDrag", (Vector2)(to.transform.position - from.transform.position), SendMessageOptions.DontRequireReceiver);
        from.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
    }

    // Typing sets an input's value, then submits it.
    static void TypeInto(string path, string text)
    {
        GameObject go = Find(path);
        if (go == null) return;
        foreach (Component c in go.GetComponents<Component>())
        {
            // A slider takes its value, from 0 to 1, as a drag of its thumb would set it.
            PropertyInfo number = c.GetType().GetProperty("value", typeof(float));
            if (number != null)
            {
                number.SetValue(c, float.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                return;
            }
            PropertyInfo value = c.GetType().GetProperty("value", typeof(string));
            MethodInfo submit = c.GetType().GetMethod("Submit", System.Type.EmptyTypes);
            if (value == null || submit == null) continue;
            value.SetValue(c, text);
            submit.Invoke(c, null);
            return;
        }
        Console.WriteLine("no input on " + path);
    }

    // The screen: each active object by its path, with what it shows (texts, sprite names) and
    // whether its button is enabled (and a switch's button whether it is chosen); then the OnGUI controls of the last frame.
    static void Show()
    {
        foreach (GameObject go in Scene.AllObjects().Where(g => g.activeInHierarchy))
        {
            string line = PathOf(go);
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) continue;
                line += Shown(c, "text", "\"{0}\"") + Shown(c, "spriteName", " sprite={0}") + Shown(c, "isEnabled", " {0}") + Shown(c, "chosen", " {0}");
            }
            // An animated sprite of the battle (a troop, a hero, a shot) is shown where it stands.
            if (go.GetComponent<tk2dSpriteAnimator>() != null)
                line += string.Format(System.Globalization.CultureInfo.InvariantCulture, " at ({0:F1}, {1:F1})", go.transform.position.x, go.transform.position.y);
            Console.WriteLine(line);
        }
        foreach (GUI.Control control in GUI.Recorded)
            Console.WriteLine("GUI " + control.kind + " \"" + control.text.Replace("\n", "\\n") + "\"" + (control.enabled ? "" : " (disabled)"));
        Console.WriteLine("--");
    }

    static string Shown(Component c, string property, string format)
    {
        PropertyInfo p = c.GetType().GetProperty(property);
        if (p == null) return "";
        object value = p.GetValue(c);
        if (property == "isEnabled") value = (bool)value ? "[button]" : "[button disabled]";
        return value == null || value as string == "" ? "" : " " + string.Format(format, value).Trim();
    }
}
