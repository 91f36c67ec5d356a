// Stand-in for the game server, written for this project (not the real server's code): the route
// table and the start-up and account routes (version, resources, login, user info, SMS, binding,
// heartbeat, notice, disciples). Each answer carries the fields its caller in src/ reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer;

/// <summary>An answer with a code other than 200.</summary>
internal sealed class ApiError : Exception
{
    public readonly int Code;

    public ApiError(int code, string message) : base(message)
    {
        Code = code;
    }
}

/// <summary>The routes. Requests come one at a time (the server holds a lock), so the handler
/// reads the current request's form through Str, Int and Opt.</summary>
internal sealed partial class Api
{
    private const string KefuQQ = "800812345";
    private const string ClientVersion = "1.0.2";

    public readonly Tables Tables;
    public TimeSpan Offset;
    private readonly Store _store = new Store();
    private readonly Dictionary<string, Func<JsonNode>> _routes = new Dictionary<string, Func<JsonNode>>();
    private readonly Random _rnd;
    /// <summary>The text of the last SMS sent, which the server's log shows.</summary>
    public string LastSms { get; private set; }
    private readonly int _seed, _update;
    private readonly bool _force;
    private readonly string _base;
    private Dictionary<string, string> _form;
    private string _message;

    public Api(int seed, int update, bool force, Tables tables, string baseUrl)
    {
        _seed = seed;
        _rnd = new Random(seed);
        _update = update;
        _force = force;
        Tables = tables;
        _base = baseUrl;
        MapAccount();
        MapPool();
        MapRewards();
    }

    private DateTime Now => DateTime.Now + Offset;
    private long Stamp => new DateTimeOffset(Now).ToUnixTimeSeconds();

    /// <summary>Runs the route for path ("api/...") and wraps its answer in the envelope.</summary>
    public JsonObject Call(string path, Dictionary<string, string> form, out bool known)
    {
        _form = form;
        _message = "ok";
        known = _routes.TryGetValue(path, out var handler);
        try
        {
            Fail(!known, 404, "接口不存在 " + path);
            JsonNode data = handler() ?? new JsonObject();
            return new JsonObject { ["code"] = 200, ["message"] = _message, ["data"] = data };
        }
        catch (Exception e) when (e is ApiError || e is FormatException || e is OverflowException || e is InvalidOperationException)
        {
            return new JsonObject { ["code"] = (e as ApiError)?.Code ?? 500, ["message"] = e.Message, ["data"] = null };
        }
    }

    private string Str(string key)
    {
        Fail(!_form.TryGetValue(key, out string v) || v.Length == 0, 400, "缺少参数 " + key);
        return v;
    }

    private string Opt(string key) => _form.TryGetValue(key, out string v) ? v : "";

    private int Int(string key) => int.TryParse(Str(key), out int n) ? n : throw new ApiError(400, "参数错误 " + key);

    private static void Fail(bool condition, int code, string message)
    {
        if (condition)
        {
            throw new ApiError(code, message);
        }
    }

    /// <summary>The user named by the "uid" field, with the day's counters rolled over.</summary>
    private User U()
    {
        User user = _store.ByUid(Str("uid")) ?? throw new ApiError(401, "用户不存在");
        RollDay(user);
        user.LastSeen = Now;
        return user;
    }

    private void RollDay(User u)
    {
        DateTime today = Now.Date;
        if (u.Day == today)
        {
            return;
        }
        bool nextDay = u.Day == today.AddDays(-1);
        u.Day = today;
        u.Chests = u.Events = u.TodayDiamonds = u.SpinsUsed = 0;
        u.SpinsLeft = 3;
        u.CashedToday = u.WishTaken = false;
        u.WishReward = u.ChestReward = u.SignReward = 0;
        u.Today.Clear();
        u.DayClaims.Clear();
        foreach (Mine mine in MinesOf(u))
        {
            mine.Left = mine.PerDay;
        }
        foreach (var d in u.Disciples)
        {
            d.Yesterday = nextDay ? d.Today : u.Rnd.Next(0, 30);
            d.Today = u.Rnd.Next(0, 30);
            d.Total += d.Today;
        }
    }

    private void MapAccount()
    {
        _routes["api/user/version"] = Version;
        _routes["api/user/resource"] = () => new JsonArray(Tables.Files.Select(f => (JsonNode)(_base + "/config/" + System.IO.Path.GetFileName(f))).ToArray());
        _routes["api/user/login"] = Login;
        _routes["api/user/getUserInfo"] = () => UserInfo(U());
        _routes["api/user/heart"] = () => { U(); return null; };
        _routes["api/user/updateCoin"] = UpdateCoin;
        _routes["api/user/ad"] = () => { U().Count("ad"); return null; };
        _routes["api/app/notice"] = () => new JsonObject { ["version"] = ClientVersion, ["content"] = "欢迎来到鱼塘！每日签到、挖矿、转盘都有钻石可拿，钻石可提现。" };
        _routes["api/sms/index"] = Sms;
        _routes["api/user/phone"] = BindPhone;
        _routes["api/user/qq"] = () => BindOpenId(true);
        _routes["api/user/wechat"] = () => BindOpenId(false);
        _routes["api/user/alipay"] = BindAlipay;
        _routes["api/user/signature"] = Signature;
        _routes["api/pupil/index"] = Disciples;
        _routes["api/pupil/pop"] = DisciplesPop;
    }

    /// <summary>StartUI.VersionCheckResult: update 2 opens the update form; force 1 quits on cancel.</summary>
    private JsonNode Version()
    {
        return new JsonObject
        {
            ["update"] = _update,
            ["force"] = _force ? 1 : 0,
            ["version"] = _update == 0 ? ClientVersion : "1.0.3",
            ["url"] = _base + "/download/fish-1.0.3.apk",
            ["content"] = "新版本1.0.3：\n1. 新增鱼种\n2. 修复已知问题",
            ["isCheck"] = 0,
        };
    }

    #region Login
    /// <summary>
    /// By uid (saved login, return to the app), phone and SMS code, QQ or WeChat openid, or as a
    /// guest by device id. Finds or makes the user; offline earnings since the user was last seen
    /// (at least a minute, at most two hours) are paid at once and offered for doubling.
    /// </summary>
    private JsonNode Login()
    {
        User u;
        string phone = Opt("phone");
        if (phone.Length > 0)
        {
            CheckCode(phone, Opt("code"));
            u = _store.Find(x => x.Phone == phone) ?? NewUser(Opt("imei"), "鱼友" + phone.Substring(phone.Length - 4), "");
            u.Phone = phone;
        }
        else if (_form.ContainsKey("qq_openid") || _form.ContainsKey("wx_openid"))
        {
            bool qq = _form.ContainsKey("qq_openid");
            string openid = Str(qq ? "qq_openid" : "wx_openid");
            u = _store.Find(x => (qq ? x.QQ : x.WX) == openid) ?? NewUser("", Opt("nickname"), Opt("avatar"));
            if (qq)
            {
                u.QQ = openid;
            }
            else
            {
                u.WX = openid;
            }
        }
        else if (_form.ContainsKey("uid"))
        {
            u = _store.ByUid(Str("uid")) ?? throw new ApiError(401, "用户不存在");
        }
        else
        {
            string imei = Str("imei");
            u = _store.Find(x => x.Guest && x.Imei == imei) ?? NewUser(imei, "", "");
            u.Guest = true;
        }
        DateTime lastSeen = u.LastSeen;
        RollDay(u);
        double seconds = lastSeen == default ? 0 : Math.Min((Now - lastSeen).TotalSeconds, 7200);
        u.Offline = seconds < 60 ? 0 : Math.Floor(seconds * u.Pool.Where(f => f.Moving).Sum(f => Tables.Income(f.Level)));
        u.Coins += u.Offline;
        u.LastSeen = Now;
        if (u.LastLogin != Now.Date)
        {
            u.LoginDays = u.LastLogin == Now.Date.AddDays(-1) ? u.LoginDays + 1 : 1;
            u.LastLogin = Now.Date;
            u.Count("login");
        }
        return new JsonObject { ["uid"] = u.Uid, ["offlineEarning"] = u.Offline, ["qq"] = KefuQQ };
    }

    /// <summary>A new player: one level-1 fish (the tutorial merges a bought one onto it), coins
    /// for ten buys, a newcomer's 10000 diamonds (1 yuan) and a dozen disciples.</summary>
    private User NewUser(string imei, string nick, string avatar)
    {
        User u = _store.Add();
        u.Imei = imei;
        u.Nick = nick.Length > 0 ? nick : "游客" + u.Uid;
        u.Avatar = avatar.Length > 0 ? avatar : _base + "/img/head_" + u.Uid + ".png";
        u.Coins = Math.Max(1000, Tables.Price(1, 0) * 10);
        u.Diamonds = 10000;
        u.Rnd = new Random(_seed * 7919 + u.Uid);
        _store.NewFish(u, 1);
        string[] names = { "小鲤鱼", "海豚宝宝", "锦鲤", "大白鲨", "小丑鱼", "章鱼哥", "鲸落", "金枪鱼", "河豚", "海星", "蓝鳍", "珊瑚" };
        for (int i = 0; i < names.Length; i++)
        {
            int total = u.Rnd.Next(20, 400);
            u.Disciples.Add(new Disciple { Id = u.Uid * 100 + i, Nick = names[i], Total = total, Joined = Stamp - u.Rnd.Next(3600, 30 * 86400) });
        }
        RollDay(u);
        return u;
    }

    /// <summary>Every field UserInfoModel.LoginSuccess reads, in the types it parses.</summary>
    private JsonNode UserInfo(User u)
    {
        var pool = new JsonArray();
        foreach (Fish f in u.Pool)
        {
            pool.Add(new JsonObject { ["id"] = f.Id, ["fish_id"] = f.Level, ["is_moving"] = f.Moving ? 1 : 0 });
        }
        var bought = new JsonArray();
        foreach (var pair in u.BuyTimes)
        {
            bought.Add(new JsonObject { ["fish_id"] = pair.Key, ["buy_times"] = pair.Value });
        }
        return new JsonObject
        {
            ["uid"] = u.Uid,
            ["nickname"] = u.Nick,
            ["avatar"] = u.Avatar,
            ["signature"] = u.Sign,
            ["phone"] = u.Phone,
            ["wx_openid"] = u.WX,
            ["ali_account"] = u.AliAccount,
            ["ali_nickname"] = u.AliName,
            ["upperFishId"] = u.MaxLevel,
            ["level"] = Tables.RankLevel(u.MaxLevel),
            ["jinbi"] = u.Coins,
            ["diamond"] = u.Diamonds,
            ["todayDiamond"] = u.TodayDiamonds,
            ["diamond_division"] = u.Disciples.Sum(d => d.Total),
            ["treasureNumber"] = u.Chests,
            ["boxNumber"] = u.Events,
            ["loginDays"] = u.LoginDays,
            ["speedTime"] = u.SpeedEnd > Stamp ? JsonValue.Create(u.SpeedEnd) : JsonValue.Create("false"),
            ["box"] = new JsonObject { ["each"] = ChestInterval, ["todayUpper"] = ChestsPerDay },
            ["event"] = new JsonObject { ["todayUpper"] = EventsPerDay },
            ["divide"] = new JsonObject { ["apprentice"] = 0.2, ["disciple"] = 0.1 },
            ["poolFishes"] = pool,
            ["fishes"] = bought,
            ["invite"] = new JsonObject
            {
                ["url"] = _base + "/invite?uid=" + u.Uid,
                ["images"] = new JsonArray(_base + "/img/share1.png", _base + "/img/share2.png", _base + "/img/share3.png"),
            },
            ["honor"] = new JsonObject { ["isShow"] = 1, ["url"] = _base + "/honor.html" },
        };
    }

    /// <summary>The client reports its coin total (not a delta) every 20 s.</summary>
    private JsonNode UpdateCoin()
    {
        User u = U();
        Fail(!double.TryParse(Str("coin"), NumberStyles.Float, CultureInfo.InvariantCulture, out double coin)
            || double.IsNaN(coin) || double.IsInfinity(coin) || coin < 0, 400, "参数错误 coin");
        u.Coins = coin;
        return new JsonObject { ["coin"] = coin };
    }
    #endregion

    #region Phone and accounts
    private static bool IsPhone(string phone)
    {
        return phone.Length == 11 && phone[0] == '1' && phone.All(char.IsDigit);
    }

    /// <summary>The code goes by SMS only (here the log); login and binding check it.</summary>
    private JsonNode Sms()
    {
        LastSms = "";
        string phone = Str("phone");
        Fail(!IsPhone(phone), 400, "请输入合法的手机号");
        string code = _rnd.Next(100000, 1000000).ToString();
        _store.Codes[phone] = code;
        LastSms = "SMS to " + phone + ": " + code;
        return null;
    }

    private void CheckCode(string phone, string code)
    {
        Fail(!IsPhone(phone), 400, "请输入合法的手机号");
        Fail(!_store.Codes.TryGetValue(phone, out string sent) || sent != code, 403, "验证码错误");
    }

    private JsonNode BindPhone()
    {
        User u = U();
        string phone = Str("phone");
        CheckCode(phone, Str("code"));
        Fail(_store.Find(x => x != u && x.Phone == phone) != null, 403, "该手机号已绑定其他账号");
        u.Phone = phone;
        return null;
    }

    private JsonNode BindOpenId(bool qq)
    {
        User u = U();
        string openid = Str("openid");
        Fail(_store.Find(x => x != u && (qq ? x.QQ : x.WX) == openid) != null, 403, qq ? "该QQ已绑定其他账号" : "该微信已绑定其他账号");
        if (qq)
        {
            u.QQ = openid;
        }
        else
        {
            u.WX = openid;
        }
        return null;
    }

    private JsonNode BindAlipay()
    {
        User u = U();
        u.AliAccount = Str("ali_account");
        u.AliName = Str("ali_nickname");
        return null;
    }

    private JsonNode Signature()
    {
        User u = U();
        string sign = Opt("signature");
        Fail(sign.Length > 40, 400, "宣言过长");
        u.Sign = sign;
        return null;
    }
    #endregion

    #region Disciples
    /// <summary>ApprenticeUI: level 1 sorts by today's dividend, 2 by the total; ten a page.</summary>
    private JsonNode Disciples()
    {
        User u = U();
        int level = Int("level"), page = Int("page");
        Fail(level != 1 && level != 2, 400, "参数错误 level");
        Fail(page < 1, 400, "参数错误 page");
        var list = new JsonArray();
        foreach (var d in u.Disciples.OrderByDescending(d => level == 1 ? d.Today : d.Total).ThenBy(d => d.Id).Skip((page - 1) * 10).Take(10))
        {
            list.Add(new JsonObject
            {
                ["id"] = d.Id,
                ["nickname"] = d.Nick,
                ["avatar"] = _base + "/img/head_" + d.Id + ".png",
                ["amount"] = level == 1 ? d.Today : d.Total,
                ["created_at"] = d.Joined,
            });
        }
        return new JsonObject
        {
            ["m1m2Count"] = u.Disciples.Count,
            ["allCount"] = u.Disciples.Sum(d => d.Total),
            ["yesterdayCount"] = u.Disciples.Sum(d => d.Yesterday),
            ["todayCount"] = u.Disciples.Sum(d => d.Today),
            ["content"] = "徒弟每产出钻石，师傅可得20%分红，徒孙10%。",
            ["lists"] = list,
        };
    }

    /// <summary>StartUI.ApprenticeInfoCallback: yesterday's dividend and the day's best earner.</summary>
    private JsonNode DisciplesPop()
    {
        User u = U();
        int yesterday = u.Disciples.Sum(d => d.Yesterday);
        User best = _store.Users.OrderByDescending(x => x.Disciples.Sum(d => d.Yesterday)).First();
        return new JsonObject
        {
            ["content"] = "邀请好友一起养鱼，好友产出钻石你也有分红！",
            ["yesterday"] = yesterday > 0 ? JsonValue.Create(yesterday) : JsonValue.Create("false"),
            ["upper"] = new JsonObject { ["username"] = best.Nick, ["diamond"] = best.Disciples.Sum(d => d.Yesterday) },
        };
    }
    #endregion
}
