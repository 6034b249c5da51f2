using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene and one clock, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene at time 0, with PlayerPrefs in a folder of its own.</summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "tests-prefs-" + Guid.NewGuid().ToString("N")));
        NewRun();
    }

    // An empty scene and no program state, as a new run of the program on this device has them.
    protected static void NewRun()
    {
        Scene.Clear();
        // Pooled objects (alerts, cells) died with the old scene.
        GameObjectPool.ReleaseAll();
        // So did the program's plain singletons (player data, notifications, ...), as in a new run.
        foreach (Type t in typeof(Singleton<>).Assembly.GetTypes())
            if (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                typeof(Singleton<>).MakeGenericType(t).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    protected static void Frames(int count, float deltaTime)
    {
        for (int i = 0; i < count; i++) EngineLoop.Frame(deltaTime);
    }

    // Frames on the wall clock (a server answers meanwhile) until done, at most 15 s.
    protected static void Until(Func<bool> done, float dt = 0.03f)
    {
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(10))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
            EngineLoop.Frame(dt);
        }
    }

    // The (last) active object of that name, or at a path ending so.
    protected static GameObject Shown(string path)
    {
        return Scene.AllObjects().LastOrDefault(go => go.activeInHierarchy && ("/" + PathOf(go)).EndsWith("/" + path));
    }

    protected static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }

    // What the UI camera sends on a touch, then a frame.
    protected static void Click(string path)
    {
        GameObject go = Shown(path);
        Assert.True(go != null, "no " + path);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        EngineLoop.Frame(0.03f);
    }

    // A new guest against the stand-in server at url: the scene built, the launcher answered, the
    // socket connected, and the lobby asking for the first name.
    protected static void AtNamePrompt(string url)
    {
        Program.BuildScene(url);
        Until(() => CloudNet.instance.hasServerPath);
        HUD.instance.DoConnect(true);
        Until(() => Shown("PurchaseWin/input_txt") != null);
    }

    // A touch on the field at a world point, as the Player's tap sends it to the battle camera.
    protected static void Tap(float x, float y)
    {
        GameCamera.instance.SendMessage("OnTap", new Vector3(x, y, 0f));
        EngineLoop.Frame(0.03f);
    }

    protected static string Text(string path)
    {
        return Shown(path).GetComponent<UILabel>().text;
    }
}
