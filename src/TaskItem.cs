/*
 * Shows one task or achievement row and handles claiming its reward. Init binds the row to a
 * TaskModel and reads current progress from UserInfoModel. SetData later sets status and progress,
 * and RefreshView turns TaskStatus into the labels and markers that show. A click on a claimable
 * row posts a receive request; on success the reward is added to the user model and the row is
 * marked claimed. A reward window opens in every case except non-coin achievement rewards, and its
 * double choice can post a second request that adds the same amount again.
 */
using System;
using System.Collections.Generic;
using LitJson;
using galbetia.network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TaskItem : MonoBehaviour
{
    /// <summary>
    /// TaskStatus values: 0 not reached, 1 claimable, 2 claimed.
    /// </summary>
    public const int UnArrive = 0;
    public const int Arrived = 1;
    public const int Getted = 2;

    /// <summary>
    /// Coin and diamond rewards get icons. When claimed, coins take the coin path, and every other
    /// value, puzzle included, takes the diamond path.
    /// </summary>
    public const int RewardCoin = 1;
    public const int RewardDiamond = 2;
    public const int RewardPuzzle = 3;

    /// <summary>
    /// Achievements with non-coin rewards show a tip instead of the reward window when claimed.
    /// </summary>
    public const int TypeTask = 1;
    public const int TypeAchivement = 2;

    [SerializeField] private GameObject _btnOperate;
    [SerializeField] private GameObject _objIconCoin;
    [SerializeField] private GameObject _objIconDia;
    [SerializeField] private GameObject _objIconCoinTiny;
    [SerializeField] private GameObject _objIconDiaTiny;
    [SerializeField] private GameObject _objReceived;
    [SerializeField] private GameObject _objGet;

    [SerializeField] private Slider _slidTaskProgress;

    [SerializeField] private Text _txtTaskString;
    [SerializeField] private Text _txtTaskReward;
    [SerializeField] private Text _txtTaskProgress;
    [SerializeField] private Text _txtUnArrive;
    [SerializeField] private Text _txtArrived;
    [SerializeField] private Text _txtGetted;

    /// <summary>
    /// Set only by SetData and by a successful claim, so it stays 0 (not reached) until one of
    /// these runs.
    /// </summary>
    public int TaskStatus;

    private TaskUI _ui;
    /// <summary>
    /// The task id posted with both the receive and the double requests.
    /// </summary>
    public int _id;

    /// <summary>
    /// Holds the UnlockLevel target that Init takes out of the model before setting CondValue to 1.
    /// </summary>
    private int _condUnlockLevel;

    public int Type
    {
        get { return _model.Type; }
    }

    /// <summary>
    /// Writes through to the model, so later views and claims use the new amount.
    /// </summary>
    public double RewardCount
    {
        set { _model.RewardCount = value; }
    }

    private TaskModel _model;

    public void Init(TaskUI ui, TaskModel model)
    {
        _ui = ui;
        _id = model.Id;
        _model = model;
        // UnlockLevel tasks become a yes-or-no goal. The model's own CondValue is overwritten with
        // 1, so any other holder of this model sees 1 too, and progress shows as 0/1 or 1/1.
        if (_model.TaskTyped == TaskType.UnlockLevel)
        {
            _condUnlockLevel = _model.CondValue;
            _model.CondValue = 1;
        }

        _objIconCoin.SetActive(_model.RewardType == RewardCoin);
        _objIconDia.SetActive(_model.RewardType == RewardDiamond);
        _objIconCoinTiny.SetActive(_model.RewardType == RewardCoin);
        _objIconDiaTiny.SetActive(_model.RewardType == RewardDiamond);

        _txtTaskString.text = _model.Desc;
        var rate = UserInfoModel.Instance.GetTaskRate(_model.TaskTyped);
        _slidTaskProgress.maxValue = _model.CondValue;
        _slidTaskProgress.value = rate;

        _txtTaskProgress.text = "{0}/{1}".Format(rate, _model.CondValue);
        BindListener();
        RefreshView();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnOperate, true).onClick = OperateClick;
    }

    private void RefreshView()
    {
        // Statuses 0, 1 and 2 each show one label. Claimed also shows the received mark, and
        // claimable shows the get mark; any other status shows none of them.
        _txtUnArrive.gameObject.SetActive(TaskStatus == UnArrive);
        _txtArrived.gameObject.SetActive(TaskStatus == Arrived);
        _txtGetted.gameObject.SetActive(TaskStatus == Getted);
        _objReceived.gameObject.SetActive(TaskStatus == Getted);
        _objGet.gameObject.SetActive(TaskStatus == Arrived);
        // Coin amounts go through GetDataUnit for display; other rewards print the raw number.
        _txtTaskReward.text = _model.RewardType == RewardCoin
            ? MiscUtils.GetDataUnit(_model.RewardCount)
            : _model.RewardCount.ToString();
    }

    public void SetData(bool isDouble, int number, int status)
    {
        TaskStatus = status;
        // The slider clamps to CondValue, and the text caps the count too: number 7 with CondValue
        // 5 shows 5/5.
        _slidTaskProgress.value = number;
        _txtTaskProgress.text = "{0}/{1}".Format((number > _model.CondValue ? _model.CondValue : number),
            _model.CondValue);
        RefreshView();
    }

    public void SetData(int status)
    {
        TaskStatus = status;
        // Progress is all or nothing: 0 for not reached and 1 otherwise, which matches the
        // CondValue of 1 that Init gives UnlockLevel tasks.
        var rate = status == UnArrive ? 0 : 1;
        _slidTaskProgress.value = rate;
        _txtTaskProgress.text = "{0}/{1}".Format(rate, _model.CondValue);
        RefreshView();
    }


    private void OperateClick(GameObject go)
    {
        // Clicks in any other state do nothing, so a claimed row cannot be claimed again from
        // here.
        if (TaskStatus == Arrived)
        {
            TaskReceiveRequest();
        }
    }

    private void TaskReceiveRequest()
    {
        var dic = new Dictionary<string, string>();
        dic.Add("uid", UserInfoModel.Instance.UserId);
        dic.Add("id", _id.ToString());
        MiscUtils.LogDictionary(dic);

        Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/task/receive", Utils.NetworkUtils.GetParamSrc(dic),
            RequestTaskReceiveCallback, true);
    }

    private void RequestTaskReceiveCallback(UnityWebRequest uwr)
    {
        try
        {
            JsonData d = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref d))
            {
                // The row is marked claimed before the reward window opens, and the RefreshView
                // call at the end shows it.
                TaskStatus = Getted;
                if (_model.RewardType == RewardCoin)
                {
                    var ui = UIGF.UIManager.Instance.OpenUiForm<RewardGetUI>();
                    // Coins are added locally as soon as the server accepts, before the window
                    // shows.
                    UserInfoModel.Instance.AddCoins(_model.RewardCount);
                    ui.SetUIProperties(RewardUIType.NormalCoin, _model.RewardCount,
                        UserInfoModel.Instance.CurDiamonds, true, TaskDoubleCallback);
                }
                else
                {
                    // Non-coin amounts are cast to int, which drops any fraction: 2.5 adds 2.
                    UserInfoModel.Instance.AddDiamonds((int)_model.RewardCount);
                    if (_model.Type == TypeAchivement)
                    {
                        TipManager.Instance.OpenTips("已获得奖励");
                    }
                    else
                    {
                        UIGF.UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.Diamond_Normal,
                            _model.RewardCount, UserInfoModel.Instance.CurDiamonds,
                            true, TaskDoubleCallback);
                    }
                }

                RefreshView();
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    private void TaskDoubleCallback(bool isDouble)
    {
        // Declining does nothing; accepting posts the double request with the same task id.
        if (isDouble)
        {
            var dic = new Dictionary<string, string>();
            dic.Add("uid", UserInfoModel.Instance.UserId);
            dic.Add("id", _id.ToString());
            Utils.NetworkUtils.SendHttpPostRequest("https://fish-api.example/api/task/double", Utils.NetworkUtils.GetParamSrc(dic),
                TaskDoubleRequestBack, true);
        }
    }

    private void TaskDoubleRequestBack(UnityWebRequest uwr)
    {
        try
        {
            JsonData d = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (Utils.NetworkUtils.ValidateResponse(ref d))
            {
                TipManager.Instance.OpenTips("已获得翻倍奖励");
                // The extra amount equals RewardCount, so a 500-coin reward ends at 1000 in total
                // once doubled.
                if (_model.RewardType == RewardCoin)
                {
                    UserInfoModel.Instance.AddCoins(_model.RewardCount);
                }
                else
                {
                    UserInfoModel.Instance.AddDiamonds((int)_model.RewardCount);
                }
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }
}
