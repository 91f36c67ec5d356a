/*
 * Drives the running game to check the settings screen, account binding, the info panels, logging
 * out, the disciples list, the share screen, the rank-up certificate, the tip pop-up and the
 * blocked-word check. Most tests sign in as a guest, then tap named objects, type into fields and
 * wait on conditions. They assert on shown text, on PlayerPrefs, on the UserInfoModel singleton
 * and on files written to disk. Tests that change environment variables or write cache files undo
 * this in finally blocks, so later tests start from the same state. Fish, Amounts, CachePath and
 * ReadQr read fish counts, list amounts, cache paths and QR contents from the live scene for
 * several tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Tests
{
    /// <summary>
    /// Settings, binding, panels, log out, disciples, share, certificate, tips.
    /// </summary>
    public class SettingsShareTests
    {

        /// <summary>
        /// True when Game.Find locates an object by that name or path; it checks both that buttons
        /// appear and that panels are gone.
        /// </summary>
        static bool Shown(string name) => Game.Find(name) != null;


        [Fact]
        public void SwitchesAreSavedAndSurviveRestart()
        {
            Game.SignInGuest();
            Game.Tap("_setupBtn");
            Assert.Equal("v1.0.2", Game.Text("_txtVersion"));
            // Music is toggled twice so it ends as it started, while sound and vibration are
            // toggled once each; the labels then read on, off, on.
            Game.Tap("_rdMusic");
            Game.Tap("_rdMusic");
            Game.Tap("_rdSound");
            Game.Tap("_rdShock");
            Assert.Equal(new[] { "开", "关", "开" }, new[] { Game.Text("_txtMusic"), Game.Text("_txtSound"), Game.Text("_txtShock") });
            // The -1 default makes a missing key fail the check instead of passing as a stored 0
            // or 1.
            Assert.Equal(1, PlayerPrefs.GetInt("AudioMusicOn", -1));
            Assert.Equal(0, PlayerPrefs.GetInt("AudioSoundOn", -1));

            // Relaunching with keepData keeps PlayerPrefs, so the guest signs in silently and the
            // switches must come back from storage, not from memory.
            Game.Launch(keepData: true);
            // The main form alone is not enough: the start screen clone must also be gone before
            // the settings button is tapped.
            Assert.True(Game.WaitUntil(() => Game.Form<MainUI>() != null && !Shown("StartUI(Clone)")), "silent login");
            Game.Tap("_setupBtn");
            Assert.Equal(new[] { "开", "关" }, new[] { Game.Text("_txtMusic"), Game.Text("_txtSound") });
            // The AudioManager state is checked as well, so the restored switches are applied and
            // not only shown.
            Assert.True(AudioManager.Instance.IsMusicOn);
            Assert.False(AudioManager.Instance.IsSoundOn);
        }

        [Fact]
        public void BindPanelShowsEachAccountBoundOnlyOnceAccepted()
        {
            // The server log is kept so the test can read the SMS code the server really sent.
            using var log = new Game.ServerLog();
            Game.SignInGuest();
            Game.Tap("_setupBtn");
            Game.Tap("_btnBind");
            // Before any binding, each account shows its bind button and none shows bound text.
            Assert.True(Shown("_btnPhone") && Shown("_btnWx") && Shown("_btnQQ"));
            Assert.False(Shown("_txtPhone") || Shown("_txtWx") || Shown("_txtQQ"));

            Game.Tap("_btnWx");
            Assert.True(Game.WaitUntil(() => Shown("_txtWx")), "WeChat bound");
            // The _panelBind path checks that the WeChat button left the bind panel, while the QQ
            // button stays.
            Assert.False(Shown("_panelBind/_btnWx"));
            Assert.True(Shown("_btnQQ"));

            // The server refuses a wrong SMS code; the right one binds the phone.
            Game.Tap("_btnPhone");
            Game.Type("_ifPhone", "13912345678");
            Game.Tap("BindPhoneUI/_traPanel/_btnCode");
            Game.Type("_ifCode", "wrong");
            Game.Tap("BindPhoneUI/_traPanel/_btnBind");
            Game.Wait(1);
            // Phone is still the empty string after the wrong code, so a refused bind stores
            // nothing.
            Assert.Equal("", UserInfoModel.Instance.Phone);
            // The right code comes from the server log, not from a fixed value.
            Game.Type("_ifCode", log.SmsCode());
            Game.Tap("BindPhoneUI/_traPanel/_btnBind");
            Assert.True(Game.WaitUntil(() => Shown("_txtPhone")), "phone bound");
            Assert.Equal("13912345678", UserInfoModel.Instance.Phone);
            Assert.False(Shown("_panelBind/_btnPhone"));
        }

        [Fact]
        public void BindRefusedByServerLeavesAccountUnbound()
        {
            // One fresh openid for the whole process makes both guest users offer the same QQ
            // account, so the second bind hits an account bound elsewhere.
            Environment.SetEnvironmentVariable("FISH_SDK_OPENID", "qq-s8-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Two guests in turn try to bind QQ; only the state after the second attempt is
                // checked.
                for (int user = 0; user < 2; user++)
                {
                    Game.SignInGuest();
                    Game.Tap("_setupBtn");
                    Game.Tap("_btnBind");
                    Game.Tap("_btnQQ");
                    Game.Wait(1);
                }
                // The refusal tip says the QQ is bound to another account, and the QQ button stays
                // unbound.
                Assert.Equal("该QQ已绑定其他账号", Game.Tip());
                Assert.True(Shown("_btnQQ"));
                Assert.False(Shown("_txtQQ"));
                Assert.Equal("", UserInfoModel.Instance.QQID);
            }
            finally
            {
                // Cleared in finally so other tests fall back to their own openid.
                Environment.SetEnvironmentVariable("FISH_SDK_OPENID", null);
            }
        }

        [Fact]
        public void IntroProblemAndAboutPanelsOpenAndClose()
        {
            Game.SignInGuest();
            Game.Tap("_setupBtn");
            foreach (var (button, panel) in new[] { ("_btnIntro", "_panelIntro"), ("_btnProblem", "_panelProblem"), ("_btnAbout", "_panelAbout") })
            {
                Game.Tap(button);
                Assert.True(Shown(panel), panel);
                // The About panel is left open because its QQ text is read after the loop.
                if (panel != "_panelAbout")
                {
                    Game.Tap(panel + "/_btnClose");
                    Assert.False(Shown(panel), panel);
                }
            }
            Assert.Equal("800812345", Game.Text("_panelAbout/_txtQQ"));
            // The privacy and terms buttons switch between two panels, and only one shows at a
            // time.
            Game.Tap("_btnPrivacy");
            Assert.True(Shown("_objPanelPrivacy") && !Shown("_objPanelContract"));
            Game.Tap("_btnTk");
            Assert.True(Shown("_objPanelContract") && !Shown("_objPanelPrivacy"));
        }

        [Fact]
        public void LogOutClearsDataAndNextSignInShowsNewUser()
        {
            Game.SignInGuest();
            string oldUid = UserInfoModel.Instance.UserId;
            // Buying takes the pond from one fish to two, which gives data that logging out must
            // clear.
            Game.Tap("_imdBuyBtn");
            Assert.True(Game.WaitUntil(() => Fish() == 2), "bought");
            Game.Tap("_setupBtn");
            Game.Tap("_btnExit");
            Assert.True(Game.WaitUntil(() => Shown("_objLogin")), "start screen");
            Assert.Null(Game.Form<MainUI>());
            // Both the saved user id and an audio switch key are removed from PlayerPrefs.
            Assert.False(PlayerPrefs.HasKey("uidKey") || PlayerPrefs.HasKey("AudioMusicOn"));

            // Signing in again through WeChat must give a different user with starting values: one
            // fish, coins shown as 1K and 10000 diamonds.
            Game.Tap("_btnWXLogin");
            Assert.True(Game.WaitUntil(() => Game.Form<MainUI>() != null && !Shown("StartUI(Clone)")), "main screen");
            Assert.NotEqual(oldUid, UserInfoModel.Instance.UserId);
            Assert.Equal(1, Fish());
            Assert.Equal("1K", Game.Text("_txtUserCoins"));
            Assert.Equal("10000", Game.Text("_txtUserDiamond"));
        }

        /// <summary>
        /// Counts fish items above level 0, skipping the one named tmp.
        /// </summary>
        static int Fish() => Game.Find("_itemPanel").GetComponentsInChildren<FishItem>().Count(f => f.gameObject.name != "tmp" && f.Level > 0);

        /// <summary>
        /// Drops the first character of each row's first Text and parses the rest as an int, so a
        /// label such as "X35" gives 35; any other shape throws.
        /// </summary>
        static int[] Amounts() => Game.Find("_traContent").GetComponentsInChildren<AppItem>()
            .Select(i => int.Parse(i.GetComponentsInChildren<Text>()[0].text.Substring(1))).ToArray();

        [Fact]
        public void DisciplesSortPageShareAndGuide()
        {
            Game.SignInGuest();
            Game.Tap("_inviteBtn");
            // Opening asks for pages 1 and 2 (Init and Open): all twelve disciples.
            Assert.True(Game.WaitUntil(() => Amounts().Length == 12), "today list");
            Assert.Equal("我的徒弟：12人", Game.Text("_txtAppCount"));
            // Only the first page of ten is checked for descending order.
            var today = Amounts().Take(10).ToArray();
            Assert.Equal(today.OrderByDescending(a => a), today);

            Game.Tap("_btnTotalSort");
            // Total sort starts again from one page of ten and switches the selected marker.
            Assert.True(Game.WaitUntil(() => Amounts().Length == 10), "total page 1");
            Assert.True(Shown("_objTsselect") && !Shown("_objDaysselect"));
            var total = Amounts();
            Assert.Equal(total.OrderByDescending(a => a), total);
            // The list must sit inside the page scroll rect, which is what gets dragged next.
            Assert.NotNull(Game.Find("_pageRect/_content/_traContent"));
            // Dragging the page view loads page two, bringing the list from ten to twelve.
            PointerInput.DragTo(Game.Find("_pageRect"), new Vector2(540, 1700));
            Assert.True(Game.WaitUntil(() => Amounts().Length == 12), "total page 2");
            // The total label must equal the sum of all twelve shown amounts.
            Assert.Equal(Game.Text("_txtTotal"), "累计分红：" + Amounts().Sum());

            // Reopened, the list starts again at its first page.
            Game.Tap("ApprenticeUI/BtnClose");
            Game.Tap("_inviteBtn");
            Assert.True(Game.WaitUntil(() => Amounts().Length == 10), "first page again");

            // The guide button shows _uiFeet, and its share button opens the share form.
            Game.Tap("_btnGLue");
            Assert.True(Shown("_uiFeet"));
            Game.Tap("_uiFeet/_btnShare");
            Assert.NotNull(Game.Form<ShareUI>());
        }

        /// <summary>
        /// Share tests tell images apart by texture height.
        /// </summary>
        static Texture2D Tex(Image image) => image.sprite.texture;

        /// <summary>
        /// Names the cache file for the i-th share image url as the cache folder, the url's MD5
        /// hash and .png, so the files written here are the ones the game looks up.
        /// </summary>
        static string CachePath(int i) => ConstantUtils.TemporaryCacheTexturePath + Utils.FileUtils.GetMd5Hash(UserInfoModel.Instance.LstShareImage[i]) + ".png";

        /// <summary>The QR code drawn on the image, read back.</summary>
        static string ReadQr(Image image)
        {
            var tex = image.sprite.texture;
            var lum = new byte[tex.width * tex.height];
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    // The red channel is copied as grey, and rows are flipped because Unity
                    // textures start at the bottom-left while the reader expects top-down rows.
                    lum[y * tex.width + x] = (byte)(tex.GetPixel(x, tex.height - 1 - y).r * 255);
                }
            }
            // Gray8 means one byte per pixel, matching the lum array of width times height.
            var source = new RGBLuminanceSource(lum, tex.width, tex.height, RGBLuminanceSource.BitmapFormat.Gray8);
            // A generated code, read as one: the finder-pattern search misses a few percent of them.
            var pure = new Dictionary<DecodeHintType, object> { { DecodeHintType.PURE_BARCODE, true } };
            return new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)), pure).Text;
        }

        [Fact]
        public void ShareImagesWrapAroundAndComeFromCacheElseDownload()
        {
            Game.SignInGuest();
            // Cached images 3x1 and 3x3 tell which one shows; the second one is unreadable.
            for (int i = 0; i < 3; i++)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CachePath(i)));
                // Index 1 gets three bytes that are not a PNG; indexes 0 and 2 get 3-wide textures
                // of height 1 and 3, so a height tells which image shows.
                File.WriteAllBytes(CachePath(i), i == 1 ? new byte[] { 1, 2, 3 } : new Texture2D(3, i + 1).EncodeToPNG());
            }
            try
            {
                Game.Tap("_inviteBtn");
                Game.Tap("ApprenticeUI/_btnShare");
                var image = Game.Find("_imgShare").GetComponent<Image>();
                // The QR code on the share screen must encode the user's invite url.
                Assert.Equal(UserInfoModel.Instance.InviteUrl, ReadQr(Game.Find("_imgQRCode").GetComponent<Image>()));
                // The first image shows first (height 1); left wraps round to the last one (height
                // 3), and right comes back.
                Assert.Equal(1, Tex(image).height);
                Game.Tap("_btnLeft");
                Assert.Equal(3, Tex(image).height);
                Game.Tap("_btnRight");
                Assert.Equal(1, Tex(image).height);
                Game.Tap("_btnRight");
                // Unreadable cache: downloaded (the server's 90x160 picture) and cached again.
                Assert.True(Game.WaitUntil(() => Tex(image).height == 160), "downloaded");
                Assert.Equal(160, Utils.FileUtils.ReadLocalImage(CachePath(1)).height);
                // Two more steps right pass the third image and wrap round to the first, height 1.
                Game.Tap("_btnRight");
                Game.Tap("_btnRight");
                Assert.Equal(1, Tex(image).height);
            }
            finally
            {
                // The three cache files are deleted even if an assert failed.
                for (int i = 0; i < 3; i++)
                {
                    File.Delete(CachePath(i));
                }
            }
        }

        [Theory]
        [InlineData("_btnWX", "wx-friend")]
        [InlineData("_btnPYQ", "wx-moments")]
        [InlineData("_btnQQ", "qq-image")]
        public void ShareSendsScreenshotOfImageAndCallbackReturns(string button, string sharedPrefix)
        {
            Game.SignInGuest();
            Game.Tap("_inviteBtn");
            Game.Tap("ApprenticeUI/_btnShare");
            bool returned = false;
            // Each callback sets returned only on its own platform's success code.
            ShareManager.Instance.SetShareWechatCallBack(code => returned = code == 0);
            ShareManager.Instance.SetShareQQCallBack(code => returned = code == QQErrorCode.Success);
            // The platform buttons are hidden until the share button opens them.
            Assert.Null(Game.Find(button));
            Game.Tap("ShareUI/_btnShare");
            Game.Tap(button);
            Assert.True(Game.WaitUntil(() => returned, 3), "share callback");
            // Single fails if no file or more than one file with this prefix was written.
            var shared = Directory.GetFiles(Path.Combine(Game.DataPath, "shared"), sharedPrefix + "-*.jpg").Single();
            // LoadImage replaces the 2x2 placeholder size with the decoded image's size.
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(File.ReadAllBytes(shared)));
            // The captured area is the share image at its native size (the server's 90x160 picture).
            Assert.Equal((90, 160), (texture.width, texture.height));
            // After the callback the top bar and the arrow buttons are shown.
            Assert.True(Shown("_objTop") && Shown("_btnLeft"));
        }

        [Fact]
        public void CertificateShowsStatsAndQrAndShares()
        {
            Game.SignInGuest();
            // The merge to level 6 (a rank-up) hands on the server's certificate answer; closing
            // the new-fish reward pop-up without the double shows the certificate.
            var cert = LitJson.JsonMapper.ToObject("{\"reward\":1,\"diamond\":200,\"coin\":79400,\"content\":\"晋升小池塘\"}");
            UserInfoModel.Instance.UnlockNewFish(6, 1, cert);
            // The reward pop-up may take up to 6 seconds to offer its close button.
            Assert.True(Game.WaitUntil(() => Game.Find("RewardGetUI/_btnClose") != null, 6), "reward close");
            Game.Tap("RewardGetUI/_btnClose");
            Assert.NotNull(Game.Form<CertUI>());
            Assert.EndsWith("晋升小池塘", Game.Text("_txtCertDesc"));
            // coin 79400 shows as 79.4K and diamond 200 as 200, and the level reads Lv.2 with the
            // content's pond name.
            Assert.Equal(new[] { "79.4K", "200", "Lv.2  小池塘" }, new[] { Game.Text("_txtCoins"), Game.Text("_txtDiamonds"), Game.Text("_txtLevel") });
            Assert.Equal(UserInfoModel.Instance.InviteUrl, ReadQr(Game.Find("_imgQrCode").GetComponent<Image>()));

            bool returned = false;
            // Any return code counts here; only the callback itself is awaited.
            ShareManager.Instance.SetShareWechatCallBack(code => returned = true);
            Game.Tap("CertUI/_btnShare");
            Game.Tap("CertUI/_objShareScene/_btnPYQ");
            Assert.True(Game.WaitUntil(() => returned, 3), "share callback");
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(File.ReadAllBytes(Directory.GetFiles(Path.Combine(Game.DataPath, "shared"), "wx-moments-*.jpg").Single())));
            // The certificate capture is 1080x1920, unlike the 90x160 share image.
            Assert.Equal((1080, 1920), (texture.width, texture.height));
            // The share button and top bar are shown again once the share returns.
            Assert.True(Shown("CertUI/_btnShare") && Shown("CertUI/_objTop"));
            Game.Tap("CertUI/BtnClose");
            Assert.Null(Game.Form<CertUI>());
        }

        [Fact]
        public void TipShowsThenHidesAndIsReused()
        {
            Game.SignInGuest();
            Game.Tap("_setupBtn");
            Game.Tap("_btnBind");
            Game.Tap("_btnPhone");
            // 23456 is not a valid phone number, so asking for a code only shows the
            // invalid-number tip.
            Game.Type("_ifPhone", "23456");
            Game.Tap("BindPhoneUI/_traPanel/_btnCode");
            Assert.Equal("请输入合法的手机号", Game.Tip());
            var tips = UnityEngine.Object.FindObjectOfType<Tips>();
            // The tip is the last sibling, so it is drawn above everything else under its parent.
            Assert.Equal(tips.transform.parent.childCount - 1, tips.transform.GetSiblingIndex());
            // After 2.5 seconds the tip has hidden itself.
            Game.Wait(2.5f);
            Assert.Null(Game.Tip());
            Game.Tap("BindPhoneUI/_traPanel/_btnCode");
            Assert.Equal("请输入合法的手机号", Game.Tip());
            // The second tip uses the same Tips object instead of a new one.
            Assert.Same(tips, UnityEngine.Object.FindObjectOfType<Tips>());
        }

        [Theory]
        [InlineData("good fish", false)]
        [InlineData("free SPAM here", true)]
        [InlineData("", false)]
        public void BlockedWordsAreFound(string text, bool blocked)
        {
            // IsIlligal is true only for the text containing a blocked word; the empty string is
            // not blocked.
            Assert.Equal(blocked, StringUtils.IsIlligal(text));
        }
    }
}
