// Stand-in for the native tools class com.elvario.chuanshuo.MainTools (Umeng analytics, QQ/WeChat registration,
// APK install); written for this project, not SDK code. Everything handed over is logged to sdk-log.txt.
using System.IO;
using AndroidStandIns;

namespace com.elvario.chuanshuo
{
    public class MainTools
    {
        private const string Source = "MainTools";

        /// <summary>Registers the app with QQ and WeChat; always succeeds here.</summary>
        public static bool InitQQWx()
        {
            SdkStandIn.Log(Source, "InitQQWx");
            return true;
        }

        public static void InitUmeng(string appKey, string channel, string messageSecret)
        {
            SdkStandIn.Log(Source, "InitUmeng appKey=" + appKey + " channel=" + channel + " secret=" + messageSecret);
        }

        /// <summary>One analytics event.</summary>
        public static void onEventObject(string eventName)
        {
            SdkStandIn.Log(Source, "onEventObject " + eventName);
        }

        public static bool IsQQInstalled(object activity)
        {
            SdkStandIn.Log(Source, "IsQQInstalled -> true");
            return true;
        }

        public static bool IsWechatInstalled()
        {
            SdkStandIn.Log(Source, "IsWechatInstalled -> true");
            return true;
        }

        /// <summary>Hands the APK to the installer: logged with its size, nothing is installed.</summary>
        public static void InstallApk(string path)
        {
            var size = File.Exists(path) ? new FileInfo(path).Length + " bytes" : "missing";
            SdkStandIn.Log(Source, "InstallApk " + path + " (" + size + ")");
        }
    }
}
