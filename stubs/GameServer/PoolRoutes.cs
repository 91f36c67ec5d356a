// Stand-in for the game server, written for this project (not the real server's code): the main
// screen's routes. Fish in the pool (buy, free fish, merge, mystery upgrade, sell, swim), free
// coins, chests, random events, offline earnings and the wish reward.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer;

internal sealed partial class Api
{
    private const int PoolSize = 15;
    private const int TrackSize = 10;
    private const int ChestInterval = 30;
    private const int ChestsPerDay = 6;
    private const int EventsPerDay = 10;
    private const double MeetingChance = 0.3;

    private void MapPool()
    {
        _routes["api/fish/buy"] = Buy;
        _routes["api/fish/add"] = () => AddFish(U(), Int("fishId"));
        _routes["api/fish/combine"] = Combine;
        _routes["api/fish/meeting"] = Meeting;
        _routes["api/fish/newDouble"] = () => { User u = U(); return PayAgain(u, ref u.UnlockReward, "reward"); };
        _routes["api/fish/recycle"] = Recycle;
        _routes["api/fish/moving"] = Moving;
        _routes["api/coin/add"] = FreeCoins;
        _routes["api/coin/box"] = Chest;
        _routes["api/coin/boxDouble"] = () => { User u = U(); return PayAgain(u, ref u.ChestReward, "coin"); };
        _routes["api/coin/randEvent"] = RandomEvent;
        _routes["api/coin/offlineEarning"] = OfflineDouble;
        _routes["api/user/offlineDouble"] = OfflineDouble;
        _routes["api/wish/reward"] = Wish;
        _routes["api/wish/double"] = () => { User u = U(); return PayAgain(u, ref u.WishReward, "reward"); };
    }

    #region Fish
    private JsonNode AddFish(User u, int level)
    {
        Fail(level < 1 || level > Tables.TopLevel, 400, "参数错误 fishId");
        Fail(u.Pool.Count >= PoolSize, 403, "空余位置不够了，请合成小鱼或者回收");
        return new JsonObject { ["newFishId"] = _store.NewFish(u, level).Id };
    }

    /// <summary>Pays the level's price, which rises with each buy of that level.</summary>
    private JsonNode Buy()
    {
        User u = U();
        int level = Int("fish_id");
        Fail(level > Tables.CoinMaxBuyLevel(u.MaxLevel), 403, "该鱼尚未解锁");
        int times = u.BuyTimes.GetValueOrDefault(level);
        // The client checks coins itself and reports its total every 20 s, so a shortfall
        // here (earnings not yet reported) is not refused.
        double price = Tables.Price(level, times);
        JsonNode answer = AddFish(u, level);
        u.Coins = Math.Max(0, u.Coins - price);
        u.BuyTimes[level] = times + 1;
        u.Count("buy");
        answer["price"] = price;
        return answer;
    }

    /// <summary>
    /// Two fish of one level become one of the next (a new id). A level past the best so far
    /// pays its unlock diamonds (doubled by api/fish/newDouble) and, on a rank-up, the
    /// certificate's reward; otherwise the merge may meet the mystery fish.
    /// </summary>
    private JsonNode Combine()
    {
        User u = U();
        Fish from = u.FindFish(Str("fromId")), to = u.FindFish(Str("toId"));
        int level = Int("fishId");
        Fail(from == null || to == null || from == to, 404, "鱼不存在");
        Fail(from.Level != to.Level || level != from.Level + 1 || level > Tables.TopLevel, 403, "无法合成");
        Fail(from.Moving || to.Moving, 403, "游动中的鱼不能合成");
        u.Pool.Remove(from);
        u.Pool.Remove(to);
        Fish fish = _store.NewFish(u, level);
        u.Count("combine");
        var certificate = new JsonObject { ["reward"] = 0, ["diamond"] = 0, ["coin"] = 0, ["content"] = "" };
        bool meeting = false;
        if (level > u.MaxLevel)
        {
            int rankBefore = Tables.RankLevel(u.MaxLevel);
            u.MaxLevel = level;
            u.UnlockReward = Tables.UnlockGift(level);
            u.AddDiamonds(u.UnlockReward);
            JsonNode rank = Tables.Rank(level);
            if (rank != null && Tables.RankLevel(level) > rankBefore)
            {
                int diamond = (int)Tables.Num(rank, "Diamond");
                double coin = Tables.Num(rank, "Gold");
                u.AddDiamonds(diamond);
                u.Coins += coin;
                certificate["reward"] = 1;
                certificate["diamond"] = diamond;
                certificate["coin"] = coin;
                certificate["content"] = "恭喜你的鱼塘晋升为「" + Tables.Txt(rank, "Name") + "」，已超越" + (50 + u.Rnd.Next(50)) + "%的玩家！";
            }
        }
        else
        {
            meeting = _rnd.NextDouble() < MeetingChance;
            u.MeetingFish = meeting ? fish.Id : 0;
        }
        return new JsonObject { ["newFishId"] = fish.Id, ["meeting"] = meeting ? 1 : 0, ["certificate"] = certificate };
    }

    /// <summary>MisteryUI after a watched video: the met fish goes up one more level.</summary>
    private JsonNode Meeting()
    {
        User u = U();
        Fish fish = u.FindFish(Str("newFishId"));
        int level = Int("fishId");
        Fail(fish == null, 404, "鱼不存在");
        Fail(fish.Id != u.MeetingFish || level != fish.Level + 1 || level > Tables.TopLevel, 403, "奇遇已失效");
        fish.Level = level;
        u.MeetingFish = 0;
        return new JsonObject { ["newFishId"] = fish.Id, ["fish_id"] = level };
    }

    private JsonNode Recycle()
    {
        User u = U();
        Fish fish = u.FindFish(Str("id"));
        Fail(fish == null, 404, "鱼不存在");
        Fail(fish.Level != Int("fishId") || fish.Moving, 403, "无法回收");
        u.Pool.Remove(fish);
        double value = Tables.SellValue(fish.Level);
        u.Coins += value;
        u.Count("recycle");
        return new JsonObject { ["coin"] = value };
    }

    /// <summary>type 1 sends the fish onto the track (ten places), 0 calls it back.</summary>
    private JsonNode Moving()
    {
        User u = U();
        Fish fish = u.FindFish(Str("id"));
        bool start = Int("type") == 1;
        Fail(fish == null, 404, "鱼不存在");
        Fail(start && !fish.Moving && u.Pool.Count(f => f.Moving) >= TrackSize, 403, "河道已满");
        fish.Moving = start;
        if (start)
        {
            u.Count("moving");
        }
        return new JsonObject { ["is_moving"] = start ? 1 : 0 };
    }
    #endregion

    #region Coins, chests, events
    /// <summary>The free-coin offer pays the quick-buy price of the level sent.</summary>
    private JsonNode FreeCoins()
    {
        User u = U();
        int level = Int("fish_id");
        double coin = Tables.Price(level, u.BuyTimes.GetValueOrDefault(level));
        u.Coins += coin;
        return new JsonObject { ["coin"] = coin };
    }

    /// <summary>A chest of the "box" table pays its Diamond (as "coin", which MainUI reads).</summary>
    private JsonNode Chest()
    {
        User u = U();
        Fail(u.Chests >= ChestsPerDay, 403, "今日宝箱已领完");
        JsonNode row = Tables.Row("box", "Id", Int("id"));
        Fail(row == null && Tables.Rows("box").Count > 0, 404, "宝箱不存在");
        int diamond = (int)Tables.Num(row, "Diamond", 20);
        u.AddDiamonds(diamond);
        u.Chests++;
        u.ChestReward = diamond;
        u.Count("chest");
        return new JsonObject { ["coin"] = diamond };
    }

    /// <summary>An "Event" row speeds the fish up for its Duration; type 2 pays its Diamond, 1 is by video.</summary>
    private JsonNode RandomEvent()
    {
        User u = U();
        int type = Int("type");
        JsonNode row = Tables.Row("Event", "Id", Int("id"));
        Fail(row == null && Tables.Rows("Event").Count > 0, 404, "事件不存在");
        Fail(type != 1 && type != 2, 400, "参数错误 type");
        Fail(u.Events >= EventsPerDay, 403, "今日事件已用完");
        int cost = (int)Tables.Num(row, "Diamond", 50);
        Fail(type == 2 && u.Diamonds < cost, 403, "钻石不足");
        if (type == 2)
        {
            u.Diamonds -= cost;
        }
        SpeedUp(u, (long)Tables.Num(row, "Duration", 60));
        u.Events++;
        u.Count("event");
        return new JsonObject { ["speedTime"] = u.SpeedEnd };
    }

    private void SpeedUp(User u, long seconds)
    {
        u.SpeedEnd = Math.Max(u.SpeedEnd, Stamp) + seconds;
    }

    /// <summary>Pays the offline earnings of the last login once more.</summary>
    private JsonNode OfflineDouble()
    {
        User u = U();
        Fail(u.Offline <= 0, 403, "没有可翻倍的离线收益");
        double coin = u.Offline;
        u.Coins += coin;
        u.Offline = 0;
        return new JsonObject { ["coin"] = coin };
    }

    /// <summary>The wish pays diamonds once a day; after that "reward" is 0 and the honour page opens.</summary>
    private JsonNode Wish()
    {
        User u = U();
        int reward = 0;
        if (!u.WishTaken)
        {
            u.WishTaken = true;
            reward = u.WishReward = 100;
            u.AddDiamonds(reward);
        }
        return new JsonObject { ["reward"] = reward };
    }

    /// <summary>A doubling: the pending diamond reward is paid once more, then cleared.</summary>
    private static JsonNode PayAgain(User u, ref int pending, string key)
    {
        Fail(pending <= 0, 403, "奖励已领取");
        u.AddDiamonds(pending);
        var answer = new JsonObject { [key] = pending };
        pending = 0;
        return answer;
    }
    #endregion
}
