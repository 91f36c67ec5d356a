// Stand-in for the QQ share plug-in class com.elvario.chuanshuo.qq.ShareUtils; written for this project, not SDK code.
// Nothing is posted: the share is logged, its image copied to shared/, and it succeeds.
using AndroidStandIns;

namespace com.elvario.chuanshuo.qq
{
    public class ShareUtils
    {
        private const string Source = "QQShare";
        private const string Success = "0";

        /// <summary>Answers ShareManager.QQCallBack "0".</summary>
        public static void QQShareUrl(string title, string content, string url, string imagePath, string appName)
        {
            var copy = SdkStandIn.CopyShared("qq-url", imagePath);
            SdkStandIn.Log(Source, "QQShareUrl title=" + title + " content=" + content + " url=" + url
                + " image=" + copy + " app=" + appName);
            SdkStandIn.Send(Source, "ShareManager", "QQCallBack", Success);
        }

        /// <summary>Answers ShareManager.QQCallBack "0".</summary>
        public static void QQShareImage(string imagePath, string appName)
        {
            var copy = SdkStandIn.CopyShared("qq-image", imagePath);
            SdkStandIn.Log(Source, "QQShareImage image=" + copy + " app=" + appName);
            SdkStandIn.Send(Source, "ShareManager", "QQCallBack", Success);
        }
    }
}
