using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>
/// Small helpers shared by the screens: number units, logging of request parameters, textures,
/// QR codes, files and the object that runs the helpers' coroutines.
/// </summary>
public static class MiscUtils
{
    // Unit names for each group of three digits after the first; later groups use aa, ab, ...
    private static readonly string[] _unitNames = { "", "K", "M", "B", "T" };

    private static HelperRunner _runner;

    private class HelperRunner : MonoBehaviour
    {
    }

    /// <summary>
    /// The hidden object that runs NetworkUtils' requests and UIUtils' screenshots; made again if
    /// the scene was cleared.
    /// </summary>
    public static MonoBehaviour Runner
    {
        get
        {
            if (_runner == null)
            {
                var go = new GameObject(typeof(HelperRunner).Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<HelperRunner>();
            }
            return _runner;
        }
    }

    /// <summary>
    /// Formats a coin amount with a unit per thousand, cut (not rounded) to two decimals:
    /// 950 shows "950", 12345 shows "12.34K", 3.2e16 shows "32aa".
    /// </summary>
    public static string GetDataUnit(double value)
    {
        double abs = Math.Abs(value);
        if (abs < 1000)
        {
            return Math.Truncate(value).ToString("F0", CultureInfo.InvariantCulture);
        }
        int group = (int)Math.Floor(Math.Log10(abs) / 3);
        double scaled = value / Math.Pow(1000, group);
        // A value a hair under a power of 1000 can land at 1000 after the division.
        if (Math.Abs(scaled) >= 1000)
        {
            group++;
            scaled /= 1000;
        }
        // Rounded to a hundred-millionth first, so a division landing on 1.4999999999 keeps 1.5.
        scaled = Math.Truncate(Math.Round(scaled * 100, 6)) / 100;
        return scaled.ToString("0.##", CultureInfo.InvariantCulture) + GetUnitName(group);
    }

    private static string GetUnitName(int group)
    {
        if (group < _unitNames.Length)
        {
            return _unitNames[group];
        }
        int index = group - _unitNames.Length;
        return new string(new[] { (char)('a' + index / 26), (char)('a' + index % 26) });
    }

    /// <summary>
    /// Logs every pair of the dictionary on one line, as key=value joined by '&amp;'.
    /// </summary>
    public static void LogDictionary(this Dictionary<string, string> dict)
    {
        var sb = new StringBuilder();
        foreach (var pair in dict)
        {
            if (sb.Length > 0)
            {
                sb.Append('&');
            }
            sb.Append(pair.Key).Append('=').Append(pair.Value);
        }
        LogUtils.Log(sb.ToString());
    }

    /// <summary>
    /// Wraps the whole texture in a sprite pivoted at its centre.
    /// </summary>
    public static Sprite TextureToSprite(Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// The device id sent with logins.
    /// </summary>
    public static string GetDeviceSerialNumber()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Draws the text as a black on white QR code of the given size (UTF-8, one module of margin).
    /// </summary>
    public static Texture2D EncodeString2QRCode(string content, int width, int height)
    {
        var hints = new Dictionary<EncodeHintType, object>
        {
            { EncodeHintType.CHARACTER_SET, "UTF-8" },
            { EncodeHintType.MARGIN, 1 },
        };
        BitMatrix matrix = new QRCodeWriter().encode(content ?? string.Empty, BarcodeFormat.QR_CODE, width, height, hints);

        var pixels = new Color32[width * height];
        Color32 black = new Color32(0, 0, 0, 255);
        Color32 white = new Color32(255, 255, 255, 255);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // The matrix starts at the top row, texture pixels at the bottom row.
                bool dark = x < matrix.Width && y < matrix.Height && matrix[x, y];
                pixels[(height - 1 - y) * width + x] = dark ? black : white;
            }
        }
        var texture = new Texture2D(width, height);
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Writes the bytes to the path, creating its folder; returns false when nothing was written.
    /// </summary>
    public static bool CreateBytesFile(string path, byte[] bytes)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return true;
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Keeps the first length characters and marks a cut with "...".
    /// </summary>
    public static string ReduceStringToLength(string str, int length)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= length)
        {
            return str;
        }
        return str.Substring(0, length) + "...";
    }

    /// <summary>
    /// Parses a number written in decimal or exponent form (e.g. "1.5E+20").
    /// </summary>
    public static double GetDoubleFromDecimal(string str)
    {
        return double.Parse(str, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
