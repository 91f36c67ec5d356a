/*
 * One day cell of the seven-day sign-in row. Init stores the day, status, label, reward and
 * mystery flag, then redraws. The redraw shows one of three buttons by status and pulses the Reach
 * button in an endless scale loop. Clicking that button plays a video ad. On completion it posts
 * the double request with the user id, and on a validated reply it credits this day's reward,
 * marks the cell Doubled and redraws. TaskUI re-inits the cells on each sign refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UGUI;
using DG.Tweening;
using LitJson;
using UnityEngine.Networking;
using Utils;

public class TaskUI_SignItem : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnUnReach;
    [SerializeField]
    private GameObject _btnDouble;
    [SerializeField]
    private GameObject _btnReach;
    [SerializeField]
    private GameObject _btnMister;
    [SerializeField]
    private Text _txtRdCount;
    [SerializeField]
    private Text _txtDays;

    public SignStatus ItemStatus;
    public int Id;
    public int RewardCount;

    private string _daysStr = string.Empty;
    private bool _isMister;
    /// <summary>
    /// Holds the running pulse so the next RefreshView can kill it before deciding whether to start
    /// another.
    /// </summary>
    private Sequence _anim;

    public void Awake()
    {
        BindListener();
    }

    public void Init(int id, SignStatus status, string days, int reward, bool isMister)
    {
        ItemStatus = status;
        Id = id;
        RewardCount = reward;
        _daysStr = days;
        _isMister = isMister;
        RefreshView();
    }

    public void RefreshView()
    {
        // One pulse at a time, and none once the day is doubled.
        if (_anim != null)
        {
            _anim.Kill();
        }
        if (ItemStatus == SignStatus.Reach)
        {
            Sequence anim = DOTween.Sequence();
            // -1 loops forever. Each loop scales the button up to 1.2 and back to 1, one second in
            // total.
            anim.SetLoops(-1);
            anim.Append(_btnDouble.transform.DOScale(1.2f, 0.5f));
            anim.Append(_btnDouble.transform.DOScale(1f, 0.5f));
            _anim = anim;
        }

        _btnUnReach.SetActive(ItemStatus == SignStatus.UnReach);
        _btnDouble.SetActive(ItemStatus == SignStatus.Reach);
        _btnReach.SetActive(ItemStatus == SignStatus.Doubled);
        // The mystery marker shows only while the day is still unreached.
        _btnMister.SetActive(_isMister && ItemStatus == SignStatus.UnReach);

        _txtRdCount.text = StringUtils.Format("+{0}", RewardCount);
        // For the mystery day the reward text is replaced, so RewardCount is not shown.
        if (_isMister)
        {
            _txtRdCount.text = "神秘大礼";
        }

        // Relies on enum order: Reach (1) and Doubled (2) both show the signed label, and UnReach
        // (0) shows the day text.
        if (ItemStatus >= SignStatus.Reach)
        {
            _txtDays.text = "已签";
        }
        else
        {
            _txtDays.text = _daysStr;
        }

        // Runs after the status toggle above, so IsInCheck hides the double button even for a
        // Reach cell.
        if (UserInfoModel.IsInCheck)
        {
            _btnDouble.SetActive(false);
        }
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnDouble).onClick = DoubleClick;
    }
    #region 方法
    private void DoubleClick(GameObject go)
    {
        // The result arrives in DoubleCallback; only isComplete true sends the request.
        ADManager.Instance.ShowVideoAd(DoubleCallback);
    }

    private void DoubleCallback(bool isComplete)
    {
        if (isComplete)
        {
            NetworkUtils.SendHttpPostRequest("https://service.example/api/coin/signDouble",NetworkUtils.GetParamSrc("uid",UserInfoModel.Instance.UserId), DoubleRequestCallback,true);
        }
    }

    private void DoubleRequestCallback(UnityWebRequest uwr)
    {
        try
        {
            JsonData json = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                TipManager.Instance.OpenTips(ConstantUtils.DoubleRewardTip);
                //! 翻倍砖石

                UserInfoModel.Instance.AddDiamonds(RewardCount);
                // The status change is local; the next TaskUI refresh re-inits the cell from its
                // own state.
                ItemStatus = SignStatus.Doubled;
                RefreshView();
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }
    #endregion
}

public enum SignStatus
{
    /// <summary>
    /// Values are ordered so that a comparison such as status &gt;= Reach means reached or doubled.
    /// </summary>
    UnReach = 0,
    Reach = 1,
    Doubled = 2,
}
