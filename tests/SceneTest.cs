using System;
using System.IO;
using System.Reflection;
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
}
