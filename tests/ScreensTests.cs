/*
 * Checks the secondary screens: shop, sign-in and tasks, lottery, mines, profile, cash-out and
 * withdrawal records. The helpers find controls by exact name among all descendants of a form,
 * including inactive ones. They tap with a short settle wait, type into InputFields and fire their
 * end-edit event, and wait for a tip text. They also post getUserInfo straight to the server so
 * that diamonds can be checked against the model, the user bar and the server together. Some tests
 * start a second server with a copied config directory, or use Game.Elsewhere to have requests
 * refused. BindAndWithdraw chains the phone binding and the first withdrawal that two tests build
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shop, sign-in, tasks, lottery, mines, profile, cash-out, withdrawal records.
    /// </summary>
    public class ScreensTests
    {
        #region Helpers
        /// <summary>
        /// Includes inactive objects, so hidden panels and buttons can be found. First throws if no
        /// descendant has the name.
        /// </summary>
        static GameObject Child(Component root, string name) =>
            root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        static string Label(Component root, string name) => Child(root, name).GetComponent<Text>().text;

        /// <summary>The list items a screen made from its prefab (not the prefab itself).</summary>
        static T[] Items<T>(Component root) where T : Component =>
            root.GetComponentsInChildren<T>().Where(c => c.name.EndsWith("(Clone)")).ToArray();

        /// <summary>
        /// The 0.2 s wait lets the tap's handlers run before the test checks their effect.
        /// </summary>
        static void Tap(GameObject go)
        {
            PointerInput.Tap(go);
            Game.Wait(0.2f);
        }

        /// <summary>
        /// Setting text does not raise onEndEdit, so the event is invoked here to reach listeners
        /// that read the field when editing ends.
        /// </summary>
        static void Type(Component root, string field, string text)
        {
            var input = Child(root, field).GetComponent<InputField>();
            input.text = text;
            input.onEndEdit.Invoke(text);
        }

        /// <summary>
        /// Waits up to 5 s for the tip to contain the text. A null tip counts as not yet shown.
        /// </summary>
        static bool TipSays(string text) => Game.WaitUntil(() => Game.Tip()?.Contains(text) == true, 5);

        /// <summary>The reward pop-up's double button, as the player taps it once the video has loaded.</summary>
        static void TapDouble()
        {
            // The half-second pause after the button appears matches a player tapping once the
            // pop-up is ready. The one-second wait afterwards leaves time for the doubled payment.
            Assert.True(Game.WaitUntil(() => Game.Find("_btnGain") != null), "double button");
            Game.Wait(0.5f);
            Game.Tap("_btnGain");
            Game.Wait(1);
        }

        /// <summary>The user as the server keeps it (getUserInfo).</summary>
        static JsonElement ServerUser(GameServer.Server server = null)
        {
            // The call blocks on .Result and returns the "data" object of the server's answer for
            // the current uid. With no server given, it uses the default game server.
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["uid"] = UserInfoModel.Instance.UserId });
            string text = http.PostAsync((server ?? Game.Server).BaseUrl + "/api/user/getUserInfo", form).Result.Content.ReadAsStringAsync().Result;
            return JsonDocument.Parse(text).RootElement.GetProperty("data");
        }

        /// <summary>
        /// Going through ToString lets the parse accept "diamond" whether the server sends it as a
        /// JSON number or as a string.
        /// </summary>
        static int Diamonds(GameServer.Server server = null) => int.Parse(ServerUser(server).GetProperty("diamond").ToString());

        static void AssertDiamondsShown(int expected)
        {
            // The model, the bar label and the server must all show the same count, so a payment
            // that reaches only one of them fails here.
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.CurDiamonds == expected, 5), "diamonds " + UserInfoModel.Instance.CurDiamonds);
            Assert.Equal(expected.ToString(), Game.Find("_txtUserDiamond").GetComponent<Text>().text);
            Assert.Equal(expected, Diamonds());
        }
        #endregion

        #region Shop (24)
        [Fact]
        public void ShopBuysWithCoinsGivesFreeFishByVideoAndOffersCoinsWhenShort()
        {
            var main = Game.SignInGuest();
            Game.Tap("_shopBtn");
            var items = Items<ShopUIItem>(Game.Form<ShopUI>());
            // The shop lists every fish up to the best level that coins can buy, plus 10 more.
            Assert.Equal(GameManager.Instance.GetCoinMaxBuyLevel() + 10, items.Length);
            // Occupied grid cells are the FishItems with integer names and a level above 0.
            int Fish() => main.GetComponentsInChildren<FishItem>().Count(f => int.TryParse(f.name, out _) && f.Level > 0);
            int fish = Fish();
            double coins = UserInfoModel.Instance.CurCoins;

            // For a new player, the first fish costs 100 and its next price becomes 107.
            Tap(Child(items[0], "_btnBuy"));
            Assert.True(Game.WaitUntil(() => Fish() == fish + 1 && UserInfoModel.Instance.CurCoins == coins - 100), "bought");
            Assert.Equal("107", Label(items[0], "_txtPrice"));
            // The second item is locked for a new player, so buying it adds no fish.
            Tap(Child(items[1], "_btnBuy"));
            Game.Wait(1);
            Assert.Equal(fish + 1, Fish());

            // The video path adds a fish without taking coins.
            Tap(Child(items[0], "_btnVideo"));
            Assert.True(Game.WaitUntil(() => Fish() == fish + 2), "free fish");
            Assert.Equal(coins - 100, UserInfoModel.Instance.CurCoins);

            // Buys repeatedly, up to 20 times, until coins run short and the reward pop-up opens
            // with a free-coins offer.
            for (int i = 0; i < 20 && Game.Form<RewardGetUI>() == null; i++)
            {
                Tap(Child(items[0], "_btnBuy"));
                Game.Wait(0.5f);
            }
            Assert.Equal("免费领金币", Label(Game.Form<RewardGetUI>(), "_txtTitle"));
            Assert.NotNull(Game.Find("_btnFree"));
        }

        /// <summary>Locked while the fish's unlock level is above the best fish (1 for a new player); the video only at it.</summary>
        [Theory]
        [InlineData(1, false, true)]
        [InlineData(2, true, false)]
        public void ShopItemLockAndPrice(int level, bool locked, bool video)
        {
            Game.SignInGuest();
            Game.Tap("_shopBtn");
            // Items are ordered by level, so level n sits at index n - 1.
            var item = Items<ShopUIItem>(Game.Form<ShopUI>())[level - 1];
            Assert.Equal(locked, Child(item, "_imgLock").activeSelf);
            Assert.Equal(locked, Child(item, "_txtUnlock").activeSelf);
            Assert.Equal(!locked, Child(item, "_txtPrice").activeSelf);
            Assert.Equal(video, Child(item, "_btnVideo").activeSelf);
            double coins = UserInfoModel.Instance.CurCoins;
            Tap(Child(item, "_btnBuy"));
            Game.Wait(1);
            // A locked item takes no coins, while an unlocked one charges its first price of 100.
            Assert.Equal(locked ? coins : coins - 100, UserInfoModel.Instance.CurCoins);
        }
        #endregion

        #region Sign-in and tasks (25, 26)
        /// <summary>Today's row waits for its double, earlier rows are done, later ones not reached.</summary>
        [Fact]
        public void SignInRewardDoublesAndRowsFollowTheDays()
        {
            Game.SignInGuest();
            int diamonds = UserInfoModel.Instance.CurDiamonds;
            Game.Tap("_taskBtn");
            var task = Game.Form<TaskUI>();
            var rows = Items<TaskUI_SignItem>(task);
            // Opening the task screen signs in for the day and pays 100 at once.
            AssertDiamondsShown(diamonds + 100);
            // On day one, the first row waits for its double and the six after it are not reached.
            Assert.Equal(new[] { SignStatus.Reach }.Concat(Enumerable.Repeat(SignStatus.UnReach, 6)), rows.Select(r => r.ItemStatus));
            TapDouble();
            AssertDiamondsShown(diamonds + 200);
            Assert.Equal(SignStatus.Doubled, rows[0].ItemStatus);

            // Moving the server clock a day and reopening the screen signs in day two.
            Game.Server.Advance(TimeSpan.FromDays(1));
            Tap(Child(task, "_btnClose"));
            Game.Tap("_taskBtn");
            AssertDiamondsShown(diamonds + 400);
            Assert.Equal(new[] { SignStatus.Doubled, SignStatus.Reach }.Concat(Enumerable.Repeat(SignStatus.UnReach, 5)), rows.Select(r => r.ItemStatus));
            Assert.Equal("已签", Label(rows[1], "_txtDays"));
            Assert.Equal("3天", Label(rows[2], "_txtDays"));

            // A refused sign-in pays nothing and shows no reward.
            Game.Form<RewardGetUI>()?.Close();
            Tap(Child(task, "_btnClose"));
            diamonds = UserInfoModel.Instance.CurDiamonds;
            // Inside Elsewhere, requests are refused, so reopening the screen must neither pay nor
            // show a reward.
            using (Game.Elsewhere())
            {
                Game.Tap("_taskBtn");
                Game.Wait(1);
            }
            Assert.Null(Game.Form<RewardGetUI>());
            Assert.Equal(diamonds, UserInfoModel.Instance.CurDiamonds);
        }

        [Fact]
        public void TaskClaimDoubleAndAchievementTab()
        {
            Game.SignInGuest();
            Game.Tap("_taskBtn");
            var task = Game.Form<TaskUI>();
            // Task 1 is the login task, which is reached as soon as the player signs in.
            var login = Items<TaskItem>(task).First(t => t._id == 1);
            Assert.True(Game.WaitUntil(() => login.TaskStatus == TaskItem.Arrived), "login task reached");
            Assert.Equal("1/1", Label(login, "_txtTaskProgress"));
            int diamonds = UserInfoModel.Instance.CurDiamonds;

            // Claiming pays 100 and marks the task as taken.
            Tap(Child(login, "_btnOperate"));
            AssertDiamondsShown(diamonds + 100);
            Assert.Equal(TaskItem.Getted, login.TaskStatus);
            TapDouble();
            AssertDiamondsShown(diamonds + 200);
            // A second tap on a taken and doubled task pays nothing.
            Tap(Child(login, "_btnOperate"));
            Game.Wait(1);
            AssertDiamondsShown(diamonds + 200);

            // The achievement tab replaces the task panel with the achievement panel.
            Tap(Child(task, "_tabArchieve"));
            Assert.True(Game.Find("_traAchievePnl") != null && Game.Find("_traTaskPnl") == null);
            Assert.Equal("0/1", Label(Items<TaskItem>(task).First(t => t._id == 9), "_txtTaskProgress"));
        }

        /// <summary>Condition "type-value"; Gift "type-n", "type-Goldcoin" or "type-n*Goldcoin" (n quick-buy base prices).</summary>
        [Theory]
        [InlineData(1, TaskType.Day, 1, 2, 100, false)]
        [InlineData(2, TaskType.Day, 10, 1, 5, true)]
        [InlineData(8, TaskType.Day, 1, 1, 1, true)]
        [InlineData(9, TaskType.UnlockLevel, 5, 2, 500, false)]
        public void TaskConfigConditionAndGift(int id, TaskType type, int cond, int rewardType, int count, bool perPrice)
        {
            Game.SignInGuest();
            Game.Tap("_taskBtn");
            var model = Game.Form<TaskUI>().GetTaskInfoById(id);
            Assert.Equal(type, model.TaskTyped);
            Assert.Equal(cond, model.CondValue);
            Assert.Equal(rewardType, model.RewardType);
            // For per-price gifts, the count is multiplied by the current best quick-buy base
            // price. Case 2, for example, expects 5 times that price, while plain counts stay as
            // they are.
            Assert.Equal(count * (perPrice ? GameManager.Instance.GetFishCurMaxOrigiPrice() : 1), model.RewardCount);
        }
        #endregion

        #region Lottery (27)
        /// <summary>
        /// A server whose wheel has one prize of the kind, so the spin's rewardId is looked up in the
        /// (downloaded) Luckywheel table and paid as that kind; "again" spins once more.
        /// </summary>
        [Theory]
        [InlineData(LotteryUI.TypeCoin, "_objRDNCoin")]
        [InlineData(LotteryUI.TypeDiamond, "_objRDDiamond")]
        [InlineData(LotteryUI.TypeBuff, "_objRDSpeed")]
        [InlineData(LotteryUI.TypeLottery, "_objRDLottery")]
        public void LotteryPaysEachPrizeKindAndSpinsAgain(int kind, string shown)
        {
            // Copies every config file into a unique temp folder, then replaces Luckywheel.json
            // with a single prize of the kind under test, so each spin is bound to pay that kind.
            string dir = Path.Combine(Path.GetTempPath(), "fishgame-wheel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Game.Server.ConfigDir))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(dir, "Luckywheel.json"), "[{\"Id\":6,\"GiftType\":" + kind + "}]");
            // A second server runs on this folder, and the guest signs in against it instead of
            // the default server.
            using var server = GameServer.Server.Start(0, 1, configDir: dir);
            Game.SignInGuest(server);
            double coins = UserInfoModel.Instance.CurCoins;
            int diamonds = UserInfoModel.Instance.CurDiamonds;
            Game.Tap("_lottoryBtn");
            var wheel = Game.Form<LotteryUI>();
            Assert.True(Game.WaitUntil(() => Label(wheel, "_txtTimes") == "3/3"), "spins left");

            Tap(Child(wheel, "_objStartLot"));
            // While the wheel turns, neither another spin nor closing is taken.
            Game.Wait(1);
            // These taps come while the wheel still turns, so they must not start another spin or
            // close the form.
            Tap(Child(wheel, "_objStartLot"));
            Game.Tap("LotteryUI/BtnClose");
            Assert.NotNull(Game.Form<LotteryUI>());
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null, 10), "reward pop-up");
            AssertPointerOnSlotOf(wheel, kind);
            var reward = Game.Form<RewardGetUI>();
            Assert.True(Child(reward, shown).activeSelf);
            // A lottery prize adds a spin, so one is used and one gained (3/4). Other kinds just
            // use one (2/3).
            Assert.Equal(kind == LotteryUI.TypeLottery ? "3/4" : "2/3", Label(wheel, "_txtTimes"));
            // Coin prizes pay 200 and diamond prizes pay 100. Other kinds leave both counts
            // unchanged.
            Assert.Equal(coins + (kind == LotteryUI.TypeCoin ? 200 : 0), UserInfoModel.Instance.CurCoins);
            Assert.Equal(diamonds + (kind == LotteryUI.TypeDiamond ? 100 : 0), UserInfoModel.Instance.CurDiamonds);
            Assert.Equal(UserInfoModel.Instance.CurDiamonds, Diamonds(server));

            // The pop-up's "again" button spins once more with the same one-prize wheel.
            Game.Tap("_btnLottery");
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null, 10), "second pop-up");
            Assert.Equal(kind == LotteryUI.TypeLottery ? "3/5" : "1/3", Label(wheel, "_txtTimes"));
            AssertPointerOnSlotOf(wheel, kind);
        }

        /// <summary>The pointer rests 15 to 29 degrees past one of the prize kind's slot angles.</summary>
        static void AssertPointerOnSlotOf(LotteryUI wheel, int kind)
        {
            float angle = Child(wheel, "_traPointer").transform.localEulerAngles.z;
            // The offset is brought into 0..360 even when it is negative. For example, angle 10
            // and slot 350 give -340, then 20, which is inside the 14.5 to 30 band. The band's
            // edges allow for float error around 15 and 29.
            Assert.Contains(wheel._dictDegrees[kind], slot => ((angle - slot) % 360 + 360) % 360 is >= 14.5f and < 30);
        }

        [Fact]
        public void LotteryOutOfSpinsOpensInvitePanelThenSharing()
        {
            Game.SignInGuest();
            Game.Tap("_lottoryBtn");
            var wheel = Game.Form<LotteryUI>();
            // The invite panel is found even while inactive. It counts as hidden while its x scale
            // is 0.
            var panel = wheel.GetComponentsInChildren<LotteryInvitePanel>(true)[0];
            Assert.True(Game.WaitUntil(() => Label(wheel, "_txtTimes") == "3/3"), "spins left");
            // Spins up to 10 times, waiting 6 s for each, until the spins run out and the panel
            // scales up.
            for (int i = 0; i < 10 && panel.transform.localScale.x == 0; i++)
            {
                Tap(Child(wheel, "_objStartLot"));
                Game.Wait(6);
            }
            Assert.StartsWith("0/", Label(wheel, "_txtTimes"));
            Assert.True(Game.WaitUntil(() => panel.transform.localScale.x == 1), "invite panel");
            Tap(Child(panel, "_btnInvite"));
            Assert.NotNull(Game.Form<ShareUI>());
        }
        #endregion

        #region Mines (28)
        [Fact]
        public void MineStartsCountsDownAndPaysDoubleByVideo()
        {
            Game.SignInGuest();
            Game.Tap("_workBtn");
            var ui = Game.Form<MineUI>();
            var mines = Items<MineItem>(ui);
            // The mine buttons become active once the list has loaded.
            Assert.True(Game.WaitUntil(() => Child(mines[0], "_btnMine").activeSelf), "mines listed");
            Tap(Child(mines[0], "_btnMine"));
            Assert.True(Game.WaitUntil(() => mines[0].MineStatus == MineItem.Mining), "mining");
            // A ten-minute mine shows 10:00, or up to two seconds less if the timer has already
            // ticked.
            Assert.Matches("^00:(10:00|09:5[89])$", Label(ui.GetComponentsInChildren<Timer>(true)[0], "_txtTime"));
            // Only one mine may run at a time, so starting a second is refused with a tip.
            Tap(Child(mines[1], "_btnMine"));
            Assert.True(TipSays("已经在采矿了"));

            Game.Server.Advance(TimeSpan.FromMinutes(10));
            // The wait allows up to 610 s, just over the ten-minute interval, for the mine to
            // finish.
            Assert.True(Game.WaitUntil(() => mines[0].MineStatus == MineItem.MineComplete, 610), "mine finished");
            Assert.Equal("00:00:00", Label(ui.GetComponentsInChildren<Timer>(true)[0], "_txtTime"));
            double coins = UserInfoModel.Instance.CurCoins;
            Tap(Child(mines[0], "_btnGet"));
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null), "reward pop-up");
            double reward = UserInfoModel.Instance.CurCoins - coins;
            // The reward is what the collect added to coins, and it must be at least 1000.
            Assert.True(reward >= 1000);
            TapDouble();
            Assert.True(TipSays("已获得翻倍奖励"));
            Assert.Equal(coins + 2 * reward, UserInfoModel.Instance.CurCoins);
            // After collecting, the mine can be started again.
            Assert.Equal(MineItem.MineAble, mines[0].MineStatus);

            // A refused mine list leaves the screen idle, without an error.
            Tap(Child(ui, "_btnClose"));
            // Captures log messages through Debug.Logged and forces logging on for the refused
            // request. The previous logging setting is restored afterwards.
            var logs = new List<string>();
            Action<string, string> onLog = (type, text) => logs.Add(text);
            Debug.Logged += onLog;
            bool logging = Debug.unityLogger.logEnabled;
            Debug.unityLogger.logEnabled = true;
            using (Game.Elsewhere())
            {
                Game.Tap("_workBtn");
                Game.Wait(1);
            }
            Debug.unityLogger.logEnabled = logging;
            Debug.Logged -= onLog;
            Assert.DoesNotContain(logs, l => l.Contains("Exception"));
            // The refused list leaves the rest notice shown.
            Assert.True(Child(ui, "_txtRest").activeSelf);
        }

        /// <summary>State from the left count, begin time (seconds ago, -1 not begun) and interval.</summary>
        [Theory]
        [InlineData(2, -1, 600, MineItem.MineAble)]
        [InlineData(0, -1, 600, MineItem.MineOver)]
        [InlineData(1, 100, 600, MineItem.Mining)]
        [InlineData(1, 700, 600, MineItem.MineComplete)]
        public void MineItemStateFromBeginAndInterval(int left, int ago, int interval, int state)
        {
            Game.SignInGuest();
            Game.Tap("_workBtn");
            var mine = Items<MineItem>(Game.Form<MineUI>())[0];
            Game.Wait(1);
            // A begin time of 0 means not begun, otherwise the stamp lies ago seconds back. For
            // example, 700 s ago with a 600 s interval is complete, while 100 s ago is still
            // mining.
            mine.SetData(left, ago < 0 ? 0 : Utils.DateUtils.GetCurTimeStamp() - ago, interval, 1000);
            Assert.Equal(state, mine.MineStatus);
            // Each state shows its own button: all finished for MineOver and collect for
            // MineComplete.
            Assert.Equal(state == MineItem.MineOver, Child(mine, "_btnAllFinished").activeSelf);
            Assert.Equal(state == MineItem.MineComplete, Child(mine, "_btnGet").activeSelf);
            if (state == MineItem.MineOver)
            {
                Tap(Child(mine, "_btnAllFinished"));
                Assert.True(TipSays("已采完"));
            }
        }
        #endregion

        // The close buttons that the editor wired to each form's Close.
        [Fact]
        public void FormsCloseByTheirEditorWiredButton()
        {
            Game.SignInGuest();
            Game.Tap("_headBtn");
            // The profile may open a reward pop-up first, so that is closed before the loop.
            if (Game.Find("RewardGetUI/_btnClose") != null)
            {
                Game.Tap("RewardGetUI/_btnClose");
            }
            // Each button opens its form, and that form's BtnClose must remove it.
            foreach (var (button, form) in new[] { ("_headBtn", "PersonalCenterUI"), ("_inviteBtn", "ApprenticeUI"), ("_lottoryBtn", "LotteryUI"), ("_setupBtn", "SetupUI") })
            {
                Game.Tap(button);
                Game.Tap(form + "/BtnClose");
                Assert.Null(Game.Find(form));
            }
            // Privacy opens from About under Setup, and ContractUI must also close by its own
            // button.
            Game.Tap("_setupBtn");
            Game.Tap("_btnAbout");
            Game.Tap("_btnPrivacy");
            Game.Tap("ContractUI/BtnClose");
            Assert.Null(Game.Form<ContractUI>());
        }

        #region Profile (29)
        [Fact]
        public void ProfileShowsDetailsSavesSignatureAndOpensOtherScreens()
        {
            Game.SignInGuest();
            Game.Tap("_headBtn");
            var pc = Game.Form<PersonalCenterUI>();
            // Opening the profile shows yesterday's dividend pop-up, with a defeated-players
            // percentage.
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null), "yesterday's reward");
            Assert.StartsWith("昨日最高分红", Label(Game.Form<RewardGetUI>(), "_txtApDesc"));
            Assert.Matches("^击败[0-9]+%玩家$", Label(Game.Form<RewardGetUI>(), "_txtDefeat"));
            Assert.Equal("昵称：" + UserInfoModel.Instance.UserNick, Label(pc, "_txtNick"));
            // The diamonds label must match the server's count.
            Assert.Equal(Diamonds().ToString(), Label(pc, "_txtDiamonds"));

            // Forty-one characters are rejected as too long.
            Type(pc, "_ifSign", new string('鱼', 41));
            Tap(Child(pc, "_btnModifySign"));
            Assert.True(TipSays("宣言过长"));
            // This text is rejected with the blocked-characters tip.
            Type(pc, "_ifSign", "no spam here");
            Tap(Child(pc, "_btnModifySign"));
            Assert.True(TipSays("屏蔽字符"));
            Type(pc, "_ifSign", "今天也要好好养鱼");
            Tap(Child(pc, "_btnModifySign"));
            Assert.True(TipSays("修改成功"));
            // An accepted signature is stored on the server.
            Assert.Equal("今天也要好好养鱼", ServerUser().GetProperty("signature").GetString());

            Tap(Child(pc, "_btnTG"));
            Assert.NotNull(Game.Form<ShareUI>());
            Tap(Child(pc, "_btnBind"));
            Assert.True(Child(Game.Form<SetupUI>(), "_panelBind").activeSelf);
            Tap(Child(pc, "_btnCash"));
            Assert.NotNull(Game.Form<CashUI>());
        }
        #endregion

        #region Cash-out and records (30, 31)
        /// <summary>
        /// From the profile's cash button: Alipay asks for a phone first (tip panel, bound with the
        /// SMS code), then binds the account and withdraws the newcomer 1 yuan.
        /// </summary>
        static CashUI BindAndWithdraw()
        {
            // The log starts before sign-in so that it records the SMS code request later read
            // from it.
            using var log = new Game.ServerLog();
            Game.SignInGuest();
            Game.Tap("_headBtn");
            Game.Tap("PersonalCenterUI/_btnCash");
            var cash = Game.Form<CashUI>();
            // No record yet: the list shows its empty notice.
            var records = cash.GetComponentsInChildren<CashRecordPanel>(true)[0];
            Game.Tap("_btnRecord");
            // With no withdrawals yet, the records list shows its empty notice.
            Assert.True(Game.WaitUntil(() => Child(records, "_objNull").activeSelf), "empty notice");
            Tap(Child(records, "_btnClose"));
            Game.Tap("_btnAlipay");
            var bind = Game.Form<BindPhoneUI>();
            Assert.Contains("先绑定手机", Label(bind, "_txtTips"));
            Tap(Child(bind.GetComponentsInChildren<BindTipPanel>(true)[0], "_btnBind"));
            // The number is 139 followed by eight digits from a fresh Guid's hash, so each run
            // binds a different phone.
            string phone = "139" + (Math.Abs(Guid.NewGuid().GetHashCode()) % 100000000).ToString("D8");
            Type(bind, "_ifPhone", phone);
            Tap(Child(bind, "_btnCode"));
            Game.Wait(1);
            // The code is taken from the server log instead of a real SMS.
            Type(bind, "_ifCode", log.SmsCode());
            // Two buttons are named _btnBind. The one under _traPanel submits the phone and code.
            Tap(bind.GetComponentsInChildren<Transform>(true).First(t => t.name == "_btnBind" && t.parent.name == "_traPanel").gameObject);
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.Phone == phone, 5), "phone bound");

            int diamonds = UserInfoModel.Instance.CurDiamonds;
            // The first cash item is the newcomer 1 yuan.
            Tap(Items<CashItem>(cash)[0].gameObject);
            Game.Tap("_btnAlipay");
            var alipay = cash.GetComponentsInChildren<CashAlipayPanel>(true)[0];
            Game.Wait(0.5f);
            Assert.Equal("提现金额：1元", Label(alipay, "_txtCash"));
            Type(alipay, "_ifAccount", phone + "@alipay.example");
            Type(alipay, "_ifName", "张三");
            Tap(Child(alipay, "_btnSubmit"));
            Assert.True(TipSays("提现申请已提交"));
            // Withdrawing 1 yuan costs 10000 diamonds on the model, the bar and the server.
            AssertDiamondsShown(diamonds - 10000);
            return cash;
        }

        [Fact]
        public void CashOutNeedsPhoneBindsAlipayThenWithdrawsDirectly()
        {
            var cash = BindAndWithdraw();
            Game.Tap("_btnWechat");
            Assert.True(TipSays("暂不支持"));
            // One withdrawal uses up the day's single allowance, and the first item is then marked
            // as limited.
            Assert.True(Game.WaitUntil(() => Label(cash, "_txtTimes") == "今日已提现次数：1/1"), "times");
            Assert.True(Items<CashItem>(cash)[0].Limit);

            int diamonds = UserInfoModel.Instance.CurDiamonds;
            // A second withdrawal that day is refused, and diamonds stay unchanged.
            Tap(Items<CashItem>(cash)[1].gameObject);
            Game.Tap("_btnAlipay");
            Assert.True(TipSays("今日提现次数已用完"));
            AssertDiamondsShown(diamonds);
        }

        /// <summary>The price shown and sent is Cash less Gift; the text tells the gift, else newcomer, else login days.</summary>
        [Theory]
        [InlineData(0, 1, "新人专享")]
        [InlineData(2, 5, "需要连续登录3天")]
        [InlineData(4, 45, "到账50,赠送5元")]
        public void CashItemAmountAndText(int index, int amount, string desc)
        {
            Game.SignInGuest();
            Game.Tap("_headBtn");
            Game.Tap("PersonalCenterUI/_btnCash");
            var item = Items<CashItem>(Game.Form<CashUI>())[index];
            // ServerCash is the amount sent. For index 4, Cash 50 less Gift 5 gives 45.
            Assert.Equal(amount, item.ServerCash);
            Assert.Equal("￥" + amount, Label(item, "_txtPrice"));
            Assert.Equal(desc, Label(item, "_txtDesc"));
            Assert.False(item.Limit);
        }

        /// <summary>Page 1 lists the record; dragging past the end asks for the next page, an empty one adds nothing.</summary>
        [Fact]
        public void WithdrawalRecordsArePaged()
        {
            var cash = BindAndWithdraw();
            var panel = cash.GetComponentsInChildren<CashRecordPanel>(true)[0];
            Game.Tap("_btnRecord");
            // Only the cloned record rows count, not the prefab.
            CashRecordItem[] Records() => Items<CashRecordItem>(panel);
            Assert.True(Game.WaitUntil(() => Records().Length == 1), "page 1");
            Assert.Equal("审核中", Label(Records()[0], "_txtStatus"));
            Assert.Equal("￥1", Label(Records()[0], "_txtCash"));
            Assert.False(Child(panel, "_objNull").activeSelf);

            // A fresh log counts just the paging requests made by the two drags. It is disposed
            // before being read.
            var requests = new Game.ServerLog();
            var view = Game.Find("_pageSv");
            // Each drag past the end asks for the next page. Both answers are empty, so the list
            // still holds one record.
            PointerInput.DragTo(view, (Vector2)view.transform.position + new Vector2(0, 300));
            Game.Wait(1);
            PointerInput.DragTo(view, (Vector2)view.transform.position + new Vector2(0, 300));
            Game.Wait(1);
            requests.Dispose();
            Assert.Equal(2, Game.Count(requests.ToString(), "cashPage"));
            Assert.Single(Records());

            // After five server minutes the record's status has changed. Reopening reloads from
            // page 1 and shows the new status.
            Game.Server.Advance(TimeSpan.FromMinutes(5));
            Tap(Child(panel, "_btnClose"));
            Game.Tap("_btnRecord");
            Assert.True(Game.WaitUntil(() => Records().Length == 1 && Label(Records()[0], "_txtStatus") == "已提现"), "reopened at page 1");
        }
        #endregion
    }
}
