/*
 * Drives the running game end to end to check what it hands to the native side: ads, analytics
 * events, the update APK, shares, audio switches, developer scripts and the hourly bonus. Each
 * test launches through Game, steps frames, and reads sdk-log.txt in that launch's data path or
 * the shared server's request log. Native answers are simulated by queueing SendMessage calls.
 * Process-wide settings (environment variables, TZ, the static key in Test, Debug listeners) are
 * changed inside try/finally, so the tests that follow, which run one at a time, start from the
 * usual values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Ads, analytics and APK hand-off, shares, audio, developer test scripts. Image
    /// shares from the share and certificate screens are in SettingsShareTests.
    /// </summary>
    public class HandlersTests
    {
        /// <summary>
        /// Gives an empty string when nothing was logged yet in this launch, so Contains checks
        /// fail as assertions instead of throwing, and Count gives 0.
        /// </summary>
        static string SdkLog()
        {
            string path = Path.Combine(Game.DataPath, "sdk-log.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        // As the native side answers: a SendMessage delivered on the next frame.
        static void Send(string obj, string method, string arg)
        {
            Engine.QueueSendMessage(obj, method, arg);
            // Stepping 0.1 s lets the queued message be delivered before the caller asserts or
            // sends again.
            Game.Wait(0.1f);
        }

        [Fact]
        public void EventVideoWatchedLogsViewAndClearsEvent()
        {
            // Created before sign-in so the log also catches the ad request sent after the free
            // video; disposing it detaches the writer from the shared server.
            using var requests = new Game.ServerLog();
            Game.SignInGuest();
            Game.Tap("_speedBtn");
            Assert.NotNull(Game.Form<EventUI>());
            Game.Tap("_btnFree");
            Assert.True(Game.WaitUntil(() => Game.Form<EventUI>() == null), "event cleared");
            Assert.Contains("LoadRewardVideo slot=YOUR_EVENT_VIDEO_SLOT_ID", SdkLog());
            Assert.Contains("ShowRewardVideo", SdkLog());
            // The trailing space keeps the match to exactly this path, not a longer one that
            // begins with it.
            Assert.Contains("POST /api/user/ad ", requests.ToString());
        }

        [Fact]
        public void ProfileExpressAdPlacedAndClosedWhenLeaving()
        {
            Game.SignInGuest();
            // The first opening shows yesterday's disciples reward instead of the ad.
            Game.Tap("_headBtn");
            if (Game.Find("RewardGetUI/_btnClose") != null)
            {
                Game.Tap("RewardGetUI/_btnClose");
            }
            // Second opening: the express ad is loaded this time.
            Game.Tap("_headBtn");
            // Snapshot of the log so far; Substring(log.Length) below looks only at what the bind
            // tap added.
            string log = SdkLog();
            Assert.Contains("LoadIntAd slot=YOUR_EXPRESS_AD_SLOT_ID", log);
            Game.Tap("_btnBind");
            // Both managers close it.
            Assert.Equal(2, Game.Count(SdkLog().Substring(log.Length), "CloseExpAD"));
        }

        [Fact]
        public void LoginEventsCollectedAndUpdateApkHandedToInstaller()
        {
            // The third argument gives this server an update answer, so the start screen shows the
            // update prompt.
            using var server = GameServer.Server.Start(0, 1, 2);
            Game.Launch();
            // Launch points the game at the shared server; from here on requests go to this one.
            Environment.SetEnvironmentVariable("UNITY_SERVER_BASE", server.BaseUrl);
            Assert.True(Game.WaitUntil(() => Game.Find("_btnUpdate") != null), "update prompt");
            Game.Tap("_btnUpdate");
            // The download runs on its own thread; frames go on meanwhile.
            Assert.True(Game.WaitUntil(() => SdkLog().Contains("InstallApk"), 900), "APK handed over");
            // The size shows that the whole 262144-byte (256 KiB) file was saved before it was
            // handed over.
            Assert.Contains("/apk/巨鲸传说.apk (262144 bytes)", SdkLog());
            Game.Tap("_btnCancel");
            Assert.True(Game.WaitUntil(() => Game.Find("_objLogin") != null), "login buttons");
            Game.Tap("_btnLoginGuest");
            Assert.True(Game.WaitUntil(() => Game.Form<MainUI>() != null), "main screen");
            // Stripping \r and matching the newline makes the bare Login event count on its own,
            // since Login_Guest also starts with Login.
            Assert.Contains("onEventObject Login\n", SdkLog().Replace("\r", ""));
            Assert.Contains("onEventObject Login_Guest", SdkLog());
        }

        [Fact]
        public void TextAndUrlSharesRunTheirCallbacks()
        {
            Game.LaunchToLogin();
            int calls = 0;
            var share = ShareManager.Instance;
            // Each share gets its own callback registration, so three shares must give exactly
            // three calls.
            share.SetShareWechatCallBack(c => calls++);
            share.WechatShareText(ShareManager.WechatShareScene.Friend, "来养鱼");
            Game.Wait(0.1f);
            share.SetShareWechatCallBack(c => calls++);
            share.WechatShareUrl(ShareManager.WechatShareScene.Favorite, "https://fish.example/i", "鱼塘", "来养鱼");
            Game.Wait(0.1f);
            share.SetShareQQCallBack(c => calls++);
            share.QQShareUrl("https://fish.example/i", "鱼塘", "来养鱼");
            Game.Wait(0.1f);
            Assert.Equal(3, calls);
            string log = SdkLog();
            Assert.Contains("ShareText scene=friend text=来养鱼", log);
            Assert.Contains("ShareUrl scene=favorite url=https://fish.example/i title=鱼塘", log);
            // The QQ share hands over an image path under this launch's data path.
            Assert.Contains("QQShareUrl title=鱼塘 content=来养鱼 url=https://fish.example/i image=" + Game.DataPath, log);
            // The thumbnail handed over is a JPEG file.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(ConstantUtils.PrintScreenPath).Take(2));
        }

        [Fact]
        public void MusicAndSoundsFollowTheSwitches()
        {
            Game.SignInGuest();
            var audio = AudioManager.Instance;
            // The music plays on the manager's own AudioSource, while each sound effect gets a
            // child object of its own.
            var music = audio.GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            Assert.EndsWith("background", music.clip.name);
            // A tap adds a child named btn, which is gone after one stepped second.
            Game.Tap("_imdBuyBtn");
            Assert.Equal("btn", audio.transform.GetChild(0).name);
            Game.Wait(1);
            Assert.Equal(0, audio.transform.childCount);

            Game.Tap("_setupBtn");
            // These two toggles on the settings screen turn the music and the sounds off.
            Game.Tap("_rdMusic");
            Game.Tap("_rdSound");
            Assert.False(music.isPlaying);
            Assert.Equal(0, audio.transform.childCount);
            // With sound off, a tap adds no child.
            Game.Tap("_imdBuyBtn");
            Assert.Equal(0, audio.transform.childCount);
            Game.Tap("_rdMusic");
            Assert.True(music.isPlaying);
        }

        [Fact]
        public void DeveloperScriptsSignQueryAndLoadNativeExpressAd()
        {
            Game.Launch();
            Game.Wait(0.5f);
            var logs = new List<string>();
            Action<string, string> onLog = (type, text) => logs.Add(text);
            Debug.Logged += onLog;
            // A developer build logs.
            Debug.unityLogger.logEnabled = true;
            // Test.pk is static, so the shipped value is put back in finally for the tests that
            // follow.
            string shipped = Test.pk;
            using var rsa = RSA.Create(2048);
            try
            {
                // The shipped placeholder is no key: logged, empty signature.
                new GameObject("Test").AddComponent<Test>();
                Game.Wait(0.1f);
                Assert.Contains(logs, l => l.StartsWith("RSA sign failed"));
                // A fresh PKCS#8 key taken from the same rsa object, so its public half can verify
                // the logged signature below.
                Test.pk = Convert.ToBase64String(rsa.ExportPkcs8PrivateKey());
                new GameObject("Test").AddComponent<Test>();
                Game.Wait(0.1f);
            }
            finally
            {
                Test.pk = shipped;
                Debug.Logged -= onLog;
            }
            // The exact bytes the script signs; verification fails if the message differs by a
            // single byte.
            byte[] query = Encoding.UTF8.GetBytes("imei=87b0eae19d4947c643cfb9ed8a6a1438afcab9ce88D7F64151D5&timestamp=1577171515788");
            // A 2048-bit RSA signature is 256 bytes, which is 344 characters in Base64, so the
            // length check skips shorter log lines before decoding.
            Assert.Contains(logs, l => l.Length > 300 && rsa.VerifyData(query, Convert.FromBase64String(l), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            var test2 = new GameObject("Test2").AddComponent<Test2>();
            test2.CanvasTra = Player.Scene.MainCanvas.transform;
            test2.img = new GameObject("img").AddComponent<Image>();
            // Load is tapped before Show; each button is put under the canvas without keeping its
            // world position and reacts through the listener.
            foreach (var (name, click) in new (string, Action)[] { ("LoadButton", test2.LoadClick), ("ShowButton", test2.ShowClick) })
            {
                var button = new GameObject(name);
                button.transform.SetParent(test2.CanvasTra, false);
                UGUIEventListener.Get(button, true).onClick = go => click();
                Game.Tap(name);
            }
            string log = SdkLog();
            Assert.Contains("LoadNativeExpressAd slot=YOUR_EXPRESS_AD_SLOT_ID size=350x0", log);
            Assert.Contains("ShowNativeExpressAd slot=YOUR_EXPRESS_AD_SLOT_ID", log);
        }

        [Theory]
        [InlineData("4", "False")]
        [InlineData("5", "True")]
        [InlineData("2", "")]
        public void VideoCodeSettlesWatchCallbackAtMostOnce(string code, string expected)
        {
            Game.Launch();
            Game.Wait(0.5f);
            var results = new List<bool>();
            // Shown before any video is loaded: only the callback is kept.
            ADManager.Instance.ShowVideoAd(results.Add);
            // Sent twice, but each expected string has at most one entry, so a second code must
            // not call back again; code 4 is expected to give false, 5 true and 2 nothing.
            Send("ADManager", "ReceiveVideoMsg", code);
            Send("ADManager", "ReceiveVideoMsg", code);
            Assert.Equal(expected, string.Join(",", results));
            // Nothing was loaded, so showing never reaches the SDK.
            Assert.DoesNotContain("ShowRewardVideo", SdkLog());
        }

        [Fact]
        public void VideoLoadErrorsRetryFourTimesThenShowOnlyTips()
        {
            // Makes reward-video loads fail in this process; it is cleared in finally.
            Environment.SetEnvironmentVariable("FISH_SDK_VIDEO", "fail");
            try
            {
                Game.LaunchToLogin();
                ADManager.Instance.RequestVideoAD(VideoScene.QY);
                Game.Wait(1);
                // One request is expected to give five loads: the first and four retries.
                Assert.Equal(5, Game.Count(SdkLog(), "LoadRewardVideo slot=YOUR_QY_VIDEO_SLOT_ID"));
                var results = new List<bool>();
                ADManager.Instance.ShowVideoAd(results.Add);
                // With no video cached, showing only pops the tip and never calls back.
                Assert.Equal("广告还没缓存好，请稍后再试", Game.Tip());
                Assert.Empty(results);
                // A new request starts the count again.
                ADManager.Instance.RequestVideoAD(VideoScene.QY);
                Game.Wait(1);
                // Five more loads (5 + 5 = 10) show that the retry count starts again from zero.
                Assert.Equal(10, Game.Count(SdkLog(), "LoadRewardVideo slot=YOUR_QY_VIDEO_SLOT_ID"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("FISH_SDK_VIDEO", null);
            }
        }

        [Fact]
        public void SplashLoadErrorClosesAdAndStartupContinues()
        {
            // Makes the splash ad load fail; the login buttons must still come up.
            Environment.SetEnvironmentVariable("FISH_SDK_SPLASH", "fail");
            try
            {
                Game.LaunchToLogin();
                Assert.Contains("ReceiveSplashMsg(0)", SdkLog());
                Assert.Contains("CloseExpAD", SdkLog());
            }
            finally
            {
                Environment.SetEnvironmentVariable("FISH_SDK_SPLASH", null);
            }
        }

        [Theory]
        [InlineData("WechatCallBack", "0", 1)]
        [InlineData("WechatCallBack", "-1", 0)]
        [InlineData("WechatCallBack", "abc", 0)]
        [InlineData("QQCallBack", "0", 1)]
        [InlineData("QQCallBack", "1", 0)]
        public void ShareCallbackRunsOnceOnSuccessCodeOnly(string method, string code, int expected)
        {
            Game.LaunchToLogin();
            int calls = 0;
            // Both callbacks are set, so calls counts an answer on either channel.
            ShareManager.Instance.SetShareWechatCallBack(c => calls++);
            ShareManager.Instance.SetShareQQCallBack(c => calls++);
            // Only code 0 counts as success on both channels, and a second identical answer must
            // not run the callback again.
            Send("ShareManager", method, code);
            Send("ShareManager", method, code);
            Assert.Equal(expected, calls);
        }

        /// <summary>
        /// Bonus for the time since launch, once per threshold; launched on an earlier day, only the
        /// time since midnight counts. The local clock is set by time zone so the day is known.
        /// </summary>
        [Theory]
        [InlineData(false, new float[] { 3500, 3700, 3800, 10900, 11000, 25300, 25400 }, new[] { 0, 60, 0, 180, 0, 420, 0 })]
        [InlineData(false, new float[] { 14400, 14500, 25300 }, new[] { 180, 0, 420 })]
        [InlineData(true, new float[] { 28800, 28900 }, new[] { 60, 0 })]
        public void HourBonusPaidOncePerThreshold(bool pastMidnight, float[] times, int[] bonuses)
        {
            DateTime utc = DateTime.UtcNow;
            // Local time of day between 12:00 and 13:00, or between 01:30 and 02:30.
            int hour = !pastMidnight ? 12 : utc.Minute < 30 ? 2 : 1;
            // Signed hours from UTC to local time, in -12..11; for example UTC 20:xx with hour 12
            // gives (12 - 20 + 36) % 24 - 12 = -8.
            int offset = (hour - utc.Hour + 36) % 24 - 12;
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Etc/GMT zone names carry the reversed sign, so offset -8 becomes Etc/GMT+8, which is
            // eight hours behind UTC.
            Environment.SetEnvironmentVariable("TZ", offset == 0 ? "Etc/GMT" : "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            // Drops the cached local zone so DateTime.Now reads the new TZ; the assert below
            // checks that it did.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(hour, DateTime.Now.Hour);
                // In the pastMidnight row, 28800 s (8 h) back from a local 01:30–02:29 falls on
                // the previous day, so only the 1.5–2.5 h since midnight count and just 60 is
                // expected.
                Game.Launch();
                var paid = new List<int>();
                foreach (float t in times)
                {
                    // One frame of whatever length brings the stepped clock to t seconds.
                    Engine.Step(t - Time.time);
                    paid.Add(GameManager.Instance.Test());
                }
                // In the first row, 3700 s passes one hour (3600) for 60, 10900 passes three
                // (10800) for 180 and 25300 passes seven (25200) for 420, each paid once; the
                // second row expects a jump straight to 14400 to pay only 180.
                Assert.Equal(bonuses, paid);
            }
            finally
            {
                // TZ is process-wide, so the old value goes back and the cache is cleared again
                // for later tests.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
