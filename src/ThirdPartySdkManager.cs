/*
 * Bridges the app to native Android code for analytics, QQ and WeChat login, install checks and
 * APK installation. The singleton is created lazily; it grabs the running Unity activity and a
 * native tool class, then registers QQ and WeChat once. Each login method stores a C# callback and
 * starts the native flow. Native code later calls QQLoginCallback or WechatLoginCallback with a
 * result string, which goes to the stored callback or, when empty, shows a failure tip.
 */
using System;
using UnityEngine;
using Utils;

public class ThirdPartySdkManager : MonoBehaviour
{
    static ThirdPartySdkManager instance;
    /// <summary>
    /// First access builds a persistent GameObject named after the type and runs Init, which also
    /// performs the one-time QQ and WeChat registration.
    /// </summary>
    public static ThirdPartySdkManager Instance
    {
        get
        {
            if (instance == null)
            {
                var gameObject = new GameObject();
                instance = gameObject.AddComponent<ThirdPartySdkManager>();
                gameObject.name = instance.GetType().ToString();
                DontDestroyOnLoad(gameObject);
                instance.Init();
            }
            return instance;
        }
    }

    public bool isRegisterToWechat;
    public bool isRegisterToQQ;
    public AndroidJavaClass tool;
    public AndroidJavaObject currentActivity;
    /// <summary>
    /// Each login stores its callback here and replaces any earlier one. The WeChat callback is
    /// cleared after its result arrives; the QQ callback is kept.
    /// </summary>
    private Action<string> _qqLoginCall;
    private Action<string> _wxLoginCall;

    public const string WXAppID = "YOUR_WX_APP_ID";
    public const string WXSecret = "YOUR_WX_SECRET";

    public const string QQAppID = "YOUR_QQ_APP_ID";
    private void Init()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // UnityPlayer.currentActivity is the running Android activity, which IsQQInstalled passes
        // to native code.
        currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        tool = new AndroidJavaClass("com.elvario.chuanshuo.MainTools");
        InitQQWx();
    }
    /// <summary>
    /// 初始化友盟
    /// </summary> 
    public void InitUmeng()
    {
        // Does nothing when the native tool class was not obtained.
        if (tool != null)
        {
            Debug.LogError("友盟初始化 " + ChannelUtils.GetChannel());
            tool.CallStatic("InitUmeng", new object[] { "YOUR_UMENG_APP_KEY", ChannelUtils.GetChannel(), "YOUR_UMENG_MESSAGE_SECRET" });
        }
    }

    /// <summary>
    /// 友盟事件统计
    /// </summary>
    public void UmengCollect(Anlytics name)
    {
        if (tool != null)
        {
            tool.CallStatic("onEventObject", new object[] { name.ToString() });
        }
    }

    public void InitQQWx()
    {
        // The flag makes the native registration run once, however many callers ask; Init and
        // ShareManager both ask.
        if (!isRegisterToQQ)
        {
            tool.CallStatic<bool>("InitQQWx");
            isRegisterToQQ = true;
        }
    }

    /// <summary>
    /// qq登录
    /// </summary>
    public void QQLogin(Action<string> qqLoginCallback)
    {
        _qqLoginCall = qqLoginCallback;
        // If registration never happened, the callback is stored but no login starts.
        if (isRegisterToQQ)
        {
            new AndroidJavaClass("com.elvario.chuanshuo.qq.QQLogin").CallStatic("LoginQQ");
        }
    }

    /// <summary>
    /// qq登录回调
    /// </summary>
    /// <param name="callBackInfo"></param>
    public void QQLoginCallback(string callBackInfo)
    {
        // An empty or null result shows a failure tip instead of invoking the callback. The stored
        // callback is not cleared, so a later result reaches it again.
        if (!string.IsNullOrEmpty(callBackInfo))
        {
            _qqLoginCall?.Invoke(callBackInfo);
        }
        else
        {
            TipManager.Instance.OpenTips("登录失败，请稍后重试");
        }
    }

    /// <summary>
    /// qq是否安装
    /// </summary>
    public bool IsQQInstalled()
    {
        return tool.CallStatic<bool>("IsQQInstalled", currentActivity);
    }

    /// <summary>
    /// 微信登录
    /// </summary>
    public void WechatLogin(Action<string> wxLoginCallback)
    {
        _wxLoginCall = wxLoginCallback;
        new AndroidJavaClass("com.elvario.chuanshuo.wx.WechatLogin").CallStatic("LoginWeChat", "app_wechat");
    }

    /// <summary>
    /// 微信登录回调
    /// </summary>
    /// <param name="callBackInfo"></param>
    public void WechatLoginCallback(string callBackInfo)
    {
        Debug.LogError("WechatLoginCallback  " + (string.IsNullOrEmpty(callBackInfo) ? "empty" : "received"));
        if (!string.IsNullOrEmpty(callBackInfo))
        {
            _wxLoginCall?.Invoke(callBackInfo);
        }
        else
        {
            TipManager.Instance.OpenTips("登录失败请重试");
        }

        // Cleared after every result, success or not, so a stale callback never receives a later
        // login.
        _wxLoginCall = null;
    }

    /// <summary>
    /// 是否安装微信
    /// </summary>
    /// <returns></returns>
    public bool IsWechatInstalled()
    {
        tool.CallStatic<bool>("IsWechatInstalled");
        return true;
    }
    /// <summary>
    /// 安装
    /// </summary>
    public void InstallAPP(string path)
    {
        if (tool != null)
        {
            tool.CallStatic("InstallApk", path);
        }
    }
}
