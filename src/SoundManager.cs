using System;
using UnityEngine;

/// <summary>
/// Plays music, sound effects and spoken tutorial lines by resource path. The settings are kept in
/// PlayerPrefs. There is no audio device, so what would play is only recorded.
/// </summary>
public static class SoundManager
{
    const string SFX_KEY = "sound_sfx_on";
    const string CLASSIC_KEY = "sound_classic";

    // Called when isClassic changes, so the open page can switch its music.
    public static Action onClassicChanged;

    public static string currentBGM { get; private set; }
    public static string lastSFX { get; private set; }
    public static string talking { get; private set; }

    public static bool isSfxOn
    {
        get { return PlayerPrefs.GetInt(SFX_KEY, 1) == 1; }
        set { PlayerPrefs.SetInt(SFX_KEY, value ? 1 : 0); }
    }

    // The classic soundtrack instead of the default one.
    public static bool isClassic
    {
        get { return PlayerPrefs.GetInt(CLASSIC_KEY, 0) == 1; }
        set
        {
            if (value == isClassic)
                return;
            PlayerPrefs.SetInt(CLASSIC_KEY, value ? 1 : 0);
            if (onClassicChanged != null)
                onClassicChanged();
        }
    }

    public static void PlaySFX(string path)
    {
        if (isSfxOn)
            lastSFX = path;
    }

    /// <summary>
    /// Fades over fadeTime to the music at path, started at startTime seconds.
    /// </summary>
    public static void PlayBGM(string path, float fadeTime = 1f, float startTime = 0f, bool loop = true)
    {
        currentBGM = path;
    }

    public static void StopBGM(float stopTime = 1f)
    {
        currentBGM = null;
    }

    /// <summary>
    /// Speaks the tutorial line of key, cutting off the one being spoken.
    /// </summary>
    public static void Speak(string key)
    {
        if (isSfxOn)
            talking = key;
    }

    public static void StopTalking()
    {
        talking = null;
    }
}
