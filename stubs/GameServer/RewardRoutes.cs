// Stand-in for the game server, written for this project (not the real server's code): the
// reward screens' routes. Daily sign-in, tasks and achievements, the lottery wheel, diamond mines
// and withdrawals with their records.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Api
{
    private const int DiamondsPerYuan = 10000;
    private const int WithdrawalsPerDay = 1;

    /// <summary>
    /// What a task counts. Condition "3-n" (TaskType.UnlockLevel) asks for a best fish of level n;
    /// any other kind counts the action its Desc names, today for daily tasks (Type 1) and in all
    /// for achievements (Type 2).
    /// </summary>
    private static readonly (string Word, string Action)[] TaskWords =
    {
        ("登录", "login"), ("合成", "combine"), ("购买", "buy"), ("游泳", "moving"), ("视频", "ad"),
        ("宝箱", "chest"), ("转盘", "lottery"), ("采矿", "mine"), ("签到", "sign"), ("回收", "recycle"), ("事件", "event"),
    };

    private void MapRewards()
    {
        _routes["api/coin/sign"] = Sign;
        _routes["api/coin/signDouble"] = SignDouble;
        _routes["api/task/index"] = Tasks;
        _routes["api/task/receive"] = TaskReceive;
        _routes["api/task/double"] = TaskDouble;
        _routes["api/turntable/index"] = () => { User u = U(); return new JsonObject { ["leftNumber"] = u.SpinsLeft, ["hasNumber"] = u.SpinsUsed }; };
        _routes["api/turntable/turntableCoin"] = Spin;
        _routes["api/mining/index"] = Mines;
        _routes["api/mining/pick"] = MinePick;
        _routes["api/mining/receive"] = MineReceive;
        _routes["api/withdraws/index"] = CashIndex;
        _routes["api/withdraws/confirm"] = CashConfirm;
        _routes["api/withdraws/cashPage"] = CashPage;
    }

    #region Sign-in
    /// <summary>
    /// Signs in on the day's first call (seven-day row, broken by a missed day). TaskUI adds
    /// "diamond" whatever is_signed says, so a repeated call answers 0 diamonds.
    /// </summary>
    private JsonNode Sign()
    {
        User u = U();
        DateTime today = Now.Date;
        bool signed = u.LastSign == today;
        int reward = 0;
        if (!signed)
        {
            u.SignDays = u.LastSign == today.AddDays(-1) && u.SignDays < 7 ? u.SignDays + 1 : 1;
            u.LastSign = today;
            u.SignDoubled = false;
            reward = u.SignReward = (int)Tables.Num(Tables.Rows("signin").ElementAtOrDefault(u.SignDays - 1), "Diamond", 100);
            u.AddDiamonds(reward);
            u.Count("sign");
        }
        return new JsonObject { ["is_signed"] = signed ? 1 : 0, ["days"] = u.SignDays, ["isDouble"] = u.SignDoubled ? 1 : 0, ["diamond"] = reward };
    }

    private JsonNode SignDouble()
    {
        User u = U();
        u.SignDoubled |= u.SignReward > 0;
        return PayAgain(u, ref u.SignReward, "diamond");
    }
    #endregion

    #region Tasks
    private static bool Daily(JsonNode row) => Tables.Num(row, "Type") == 1;

    private static Dictionary<int, int> Claims(User u, JsonNode row) => Daily(row) ? u.DayClaims : u.Claims;

    /// <summary>Progress and target of a task row.</summary>
    private (int Done, int Target) Progress(User u, JsonNode row)
    {
        string[] condition = Tables.Txt(row, "Condition").Split('-');
        int target = condition.Length > 1 && int.TryParse(condition[1], out int n) ? n : 0;
        if (condition[0] == "3")
        {
            return (u.MaxLevel >= target ? 1 : 0, 1);
        }
        string desc = Tables.Txt(row, "Desc");
        string action = TaskWords.FirstOrDefault(w => desc.Contains(w.Word)).Action ?? "";
        return ((Daily(row) ? u.Today : u.Total).GetValueOrDefault(action), target);
    }

    /// <summary>TaskItem's status: 0 not reached, 1 claimable, 2 claimed.</summary>
    private int Status(User u, JsonNode row)
    {
        var (done, target) = Progress(u, row);
        return Claims(u, row).ContainsKey((int)Tables.Num(row, "Id")) ? 2 : done >= target ? 1 : 0;
    }

    /// <summary>TaskUI reads data[0].data (daily: id, double, number, status) and data[1].data (achievements: id, status).</summary>
    private JsonNode Tasks()
    {
        User u = U();
        var daily = new JsonArray();
        var achievements = new JsonArray();
        foreach (var row in Tables.Rows("task"))
        {
            int id = (int)Tables.Num(row, "Id");
            var item = new JsonObject { ["id"] = id, ["status"] = Status(u, row) };
            if (Daily(row))
            {
                item["double"] = u.DayClaims.GetValueOrDefault(id) == 2 ? 1 : 0;
                item["number"] = Progress(u, row).Done;
            }
            (Daily(row) ? daily : achievements).Add(item);
        }
        return new JsonArray(new JsonObject { ["data"] = daily }, new JsonObject { ["data"] = achievements });
    }

    /// <summary>Gift "1-n" is n coins ("Goldcoin" the quick-buy fish's base price, "n*Goldcoin" n of them), "2-n" n diamonds.</summary>
    private void PayTask(User u, JsonNode row)
    {
        string[] gift = Tables.Txt(row, "Gift").Split('-');
        string amount = gift.Length > 1 ? gift[1] : "0";
        string[] times = amount.Split('*');
        if (gift[0] != "1")
        {
            u.AddDiamonds(int.Parse(amount));
        }
        else
        {
            u.Coins += amount.Contains("Goldcoin") ? (times.Length > 1 ? int.Parse(times[0]) : 1) * Tables.Price(Tables.CoinMaxBuyLevel(u.MaxLevel), 0) : int.Parse(amount);
        }
    }

    private JsonNode TaskRow(out int id)
    {
        id = Int("id");
        return Tables.Row("task", "Id", id) ?? throw new ApiError(404, "任务不存在");
    }

    private JsonNode TaskReceive()
    {
        User u = U();
        JsonNode row = TaskRow(out int id);
        int status = Status(u, row);
        Fail(status == 2, 403, "奖励已领取");
        Fail(status == 0, 403, "任务未完成");
        Claims(u, row)[id] = 1;
        PayTask(u, row);
        return new JsonObject { ["id"] = id, ["status"] = 2 };
    }

    private JsonNode TaskDouble()
    {
        User u = U();
        JsonNode row = TaskRow(out int id);
        Fail(Claims(u, row).GetValueOrDefault(id) != 1, 403, "无法翻倍");
        Claims(u, row)[id] = 2;
        PayTask(u, row);
        return new JsonObject { ["id"] = id };
    }
    #endregion

    #region Lottery
    /// <summary>
    /// One spin: a "Luckywheel" row (by its Weight if it has one) picked with the seeded random;
    /// GiftType 1 coins, 2 diamonds, 3 speed-up seconds, 4 more spins, the amount from Num or
    /// else a default.
    /// </summary>
    private JsonNode Spin()
    {
        User u = U();
        Fail(u.SpinsLeft <= 0, 403, "抽奖次数已用完");
        var rows = Tables.Rows("Luckywheel");
        Fail(rows.Count == 0, 404, "转盘未配置");
        double roll = _rnd.NextDouble() * rows.Sum(w => Tables.Num(w, "Weight", 1));
        JsonNode row = rows.FirstOrDefault(w => (roll -= Tables.Num(w, "Weight", 1)) < 0) ?? rows[rows.Count - 1];
        int type = Math.Clamp((int)Tables.Num(row, "GiftType"), 0, 4);
        double[] defaults = { 0, Math.Min(int.MaxValue, 2 * Tables.Price(Tables.CoinMaxBuyLevel(u.MaxLevel), 0)), 100, 60, 1 };
        int count = (int)Tables.Num(row, "Num", defaults[type]);
        u.SpinsLeft--;
        u.SpinsUsed++;
        u.Count("lottery");
        switch (type)
        {
            case 1: u.Coins += count; break;
            case 2: u.AddDiamonds(count); break;
            case 3: SpeedUp(u, count); break;
            case 4: u.SpinsLeft += count; break;
        }
        return new JsonObject { ["rewardId"] = (int)Tables.Num(row, "Id"), ["rewardNum"] = count };
    }
    #endregion

    #region Mines
    /// <summary>The user's mines, one for each "mining" row (Id, Num a day, Time in seconds).</summary>
    private List<Mine> MinesOf(User u)
    {
        var mines = new List<Mine>();
        foreach (var row in Tables.Rows("mining"))
        {
            int id = (int)Tables.Num(row, "Id");
            if (!u.Mines.TryGetValue(id, out Mine mine))
            {
                u.Mines[id] = mine = new Mine { Id = id, Left = (int)Tables.Num(row, "Num", 1) };
            }
            mine.PerDay = (int)Tables.Num(row, "Num", 1);
            mine.Time = (int)Tables.Num(row, "Time", 600);
            mines.Add(mine);
        }
        return mines;
    }

    private Mine FindMine(User u)
    {
        int id = Int("id");
        return MinesOf(u).FirstOrDefault(m => m.Id == id) ?? throw new ApiError(404, "矿不存在");
    }

    /// <summary>Mines longer than 1000 s pay diamonds (as MineUI decides), shorter ones coins.</summary>
    private double MineReward(User u, Mine mine)
    {
        return mine.Time > 1000 ? mine.Time / 6 : Math.Max(1000, Math.Floor(mine.Time * Tables.Income(Tables.CoinMaxBuyLevel(u.MaxLevel))));
    }

    /// <summary>MineUI reads data["id"] for every configured mine.</summary>
    private JsonNode Mines()
    {
        User u = U();
        var data = new JsonObject();
        foreach (Mine mine in MinesOf(u))
        {
            data[mine.Id.ToString()] = new JsonObject
            {
                ["beginTime"] = mine.Begin > 0 ? JsonValue.Create(mine.Begin) : JsonValue.Create("false"),
                ["leftNumber"] = mine.Left,
                ["TimeInterval"] = mine.Time,
                ["reward"] = mine.Begin > 0 ? mine.Reward : MineReward(u, mine),
            };
        }
        return data;
    }

    private JsonNode MinePick()
    {
        User u = U();
        Mine mine = FindMine(u);
        Fail(mine.Begin > 0, 403, "请先领取奖励");
        Fail(mine.Left <= 0, 403, "已采完，请明日再来");
        Fail(MinesOf(u).Any(m => m.Begin > 0 && Stamp - m.Begin < m.Time), 403, "已经在采矿了");
        mine.Begin = Stamp;
        mine.Left--;
        mine.Reward = MineReward(u, mine);
        u.Count("mine");
        return new JsonObject { ["beginTime"] = mine.Begin, ["leftNumber"] = mine.Left };
    }

    /// <summary>Collects a finished mine (five seconds' slack for the client's clock); double 1 pays twice.</summary>
    private JsonNode MineReceive()
    {
        User u = U();
        Mine mine = FindMine(u);
        Fail(mine.Begin <= 0, 403, "没有可领取的奖励");
        Fail(Stamp - mine.Begin < mine.Time - 5, 403, "还在采矿中");
        double reward = mine.Reward * (Opt("double") == "1" ? 2 : 1);
        if (mine.Time > 1000)
        {
            u.AddDiamonds((int)reward);
        }
        else
        {
            u.Coins += reward;
        }
        mine.Begin = 0;
        return new JsonObject { ["reward"] = reward };
    }
    #endregion

    #region Withdrawals
    private JsonNode CashIndex()
    {
        User u = U();
        return new JsonObject
        {
            ["canCash"] = Math.Floor(u.Diamonds * 100.0 / DiamondsPerYuan) / 100,
            ["upper"] = WithdrawalsPerDay,
            ["today"] = u.CashedToday ? 1 : 0,
            ["new_1"] = u.NewcomerCashUsed.Contains(1) ? 1 : 0,
            ["new_2"] = u.NewcomerCashUsed.Contains(2) ? 1 : 0,
        };
    }

    /// <summary>
    /// amount is the option's Cash less its Gift; the "Cash" row gives the diamond cost, the
    /// login days needed, and whether it is a once-only newcomer option (Cash 1 and 2).
    /// </summary>
    private JsonNode CashConfirm()
    {
        User u = U();
        int amount = Int("amount");
        JsonNode row = Tables.Rows("Cash").FirstOrDefault(c => Tables.Num(c, "Cash") - Tables.Num(c, "Gift") == amount);
        int cash = (int)Tables.Num(row, "Cash", amount);
        int cost = (int)Tables.Num(row, "Diamond", amount * DiamondsPerYuan);
        int days = (int)Tables.Num(row, "Days");
        Fail(amount <= 0, 400, "参数错误 amount");
        Fail(Opt("channel") != "2", 403, "暂不支持");
        Fail(u.Phone.Length == 0, 403, "请先绑定手机号");
        Fail(u.AliAccount.Length == 0, 403, "请先绑定支付宝");
        Fail(u.CashedToday, 403, "今日提现次数已用完");
        Fail((cash == 1 || cash == 2) && u.NewcomerCashUsed.Contains(cash), 403, "新人专享，仅限一次");
        Fail(u.LoginDays < days, 403, "需要连续登录" + days + "天");
        Fail(u.Diamonds < cost, 403, "钻石不足");
        u.Diamonds -= cost;
        u.CashedToday = true;
        if (cash == 1 || cash == 2)
        {
            u.NewcomerCashUsed.Add(cash);
        }
        u.Withdrawals.Add(new Withdrawal { Amount = amount, Account = u.AliAccount, Time = Stamp });
        _message = "提现申请已提交，请等待审核";
        return new JsonObject { ["amount"] = amount, ["diamond"] = u.Diamonds };
    }

    /// <summary>Newest first, ten a page; a request is under review for five minutes, then paid.</summary>
    private JsonNode CashPage()
    {
        User u = U();
        int page = Int("page");
        Fail(page < 1, 400, "参数错误 page");
        var list = new JsonArray();
        foreach (var w in u.Withdrawals.AsEnumerable().Reverse().Skip((page - 1) * 10).Take(10))
        {
            list.Add(new JsonObject
            {
                ["channel"] = "支付宝",
                ["account"] = w.Account,
                ["amount"] = w.Amount,
                ["created_at"] = DateTimeOffset.FromUnixTimeSeconds(w.Time).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                ["status"] = Stamp - w.Time >= 300 ? 2 : 1,
            });
        }
        return list;
    }
    #endregion
}
