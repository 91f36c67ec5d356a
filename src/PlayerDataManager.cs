/*
 * Persists per-player settings and flags in PlayerPrefs through static properties, next to a plain
 * data class for level entries. Each property reads or writes its own key; strings default to
 * empty and booleans are stored as 1 or 0. FirstLogin differs from the rest: reading it records
 * today's date, so it returns true only on the first read of each calendar day.
 */
using System;
using UnityEngine;
using Utils;

/// <summary>
/// Holds one level's values as public fields with no behaviour of its own.
/// </summary>
public class UserLevelModel
{
    public int Level;
    public int FishLv;
    public int Diamond;
    public double Coin;
    public string PoolName;
}

public class PlayerDataManager : MonoBehaviour
{
    private const string UnOpenChestKey = "unopenchest";
    private const string UnClearEventKey = "unclearevent";
    private const string LastOnlineTimeKey = "LastOnline";
    private const string LoginDateKey = "logindatekey";
    private const string TeachingKey = "teachingKey";

    /// <summary>
    /// Compares the stored text with today's date text and overwrites it when they differ, so this
    /// getter has a side effect. The first read on a given day returns true and every later read
    /// that day returns false, whoever the caller is. A missing key reads as empty and never
    /// matches a date, so the very first read is true.
    /// </summary>
    public static bool FirstLogin
    {
        get
        {
            var loginDate = PlayerPrefs.GetString(LoginDateKey);
            if (!loginDate.Equals(DateTime.Now.Date.ToString()))
            {
                PlayerPrefs.SetString(LoginDateKey, DateTime.Now.Date.ToString());
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// 当日未开启宝箱
    /// </summary>
    public static int UnopenChestCount
    {
        // A missing key reads as 0; no field caches the count, so each read goes to PlayerPrefs.
        get { return PlayerPrefs.GetInt(UnOpenChestKey, 0); }
        set { PlayerPrefs.SetInt(UnOpenChestKey, value); }
    }

    /// <summary>
    /// 0点未领取抽奖机会
    /// </summary>
    public static int UnClearEventCount
    {
        get { return PlayerPrefs.GetInt(UnClearEventKey, 0); }
        set { PlayerPrefs.SetInt(UnClearEventKey, value); }
    }


    /// <summary>
    /// 上次登录时间
    /// </summary>
    public static string LastOnlineTimeStamp
    {
        // With no saved value the getter returns the current timestamp, so time elapsed since it
        // measured right away comes out near zero.
        get { return PlayerPrefs.GetString(LastOnlineTimeKey, DateUtils.GetCurTimeStamp().ToString()); }
        set { PlayerPrefs.SetString(LastOnlineTimeKey, value); }
    }

    private const string PhoneKey = "phone";

    public static string Phone
    {
        get { return PlayerPrefs.GetString(PhoneKey, string.Empty); }
        set { PlayerPrefs.SetString(PhoneKey, value); }
    }

    private const string QQKey = "qqid";
    public static string QQ
    {
        get { return PlayerPrefs.GetString(QQKey, string.Empty); }
        set { PlayerPrefs.SetString(QQKey, value); }
    }

    private const string WXKey = "wxid";
    public static string WX
    {
        get { return PlayerPrefs.GetString(WXKey, string.Empty); }
        set { PlayerPrefs.SetString(WXKey, value); }
    }

    private const string NickKey = "nick";
    public static string Nick
    {
        get { return PlayerPrefs.GetString(NickKey, string.Empty); }
        set { PlayerPrefs.SetString(NickKey, value); }
    }

    private const string AvatarKey = "avtar";
    public static string Avatar
    {
        get { return PlayerPrefs.GetString(AvatarKey, string.Empty); }
        set { PlayerPrefs.SetString(AvatarKey, value); }
    }

    private const string LoginSuccessKey = "loginSuccess";
    public static bool StayLogin
    {
        // Only a stored 1 reads as true; any other integer, or a missing key, reads as false.
        get { return PlayerPrefs.GetInt(LoginSuccessKey, 0) == 1; }
        set { PlayerPrefs.SetInt(LoginSuccessKey, value ? 1 : 0); }
    }

    private const string UserIdKey = "uidKey";
    public static string UserId
    {
        get { return PlayerPrefs.GetString(UserIdKey, string.Empty); }
        set { PlayerPrefs.SetString(UserIdKey, value); }
    }

    private const string TipAnnounceVersionKey = "tipavsion";
    public static string TipAnnounceVersion
    {
        get { return PlayerPrefs.GetString(TipAnnounceVersionKey, string.Empty); }
        set { PlayerPrefs.SetString(TipAnnounceVersionKey, value); }
    }

    private const string ShowApprenticeTodayKey = "isshowapptoday";
    public static bool IsShowApprentice
    {
        get { return PlayerPrefs.GetInt(ShowApprenticeTodayKey, 0) == 1; }
        set { PlayerPrefs.SetInt(ShowApprenticeTodayKey, value ? 1 : 0);; }
    }

    private const string CurVersionKey = "curVersion";

    private const string PhoneCodeKey = "phoneCode";
    public static string PhoneCodeTime
    {
        // A missing key reads as the string "0", not as empty.
        get { return PlayerPrefs.GetString(PhoneCodeKey, "0"); }
        set { PlayerPrefs.SetString(PhoneCodeKey, value); }
    }
    public static bool IsShowTeaching
    {
        get
        {
            return PlayerPrefs.GetInt(TeachingKey, 0) == 1;
        }
        set { PlayerPrefs.SetInt(TeachingKey, value ? 1 : 0); }
    }

    private const string FishPosKey = "fishpos";
    public static string FishPos
    {
        // No default is passed, so a missing key reads as an empty string.
        get { return PlayerPrefs.GetString(FishPosKey); }
        set { PlayerPrefs.SetString(FishPosKey,value); }
    }
}
