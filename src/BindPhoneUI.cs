/*
 * Runs a phone panel in one of two modes: binding a phone to the current user, or logging in by
 * phone, both with an SMS code. The caller opens the form and then calls SetProperties with the
 * mode and, for login, the callback that receives the login response. Open clears that callback,
 * so this order matters. Requesting a code starts a 120-second cooldown whose start time is saved
 * in PlayerDataManager, and ResumeTime restores the remaining countdown when the form reopens.
 * SetTips instead hides the panel and shows BindTipPanel.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;
using DG.Tweening;
using Utils;

public class BindPhoneUI : UIGF.BaseUIForm
{
    /// <summary>
    /// Defaults to login mode until SetProperties sets it.
    /// </summary>
    private int _way = WayLogin;
    [SerializeField] private InputField _ifPhone;
    [SerializeField] private InputField _ifCode;
    [SerializeField] private Text _txtBtn;
    [SerializeField] private GameObject _btnCode;
    [SerializeField] private GameObject _btnBind;
    [SerializeField] private GameObject _objBind;
    [SerializeField] private GameObject _objLogin;
    [SerializeField] private Text _txtCounter;
    [SerializeField] private RectTransform _traPanel;
    [SerializeField] private BindTipPanel _tipPanel;
    /// <summary>
    /// Receives the login response; only the login branch of BindOrLoginClick uses it.
    /// </summary>
    private Action<UnityWebRequest> _loginCallback;
    public const int WayBind = 0;
    public const int WayLogin = 1;

    /// <summary>
    /// True while a code request is cooling down; it blocks new code requests.
    /// </summary>
    private bool _isCodeCD;
    private string _code;

    public override void Init()
    {
        base.Init();
        BindListener();
    }

    void BindListener()
    {
        UGUIEventListener.Get(_btnCode, true).onClick = GetCodeClick;
        UGUIEventListener.Get(_btnBind, true).onClick = BindOrLoginClick;
    }

    public override void Open()
    {
        base.Open();
        _loginCallback = null;
        StartCoroutine(ResumeTime());
    }

    public void SetProperties(int way, Action<UnityWebRequest> action)
    {
        _traPanel.gameObject.SetActive(true);
        // Pop-in effect: the panel scales to 1.2 over 0.1s, then back to 1 over 0.1s.
        Sequence sq = DOTween.Sequence();
        sq.Append(_traPanel.DOScale(1.2f, 0.1f));
        sq.Append(_traPanel.DOScale(1f, 0.1f));

        _way = way;
        _objBind.SetActive(way == WayBind);
        _objLogin.SetActive(way == WayLogin);
        if (way == WayBind)
        {
            _txtBtn.text = "绑 定";
        }
        else if (way == WayLogin)
        {
            _txtBtn.text = "登 录";
        }
        // Set after Open cleared it. In bind mode it can be null, since binding reports through
        // BindPhoneCallback.
        _loginCallback = action;
    }

    public void SetTips( LoginMethod mtd)
    {
        _traPanel.gameObject.SetActive(false);
        _tipPanel.OpenBindTips(mtd);
    }

    void GetCodeClick(GameObject go)
    {
        // Accepts only an 11-character entry that begins with 1; a 10-character entry shows the
        // error tip instead.
        if (!string.IsNullOrEmpty(_ifPhone.text) && _ifPhone.text.Length == 11 && _ifPhone.text.StartsWith("1"))
        {
            if (!_isCodeCD)
            {
                // The cooldown starts before the request is sent, so a second tap during the
                // request cannot send another.
                _isCodeCD = true;
                StartCoroutine(SetCodeCoolDown());
                var data = new Dictionary<string, string>();
                data.Add("phone", _ifPhone.text);
                NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/sms/index", NetworkUtils.GetParamSrc(data), PhoneCodeCallback);
            }
        }
        else
        {
            TipManager.Instance.OpenTips("请输入合法的手机号");
        }
    }

    void PhoneCodeCallback(UnityWebRequest uwr)
    {
        var text = uwr.downloadHandler.text;


        try
        {
            JsonData data = JsonMapper.ToObject(text);

            if (NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
                // Stores the response's salt field, or an empty string when it is missing.
                _code = data.TryGetString("salt", string.Empty);
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    void BindOrLoginClick(GameObject go)
    {
        // The server compares the code with the one it sent by SMS.
        if (!string.IsNullOrEmpty(_ifCode.text))
        {
            // With either field empty the click does nothing and shows no tip.
            if (!string.IsNullOrEmpty(_ifPhone.text))
            {
                if (_way == WayBind)
                {
                    var data = new Dictionary<string, string>();
                    data.Add("uid", UserInfoModel.Instance.UserId);
                    data.Add("phone", _ifPhone.text); data.Add("code", _ifCode.text);
                    WWWForm form = NetworkUtils.GetParamSrc(data);
                    NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/user/phone", form, BindPhoneCallback);
                }
                else
                {
                    ThirdPartySdkManager.Instance.UmengCollect(Anlytics.Login_Phone);
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    // Login identifies the device by its serial number instead of a uid.
                    data.Add("imei", MiscUtils.GetDeviceSerialNumber());
                    data.Add("phone", _ifPhone.text);
                    data.Add("code", _ifCode.text);
                    WWWForm form = NetworkUtils.GetParamSrc(data);
                    NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/user/login", form, _loginCallback);
                }
            }
        }
    }

    void BindPhoneCallback(UnityWebRequest uwr)
    {
        var text = uwr.downloadHandler.text;
        try
        {
            JsonData data = JsonMapper.ToObject(text);

            if (NetworkUtils.ValidateResponse(ref data))
            {

                UserInfoModel.Instance.Phone = _ifPhone.text;
                TipManager.Instance.OpenTips("绑定成功！");
                Close();
            }

        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // Runs after success, failure or a parse exception alike.
        UserInfoModel.Instance.RefreshUserAccount();
    }

    IEnumerator ResumeTime()
    {
        // Saved send time plus the 120-second cooldown. Example: saved 1000 and now 1050 leave 70
        // remaining, so the label shows 70s and counts down.
        long lastTime = long.Parse(PlayerDataManager.PhoneCodeTime) + 120;
        long remainTimeStamp = lastTime - DateUtils.GetCurTimeStamp();

        // If the cooldown already expired, this goes straight to resetting the flag and label.
        if (remainTimeStamp > 0)
        {
            _isCodeCD = true;
            _txtCounter.text = remainTimeStamp + "s";
            do
            {
                yield return WaitforUtils.WaitForSecondsRealtime(1);
                _txtCounter.text = StringUtils.Format("{0}s", --remainTimeStamp);

            } while (remainTimeStamp > 0);
            _isCodeCD = false;
        }
        _isCodeCD = false;
        _txtCounter.text = "获取验证码";
    }

    IEnumerator SetCodeCoolDown()
    {
        // Saved first so ResumeTime can continue this countdown if the form is closed and
        // reopened.
        PlayerDataManager.PhoneCodeTime = DateUtils.GetCurTimeStamp() + "";
        _txtCounter.text = "120s";
        int second = 120;
        do
        {
            yield return WaitforUtils.WaitForSecondsRealtime(1);
            _txtCounter.text = StringUtils.Format("{0}s", --second);
        } while (second > 0);
        _isCodeCD = false;
        _txtCounter.text = "获取验证码";
    }

}
