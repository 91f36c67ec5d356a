/*
 * Sends images, text and links to WeChat and QQ through static methods of native Android share
 * classes, and relays the results back to C# handlers. The singleton is created lazily and
 * survives scene loads. On creation it makes sure QQ and WeChat are registered and caches a
 * thumbnail texture for link shares. Native code reports results by calling WechatCallBack or
 * QQCallBack with a string code; on success the registered handlers run once, are cleared, and
 * SharePost is called.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ShareManager : MonoBehaviour
{
    static ShareManager instance;
    /// <summary>
    /// First access builds a GameObject named after the type, keeps it across scene loads and runs
    /// Init. OnDestroy clears the field, so a later access builds a fresh one.
    /// </summary>
    public static ShareManager Instance
    {
        get
        {
            if (instance == null)
            {
                var gameObject = new GameObject();
                instance = gameObject.AddComponent<ShareManager>();
                gameObject.name = instance.GetType().ToString();
                DontDestroyOnLoad(gameObject);
                instance.Init();
            }
            return instance;
        }
    }

    /// <summary>
    /// 分享类型
    /// </summary>
    public enum ShareType
    {
        Image = 0,
        Url = 1,
        Text = 2,
    }
    /// <summary>
    /// 分享平台
    /// </summary>
    public enum SharePlatform
    {
        QQ = 0,
        Wechat = 1,
    }

    /// <summary>
    /// 微信朋友场景
    /// </summary>
    public enum WechatShareScene
    {
        Friend = 0,
        FriendRound = 1,
        Favorite = 2
    }

    public static string shareComponent;
    /// <summary>
    /// Cached in Init and used as the thumbnail for link shares on both platforms.
    /// </summary>
    private Texture2D shareThumbIcon;

    #region 微信分享
    /// <summary>
    /// 微信分享工具类
    /// </summary>
    private const string WeChatShareUtils = "com.elvario.chuanshuo.wx.ShareUtils";

    private void Init()
    {
        ThirdPartySdkManager.Instance.InitQQWx();
        // Needs AssetManager to return the share thumbnail when the singleton is first touched.
        // InitQQWx only calls native code the first time it is asked.
        shareThumbIcon = Managers.AssetManager.Instance.GetShareThumb().texture;
    }

    /// <summary>
    /// 微信分享图片
    /// </summary>
    /// <param name="scene">分享场景</param>
    /// <param name="shareImage">图片</param>
    public void WechatShareImage(WechatShareScene scene, Texture2D shareImage)
    {
        // The full image goes as a default-quality JPEG. The thumbnail is the SizeTextureBilinear
        // result for a 150 by 150 size, encoded at quality 40.
        var bytes = shareImage.EncodeToJPG();
        var thumbBytes = shareImage.SizeTextureBilinear(Vector2.one * 150).EncodeToJPG(40);
        var sharePlatform = new AndroidJavaClass(WeChatShareUtils);
        // The scene is passed as its int value; FriendRound, for example, is sent as 1.
        sharePlatform.CallStatic("ShareImage", (int)scene, bytes, thumbBytes);
    }

    /// <summary>
    /// 微信分享文字
    /// </summary>
    /// <param name="scene">分享场景</param>
    /// <param name="content">文本内容</param>
    public void WechatShareText(WechatShareScene scene, string content)
    {
        var sharePlatform = new AndroidJavaClass(WeChatShareUtils);
        sharePlatform.CallStatic("ShareText", (int)scene, content);
    }

    /// <summary>
    /// 微信分享链接
    /// </summary>
    /// <param name="scene">分享场景</param>
    /// <param name="url">链接</param>
    /// <param name="title">标题</param>
    /// <param name="content">内容</param>
    public void WechatShareUrl(WechatShareScene scene, string url, string title, string content)
    {
        // Link shares always use the cached thumbnail, never an image supplied by the caller.
        byte[] imageData = shareThumbIcon.SizeTextureBilinear(Vector2.one * 150).EncodeToJPG(40);
        var sharePlatform = new AndroidJavaClass(WeChatShareUtils);
        sharePlatform.CallStatic("ShareUrl", (int)scene, url, title, content, imageData);
    }
    //分享回调
    public UnityAction<WechatErrorCode> shareWechatCallback;
    public void SetShareWechatCallBack(UnityAction<WechatErrorCode> callBack)
    {
        // Handlers are combined with +=, so several can be registered before one share. They stay
        // attached after a cancel or a failure and are dropped only after a success.
        shareWechatCallback += callBack;
    }
    public void WechatCallBack(string errCode)
    {
        try
        {
            // Enum.Parse accepts either a member name or a numeric string. Anything it cannot
            // parse throws and is swallowed by the catch below, so no handler runs.
            var wechatErrorCode = (WechatErrorCode)Enum.Parse(typeof(WechatErrorCode), errCode);
            // Only code 0 counts as success; every other code leaves the handlers registered.
            if (wechatErrorCode == 0)
            {
                if (shareWechatCallback != null)
                {
                    shareWechatCallback(wechatErrorCode);
                    shareWechatCallback = null;
                }
                SharePost(SharePlatform.Wechat);
            }

        }
        catch (Exception)
        {
            return;
        }
    }


    #endregion

    #region QQ分享
    /// <summary>
    /// QQ分享工具类
    /// </summary>
    private const string QQShareUtils = "com.elvario.chuanshuo.qq.ShareUtils";
    /// <summary>
    /// 分享URL
    /// </summary>
    public void QQShareUrl(string url, string title, string content, string imagePath = null)
    {
        if (string.IsNullOrEmpty(imagePath))
        {
            // With no path given, the shared screenshot path is used. QQShareImage writes to the
            // same file, so the two shares overwrite each other's file.
            imagePath = ConstantUtils.PrintScreenPath;
        }
        // The thumbnail goes to the native QQ share as a JPEG file.
        MiscUtils.CreateBytesFile(imagePath, shareThumbIcon.EncodeToJPG());
        var sharePlatform = new AndroidJavaClass(QQShareUtils);
        sharePlatform.CallStatic("QQShareUrl", title, content, url, imagePath, Application.productName);
    }

    /// <summary>
    /// 分享图
    /// </summary>
    /// <param name="shareImg"></param>
    public void QQShareImage(Texture2D shareImg)
    {
        // The native share starts only when the JPEG file write reports success.
        if (MiscUtils.CreateBytesFile(ConstantUtils.PrintScreenPath, shareImg.EncodeToJPG()))
        {
            var sharePlatform = new AndroidJavaClass(QQShareUtils);
            sharePlatform.CallStatic("QQShareImage", ConstantUtils.PrintScreenPath, Application.productName);
        }
    }
    //分享回调
    public UnityAction<QQErrorCode> shareQQCallback;
    public void SetShareQQCallBack(UnityAction<QQErrorCode> callBack)
    {
        shareQQCallback += callBack;
    }
    public void QQCallBack(string errCode)
    {
        // Expects a decimal integer string; int.Parse throws on anything else.
        var qqErrorCode = (QQErrorCode)int.Parse(errCode);
        switch (qqErrorCode)
        {
            // Success runs the handlers once and clears them. Cancel and failure do nothing, which
            // leaves the handlers attached for the next share.
            case QQErrorCode.Success:
                if (shareQQCallback != null)
                {
                    shareQQCallback(qqErrorCode);
                    shareQQCallback = null;
                }
                SharePost(SharePlatform.QQ);
                break;
            case QQErrorCode.UserCancel:
                break;
            case QQErrorCode.Failure:
                break;
            default:
                break;
        }
    }
    #endregion

    /// <summary>
    /// 分享回传
    /// </summary>
    /// <param name="sharePlatform"></param>
    public static void SharePost(SharePlatform sharePlatform)
    {

    }

    #region 公用,分享和第三方登录
    private void OnDestroy()
    {
        instance = null;
    }
    #endregion
}
