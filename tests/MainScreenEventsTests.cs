/*
 * Drives the game through the Game harness and checks the main screen's timed features: chests,
 * random events and the speed-up, offline earnings, the honour page, the heartbeat, the tutorial
 * and the user bar. Each test signs in a guest (or relaunches keeping data), then taps or drags
 * named objects. It waits on conditions with timeouts and reads the UserInfoModel.Instance
 * singleton, PlayerPrefs and the server log. The helpers at the end count active children of a
 * panel and read integer columns from the server's JSON tables. They also replay the game's
 * weighted pick with a System.Random seeded like UnityEngine.Random, so a test can predict each
 * roll.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Chests, random events and the speed-up, offline earnings, honour, heartbeat,
    /// tutorial, user bar.
    /// </summary>
    public class MainScreenEventsTests
    {
        [Fact]
        public void ChestsFloatByAtMostTwoAndOpenForDiamondsWithDouble()
        {
            Game.SignInGuest();
            // Chests float in over time, so this waits up to 70 s for two. The extra 35 s that
            // follow must not bring a third, which shows that two is the cap.
            Assert.True(Game.WaitUntil(() => Chests() == 2, 70), "two chests");
            Game.Wait(35);
            Assert.Equal(2, Chests());
            int before = UserInfoModel.Instance.CurDiamonds;
            Game.Tap("_prefChest(Clone)");
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null), "chest reward");
            int paid = UserInfoModel.Instance.CurDiamonds - before;
            // The amount a chest pays must be one of the Diamond values in the box table.
            Assert.Contains(paid, Column("box", "Diamond"));
            // Opening a chest removes it from the panel, leaving one.
            Assert.Equal(1, Chests());
            // The short pause lets the reward pop-up settle before its double button is tapped.
            Game.Wait(0.5f);
            Game.Tap("_btnGain");
            // Doubling pays the same amount again, so if the chest gave 20, the total becomes
            // before + 40.
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.CurDiamonds == before + 2 * paid), "doubled");
        }

        [Fact]
        public void EventsOnGridAndSpeedButtonSpeedUpTheFish()
        {
            Game.SignInGuest();
            int diamonds = UserInfoModel.Instance.CurDiamonds;
            Game.Tap("_speedBtn");
            Assert.NotNull(Game.Form<EventUI>());
            // The diamond price is read from the event form's own label, so the test follows
            // whatever event was rolled.
            int price = int.Parse(Game.Form<EventUI>().transform.Find("_txtPrice").GetComponent<Text>().text);
            Game.Tap("_btnClear");
            Assert.True(Game.WaitUntil(() => Game.Form<EventUI>() == null), "event paid");
            // Clearing by diamonds costs exactly the shown price and starts a speed-up.
            Assert.Equal(diamonds - price, UserInfoModel.Instance.CurDiamonds);
            Assert.True(UserInfoModel.Instance.SpeedUpTime > 0);
            Assert.NotNull(Game.Find("_speedBtnDo"));
            // The coin rain is any particle system under GameManager that is playing.
            Assert.True(GameManager.Instance.GetComponentsInChildren<ParticleSystem>().Any(p => p.isPlaying), "coin rain");

            // An event floats up on the grid or beside it; its video pays the speed-up without diamonds.
            Assert.True(Game.WaitUntil(() => Game.Find("_prefItem(Clone)") != null, 35), "event on the grid");
            // The speed-up end is recorded so the test can show that the video event extends it.
            long end = UserInfoModel.Instance.SpeedUpTime;
            Game.Tap("_prefItem(Clone)");
            Assert.NotNull(Game.Form<EventUI>());
            Game.Wait(0.5f);
            Game.Tap("_btnFree");
            Assert.True(Game.WaitUntil(() => Game.Form<EventUI>() == null), "event by video");
            Assert.True(UserInfoModel.Instance.SpeedUpTime > end);
            // The video path leaves diamonds where the paid event put them.
            Assert.Equal(diamonds - price, UserInfoModel.Instance.CurDiamonds);
            // One event paid by diamonds and one by video make two for the day.
            Assert.Equal(2, UserInfoModel.Instance.TodayEventGetCount);
        }

        [Fact]
        public void OfflineEarningsOnReturnAndOnEntryWithDouble()
        {
            Game.SignInGuest();
            // Drags the first shop-bar item onto the swimming area, so one fish swims and earns
            // while away.
            PointerInput.DragTo(Game.Find("_itemPanel/0"), new Vector2(540, 1520));
            Assert.True(Game.WaitUntil(() => Game.Find("_txtFishCount").GetComponent<Text>().text == "1/10"), "fish swims");
            // The server clock moves ten minutes, and losing then regaining focus makes the game
            // take the return path that computes offline earnings.
            Game.Server.Advance(System.TimeSpan.FromMinutes(10));
            Engine.Focus(false);
            Engine.Focus(true);
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null), "offline reward on return");
            double offline = UserInfoModel.Instance.OfflineEarning;
            Assert.True(offline > 0);
            double coins = UserInfoModel.Instance.CurCoins;
            Game.Wait(0.5f);
            Game.Tap("_btnGain");
            // The check uses >= because the swimming fish keeps earning while the double is paid.
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.CurCoins >= coins + offline), "doubled");

            Game.Server.Advance(System.TimeSpan.FromMinutes(10));
            // A relaunch keeping data takes the entry path, which must also offer the offline
            // reward.
            Game.Launch(keepData: true);
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null && Game.Form<MainUI>() != null), "offline reward on entry");
            offline = UserInfoModel.Instance.OfflineEarning;
            Assert.True(offline > 0);
            coins = UserInfoModel.Instance.CurCoins;
            Game.Wait(0.5f);
            Game.Tap("_btnGain");
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.CurCoins >= coins + offline), "doubled on entry");
        }

        [Fact]
        public void HonourPaysTheWishThenOpensThePageThatClosesOnItsScheme()
        {
            Game.SignInGuest();
            int diamonds = UserInfoModel.Instance.CurDiamonds;
            Game.Tap("_honorBtn");
            Assert.True(Game.WaitUntil(() => Game.Form<RewardGetUI>() != null), "wish reward");
            // The wish reward is whatever the honour button added to the diamonds.
            int wish = UserInfoModel.Instance.CurDiamonds - diamonds;
            Assert.True(wish > 0);
            Game.Wait(0.5f);
            Game.Tap("_btnGain");
            Assert.True(Game.WaitUntil(() => Game.Form<HonorUI>() != null), "honour page");
            // After the double, the gain is twice the wish.
            Assert.Equal(diamonds + 2 * wish, UserInfoModel.Instance.CurDiamonds);
            var web = Game.Form<HonorUI>().transform.Find("_webMain").GetComponent<UniWebView>();
            // The page opens on the user's HonorUrl.
            Assert.Equal(UserInfoModel.Instance.HonorUrl, web.Url);
            // Navigating within an ordinary page must leave the form open.
            web.Navigate(Game.Server.BaseUrl + "/honor.html#more");
            Game.Wait(0.2f);
            Assert.NotNull(Game.Form<HonorUI>());
            // Only a URL with the form's close scheme closes it.
            web.Navigate(HonorUI.CloseSchema + "://close");
            Game.Wait(0.2f);
            Assert.Null(Game.Form<HonorUI>());

            // The page opens and closes again in the same session.
            Game.Tap("_honorBtn");
            Assert.True(Game.WaitUntil(() => Game.Form<HonorUI>() != null), "honour page again");
            Game.Form<HonorUI>().transform.Find("_webMain").GetComponent<UniWebView>().Navigate(HonorUI.CloseSchema + "://close");
            Game.Wait(0.2f);
            Assert.Null(Game.Form<HonorUI>());
        }

        [Fact]
        public void HeartbeatAndCoinReportEveryTwentySecondsOnceSignedIn()
        {
            // The log is created before launch so that it records every request from the start.
            using var log = new Game.ServerLog();
            Game.LaunchToLogin();
            // 25 s on the login screen with no heartbeat shows that the timer waits for sign-in.
            Game.Wait(25);
            Assert.Equal(0, Count(log, "/api/user/heart"));
            Game.Tap("_btnLoginGuest");
            // The first heartbeat comes within 21 s of sign-in, and a coin report goes with it.
            Assert.True(Game.WaitUntil(() => Count(log, "/api/user/heart") == 1, 21), "first heartbeat");
            Assert.Equal(1, Count(log, "/api/user/updateCoin"));
            // At 19.5 s after the first heartbeat there is still one; a second later there are
            // two. Together these pin the period at 20 s.
            Game.Wait(19.5f);
            Assert.Equal(1, Count(log, "/api/user/heart"));
            Game.Wait(1);
            Assert.Equal(2, Count(log, "/api/user/heart"));
            Assert.Equal(2, Count(log, "/api/user/updateCoin"));

            // The offline time is saved every 180 s from launch.
            Assert.False(PlayerPrefs.HasKey("LastOnline"));
            // LastOnline first appears when Time.time, counted from launch, reaches about 180 s,
            // not 180 s after sign-in.
            Assert.True(Game.WaitUntil(() => PlayerPrefs.HasKey("LastOnline"), 180), "offline time saved");
            Assert.InRange(Time.time, 179.9f, 180.5f);
        }

        [Fact]
        public void TutorialStepsAToDAndSkip()
        {
            Game.SignInGuest();
            Assert.NotNull(Game.Find("_objStepA"));
            // Tapping the quick-buy button moves the tutorial from step A to step B.
            Game.Tap("_imdBuyBtn");
            Assert.True(Game.WaitUntil(() => Game.Find("_objStepB") != null), "step B");
            Game.Wait(1);
            // Dragging the second shop-bar item onto a grid point leads to step C.
            PointerInput.DragTo(Game.Find("_itemPanel/1"), new Vector2(260, 1200));
            Assert.True(Game.WaitUntil(() => Game.Find("_objStepC") != null), "step C");
            Game.Wait(1);
            // Dragging the fish at that grid point into the swimming area leads to step D.
            PointerInput.DragTo(FishAt(260, 1200), new Vector2(540, 1520));
            Assert.True(Game.WaitUntil(() => Game.Find("_objStepD") != null), "step D");
            Game.Tap("_headBtn");
            Assert.NotNull(Game.Form<PersonalCenterUI>());
            // Opening the profile after step D ends the tutorial.
            Assert.Null(Game.Find("_teaching"));

            // A fresh guest starts the tutorial again at step A.
            Game.SignInGuest();
            Assert.NotNull(Game.Find("_objStepA"));
            Game.Tap("_btnSkip");
            Assert.Null(Game.Find("_teaching"));
            // After a skip, the tutorial stays gone across a relaunch that keeps data.
            Game.Launch(keepData: true);
            Assert.True(Game.WaitUntil(() => Game.Form<MainUI>() != null), "main screen");
            Assert.Null(Game.Find("_teaching"));
        }

        [Fact]
        public void UserBarShowsTheAccountAndOpensItsScreens()
        {
            Game.SignInGuest();
            var user = UserInfoModel.Instance;
            // The coins label uses MiscUtils.GetDataUnit formatting, while diamonds are shown as a
            // plain integer.
            Assert.Equal(MiscUtils.GetDataUnit(user.CurCoins), Game.Find("_txtUserCoins").GetComponent<Text>().text);
            Assert.Equal(user.CurDiamonds.ToString(), Game.Find("_txtUserDiamond").GetComponent<Text>().text);
            // No fish swims for a new guest, so the gain per second is zero.
            Assert.Equal("0 /秒", Game.Find("_txtUserGained").GetComponent<Text>().text);
            // The head image arrives later, so the test waits for the sprite before comparing.
            Assert.True(Game.WaitUntil(() => user.UserHeadSpr != null), "head image");
            Assert.Same(user.UserHeadSpr, Game.Find("_imgUserHead").GetComponent<Image>().sprite);
            Game.Tap("_workBtn");
            Assert.NotNull(Game.Form<MineUI>());
            Game.Tap("_lottoryBtn");
            Assert.NotNull(Game.Form<LotteryUI>());
            Game.Tap("_setupBtn");
            Assert.NotNull(Game.Form<SetupUI>());
            Game.Tap("_headBtn");
            Assert.NotNull(Game.Form<PersonalCenterUI>());
        }

        /// <summary>
        /// The speed button's event and the chest's reward are each the first row whose running
        /// weight sum reaches a roll in 0..9999. Once the day's six chests are opened, a taken event
        /// still brings the next.
        /// </summary>
        [Fact]
        public void WeightedPicksFollowTheTableWeightsAndEventsOutlastTheChests()
        {
            Game.SignInGuest();
            // The weights are read in table row order, which is the order Pick indexes.
            int[] weights = Column("Event", "Weight");
            // Both generators get seed 7, so each rolls.Next(0, 10000) is expected to equal the
            // roll the game makes for that tap.
            var rolls = new System.Random(7);
            SeedRandom(7);
            var seen = new System.Collections.Generic.HashSet<int>();
            for (int n = 0; n < 16; n++)
            {
                PointerInput.Tap(Game.Find("_speedBtn"));
                int row = Pick(weights, rolls.Next(0, 10000));
                seen.Add(row);
                var ui = Game.Form<EventUI>().transform;
                for (int t = 0; t < 4; t++)
                {
                    // Only the title of the picked row is active, and titles are numbered from 1.
                    // Row 2, for example, shows _objTitle3.
                    Assert.Equal(t == row, ui.Find("_objTitle" + (t + 1)).gameObject.activeSelf);
                }
            }
            // Sixteen seeded taps must reach all four events.
            Assert.Equal(4, seen.Count);

            Assert.True(Game.WaitUntil(() => Chests() > 0, 35), "chest");
            // Box rows hold a pick weight and a diamond amount, aligned by index.
            int[] boxWeights = Column("box", "Weight"), boxDiamonds = Column("box", "Diamond");
            int expected = UserInfoModel.Instance.CurDiamonds;
            rolls = new System.Random(11);
            // Reseeding with 11 keeps the chest rolls predictable.
            SeedRandom(11);
            var chest = Game.Find("_prefChest(Clone)");
            // The same chest object is tapped six times. Each tap adds the Diamond value of the
            // row picked from the matching roll.
            for (int n = 0; n < 6; n++)
            {
                PointerInput.Tap(chest);
                expected += boxDiamonds[Pick(boxWeights, rolls.Next(0, 10000))];
            }
            Assert.True(Game.WaitUntil(() => UserInfoModel.Instance.CurDiamonds == expected, 5), "six chests paid");

            // After six chests, none remain for the day.
            Assert.Equal(0, UserInfoModel.Instance.GetRestChestCount());
            Assert.True(Game.WaitUntil(() => Events() == 2, 65), "two events");
            // The next tick finds two events and stops the timer; taking one must start it again.
            Game.Wait(31);
            // Taking one event leaves one. The existing comment explains why the timer must
            // restart, and the next wait checks that it does.
            Game.Tap("_prefItem(Clone)");
            Assert.Equal(1, Events());
            Assert.True(Game.WaitUntil(() => Events() == 2, 35), "next event");
        }

        /// <summary>
        /// Chests at launch: those earned while away (elapsed / interval) plus those left unopened,
        /// at most two.
        /// </summary>
        [Theory]
        [InlineData(5, 0, 0)]
        [InlineData(45, 0, 1)]
        [InlineData(100, 0, 2)]
        [InlineData(45, 1, 2)]
        public void ChestsAtLaunchFollowTheTimeAway(int secondsAway, int unopened, int expected)
        {
            Game.SignInGuest();
            // The cases below assume a 30 s chest interval.
            Assert.Equal(30, UserInfoModel.Instance.ChestInterval);
            // The last-online time is set secondsAway seconds in the past. For example, 45 s gives
            // 45 / 30 = 1 chest, 100 s gives 3, which is capped to 2, and 45 s with 1 unopened
            // gives 2.
            PlayerDataManager.LastOnlineTimeStamp = (Utils.DateUtils.GetCurTimeStamp() - secondsAway).ToString();
            PlayerDataManager.UnopenChestCount = unopened;
            Game.Launch(keepData: true);
            Assert.True(Game.WaitUntil(() => Game.Form<MainUI>() != null), "main screen");
            Assert.Equal(expected, Chests());
        }

        /// <summary>
        /// With one event left for the day, the one shown at launch is the last: no other follows.
        /// </summary>
        [Fact]
        public void LastEventOfTheDayAtLaunchComesAlone()
        {
            Game.SignInGuest();
            // Events are paid by diamonds until only one is left for the day.
            while (UserInfoModel.Instance.GetRestEventCount() > 1)
            {
                Game.Tap("_speedBtn");
                Game.Tap("_btnClear");
                Assert.True(Game.WaitUntil(() => Game.Form<EventUI>() == null), "event paid");
            }
            PlayerDataManager.LastOnlineTimeStamp = (Utils.DateUtils.GetCurTimeStamp() - 45).ToString();
            // With 45 s away and no uncleared events, launch shows exactly the last event.
            PlayerDataManager.UnClearEventCount = 0;
            Game.Launch(keepData: true);
            Game.AssertMainScreen();
            Assert.Equal(1, Events());
            Game.Wait(35);
            // After 35 s with no day quota left, no second event appears.
            Assert.Equal(1, Events());
        }

        /// <summary>
        /// The countdown starts at the event's duration and drops a second a second; an event taken
        /// while one runs adds its duration to the end; at zero the speed-up ends.
        /// </summary>
        [Fact]
        public void SpeedUpCountdown()
        {
            Game.SignInGuest();
            // Before any event, neither the running speed button nor its timer exists.
            Assert.Null(Game.Find("_speedBtnDo") ?? Game.Find("_txtTime"));
            TakeFirstEvent();
            // The first event's countdown starts at 120 s, with one second of slack for timing.
            Assert.InRange(Seconds(), 119, 120);
            Game.Wait(60);
            Assert.InRange(Seconds(), 58, 62);
            TakeFirstEvent();
            Assert.InRange(Seconds(), 228, 240);
            Assert.NotNull(Game.Find("_speedBtnDo"));
            // The speed-up ends once the countdown reaches zero, and SpeedUpTime goes back to 0.
            Assert.True(Game.WaitUntil(() => Game.Find("_speedBtnDo") == null, 245), "speed-up ends");
            Assert.Equal(0, UserInfoModel.Instance.SpeedUpTime);
        }

        /// <summary>Opens the speed button's event until it is the first (120 s) and pays it in diamonds.</summary>
        static void TakeFirstEvent()
        {
            // Each tap rolls a new event, so the loop keeps tapping until the first one
            // (_objTitle1) comes up.
            do
            {
                Game.Tap("_speedBtn");
            }
            while (Game.Find("_objTitle1") == null);
            Game.Tap("_btnClear");
            Assert.True(Game.WaitUntil(() => Game.Form<EventUI>() == null), "event paid");
        }

        /// <summary>
        /// The label reads like "120s", so the trailing s is removed before parsing.
        /// </summary>
        static int Seconds() => int.Parse(Game.Find("_txtTime").GetComponent<Text>().text.TrimEnd('s'));

        static int Chests() => Active("_chestPanel");

        static int Events() => Active("_traEventPanl");

        /// <summary>Active children of a panel.</summary>
        static int Active(string name)
        {
            var panel = Game.Find(name).transform;
            // Counts only the active children, so chests or events that are hidden are left out.
            return Enumerable.Range(0, panel.childCount).Count(i => panel.GetChild(i) != null && panel.GetChild(i).gameObject.activeSelf);
        }

        /// <summary>Requests to path in the server log (it is written just after the answer goes out).</summary>
        static int Count(Game.ServerLog log, string path)
        {
            System.Threading.Thread.Sleep(20);
            // The path is matched with a space on each side. This stops, for example,
            // "/api/user/heart" from also counting longer paths that start with it.
            return Game.Count(log.ToString(), " " + path + " ");
        }

        /// <summary>The grid item shown nearest to a screen point.</summary>
        static GameObject FishAt(float x, float y)
        {
            var panel = Game.Find("_itemPanel").transform;
            // Only children with integer names are grid cells. The one with the smallest world
            // distance to the point wins, and First throws if the panel has none.
            return Enumerable.Range(0, panel.childCount).Select(i => panel.GetChild(i)).Where(t => int.TryParse(t.name, out _))
                .OrderBy(t => (new Vector2(t.position.x, t.position.y) - new Vector2(x, y)).magnitude).First().gameObject;
        }

        /// <summary>
        /// Reads the file named after the table from the server's config directory. The root is an
        /// array of objects, and the named property of each is returned as an int in row order.
        /// </summary>
        static int[] Column(string table, string column)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Game.Server.ConfigDir, table + ".json")));
            return doc.RootElement.EnumerateArray().Select(r => r.GetProperty(column).GetInt32()).ToArray();
        }

        /// <summary>The rule under test, as the game applies it.</summary>
        static int Pick(int[] weights, int roll)
        {
            // Example with weights [5000, 3000, 2000]: a roll of 5000 ends at row 0 because the
            // test is <=, and a roll of 6000 passes 5000 and stops at 8000, giving row 1.
            int sum = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                sum += weights[i];
                if (roll <= sum)
                {
                    return i;
                }
            }
            // A roll beyond the total of all weights falls back to row 0.
            return 0;
        }

        /// <summary>Gives UnityEngine.Random a known sequence from here on.</summary>
        static void SeedRandom(int seed)
        {
            // Replaces UnityEngine.Random's private static _rng field with a seeded System.Random.
            // If the field is absent, GetField returns null and SetValue throws.
            typeof(UnityEngine.Random).GetField("_rng", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Random(seed));
        }
    }
}
