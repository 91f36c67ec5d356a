// Stand-in for the ad SDK bridge com.jujing.chuanshuo.AdManager (Java plug-in); written for this project, not SDK code.
// No ads are shown: every request is logged to sdk-log.txt and answered with the codes ADManager reads.
using System;
using AndroidStandIns;

namespace com.jujing.chuanshuo
{
    public class AdManager
    {
        private const string Source = "AdManager";

        // Codes of ADManager.ReceiveVideoMsg / ReceiveSplashMsg.
        private const string VideoLoadError = "1", VideoLoaded = "2", VideoLoadBegin = "3";
        private const string VideoClosed = "4", VideoWatched = "5";
        private const string SplashLoadError = "0", SplashLoaded = "1", SplashClosed = "2";

        private static AdManager _instance;

        private string _objectName;
        private string _nativeExpressSlot;

        static AdManager()
        {
            UnityEngine.Engine.Resetting += () => _instance = null;
        }

        /// <summary>One bridge per process; objectName is the GameObject that receives the answers.</summary>
        public static AdManager GetInstance(string objectName)
        {
            if (_instance == null)
            {
                _instance = new AdManager();
            }
            _instance._objectName = objectName;
            SdkStandIn.Log(Source, "GetInstance receiver=" + objectName);
            return _instance;
        }

        public void InitTTAdSdk(string appId, string appName, bool debug)
        {
            SdkStandIn.Log(Source, "InitTTAdSdk appId=" + appId + " appName=" + appName + " debug=" + debug);
        }

        public void RequestPermission()
        {
            SdkStandIn.Log(Source, "RequestPermission");
        }

        /// <summary>Load begins then completes ("3", "2"); with FISH_SDK_VIDEO=fail the load errors ("1").</summary>
        public void LoadRewardVideo(string slotId)
        {
            SdkStandIn.Log(Source, "LoadRewardVideo slot=" + slotId);
            if (string.Equals(SdkStandIn.Setting("FISH_SDK_VIDEO"), "fail", StringComparison.OrdinalIgnoreCase))
            {
                SdkStandIn.Send(Source, _objectName, "ReceiveVideoMsg", VideoLoadError);
                return;
            }
            SdkStandIn.Send(Source, _objectName, "ReceiveVideoMsg", VideoLoadBegin);
            SdkStandIn.Send(Source, _objectName, "ReceiveVideoMsg", VideoLoaded);
        }

        /// <summary>The video is watched to the end ("5"), then closed ("4").</summary>
        public void ShowRewardVideo()
        {
            SdkStandIn.Log(Source, "ShowRewardVideo");
            SdkStandIn.Send(Source, _objectName, "ReceiveVideoMsg", VideoWatched);
            SdkStandIn.Send(Source, _objectName, "ReceiveVideoMsg", VideoClosed);
        }

        public void LoadIntAd(string slotId, int width, int height)
        {
            SdkStandIn.Log(Source, "LoadIntAd slot=" + slotId + " size=" + width + "x" + height);
        }

        public void LoadNativeExpressAd(string slotId, int width, int height)
        {
            _nativeExpressSlot = slotId;
            SdkStandIn.Log(Source, "LoadNativeExpressAd slot=" + slotId + " size=" + width + "x" + height);
        }

        public void ShowNativeExpressAd()
        {
            SdkStandIn.Log(Source, "ShowNativeExpressAd slot=" + (_nativeExpressSlot ?? "(none loaded)"));
        }

        public void SetExpRect(int x, int y, int width, int height, bool isUp)
        {
            SdkStandIn.Log(Source, "SetExpRect x=" + x + " y=" + y + " size=" + width + "x" + height + " up=" + isUp);
        }

        public void CloseExpAD()
        {
            SdkStandIn.Log(Source, "CloseExpAD");
        }

        /// <summary>The splash loads ("1") and is closed ("2"); with FISH_SDK_SPLASH=fail the load errors ("0").</summary>
        public void loadSplashAd(string slotId, int width, int height)
        {
            SdkStandIn.Log(Source, "loadSplashAd slot=" + slotId + " size=" + width + "x" + height);
            if (string.Equals(SdkStandIn.Setting("FISH_SDK_SPLASH"), "fail", StringComparison.OrdinalIgnoreCase))
            {
                SdkStandIn.Send(Source, _objectName, "ReceiveSplashMsg", SplashLoadError);
                return;
            }
            SdkStandIn.Send(Source, _objectName, "ReceiveSplashMsg", SplashLoaded);
            SdkStandIn.Send(Source, _objectName, "ReceiveSplashMsg", SplashClosed);
        }
    }
}
