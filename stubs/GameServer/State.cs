// Stand-in for the game server, written for this project (not the real server's code): the
// per-user state kept in memory, and the config tables (Assets/Resources/Config/*.json) it reads
// for prices and rewards.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed class Fish
{
    public int Id;
    public int Level;
    public bool Moving;
}

internal sealed class Mine
{
    public int Id, Left, PerDay, Time;
    public long Begin;
    public double Reward;
}

internal sealed class Withdrawal
{
    public int Amount;
    public string Account;
    public long Time;
}

internal sealed class Disciple
{
    public int Id, Today, Yesterday, Total;
    public string Nick;
    public long Joined;
}

internal sealed class User
{
    public int Uid;
    public bool Guest;
    public string Imei = "", Phone = "", QQ = "", WX = "", Nick = "", Avatar = "", Sign = "", AliAccount = "", AliName = "";
    public double Coins, Offline;
    public int Diamonds, TodayDiamonds, MaxLevel = 1;
    public readonly List<Fish> Pool = new();
    public readonly Dictionary<int, int> BuyTimes = new();

    public DateTime Day, LastSeen, LastLogin, LastSign;
    public long SpeedEnd;
    public int LoginDays, Chests, Events, SpinsLeft, SpinsUsed, SignDays, MeetingFish;
    /// <summary>Rewards that a doubling pays once more.</summary>
    public int ChestReward, WishReward, UnlockReward, SignReward;
    public bool WishTaken, SignDoubled, CashedToday;
    public readonly Dictionary<int, Mine> Mines = new();

    public readonly List<Withdrawal> Withdrawals = new();
    public readonly HashSet<int> NewcomerCashUsed = new();

    /// <summary>Actions done today and in all, by name ("buy", "combine", "ad", ...).</summary>
    public readonly Dictionary<string, int> Today = new(), Total = new();
    /// <summary>Task id to 1 (claimed) or 2 (claimed and doubled); daily tasks clear each day.</summary>
    public readonly Dictionary<int, int> DayClaims = new(), Claims = new();

    public readonly List<Disciple> Disciples = new();
    public Random Rnd;

    public void Count(string action)
    {
        Today[action] = Today.GetValueOrDefault(action) + 1;
        Total[action] = Total.GetValueOrDefault(action) + 1;
    }

    public void AddDiamonds(int n)
    {
        Diamonds += n;
        if (n > 0)
        {
            TodayDiamonds += n;
        }
    }

    public Fish FindFish(string id)
    {
        return Pool.FirstOrDefault(f => f.Id.ToString() == id);
    }
}

internal sealed class Store
{
    public readonly List<User> Users = new();
    /// <summary>SMS codes handed out, by phone number.</summary>
    public readonly Dictionary<string, string> Codes = new();
    private int _nextUid = 100001;
    private int _nextFish = 1;

    public User ByUid(string uid)
    {
        return Users.FirstOrDefault(u => u.Uid.ToString() == uid);
    }

    public User Find(Func<User, bool> match)
    {
        return Users.FirstOrDefault(match);
    }

    public User Add()
    {
        var user = new User { Uid = _nextUid++ };
        Users.Add(user);
        return user;
    }

    public Fish NewFish(User user, int level)
    {
        var fish = new Fish { Id = _nextFish++, Level = level };
        user.Pool.Add(fish);
        return fish;
    }
}

/// <summary>
/// Rows of the config tables, re-read when a file changes. Values may be numbers or numeric
/// strings; keys match without regard to case.
/// </summary>
internal sealed class Tables
{
    public readonly string Dir;
    private readonly Dictionary<string, (DateTime, List<JsonNode>)> _cache = new Dictionary<string, (DateTime, List<JsonNode>)>();

    public Tables(string dir)
    {
        Dir = dir;
    }

    public IEnumerable<string> Files => Dir == null || !Directory.Exists(Dir)
        ? Enumerable.Empty<string>()
        : Directory.GetFiles(Dir, "*.json").OrderBy(f => f, StringComparer.Ordinal);

    public List<JsonNode> Rows(string table)
    {
        string path = Files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), table, StringComparison.OrdinalIgnoreCase));
        if (path == null)
        {
            return new List<JsonNode>();
        }
        DateTime stamp = File.GetLastWriteTimeUtc(path);
        if (_cache.TryGetValue(path, out var cached) && cached.Item1 == stamp)
        {
            return cached.Item2;
        }
        var rows = new List<JsonNode>();
        try
        {
            JsonNode root = JsonNode.Parse(File.ReadAllText(path));
            rows = root is JsonArray array ? array.Where(r => r is JsonObject).ToList()
                : root is JsonObject obj ? obj.Select(p => p.Value).Where(r => r is JsonObject).ToList() : rows;
        }
        catch (Exception)
        {
        }
        _cache[path] = (stamp, rows);
        return rows;
    }

    public JsonNode Row(string table, string key, double value)
    {
        return Rows(table).FirstOrDefault(r => Num(r, key, double.NaN) == value);
    }

    /// <summary>A number column; def when the row (or table) or the column is missing.</summary>
    public static double Num(JsonNode row, string key, double def = 0)
    {
        string text = Txt(row, key, null);
        return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : def;
    }

    public static string Txt(JsonNode row, string key, string def = "")
    {
        if (row is JsonObject obj)
        {
            foreach (var pair in obj)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value is JsonValue value)
                {
                    return value.TryGetValue(out string s) ? s : value.ToJsonString();
                }
            }
        }
        return def;
    }

    #region Fish table (columns as GameManager.Init reads them)
    private JsonNode Fish(int level)
    {
        return Row("fish", "LV", level);
    }

    public int TopLevel => Rows("fish").Select(r => (int)Num(r, "LV")).DefaultIfEmpty(1).Max();

    /// <summary>Gold x GoldRise^times, rounded down, as GameManager.GetCurPrice.</summary>
    public double Price(int level, int times)
    {
        return Math.Floor(Num(Fish(level), "Gold", 100) * Math.Pow(Num(Fish(level), "GoldRise", 1), times));
    }

    public double SellValue(int level) => Num(Fish(level), "Value");

    public int UnlockGift(int level) => (int)Num(Fish(level), "Gift");

    /// <summary>Coins per second of a swimming fish: GoldCoin per lap of Interval ms.</summary>
    public double Income(int level) => Num(Fish(level), "GoldCoin") / Math.Max(0.1, Num(Fish(level), "Interval", 5000) / 1000);

    /// <summary>Highest level bought with coins, as GameManager.GetCoinMaxBuyLevel (at least 1).</summary>
    public int CoinMaxBuyLevel(int maxLevel)
    {
        int level = 1;
        foreach (var row in Rows("fish").TakeWhile(r => maxLevel >= Num(r, "OpenLv")))
        {
            level = (int)Num(row, "LV");
        }
        return level;
    }
    #endregion

    /// <summary>The Certificate row of a best fish level, as GameManager.GetCurUserLevelModel.</summary>
    public JsonNode Rank(int maxLevel)
    {
        var rows = Rows("Certificate");
        return rows.FirstOrDefault(r => maxLevel <= Num(r, "FishLv")) ?? rows.LastOrDefault();
    }

    public int RankLevel(int maxLevel) => (int)Num(Rank(maxLevel), "Lv", 1);
}
