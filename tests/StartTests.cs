/*
 * Drives the game from a fresh launch through the start screen, checking the loading bar, the
 * offline wait, the update prompt, remote config tables, guest, phone and SDK logins, the
 * agreement pages, the data loaded after login, and the JSON read helpers. Several tests start
 * their own GameServer with chosen version answers or config folders and pass it to Game.Launch or
 * Game.LaunchToLogin. Launching with keepData reuses saved data, which is how silent sign-in is
 * tested. Environment variables set for the SDK logins are cleared in finally blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Start-up and sign-in; the version answers, config count, saved login and the
    /// response and JSON parsers they rest on.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The tip shown when login is tried without the agreement accepted.
        /// </summary>
        const string AgreeTip = "请阅读并同意用户协议和隐私政策";

        [Fact]
        public void LaunchFillsLoadingBarLoadsFishAndChecksVersion()
        {
            Game.Launch();
            Assert.True(Game.WaitUntil(() => Game.Find("_sldLoading") != null), "start screen");
            var bar = Game.Find("_sldLoading").GetComponent<Slider>();
            // The bar starts at 0 and must reach 100, so its maximum is at least 100.
            Assert.Equal(0, bar.value);
            Assert.True(Game.WaitUntil(() => bar.value >= 100), "loading bar full");
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null), "login buttons");
            // The bar is removed once the login buttons appear.
            Assert.Null(Game.Find("_sldLoading"));
            // The fish table is loaded during start-up; fish id 1 carries the shipped name.
            Assert.Equal("小虾米", GameManager.Instance.GetFishModelById(1).name);
            // The version answer (update 0) goes on to config and login without the update prompt.
            Assert.Null(Game.Form<UpdateUI>());
        }

        // Offline branch
        [Fact]
        public void OfflineLaunchWaitsWithTipAndLoaderUntilNetworkReturns()
        {
            Game.Launch();
            // The network is cut right after launch, so start-up shows the loader and the offline
            // tip instead of going on.
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.True(Game.WaitUntil(() => Game.Find("loading(Clone)") != null), "loader");
            Assert.Equal("应用需要联网，请检查您的网络环境", Game.Tip());
            // Five seconds with no network must still show no login or guest button.
            Game.Wait(5);
            Assert.Null(Game.Find("_objLogin") ?? Game.Find("_btnLoginGuest"));
            // Once reachability returns, start-up goes on by itself and the loader is removed.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null), "login buttons");
            Assert.Null(Game.Find("loading(Clone)"));
        }

        // The version answers: update 2 opens the prompt; "later" goes on, forced quits.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdateAnswerOpensPromptThatContinuesOrQuits(bool force)
        {
            // The server answers the version check with update 2, forced or not, per the theory
            // data.
            using var server = GameServer.Server.Start(0, 1, 2, force);
            Game.Launch(server: server);
            Assert.True(Game.WaitUntil(() => Game.Form<UpdateUI>() != null), "update prompt");
            Assert.Null(Game.Find("_btnLoginGuest"));
            // The cancel label reads quit when the update is forced and next update otherwise.
            Assert.Equal(force ? "退出" : "下次更新", Game.Text("_txtBtnCancel"));
            Assert.Contains("1.0.3", Game.Text("_txtNotice"));
            Game.Tap("_btnCancel");
            // Only the forced prompt requests quit and stays open; the other closes and the login
            // buttons appear within 5 seconds.
            Assert.Equal(force, Application.QuitRequested);
            Assert.Equal(force, Game.Form<UpdateUI>() != null);
            Assert.Equal(!force, Game.WaitUntil(() => Game.Find("_objLogin") != null, 5));
        }

        [Fact]
        public void RemoteConfigReplacesShippedTableBeforeLogin()
        {
            // A unique temp folder keeps each run's config files apart.
            string dir = Path.Combine(Path.GetTempPath(), "fishgame-config-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // fish.json is the shipped table with the first fish renamed, so the shown name tells
            // which table was used; box.json is copied unchanged.
            File.WriteAllText(Path.Combine(dir, "fish.json"),
                File.ReadAllText(Path.Combine(Game.Server.ConfigDir, "fish.json")).Replace("小虾米", "远程虾米"));
            File.WriteAllText(Path.Combine(dir, "box.json"), File.ReadAllText(Path.Combine(Game.Server.ConfigDir, "box.json")));
            using var server = GameServer.Server.Start(0, 1, configDir: dir);
            Game.LaunchToLogin(server);
            // ConfigCount reads 0 once login is reached.
            Assert.Equal(0, StartUI.ConfigCount);
            // The renamed fish is read back from the table now held in memory.
            Assert.Equal("远程虾米", AssetManager.Instance.GetCommonJsonByPath("fish")[0].TryGetString("Name"));

            // The downloaded table is kept, so the next launch builds its fish from it.
            Game.Launch(keepData: true, server: server);
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null), "login buttons");
            Assert.Equal("远程虾米", GameManager.Instance.GetFishModelById(1).name);
        }

        // A listed table that comes back empty, fails or names no file is done with too (the
        // shipped one stays), so login still starts.
        [Fact]
        public void LoginStartsWhenListedTablesComeEmptyFailOrNameNoFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fishgame-config-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // An empty box.json stands for a listed table that comes back empty.
            File.WriteAllText(Path.Combine(dir, "box.json"), "");
            using var server = GameServer.Server.Start(0, 1, configDir: dir);
            Game.LaunchToLogin(server);
            Assert.Equal(0, StartUI.ConfigCount);
            // The shipped box table is still loaded after the empty download.
            Assert.NotEmpty(AssetManager.Instance.GetCommonJsonByPath("box"));

            var start = Object.FindObjectOfType<StartUI>();
            // The login buttons are hidden so that their return shows UpdateConfig finished.
            Game.Find("_objLogin").SetActive(false);
            // One url names a missing file and one names no file at all.
            var urls = new List<string> { server.BaseUrl + "/config/missing.json", server.BaseUrl + "/config" };
            // UpdateConfig is private, so it is called by reflection on the live StartUI.
            typeof(StartUI).GetMethod("UpdateConfig", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(start, new object[] { urls });
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null, 5), "login buttons");
            Assert.Equal(0, StartUI.ConfigCount);
        }

        // Guest login and the saved login
        [Fact]
        public void GuestLoginNeedsAgreementAndNextLaunchSignsInSilently()
        {
            Game.LaunchToLogin();
            // The first tap clears the agreement toggle, so the guest login is refused with
            // AgreeTip and no main form opens; the second tap sets it again.
            Game.Tap("_tgReadContract");
            Game.Tap("_btnLoginGuest");
            Assert.Equal(AgreeTip, Game.Tip());
            Game.Wait(1);
            Assert.Null(Game.Form<MainUI>());

            Game.Tap("_tgReadContract");
            Game.Tap("_btnLoginGuest");
            Game.AssertMainScreen();
            string uid = UserInfoModel.Instance.UserId;
            Assert.False(string.IsNullOrEmpty(uid));

            Game.Launch(keepData: true);
            // buttons records whether the login buttons showed at any poll during the silent
            // sign-in; they must never show.
            bool buttons = false;
            Assert.True(Game.WaitUntil(() =>
            {
                buttons |= Game.Find("_objLogin") != null;
                return Game.Form<MainUI>() != null;
            }), "silent login");
            Assert.False(buttons);
            // The silent sign-in restores the same user id.
            Assert.Equal(uid, UserInfoModel.Instance.UserId);

            // A server that refuses the saved user leaves the login buttons to the player.
            using var other = GameServer.Server.Start(0, 1);
            // The new server does not know the saved user, so the silent sign-in fails.
            Game.Launch(keepData: true, server: other);
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null), "login buttons");
        }

        [Fact]
        public void PhoneLoginChecksNumberCoolsDownAndComparesCode()
        {
            using var log = new Game.ServerLog();
            Game.LaunchToLogin();
            Game.Tap("_btnLoginPhone");
            Assert.NotNull(Game.Form<BindPhoneUI>());
            Assert.Equal("登 录", Game.Text("_txtBtn"));
            // Ten digits are refused as invalid before any request.
            Game.Type("_ifPhone", "1380013800");
            Game.Tap("_btnCode");
            Assert.Equal("请输入合法的手机号", Game.Tip());

            Game.Type("_ifPhone", "13800138000");
            Game.Tap("_btnCode");
            // The first valid request starts a 120 s countdown that drops by one each second.
            Assert.Equal("120s", Game.Text("_txtCounter"));
            Game.Wait(1.1f);
            Assert.Equal("119s", Game.Text("_txtCounter"));
            // Tapping during the cooldown must not send a second request: the log holds only one
            // SMS call.
            Game.Tap("_btnCode");
            // Each one-second step ends on a frame, so the count runs a little over 120 s.
            Game.Wait(125);
            Assert.Equal("获取验证码", Game.Text("_txtCounter"));
            // Assert.Single with a filter passes only when exactly one log line names the SMS
            // endpoint.
            Assert.Single(log.ToString().Split('\n'), l => l.Contains("/api/sms/index"));

            // The server, not the client, compares the code with the one it sent.
            Game.Type("_ifCode", "000000");
            Game.Tap("BindPhoneUI/_traPanel/_btnBind");
            Assert.True(Game.WaitUntil(() => Game.Tip() == "验证码错误", 5), "code refused by the server");
            Assert.Null(Game.Form<MainUI>());
            Game.Type("_ifCode", log.SmsCode());
            Game.Tap("BindPhoneUI/_traPanel/_btnBind");
            Game.AssertMainScreen();
            Assert.Equal("13800138000", UserInfoModel.Instance.Phone);
        }

        [Theory]
        [InlineData("_btnQQLogin")]
        [InlineData("_btnWXLogin")]
        public void SdkLoginReachesMainScreenWithSdkNickname(string button)
        {
            // Both button names are 11 characters long, so the nickname is 小鱼11 in each case.
            System.Environment.SetEnvironmentVariable("FISH_SDK_NICKNAME", "小鱼" + button.Length);
            try
            {
                Game.LaunchToLogin();
                Game.Tap(button);
                Game.AssertMainScreen();
                // The nickname comes from the SDK login, not from the server.
                Assert.Equal("小鱼" + button.Length, UserInfoModel.Instance.UserNick);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("FISH_SDK_NICKNAME", null);
            }
        }

        [Fact]
        public void AgreementAndPrivacyButtonsShowTheirPage()
        {
            Game.LaunchToLogin();
            // The agreement button opens ContractUI on the agreement panel; the privacy button
            // switches it to the privacy panel.
            Game.Tap("_btnContract");
            Assert.NotNull(Game.Form<ContractUI>());
            Assert.NotNull(Game.Find("_objPanelContract"));
            Assert.Null(Game.Find("_objPanelPrivacy"));
            Game.Tap("_btnPrivacy");
            Assert.NotNull(Game.Find("_objPanelPrivacy"));
            Assert.Null(Game.Find("_objPanelContract"));
        }

        [Fact]
        public void AfterLoginUserInfoMainScreenDisciplesDataAndNoticeShow()
        {
            Game.SignInGuest();
            var user = UserInfoModel.Instance;
            // The diamond label shows CurDiamonds as a plain number.
            Assert.Equal(user.CurDiamonds.ToString(), Game.Text("_txtUserDiamond"));
            Assert.True(Game.WaitUntil(() => Game.Form<AnnounceUI>() != null), "notice");
            Assert.StartsWith("欢迎来到鱼塘", Game.Text("_txtAnnounce"));
            Assert.StartsWith("邀请好友", user.ContentApp1);
            Assert.False(string.IsNullOrEmpty(user.YestdMaxUserName));
            // The data loaded after login must hold yesterday's top disciple name, and a top count
            // no lower than the reward.
            Assert.True(user.YestMaxCount >= user.YestReward);
            Game.Tap("_imgCloseNormal");
            Assert.Null(Game.Form<AnnounceUI>());

            // User info refused after the login: the start screen stays, with its login buttons.
            Game.LaunchToLogin();
            PointerInput.Tap(Game.Find("_btnLoginGuest"));
            using (Game.Elsewhere())
            {
                // Two seconds pass with no main form, and the login buttons stay.
                Game.Wait(2);
                Assert.Null(Game.Form<MainUI>());
                Assert.NotNull(Game.Find("_objLogin"));
            }
        }

        /// <summary>
        /// TryGetInt falls back to 3 when the key is missing; the InFalse and WithFalse forms read
        /// the string false as 0; TryGetDouble parses the string 1.5E3 as 1500; TryGetBool gives
        /// true for 1 but false for JSON true.
        /// </summary>
        [Theory]
        [InlineData("TryGetInt", "{\"v\":5}", 5)]
        [InlineData("TryGetInt", "{}", 3)]
        [InlineData("TryGetIntInFalse", "{\"v\":\"false\"}", 0)]
        [InlineData("TryGetDouble", "{\"v\":\"1.5E3\"}", 1500)]
        [InlineData("TryGetDouble", "{\"v\":2.25}", 2.25)]
        [InlineData("TryGetDoubleWithFalse", "{\"v\":\"false\"}", 0)]
        [InlineData("TryGetBool", "{\"v\":1}", 1)]
        [InlineData("TryGetBool", "{\"v\":true}", 0)]
        public void JsonParsersReadNumbersStringsFalseAndDefaults(string parser, string json, double expected)
        {
            var d = JsonMapper.ToObject(json);
            // Each result is widened to double so one expected column serves every parser, with
            // TryGetBool mapped to 1 or 0.
            double got = parser switch
            {
                "TryGetInt" => d.TryGetInt("v", 3),
                "TryGetIntInFalse" => d.TryGetIntInFalse("v"),
                "TryGetDouble" => d.TryGetDouble("v"),
                "TryGetDoubleWithFalse" => d.TryGetDoubleWithFalse("v"),
                _ => d.TryGetBool("v") ? 1 : 0
            };
            Assert.Equal(expected, got);
        }
    }
}
