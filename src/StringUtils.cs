using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// String formatting and the blocked-word check for text the player types.
/// </summary>
public static class StringUtils
{
    private const string BlockWordsPath = "Config/blockwords";

    private static List<string> _blockWords;

    /// <summary>
    /// string.Format usable on the format string itself: "{0}/{1}".Format(a, b).
    /// </summary>
    public static string Format(this string format, params object[] args)
    {
        return string.Format(format, args);
    }

    /// <summary>
    /// True when the text contains a word of the blocked-word list (case ignored).
    /// </summary>
    public static bool IsIlligal(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }
        foreach (var word in GetBlockWords())
        {
            if (str.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    // Read once from Resources, one word a line; blank lines are skipped.
    private static List<string> GetBlockWords()
    {
        if (_blockWords == null)
        {
            _blockWords = new List<string>();
            var asset = Resources.Load<TextAsset>(BlockWordsPath);
            if (asset == null)
            {
                LogUtils.LogError("block word list missing: " + BlockWordsPath);
                return _blockWords;
            }
            foreach (var line in asset.text.Split('\n'))
            {
                string word = line.Trim();
                if (word.Length > 0)
                {
                    _blockWords.Add(word);
                }
            }
        }
        return _blockWords;
    }
}
