/*
 * Builds the mining panel from the "mining" config and keeps it in step with the server's mining
 * state. Init loads one MineModel per config entry and creates one MineItem for each. Every Open
 * posts the user id to the mining index endpoint, and the callback pushes each item's count, start
 * time, interval and reward into that item. If an item has a start time with time still left,
 * StartMine runs the countdown and a coroutine that moves the fish until the timer's end action
 * resets the panel. StartMine indexes items and tiny-mine sprites by id - 1, so ids are expected
 * to run 1, 2, 3 in item order.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections;
using UIGF;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;
using LitJson;
using UnityEngine.Networking;

public class MineUI : BaseUIForm
{

    [SerializeField]
    private Text _txtRest;
    [SerializeField]
    private GameObject _txtMine;
    [SerializeField]
    private MineItem _prefMineItem;
    [SerializeField]
    private RectTransform _traMinePanl;
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private RectTransform _traFish;
    [SerializeField]
    private RectTransform _traLB;
    [SerializeField]
    private RectTransform _traRT;
    [SerializeField]
    private Image _imgTinyMine;
    [SerializeField]
    private Sprite[] _lstTinyMineSpr;

    [SerializeField]
    private Timer _timerMine;

    /// <summary>
    /// One entry per config model, in the order InitMine created them; StartMine and the timer end
    /// action reach an item by id - 1.
    /// </summary>
    private List<MineItem> _lstItems = new List<MineItem>();
    /// <summary>
    /// Handle of the running SetMinePos coroutine, null until the first StartMine.
    /// </summary>
    private Coroutine _coroMinePos;

    //钻石矿配置
    private Dictionary<int, MineModel> _dictMineModels = new Dictionary<int, MineModel>();

    private JsonData _jsonMine;

    /// <summary>
    /// GetAllMineModels must run before InitMine, because InitMine only walks the models already in
    /// _dictMineModels.
    /// </summary>
    public override void Init()
    {
        base.Init();
        BindListener();
        GetAllMineModels();
        InitMine();
    }

    public override void Open()
    {
        base.Open();
        // The server state is fetched again on every Open, so the items and the timer reflect the
        // latest mining status each time the panel is shown.
        RequestMineInfo();
        ADManager.Instance.RequestVideoAD(VideoScene.Double);
    }

    public override void Close()
    {
        base.Close();
        // This also stops the fish movement coroutine started by StartMine.
        StopAllCoroutines();
    }


    private void RequestMineInfo()
    {
        NetworkUtils.SendHttpPostRequest("https://api.fishgame.example/api/mining/index",
            NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId),
            RequestMineInfoCallback);
    }

    private void RequestMineInfoCallback(UnityWebRequest uwr)
    {
        bool isEmpty = true;
        string str = uwr.downloadHandler.text;
        Debug.Log(str);
        long mineBeginTime = 0;
        int timeInterval = 0;
        int mineId = 0;
        JsonData data = null;
        // A parse or validation failure leaves data null, which skips the item update.
        try
        {
            data = JsonMapper.ToObject(str);
            if (NetworkUtils.ValidateResponse(ref data))
            {
                data = data["data"];
            }
            else
            {
                data = null;
            }
        }
        catch (Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        if (data != null)
        {
            // Each item's id, as a string, is the key of its entry in the response's data object.
            for (int i = 0; i < _lstItems.Count; i++)
            {
                string key = _lstItems[i]._id.ToString();
                string beginTimeStr = data[key].TryGetString("beginTime");
                // The literal "false" means the mine is idle and maps to 0; any other value is
                // parsed as a number, e.g. "1000" gives 1000.
                long beginTime = beginTimeStr.ToLower() == "false" ? 0 : long.Parse(beginTimeStr);

                int leftNumber = data[key].TryGetInt("leftNumber");
                int interval = data[key].TryGetInt("TimeInterval");
                double reward = data[key].TryGetDouble("reward");
                // If several items report a start time, the last one in list order decides which
                // mine the panel shows as running.
                if (beginTime > 0)
                {
                    isEmpty = false;
                    mineBeginTime = beginTime;
                    timeInterval = interval;
                    mineId = i;
                }
                _lstItems[i].SetData(leftNumber, beginTime, interval, reward);
            }
        }
        if (!isEmpty)
        {
            // Seconds left are the interval minus the time since the start. For example, start
            // 1000, now 1600 and interval 3600 give dtime 600 and left 3000, which is passed to
            // StartMine.
            int dtime = (int)(DateUtils.GetCurTimeStamp() - mineBeginTime);
            int left = timeInterval - dtime;
            if (left > 0)
            {
                StartMine(_lstItems[mineId]._id, left);
            }
            else
            {
                // A run whose interval has already passed is shown as idle rather than started
                // with a zero or negative time.
                isEmpty = true;
            }
        }
        // Exactly one of the mining text and the rest text is visible, and the timer is visible
        // only while mining.
        _txtMine.gameObject.SetActive(!isEmpty);
        _txtRest.gameObject.SetActive(isEmpty);
        _timerMine.gameObject.SetActive(!isEmpty);
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose).onClick = CloseClick;
    }

    private void CloseClick(GameObject go)
    {
        Close();
    }

    /// <summary>
    /// Returns the panel to its idle look. It stops the fish coroutine and closes and hides the
    /// timer, then shows the rest text again.
    /// </summary>
    private void MineComplete()
    {
        _txtMine.SetActive(false);
        if (_coroMinePos != null)
        {
            StopCoroutine(_coroMinePos);
        }
        _imgTinyMine.gameObject.SetActive(false);
        _timerMine.CloseTimer(true);
        _timerMine.gameObject.SetActive(false);
        _txtRest.gameObject.SetActive(true);
    }

    /// <summary>
    /// 初始化界面
    /// </summary>
    private void InitMine()
    {
        //遍历每一个矿
        foreach (MineModel mine in _dictMineModels.Values)
        {
            MineItem item = Instantiate(_prefMineItem, _traMinePanl);
            //判断类型
            if (mine.Time > 1000)
            {
                mine.RewardType = MineItem.RewardDiamond;
            }
            else
            {
                mine.RewardType = MineItem.RewardCoin;
            }
            item.Init(this, mine);
            _lstItems.Add(item);
        }
    }

    /// <summary>
    /// 设置矿工图片的位置
    /// </summary>
    /// <returns></returns>
    private IEnumerator SetMinePos()
    {
        // Every 10 seconds, if no move is in progress, drops the tiny mine at a random point
        // between the _traLB and _traRT corners. The fish turns toward that point and tweens to
        // it. isGen blocks a new target until the tween's onComplete clears it.
        Vector3 pos = Vector3.zero;
        bool isGen = false;
        // Starting reference x for the first flip decision.
        float preX = 200;
        while (true)
        {
            yield return WaitforUtils.WaitForSeconds(10);
            if (!isGen)
            {
                isGen = true;
                _imgTinyMine.gameObject.SetActive(true);
                pos.x = UnityEngine.Random.Range((int)_traLB.localPosition.x, (int)_traRT.localPosition.x);
                pos.y = UnityEngine.Random.Range((int)_traLB.localPosition.y, (int)_traRT.localPosition.y);
                _imgTinyMine.transform.localPosition = pos;
                // Moving right or staying level (x >= previous x) gives flip 1 and scale -1, and
                // moving left gives scale 1. For example, from 200 to 350 the scale is -1.
                float flip = pos.x >= preX ? 1 : -1;
                preX = pos.x;
                _traFish.DOScaleX(flip * -1, 0.3f);
                // The 0.4 s delay lets the 0.3 s flip finish before the fish starts moving.
                _traFish.DOLocalMove(pos, UnityEngine.Random.Range(2f, 5f))
                    .SetDelay(0.4f)
                    .onComplete = () =>
                    {
                        isGen = false;
                    };
            }

        }
    }

    /// <summary>
    /// 开始挖矿
    /// </summary>
    /// <param name="id"></param>
    /// <param name="time"></param>
    public void StartMine(int id, int time)
    {
        // Sprites are ordered by mine id: id 1 uses element 0.
        _imgTinyMine.sprite = _lstTinyMineSpr[id - 1];
        _txtRest.gameObject.SetActive(false);
        _txtMine.SetActive(true);
        // The timer is reset before StartTime so a previous run's state does not carry into the
        // new countdown.
        _timerMine.ResetTimer(false);
        _timerMine.gameObject.SetActive(true);
        _timerMine.StartTime(time);
        // Assigned on every call, so only the latest mine's completion is handled when the
        // countdown ends.
        _timerMine.endAction = () =>
        {
            MineComplete();
            _lstItems[id - 1].MComplete();
        };
        // One position coroutine at a time; MineComplete and Close stop it.
        if (_coroMinePos != null)
        {
            StopCoroutine(_coroMinePos);
        }
        _coroMinePos = StartCoroutine(SetMinePos());
    }

    //判断其他矿场有没有挖矿
    public bool CheckIsOtherMine()
    {
        // Checks every item, including the one asking, and returns on the first item whose status
        // is Mining.
        foreach (MineItem mine in _lstItems)
        {
            if (mine.MineStatus == MineItem.Mining)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 获取所有的钻石矿的配置
    /// </summary>
    /// <returns></returns>
    private void GetAllMineModels()
    {
        // The config is parsed only once. Later calls return immediately while the dictionary
        // holds entries.
        if (_dictMineModels.Count > 0) return;
        _jsonMine = Managers.AssetManager.Instance.GetCommonJsonByPath("mining");
        foreach (JsonData mineJson in _jsonMine)
        {
            MineModel mineModel = new MineModel();
            mineModel.Id = mineJson.TryGetInt("Id");
            mineModel.LimitNumber = mineJson.TryGetInt("Num");
            mineModel.Desc = mineJson.TryGetString("Desc");
            mineModel.Time = mineJson.TryGetInt("Time");
            // Dictionary.Add throws on a repeated Id, so each config entry needs a distinct Id.
            _dictMineModels.Add(mineModel.Id, mineModel);
        }
    }

    public MineModel GetMineModel(int id)
    {
        // The indexer throws KeyNotFoundException for an id that is not in the config.
        return _dictMineModels[id];
    }
}
