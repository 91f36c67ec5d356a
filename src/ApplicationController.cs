/*
 * Boots the app and runs its session timers. Start initialises ads and passes Init to the splash
 * ad. Init records canvas sizes, shows the start screen and sets up the managers, with
 * ResLoadCompleted registered as the resource callback. After four such callbacks the CheckNet
 * coroutine waits for a connection, then starts GameManager and finishes the start screen. Update
 * saves an offline timestamp every 180 seconds and, while IsStartHeart is set, posts a heartbeat
 * and a coin report every 20 seconds. Regaining focus sends a login whose reply can grant offline
 * earnings, with an optional doubling that the server confirms.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.Networking;
using UIGF;
using Utils;
using UnityEngine.AddressableAssets;

public class ApplicationController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. TipManager and CheckNet reach the main canvas through it, so they need
    /// this object to have woken first.
    /// </summary>
    public static ApplicationController Instance;
    public Canvas MainCanvas;
    // Game World Size      
    [SerializeField] private RectTransform _mainCanvasTra;
    private CanvasScaler _canvasScaler;

    //与服务器对应
    public static Channel ChannelNum;
    public static float MainCanvasHeight;
    public static float MainCanvasWidth;

    public static float DesignHeight;
    public static float DesignWidth;
    public static float CanvasScaleX;
    public static float CanvasScaleY;
    public bool isDebugLog;

    //所有更新路径
    public List<AssetReference> LstAssetPathes;
    public AssetReference BundleRootJsonConfig;

    private const int OfflineSaveInterval = 180;
    private float _offlineT;
    /// <summary>
    /// Counts down once per ResLoadCompleted call; when it reaches zero the network check starts.
    /// </summary>
    private int _resCount = 4;    //4个资源加载完成

    /// <summary>
    /// Gates the heartbeat, the coin report and the focus-regain login; nothing in this file sets
    /// it.
    /// </summary>
    public bool IsStartHeart;

    private void Awake()
    {
        Instance = this;
        // coinDict is built by its field initializer before Awake runs, so these adds seed the uid
        // and a coin value of "0", which Update later overwrites.
        coinDict.Add("uid", UserInfoModel.Instance.UserId);
        coinDict.Add("coin", "0");
        Application.targetFrameRate = 60;
        _canvasScaler = MainCanvas.GetComponent<CanvasScaler>();
        // When false this turns off all Unity logging, errors included.
        Debug.unityLogger.logEnabled = isDebugLog;
    }

    private void Start()
    {
        //开屏广告
        ADManager.Instance.Init();
        ADManager.Instance.SetAdRect(0, 0, Screen.width, Screen.height);
        // Init runs as the splash callback, so canvas measurement and all loading wait until
        // ADManager invokes it.
        ADManager.Instance.LoadSplashAD(Init);
    }

    private void Init()
    {
        MainCanvasHeight = _mainCanvasTra.rect.height;
        MainCanvasWidth = _mainCanvasTra.rect.width;
        DesignWidth = _canvasScaler.referenceResolution.x;
        DesignHeight = _canvasScaler.referenceResolution.y;
        // CanvasScaleX holds the height ratio and CanvasScaleY the width ratio. For example, a
        // canvas 1500 units tall against a 1334 reference height gives a CanvasScaleX of about
        // 1.124.
        CanvasScaleX = MainCanvasHeight / DesignHeight;
        CanvasScaleY = MainCanvasWidth / DesignWidth;
        // The start screen must exist before loading begins, because ResLoadCompleted and CheckNet
        // call into startUI.
        ShowStartUI();
        StartUILoad();
    }

    StartUI startUI;
    //开始更新检查
    public void StartUILoad()
    {
        ADManager.Instance.RequestPermission();
        ThirdPartySdkManager.Instance.InitUmeng();

        Managers.AssetManager.Instance.Init();
        // Plain assignment replaces any handler set earlier.
        Managers.AssetManager.Instance.ResourcesInitCompleted = ResLoadCompleted;
        UIManager.Instance.Init();

        //首次启动
        if (!PlayerPrefs.HasKey("firststart"))
        {
            PlayerPrefs.SetInt("firststart", 0);
            FirstStartUP();
        }

        // Reading FirstLogin records today's date, so this read consumes the once-a-day flag and
        // any later reader on the same day sees false.
        DayFirstLogin();
    }

    /// <summary>
    /// 检查更新内容
    /// </summary>
    private void StartUICheckVersion()
    {
        startUI.CheckClientVersion();
    }

    //每天首次登录刷新收徒次数
    private void DayFirstLogin()
    {
        if (PlayerDataManager.FirstLogin)
        {
            PlayerDataManager.IsShowApprentice = false;
        }
    }

    //第一次登录
    private void FirstStartUP()
    {
        AudioInit();
    }

    //音效初始化
    private void AudioInit()
    {
        var audio = AudioManager.Instance;
        audio.IsMusicOn = true;
        audio.IsSoundOn = true;
    }

    //展示开场ui
    private void ShowStartUI()
    {
        var resStartUI = Resources.Load<StartUI>("StartUI");
        startUI = Instantiate(resStartUI, MainCanvas.transform);
    }

    private void ResLoadCompleted()
    {
        // Each of the 4 resources adds a quarter of the bar.
        _resCount--;
        // Each call adds 25, so four calls take the bar from 0 to 100.
        startUI.AddLoadingProgress(100f / 4);
        
        // The check uses <= 0, so a fifth call would add another 25 and start a second CheckNet.
        if (_resCount <= 0)
        {
            StartCoroutine(CheckNet());
        }
    }

    IEnumerator CheckNet()
    {
        GameObject LoadingObj = null;
        // The spinner is created only when the device is offline at this moment; when it is
        // online, no overlay appears.
        if (!NetworkUtils.IsNetworkConnecting())
        {
            TipManager.Instance.OpenTips("应用需要联网，请检查您的网络环境");
            GameObject loadingPre = Resources.Load<GameObject>("loading");
            LoadingObj = GameObject.Instantiate(loadingPre, Instance.MainCanvas.transform);
            // Child 0 turns a further -720 degrees each second and loops forever. SetAsLastSibling
            // draws the overlay above the other canvas children.
            LoadingObj.transform.GetChild(0).DORotate(new Vector3(0, 0, -720), 1, RotateMode.LocalAxisAdd).SetLoops(-1);
            LoadingObj.transform.SetAsLastSibling();
            LoadingObj.SetActive(true);
        }

        // Polls once per frame until a connection appears; game startup waits here for as long as
        // the device stays offline.
        while (!NetworkUtils.IsNetworkConnecting())
        {
            yield return null;
        }
        if (LoadingObj != null)
            Destroy(LoadingObj);
        GameManager.Instance.Init();
        startUI.LoadComplete();
    }

    public void OpenMainGameUI()
    {
        UIManager.Instance.OpenUiForm<MainUI>();
    }

    public void ShowOfflineReward()
    {
    }

    private float _heartT;//心跳计时器
    private float _heartInterval = 20;//心跳间隔

    private float _coinT;
    private float _coinInterval = 20;//金币上报间隔
    Dictionary<string, string> coinDict = new Dictionary<string, string>();
    public void Update()
    {
        _offlineT += Time.deltaTime;
        // The timer resets to 0 rather than subtracting 180, so any overshoot from a long frame is
        // dropped.
        if (_offlineT >= OfflineSaveInterval)
        {
            //每180秒保存一次离线时间
            _offlineT = 0;
            PlayerDataManager.LastOnlineTimeStamp = DateUtils.GetCurTimeStamp().ToString();
        }

        _heartT += Time.deltaTime;
        if (_heartT >= _heartInterval)
        {
            // The heartbeat timer resets even while IsStartHeart is false, so the first heartbeat
            // after it is set can take up to 20 seconds.
            _heartT = 0;
            if (IsStartHeart)
            {
                // Refreshing uid here also updates the dictionary that the coin report sends. With
                // both intervals at 20 seconds, this branch runs first in the same frame.
                coinDict["uid"] = UserInfoModel.Instance.UserId;
                NetworkUtils.SendHttpPostRequest(NetworkUtils.Heart, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId));
            }
        }

        _coinT += Time.deltaTime;
        if (_coinT >= _coinInterval)
        {
            _coinT = 0;
            if (IsStartHeart)
            {
                coinDict["coin"] = UserInfoModel.Instance.CurCoins + "";
                MiscUtils.LogDictionary(coinDict);
                NetworkUtils.SendHttpPostRequest(NetworkUtils.UpdateCoin, NetworkUtils.GetParamSrc(coinDict));
            }
        }
    }
    /// <summary>
    /// 请求app版本号
    /// </summary>
    public static void RequestAppVersion()
    {
        NetworkUtils.SendHttpPostRequest(NetworkUtils.GetAppNotice, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RequestVersionCallback);
    }

    public static void RequestVersionCallback(UnityWebRequest uwr)
    {
        var jsonStr = uwr.downloadHandler.text;
        Debug.Log(jsonStr);
        try
        {
            var data = JsonMapper.ToObject(jsonStr);
            // ValidateResponse takes the JSON by ref, so data may be replaced before "data" is
            // read. Any parse or lookup exception is caught and logged below.
            if (NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
                var version = data.TryGetString("version");
                var content = data.TryGetString("content");
                UIManager.Instance.OpenUiForm<AnnounceUI>().SetText(content);
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }
    public void OnApplicationFocus(bool focus)
    {
        // Only a gain of focus counts, and only after heartbeats have started and a user id
        // exists.
        if (focus && IsStartHeart && !string.IsNullOrEmpty(UserInfoModel.Instance.UserId))
        {
            if (!HonorUI.IsInHonor)
            {
                var dic = new Dictionary<string, string>();
                dic.Add("uid", UserInfoModel.Instance.UserId);
                NetworkUtils.SendHttpPostRequest(NetworkUtils.Login, NetworkUtils.GetParamSrc(dic), LoginCallback);
            }
            // IsInHonor suppresses just one focus-return login and is cleared whether or not it
            // was set.
            HonorUI.IsInHonor = false;
        }
    }
    /// <summary>
    /// 网络访问返回
    /// </summary>
    /// <param name="uwr"></param>
    void LoginCallback(UnityWebRequest uwr)
    {
        var jsonData = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref jsonData))
        {
            jsonData = jsonData["data"];

            var offlineEarning = jsonData.TryGetDouble("offlineEarning");
            // Zero or negative earnings show nothing and change no coins.
            if (offlineEarning > 0)
            {
                var userInfo = UserInfoModel.Instance;
                UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.OffLine_Coin, offlineEarning, UserInfoModel.Instance.UserLevel, true, OfflineDouble);
                // Coins are credited before the player chooses, and the amount is kept in
                // OfflineEarning so that doubling can add it once more. For example, 500 earned
                // gives 500 now and another 500 after a confirmed double.
                userInfo.AddCoins(offlineEarning);
                userInfo.OfflineEarning = offlineEarning;
            }
        }
    }

    void OfflineDouble(bool isDouble)
    {
        if (isDouble)
        {
            NetworkUtils.SendHttpPostRequest(NetworkUtils.GetOfflineDouble, NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), OfflineDoubleCall);
        }
        else
        {
            // Declining clears the stored amount so it cannot be added again later.
            UserInfoModel.Instance.OfflineEarning = 0;
        }
    }

    void OfflineDoubleCall(UnityWebRequest uwr)
    {
        var jsonStr = uwr.downloadHandler.text;
        Debug.Log(jsonStr);
        var data = JsonMapper.ToObject(jsonStr);
        // The second credit happens only after the server response validates.
        if (NetworkUtils.ValidateResponse(ref data))
        {
            TipManager.Instance.OpenTips("已获得翻倍奖励");
            UserInfoModel.Instance.AddCoins(UserInfoModel.Instance.OfflineEarning);
            UserInfoModel.Instance.OfflineEarning = 0;
        }
    }
}
