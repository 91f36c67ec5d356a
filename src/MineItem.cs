/*
 * Drives one mining slot in the mining UI through four states: ready, mining, complete and all
 * used. Init binds the model and buttons, SetData loads server values and derives the state, and
 * MComplete marks completion from outside. Starting a dig and collecting its reward each go
 * through an HTTP POST, and only a validated reply changes the state. Collecting first plays a
 * video ad, credits the reward and shows the reward window, whose double choice is then sent to
 * the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LitJson;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class MineItem : MonoBehaviour
{
    /// <summary>
    /// Values for MineStatus, set in SetData and the request callbacks and read by RefreshView to
    /// show exactly one of the four buttons.
    /// </summary>
    public const int MineAble = 0;
    public const int Mining = 1;
    public const int MineComplete = 2;
    public const int MineOver = 3;

    /// <summary>
    /// Compared with MineModel.RewardType. Any value other than RewardCoin is credited as diamonds.
    /// </summary>
    public const int RewardCoin = 1;
    public const int RewardDiamond = 2;
    public const int RewardPuzzle = 3;

    [SerializeField] 
    private List<Sprite> _lstSprMines = new List<Sprite>();

    [SerializeField] private GameObject _btnMine;
    [SerializeField] private GameObject _btnMining;
    [SerializeField] private GameObject _btnGet;
    [SerializeField] private GameObject _btnAllFinished;
    [SerializeField]
    private GameObject _objBlingbling;

    [SerializeField]
    private Image _imgReward;
    [SerializeField]
    private GameObject _objIconCoinTiny;
    [SerializeField]
    private GameObject _objIconDiaTiny;
    [SerializeField]
    private Text _txtMineStr;
    [SerializeField]
    private Text _txtMineReward;
    [SerializeField]
    private Text _txtTime;
    
    public int MineStatus = MineAble;

    private MineUI _ui;
    public int _id;

    /// <summary>
    /// The amount actually credited. Only SetData writes it, so a slot that only went through Init
    /// credits zero.
    /// </summary>
    private double rewardCount;
    /// <summary>
    /// Reads and writes the model, so it needs Init to have run first.
    /// </summary>
    public long StartTime { get => _model.StartTime; set => _model.StartTime = value; }

    MineModel _model;
    bool _isDouble = false;
    public void Init(MineUI ui, MineModel model)
    {
        _ui = ui;
        this._id = model.Id;
        this._model = model;
        _objIconCoinTiny.SetActive(_model.RewardType == RewardCoin);
        _objIconDiaTiny.SetActive(_model.RewardType == RewardDiamond);
        _objBlingbling.SetActive(_model.RewardType == RewardDiamond);
        BindListener();

        RefreshView();
    }

    void BindListener()
    {
        UGUIEventListener.Get(_btnMine).onClick = MineClick;
        UGUIEventListener.Get(_btnMining).onClick = MiningClick;
        UGUIEventListener.Get(_btnGet).onClick = GetClick;
        UGUIEventListener.Get(_btnAllFinished).onClick = AllFinishedClick;
    }

    public void SetData(int leftNumber, long beginTime, int timeInv, double reward)
    {
        _model.LeftNumber = leftNumber;
        _model.StartTime = beginTime;
        _model.Time = timeInv;
        _model.RewardCount = reward;
        rewardCount = reward;
        // A start time of zero or less means no dig is in progress.
        if (beginTime <= 0)
        {
            MineStatus =  leftNumber > 0 ? MineAble : MineOver;
        }
        else
        {
            // Example: started at 1000, now 1300, Time 600. The elapsed 300 is under 600, so the
            // state is Mining. At 1700 the elapsed time is 700 and the state is Complete.
            int elapsedTime = (int)(DateUtils.GetCurTimeStamp() - beginTime);
            if (timeInv > elapsedTime)
            {
                MineStatus = Mining;
            }
            else
            {
                MineStatus = MineComplete;
            }
        }
        RefreshView();
    }

    void RefreshView()
    {
        _btnMine.SetActive(MineStatus == MineAble);
        _btnMining.SetActive(MineStatus == Mining);
        _btnGet.SetActive(MineStatus == MineComplete);
        _btnAllFinished.SetActive(MineStatus == MineOver);
        
        _imgReward.sprite = _lstSprMines[_model.Id - 1];
        _txtMineStr.text = _model.Desc;
        _txtMineReward.text = MiscUtils.GetDataUnit(_model.RewardCount);
        // Time is divided by 60 with integer division, so a value of 90 shows as 1.
        _txtTime.text = StringUtils.Format("{0}分钟", _model.Time / 60);
    }

    void MineClick(GameObject go)
    {
        if (_model.LeftNumber > 0)
        {
            // Only one slot may dig at a time, and MineUI decides whether another slot is busy.
            if (!_ui.CheckIsOtherMine())
            {
                RequestMine();
            }
            else
            {
                TipManager.Instance.OpenTips("已经在采矿了");
            }
        }
        else
        {
            TipManager.Instance.OpenTips("已采完，请明日再来");
        }
    }
    
    void RequestMine()
    {
        Dictionary<string, string> tempDict = new Dictionary<string, string>();
        tempDict.Add("uid", UserInfoModel.Instance.UserId);
        tempDict.Add("id", _model.Id.ToString());
        // Sends the user id and slot id as form parameters, and RequestMineSuccess handles the
        // reply.
        NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/mining/pick", NetworkUtils.GetParamSrc(tempDict),
            RequestMineSuccess);
    }

    void RequestMineSuccess(UnityWebRequest uwr)
    {
        string resString = uwr.downloadHandler.text;
        bool res = false;
        try
        {
            JsonData jdRes = JsonMapper.ToObject(resString);
            if (NetworkUtils.ValidateResponse(ref jdRes))
            {
                res = true;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }
        
        // The use count drops and the timer starts only after the server confirms. On any failure
        // the view is left unchanged.
        if (res)
        {
            _model.LeftNumber --;
            _ui.StartMine(_model.Id,_model.Time);
            MineStatus = Mining;
            RefreshView();
        }
    }
    
    void MiningClick(GameObject go)
    {
        
    }

    void GetClick(GameObject go)
    {
        ADManager.Instance.ShowVideoAd(AdCallBack);
    }

    void AdCallBack(bool isCom)
    {
        // The base reward is credited here, before the server is told. The reward window then
        // calls RequestReceive with the player's double choice.
        RewardGetUI rewardGetUi = UIGF.UIManager.Instance.OpenUiForm<RewardGetUI>();
        if (_model.RewardType == RewardCoin)
        {
            UserInfoModel.Instance.AddCoins(rewardCount);
            rewardGetUi.SetUIProperties(RewardUIType.NormalCoin, rewardCount, UserInfoModel.Instance.CurDiamonds, true, RequestReceive);
        }
        else
        {
            UserInfoModel.Instance.AddDiamonds((int)rewardCount);
            rewardGetUi.SetUIProperties(RewardUIType.Diamond_Normal,
                rewardCount, UserInfoModel.Instance.CurDiamonds, true, RequestReceive);
        }
    }

    void RequestReceive(bool isDouble)
    {
        // Stored for RequestReceiveCallback, which runs later and needs the choice.
        _isDouble = isDouble;
        Dictionary<string, string> tempDict = new Dictionary<string, string>();
        tempDict.Add("uid", UserInfoModel.Instance.UserId);
        tempDict.Add("id", _model.Id.ToString());
        tempDict.Add("double", isDouble ? "1" : "0");
        NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/mining/receive", NetworkUtils.GetParamSrc(tempDict),
            RequestReceiveCallback);
    }

    void RequestReceiveCallback(UnityWebRequest uwr)
    {
        bool res = false;
        try
        {
            string resString = uwr.downloadHandler.text;
            Debug.LogError("RequestMineReceiveCallback " + resString);
            JsonData jdRes = JsonMapper.ToObject(resString);
            res = NetworkUtils.ValidateResponse(ref jdRes);
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        if (res)
        {
            // Doubling adds the reward a second time on top of the AdCallBack credit, so 50 coins
            // become 100 in total.
            if (_isDouble)
            {
                if (_model.RewardType == RewardCoin)
                {
                    UserInfoModel.Instance.AddCoins(rewardCount);
                }
                else
                {
                    UserInfoModel.Instance.AddDiamonds((int)rewardCount);
                }
                TipManager.Instance.OpenTips("已获得翻倍奖励");
            }

            // Only a receipt the server recorded frees the mine; else it stays complete.
            if (_model.LeftNumber > 0)
            {
                MineStatus = MineAble;
            }
            else
            {
                MineStatus = MineOver;
            }
        }
        // Runs on failure too, redrawing the unchanged state.
        RefreshView();
    }

    void AllFinishedClick(GameObject go)
    {
        TipManager.Instance.OpenTips("已采完");
    }
    
    

    /// <summary>
    /// Marks the slot complete and redraws it without a server call.
    /// </summary>
    public void MComplete()
    {
        MineStatus = MineComplete;
        RefreshView();
    }
}

/// <summary>
/// Config and progress for one slot. Id also picks the sprite in RefreshView, using Id minus one.
/// </summary>
public class MineModel{
    public int Id; //矿坑ID
    public int LimitNumber; //次数限制
    public string Desc;//文本描述
    public int Time; //需要时间
    public int RewardType; //类型
    
    public long StartTime;  //开始时间
    public int LeftNumber; //剩余开采次数
    public double RewardCount;
}
