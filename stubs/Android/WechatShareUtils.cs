// Stand-in for the WeChat share plug-in class com.elvario.chuanshuo.wx.ShareUtils; written for this project,
// not SDK code. Nothing is posted: the share is logged, its image saved to shared/, and it succeeds.
using AndroidStandIns;

namespace com.elvario.chuanshuo.wx
{
    public class ShareUtils
    {
        private const string Source = "WechatShare";
        private const string Success = "0";

        // Scene numbers of ShareManager.WechatShareScene.
        private static string Scene(int scene)
        {
            return scene == 0 ? "friend" : scene == 1 ? "moments" : scene == 2 ? "favorite" : "scene" + scene;
        }

        /// <summary>Answers ShareManager.WechatCallBack "0".</summary>
        public static void ShareImage(int scene, byte[] imageData, byte[] thumbData)
        {
            var path = SdkStandIn.SaveShared("wx-" + Scene(scene), imageData);
            SdkStandIn.Log(Source, "ShareImage scene=" + Scene(scene) + " image=" + path + " thumb=" + (thumbData == null ? 0 : thumbData.Length) + " bytes");
            SdkStandIn.Send(Source, "ShareManager", "WechatCallBack", Success);
        }

        /// <summary>Answers ShareManager.WechatCallBack "0".</summary>
        public static void ShareText(int scene, string content)
        {
            SdkStandIn.Log(Source, "ShareText scene=" + Scene(scene) + " text=" + content);
            SdkStandIn.Send(Source, "ShareManager", "WechatCallBack", Success);
        }

        /// <summary>Answers ShareManager.WechatCallBack "0".</summary>
        public static void ShareUrl(int scene, string url, string title, string content, byte[] thumbData)
        {
            var path = SdkStandIn.SaveShared("wx-url-" + Scene(scene), thumbData);
            SdkStandIn.Log(Source, "ShareUrl scene=" + Scene(scene) + " url=" + url + " title=" + title
                + " content=" + content + " thumb=" + path);
            SdkStandIn.Send(Source, "ShareManager", "WechatCallBack", Success);
        }
    }
}
