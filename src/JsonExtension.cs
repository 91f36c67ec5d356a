/*
 * Extension methods that read a keyed value from a LitJson JsonData as a string, int, double,
 * float or bool. Each falls back to a default when the object is null, the key is missing or the
 * value is null. Every typed reader goes through TryGetString with the default turned into text,
 * then parses that string. A value that is present but doesn't parse therefore throws instead of
 * yielding the default.
 */
using System;
using System.Linq;
using LitJson;
using Utils;

public static class JsonExtension
{
    /// <summary>
    /// 获取字符串
    /// </summary>
    public static string TryGetString(this JsonData self, string key, string defaultValue = "")
    {
        if (self == null || false == self.ContainsKey(key))
            return defaultValue;

        // If the key is present but holds JSON null, the default is returned rather than an empty
        // string.
        if (self[key] != null)
        {
            return self[key].ToString();
        }

        return defaultValue;
    }
    /// <summary>
    /// 获取整型
    /// </summary>
    public static int TryGetInt(this JsonData self, string key, int defaultValue = 0)
    {
        // The default makes a round trip through text: an absent key gives "0" and then 0. A
        // stored 12.5 reaches int.Parse as 12.5 and throws FormatException.
        return int.Parse(TryGetString(self, key, defaultValue.ToString()));
    }
    /// <summary>
    /// 获取整型，结果是false时返回0
    /// </summary>
    public static int TryGetIntInFalse(this JsonData self, string key, int defaultValue = 0)
    {
        string temp = TryGetString(self, key, defaultValue.ToString());
        // ToLower lets both False and false map to 0. Any other non-numeric text still reaches
        // int.Parse and throws.
        if (temp.ToLower() == "false")
        {
            return 0;
        }
        return int.Parse(temp);
    }
    /// <summary>
    /// 获取双精度
    /// </summary>
    public static double TryGetDouble(this JsonData self, string key, int defaultValue = 0)
    {
        string temp = TryGetString(self, key, defaultValue.ToString());
        // Text holding an exponent, such as 1.5E+20, goes to MiscUtils.GetDoubleFromDecimal
        // instead of double.Parse. Only an uppercase E is detected.
        if (temp.Contains("E"))
        {
            return MiscUtils.GetDoubleFromDecimal(temp);
        }
        return double.Parse(temp);
    }
    /// <summary>
    /// 获取一个双精度，结果是false时返回0
    /// </summary>
    public static double TryGetDoubleWithFalse(this JsonData self, string key, int defaultValue = 0)
    {
        string temp = TryGetString(self, key, defaultValue.ToString());
        if (temp.ToLower() == "false")
        {
            return 0;
        }
        return double.Parse(temp);
    }
    /// <summary>
    /// 获取浮点数，如果不存在，返回默认值
    /// </summary>
    public static float TryGetFloat(this JsonData self, string key, float defaultValue = 0.0f)
    {
        // Both defaultValue.ToString and float.Parse use the current culture, so the default
        // survives the round trip.
        return float.Parse(TryGetString(self, key, defaultValue.ToString()));
    }
    /// <summary>
    /// 获取布尔类型：1为TRUE，其他FALSE
    /// </summary>
    public static bool TryGetBool(this JsonData self, string key)
    {
        // Only the exact text 1 counts as true. Any other text is false, including an absent key,
        // which reads as the 0 default.
        return TryGetString(self, key, "0").Equals("1");
    }
}
