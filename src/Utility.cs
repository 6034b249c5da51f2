using System;
using UnityEngine;

/// <summary>
/// Checks player text (names, chat) against the word list in Resources/sensitivewords.txt, one word
/// a line, matched without regard to case.
/// </summary>
public static class Utility
{
    private static string[] _words;

    private static string[] words
    {
        get
        {
            if (_words == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("sensitivewords");
                _words = asset == null ? new string[0]
                    : asset.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return _words;
        }
    }

    public static bool IsSensitiveWord(string text)
    {
        foreach (string word in words)
        {
            if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Each sensitive word in text becomes as many '*' as it has characters.
    /// </summary>
    public static string ReplaceSensitiveWords(string text)
    {
        foreach (string word in words)
        {
            int i;
            while ((i = text.IndexOf(word, StringComparison.OrdinalIgnoreCase)) >= 0)
                text = text.Substring(0, i) + new string('*', word.Length) + text.Substring(i + word.Length);
        }
        return text;
    }
}
