/*
 * Personal center panel that shows the user's profile and diamond balance and opens the share,
 * cash-out and account-binding forms. Each Open fills the avatar, nickname, level and signature
 * and the diamond figures from UserInfoModel. It then either shows yesterday's reward popup once
 * or places a native express ad over _traAd. Last, it asks the server for fresh diamond counts and
 * redraws them when the reply is valid. The express ad is closed and disposed before another form
 * opens and on Close. Signature edits are checked for length and blocked words before being
 * posted.
 */
using System;
using UIGF;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using LitJson;

using Debug = UnityEngine.Debug;
using UnityEngine.Networking;
using Managers;
using Utils;
using DG.Tweening;
using System.Collections.Generic;


public class PersonalCenterUI : BaseUIForm
{
    [SerializeField]
    private Image _imgHead;
    [SerializeField]
    private Text _txtNick;
    [SerializeField]
    private Text _txtLevel;

    [SerializeField]
    private Text _txtDiamonds;
    [SerializeField]
    private Text _txtTodayDiamonds;

    [SerializeField]
    private Text _txtFenhong;
    [SerializeField]
    private Text _txtCashNumber;

    [SerializeField]
    private InputField _ifSign;
    [SerializeField]
    private RectTransform _traAd;

    [SerializeField]
    private GameObject _btnTG;
    [SerializeField]
    private GameObject _btnCash;
    [SerializeField]
    private GameObject _btnBind;
    [SerializeField]
    private GameObject _btnModifySign;

    //坐标矩阵
    private Matrix4x4 _matrix;
    //摄像机组件
    private Camera _mainCamera;

    public override void Init()
    {
        base.Init();
        BindListener();
        // Init runs before ShowAd can be called, so CalcuAdViewRect has the matrix and camera it
        // needs.
        _matrix = _traAd.parent.localToWorldMatrix;
        _mainCamera = Camera.main;
    }

    public void ShowAd()
    {
        //调用广告
        Rect rect = CalcuAdViewRect(_traAd);
        // The Rect from CalcuAdViewRect carries the right edge in width and the bottom edge in
        // height. These four values are therefore left, top, right and bottom in top-down screen
        // pixels.
        ADManager.Instance.SetAdRect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
        ADManager.Instance.LoadAndShowExpressAd(ExpScene.Normal, (int)rect.width, (int)rect.height);

    }

    public override void Open()
    {
        base.Open();
        //初始化界面
        InitPersonInfo();
        InitDiamondsInfo();
        InitAppPop();
        // Local values are shown first; GetUserInfoCallback redraws the diamonds once the server
        // replies.
        RequestUserInfo();
    }

    private void RequestUserInfo()
    {

        Dictionary<string, string> dic = new Dictionary<string, string>
        {
            { "uid", UserInfoModel.Instance.UserId },
            { "version", "1.0.2" },
            { "device", ChannelUtils.GetPlatformString() }
        };
        WWWForm form = NetworkUtils.GetParamSrc(dic);
        //请求用户信息
        NetworkUtils.SendHttpPostRequest("https://api.fishgame.example/api/user/getUserInfo", form, GetUserInfoCallback);
    }

    private void GetUserInfoCallback(UnityWebRequest uwr)
    {
        JsonData json = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref json))
        {
            //更新用户信息
            json = json["data"];
            UserInfoModel.Instance.TodayDiamonds = json.TryGetIntInFalse("todayDiamond");
            UserInfoModel.Instance.CurDiamonds = json.TryGetIntInFalse("diamond");
            // Redraws all diamond labels from the updated UserInfoModel.
            InitDiamondsInfo();
        }
    }

    private void InitAppPop()
    {
        // Until PlayerDataManager.IsShowApprentice is set, Open may show the reward popup instead
        // of the ad. The flag is then set and the method returns, so the ad only appears on later
        // opens.
        if (!PlayerDataManager.IsShowApprentice)
        {
            if (!UserInfoModel.IsInCheck)
            {
                UserInfoModel user = UserInfoModel.Instance;
                // The popup is shown only when yesterday's reward is positive and check mode is
                // off.
                if (user.YestReward > 0)
                {
                    RewardGetUI ui = UIManager.Instance.OpenUiForm<RewardGetUI>();
                    string tip = StringUtils.Format("昨日最高分红：{0} {1}钻石", user.YestdMaxUserName, user.YestMaxCount);
                    ui.SetUIProperties(RewardUIType.Diamond_Apprentice, user.YestReward, user.CurDiamonds, user.YestDefeatPer, tip);
                }
            }
            PlayerDataManager.IsShowApprentice = true;
            return;
        }
        ShowAd();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnTG).onClick = TGClick;
        UGUIEventListener.Get(_btnCash).onClick = CashClick;
        UGUIEventListener.Get(_btnBind).onClick = BindClick;
        UGUIEventListener.Get(_btnModifySign).onClick = ModifySignClick;
        // Share and cash-out are hidden in check mode.
        _btnTG.SetActive(!UserInfoModel.IsInCheck);
        _btnCash.SetActive(!UserInfoModel.IsInCheck);
    }


    private void InitPersonInfo()
    {
        UserInfoModel userInfo = UserInfoModel.Instance;
        Debug.LogError(userInfo.HeadUrl);
        // A cached avatar sprite is reused. Otherwise it is downloaded from HeadUrl, and
        // SetUserHead caches it for the next open.
        if (userInfo.UserHeadSpr != null)
        {
            SetUserHead(userInfo.UserHeadSpr);
        }
        else if (!string.IsNullOrEmpty(userInfo.HeadUrl) && userInfo.UserHeadSpr == null)
        {
            StartCoroutine(NetworkUtils.DownloadImage(userInfo.HeadUrl, SetUserHead));
        }
        _txtNick.text = StringUtils.Format("昵称：{0}", userInfo.UserNick);
        UserLevelModel curUser = GameManager.Instance.GetCurUserLevelModel();
        _txtLevel.text = StringUtils.Format("Lv.{0}  {1}", curUser.Level, curUser.PoolName);
        _ifSign.text = !string.IsNullOrEmpty(userInfo.UserSign) ? userInfo.UserSign : "场主很懒，什么都没有留下";
    }

    private void InitDiamondsInfo()
    {
        UserInfoModel userInfo = UserInfoModel.Instance;
        _txtDiamonds.text = userInfo.CurDiamonds.ToString();
        _txtTodayDiamonds.text = userInfo.TodayDiamonds.ToString();
        _txtFenhong.text = userInfo.TotalCashDivide.ToString();
        // Diamonds are divided by 10000 as a float and shown to two decimals. For example, 12345
        // diamonds gives 1.2345, shown as 1.23.
        _txtCashNumber.text = StringUtils.Format("可提现{0}元", MathUtils.ConvertPointNum(userInfo.CurDiamonds/10000f, 2));
    }

    private void SetUserHead(Sprite spr)
    {
        // Caching here lets InitPersonInfo skip the download on later opens.
        UserInfoModel.Instance.UserHeadSpr = spr;
        _imgHead.sprite = spr;
    }

    private void TGClick(GameObject go)
    {
        // Each navigation button closes and disposes the express ad before opening the next form.
        ADManager.Instance.CloseExpAD();
        CJAdManager.Instance.DisposeExpressIntAd();
        UIManager.Instance.OpenUiForm<ShareUI>();
    }

    private void CashClick(GameObject go)
    {
        ADManager.Instance.CloseExpAD();
        CJAdManager.Instance.DisposeExpressIntAd();
        UIManager.Instance.OpenUiForm<CashUI>();
    }

    private void BindClick(GameObject go)
    {
        ADManager.Instance.CloseExpAD();
        CJAdManager.Instance.DisposeExpressIntAd();
        SetupUI ui = UIManager.Instance.OpenUiForm<SetupUI>();
        ui.OpenBind();
    }

    private void ModifySignClick(GameObject go)
    {
        string sign = _ifSign.text;
        // More than 40 UTF-16 characters is rejected before the word filter and the request. For
        // example, 41 characters shows the length tip.
        if(sign.Length>40)
        {
            TipManager.Instance.OpenTips("宣言过长，最多支持20个汉字，请修改");
            return;
        }
        if (StringUtils.IsIlligal(sign))
        {
            TipManager.Instance.OpenTips("您输入内容有屏蔽字符，请重新编辑");
            return;
        }

        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", UserInfoModel.Instance.UserId);
        dic.Add("signature", sign);
        NetworkUtils.SendHttpPostRequest("https://api.fishgame.example/api/user/signature",
            NetworkUtils.GetParamSrc(dic),
            ModifySignCallback);
    }

    /// <summary>
    /// Only a validated reply gives feedback; a failure or exception is just logged, and
    /// UserInfoModel.UserSign is not updated here.
    /// </summary>
    private void ModifySignCallback(UnityWebRequest uwr)
    {
        string str = uwr.downloadHandler.text;
        try
        {
            JsonData data = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref data))
            {
                TipManager.Instance.OpenTips("修改成功！");
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    public override void Close()
    {
        base.Close();
        ADManager.Instance.CloseExpAD();
        // Both ad managers are cleared so the express ad does not stay on screen after the panel
        // closes.
        CJAdManager.Instance.DisposeExpressIntAd();
    }

    /// <summary>
    /// Takes the bottom-left and top-right corners as localPosition ± half the rect size, which
    /// treats the pivot as centred. It maps them through the parent matrix to world space and then
    /// to screen pixels, and flips y because screen space starts at the bottom. For example, a
    /// 600×200 rect at local (0,0) starts from corners (-300,-100) and (300,100).
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform rt)
    {
        Vector2 lbPos = new Vector2(rt.localPosition.x - rt.rect.width / 2, rt.localPosition.y - rt.rect.height * 0.5f);
        Vector2 rtPos = new Vector2(rt.localPosition.x + rt.rect.width / 2, rt.localPosition.y + rt.rect.height / 2);
        lbPos = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(lbPos));
        rtPos = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(rtPos));
        // x is the left edge and y the top edge measured from the top. The width slot holds the
        // right x and the height slot the bottom y, both measured from the top.
        return new Rect((int)lbPos.x, (int)(Screen.height - rtPos.y), (int)rtPos.x, (int)(Screen.height - lbPos.y));
    }
}
