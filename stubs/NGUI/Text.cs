// Stand-in for NGUI's localization and text (Localization, NGUIText, UIFont, BMSymbol, UITextList): see README.md.
// No text tables are loaded: Localization.Get gives the key back, Format the key and its
// parameters. Fonts hold no art: the stand-in's font draws every character except the halves of
// surrogate pairs (emoji).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    public delegate void OnLocalizeNotification();

    /// <summary>Called when the language changes.</summary>
    public static OnLocalizeNotification onLocalize;

    static string mLanguage;

    /// <summary>The languages offered: those the game's screens name (their texts are not loaded).</summary>
    public static string[] knownLanguages { get { return new[] { "English", "中文" }; } }

    /// <summary>The chosen language, kept in PlayerPrefs ("Language"); a change calls onLocalize.</summary>
    public static string language
    {
        get
        {
            if (mLanguage == null) mLanguage = PlayerPrefs.GetString("Language", "English");
            return mLanguage;
        }
        set
        {
            if (value == null || value == language) return;
            mLanguage = value;
            PlayerPrefs.SetString("Language", value);
            if (onLocalize != null) onLocalize();
        }
    }

    /// <summary>The key's text in the current language; with no text loaded, the key.</summary>
    public static string Get(string key) { return Get(key, true); }
    public static string Get(string key, bool warnIfMissing) { return key; }

    /// <summary>
    /// The key's text with the parameters put in; with no text loaded, the key followed by the
    /// parameters, so that their values still reach the screen.
    /// </summary>
    public static string Format(string key, params object[] parameters)
    {
        string text = Get(key);
        if (text == null || parameters == null) return text;
        foreach (object parameter in parameters)
        {
            string value = Convert.ToString(parameter);
            if (!string.IsNullOrEmpty(value)) text += " " + value;
        }
        return text;
    }
}

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    /// <summary>A glyph of a font; the stand-in keeps none of its art.</summary>
    public class GlyphInfo { }

    /// <summary>The font that GetSymbol and GetGlyph read.</summary>
    public static UIFont bitmapFont;

    /// <summary>
    /// Reads the markup tag at text[index] ([RRGGBB], [RRGGBBAA], [-], [b], [i], [u], [s], [sub],
    /// [sup], [c], [url=...] and their closing forms), moves index past it and applies it.
    /// False, with index unmoved, if there is no tag there.
    /// </summary>
    public static bool ParseSymbol(string text, ref int index, BetterList<Color> colors, bool premultiply,
        ref int sub, ref bool bold, ref bool italic, ref bool underline, ref bool strike, ref bool ignoreColor)
    {
        if (text == null || index < 0 || index + 2 >= text.Length || text[index] != '[') return false;
        int close = text.IndexOf(']', index + 1);
        if (close < 0) return false;
        string tag = text.Substring(index + 1, close - index - 1);
        switch (tag)
        {
            case "-":
                if (colors != null && colors.size > 1) colors.Pop();
                break;
            case "b": bold = true; break;
            case "/b": bold = false; break;
            case "i": italic = true; break;
            case "/i": italic = false; break;
            case "u": underline = true; break;
            case "/u": underline = false; break;
            case "s": strike = true; break;
            case "/s": strike = false; break;
            case "sub": sub = 1; break;
            case "sup": sub = 2; break;
            case "/sub":
            case "/sup": sub = 0; break;
            case "c": ignoreColor = true; break;
            case "/c": ignoreColor = false; break;
            case "/url": break;
            default:
                if (tag.StartsWith("url=", StringComparison.Ordinal)) break;
                if ((tag.Length != 6 && tag.Length != 8) || !IsHex(tag)) return false;
                if (colors != null)
                {
                    float a = tag.Length == 8 ? Hex(tag, 6) : colors.size > 0 ? colors[colors.size - 1].a : 1f;
                    Color c = new Color(Hex(tag, 0), Hex(tag, 2), Hex(tag, 4), a);
                    if (premultiply) c = new Color(c.r * a, c.g * a, c.b * a, a);
                    colors.Add(c);
                }
                break;
        }
        index = close + 1;
        return true;
    }

    static bool IsHex(string s)
    {
        foreach (char c in s)
            if (!Uri.IsHexDigit(c)) return false;
        return true;
    }

    static float Hex(string s, int at) { return Convert.ToInt32(s.Substring(at, 2), 16) / 255f; }

    /// <summary>The bitmapFont's symbol (emoticon) whose sequence starts at text[index], or null.</summary>
    public static BMSymbol GetSymbol(string text, int index, int textLength)
    {
        if (bitmapFont == null || text == null) return null;
        foreach (BMSymbol symbol in bitmapFont.symbols)
        {
            int length = symbol.length;
            if (length > 0 && index + length <= textLength && string.CompareOrdinal(text, index, symbol.sequence, 0, length) == 0)
                return symbol;
        }
        return null;
    }

    /// <summary>The bitmapFont's glyph for a character, or null if it cannot draw it.</summary>
    public static GlyphInfo GetGlyph(int ch, int prev, float fontScale = 1f)
    {
        if (bitmapFont == null || ch < ' ' || ch > char.MaxValue || char.IsSurrogate((char)ch)) return null;
        return new GlyphInfo();
    }
}

/// <summary>A bitmap font: only its symbols are kept.</summary>
public class UIFont : UnityEngine.Object
{
    /// <summary>The font of labels that were given none.</summary>
    internal static readonly UIFont Default = new UIFont { name = "Default" };

    public List<BMSymbol> symbols = new List<BMSymbol>();
}

/// <summary>A sequence of characters that a font draws as one picture (an emoticon).</summary>
[Serializable]
public class BMSymbol
{
    public string sequence;

    public int length { get { return sequence == null ? 0 : sequence.Length; } }
}

/// <summary>Lines of text shown in a label, the oldest dropped past paragraphHistory.</summary>
public class UITextList : MonoBehaviour
{
    const int paragraphHistory = 100;

    public UILabel textLabel;

    readonly List<string> paragraphs = new List<string>();

    public void Add(string text)
    {
        paragraphs.Add(text ?? "");
        while (paragraphs.Count > paragraphHistory) paragraphs.RemoveAt(0);
        UpdateLabel();
    }

    public void Clear()
    {
        paragraphs.Clear();
        UpdateLabel();
    }

    void UpdateLabel()
    {
        UILabel label = textLabel != null ? textLabel : GetComponent<UILabel>();
        if (label != null) label.text = string.Join("\n", paragraphs);
    }
}
