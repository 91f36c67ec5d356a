/*
 * Shows a reward popup whose icons, texts and buttons depend on a RewardUIType. A caller fills it
 * through SetUIProperties or SetLotteryProperties, which store counts and mode flags and then hand
 * off to SetRewardType to switch each part on or off. Open loads an express ad placed over the
 * _traAd area and starts a four-second countdown before the close button appears. The double and
 * free buttons play a video ad and pass its result to the stored Action<bool>, while the close
 * button passes false.
 */
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TDFramework;
using System;

public class RewardGetUI : BaseUIForm
{
    private int _fishId = -1;

    [SerializeField]
    private Image _imgBg;
    #region 奖励类型图片

    [Header("奖励显示图标")]
    [SerializeField]
    private GameObject _objRDCase;

    [SerializeField]
    private GameObject _objRDNCoin;
    [SerializeField]
    private GameObject _objRDFish;

    [SerializeField]
    private GameObject _objRDSpeed;

    [SerializeField]
    private GameObject _objRDDiamond;

    [SerializeField]
    private GameObject _objRDLargeCoin;

    [SerializeField]
    private GameObject _objRDLottery;
    [SerializeField]
    private GameObject _objPersonInfo;

    [SerializeField]
    private Image _objCoinIcon;

    [SerializeField]
    private Image _objDiaIcon;
    [SerializeField]
    private GameObject _objLotIcon;
    [SerializeField]
    private GameObject _objNormalCt;
    [SerializeField]
    private GameObject _objSpeed;
    [SerializeField]
    private GameObject _objInvite;
    [SerializeField]
    private GameObject _objApprentice;
    [SerializeField]
    private RectTransform _traAd;

    [Header("特效")]
    [SerializeField]
    private RectTransform _traFlash;
    [SerializeField]
    private GameObject _objEfSmall;
    [SerializeField]
    private GameObject _objEfLarge;
    #endregion
    #region 文本

    [Header("文本")]
    [SerializeField]
    private Text _txtTitle;

    [SerializeField]
    private Text _txtRDCount;

    [SerializeField]
    private Text _txtDiamond;

    [SerializeField]
    private Text _txtDiamondCount;

    [SerializeField]
    private Text _txtMoney;

    [SerializeField]
    private Text _txtApDiamondCount;

    [SerializeField]
    private Text _txtDefeat;
    [SerializeField]
    private Text _txtApDesc;
    [SerializeField]
    private Text _txtSpeed;
    #endregion
    #region 各种按钮

    [Header("按钮")]
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private Text _txtBtnClose;
    [SerializeField]
    private GameObject _btnGain;

    [SerializeField]
    private GameObject _btnFree;

    [SerializeField]
    private GameObject _btnDetail;

    [SerializeField]
    private GameObject _btnLottery;
    #endregion
    #region 奖励获取界面 文字表示

    private const string REWARD_GET_INTRO_FREE = "免费领金币";

    private const string REWARD_TITLE_OFFLINE = "离线收益";

    private const string REWARD_TITLE_GET = "恭喜获得";

    /// <summary>
    /// {0} receives the raw dCount and {1} that count divided by 10000 and rounded to two decimals,
    /// inside an orange color tag.
    /// </summary>
    private const string MONEY = "{0} ≈ <color=#f07232>{1}元红包</color>";
    /// <summary>
    /// {0} receives _defeatPer as given; no scaling is applied before formatting.
    /// </summary>
    private const string APPRENTICE = "击败{0}%玩家";

    #endregion

    #region 内部变量

    private float _defeatPer;
    private string _appDesc;
    private bool _isNormalC = false;
    private bool _isSpeed = false;
    private bool _isInvite = false;
    private bool _isNormalD = false;
    private bool _isOffline = false;
    private bool _isFreeC = false;
    private bool _isApprentice = false;
    private bool _isLotteryType = false;
    private bool _isNewFish = false;
    private bool _isMayDouble = false;
    private bool _isLottery = false;
    /// <summary>
    /// Kept apart from the normalCount argument because _txtSpeed reads it as a number of seconds.
    /// </summary>
    private double _rewardNormalCount = 0;

    /// <summary>
    /// Receives true or false from a finished or skipped video, and false from the close button;
    /// the apprentice overload of SetUIProperties never sets it.
    /// </summary>
    private Action<bool> _doubleCallback = null;
    #endregion

    private void BindListener()
    {
        // Before closing, dismisses both express ads so they do not stay on screen, then reports
        // false to the callback.
        UGUIEventListener.Get(_btnClose, true).onClick = (a) => {
            ADManager.Instance.CloseExpAD();
            CJAdManager.Instance.DisposeExpressIntAd();
            _doubleCallback?.Invoke(false);
            Close();
        };
        UGUIEventListener.Get(_btnGain, true).onClick = GainDoubleClick;
        UGUIEventListener.Get(_btnFree, true).onClick = FreeClick;
        UGUIEventListener.Get(_btnDetail, true).onClick = DetailClick;
        UGUIEventListener.Get(_btnLottery, true).onClick = LotteryClick;
    }

    public override void Init()
    {
        base.Init();
        BindListener();
        // Rotates the flash one full turn every 3 seconds, looping forever with linear easing;
        // this runs once in Init, not on each Open.
        _traFlash.DORotate(new Vector3(0, 0, 360), 3, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear);
        _objEfSmall.SetActive(true);
    }

    public override void Open()
    {
        base.Open();
        ADManager.Instance.RequestVideoAD(VideoScene.Double);
        // The ad area is measured on every Open, so a layout or screen change between openings is
        // picked up.
        Rect adRect = CalcuAdViewRect(_traAd);
        ADManager.Instance.SetAdRect((int)adRect.x, (int)adRect.y, (int)adRect.width, (int)adRect.height, true);
        ADManager.Instance.LoadAndShowExpressAd(ExpScene.Reward, (int)adRect.width, (int)adRect.height);
        // Clearing here means a callback given to SetUIProperties survives only if that call comes
        // after Open.
        _doubleCallback = null;
        StartCoroutine(SetCloseStat());
    }

    /// <summary>
    /// Hides the close button for four seconds and shows a counting label in its place.
    /// </summary>
    IEnumerator SetCloseStat()
    {
        _btnClose.SetActive(false);
        _txtBtnClose.gameObject.SetActive(true);
        _txtBtnClose.text = "4";
        int second = 4;
        // Trace: the label starts at 4, then after each second shows 3, 2, 1 and 0; at 0 the loop
        // ends and the label is hidden at once, so 0 is never seen.
        do
        {
            yield return WaitforUtils.WaitForSeconds(1);
            _txtBtnClose.text = (--second).ToString();
        } while (second>0);
        _txtBtnClose.gameObject.SetActive(false);
        _btnClose.gameObject.SetActive(true);
    }
    /// <summary>
    /// 再来一次
    /// </summary>
    /// <param name="go"></param>
    public void LotteryClick(GameObject go)
    {
        // Closes this form first, then asks the already open LotteryUI to draw again;
        // GetExistsUiForm must find one.
        Close();
        UIManager.Instance.GetExistsUiForm<LotteryUI>().LotteryAgain();
    }

    public void GainDoubleClick(GameObject go)
    {
        // The ad manager calls DoubleWatchCallback with its completion flag once the video ends.
        ADManager.Instance.ShowVideoAd(DoubleWatchCallback);
    }

    public void FreeClick(GameObject go)
    {
        ADManager.Instance.ShowVideoAd(DoubleWatchCallback);
    }

    public void DetailClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ApprenticeUI>();
        Close();
    }

    private void DoubleWatchCallback(bool isCom)
    {
        // Closes before invoking, so the callback runs with this popup already closed.
        Close();
        _doubleCallback?.Invoke(isCom);
    }

    /// <summary>
    /// 设置抽奖奖励显示
    /// </summary>
    /// <param name="type"></param>
    /// <param name="normalCount"></param>
    public void SetLotteryProperties(RewardUIType type, double normalCount)
    {
        // Lottery mode shows the retry button, hides the person info and keeps the double button
        // hidden; dCount is 0, so the money text reads "0 ≈ 0元红包".
        _isLottery = true;
        _isMayDouble = false;
        _rewardNormalCount = normalCount;
        SetRewardType(type, normalCount, 0);
    }


    public void SetUIProperties(RewardUIType type, double normalCount,
        int dCount, bool isDouble, Action<bool> callback = null)
    {
        // Stores counts and the double flag before SetRewardType, which reads _isMayDouble and
        // _rewardNormalCount.
        _doubleCallback = callback;
        _isLottery = false;
        _rewardNormalCount = normalCount;
        _isMayDouble = isDouble;
        SetRewardType(type, normalCount, dCount);
    }

    public void SetUIProperties(RewardUIType type,
     int appDCount, int dCount, float defeat, string desc)
    {
        // _defeatPer and _appDesc must be set before SetRewardType, because its apprentice branch
        // writes them into the texts.
        _isMayDouble = false;
        _isLottery = false;
        _rewardNormalCount = appDCount;
        _defeatPer = defeat;
        _appDesc = desc;
        SetRewardType(type, appDCount, dCount);
    }



    private void SetRewardType(RewardUIType type,
       double normalCount, int dCount)
    {
        // Exactly one of these type flags is true per call, but _isLottery and _isMayDouble come
        // from the caller and combine with them.
        _isLotteryType = (type == RewardUIType.Lottery);

        _isNormalC = (type == RewardUIType.NormalCoin);

        _isSpeed = (type == RewardUIType.SpeedUp);// 加速卡界面


        _isInvite = (type == RewardUIType.Diamond_Invite);

        _isNormalD = (type == RewardUIType.Diamond_Normal);

        _isOffline = (type == RewardUIType.OffLine_Coin);//离线金币返回奖励界面

        _isFreeC = (type == RewardUIType.Free_Coin);//免费 金币奖励界面

        _isApprentice = (type == RewardUIType.Diamond_Apprentice);//徒弟挑战奖励界面

        _isNewFish = (type == RewardUIType.NewFish);
        // Offline rewards get a 65% opaque backdrop; every other type gets fully opaque black.
        if (_isOffline)
        {
            _imgBg.color = new Color(0, 0, 0, 0.65f);
        }
        else
        {
            _imgBg.color = Color.black;
        }
        _objRDCase.SetActive(false);
        _objRDNCoin.SetActive(_isNormalC || _isOffline);
        _objRDSpeed.SetActive(_isSpeed);
        _objRDDiamond.SetActive(_isInvite || _isNormalD || _isApprentice);
        _objRDLargeCoin.SetActive(_isFreeC);
        _objRDLottery.SetActive(_isLotteryType);
        _objRDFish.SetActive(_isNewFish);
        // Person info appears for normal coin or diamond rewards, but not when the reward comes
        // from a lottery draw.
        _objPersonInfo.SetActive((_isNormalC || _isNormalD) && !_isLottery);
        _objCoinIcon.enabled = (_isNormalC || _isOffline || _isFreeC);
        _objDiaIcon.enabled = (_isNormalD||_isNewFish);
        _objLotIcon.SetActive(_isLotteryType);
        // In lottery mode the normal count panel shows for every type except SpeedUp, which uses
        // _objSpeed instead.
        _objNormalCt.SetActive((_isNormalC || _isOffline || _isFreeC || _isNormalD || (_isLottery&&!_isSpeed)||_isNewFish));
        _objSpeed.SetActive(_isSpeed);
        _objInvite.SetActive(_isInvite);
        _objApprentice.SetActive(_isApprentice);
        // Doubling needs both the caller's isDouble flag and one of the listed types; Free_Coin
        // uses _btnFree instead.
        _btnGain.SetActive(_isMayDouble&&(_isNormalC || _isSpeed || _isNormalD || _isOffline || _isInvite||_isNewFish));
        _btnFree.SetActive(_isFreeC);
        _btnDetail.SetActive(_isApprentice);
        _btnLottery.SetActive(_isLottery);
        // A Lottery type opened through SetUIProperties matches no branch here, so the title keeps
        // whatever text it had before.
        if (_isNormalC || _isNormalD||_isLottery || _isSpeed || _isInvite)
        {
            _txtTitle.text = REWARD_TITLE_GET;
        }
        else if (_isOffline)
        {
            _txtTitle.text = REWARD_TITLE_OFFLINE;
        }
        else if (_isFreeC)
        {
            _txtTitle.text = REWARD_GET_INTRO_FREE;
        }
        else if (_isNewFish)
        {
            _txtTitle.text = "获得合成奖励";
        }
        else if (_isApprentice)
        {
            _txtTitle.text = REWARD_TITLE_GET;
            _txtApDiamondCount.text = normalCount.ToString();
            _txtApDesc.text = _appDesc;
            _txtDefeat.text = StringUtils.Format(APPRENTICE, _defeatPer);
        }
        // These texts are filled for every type, whether or not their objects are visible.
        _txtDiamondCount.text = normalCount.ToString();
        _txtRDCount.text = StringUtils.Format("x{0}",MiscUtils.GetDataUnit(normalCount));
        // Example: 600 seconds gives 10 minutes; since the division is on a double, 90 seconds
        // gives 1.5.
        _txtSpeed.text = StringUtils.Format("游泳速度翻倍，持续{0}分钟", _rewardNormalCount / 60);
        // Example: dCount 12345 becomes 1.2345, rounded to 1.23.
        _txtMoney.text = StringUtils.Format(MONEY, dCount, System.Math.Round(dCount/ 10000.0,2));
        // The fish icon is always reloaded from the player's highest fish level, using the
        // "yu{0}_a" name pattern, regardless of type.
        _objRDFish.GetComponent<Image>().sprite = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a",UserInfoModel.Instance.MaxFishLevel));
        // In check mode both ad buttons are hidden and the money line drops the converted amount,
        // showing only the count.
        if (UserInfoModel.IsInCheck)
        {
            _btnFree.SetActive(false);
            _btnGain.SetActive(false);
            _txtMoney.text = StringUtils.Format("{0}", dCount);
        }
    }
    public void SetCombineFishId(int fishId) {
        _fishId = fishId;
    }
    /// <summary>
    /// Converts the ad area into screen pixels measured from the top-left corner, for the native ad
    /// calls in Open.
    /// </summary>
    public Rect CalcuAdViewRect(RectTransform rt)
    {
        Camera uiCamera = Camera.main;

        // The parent matrix always comes from _traAd, so rt gives correct results only when it
        // shares _traAd's parent.
        Matrix4x4 localToWorldMatrix = _traAd.parent.localToWorldMatrix;

        // p1 is the bottom-left and p2 the top-right corner of rt, in the parent's local space.
        Vector2 p1 = new Vector2(rt.localPosition.x - (rt.rect.width / 2), rt.localPosition.y - rt.rect.height * 0.5f);
        Vector2 p2 = new Vector2(rt.localPosition.x + (rt.rect.width / 2), rt.localPosition.y + (rt.rect.height / 2));

        p1 = uiCamera.WorldToScreenPoint(localToWorldMatrix.MultiplyPoint(p1));
        p2 = uiCamera.WorldToScreenPoint(localToWorldMatrix.MultiplyPoint(p2));

        // The Rect fields hold the left, top, right and bottom edges rather than a size. Example:
        // screen height 1920, p1 (100,300), p2 (980,700) gives x 100, y 1220, width 980, height
        // 1620.
        var x = (int)(p1.x );
        var y = (int)(Screen.height - p2.y );
        var width = (int)(p2.x);
        var height = (int)(Screen.height - p1.y);

        return new Rect(x, y, width, height);
    }
}
