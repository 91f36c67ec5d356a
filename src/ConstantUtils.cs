/*
 * Shared constants for the game: version, folder and file paths built from Unity's data and
 * persistent-data folders, SDK and ad identifiers, tip texts, and the names used to look up config
 * tables, audio clips and fish sprites. The static path fields are computed during type
 * initialization, so Application.dataPath and persistentDataPath are read at that moment.
 * AssetBundleStorePath also calls ChannelUtils.GetPlatform at that time. Most members are const or
 * readonly; MAXFISHLEVEL, APKFolderPath, LogErrorPath and PrintScreenPath are plain statics that
 * other code can reassign.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class ConstantUtils
{
    public const string Version = "1.0.2";
    /// <summary>
    /// Ends with a slash so a file name can be appended by plain concatenation, as UpdateUI does
    /// for the downloaded package.
    /// </summary>
    static public string APKFolderPath = Application.persistentDataPath + "/apk/";
    //! 友盟
    public const string UMENGKEY = "YOUR_UMENG_APP_KEY";
    public const string UMENGSecret = "YOUR_UMENG_SECRET";

    public const string DoubleRewardTip = "已获得翻倍奖励";
    public const string FreeCoinTip = "已获得免费金币";

    //! 配置缓存文件夹，用于下载buildbundle
    static public readonly string TemporaryCacheTexturePath = Path.Combine(Application.persistentDataPath, "CachedTexture");

    //! 资源配置表路径及文件
    static public readonly string BundleInfoConfigPathName = Path.Combine(Application.dataPath, "BundleResources\\BundleConfig\\Bundle.json");
    static public readonly string ChannelConfigPathName = Path.Combine(Application.dataPath, "Resources\\Channel.json");
    /// <summary>
    /// uiPath, configPath, commonPath and audioPath below are combined onto this root. Static
    /// initializers run in text order, so this field must stay above them or they would combine
    /// onto null.
    /// </summary>
    static public readonly string BundleRootName = Path.Combine(Application.dataPath, "BundleResources");
    static public readonly string uiPath = Path.Combine(BundleRootName, "UI");
    static public readonly string configPath = Path.Combine(BundleRootName, "Config");
    static public readonly string commonPath = Path.Combine(BundleRootName, "CommonRes");
    static public readonly string audioPath = Path.Combine(BundleRootName, "Audio");

    //! AB包集合的文件夹名称(依据不同的平台而定)，用于确定压缩包名称
    static public readonly string AssetBundleStorePath = "jar:file://" + System.IO.Path.Combine(Application.dataPath, "AssetBundle", ChannelUtils.GetPlatform().ToString());

    /// <summary>
    /// These table names equal the subfolder names under BundleResources given above.
    /// </summary>
    public const string CommonJsonName = "CommonRes";
    public const string UIJsonName = "UI";
    public const string ConfigJsonName = "Config";
    public const string AudioJsonName = "Audio";

    public const string FishAtlasName = "fish";
    /// <summary>
    /// {0} takes a fish number, so FishSNFormat_Normal with 3 gives yu3_a; the _b and _c forms give
    /// the lock and run sprites from the same atlas.
    /// </summary>
    public const string FishSNFormat_Normal = "yu{0}_a";
    public const string FishSNFormat_Lock = "yu{0}_b";
    public const string FishSNFormat_Run = "yu{0}_c";

    public const int MAX_ARROW_COUNT = 10;
    public const int CHEST_INTERVAL = 300;

    public const string APPName = "巨鲸传说";
    public const string IOSAppID = "YOUR_IOS_APP_ID";

    public const string AD_IOS_FULLSCREEN = "YOUR_AD_IOS_FULLSCREEN_ID";

    public const string AD_APPID = "YOUR_AD_APP_ID";
    public const string AD_REWARD_IntID = "YOUR_AD_REWARD_INTERSTITIAL_ID"; // 转盘 
    public const string AD_INFO_IntID = "YOUR_AD_INFO_INTERSTITIAL_ID";  // 信息 
    public const string AD_EVENT_VDID = "YOUR_AD_EVENT_VIDEO_ID";
    public const string AD_QY_VDID = "YOUR_AD_RAIN_VIDEO_ID"; // 求雨
    public const string AD_DOUBLE_VDID = "YOUR_AD_DOUBLE_VIDEO_ID"; // 这个是双倍签到
    public const string AD_SPLASH_ID = "YOUR_AD_SPLASH_ID";  // 开屏广告

    /// <summary>
    /// Unlike the const values, this is a mutable static and can be changed at run time.
    /// </summary>
    public static int MAXFISHLEVEL = 70;

    /// <summary>
    /// The trailing slash lets a file name be appended directly.
    /// </summary>
    public static string LogErrorPath = Application.persistentDataPath + "/LogError/";

    /// <summary>
    /// A full file path, not a folder, so each capture goes to the same single image file.
    /// </summary>
    public static string PrintScreenPath = Application.persistentDataPath + "/PrintScreen/share.jpg";


    /// <summary>
    /// Mirrors an object along X and keeps Y and Z. Readonly only stops the field being reassigned;
    /// copies of the struct can still be changed.
    /// </summary>
    public readonly static Vector3 LeftScale = new Vector3(-1, 1, 1);

    /// <summary>
    /// These are config table names for the asset loader. TaskUI loads the task and signin tables
    /// with literal strings equal to TaskConfigName and SignConfigName.
    /// </summary>
    public const string ItemConfigName = "item";
    public const string DataUnitConfigName = "conversion";
    public const string FishConfigName = "fish";
    public const string SignConfigName = "signin";
    public const string TaskConfigName = "task";
    public const string MiningConfigName = "mining";
    public const string EventConfigName = "Event";
    public const string CertificateConfigName = "Certificate";
    public const string CashConfigName = "Cash";
    public const string LotteryConfigName = "Luckywheel";
    public const string ChestConfigName = "box";

    public const string BackgroundMusicName = "background";
    public const string BtnSoundName = "btn";
    public const string CoinSoundName = "coin";
    public const string MergeSoundName = "merge";
    public const string RecoverySoundName = "recovery";
    public const string SwimmingSoundName = "swimming";
    public const string UnlockSoundName = "unlocknewfish";

    public const string NullUserSign = "场主很懒，什么都没有留下";
}
