/*
 * Shows one event offer from an EventItemModel and lets the player clear it either by paying its
 * diamond price or by watching a video ad. SetProperties must run before either button is used,
 * because both click paths and the server callback read _model. Both paths end in
 * RequestClearEvent. That method posts the user id, the event id and a type code. EventCallback
 * then speeds up the fish on the MainUI cached in Init for the model's Duration, subtracts
 * _diamondCons and counts the event. The form closes after every response, whether or not it
 * succeeded.
 */
using System;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EventUI : BaseUIForm
{
    [SerializeField]
    private GameObject _objTitle1, _objTitle2, _objTitle3, _objTitle4;
    [SerializeField]
    private GameObject _btnClear, _btnFree;

    [SerializeField]
    private Text _txtDesc, _txtPrice, _txtBtn;
    [SerializeField]
    private Image _imgObj;

    [SerializeField]
    private RawImage _imgCloseNormal, _imgClosePress;

    private EventItemModel _model;
    private MainUI _ui;

    public override void Init()
    {
        base.Init();
        _ui = UIManager.Instance.GetExistsUiForm<MainUI>();
        BindListener();
    }

    public override void Open()
    {
        base.Open();
        //广告
        ADManager.Instance.RequestVideoAD(VideoScene.Event);
    }

    public void BindListener()
    {
        // Pressing the close image shows the pressed image, and releasing it hides that image
        // again and closes the form.
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = delegate (GameObject a) { ClosePointer(true); };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = delegate (GameObject a) { ClosePointer(false); };

        UGUIEventListener.Get(_btnClear, true).onClick = ClearClick;
        UGUIEventListener.Get(_btnFree, true).onClick = FreeClick;

        if (UserInfoModel.IsInCheck)
        {
            _btnFree.SetActive(false);
            // Moves the clear button halfway toward the hidden free button. For example, clear at
            // x=-100 and free at x=100 leaves clear at x=0.
            _btnClear.transform.position += (_btnFree.transform.position - _btnClear.transform.position) / 2.0f;
        }
        else
        {
            _btnFree.SetActive(true);
        }
    }

    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            Close();
        }
    }

    public void SetProperties(EventItemModel model, Sprite spr)
    {
        _model = model;
        _objTitle1.SetActive(_model.Id == 1);
        _objTitle2.SetActive(_model.Id == 2);
        _objTitle3.SetActive(_model.Id == 3);
        _objTitle4.SetActive(_model.Id == 4);

        _txtDesc.text = model.Desc;
        _txtPrice.text = model.Diamond.ToString();
        _txtBtn.text = model.BtnText;
        _imgObj.sprite = spr;
    }

    /// <summary>
    /// Holds the amount to subtract once the server confirms: the price on the diamond path and 0
    /// on the ad path. It is set before the request so that EventCallback deducts the right amount.
    /// </summary>
    private int _diamondCons;
    private void ClearClick(GameObject go)
    {
        _diamondCons = _model.Diamond;
        // Only the local balance is checked here; the actual deduction waits for a validated
        // response.
        if (UserInfoModel.Instance.CurDiamonds >= _model.Diamond)
            RequestClearEvent(2);
        else
            TipManager.Instance.OpenTips("钻石不足");
    }

    private void FreeClick(GameObject go)
    {
        _diamondCons = 0;
        //广告
        ADManager.Instance.ShowVideoAd(ADCallback);
    }

    private void ADCallback(bool isCom)
    {
        // An incomplete ad sends no request and leaves the form open.
        if (isCom)
            RequestClearEvent(1);
    }

    private void RequestClearEvent(int type)  // type==1代表看视频  2代表钻石
    {
        var paramDict = new Dictionary<string, string>();
        paramDict.Add("uid", UserInfoModel.Instance.UserId);
        paramDict.Add("id", _model.Id.ToString());
        paramDict.Add("type", type.ToString());
        MiscUtils.LogDictionary(paramDict);
        Utils.NetworkUtils.SendHttpPostRequest("https://game-api.example/api/coin/randEvent", Utils.NetworkUtils.GetParamSrc(paramDict), EventCallback);
    }

    private void EventCallback(UnityWebRequest uwr)
    {
        bool isSuccess = false;
        UserInfoModel user = UserInfoModel.Instance;
        string contxt = uwr.downloadHandler.text;
        // A parse or validation failure is logged and leaves isSuccess false, so nothing is
        // granted.
        try
        {
            var jd = LitJson.JsonMapper.ToObject(contxt);
            if (Utils.NetworkUtils.ValidateResponse(ref jd))
            {
                isSuccess = true;
            }
        }
        catch(Exception e)
        {
            LogUtils.Log(e.Message, true);
        }

        if (isSuccess)
        {
            _ui.FishSpeedUp(_model.Duration);
            // The amount is negated to subtract it. With a price of 50, the paid path lowers the
            // balance by 50 and the ad path by 0.
            user.AddDiamonds(-_diamondCons);
            user.TodayEventGetCount++;
        }
        Close();
    }
}
