/*
 * Popup that offers a fish upgrade in exchange for watching a rewarded video. The caller passes
 * the current level, the target fish id and a callback through SetProperties, which fills the
 * current and next-level images and labels. A completed video posts the user id, fish id and next
 * level to the meeting endpoint. A valid reply shows a tip and hands the new fish id to the
 * callback, and the popup closes afterwards whatever the outcome. Each Open hides the close button
 * behind a four-second countdown.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UIGF;
using Utils;
using LitJson;
using System.Collections.Generic;

public class MisteryUI : BaseUIForm
{
    #region 界面控件
    [Header("按钮")]
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _btnWatch;
    [SerializeField]
    private Text _txtBtnClose;

    [SerializeField]
    private RectTransform _traFlash;

    [SerializeField]
    private Image _imgNowFish;
    [SerializeField]
    private Image _imgUpFish;

    [SerializeField]
    private Text _txtNowFish;
    [SerializeField]
    private Text _txtUpFish;
    #endregion

    /// <summary>
    /// Receives newFishId after a validated upgrade response.
    /// </summary>
    private Action<int> _upgradeCallback;
    private int newLevel;
    private int newFishId;

    public override void Init()
    {
        base.Init();
        BindListener();
        // Started once in Init: one linear 360° turn every 5 seconds, looping forever.
        _traFlash.DORotate(new Vector3(0, 0, 360), 5, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear).SetLoops(-1);
    }

    public override void Open()
    {
        base.Open();
        ADManager.Instance.RequestVideoAD(VideoScene.QY);
        // Rebound on every Open, and hidden below whenever UserInfoModel.IsInCheck is set.
        UGUIEventListener.Get(_btnWatch).onClick = WatchClick;
        _btnWatch.SetActive(!UserInfoModel.IsInCheck);
        StartCoroutine(SetCloseStat());
    }

    /// <summary>
    /// Must be called before the video finishes, since ADWatchCallback sends newLevel and
    /// newFishId. For example, level 3 shows "yu3_a" and "yu4_a" and stores newLevel 4.
    /// </summary>
    public void SetProperties(int level, int fishId, Action<int> callback)
    {
        _upgradeCallback = callback;
        newLevel = level + 1;
        newFishId = fishId;
        _imgNowFish.sprite = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", level));
        _imgUpFish.sprite = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a", level + 1));
        _txtNowFish.text = StringUtils.Format("Lv. {0}", level );
        _txtUpFish.text = StringUtils.Format("Lv. {0}", level + 1);
    }

    private void WatchClick(GameObject go)
    {
        ADManager.Instance.ShowVideoAd(ADWatchCallback);
    }

    private void ADWatchCallback(bool isCom)
    {
        // Only a fully watched video sends the upgrade request; otherwise nothing happens and the
        // popup stays open.
        if(isCom)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", UserInfoModel.Instance.UserId);
            dic.Add("newFishId", newFishId.ToString());
            dic.Add("fishId", newLevel.ToString()); //等级
            NetworkUtils.SendHttpPostRequest("https://api.fishgame.example/api/fish/meeting",
                NetworkUtils.GetParamSrc(dic),
                MisteryUpdateCallback);
        }
    }

    private void MisteryUpdateCallback(UnityWebRequest uwr)
    {
        // Remains false on a parse exception or a failed validation, which skips the tip and the
        // callback.
        bool suc = false;
        try
        {
            JsonData json = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                suc = true;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        if (suc)
        {
            TipManager.Instance.OpenTips("升级成功!");
            _upgradeCallback?.Invoke(newFishId);
        }
        // Closes after success, failure or exception alike.
        Close();
    }

    /// <summary>
    /// 注册监听
    /// </summary>
    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose).onClick = (go) => { Close(); };
    }

    /// <summary>
    /// 设置关闭状态
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetCloseStat()
    {
        // Counts down from "4": after each second the label shows 3, 2, 1, 0. After about four
        // seconds the label hides and the real close button appears.
        _btnClose.SetActive(false);
        _txtBtnClose.gameObject.SetActive(true);
        _txtBtnClose.text = "4";
        int second = 4;
        while (second > 0)
        {
            yield return WaitforUtils.WaitForSeconds(1f);
            _txtBtnClose.text = (--second).ToString();
        }
        _txtBtnClose.gameObject.SetActive(false);
        _btnClose.gameObject.SetActive(true);
    }

}
