/*
 * Holds the signed-in player's state in a process-wide singleton: currencies, owned fish, purchase
 * history, task counters, daily limits, invite and honor data. LoginSuccess fills it from the
 * server's login JSON, while AddCoins and AddDiamonds change balances and raise refresh delegates
 * so listeners can update. Unlocking a higher fish level opens a reward form whose callback either
 * asks the server for a doubled reward or goes straight to a certificate popup built from JSON
 * saved at unlock time. ExitLogin drops the instance, so the next access creates a fresh one with
 * default values.
 */
using System.Collections.Generic;
using LitJson;
using Scripts.UI;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class UserInfoModel
{
    public static bool IsInCheck = true;

    private static UserInfoModel instance;
    public static UserInfoModel Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UserInfoModel();
            }
            return instance;
        }
        // The setter lets callers replace the shared instance outright.
        set => instance = value;
    }

    public int MaxFishLevel => maxFishLevel;
    public string HeadUrl => headUrl;
    public double CurCoins => curCoins;
    private int curDiamonds;
    public int CurDiamonds { get { return curDiamonds; } set { curDiamonds = value; } }
    /// <summary>
    /// Computed from curDiamonds on every read, so it always follows the diamond balance.
    /// </summary>
    public float CurMoney { get { return MathUtils.ConvertPointNum(curDiamonds, 2); } }

    public Dictionary<int, int> HistoryBuyCount => historyBuyCount;

    public List<FishStatModel> LstCurFish => _lstFishStats;

    public string UserId = "";
    /// <summary>
    /// Starting value, kept only until LoginSuccess overwrites it from the login data.
    /// </summary>
    private double curCoins = 100000;
    public string KFQQ = "123456789";
    public string UserNick = "player";
    public string UserSign = string.Empty;
    public string AliAccount = string.Empty;
    public string AliNickName;

    public int LotteryTimes = 3;
    public string Phone = "";
    public string QQID = "";
    public string WXID = "12333";
    public string YestdMaxUserName;
    public int YestMaxCount;
    public int YestDefeatPer;
    public int YestReward;
    public string HonorUrl;
    public bool IsShowHonor;
    public string InviteUrl = string.Empty;
    public int UserLevel = 1;
    private int maxFishLevel = 1;
    private string headUrl = string.Empty;
    private Dictionary<int, int> historyBuyCount = new Dictionary<int, int>();
    private List<FishStatModel> _lstFishStats = new List<FishStatModel>();
    public Dictionary<TaskType, int> DictCurTaskProgress = new Dictionary<TaskType, int>();
    public float App1Per;
    public float App2Per;
    public string ContentApp1;
    public string ShareTips;
    public List<string> LstShareImage=new List<string>();
    public int TodayDiamonds;
    public int TotalCashDivide;
    public int LoginSequenceDays=0;

    /// <summary>
    /// These defaults stay in effect only when the login data has no box or event object.
    /// </summary>
    public int MaxDayChestCount = 6;
    public int ChestInterval = 20;
    public int MaxDayEventCount = 10;
    public int EventInterval = 20;

    public double OfflineEarning;
    public long SpeedUpTime;

    public Sprite UserHeadSpr;

    public int TodayChestGetCount;
    public int TodayEventGetCount;

    public UserIntervalRewardDel RefreshUserIntervalReward;
    public UserCoinDel RefreshUserCoins;
    public UserDiamondDel RefreshUserDiamonds;
    public UserAccountDel RefreshAccount;

    public void LoginSuccess()
    {
    }

    /// <summary>
    /// Fills fields from the login response in order; jd is passed by ref but never reassigned
    /// here.
    /// </summary>
    public void LoginSuccess(ref JsonData jd)
    {

        LstShareImage.Clear();
        AliAccount = jd.TryGetString("ali_account");
        AliNickName = jd.TryGetString("ali_nickname");
        UserNick = jd.TryGetString("nickname");
        Phone = jd.TryGetString("phone");
        maxFishLevel = jd.TryGetInt("upperFishId");
        UserLevel = jd.TryGetInt("level");
        TodayChestGetCount = jd.TryGetIntInFalse("treasureNumber");
        TodayEventGetCount = jd.TryGetIntInFalse("boxNumber");
        TodayDiamonds = jd.TryGetIntInFalse("todayDiamond");
        LoginSequenceDays = jd.TryGetIntInFalse("loginDays");

        // The box and event blocks are optional: when absent, the limits keep their defaults.
        JsonData jdBox = jd["box"];
        if (jdBox != null)
        {
            ChestInterval = jdBox.TryGetIntInFalse("each");
            MaxDayChestCount = jdBox.TryGetIntInFalse("todayUpper");
        }

        JsonData jdEvent = jd["event"];
        if (jdEvent != null)
        {
            MaxDayEventCount = jdEvent.TryGetIntInFalse("todayUpper");
        }

        JsonData jdDv = jd["divide"];
        if (jdDv!=null)
        {
            // The fraction is scaled by 100 and truncated, e.g. 0.125 becomes 12.5 and then 12.
            App1Per = (int) (jdDv.TryGetFloat("apprentice")*100);
            App2Per = (int) (jdDv.TryGetFloat("disciple")*100);
        }

        UserSign = jd.TryGetString("signature");
        curDiamonds = jd.TryGetInt("diamond");
        curCoins = jd.TryGetDouble("jinbi");
        TotalCashDivide = jd.TryGetInt("diamond_division");
        WXID = jd.TryGetString("wx_openid");
        headUrl = jd.TryGetString("avatar");
        string spEndTime = jd.TryGetString("speedTime");
        // "false" in any letter case means no speed-up; any other text is parsed as a timestamp,
        // and long.Parse throws on non-numeric text.
        SpeedUpTime = spEndTime.ToLower() == "false" ? 0 : long.Parse(spEndTime);
        // A speed-up ending at or before the current timestamp counts as expired and is stored as
        // 0.
        if (SpeedUpTime <= DateUtils.GetCurTimeStamp())
        {
            SpeedUpTime = 0;
        }

        JsonData jdFish = jd["poolFishes"];
        Debug.LogError(jdFish.ToJson());
        jdFish.SetJsonType(JsonType.Array);
        foreach (JsonData item in jdFish)
        {
            // The constructor takes fish_id as Level, is_moving as IsRuning and id as FishId.
            LstCurFish.Add(new FishStatModel(item.TryGetInt("fish_id"),item.TryGetBool("is_moving"),item.TryGetInt("id")));
        }

        // Keeps only the first 15 entries, e.g. 18 fish leave 15 after RemoveRange(15, 3).
        if (LstCurFish.Count>15)
        {
            LstCurFish.RemoveRange(15,LstCurFish.Count-15);
        }
        
        JsonData jdHf = jd["fishes"];
        Debug.LogError(jdHf.ToJson());
        // Entries sharing a fish_id have their buy_times summed, and counts add onto any already
        // in the dictionary.
        foreach (JsonData item in jdHf)
        {
            if (historyBuyCount.ContainsKey(item.TryGetInt("fish_id")))
            {
                historyBuyCount[item.TryGetInt("fish_id")] += item.TryGetInt("buy_times");
            }
            else
            {
                historyBuyCount.Add(item.TryGetInt("fish_id"),item.TryGetInt("buy_times"));
            }
        }

        // Unlike box, event and divide, the invite and honor blocks are read without a null check.
        JsonData jdInvite = jd["invite"];
        InviteUrl = jdInvite.TryGetString("url");
        JsonData jdImgs = jdInvite["images"];
        for (int i = 0; i < jdImgs.Count; i++)
        {
            LstShareImage.Add(jdImgs[i].ToString());
        }

        JsonData jdHonor = jd["honor"];
        IsShowHonor = jdHonor.TryGetBool("isShow");
        HonorUrl = jdHonor.TryGetString("url");
        
        Debug.LogError(HonorUrl);
        // Set last, once every field has been filled from the response.
        ApplicationController.Instance.IsStartHeart = true;
    }

    /// <summary>
    /// Goes negative if the day's count ever exceeds the maximum.
    /// </summary>
    public int GetRestChestCount()
    {
        return MaxDayChestCount - TodayChestGetCount;
    }

    public int GetRestEventCount()
    {
        return MaxDayEventCount - TodayEventGetCount;
    }

    /// <summary>
    /// Below 1000 the balance is rounded before adding, e.g. 999.6 plus 10 gives 1000 + 10 = 1010;
    /// Math.Round rounds halves to even, so 2.5 becomes 2.
    /// </summary>
    public void AddCoins(double v)
    {
        if (curCoins < 1000)
        {
            curCoins = System.Math.Round(curCoins);
        }
        curCoins += v;
        RefreshUserCoins?.Invoke(MiscUtils.GetDataUnit(CurCoins));
    }

    public void AddDiamonds(int v)
    {
        curDiamonds += v;
        RefreshUserDiamonds?.Invoke(curDiamonds);
    }

    public void RefreshUserAccount()
    {
        RefreshAccount?.Invoke();
    }


    /// <summary>
    /// Reading an unknown level also inserts it with a count of 0.
    /// </summary>
    public int GetFishBuyCountSafe(int level)
    {
        if (historyBuyCount.ContainsKey(level))
        {
            return historyBuyCount[level];
        }
        else
        {
            historyBuyCount.Add(level, 0);
            return 0;
        }
    }


    public string GetUserStringCoin()
    {
        return MiscUtils.GetDataUnit(curCoins);
    }

    public delegate void UserCoinDel(string cc);

    public delegate void UserDiamondDel(int count);

    public delegate void UserAccountDel();

    public delegate void UserIntervalRewardDel();

    public Dictionary<TaskType, int> DictUserTaskRate= new Dictionary<TaskType, int>();

    public void TaskRateIncrease(TaskType t)
    {
        if (DictUserTaskRate.ContainsKey(t))
        {
            DictUserTaskRate[t]++;
        }
        else
        {
            DictUserTaskRate.Add(t,1);
        }
    }

    /// <summary>
    /// Like GetFishBuyCountSafe, a read of an unseen task type stores a 0 entry.
    /// </summary>
    public int GetTaskRate(TaskType t)
    {
        if (!DictUserTaskRate.ContainsKey(t))
        {
            DictUserTaskRate.Add(t,0);
        }

        return DictUserTaskRate[t];
    }
    
    /// <summary>
    /// Acts only on a level above the current maximum: the unlock reward is credited at once, then
    /// the reward form opens with FishDouble as its callback. The saved reward, fish id and JSON
    /// are overwritten if another unlock happens before that callback runs.
    /// </summary>
    public void UnlockNewFish(int unlockLevel,int newFishId,JsonData jd)
    {
        if (unlockLevel > maxFishLevel)
        {
            AudioManager.Instance.PlayOneShot("unlocknewfish", Vector2.zero,1);
            maxFishLevel = unlockLevel;
            int rw = GameManager.Instance.GetFishModelByIdWithoutCopy(unlockLevel).unlockReward;
            RewardGetUI ui = UIManager.Instance.OpenUiForm<RewardGetUI>();
            AddDiamonds(rw);
            ui.SetUIProperties(RewardUIType.NewFish, rw, curDiamonds,true,FishDouble);
            Debug.LogError("触发合成翻倍");
            _newReward = rw;
            _cerJd = jd;
            _newFishId = newFishId;
        }
    }
    private int _newFishId;
    private int _newReward;
    private JsonData _cerJd;

    /// <summary>
    /// Choosing double sends a server request whose reply handler later shows the certificate;
    /// declining shows it at once.
    /// </summary>
    private void FishDouble(bool isDouble)
    {
        if (isDouble)
        {
            var param = new Dictionary<string, string>();
            param.Add("uid", UserId);
            param.Add("newFishId", _newFishId.ToString());
            NetworkUtils.SendHttpPostRequest(GlobalConstants.mysqlServerIP + GlobalConstants.newFishDouble, NetworkUtils.GetParamSrc(param), FishDoubleCallback);
        }
        else
        {
            CertPop();
        }
    }

    /// <summary>
    /// A parse exception or a failed validation both count as failure; on success _newReward is
    /// credited a second time, doubling the total, and CertPop runs in either case.
    /// </summary>
    private void FishDoubleCallback(UnityWebRequest uwr)
    {
        bool suc = false;
        try
        {
            JsonData jsonData = LitJson.JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jsonData))
            {
                suc=true;
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (suc)
        {
            AddDiamonds(_newReward);
            TipManager.Instance.OpenTips("已获得翻倍奖励");
        }
        CertPop();
    }

    /// <summary>
    /// Consumes the saved JSON once: reward type 1 opens the certificate form and credits its coin
    /// and diamond amounts, and any other type only clears it.
    /// </summary>
    private void CertPop()
    {
        if (_cerJd==null)
        {
            return;
        }

        int popType = _cerJd.TryGetInt("reward");
        int diamond = _cerJd.TryGetInt("diamond");
        double coin = _cerJd.TryGetDouble("coin");
        string content=_cerJd.TryGetString("content");
        if (popType==1)
        {
            CertUI ui = UIManager.Instance.OpenUiForm<CertUI>();
            ui.SetData(content,coin,diamond);
            AddCoins(coin);
            AddDiamonds(diamond);
        }

        _cerJd = null;
    }

    public void ExitLogin()
    {
        // The next Instance access builds a new object with default values; delegates attached to
        // the old object are not carried over.
        instance = null;
    }
}

public class FishStatModel
{
    public int Level;
    public bool IsRuning;
    public int FishId;

    public FishStatModel(int level, bool isRuning, int fishId)
    {
        Level = level;
        IsRuning = isRuning;
        FishId = fishId;
    }
}
