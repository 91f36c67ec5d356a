/*
 * Runs a prize wheel. Open fetches the remaining and used spin counts. Each spin asks the server
 * for a reward id, looks up that id's GiftType in the Luckywheel table, and rotates the pointer to
 * a matching angle before granting the reward. _isInLottery guards a spin from the request until
 * the tween ends; while it is set, Close does nothing and another click only restarts a 5 s timer
 * that clears the flag. With no spins left, a click opens the invite panel instead. Diamond and
 * extra-spin rewards show a video ad, and the ad callback opens the reward form using _type and
 * _count.
 */
using System.Collections;
using System.Collections.Generic;
using UIGF;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.Networking;
using LitJson;
using UnityEngine.UI;

public class LotteryUI : BaseUIForm
{
    [SerializeField]
    private GameObject _objStartLot;
    [SerializeField]
    private RectTransform _traPointer;
    [SerializeField]
    private Text _txtTimes;
    [SerializeField]
    private LotteryInvitePanel _invitePnl;

    [SerializeField]
    private GameObject _btnInvite,_btnFontInvite,_objInvite;
    /// <summary>
    /// Maps each gift type to the stop angles of its slices on the wheel. Init fills it with Add,
    /// which throws if the keys are already present.
    /// </summary>
    public Dictionary<int, int[]> _dictDegrees = new Dictionary<int, int[]>();
    private Coroutine _coroCheck;

    private bool _isInLottery;  //正在抽奖
    private int _lotteryTimes;  //剩余次数（抽）
    private int _consumeTimes;  //消耗次数（邀请）
    /// <summary>
    /// 1金币 2钻石 3倍速 4抽奖
    /// </summary>
    public const int TypeCoin = 1, TypeDiamond = 2, TypeBuff = 3, TypeLottery = 4;

    public override void Init()
    {
        base.Init();
        var rateCoin = new int[2] { -180, -360 };
        var rateDiamond = new int[4] { -45, -135, -225, -315 };
        var rateBuff = new int[2] { -90, -270 };
        var rateLottery = new int[4] { -45, -135, -225, -315 };

        _dictDegrees.Add(TypeCoin, rateCoin);
        _dictDegrees.Add(TypeDiamond, rateDiamond);
        _dictDegrees.Add(TypeBuff, rateBuff);
        _dictDegrees.Add(TypeLottery, rateLottery);
        BindListener();
    }

    public override void Open()
    {
        base.Open();
        //广告
        ADManager.Instance.RequestVideoAD(VideoScene.QY);
        //请求服务器
        Utils.NetworkUtils.SendHttpPostRequest("https://game-api.example/api/turntable/index", Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), LotteryCallback);
    }

    /// <summary>
    /// 更新界面数据，显示当前抽奖次数信息
    /// </summary>
    private void RefreshView()
    {
        // Shows remaining spins over the total. For example, 2 left and 3 used gives "2/5".
        _txtTimes.text = StringUtils.Format("{0}/{1}", _lotteryTimes, _lotteryTimes + _consumeTimes);
    }

    private void LotteryCallback(UnityWebRequest uwr)
    {
        try {
            var jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref jd)) {
                jd = jd["data"];
                _lotteryTimes = jd.TryGetInt("leftNumber");
                _consumeTimes = jd.TryGetInt("hasNumber");
                RefreshView();
            }
        }
        catch (Exception e) {
            LogUtils.LogError(e.Message, true);
        }
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_objStartLot, true).onClick = LotteryClick;
        UGUIEventListener.Get(_btnFontInvite).onClick = InviteClick;

        _objInvite.SetActive(!UserInfoModel.IsInCheck);
        _btnInvite.SetActive(!UserInfoModel.IsInCheck);
    }

    private void Lottery(int type, double count)
    {
        // Picks one slice angle of the type at random, then a stop point 15 to 29 degrees past it,
        // since the int Range excludes its maximum. For example, endZ=-135 gives a value from -120
        // to -106.
        var randomIndex = UnityEngine.Random.Range(0, _dictDegrees[type].Length);
        var endZ = _dictDegrees[type][randomIndex];
        var randomPlus = UnityEngine.Random.Range(endZ + 15, endZ + 30);

        // Ten full turns backwards to the offset angle, added to the current angle over 5 s.
        _traPointer.DOLocalRotate(new Vector3(0, 0, -3600 + randomPlus - _traPointer.localEulerAngles.z), 5.0f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuint).onComplete = () =>
        {
            _isInLottery = false;
            if (type == TypeCoin)
            {
                var rew=UIManager.Instance.OpenUiForm<RewardGetUI>();
                // Coins are credited as soon as the wheel stops.
                UserInfoModel.Instance.AddCoins(count);
                rew.SetLotteryProperties(RewardUIType.NormalCoin, count);
            }
            else if(type==TypeDiamond)
            {
                //广告
                ADManager.Instance.ShowVideoAd(ADCallback);
                _type = type;
                _count = (int)count;
                // Diamonds are credited before the ad result is known.
                UserInfoModel.Instance.AddDiamonds((int)count);
            }
            else if (type == TypeBuff)
            {
                var rew = UIManager.Instance.OpenUiForm<RewardGetUI>();
                UIManager.Instance.GetExistsUiForm<MainUI>().FishSpeedUp((int)count);
                rew.SetLotteryProperties(RewardUIType.SpeedUp, count);
            }
            else if (type == TypeLottery)
            {
                //广告
                ADManager.Instance.ShowVideoAd(ADCallback);
                _type = type;
                _count = (int)count;
                // The extra spins are usable at once, whatever the ad outcome.
                _lotteryTimes += (int)count;
                RefreshView();
            }
        };
    }

    int _type;
    int _count;
    /// <summary>
    /// Opens the reward form whether or not the ad completed, then requests the next ad for this
    /// scene.
    /// </summary>
    private void ADCallback(bool isComplete)
    {
        var rew = UIManager.Instance.OpenUiForm<RewardGetUI>();
        if (_type == TypeDiamond)
            rew.SetLotteryProperties(RewardUIType.Diamond_Normal, _count);
        else
            rew.SetLotteryProperties(RewardUIType.Lottery, _count);
        //广告
        ADManager.Instance.RequestVideoAD(VideoScene.QY);
    }

    public override void Close()
    {
        // A close request during a spin is ignored rather than queued.
        if (_isInLottery)
        {
            return;
        }
        base.Close();
    }

    private void InviteClick(GameObject go)
    {
        _invitePnl.OpenInvitePanel();
    }

    /// <summary>
    /// 再次进行转盘【分享成功后会调用的接口】
    /// </summary>
    public void LotteryAgain()
    {
        //这边复用原来的逻辑
        LotteryClick(null);
    }

    /// <summary>
    /// Clears the spin flag after 5 s even if the request or tween has not finished.
    /// </summary>
    IEnumerator SetUnlottery()
    {
        yield return WaitforUtils.WaitForSeconds(5f);
        _isInLottery = false;
    }

    private void LotteryClick(GameObject go)
    {
        // A repeated click while spinning restarts the 5 s timer instead of starting another spin.
        if (_isInLottery)
        {
            if (_coroCheck!=null)
            {
                StopCoroutine(_coroCheck);
            }
            _coroCheck = StartCoroutine(SetUnlottery());
            return;
        }

        if (_lotteryTimes <= 0)
        {
            _invitePnl.OpenInvitePanel();
        }
        else
        {
            _isInLottery = true;
            Utils.NetworkUtils.SendHttpPostRequest("https://game-api.example/api/turntable/turntableCoin", Utils.NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), LotteryClickCallback);
        }
    }

    private void LotteryClickCallback(UnityWebRequest uwr)
    {
        try
        {
            var jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref jd))
            {
                // The counts are adjusted locally on a validated response rather than fetched
                // again.
                _lotteryTimes--;
                _consumeTimes++;
                RefreshView();
                jd = jd["data"];
                var rewardId = jd.TryGetInt("rewardId");
                var rewardNum = jd.TryGetInt("rewardNum");
                var rewardJd = Managers.AssetManager.Instance.GetCommonJsonByPath("Luckywheel");
                // Takes the first Luckywheel row whose Id equals the rewardId returned by the
                // server.
                rewardJd = Utils.JsonUtils.MatchJsonDataByKey(rewardJd, rewardId.ToString(), "Id")[0];
                var rewardType = rewardJd.TryGetInt("GiftType");
                Lottery(rewardType, rewardNum);
                // The flag is cleared when the 5 s tween ends, so Close and another spin wait for it.
                return;
            }
        }
        catch (Exception e)
        {
            // Any failure here falls through to clearing the flag below, so the wheel can be spun
            // again.
            LogUtils.LogError(e.Message, true);
        }
        // No spin started, so the wheel is free again at once.
        _isInLottery = false;
    }
}
