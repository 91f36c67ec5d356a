// Stand-in for the QQ sign-in plug-in class com.elvario.chuanshuo.qq.QQLogin; written for this project, not SDK code.
// No QQ service: the sign-in returns the configured user at once.
using System.Collections.Generic;
using AndroidStandIns;

namespace com.elvario.chuanshuo.qq
{
    public class QQLogin
    {
        private const string Source = "QQLogin";

        /// <summary>Answers ThirdPartySdkManager.QQLoginCallback with the user's JSON (openid, nickname, figureurl_qq_1).</summary>
        public static void LoginQQ()
        {
            SdkStandIn.Log(Source, "LoginQQ");
            var json = SdkStandIn.ToJson(new Dictionary<string, string>
            {
                { "openid", SdkStandIn.OpenId },
                { "nickname", SdkStandIn.NickName },
                { "figureurl_qq_1", SdkStandIn.AvatarUrl }
            });
            SdkStandIn.Send(Source, "ThirdPartySdkManager", "QQLoginCallback", json);
        }
    }
}
