/*
 * Task and sign-in window. Init builds task models from the local task table and sign rewards from
 * the signin table, then spawns one TaskItem per model and seven sign cells. Each Open rebuilds
 * the models and posts a sign request and a task request with the user id. The sign reply fills
 * the four sign fields, credits diamonds and redraws the sign row. The task reply updates daily
 * items from its first element and target items from its second. While today is unsigned, a reward
 * window opens whose completion posts the double request.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using UGUI;
using LitJson;
using System.Collections.Generic;
using UnityEngine.Events;
using UIGF;
using DG.Tweening;
using Managers;
using Utils;

public class TaskUI : BaseUIForm
{
    [SerializeField]
    private Slider _slidSign;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private TaskUI_SignItem _prefSignItem;
    [SerializeField]
    private RectTransform _traSignPanel;
    [SerializeField]
    private TaskItem _prefTaskItem;
    [SerializeField]
    private RectTransform _traTaskPnl;
    [SerializeField]
    private RectTransform _traAchievePnl;

    [SerializeField]
    private Image _tabTask;
    [SerializeField]
    private Image _tabArchieve;
    [SerializeField]
    private GameObject _tabTask_di;
    [SerializeField]
    private GameObject _tabArchieve_di;
    [SerializeField]
    private GameObject _objTaskPanel;
    [SerializeField]
    private GameObject _objArchiPanel;

    [SerializeField]
    private Text _txtTask;
    [SerializeField]
    private Text _txtArchieve;
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _selectColor = Color.white;

    /// <summary>
    /// Created once in InitTask; later refreshes update these items in place by index instead of
    /// re-creating them.
    /// </summary>
    private List<TaskItem> _lstTaskItems = new List<TaskItem>();//! 仅为UI显示
    private List<TaskUI_SignItem> _lstSignItems = new List<TaskUI_SignItem>();//! 仅为UI显示

    private bool _isSignedToday = false;//! 今天是否签到了
    private int _sequenceSignDays = 0;//! 当前连续签到的天数
    private bool _isDoubleToday = false;//! 今天是否已翻倍
    private int _rewardCount = 0;//! 砖石奖励数量

    /// <summary>
    /// Keyed by the table Id and rebuilt on every Open, so a duplicate Id in the table makes
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, TaskModel> _dictTaskModel = new Dictionary<int, TaskModel>();

    /// <summary>
    /// Index i holds the reward for day i+1, followed by one extra entry appended in
    /// GetAllSignModels.
    /// </summary>
    private List<int> _lstSignRewards = new List<int>();//! 具体每一天签到对应的砖石奖励数量

    /// <summary>
    /// Cached after the first load, so later calls to GetAllTaskModels parse the same table again
    /// without reloading it.
    /// </summary>
    private JsonData _jsonTask;
    private JsonData _jsonSign;
    public override void Init()
    {
        base.Init();

        BindListener();

        // Models and rewards must exist before InitTask and InitSign, which read _dictTaskModel
        // and _lstSignRewards.
        GetAllTaskModels();

        GetAllSignModels();

        InitTask();

        InitSign();
    }

    public override void Open()
    {
        base.Open();

        // 更新任务内容
        GetAllTaskModels();

        // Neither callback reads what the other writes, so the result is the same whichever reply
        // returns first.
        RequestSign();
        RequestTask();
    }
    #region net
    /// <summary>
    /// 签到请求
    /// </summary>
    private void RequestSign()
    {
        NetworkUtils.SendHttpPostRequest("https://service.example/api/coin/sign", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RequestSignCallback,true);
    }

    private void RequestSignCallback(UnityWebRequest uwr)
    {
        try
        {
            // A parse failure or a bad field lands in the catch, which only logs. Any fields set
            // before the failure keep their new values, and RefreshSign is not reached.
            JsonData json = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref json))
            {
                // ValidateResponse takes json by ref, and the payload is read from its data member
                // afterwards.
                json = json["data"];
                _isSignedToday = json.TryGetBool("is_signed");//! 今天是否签到了
                _sequenceSignDays = json.TryGetInt("days");//! 当前连续签到的天数
                _isDoubleToday = json.TryGetBool("isDouble");//! 今天是否已翻倍
                _rewardCount = json.TryGetInt("diamond");//! 砖石奖励数量

                //! 新增砖石
                UserInfoModel.Instance.AddDiamonds(_rewardCount);

                // RefreshSign runs only after all four fields are set, because it reads each of
                // them.
                RefreshSign();
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }
    /// <summary>
    /// 任务和签到
    /// </summary>
    private void RequestTask()
    {
        NetworkUtils.SendHttpPostRequest("https://service.example/api/task/index", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RequestTaskCallback,true);
    }

    private void RequestTaskCallback(UnityWebRequest uwr)
    {
        // Stays null when validation fails or parsing throws; the check after the catch then skips
        // the redraw.
        JsonData json = null;
        try
        {
            JsonData response = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref response))
            {
                json = response["data"];
                // Makes the payload indexable by position for the two calls below. Element 0 feeds
                // the daily tasks and element 1 the target tasks.
                json.SetJsonType(JsonType.Array);
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }

        if (json == null)
            return;

        //! 刷新界面
        RefreshTask(json[0]);
        // Each refresh reads its element's own data member, so the reply nests a data member
        // inside each element.
        RefreshAchieve(json[1]);
    }
    #endregion

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose).onClick = CloseClick;
        UGUIEventListener.Get(_tabTask.gameObject).onClick += TaskClick;
        UGUIEventListener.Get(_tabArchieve.gameObject).onClick += ArchieveClick;
    }

    private void CloseClick(GameObject go)
    {
        Close();
    }

    #region 任务接口
    private void InitTask()
    {
        // Daily tasks go under the task panel and every other type under the achievement panel, in
        // the dictionary's enumeration order.
        foreach (var item in _dictTaskModel.Values)
        {
            TaskItem temp;
            if (item.Type == (int)TaskType.Day)
            {
                temp = Instantiate(_prefTaskItem, _traTaskPnl);
            }
            else
            {
                temp = Instantiate(_prefTaskItem, _traAchievePnl);
            }

            temp.Init(this, item);

            _lstTaskItems.Add(temp);
        }
    }
    #endregion

    #region 签到
    private void InitSign()
    {
        // With count 0, day 1 is Reach and days 2 to 7 are UnReach. With count 3, days 1 to 3 are
        // Doubled, day 4 is Reach and days 5 to 7 are UnReach.
        int count = _sequenceSignDays;

        _slidSign.value = count;
        for (int i = 1; i <= 7; i++)
        {
            SignStatus status;
            if (i <= count)
            {
                status = SignStatus.Doubled;
            }
            else if (i > count + 1) // 之后的日子不能领
            {
                status = SignStatus.UnReach;
            }
            else
            {
                status = SignStatus.Reach;
            }

            var item = Instantiate(_prefSignItem, _traSignPanel);
            // The reward for day i comes from index i-1, so _lstSignRewards needs at least seven
            // entries. The last flag marks day 7 as the mystery-gift cell.
            item.Init(i, status, StringUtils.Format("{0}天", i), _lstSignRewards[i - 1], i == 7);

            _lstSignItems.Add(item);
        }
    }

    private void RefreshSign()
    {
        _slidSign.value = _sequenceSignDays;
        // Here the day equal to the streak is Doubled or Reach depending on _isDoubleToday,
        // whereas InitSign treats that day as Doubled. For example, a streak of 3 without doubling
        // gives days 1 and 2 Doubled, day 3 Reach and days 4 to 7 UnReach.
        for (int i = 1; i <= _lstSignItems.Count; i++)
        {
            var signItem = _lstSignItems[i - 1];
            SignStatus status;

            if (i == _sequenceSignDays)
            {
                if (_isDoubleToday)
                {
                    status = SignStatus.Doubled;
                }
                else
                {
                    status = SignStatus.Reach;

                    //! 请求视频
                    ADManager.Instance.RequestVideoAD(VideoScene.Double);
                }
            }
            else if (i < _sequenceSignDays)
            {
                status = SignStatus.Doubled;
            }
            else
            {
                status = SignStatus.UnReach;
            }

            signItem.Init(i, status, StringUtils.Format("{0}天", i), _lstSignRewards[i - 1], i == 7);
        }

        // Opens the reward window whenever the reply says today isn't signed. The window's
        // callback, SignDouble, posts the double request only on completion.
        if (false == _isSignedToday)
        {
            // Passes the reward count and the current diamond total, with SignDouble as the
            // completion handler.
            UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.Diamond_Normal, _rewardCount, UserInfoModel.Instance.CurDiamonds, true, SignDouble);
        }
    }
    /// <summary>
    /// 签到命令
    /// </summary>
    /// <param name="isComplete"></param>
    private void SignDouble(bool isComplete)
    {
        // When isComplete is false nothing is sent, and the sign state stays as the last reply
        // left it.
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
                UserInfoModel.Instance.AddDiamonds(_rewardCount);

                // Both flags are set locally so that RefreshSign shows today as Doubled and
                // doesn't reopen the reward window, without waiting for another sign reply.
                _isDoubleToday = true;
                _isSignedToday = true;

                RefreshSign();
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);

        }
    }
    #endregion

    #region 刷新任务
    private void RefreshTask(JsonData data)
    {
        if (data == null)
            return;

        // Rebinds data to the element's inner list, which MatchJsonDataByKey searches.
        data = data["data"];
        for (int i = 0; i < _lstTaskItems.Count; i++)
        {
            if (_lstTaskItems[i].Type == (int)TaskType.Day)
            {
                // Finds the reply entries whose id equals this item's _id and uses the first
                // match.
                var json = JsonUtils.MatchJsonDataByKey(data, _lstTaskItems[i]._id.ToString(), "id", true)[0];
                var tempBool = json.TryGetBool("double");//! 是否双倍红包
                var tempNumber = json.TryGetString("number");
                // A number of false reads as 0; anything else is parsed as an int, so "3" gives 3.
                var tempInt = tempNumber.ToLower().Equals("false") ? 0 : int.Parse(tempNumber);//! 交互数量
                var tempStatus = json.TryGetInt("status");//! 任务状态

                //! 服务器的返回仅包含这三个日常数据
                _lstTaskItems[i].SetData(tempBool, tempInt, tempStatus);

                //! 奖励数量以本地表格为准
                _lstTaskItems[i].RewardCount = _dictTaskModel[_lstTaskItems[i]._id].RewardCount;
            }
        }
    }

    private void RefreshAchieve(JsonData data)
    {
        if (data == null)
            return;

        data = data["data"];
        for (int i = 0; i < _lstTaskItems.Count; i++)
        {
            if (_lstTaskItems[i].Type == (int)TaskType.Target)
            {// 成长任务
                var json = JsonUtils.MatchJsonDataByKey(data, _lstTaskItems[i]._id.ToString(), "id", true)[0];
                var tempStatus = json.TryGetInt("status");//! 任务状态

                // Target items get only a status; no reward count is copied back to them here.
                _lstTaskItems[i].SetData(tempStatus);
            }
        }
    }
    #endregion

    private void TaskClick(GameObject go)
    {
        // Shows the task panel and its underlay, clears the task tab image and gives its text the
        // selected colour.
        _objTaskPanel.SetActive(true);
        _objArchiPanel.SetActive(false);

        _tabTask_di.SetActive(true);
        _tabArchieve_di.SetActive(false);

        _tabTask.color = Color.clear;
        _tabArchieve.color = Color.white;

        _txtTask.color = _selectColor;
        _txtArchieve.color = _normalColor;
    }

    private void ArchieveClick(GameObject go)
    {
        // Mirrors TaskClick with the panels, underlays and colours swapped.
        _objTaskPanel.SetActive(false);
        _objArchiPanel.SetActive(true);

        _tabTask_di.SetActive(false);
        _tabArchieve_di.SetActive(true);

        _tabTask.color = Color.white;
        _tabArchieve.color = Color.clear;

        _txtTask.color = _normalColor;
        _txtArchieve.color = _selectColor;
    }
    // 从配置表中获取所有的任务数据
    private void GetAllTaskModels()
    {
        // Clearing first lets the rebuild on each Open replace entries instead of failing on
        // duplicate keys in Add.
        _dictTaskModel.Clear();

        // The table is loaded once; only the parsed models are rebuilt.
        _jsonTask = _jsonTask ?? Managers.AssetManager.Instance.GetCommonJsonByPath("task");
        foreach (JsonData item in _jsonTask)
        {
            TaskModel model = new TaskModel();
            model.Id = item.TryGetInt("Id");
            model.Type = item.TryGetInt("Type");
            model.Desc = item.TryGetString("Desc");
            // Condition and Gift are dash-separated type and value strings. For example, Condition
            // 2-5 gives TaskTyped 2 and CondValue 5.
            GetTaskType(ref model.TaskTyped, ref model.CondValue, item.TryGetString("Condition"));
            GetRewardType(ref model.RewardType, ref model.RewardCount, item.TryGetString("Gift"));

            _dictTaskModel.Add(model.Id, model);
        }
    }

    private void GetTaskType(ref TaskType type, ref int condValue, string str)
    {
        // A string without a dash, including the empty default for a missing key, logs an error
        // and leaves both ref values at the model's defaults.
        if (!str.Contains("-"))
        {
            LogUtils.LogError("Task Config Error");
            return;
        }

        // Only the first two pieces are read, so 1-2-3 gives type 1 and value 2.
        var split = str.Split('-');

        type = (TaskType)int.Parse(split[0]);

        condValue = int.Parse(split[1]);
    }

    private void GetRewardType(ref int type, ref double count, string str)
    {
        if (!str.Contains("-"))
        {
            LogUtils.LogError("Task Config Error");
            return;
        }

        var split = str.Split('-');
        type = int.Parse(split[0]);
        // The *Goldcoin case must be checked first because that text also contains Goldcoin. With
        // a price of 200, 30*Goldcoin gives 6000, plain Goldcoin gives 200, and any other value is
        // parsed as an int.
        if (split[1].Contains("*Goldcoin")) // 购买炮台的奖励 比如：30*Goldcoin
        {
            int tempInt = int.Parse(split[1].Replace("*Goldcoin", string.Empty));
            count = tempInt * GameManager.Instance.GetFishCurMaxOrigiPrice();
        }
        else if (split[1].Contains("Goldcoin")) // 买子弹的奖励 Goldcoin
        {
            count = GameManager.Instance.GetFishCurMaxOrigiPrice();
        }
        else
        {
            count = int.Parse(split[1]);
        }
    }

    public TaskModel GetTaskInfoById(int id)
    {
        // Throws KeyNotFoundException for an id not in the current table.
        return _dictTaskModel[id];
    }

    private void GetAllSignModels()
    {
        // Rewards load only once; later calls return straight away.
        if (_lstSignRewards.Count > 0)
        {
            return;
        }

        // 获取签到配置表
        _jsonSign = Managers.AssetManager.Instance.GetCommonJsonByPath("signin");
        foreach (JsonData item in _jsonSign)
        {
            _lstSignRewards.Add(item.TryGetInt("Diamond"));
        }

        // The list ends up one longer than the table, so a seven-row table yields eight entries
        // with 500 at index 7.
        _lstSignRewards.Add(500);//! 多加一天，用来判断第七天是否领取神秘大礼
    }
}
