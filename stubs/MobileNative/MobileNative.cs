// Stand-in for the native plug-in bridge MobileNative: see README.md. There is no device: the
// clipboard is kept here, the persistent data in a file beside PlayerPrefs, local notifications,
// shares and opened addresses are recorded, photos are written to files, and the native prompts
// (Alert, UpgradeTest) are OnGUI boxes whose buttons the start can press by their text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class MobileNative
{
    public sealed class LocalNotification
    {
        public int id;
        public string message;
        public DateTime time;
    }

    static string clipboard = string.Empty;

    /// <summary>The addresses opened in the store or browser, oldest first.</summary>
    public static readonly List<string> OpenedUrls = new List<string>();
    /// <summary>What was shared (a message, or an image's text), oldest first.</summary>
    public static readonly List<string> Shared = new List<string>();
    /// <summary>The local notifications waiting; one id holds one notification.</summary>
    public static readonly List<LocalNotification> Notifications = new List<LocalNotification>();

    static string DataFile { get { return Path.Combine(Application.persistentDataPath, "persistent.txt"); } }

    public static void SetClipboard(string text) { clipboard = text ?? string.Empty; }
    public static string GetClipboard() { return clipboard; }

    public static void ShowApp(string url)
    {
        Debug.Log("MobileNative.ShowApp " + url);
        OpenedUrls.Add(url);
    }

    public static void ShareMessage(string text) { Shared.Add(text); }
    public static void ShareImage(Texture2D image, string text) { Shared.Add(text); }

    /// <summary>Writes the PNG into the photo folder; onFinish gets null, or the error.</summary>
    public static void SavePhoto(byte[] png, Action<string> onFinish)
    {
        string error = null;
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "photos");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, DateTime.Now.Ticks + ".png"), png);
        }
        catch (IOException e) { error = e.Message; }
        catch (UnauthorizedAccessException e) { error = e.Message; }
        if (onFinish != null) onFinish(error);
    }

    public static void ScheduleLocalNotification(int id, string message, DateTime time)
    {
        Notifications.RemoveAll(n => n.id == id);
        Notifications.Add(new LocalNotification { id = id, message = message, time = time });
    }

    /// <summary>Data that outlives the app's own settings (kept in a file, one escaped key=value a line).</summary>
    public static string GetPersistentData(string key)
    {
        string value;
        return ReadData().TryGetValue(key, out value) ? value : string.Empty;
    }

    public static void SetPersistentData(string key, string value)
    {
        Dictionary<string, string> data = ReadData();
        data[key] = value ?? string.Empty;
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(DataFile, data.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
    }

    static Dictionary<string, string> ReadData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        if (File.Exists(DataFile))
            foreach (string line in File.ReadAllLines(DataFile))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) data[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
        return data;
    }

    /// <summary>A native dialog of up to three buttons (a button with no text is left out).</summary>
    public static void Alert(string title, string message, string button1, Action action1, string button2, Action action2, string button3, Action action3)
    {
        NativePrompt.Show(title, message, new[] { button1, button2, button3 }, new[] { action1, action2, action3 });
    }

    /// <summary>
    /// When newVersion is above the installed version, prompts to upgrade and returns true: yes opens
    /// url and calls onUpgrade with it, no only closes the prompt. Otherwise returns false.
    /// </summary>
    public static bool UpgradeTest(string title, string message, string yes, string no, string newVersion, string url, Action<string> onUpgrade)
    {
        Version wanted, installed;
        if (!Version.TryParse(newVersion, out wanted) || !Version.TryParse(Application.version, out installed) || wanted <= installed)
            return false;
        NativePrompt.Show(title, message, new[] { yes, no }, new Action[]
        {
            () =>
            {
                ShowApp(url);
                if (onUpgrade != null) onUpgrade(url);
            },
            null,
        });
        return true;
    }
}
