/*
 * Runs the Alipay withdrawal dialog. OpenAlipayCash stores the amount and the diamond cost, then
 * scales the panel in. The submit button posts the typed account and name to bind them. Only after
 * the bind reply validates does it post the withdrawal confirm for the stored amount, and the
 * confirm reply then deducts the stored diamonds and shows the server message. Every path ends in
 * Close, which fires the cash screen's static refresh and plays the scale animation backwards.
 */
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using Utils;
using UnityEngine.Events;

public class CashAlipayPanel : MonoBehaviour
{
    #region Inspector
    [SerializeField] private InputField _ifAccount = null;
    [SerializeField] private InputField _ifName = null;
    [SerializeField] private Text _txtCash = null;
    [SerializeField] private GameObject _btnSubmit = null;
    [SerializeField] private RawImage _imgCloseNormal = null;
    [SerializeField] private RawImage _imgClosePress = null;
    #endregion

    #region Private
    /// <summary>
    /// Built once in Awake with auto-kill off, so it can be played forward on open and backward on
    /// close any number of times.
    /// </summary>
    private Sequence _openAnim = null;
    /// <summary>
    /// Sent as the amount in the confirm request. It is only set by OpenAlipayCash, so that call
    /// must come before a submit.
    /// </summary>
    private int _cash = 0;
    /// <summary>
    /// Diamonds deducted from the user once the withdrawal confirm validates.
    /// </summary>
    private int _diamond = 0;
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        InitAnimation();
        BindListener();
        // The panel starts hidden at zero scale; the open sequence grows it to 1.2 and then
        // settles it at 1.0.
        this.transform.localScale = Vector3.zero;
    }
    #endregion

    #region Core
    private void InitAnimation()
    {
        _openAnim = DOTween.Sequence();
        _openAnim.SetAutoKill(false);
        _openAnim.Pause();
        _openAnim.Append(this.transform.DOScale(1.2f, 0.3f));
        _openAnim.Append(this.transform.DOScale(1.0f, 0.1f));
    }
    #endregion

    #region Listener
    private void BindListener()
    {
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (GameObject a) =>
        {
            ClosePointer(true);
        };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (GameObject a) =>
        {
            ClosePointer(false);
        };

        UGUIEventListener.Get(_btnSubmit).onClick = SubmitClick;
    }

    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            Close();
        }
    }

    private void SubmitClick(GameObject go)
    {
        string account = _ifAccount.text;
        string name = _ifName.text;

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("uid", UserInfoModel.Instance.UserId);
        dict.Add("ali_account", account);
        dict.Add("ali_nickname", name);

        // The bind reply drives the rest of the flow in AlipayBindCallback.
        NetworkUtils.SendHttpPostRequest("https://game-api.example/api/user/alipay", NetworkUtils.GetParamSrc(dict), AlipayBindCallback);
    }

    private void AlipayBindCallback(UnityEngine.Networking.UnityWebRequest uwr)
    {
        string response = uwr.downloadHandler.text;
        bool success = false;

        try
        {
            JsonData json = JsonMapper.ToObject(response);

            // A parse exception and a failed validation both leave success false, so the user gets
            // the failure tip and the panel closes.
            if (NetworkUtils.ValidateResponse(ref json))
            {
                success = true;
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (success)
        {
            Dictionary<string, string> _dict = new Dictionary<string, string>();
            _dict.Add("uid", UserInfoModel.Instance.UserId);
            _dict.Add("channel", "2");
            _dict.Add("amount", _cash.ToString());
            NetworkUtils.SendHttpPostRequest("https://game-api.example/api/withdraws/confirm", NetworkUtils.GetParamSrc(_dict), CashRequestCallback);

            // Stored locally, so later Alipay withdrawals from the cash screen skip this dialog
            // and confirm directly.
            UserInfoModel.Instance.AliAccount = _ifAccount.text;
            UserInfoModel.Instance.AliNickName = _ifName.text;
        }
        else
        {
            TipManager.Instance.OpenTips("绑定信息失败，可能由于网络原因造成，请稍后重试");
            Close();
        }
    }

    private void CashRequestCallback(UnityEngine.Networking.UnityWebRequest uwr)
    {
        string response = uwr.downloadHandler.text;

        try
        {
            JsonData json = JsonMapper.ToObject(response);

            if (NetworkUtils.ValidateResponse(ref json))
            {
                UserInfoModel.Instance.AddDiamonds(-_diamond);
                TipManager.Instance.OpenTips(json.TryGetString("message"));
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // Closes whether or not the confirm succeeded; a failure is only logged.
        Close();
    }
    #endregion

    #region Public
    public void Close()
    {
        CashUI.RefreshCashMethod?.Invoke();
        _openAnim.PlayBackwards();
    }

    public void OpenAlipayCash(int cash,int diamond)
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }

        _openAnim.PlayForward();

        _cash = cash;
        _diamond = diamond;

        _txtCash.text = StringUtils.Format("提现金额：{0}元", cash);
    }
    #endregion
}
