/*
 * Shows which phone, WeChat and QQ accounts are linked to the user and lets them link the missing
 * ones. RefreshView runs on Awake, on every RefreshAccount event from UserInfoModel and after each
 * bind reply. Phone binding opens BindPhoneUI. WeChat and QQ go through the third-party SDK login,
 * whose JSON callback posts the openid, nickname and avatar with the user id to the server. The
 * openid waits in a field until the server reply validates, and only then is it written to the
 * user model.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class SetupBindPanel : MonoBehaviour
{
    [SerializeField]
    private Text _txtPhone;
    [SerializeField]
    private Text _txtWx;
    [SerializeField]
    private Text _txtQQ;
    [SerializeField]
    private GameObject _btnPhone;
    [SerializeField]
    private GameObject _btnWx;
    [SerializeField]
    private GameObject _btnQQ;
    [SerializeField]
    private GameObject _btnClose;
    /// <summary>
    /// Openid from the last WeChat login, held between the SDK callback and the server reply.
    /// </summary>
    private string _wxId;
    /// <summary>
    /// Same role for QQ, but it is overwritten even when the login returned no openid.
    /// </summary>
    private string _qqId;

    public void Awake()
    {
        BindListener();
        Init();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose, true).onClick = CloseClick;
        UGUIEventListener.Get(_btnPhone, true).onClick = BindPhoneClick;
        UGUIEventListener.Get(_btnWx, true).onClick = BindWxClick;
        UGUIEventListener.Get(_btnQQ, true).onClick = BindQQClick;
    }

    private void Init()
    {
        UserInfoModel.Instance.RefreshAccount += RefreshView;
        RefreshView();
    }

    /// <summary>
    /// Each label shows only when its ID is non-empty, and each bind button shows only when it is
    /// empty, so exactly one of the pair is active per account.
    /// </summary>
    public void RefreshView()
    {
        var user = UserInfoModel.Instance;
        _txtPhone.gameObject.SetActive(!string.IsNullOrEmpty(user.Phone));
        _txtWx.gameObject.SetActive(!string.IsNullOrEmpty(user.WXID));
        _txtQQ.gameObject.SetActive(!string.IsNullOrEmpty(user.QQID));
        _btnPhone.SetActive(string.IsNullOrEmpty(user.Phone));
        _btnQQ.SetActive(string.IsNullOrEmpty(user.QQID));
        _btnWx.SetActive(string.IsNullOrEmpty(user.WXID));
        // In check mode the parents of the QQ and WeChat buttons are hidden whatever the bind
        // state, and nothing in this class turns them back on.
        if (UserInfoModel.IsInCheck)
        {
            _btnQQ.transform.parent.gameObject.SetActive(false);
            _btnWx.transform.parent.gameObject.SetActive(false);
        }
    }

    private void CloseClick(GameObject go)
    {
        gameObject.SetActive(false);
    }

    private void BindPhoneClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<BindPhoneUI>().SetProperties(BindPhoneUI.WayBind, null);
    }

    private void BindWxClick(GameObject go)
    {
        ThirdPartySdkManager.Instance.WechatLogin(WXLoginCallback);
    }

    private void WXLoginCallback(string json)
    {
        var decoded = JsonMapper.ToObject(json);
        // A null parse or an empty openid ends the flow silently, so no request is sent and the
        // view is not refreshed.
        if (decoded != null)
        {
            var openId = decoded.TryGetString("openid");
            var nickName = decoded.TryGetString("nickname");
            var headerUrl = decoded.TryGetString("headimgurl");
            if (!string.IsNullOrEmpty(openId))
            {
                _wxId = openId;
                var content = new Dictionary<string, string>
                {
                    { "uid", UserInfoModel.Instance.UserId },
                    { "openid", openId },
                    { "wx_nickname", nickName },
                    { "avatar", headerUrl }
                };
                var param = NetworkUtils.GetParamSrc(content);
                MiscUtils.LogDictionary(content);
                NetworkUtils.SendHttpPostRequest("https://api.service.example/api/user/wechat", param, WXBindCallback);
            }
        }
    }

    private void WXBindCallback(UnityWebRequest uwr)
    {
        var decoded = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref decoded))
        {
            UserInfoModel.Instance.WXID = _wxId;
        }
        // Refreshes even after a failed reply, leaving the bind button visible for another
        // attempt.
        RefreshView();
    }

    private void BindQQClick(GameObject go)
    {
        ThirdPartySdkManager.Instance.QQLogin(QQLoginCallback);
    }

    private void QQLoginCallback(string json)
    {
        var decoded = JsonMapper.ToObject(json);
        var openId = decoded.TryGetString("openid");
        // Falls back to the key "openId" when "openid" is missing or empty.
        if (string.IsNullOrEmpty(openId))
        {
            openId = decoded.TryGetString("openId");
        }
        var nickName = decoded.TryGetString("nickname");
        var headerUrl = decoded.TryGetString("figureurl_qq_1");
        _qqId = openId;
        if (!string.IsNullOrEmpty(openId))
        {
            var content = new Dictionary<string, string>
                {
                    { "uid", UserInfoModel.Instance.UserId },
                    { "openid", openId },
                    { "qq_nickname", nickName },
                    { "avatar", headerUrl }
                };
            var param = NetworkUtils.GetParamSrc(content);
            MiscUtils.LogDictionary(content);
            NetworkUtils.SendHttpPostRequest("https://api.service.example/api/user/qq", param, QQBindCallback);
        }
    }

    private void QQBindCallback(UnityWebRequest uwr)
    {
        var decoded = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref decoded))
        {
            UserInfoModel.Instance.QQID = _qqId;
        }
        RefreshView();
    }

    

    public void Open()
    {
        gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        // Removes the handler added in Init so UserInfoModel no longer calls into the destroyed
        // panel.
        UserInfoModel.Instance.RefreshAccount -= RefreshView;
    }
}
