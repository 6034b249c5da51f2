// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

/// <summary>
/// The config tables sent at login as MsgData.configData: each file of Resources/config
/// (copied beside the server) under its name without extension, with its text.
/// </summary>
static class Config
{
    public static readonly JObject tables = Load();

    static JObject Load()
    {
        var result = new JObject();
        string folder = Path.Combine(AppContext.BaseDirectory, "config");
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder))
                result[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
        }
        return result;
    }
}
