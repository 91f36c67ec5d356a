// Stand-in for the WeChat sign-in plug-in class com.elvario.chuanshuo.wx.WechatLogin; written for this project,
// not SDK code. No WeChat service: the sign-in returns the configured user at once.
using System.Collections.Generic;
using AndroidStandIns;

namespace com.elvario.chuanshuo.wx
{
    public class WechatLogin
    {
        private const string Source = "WechatLogin";

        /// <summary>Answers ThirdPartySdkManager.WechatLoginCallback with the user's JSON (openid, nickname, headimgurl).</summary>
        public static void LoginWeChat(string state)
        {
            SdkStandIn.Log(Source, "LoginWeChat state=" + state);
            var json = SdkStandIn.ToJson(new Dictionary<string, string>
            {
                { "openid", SdkStandIn.OpenId },
                { "nickname", SdkStandIn.NickName },
                { "headimgurl", SdkStandIn.AvatarUrl }
            });
            SdkStandIn.Send(Source, "ThirdPartySdkManager", "WechatLoginCallback", json);
        }
    }
}
