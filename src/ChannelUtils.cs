/*
 * Static helpers that return a fixed platform value and platform code, and read the channel name
 * from a bundled text resource.
 */
using UnityEngine;

public class ChannelUtils
{
    public static Platform GetPlatform()
    {
        return Platform.Android;
    }
    /// <summary>
    /// 获取平台
    /// </summary>
    public static string GetPlatformString()
    {
        return "2";
    }
    /// <summary>
    /// 获取游戏渠道
    /// </summary>
    public static string GetChannel() {
        return Resources.Load<TextAsset>("Channel").text;
    }
}
