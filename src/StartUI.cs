/*
 * Drives the start screen from the end of loading through login to the main screen. Outside code
 * moves the slider with AddLoadingProgress and then calls LoadComplete. That starts a chain of
 * HTTP callbacks: a version check, then a list of config file URLs, then one download per file,
 * and, when the static ConfigCount reaches zero, StartLogin. StartLogin either logs in silently
 * with a saved uid or shows the login panel, whose guest, QQ, WeChat and phone paths send their
 * replies to LoginCallback. After that, the user info reply opens MainUI, and one more reply
 * destroys this object.
 */
using DG.Tweening;
using LitJson;
using Managers;
using galbetia.network;
using UIGF;
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Setting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Path=System.IO.Path;

public class StartUI : MonoBehaviour
{
    /// <summary>
    /// Counts config files still outstanding. UpdateConfig sets it and counts it down per URL,
    /// DownloadConfig counts it down per download, and login starts when it reaches zero. Being
    /// static, it is shared by every StartUI.
    /// </summary>
    public static int ConfigCount = 0;
    /// <summary>
    /// Static, so the login analytics event in StartLogin fires only the first time StartLogin runs
    /// while this flag stays cleared, even if the start screen is made again.
    /// </summary>
    public static bool FirstLogin = true;
    
    [SerializeField] private Slider _sldLoading;
    [SerializeField] private GameObject _btnLoginGuest;
    [SerializeField] private GameObject _btnLoginPhone;
    [SerializeField] private GameObject _btnPrivacy;
    [SerializeField] private GameObject _btnContract;
    [SerializeField] private Toggle _tgReadContract;

    [SerializeField] private GameObject _btnQQLogin;
    [SerializeField] private GameObject _btnWXLogin;

    [SerializeField] private GameObject _objLogin;
    [SerializeField] private GameObject _objLogo1;
    [SerializeField] private GameObject _objLogo2;

    private void Awake()
    {
        BindListener();
        // Progress runs from 0 to 100; LoadComplete sets it to 100 whatever has been added by
        // then.
        _sldLoading.maxValue = 100f;
        _sldLoading.value = 0f;
        _sldLoading.gameObject.SetActive(true);
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnLoginGuest).onClick = GuestLoginClick;
        UGUIEventListener.Get(_btnLoginPhone).onClick = PhoneLoginClick;
        UGUIEventListener.Get(_btnPrivacy).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnContract).onClick = ContractClick;
        UGUIEventListener.Get(_btnQQLogin).onClick = QQClick;
        UGUIEventListener.Get(_btnWXLogin).onClick = WXClick;
        _tgReadContract.onValueChanged.AddListener(ReadToggle);
    }

    private bool CheckOnReadContract()
    {
        // Every login path checks this first. The privacy and contract buttons do not, so those
        // texts can be opened before agreeing.
        if (!_tgReadContract.isOn)
        {
            TipManager.Instance.OpenTips("请阅读并同意用户协议和隐私政策");
            return false;
        }

        return true;
    }

    public void AddLoadingProgress(float v)
    {
        // Values add up, and the Slider clamps to its maximum of 100, so over-reporting cannot
        // push it past full.
        _sldLoading.value += v;
    }

    /// <summary>
    /// Sends the platform string and this build's version. The reply, handled in
    /// VersionCheckResult, decides whether an update form comes before the config step.
    /// </summary>
    public void CheckClientVersion()
    {
        var dic = new Dictionary<string, string>();
        dic.Add("device", ChannelUtils.GetPlatformString());
        dic.Add("version", "1.0.2");
        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/version", Utils.NetworkUtils.GetParamSrc(dic), VersionCheckResult, true);
    }

    private void VersionCheckResult(UnityWebRequest uwr)
    {
        // Set only when the reply validates. If parsing throws or validation fails, it stays
        // false, and neither config nor login is requested from here.
        bool getVersionSuccess = false;
        try
        {
            JsonData data = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
                int update = data.TryGetInt("update", 0);
                string url = data.TryGetString("url", "");
                string content = data.TryGetString("content", "");
                // A missing isCheck counts as 1. Value 1 shows the first logo and sets IsInCheck,
                // which StartLogin uses to hide the QQ and WeChat buttons; 0 shows the second
                // logo; any other value hides both logos.
                int isCheck = data.TryGetInt("isCheck", 1);
                _objLogo1.SetActive(isCheck==1);
                _objLogo2.SetActive(isCheck==0);
                
                UserInfoModel.IsInCheck=isCheck == 1;
                bool force = data.TryGetBool("force");
                string version = data.TryGetString("version");
                getVersionSuccess = true;
                // With update 2 the chain pauses: UpdateCallback is handed to UpdateUI, and the
                // return skips the direct call below, so config loading resumes only if that form
                // calls back.
                if (update == 2)
                {
                    UIGF.UIManager.Instance.OpenUiForm<UpdateUI>()
                        .SetProperties(force, url, content, UpdateCallback);
                    return;
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (getVersionSuccess)
            UpdateCallback();
    }
    
    private void UpdateCallback()
    {
        RequestConfigUrl();
    }

    private void RequestConfigUrl()
    {
        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/resource", Utils.NetworkUtils.GetParamSrc(),
            RequestConfigCall, true);
    }

    private void RequestConfigCall(UnityWebRequest uwr)
    {
        // Stays empty on a failed or unparsable reply, and UpdateConfig then goes straight to
        // login with no downloads.
        var urls = new List<string>();
        try
        {
            JsonData data = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
                for (int i = 0; i < data.Count; i++)
                {
                    // Each element of the data array is taken as one config file URL.
                    urls.Add(data[i].ToString());
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        UpdateConfig(urls);
    }

    /// <summary>
    /// Only URLs whose last dot comes after a slash past index 0 are downloaded; ConfigCount counts
    /// every URL, and a skipped one is counted off at once.
    /// </summary>
    void UpdateConfig(List<string> urls)
    {
        if (urls.Count == 0)
        {
            StartCoroutine(StartLogin());
            return;
        }

        // Set to the full count before any download begins, so a decrement from a skipped URL or a
        // finished download reaches zero only after every URL is accounted for.
        ConfigCount = urls.Count;
        foreach (var url in urls)
        {
            var lastIndexOf_slash = url.LastIndexOf('/');
            var lastIndexOf_point = url.LastIndexOf('.');
            if (lastIndexOf_point > lastIndexOf_slash && lastIndexOf_slash > 0)
            {
                // The name is the text between the last slash and the last dot. For a/b/item.json,
                // the slash is at 3 and the dot at 8, giving Substring(4, 4), which is item.
                string name = url.Substring(lastIndexOf_slash + 1, lastIndexOf_point - lastIndexOf_slash - 1);
                StartCoroutine(Utils.NetworkUtils.DownloadText(url,
                    DownloadConfig, name));
            }
            else if (--ConfigCount == 0)
                StartCoroutine(StartLogin());
        }
    }

    /// <summary>
    /// An empty or failed download keeps the table in place but is counted off too, so login starts
    /// once every file is done with.
    /// </summary>
    public void DownloadConfig(string content, string name)
    {
        // The name worked out in UpdateConfig is passed along with the content to
        // AssetManager.UpdateConfig.
        if (!string.IsNullOrEmpty(content))
        {
            AssetManager.Instance.UpdateConfig(name, content);
        }
        --ConfigCount;
        if (ConfigCount == 0)
            StartCoroutine(StartLogin());
    }

    public void LoadComplete()
    {
        // Forces the bar full before the network steps begin; the bar is hidden later, when the
        // login panel shows.
        _sldLoading.value = 100;
        CheckClientVersion();
    }

    private IEnumerator StartLogin()
    {
        if (FirstLogin)
        {
            FirstLogin = false;
            ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Login);
        }
        // Waits briefly before deciding how to log in.
        yield return WaitforUtils.WaitForSeconds(0.1f);
        // LoginCallback saves StayLogin and UserId. With both set, only the uid is posted and the
        // panel stays hidden; a failed reply in LoginCallback then shows it.
        if (PlayerDataManager.StayLogin && !string.IsNullOrEmpty(PlayerDataManager.UserId))
        {
            var dic = new Dictionary<string, string>();
            dic.Add("uid", PlayerDataManager.UserId);
            Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/login", Utils.NetworkUtils.GetParamSrc(dic),
                LoginCallback, true);
        }
        else
        {
            _objLogin.SetActive(true);
            _sldLoading.gameObject.SetActive(false);
        }

        // Runs in both branches, so QQ and WeChat stay hidden whenever the version reply set the
        // check flag.
        if (UserInfoModel.IsInCheck)
        {
            _btnQQLogin.SetActive(false);
            _btnWXLogin.SetActive(false);
        }
    }

    private void GuestLoginClick(GameObject go)
    {
        if (!CheckOnReadContract()) return;
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Login_Guest);
        var dic = new Dictionary<string, string>();
        // Guest login sends only the device serial number, under the imei field.
        dic.Add("imei", MiscUtils.GetDeviceSerialNumber());
        MiscUtils.LogDictionary(dic);
        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/login", Utils.NetworkUtils.GetParamSrc(dic),
            LoginCallback, true);
    }

    private void QQClick(GameObject go)
    {
        if (!CheckOnReadContract()) return;
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Login_QQ);
        ThirdPartySdkManager.Instance.QQLogin(QQLoginCallback);
    }

    private void QQLoginCallback(string json)
    {
        // Fields missing from the QQ result are sent as empty strings, and the request goes out
        // even when openid is empty.
        var data = JsonMapper.ToObject(json);
        var openid = data.TryGetString("openid", "");
        var nickname = data.TryGetString("nickname", "");
        var avatar = data.TryGetString("figureurl_qq_1", "");
        var dic = new Dictionary<string, string>();
        dic.Add("qq_openid", openid);
        dic.Add("nickname", nickname);
        dic.Add("avatar", avatar);
        var form = Utils.NetworkUtils.GetParamSrc(dic);
        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/login", form,
            LoginCallback, true);
    }

    private void WXClick(GameObject go)
    {
        if (!CheckOnReadContract()) return;
        ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Login_WX);
        ThirdPartySdkManager.Instance.WechatLogin(WXLoginCallback);
    }

    private void WXLoginCallback(string json)
    {
        var data = JsonMapper.ToObject(json);
        if (data != null)
        {
            var openid = data.TryGetString("openid", "");
            var nickname = data.TryGetString("nickname", "");
            var headimgurl = data.TryGetString("headimgurl", "");
            // Unlike QQ, no login request is made without an openid, and the panel is left as it
            // is.
            if (!string.IsNullOrEmpty(openid))
            {
                var dic = new Dictionary<string, string>();
                dic.Add("wx_openid", openid);
                dic.Add("nickname", nickname);
                dic.Add("avatar", headimgurl);
                var form = Utils.NetworkUtils.GetParamSrc(dic);
                Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/login", form,
                    LoginCallback, true);
            }

            Debug.LogError("WXLogin result " + openid + "  " + nickname + "   " + headimgurl);
        }
    }

    private void PhoneLoginClick(GameObject go)
    {
        if (!CheckOnReadContract()) return;
        // BindPhoneUI is given LoginCallback, so its reply is handled by the same method as the
        // other login paths.
        UIGF.UIManager.Instance.OpenUiForm<BindPhoneUI>().SetProperties(BindPhoneUI.WayLogin, LoginCallback);
    }

    private void PrivacyClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowPrivacy);
    }

    private void ContractClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowContract);
    }


    /// <summary>
    /// On success this saves the uid for silent login next launch. A failed response shows the
    /// login buttons (a silent login had hidden them).
    /// </summary>
    private void LoginCallback(UnityWebRequest uwr)
    {
        var ret = uwr.downloadHandler.text;
        Debug.Log(ret);
        JsonData d = JsonMapper.ToObject(ret);
        if (Utils.NetworkUtils.ValidateResponse(ref d))
        {
            d = d["data"];
            UserInfoModel.Instance.UserId = d.TryGetString("uid");
            UserInfoModel.Instance.OfflineEarning = d.TryGetDouble("offlineEarning");
            UserInfoModel.Instance.KFQQ = d.TryGetString("qq");
            // User info is requested with the uid just received, and GetUserInfoCallback continues
            // from there.
            var dic = new Dictionary<string, string>();
            dic.Add("uid", UserInfoModel.Instance.UserId);
            dic.Add("version", "1.0.2");
            dic.Add("device", ChannelUtils.GetPlatformString());
            var form = Utils.NetworkUtils.GetParamSrc(dic);
            Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/user/getUserInfo", form,
                GetUserInfoCallback, true);
            ApplicationController.RequestAppVersion();
            PlayerDataManager.StayLogin = true;
            PlayerDataManager.UserId = UserInfoModel.Instance.UserId;
        }
        else
        {
            _objLogin.SetActive(true);
            _sldLoading.gameObject.SetActive(false);
        }
    }

    private void GetUserInfoCallback(UnityWebRequest uwr)
    {
        var ret = uwr.downloadHandler.text;
        Debug.Log(ret);
        JsonData d = JsonMapper.ToObject(ret);
        if (Utils.NetworkUtils.ValidateResponse(ref d))
        {
            d = d["data"];
            // LoginSuccess receives the data object by ref and fills the user model before MainUI
            // opens.
            UserInfoModel.Instance.LoginSuccess(ref d);
            UIGF.UIManager.Instance.OpenUiForm<MainUI>();
        }
        else
        {
            // The start screen stays, with its login buttons, when no main screen opened.
            _objLogin.SetActive(true);
            _sldLoading.gameObject.SetActive(false);
            return;
        }

        // This object is destroyed only after that reply, so the start screen lives until then.
        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/pupil/pop",
            Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), ApprenticeInfoCallback, true);
    }

    private void ApprenticeInfoCallback(UnityWebRequest uwr)
    {
        UserInfoModel info = UserInfoModel.Instance;
        string ret = uwr.downloadHandler.text;
        // 包含冒号 前边的双引号
        ret = ret.Replace(":null", ":\"\"");
        Debug.Log(ret);
        try
        {
            JsonData d = JsonMapper.ToObject(ret);
            if (Utils.NetworkUtils.ValidateResponse(ref d))
            {
                d = d["data"];
                info.ContentApp1 = d.TryGetString("content");
                // Yesterday's reward is read with TryGetIntInFalse. d is then replaced by upper,
                // so the top user's name and diamond count come from that nested object.
                info.YestReward = d.TryGetIntInFalse("yesterday");

                d = d["upper"];
                info.YestdMaxUserName = d.TryGetString("username");
                info.YestMaxCount = d.TryGetInt("diamond", 0);
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // Sits after the catch, so the start screen goes away even if this reply fails to parse.
        Destroy(gameObject);
    }

    private void ReadToggle(bool isRead)
    {
    }

    private void OnDestroy()
    {
        
    }
}
