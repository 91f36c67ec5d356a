/*
 * Runs the main play screen: a grid of slots holding fish, a looping path that fish run along to
 * earn coins, purchase and free-coin buttons, selling by drag, chests that drift across the
 * screen, and a timed speed-up. Init builds the slot grid from the server fish list and the
 * locally saved slot order, then restarts the fish already marked as running. Pointer handlers on
 * each slot drag a fish to swap, merge two of equal level, sell it or send it running. Purchases,
 * merges, sales, runs and chests are posted to the server, and local state is only committed or
 * rolled back in the response callbacks. Slot views keep a fixed index in _lstAllItems, while
 * _dictPos2FishIndex maps each screen position to the item shown there. Coins, speed-up time and
 * chest counts live on UserInfoModel and PlayerDataManager, which other screens share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using LitJson;
using UGUIEventListenerSpace;
using UGUIEventListenerWithDragSpace;
using UIGF;
using UITools.UIScripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;


public class MainUI : BaseUIForm
{
    public Camera MainCamera;
    public MainUISellPanel SellPanel;
    public MainUIUserInfo MainUserInfo;
    public MainUIEvent EventMgr;

    [Header("按钮")]
    [SerializeField] private GameObject _taskBtn;
    [SerializeField] private GameObject _imdBuyBtn;
    [SerializeField] private GameObject _shopBtn;
    [SerializeField] private GameObject _inviteBtn;
    [SerializeField] private GameObject _sellBtn;
    [SerializeField] private GameObject _freeGoldBtn;
    [SerializeField] private GameObject _speedBtn;
    [SerializeField] private GameObject _honorBtn;
    [SerializeField] private GameObject _speedBtnDo;
    [SerializeField] private Slider _sldImBuy;


    [SerializeField] private FishItem _prefMainItem;
    [SerializeField] private MainUIArrow _prefArrow;
    [SerializeField] private GameObject _prefChest;
    [SerializeField] private Image _prefTmpBuyAnimation;

    [Header("各种panel")]
    [SerializeField] private RectTransform _itemPanel;
    [SerializeField] private RectTransform _posPanel;
    [SerializeField] private RectTransform _startPanel;
    [SerializeField] private RectTransform _pathPanel;
    [SerializeField] private RectTransform _pathParent;
    [SerializeField] private RectTransform _terminalRect;
    [SerializeField] private RectTransform _chestPanel;
    [SerializeField] private RectTransform _fishCountTra;
    /// <summary>
    /// Slot anchors; their count sets how many slots InitFish_Play creates, and their order defines
    /// the position keys of _dictPos2FishIndex.
    /// </summary>
    [SerializeField] private RectTransform[] _itemPosList;
    /// <summary>
    /// Waypoints of the run path, read once by InitFish_Path into _lstPath; ItemOnTerminal pays at
    /// waypoint 6, so at least seven are needed for any payout.
    /// </summary>
    [SerializeField] private RectTransform[] _fishPathPosList;
    /// <summary>
    /// Fallback spots handed out by FindEventPos when it does not reserve an empty slot.
    /// </summary>
    [SerializeField] private RectTransform[] _eventExtraPos;
    [SerializeField] private GridLayoutGroup _posPanelLayout;

    [Header("文本")]
    [SerializeField] private Text _txtLevel;
    [SerializeField] private Text _txtPrice;
    [SerializeField] private Text _txtFishCount;
    [SerializeField] private Text _prefTextCoinGet;
    [SerializeField] private Text _txtFreeCoinPercent;
    [SerializeField] private Text _txtTime;
    [SerializeField] private List<Sprite> _lstEventsSpr;

    [Header("教程")]
    [SerializeField] public Teaching _teaching;

    /// <summary>
    /// One view per slot, created in slot order and never reordered; a Level of 0 marks an empty
    /// slot.
    /// </summary>
    private List<FishItem> _lstAllItems = new List<FishItem>();
    /// <summary>
    /// Models used to fill the slots at start-up, padded with empty FishModel entries so the first
    /// _itemPosList.Length entries cover every slot.
    /// </summary>
    private List<FishModel> _lstCurFishModels = new List<FishModel>();
    /// <summary>
    /// Key is an index into _itemPosList (screen position), value is an index into _lstAllItems. It
    /// starts as the identity map; swaps and merges exchange values so views move between positions
    /// without reordering the list.
    /// </summary>
    private Dictionary<int, int> _dictPos2FishIndex = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by slot item index; the value is the separate moving copy on _pathPanel, which exists
    /// only while that slot's fish runs.
    /// </summary>
    private Dictionary<int, FishItem> _dictRuningFish = new Dictionary<int, FishItem>();
    private List<MainUIArrow> _lstArrows = new List<MainUIArrow>();
    /// <summary>
    /// Pooled popup texts, paired by index with the sequences in _lstCoinTxtAnim.
    /// </summary>
    private List<Text> _lstCoinGetTxts = new List<Text>();
    private List<Sequence> _lstCoinTxtAnim = new List<Sequence>();

    private float _cellWidth;
    private float _cellHeight;
    private bool _isInDrag;
    /// <summary>
    /// Set while a dragged fish hovers over the sell button, and kept set after release until the
    /// sale finishes or is cancelled; ItemOnDown refuses new presses meanwhile.
    /// </summary>
    private bool _isInSale;
    /// <summary>
    /// Item index waiting for the MisteryUI result, or -1 when none is waiting.
    /// </summary>
    private int _misteryID = -1;
    private Vector3 _tmpPos;
    private Vector3 _startPos;
    private Vector3 _tmpSellLocalPos;
    private Vector3 _tmpFishWorldPos;
    /// <summary>
    /// Per-popup offset scaled by the pool index in CoinGetEffect; being zero, every popup starts
    /// at the prefab's position.
    /// </summary>
    private Vector3 _coinTxtOffsetY = new Vector3(0, 0, 0);
    private Vector3 _buyBtnPos;
    /// <summary>
    /// Placeholder shown at a dragged fish's starting slot; its position is the "home" that
    /// dragged, sold or displaced views are sent back to.
    /// </summary>
    private FishItem _tmpItem;
    /// <summary>
    /// Item index of the fish being pressed, dragged or sold; reset to -1 once a drop or sale ends.
    /// </summary>
    private int _selIndex;
    private Vector3[] _lstPath;
    /// <summary>
    /// World-to-local matrix of _itemPanel captured once in Init, used to place a dragged view
    /// under the pointer.
    /// </summary>
    private Matrix4x4 _fishParentMatrix;
    private Rect _sellBtnRect;
    private bool _isStopSpeed;
    /// <summary>
    /// Handle of the running SpeedStop countdown, kept so FishSpeedUp and focus changes can stop it
    /// before starting a new one.
    /// </summary>
    private Coroutine _coroSpeed;
    /// <summary>
    /// Chest spawn timer state: while the flag is set, Update adds frame time to _chestTime and
    /// compares it with _chestInterval seconds.
    /// </summary>
    private bool _ChestTimeRuning;
    private float _chestTime;
    private int _chestInterval;
    /// <summary>
    /// Level and price offered by the buy button, written only by SetImmediateBuyInfo and read by
    /// purchases, free coins and button state.
    /// </summary>
    private int _imBuyLevel;
    private double _imBuyPrice;
    private double _curPercent;
    /// <summary>
    /// True while a merge request or its animation is pending; ItemOnDown ignores presses until it
    /// clears.
    /// </summary>
    private bool _combineLimit;
    /// <summary>
    /// Completion callback of the last shop purchase, invoked once by BuyFishCallback_shop and then
    /// cleared.
    /// </summary>
    private System.Action _buyAction;
    /// <summary>
    /// Terminal pulse built on the first payout with auto-kill off and replayed by Restart on later
    /// ones.
    /// </summary>
    private Sequence terminalSeq;
    private GameObject _tmpChest;
    private int chestId;
    private int chestRewardCount;
    private void Awake()
    {
        // Used to turn pointer screen positions into world points during drag and drop.
        MainCamera = Camera.main;
    }

    /// <summary>
    /// Every _chestInterval seconds spawns a chest if chests remain today and fewer than two are
    /// unopened on screen. The timer stops when the chest just spawned was the last one (remaining
    /// count minus one reaches 0), or when nothing could spawn; ChestCallback starts it again after
    /// a chest is opened. Example: interval 60 and remaining 1 spawns one chest after 60 s and
    /// stops.
    /// </summary>
    private void Update()
    {
        if(_ChestTimeRuning)
        {
            _chestTime += Time.deltaTime;
            if(_chestTime >= _chestInterval)
            {
                Debug.Log(UserInfoModel.Instance.GetRestChestCount() + "   " +  PlayerDataManager.UnopenChestCount);
                if(UserInfoModel.Instance.GetRestChestCount() > 0 && PlayerDataManager.UnopenChestCount < 2)
                {
                    GenerateChest();
                    if (UserInfoModel.Instance.GetRestChestCount() - 1 <= 0)
                    {
                        _ChestTimeRuning = false;
                    }
                }
                else
                {
                    _ChestTimeRuning = false;
                }
                // The timer resets whether or not a chest spawned, so the next check is a full
                // interval away.
                _chestTime = 0f;
            }   
        }
    }
    #region 初始化
    private void BindListener()
    {
        UGUIEventListener.Get(_taskBtn, true).onClick = TaskClick;
        UGUIEventListener.Get(_imdBuyBtn, true).onClick = ImmediatelyBuyClick;
        UGUIEventListener.Get(_shopBtn, true).onClick = ShopClick;
        UGUIEventListener.Get(_inviteBtn, true).onClick = InviteClick;
        UGUIEventListener.Get(_freeGoldBtn, true).onClick = FreeCoinClick;
        UGUIEventListener.Get(_sellBtn, true).onClick = SellClick;
        UGUIEventListener.Get(_speedBtn, true).onClick = SpeedClick;
        UGUIEventListener.Get(_honorBtn, true).onClick = HonorClick;
        // The honor button exists only when the shared user model enables it.
        _honorBtn.SetActive(UserInfoModel.Instance.IsShowHonor);
    }

    /// <summary>
    /// Copies the waypoint positions with z forced to 0; waypoint 0 is where every new runner is
    /// placed.
    /// </summary>
    private void InitFishPath()
    {
        _lstPath = new Vector3[_fishPathPosList.Length];
        for (int i = 0; i < _fishPathPosList.Length; i++)
        {
            _lstPath[i] = new Vector3(_fishPathPosList[i].localPosition.x,
                _fishPathPosList[i].localPosition.y, 0);
        }
        _startPos = _lstPath[0];
    }

    /// <summary>
    /// Order matters: UIAdapt settles the layout before InitFish_Play reads slot positions, and
    /// InitFish_Play fills the lists that InitRuningFish walks. InitRaceArrow runs after the
    /// coroutine starts, which is fine because the coroutine yields before its first UpdateArrow
    /// call.
    /// </summary>
    public override void Init()
    {
        base.Init();
        UIAdapt();
        BindListener();
        InitFishPath();
        InitFish_Play();
        StartCoroutine(InitRuningFish());
        InitRaceArrow();
        InitCoinGetText();
        InitChestInfo();
        _coroSpeed = StartCoroutine(SpeedStop());
        MainUserInfo.Init(this);
        EventMgr.Init();
        InitTeaching();
        // Both handlers are removed again in OnDestroy; they keep the buy price and button state
        // in step with coin changes.
        UserInfoModel.Instance.RefreshUserCoins += RefreshIMBtnState;
        UserInfoModel.Instance.RefreshUserCoins += SetImmediateBuyInfo;
        SetImmediateBuyInfo("");
        RefreshIMBtnState(MiscUtils.GetDataUnit(UserInfoModel.Instance.CurCoins));
        // Captured after the slots exist and the layout was rebuilt, so the cached matrix matches
        // the panel's final placement.
        _fishParentMatrix = _itemPanel.worldToLocalMatrix;
        _sellBtnRect = (_sellBtn.transform as RectTransform).rect;
        // The speed button stays visible only while today's event count is under the daily
        // maximum.
        _speedBtn.gameObject.SetActive(UserInfoModel.Instance.TodayEventGetCount < UserInfoModel.Instance.MaxDayEventCount);
        AudioManager.Instance.PlayBGM(Managers.AssetManager.Instance.GetAudioByPath("background"));
    }
    #endregion

    public override void Open()
    {
        base.Open();
        var infoModel = UserInfoModel.Instance;
        // Offline earnings are offered through RewardGetUI, whose answer comes back in
        // OfflineDouble.
        if (infoModel.OfflineEarning > 0)
        {
            UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.OffLine_Coin, infoModel.OfflineEarning, infoModel.CurDiamonds, true, OfflineDouble);
        }
    }

    #region 加速，离线，回归
    /// <summary>
    /// Weighted pick of a random event: a roll in 0..9999 is compared with running sums of the
    /// rows' Weight values, and the first row whose sum reaches the roll wins. Example: weights
    /// 5000, 3000, 2000 and roll 6200 give sums 5000 then 8000, so index 1. If the weights never
    /// reach the roll, index 0 is used.
    /// </summary>
    private void SpeedClick(GameObject go)
    {
        JsonData jd = Managers.AssetManager.Instance.GetCommonJsonByPath("Event");
        int rdV = Random.Range(0, 10000);
        int sum = 0;
        int indexPos = 0;
        for (int i = 0; i < jd.Count; i++)
        {
            sum += jd[i].TryGetInt("Weight");
            if (rdV <= sum)
            {
                indexPos = i;
                break;
            }
        }
        // The chosen index plus one is passed as text to MatchJsonDataByCol with column 0, and the
        // first match becomes the event; _lstEventsSpr is indexed by the same position, so it
        // needs one sprite per row.
        JsonData targetJd = JsonUtils.MatchJsonDataByCol(jd, (indexPos + 1).ToString(), 0, true);
        targetJd = targetJd[0];
        EventItemModel model = new EventItemModel()
        {
            Id = targetJd.TryGetInt("Id"),
            Diamond = targetJd.TryGetInt("Diamond"),
            Duration = targetJd.TryGetInt("Duration"),
            Title = targetJd.TryGetString("Title"),
            Desc = targetJd.TryGetString("Desc"),
            BtnText = targetJd.TryGetString("Word"),
        };
        UIManager.Instance.OpenUiForm<EventUI>().SetProperties(model, _lstEventsSpr[indexPos]);
    }

    public void RefreshSpeed()
    {
    }

    /// <summary>
    /// Either asks the server to double the offline earning or drops it; the reward window closes
    /// right away in both cases, before any response.
    /// </summary>
    void OfflineDouble(bool isDouble)
    {
        if (isDouble)
        {
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/coin/offlineEarning", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), OfflineDoubleCall);
        }
        else
        {
            UserInfoModel.Instance.OfflineEarning = 0d;
        }
        UIManager.Instance.CloseUiForm<RewardGetUI>();
    }

    /// <summary>
    /// On a valid response the stored OfflineEarning is added to coins once more; the stored amount
    /// is zeroed afterwards whatever the response said.
    /// </summary>
    void OfflineDoubleCall(UnityWebRequest uwr)
    {
        JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
        if (NetworkUtils.ValidateResponse(ref jd))
        {
            TipManager.Instance.OpenTips("已获得翻倍奖励");
            UserInfoModel.Instance.AddCoins(UserInfoModel.Instance.OfflineEarning);
        }
        UserInfoModel.Instance.OfflineEarning = 0d;
    }
    #endregion

    #region 鱼初始化
    /// <summary>
    /// Stores the buy button's position in _itemPanel space as the start of the purchase fly-in
    /// animation, then rebuilds _posPanel so slot anchor positions are final before fish are placed
    /// on them.
    /// </summary>
    public void UIAdapt()
    {
        _buyBtnPos = _itemPanel.InverseTransformPoint(_imdBuyBtn.transform.position);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_posPanel);
    }

    /// <summary>
    /// Rebuilds slot contents from the server list and the saved string of levels. lstIdx holds
    /// server fish not yet placed; each saved level takes the first unplaced fish of that level,
    /// and a saved 0 becomes an empty slot. Example: saved "3#0#2" with server levels [2,3] gives
    /// [3, empty, 2]. Saved levels with no matching fish are dropped, and 0 entries are dropped
    /// once lstIdx is empty.
    /// </summary>
    public void InitFish_Play()
    {
        _dictPos2FishIndex.Clear();
        List<FishStatModel> serListFishes = UserInfoModel.Instance.LstCurFish;
        int serverFishCount = 0;
        List<int> lstIdx = new List<int>();
        int tCont;
        for (int i = 0; i < serListFishes.Count; i++)
        {
            lstIdx.Add(i);
        }
        if (!string.IsNullOrEmpty(PlayerDataManager.FishPos))
        {
            string[] arrPos = PlayerDataManager.FishPos.Split('#');
            for (int i = 0; i < arrPos.Length; i++)
            {
                for (int j = 0; j < lstIdx.Count; j++)
                {
                    if (serListFishes[lstIdx[j]].Level == int.Parse(arrPos[i]))
                    {
                        FishModel fm = GameManager.Instance.GetFishModelById(serListFishes[lstIdx[j]].Level);
                        fm.isRuning = serListFishes[lstIdx[j]].IsRuning;
                        fm.fishId = serListFishes[lstIdx[j]].FishId;
                        _lstCurFishModels.Add(fm);
                        lstIdx.RemoveAt(j);
                        serverFishCount++;
                        break;
                    }
                    else if (int.Parse(arrPos[i]) == 0)
                    {
                        _lstCurFishModels.Add(new FishModel());
                        serverFishCount++;
                        break;
                    }
                }
            }
        }
        // Server fish not named in the saved order are appended after the saved ones.
        for (int i = 0; i < lstIdx.Count; i++)
        {
            FishModel fm = GameManager.Instance.GetFishModelById(serListFishes[lstIdx[i]].Level);
            fm.isRuning = serListFishes[lstIdx[i]].IsRuning;
            fm.fishId = serListFishes[lstIdx[i]].FishId;
            _lstCurFishModels.Add(fm);
            serverFishCount++;
        }
        tCont = 0;
        foreach (var x in _lstCurFishModels)
        {
            if (x.level == 0)
            {
                tCont++;
            }
        }
        // Any server fish whose FishId is still absent from the model list is added here.
        if (tCont != serListFishes.Count)
        {
            for (int i = 0; i < serListFishes.Count; i++)
            {
                bool isIn = false;
                for (int j = 0; j < _lstCurFishModels.Count; j++)
                {
                    if (serListFishes[i].FishId == _lstCurFishModels[j].fishId)
                    {
                        isIn = true;
                        break;
                    }
                }
                if (!isIn)
                {
                    FishModel fm = GameManager.Instance.GetFishModelById(serListFishes[i].Level);
                    fm.fishId = serListFishes[i].FishId;
                    fm.isRuning = serListFishes[i].IsRuning;
                    _lstCurFishModels.Add(fm);
                }
            }
        }
        serverFishCount = _lstCurFishModels.Count;
        // With more models than slots, empty entries are removed from the end until the count
        // falls below the slot count; the padding loop below then fills back up. Example: 12 slots
        // and 14 models trim to 11, then one empty model is added.
        if (serverFishCount > _itemPosList.Length)
        {
            for (int i = serverFishCount - 1; i >= 0; i--)
            {
                if (_lstCurFishModels[i].level == 0)
                {
                    _lstCurFishModels.RemoveAt(i);
                    serverFishCount--;
                    if (serverFishCount < _itemPosList.Length)
                    {
                        break;
                    }
                }
            }
        }
        for (int i = 0; i < _itemPosList.Length - serverFishCount; i++)
        {
            _lstCurFishModels.Add(new FishModel());
        }
        // The drag placeholder is created first so it sits beneath the slot views in the panel.
        _tmpItem = Instantiate(_prefMainItem, _itemPanel);
        _tmpItem.name = "tmp";
        _tmpItem.SetTmpView(0, 1);
        for (int i = 0; i < _itemPosList.Length; i++)
        {
            int curLv = _lstCurFishModels[i].level;
            FishItem fi = Instantiate(_prefMainItem, _itemPanel);
            fi.name = i.ToString();
            fi.SetData(_lstCurFishModels[i], FishItemType.Game);
            fi.transform.position = _itemPosList[i].position;
            // Only the first Get call passes the slot index, which the listener reports back to
            // ItemOnDown and ItemOnUp.
            UGUIEventListenerWithDrag.Get(fi.gameObject, i).onDownWithIndex = ItemOnDown;
            UGUIEventListenerWithDrag.Get(fi.gameObject).onUpWithIndex = ItemOnUp;
            UGUIEventListenerWithDrag.Get(fi.gameObject).onDrag = ItemOnDrag;
            _lstAllItems.Add(fi);
            // The position map starts as identity: position i shows item i.
            _dictPos2FishIndex.Add(i, i);
        }
    }

    /// <summary>
    /// Restarts the runners that the server reports as running, 0.5 s apart so they do not overlap
    /// on the path. During a speed-up (SpeedUpTime &gt; 0) each lap takes half of intervalSec, e.g.
    /// 20 s becomes 10 s.
    /// </summary>
    IEnumerator InitRuningFish()
    {
        int scaleRun = UserInfoModel.Instance.SpeedUpTime > 0 ? 2 : 1;
        _speedBtnDo.SetActive(scaleRun == 2);
        for (int i = 0; i < _lstCurFishModels.Count; i++)
        {
            if (_lstCurFishModels[i].isRuning)
            {
                yield return WaitforUtils.WaitForSeconds(.5f);
                // Each runner takes one arrow from the pool, matching the release done by StopRun.
                UpdateArrow(true);
                _lstAllItems[i].SetRunStatus(true);
                FishItem fi = Instantiate(_prefMainItem, _pathPanel);
                fi.transform.localPosition = _startPos;
                FishModel fm = GameManager.Instance.GetFishModelById(_lstAllItems[i].Level);
                fi.SetData(fm, FishItemType.Run);
                _dictRuningFish.Add(i, fi);
                // A per-iteration copy, so each waypoint callback reports its own slot instead of
                // the loop's final index.
                var newI = i;
                fi.IsOnSpeedup = scaleRun == 2;
                // A closed Catmull-Rom path looped forever with linear speed; onWaypointChange
                // hands each reached waypoint to ItemOnTerminal for payouts and speed changes.
                var c = fi.transform.DOLocalPath(_lstPath, fm.intervalSec / scaleRun, PathType.CatmullRom).SetOptions(true)
                   .SetLookAt(0.01f).SetEase(Ease.Linear).SetLoops(-1);
                c.onWaypointChange = delegate (int p)
                {
                    ItemOnTerminal(p, newI);
                };
            }
        }
        // Refreshes interval-reward displays through the shared user model now that the running
        // set is known.
        UpdateUserInterval();
    }

    /// <summary>
    /// IsLeftArrow and UpdateArrow read indexes 9 down to 0, so the pool must hold at least ten
    /// arrows.
    /// </summary>
    public void InitRaceArrow()
    {
        for (int i = 0; i < ConstantUtils.MAX_ARROW_COUNT; i++)
        {
            MainUIArrow ma = Instantiate(_prefArrow, _startPanel);
            _lstArrows.Add(ma);
        }
    }

    /// <summary>
    /// Five pooled popups; while all five are active, CoinGetEffect shows nothing for further
    /// payouts.
    /// </summary>
    public void InitCoinGetText()
    {
        for (int i = 0; i < 5; i++)
        {
            Text txt = Instantiate(_prefTextCoinGet, _prefTextCoinGet.transform.parent);
            txt.gameObject.SetActive(false);
            _lstCoinGetTxts.Add(txt);
            _lstCoinTxtAnim.Add(DOTween.Sequence());
        }
    }

    /// <summary>
    /// The tutorial runs once, only while the highest fish level is 1, and the shown flag is saved
    /// before it starts. Otherwise the object is destroyed, after which the later `_teaching !=
    /// null` checks skip every tutorial step.
    /// </summary>
    private void InitTeaching()
    {
        if (!PlayerDataManager.IsShowTeaching && UserInfoModel.Instance.MaxFishLevel == 1)
        {
            PlayerDataManager.IsShowTeaching = true;
            _teaching.gameObject.SetActive(true);
            _teaching.TeachStart();
        }
        else
        {
            _teaching.gameObject.SetActive(false);
            Destroy(_teaching.gameObject);
        }
    }
    #endregion

    #region 购买
    /// <summary>
    /// Prices the highest buyable level as floor(base price × priceIncrease ^ times bought).
    /// Example: base 100, increase 1.1, bought 3 times gives 133.1, floored to 133. The coin
    /// argument is unused; it only matches the RefreshUserCoins signature.
    /// </summary>
    public void SetImmediateBuyInfo(string coin)
    {
        int curMaxLevel = GameManager.Instance.GetCoinMaxBuyLevel();
        FishModel currentMaxLevelFish = GameManager.Instance.GetFishModelById(curMaxLevel);
        double baseFishPrice = currentMaxLevelFish.price;
        int historyBuyCount = 0;
        if (UserInfoModel.Instance.HistoryBuyCount.ContainsKey(curMaxLevel))
        {
            historyBuyCount = UserInfoModel.Instance.HistoryBuyCount[curMaxLevel];
        }
        else
        {
            // Ensures a history entry exists for this level so later purchases can increment it.
            UserInfoModel.Instance.HistoryBuyCount.Add(curMaxLevel, 0);
        }
        double currentPrice = baseFishPrice;
        if (historyBuyCount > 0)
        {
            currentPrice *= System.Math.Pow(currentMaxLevelFish.priceIncrease, historyBuyCount);
        }
        currentPrice = System.Math.Floor(currentPrice);
        _txtPrice.text = MiscUtils.GetDataUnit(currentPrice);
        _txtLevel.text = curMaxLevel.ToString();
        _imBuyLevel = curMaxLevel;
        _imBuyPrice = currentPrice;
    }

    /// <summary>
    /// Shows the buy button when coins cover _imBuyPrice, otherwise the free-coin button with a
    /// progress slider. Example: 450 coins against a price of 600 gives 75 (percent, two decimals).
    /// The buttons are only switched when their state actually changes.
    /// </summary>
    void RefreshIMBtnState(string curCoinStr)
    {
        if (UserInfoModel.Instance.CurCoins >= _imBuyPrice)
        {
            if (!_imdBuyBtn.gameObject.activeSelf)
            {
                _imdBuyBtn.gameObject.SetActive(true);
                _freeGoldBtn.gameObject.SetActive(false);
            }
        }
        else
        {
            if (_imdBuyBtn.gameObject.activeSelf)
            {
                _imdBuyBtn.gameObject.SetActive(false);
                _freeGoldBtn.gameObject.SetActive(true);
            }
            _curPercent = System.Math.Round(UserInfoModel.Instance.CurCoins / _imBuyPrice * 100, 2);
            _sldImBuy.value = (float)_curPercent;
            _txtFreeCoinPercent.text = StringUtils.Format("{0}%", _curPercent);
        }
        // In check mode the buy button is always shown and the free-coin button always hidden,
        // whatever the coins.
        if(UserInfoModel.IsInCheck)
        {
            _freeGoldBtn.SetActive(false);
            _imdBuyBtn.SetActive(true);
        }
    }

    private void TaskClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<TaskUI>();
    }
    /// <summary>
    /// 调出邀请页面
    /// </summary>
    public void InviteClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ApprenticeUI>();
    }

    private void ShopClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ShopUI>();
    }

    /// <summary>
    /// The slot gets its level before the request goes out so FindEmptyPos will not hand it out
    /// again while the request is pending; BuyFishFail resets it to empty. posIndex travels with
    /// the request into both callbacks.
    /// </summary>
    private void BuyFishRequest(int level, int posIndex)
    {
        _lstAllItems[posIndex].SetLevel(level);
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("fish_id", level.ToString());
        postDir.Add("x", 0.ToString());
        postDir.Add("y", 0.ToString());
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/buy", NetworkUtils.GetParamSrc(postDir), posIndex, BuyFishCallback, true, BuyFishFail);
    }

    void BuyFishFail(UnityWebRequest uwr, int pos)
    {
        _lstAllItems[pos].SetLevel(0);
    }

    /// <summary>
    /// Shared callback for the shop buy and free-add requests. levelAndSlot carries "level#slot"
    /// and priceText the price as a string, both as built by BuyOneFish and BuyFishFree.
    /// </summary>
    void BuyFishCallback_shop(UnityWebRequest uwr, string levelAndSlot, string priceText)
    {
        bool isSucess = false;
        int newFishId = 0;
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                newFishId = jd.TryGetInt("newFishId");
                isSucess = true;
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        if (isSucess)
        {
            string[] tmpArr = levelAndSlot.Split('#');
            int curLv = int.Parse(tmpArr[0]);
            // Price comes back as the text built when the request was sent; the free path sends
            // "0", so no coins are spent and the history count stays unchanged.
            double pr = double.Parse(priceText);
            int emptyP = int.Parse(tmpArr[1]);
            _lstAllItems[emptyP].SetLevel(curLv);
            FishModel fm = GameManager.Instance.GetFishModelById(curLv);
            UserInfoModel.Instance.AddCoins(-pr);
            if (pr > 0)
            {
                if (UserInfoModel.Instance.HistoryBuyCount.ContainsKey(curLv))
                {
                    UserInfoModel.Instance.HistoryBuyCount[curLv] += 1;
                }
                else
                {
                    UserInfoModel.Instance.HistoryBuyCount.Add(curLv, 1);
                }
            }
            // If the fly-in animation cannot be created, the slot is filled directly; the saved
            // order is then only written by a later RecordFishPos call.
            try
            {
                Image tmp = Instantiate(_prefTmpBuyAnimation, _itemPanel);
                tmp.sprite = fm.normalSpr;
                tmp.transform.localPosition = _buyBtnPos;
                tmp.transform.DOLocalMove(_lstAllItems[emptyP].transform.localPosition, 0.2f).onComplete += () =>
                {
                    _lstAllItems[emptyP].SetData(fm, FishItemType.Game);
                    _lstAllItems[emptyP].SetFishId(newFishId);
                    Destroy(tmp.gameObject);
                    // Saving after the animation lets the stored order include the new fish.
                    RecordFishPos();
                };
            }
            catch (System.Exception)
            {
                _lstAllItems[emptyP].SetData(fm, FishItemType.Game);
                _lstAllItems[emptyP].SetFishId(newFishId);
            }
        }
        else
        {
            int emptyP = int.Parse(levelAndSlot.Split('#')[1]);
            _lstAllItems[emptyP].SetLevel(0);
        }
        // Runs after success and after a refused response alike; the failure callback
        // BuyFishShopFail does not reach this.
        SetImmediateBuyInfo("");
        _buyAction?.Invoke();
        _buyAction = null;
    }

    /// <summary>
    /// Callback of the buy button's purchase. It charges and records the values of _imBuyLevel and
    /// _imBuyPrice current when the response arrives.
    /// </summary>
    void BuyFishCallback(UnityWebRequest uwr, int posIndex)
    {
        bool isSucess = false;
        int newFishId = 0;
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                newFishId = jd.TryGetInt("newFishId");
                isSucess = true;
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        if (isSucess)
        {
            int emptyP = posIndex;
            _lstAllItems[emptyP].SetLevel(_imBuyLevel);
            FishModel fm = GameManager.Instance.GetFishModelById(_imBuyLevel);
            // Carrying the server id on the model lets SetData give the slot the right FishId for
            // later merges, runs and sales.
            fm.fishId = newFishId;
            UserInfoModel.Instance.AddCoins(-_imBuyPrice);
            if (UserInfoModel.Instance.HistoryBuyCount.ContainsKey(_imBuyLevel))
            {
                UserInfoModel.Instance.HistoryBuyCount[_imBuyLevel] += 1;
            }
            else
            {
                UserInfoModel.Instance.HistoryBuyCount.Add(_imBuyLevel, 1);
            }
            Image tmp = Instantiate(_prefTmpBuyAnimation, _itemPanel);
            tmp.sprite = fm.normalSpr;
            tmp.transform.localPosition = _buyBtnPos;
            tmp.transform.DOLocalMove(_lstAllItems[emptyP].transform.localPosition, 0.2f).onComplete += () =>
            {
                _lstAllItems[emptyP].SetData(fm, FishItemType.Game);
                Destroy(tmp.gameObject);
                RecordFishPos();
            };
            SetImmediateBuyInfo("");
            // Tells the tutorial that its buying step is done.
            if (_teaching != null)
            {
                _teaching.StepAOver();
            }
        }
        else
        {
            _lstAllItems[posIndex].SetLevel(0);
        }
    }

    /// <summary>
    /// Needs a free, unreserved slot and enough coins; the price is recomputed when coins fall
    /// short.
    /// </summary>
    private void ImmediatelyBuyClick(GameObject go)
    {
        int emptyPos = FindEmptyPos();
        if (emptyPos < 0)
        {
            TipManager.Instance.OpenTips("空余位置不够了，请合成小鱼或者回收");
            return;
        }
        if (_imBuyPrice <= UserInfoModel.Instance.CurCoins)
        {
            BuyFishRequest(_imBuyLevel, emptyPos);
        }
        else
        {
            TipManager.Instance.OpenTips("金币不足");
            SetImmediateBuyInfo("");
        }
    }

    /// <summary>
    /// Adds a fish at no cost: price is forced to 0, so BuyFishCallback_shop charges nothing and
    /// leaves the history count alone. The "level#slot" text and the price travel with the request
    /// to the shared callbacks.
    /// </summary>
    public void BuyFishFree(int level, double price, System.Action buyAction)
    {
        _buyAction = buyAction;
        int emptyPos = FindEmptyPos();
        if (emptyPos < 0)
        {
            TipManager.Instance.OpenTips("空余位置不够了，请合成小鱼或者回收");
            return;
        }
        _lstAllItems[emptyPos].SetLevel(level);
        price = 0;
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("fishId", level.ToString());
        postDir.LogDictionary();
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/add", NetworkUtils.GetParamSrc(postDir), level + "#" + emptyPos, price.ToString(), BuyFishCallback_shop, true, BuyFishShopFail);
        // Refreshes the offer now; BuyFishCallback_shop refreshes it again once the response
        // lands.
        SetImmediateBuyInfo("");
    }

    /// <summary>
    /// The slot is filled before the coin check. If the player cannot pay, the slot is emptied again
    /// and a tip is shown.
    /// </summary>
    public void BuyOneFish(int level, double price, System.Action buyAction)
    {
        _buyAction = buyAction;
        int emptyPos = FindEmptyPos();
        if (emptyPos < 0)
        {
            TipManager.Instance.OpenTips("空余位置不够了，请合成小鱼或者回收");
            return;
        }
        _lstAllItems[emptyPos].SetLevel(level);
        if(price <= UserInfoModel.Instance.CurCoins)
        {
            Dictionary<string, string> postDir = new Dictionary<string, string>();
            postDir.Add("uid", UserInfoModel.Instance.UserId);
            postDir.Add("fish_id", level.ToString());
            postDir.Add("x", 0.ToString());
            postDir.Add("y", 0.ToString());
            // The same buy request as BuyFishRequest, but routed to the shop callbacks with
            // "level#slot" and the price text.
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/buy", NetworkUtils.GetParamSrc(postDir), level + "#" + emptyPos, price.ToString(), BuyFishCallback_shop, true, BuyFishShopFail);
        }
        else
        {
            _lstAllItems[emptyPos].SetLevel(0);
            TipManager.Instance.OpenTips("金币不足");
            SetImmediateBuyInfo("");
        }
    }

    /// <summary>
    /// levelAndSlot is the "level#slot" string; only the slot part is used to clear the slot.
    /// </summary>
    void BuyFishShopFail(UnityWebRequest uwr, string levelAndSlot, string priceText)
    {
        int emptyP = int.Parse(levelAndSlot.Split('#')[1]);
        _lstAllItems[emptyP].SetLevel(0);
    }
    #endregion

    #region 出售
    /// <summary>
    /// Selling happens only by dragging a fish onto this button; a click just shows a hint.
    /// </summary>
    private void SellClick(GameObject go)
    {
        TipManager.Instance.OpenTips("请将鱼拖到回收按钮处收回");
    }
    #endregion

    #region 免费金币
    /// <summary>
    /// Offers a free coin amount equal to the current buy price; FreeCoinCall receives the player's
    /// choice.
    /// </summary>
    private void FreeCoinClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.Free_Coin, _imBuyPrice, 0, false, FreeCoinCall);
    }

    void FreeCoinCall(bool isGet)
    {
        if(isGet)
        {
            Dictionary<string, string> postDic = new Dictionary<string, string>();
            postDic.Add("fish_id", _imBuyLevel.ToString());
            postDic.Add("uid", UserInfoModel.Instance.UserId);
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/coin/add", NetworkUtils.GetParamSrc(postDic), FreeCoinRequestCall);
        }
    }

    /// <summary>
    /// Credits _imBuyPrice as it stands when the response arrives, then reprices the offer.
    /// </summary>
    void FreeCoinRequestCall(UnityWebRequest uwr)
    {
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                TipManager.Instance.OpenTips("已获得免费金币");
                UserInfoModel.Instance.AddCoins(_imBuyPrice);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        SetImmediateBuyInfo("");
    }
    #endregion

    /// <summary>
    /// 局内最高等级
    /// </summary>
    public int FindMaxLevel()
    {
        int max = _lstAllItems[0].Level;
        foreach (var item in _lstAllItems)
        {
            if (item.Level > max)
            {
                max = item.Level;
            }
        }
        return max;
    }

    /// <summary>
    /// Returns an item index (the map value), not a position key; slots reserved by FindEventPos
    /// count as occupied. Returns -1 when every slot is full or reserved.
    /// </summary>
    public int FindEmptyPos()
    {
        foreach (int key in _dictPos2FishIndex.Keys)
        {
            if (_lstAllItems[_dictPos2FishIndex[key]].Level == 0 && !_lstAllItems[_dictPos2FishIndex[key]].IsSetEvent)
            {
                return _dictPos2FishIndex[key];
            }
        }
        return -1;
    }

    /// <summary>
    /// Saves slot levels in position-map order as text joined by '#', e.g. levels 3, 0, 2 give
    /// "3#0#2", which InitFish_Play reads back. The trailing separator is removed.
    /// </summary>
    private void RecordFishPos()
    {
        StringBuilder poss = new StringBuilder();
        foreach (int k in _dictPos2FishIndex.Values)
        {
            poss.Append(_lstAllItems[k].Level);
            poss.Append("#");
        }
        poss.Remove(poss.Length - 1, 1);
        PlayerDataManager.FishPos = poss.ToString();
    }

    /// <summary>
    /// Half the time picks a random fallback spot (posIndex -1); otherwise reserves an empty slot
    /// with IsSetEvent and returns its position, falling back when none is free. Callers hand
    /// posIndex back to ReleaseEventPos to lift the reservation.
    /// </summary>
    public Vector3 FindEventPos(out int posIndex)
    {
        int rdIdx;
        if (Random.Range(0, 2) == 0)
        {
            rdIdx = Random.Range(0, _eventExtraPos.Length);
            posIndex = -1;
            return _eventExtraPos[rdIdx].position;
        }
        int emptyPos = FindEmptyPos();
        if (emptyPos >= 0)
        {
            _lstAllItems[emptyPos].IsSetEvent = true;
            posIndex = emptyPos;
            return _lstAllItems[emptyPos].GetNormalPosition(false);
        }
        else
        {
            rdIdx = Random.Range(0, _eventExtraPos.Length);
            posIndex = -1;
            return _eventExtraPos[rdIdx].position;
        }
    }

    public void ReleaseEventPos(int posIndex)
    {
        if (posIndex >= 0)
        {
            _lstAllItems[posIndex].IsSetEvent = false;
        }
    }

    private void HonorClick(GameObject go)
    {
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/wish/reward", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), RequestHonorCall);
    }

    /// <summary>
    /// Checks the "code" field for "200" itself instead of ValidateResponse. A positive reward is
    /// credited at once and doubling is offered; with no reward the honor screen opens directly. An
    /// empty body returns without opening anything.
    /// </summary>
    void RequestHonorCall(UnityWebRequest uwr)
    {
        string jsonStr = uwr.downloadHandler.text;
        Debug.Log(jsonStr);
        if (string.IsNullOrEmpty(jsonStr))
        {
            return;
        }
        int diamond = 0;
        try
        {
            JsonData jd = JsonMapper.ToObject(jsonStr);
            if (jd.TryGetString("code") == "200")
            {
                jd = jd["data"];
                diamond = jd.TryGetInt("reward");
            }

        }
        catch (System.Exception ex)
        {
            LogUtils.Log(ex.Message);
        }
        if (diamond > 0)
        {
            UserInfoModel.Instance.AddDiamonds(diamond);
            UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.Diamond_Normal, diamond, UserInfoModel.Instance.CurDiamonds, true, HonorDouble);
        }
        else
        {
            UIManager.Instance.OpenUiForm<HonorUI>();
        }
    }

    /// <summary>
    /// Either asks the server to double the honor reward or goes straight to the honor screen.
    /// </summary>
    void HonorDouble(bool isDouble)
    {
        if (isDouble)
        {
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/wish/double", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), HonorDoubleCall);
        }
        else
        {
            UIManager.Instance.OpenUiForm<HonorUI>();
        }
    }

    /// <summary>
    /// On success the same reward amount is credited again; the honor screen opens afterwards in
    /// every case except an empty body.
    /// </summary>
    void HonorDoubleCall(UnityWebRequest uwr)
    {
        string jsonStr = uwr.downloadHandler.text;
        Debug.Log(jsonStr);
        if (string.IsNullOrEmpty(jsonStr))
        {
            return;
        }
        int diamond = 0;
        try
        {
            JsonData jd = JsonMapper.ToObject(jsonStr);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                diamond = jd.TryGetInt("reward");
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.Log(ex.Message);
        }
        if (diamond > 0)
        {
            UserInfoModel.Instance.AddDiamonds(diamond);
            TipManager.Instance.OpenTips("已获得翻倍奖励");
        }
        UIManager.Instance.OpenUiForm<HonorUI>();
    }

    #region 拖拽
    /// <summary>
    /// Guards run in order: during tutorial step B only slot 1 reacts, a pending sale or merge
    /// blocks all presses, and empty slots are ignored. _selIndex is set before the empty check, so
    /// it may point at an empty slot after an ignored press.
    /// </summary>
    public void ItemOnDown(GameObject go, PointerEventData eventData, int selIndex)
    {
        if (_teaching != null && _teaching.IsInStepB() && selIndex != 1)
        {
            return;
        }
        // The fish on sale keeps the selection until its sale ends.
        if (_isInSale)
        {
            return;
        }
        _selIndex = selIndex;
        if (_lstAllItems[selIndex].Level == 0)
        {
            return;
        }
        if (_combineLimit)
        {
            return;
        }
        // Pressing a running fish asks the server to stop it instead of starting a drag.
        if (_lstAllItems[selIndex].IsRuning)
        {
            FishRunRequest(false, _lstAllItems[_selIndex].FishId.ToString(), _lstAllItems[_selIndex].Level.ToString(), _selIndex);
        }
        else
        {
            // Moves the view to the top of its siblings so it draws above the others, leaves the
            // placeholder at the start slot, and puts the view under the pointer by converting the
            // screen point to world and then to panel space with z at 0.
            go.transform.SetAsLastSibling();
            Vector3 pos = go.transform.position;
            _tmpItem.transform.position = pos;
            _tmpItem.SetTmpView(0.5f, _lstAllItems[selIndex].Level);
            _isInDrag = true;
            _tmpPos = _fishParentMatrix.MultiplyPoint(MainCamera.ScreenToWorldPoint(eventData.position));
            _tmpPos.z = 0f;
            go.transform.localPosition = _tmpPos;
        }
    }

    /// <summary>
    /// Keeps the view under the pointer and tests the pointer's world point against the sell
    /// button's rect in the button's own local space. The button scales to 1.3 on entry and back to
    /// 1 on exit, once per crossing.
    /// </summary>
    public void ItemOnDrag(GameObject go, PointerEventData eventData)
    {
        if (_isInDrag)
        {
            _tmpFishWorldPos = MainCamera.ScreenToWorldPoint(eventData.position);
            _tmpPos = _fishParentMatrix.MultiplyPoint(_tmpFishWorldPos);
            _tmpPos.z = 0f;
            go.transform.localPosition = _tmpPos;
            _tmpSellLocalPos = _sellBtn.transform.InverseTransformPoint(_tmpFishWorldPos);
            if (_sellBtnRect.Contains(_tmpSellLocalPos))
            {
                if (!_isInSale)
                {
                    _isInSale = true;
                    _sellBtn.transform.DOScale(1.3f, 0.2f);
                }
            }
            else
            {
                if (_isInSale)
                {
                    _isInSale = false;
                    _sellBtn.transform.DOScale(1, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Release either opens the sell panel (the sale flag stays set until FishSaleCallback) or
    /// drops the fish. A drop inside the item panel snaps to the nearest anchor by |dx|+|dy|; the
    /// start of 1000+1000 ignores anchors farther than 2000 units. Example: distances 30+40 and
    /// 10+90 pick the first, since 70 &lt; 100.
    /// </summary>
    public void ItemOnUp(GameObject go, PointerEventData eventData, int index)
    {
        if (_isInSale)
        {
            _isInDrag = false;
            _sellBtn.transform.DOScale(1, 0.2f);
            SellPanel.OpenSellPanel(_lstAllItems[_selIndex].Level, FishSaleCallback);
        }
        else
        {
            if (_isInDrag)
            {
                _isInDrag = false;
                float minX = 1000;
                float minY = 1000;
                float tmpX, tmpY;
                int selPos = -1, tmpPos = -1;
                if (_itemPanel.rect.Contains(go.transform.localPosition))
                {
                    for (int i = 0; i < _itemPosList.Length; i++)
                    {
                        tmpX = Mathf.Abs(_itemPosList[i].position.x - go.transform.position.x);
                        tmpY = Mathf.Abs(_itemPosList[i].position.y - go.transform.position.y);
                        if (tmpX + tmpY < minX + minY)
                        {
                            minX = tmpX;
                            minY = tmpY;
                            tmpPos = i;
                        }
                    }
                }
                // Converts the nearest position key into the item shown there; -1 means the drop
                // landed outside the panel.
                selPos = tmpPos >= 0 ? _dictPos2FishIndex[tmpPos] : tmpPos;
                Debug.Log(tmpPos + "_" + selPos);
                if (selPos >= 0)
                {
                    // Running or event-reserved targets refuse the drop, and the view returns to
                    // its start slot.
                    if (_lstAllItems[selPos].IsRuning || _lstAllItems[selPos].IsSetEvent)
                    {
                        selPos = -1;
                    }
                }
                if (selPos >= 0)
                {
                    if (selPos != _selIndex)
                    {
                        // The dragged view takes the target anchor in both the merge and the swap
                        // case.
                        _lstAllItems[_selIndex].transform.position = _itemPosList[tmpPos].transform.position;
                        // Equal levels merge into level + 1. isNewFish is set when that level is
                        // above the highest ever reached, and _combineLimit blocks other presses
                        // until the merge resolves.
                        if (_lstAllItems[_selIndex].Level == _lstAllItems[selPos].Level)
                        {
                            int id1 = _selIndex;
                            int id2 = selPos;
                            _combineLimit = true;
                            int target = _lstAllItems[id1].Level + 1;
                            bool isNewFish = target > UserInfoModel.Instance.MaxFishLevel;
                            CombineFishRequest(_lstAllItems[_selIndex].FishId.ToString(), _lstAllItems[selPos].FishId.ToString(), target.ToString(), isNewFish, id1, id2);
                        }
                        else
                        {
                            // Swap: the target view goes to the dragged fish's start slot and the
                            // two map entries exchange items before the order is saved.
                            _lstAllItems[selPos].transform.position = _tmpItem.transform.position;
                            int prevFishPos = GetCurFishPosKey(_selIndex);
                            int preFishIndex = _dictPos2FishIndex[tmpPos];
                            _dictPos2FishIndex[tmpPos] = _selIndex;
                            _dictPos2FishIndex[prevFishPos] = preFishIndex;
                            RecordFishPos();
                        }
                    }
                    else
                    {
                        // Dropped on its own slot: the view returns home and the map exchange is a
                        // no-op, because both keys are the same.
                        _lstAllItems[_selIndex].transform.position = _tmpItem.transform.position;
                        int prevFishPos = GetCurFishPosKey(_selIndex);
                        int preFishIndex = _dictPos2FishIndex[tmpPos];
                        _dictPos2FishIndex[tmpPos] = _selIndex;
                        _dictPos2FishIndex[prevFishPos] = preFishIndex;
                    }
                }
                else
                {
                    go.transform.position = _tmpItem.transform.position;
                }
                _tmpItem.SetTmpView(0, 1);
                // Called after every drag release, but StartRuning only acts when the release
                // point lies inside the start panel.
                StartRuning(_selIndex, MainCamera.ScreenToWorldPoint(eventData.position));
                _selIndex = -1;
            }
        }
    }
    #endregion

    #region 合并 
    /// <summary>
    /// fromId and toId are the server ids of the two fish, while fishId carries the target level as
    /// text. Item indexes id1 (dragged) and id2 (target) travel with the request into the
    /// callbacks.
    /// </summary>
    private void CombineFishRequest(string fromId, string toId, string fishId, bool newFish, int id1, int id2)
    {
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("fromId", fromId);
        postDir.Add("toId", toId);
        postDir.Add("fishId", fishId);
        postDir.Add("x", 0.ToString());
        postDir.Add("y", 0.ToString());
        postDir.Add("isNewFish", newFish ? "1" : "0");
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/combine", NetworkUtils.GetParamSrc(postDir), id1, id2, CombineFishCallback, true, CombineFishFailed);
    }

    /// <summary>
    /// Releases the merge lock so presses work again and re-saves the slot order.
    /// </summary>
    void CombineFishFailed(UnityWebRequest uwr, int id1, int id2)
    {
        _lstAllItems[id2].transform.position = _tmpItem.transform.position;
        _combineLimit = false;
        RecordFishPos();
    }

    /// <summary>
    /// Reads the new fish id, the "meeting" flag and a certificate from the response. On success
    /// every state change waits for the merge animation, about 0.4 s, so _combineLimit stays set
    /// until then.
    /// </summary>
    void CombineFishCallback(UnityWebRequest uwr, int id1, int id2)
    {
        bool isSucess = false;
        bool isQY = false;
        int newFishId = 0;
        JsonData cerJd = null;
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                jd = jd["data"];
                newFishId = jd.TryGetInt("newFishId");
                isQY = jd.TryGetBool("meeting");
                isSucess = true;
                cerJd = jd["certificate"];
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        if (isSucess)
        {
            ComposeAnimation(_lstAllItems[id1].GetNormalPosition(false), _lstAllItems[id1].transform, _lstAllItems[id2].transform, delegate ()
            {
                AudioManager.Instance.PlayOneShot("merge", Vector2.zero, 1f, 1f);
                int to = _lstAllItems[id1].Level + 1;
                // Reaching a level above the maximum unlocks it; otherwise a set meeting flag,
                // outside check mode, opens MisteryUI, whose result upgrades id1 again through
                // MisteryCallback.
                if (to > UserInfoModel.Instance.MaxFishLevel)
                {
                    UserInfoModel.Instance.UnlockNewFish(to, newFishId, cerJd);
                }
                else
                {
                    if (isQY && !UserInfoModel.IsInCheck)
                    {
                        UIManager.Instance.OpenUiForm<MisteryUI>().SetProperties(to, newFishId, MisteryCallback);
                        _misteryID = id1;
                    }
                }

                _lstAllItems[id1].UpgradeLevel(newFishId);
                _lstAllItems[id2].Clear();
                _lstAllItems[id2].transform.position = _tmpItem.transform.position;
                // The merged fish stays at the target position and the cleared view takes the
                // dragged fish's old position. Example: item 4 from position 4 merged onto item 7
                // at position 7 gives map[4] = 7 and map[7] = 4.
                int prevFishPos = GetCurFishPosKey(id1);
                int curFishPos = GetCurFishPosKey(id2);
                _dictPos2FishIndex[prevFishPos] = id2;
                _dictPos2FishIndex[curFishPos] = id1;
                _combineLimit = false;
                RecordFishPos();
            });
            // The tutorial's merge step ends when the response arrives, before the animation
            // finishes.
            if (_teaching != null)
            {
                _teaching.StepBOver();
            }
        }
        else
        {
            _lstAllItems[id2].transform.position = _tmpItem.transform.position;
            _combineLimit = false;
            RecordFishPos();
        }
    }

    private void MisteryCallback(int newId)
    {
        if (_misteryID > -1)
        {
            _lstAllItems[_misteryID].UpgradeLevel(newId);
            _misteryID = -1;
        }
    }
    #endregion

    #region 赛道
    /// <summary>
    /// A free lane exists when any of arrows 9 down to 0 is not in place.
    /// </summary>
    bool IsLeftArrow()
    {
        for (int i = 9; i >= 0; i--)
        {
            if (!_lstArrows[i].isInPlace)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// With isAlloc, claims the highest-index arrow that is not in place and shows MAX_ARROW_COUNT
    /// − i as the count, e.g. i = 9 with a maximum of 10 gives "1/10". Without it, the arrow just
    /// above the highest free one is released. Example: arrows 0–6 free and 7–9 in place releases
    /// 7. With none free, arrow 0 is released and the count reads 9. Returns true only when an
    /// arrow was claimed.
    /// </summary>
    bool UpdateArrow(bool isAlloc)
    {
        if (!isAlloc && GetArrowCount() == 0)
        {
            _lstArrows[0].SetStat(false);
            _txtFishCount.text = StringUtils.Format("{0}/10", 9);
            return false;
        }
        for (int i = 9; i >= 0; i--)
        {
            if (isAlloc)
            {
                if (!_lstArrows[i].isInPlace)
                {
                    _lstArrows[i].SetStat(true);
                    _txtFishCount.text = StringUtils.Format("{0}/10", ConstantUtils.MAX_ARROW_COUNT - i);
                    return true;
                }
            }
            else
            {
                if (!_lstArrows[i].isInPlace && i < _lstArrows.Count - 1)
                {
                    _lstArrows[i + 1].SetStat(false);
                    _txtFishCount.text = StringUtils.Format("{0}/10", ConstantUtils.MAX_ARROW_COUNT - GetArrowCount());
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts arrows whose isInPlace is false.
    /// </summary>
    private int GetArrowCount()
    {
        int freeCount = 0;
        foreach (var arrow in _lstArrows)
        {
            if (!arrow.isInPlace)
            {
                freeCount++;
            }
        }
        return freeCount;
    }

    /// <summary>
    /// Reverse lookup in the position map; returns -1 when the item is not mapped.
    /// </summary>
    private int GetCurFishPosKey(int fishIdx)
    {
        foreach (int key in _dictPos2FishIndex.Keys)
        {
            if (_dictPos2FishIndex[key] == fishIdx)
            {
                return key;
            }
        }
        return -1;
    }

    void LogPosIndex()
    {
        foreach (var key in _dictPos2FishIndex.Keys)
        {
            Debug.Log("id:" + key + " index:" + _dictPos2FishIndex[key]);
        }
    }
    #endregion

    #region 动画
    /// <summary>
    /// Item a slides to 70 units left of b and then onto it, while b bumps 70 units right and back;
    /// both take 0.4 s. The effect and the callback fire when b's sequence completes.
    /// </summary>
    public void ComposeAnimation(Vector3 effectPos, Transform a, Transform b, System.Action callback)
    {
        float offsetX = 70f;
        float time = 0.2f;
        Sequence seqA = DOTween.Sequence();
        seqA.Append(a.DOLocalMoveX(b.localPosition.x - offsetX, time));
        seqA.Append(a.DOLocalMoveX(b.localPosition.x, time));

        Sequence seqB = DOTween.Sequence();
        seqB.Append(b.DOLocalMoveX(b.localPosition.x + offsetX, time));
        seqB.Append(b.DOLocalMoveX(b.localPosition.x, time));
        seqB.onComplete = () =>
        {
            GameManager.Instance.PlayComposeEffect(effectPos);
            callback?.Invoke();
        };
    }

    /// <summary>
    /// The runner for index must exist in _dictRuningFish. It flies back to its slot in 0.2 s; only
    /// then is it destroyed and unregistered, the slot marked as not running, an arrow released and
    /// the interval reward refreshed.
    /// </summary>
    public void StopRun(int index)
    {
        FishItem fi = _dictRuningFish[index];
        fi.DOKill(false);
        fi.transform.DOMove(_lstAllItems[index].GetNormalPosition(false), 0.2f).onComplete = () =>
        {
            Destroy(fi.gameObject);
            _dictRuningFish.Remove(index);
            _lstAllItems[index].SetRunStatus(false);
            UpdateArrow(false);
            UpdateUserInterval();
        };
    }

    /// <summary>
    /// The drop point is tested in the start panel's local space; a fish only starts when a lane is
    /// free, and the actual start happens in FishRunCallback.
    /// </summary>
    public void StartRuning(int index, Vector3 pos)
    {
        Rect r = _startPanel.rect;
        if (r.Contains(_startPanel.worldToLocalMatrix.MultiplyPoint(pos)))
        {
            if (IsLeftArrow())
            {
                FishRunRequest(true, _lstAllItems[index].FishId.ToString(), _lstAllItems[index].Level.ToString(), index);
            }
            else
            {
                TipManager.Instance.OpenTips("河道已满");
            }
        }
    }

    /// <summary>
    /// type "1" starts and "0" stops a run; "id" is the server fish id and "fishId" the level. The
    /// item index goes to the matching callback.
    /// </summary>
    void FishRunRequest(bool isStartRun, string fishId, string fishLevel, int id)
    {
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("type", isStartRun ? "1" : "0");
        postDir.Add("id", fishId);
        postDir.Add("fishId", fishLevel);
        postDir.LogDictionary();
        if (isStartRun)
        {
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/moving", NetworkUtils.GetParamSrc(postDir), id, FishRunCallback);
        }
        else
        {
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/moving", NetworkUtils.GetParamSrc(postDir), id, FishRunCallback_Stop);
        }
    }

    void FishRunCallback_Stop(UnityWebRequest uwr, int id)
    {
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                StopRun(id);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    /// <summary>
    /// On a valid response the runner spawns only if UpdateArrow(true) claims an arrow. Its lap
    /// time follows the same halving rule as InitRuningFish, and index is captured directly because
    /// it is a parameter.
    /// </summary>
    void FishRunCallback(UnityWebRequest uwr, int index)
    {
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                if (UpdateArrow(true))
                {
                    _lstAllItems[index].SetRunStatus(true);
                    FishItem fi = Instantiate(_prefMainItem, _pathPanel);
                    fi.transform.localPosition = _startPos;
                    FishModel fm = GameManager.Instance.GetFishModelById(_lstAllItems[index].Level);
                    fi.SetData(fm, FishItemType.Run);
                    _dictRuningFish.Add(index, fi);
                    int scaleRun = UserInfoModel.Instance.SpeedUpTime > 0 ? 2 : 1;
                    fi.IsOnSpeedup = scaleRun == 2;
                    var cr = fi.transform.DOLocalPath(_lstPath, fm.intervalSec / scaleRun, PathType.CatmullRom).SetOptions(true)
                        .SetLookAt(0.01f).SetEase(Ease.Linear).SetLoops(-1);
                    cr.onWaypointChange = delegate (int p)
                    {
                        ItemOnTerminal(p, index);
                    };
                    if (_teaching != null)
                    {
                        _teaching.StepCOver();
                    }
                    UpdateUserInterval();
                }
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Counts down the whole seconds left until SpeedUpTime, measured against the current time in
    /// GetTimeStampByDateTime's units. The do-while shows the value at least once: with 3 left it
    /// shows 3s, 2s, 1s and ends after three seconds, and with 0 it shows 0s for one second. At the
    /// end it clears SpeedUpTime and sets _isStopSpeed, which ItemOnTerminal uses to slow runners
    /// back down.
    /// </summary>
    IEnumerator SpeedStop()
    {
        _isStopSpeed = false;
        long targetTime = UserInfoModel.Instance.SpeedUpTime;
        long restSeconds = targetTime - DateUtils.GetTimeStampByDateTime(System.DateTime.Now);
        if (restSeconds <= 0)
        {
            _speedBtnDo.SetActive(false);
        }
        else
        {
            _speedBtnDo.SetActive(true);
        }
        do
        {
            _txtTime.text = StringUtils.Format("{0}s", restSeconds);
            yield return WaitforUtils.WaitForSeconds(1);
        } while (--restSeconds > 0);
        yield return WaitforUtils.WaitFrame;
        _isStopSpeed = true;
        UserInfoModel.Instance.SpeedUpTime = 0;
        _coroSpeed = null;
        _speedBtnDo.SetActive(false);
        UpdateUserInterval();
    }

    /// <summary>
    /// Resets every runner to the start, waits 0.2 s, then restarts each at half its lap time, 0.1
    /// s apart so they do not bunch up. The key list is copied because runners can be added or
    /// removed during the waits; removed keys are skipped.
    /// </summary>
    IEnumerator SpeedUpCoro()
    {
        foreach (var key in _dictRuningFish.Keys)
        {
            _dictRuningFish[key].transform.DOKill(false);
            _dictRuningFish[key].transform.localPosition = _startPos;
        }
        yield return WaitforUtils.WaitForSeconds(0.2f);

        // A copy of the keys, as fish may start or stop running during the waits.
        foreach (var key in new List<int>(_dictRuningFish.Keys))
        {
            yield return WaitforUtils.WaitForSeconds(0.1f);
            if (!_dictRuningFish.ContainsKey(key))
            {
                continue;
            }
            _dictRuningFish[key].IsOnSpeedup = true;
            var cr = _dictRuningFish[key].transform.DOLocalPath(_lstPath, _dictRuningFish[key].IntervalSec / 2, PathType.CatmullRom).SetOptions(true)
                    .SetLookAt(0.01f).SetEase(Ease.Linear).SetLoops(-1);
            cr.onWaypointChange = delegate (int p)
            {
                ItemOnTerminal(p, key);
            };
        }
    }

    /// <summary>
    /// Puts one runner back on the path at normal lap time, after resetting it to the start and
    /// waiting 0.2 s.
    /// </summary>
    IEnumerator ChangeFishStopSpeedUp(int index)
    {
        FishItem item = _dictRuningFish[index];
        item.transform.DOKill(false);
        item.transform.localPosition = _startPos;
        yield return WaitforUtils.WaitForSeconds(0.2f);
        item.IsOnSpeedup = false;
        var cr = item.transform.DOLocalPath(_lstPath, item.IntervalSec, PathType.CatmullRom).SetOptions(true).SetLookAt(0.01f).SetEase(Ease.Linear).SetLoops(-1);
        cr.onWaypointChange = delegate (int p)
        {
            ItemOnTerminal(p, index);
        };
    }

    /// <summary>
    /// With no speed-up active, SpeedUpTime becomes the end timestamp (now + time), coins rain and
    /// runners restart fast. With one active, time seconds are added to the end, e.g. end T and
    /// time 60 give T + 60. The countdown restarts in both cases, which also resets _isStopSpeed.
    /// </summary>
    public void FishSpeedUp(int time, bool isInit = false)
    {
        _speedBtn.gameObject.SetActive(UserInfoModel.Instance.TodayEventGetCount < UserInfoModel.Instance.MaxDayEventCount);
        if (UserInfoModel.Instance.SpeedUpTime <= 0 | isInit)
        {
            UserInfoModel.Instance.SpeedUpTime += DateUtils.GetTimeStampByDateTime(System.DateTime.Now.AddSeconds(time));
            GameManager.Instance.PlayCoinRain();
            StartCoroutine(SpeedUpCoro());
        }
        else
        {
            UserInfoModel.Instance.SpeedUpTime += time;
        }
        if (_coroSpeed != null)
        {
            StopCoroutine(_coroSpeed);
        }
        _coroSpeed = StartCoroutine(SpeedStop());
        UpdateUserInterval();
    }

    public void UpdateUserInterval()
    {
        UserInfoModel.Instance.RefreshUserIntervalReward?.Invoke();
    }

    /// <summary>
    /// Waypoint 0 is the lap start: once a speed-up has ended, a runner still flagged fast is
    /// rebuilt at normal speed there. Waypoint 6 is the payout point, worth the slot's
    /// IntervalReward; every other waypoint is ignored.
    /// </summary>
    void ItemOnTerminal(int p, int index)
    {
        if (p == 0)
        {
            if (_isStopSpeed)
            {
                if (_dictRuningFish[index].IsOnSpeedup)
                {
                    StartCoroutine(ChangeFishStopSpeedUp(index));
                }
            }
            return;
        }
        else if (p != 6)
        {
            return;
        }
        AudioManager.Instance.PlayOneShot("coin", Vector2.zero, 1, 1);
        double reward = _lstAllItems[index].IntervalReward;
        string rewardJia = StringUtils.Format("+{0}", MiscUtils.GetDataUnit(reward));
        GameManager.Instance.PlayCoinEffect(_terminalRect.transform.position);
        UserInfoModel.Instance.AddCoins(reward);
        // The pulse sequence is built once with auto-kill off and then replayed with Restart, so
        // repeated payouts do not stack new tweens on the terminal.
        if (terminalSeq != null)
        {
            terminalSeq.Restart();
        }
        else
        {
            terminalSeq = DOTween.Sequence();
            terminalSeq.SetAutoKill(false);
            terminalSeq.Append(_terminalRect.transform.DOScale(1.3f, 0.15f));
            terminalSeq.Append(_terminalRect.transform.DOScale(1f, 0.1f));
        }
        CoinGetEffect(rewardJia);
    }

    /// <summary>
    /// Uses the first inactive pooled text; if all are busy, the popup is skipped. Each slot's
    /// sequence is built on first use: rise 40 units while scaling to 1.2, then up to 60 above the
    /// start while scaling back to 1. Later uses replay it with Restart, reaching the same
    /// positions.
    /// </summary>
    private void CoinGetEffect(string coinCounts)
    {
        for (int i = 0; i < _lstCoinGetTxts.Count; i++)
        {
            if (!_lstCoinGetTxts[i].gameObject.activeSelf)
            {
                Transform tmp = _lstCoinGetTxts[i].transform;
                tmp.localPosition = _prefTextCoinGet.transform.localPosition + _coinTxtOffsetY * i;
                _lstCoinGetTxts[i].text = coinCounts;
                _lstCoinGetTxts[i].gameObject.SetActive(true);
                if (!_lstCoinTxtAnim[i].playedOnce)
                {
                    _lstCoinTxtAnim[i] = DOTween.Sequence();
                    _lstCoinTxtAnim[i].SetAutoKill(false);
                    _lstCoinTxtAnim[i].Append(tmp.DOLocalMoveY(tmp.localPosition.y + 40f, 0.3f));
                    _lstCoinTxtAnim[i].Join(tmp.DOScale(1.2f, 0.5f));
                    _lstCoinTxtAnim[i].Append(tmp.DOLocalMoveY(tmp.localPosition.y + 60f, 0.2f));
                    _lstCoinTxtAnim[i].Join(tmp.DOScale(1, 0.3f));
                    _lstCoinTxtAnim[i].onComplete = () =>
                    {
                        _lstCoinGetTxts[i].gameObject.SetActive(false);
                    };
                }
                else
                {
                    _lstCoinTxtAnim[i].Restart();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Sends the selected slot's level and server id; _selIndex must still point at the fish being
    /// sold when the response arrives.
    /// </summary>
    private void FishSellRequest()
    {
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("fishId", _lstAllItems[_selIndex].Level.ToString());
        postDir.Add("id", _lstAllItems[_selIndex].FishId.ToString());
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/fish/recycle", NetworkUtils.GetParamSrc(postDir), FishSellCallback);
    }

    /// <summary>
    /// On success credits the level's sellPrice, empties the slot, returns the view to its start
    /// slot and ends the sale.
    /// </summary>
    void FishSellCallback(UnityWebRequest uwr)
    {
        try
        {
            JsonData jd = JsonMapper.ToObject(uwr.downloadHandler.text);
            Debug.LogError(uwr.downloadHandler.text);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                double sellPrice = GameManager.Instance.GetFishModelByIdWithoutCopy(_lstAllItems[_selIndex].Level).sellPrice;
                UserInfoModel.Instance.AddCoins(sellPrice);
                _lstAllItems[_selIndex].Clear();
                _lstAllItems[_selIndex].transform.position = _tmpItem.transform.position;
                _tmpItem.SetTmpView(0, 1);
                _selIndex = -1;
                _isInSale = false;
                AudioManager.Instance.PlayOneShot("recovery", Vector2.zero, 1f, 1f);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
        // A refused sale returns the fish as a cancelled one does.
        if (_isInSale)
        {
            FishSaleCallback(false);
        }
    }

    /// <summary>
    /// Receives the sell panel's answer: confirm posts the sale, cancel returns the fish to its
    /// start slot and ends the sale state.
    /// </summary>
    void FishSaleCallback(bool isSaleSuccess)
    {
        if (isSaleSuccess)
        {
            FishSellRequest();
        }
        else
        {
            _lstAllItems[_selIndex].transform.position = _tmpItem.transform.position;
            _tmpItem.SetTmpView(0, 1);
            _selIndex = -1;
            _isInSale = false;
        }
    }
    #endregion

    /// <summary>
    /// Starts the chest 100 units beyond the right edge of the canvas and loops it to the mirrored
    /// point on the left over 8 s. Example: a width of 1080 gives x from 640 to −640. Each chest
    /// already unopened adds 3 s of delay so two chests do not overlap.
    /// </summary>
    public void GenerateChest()
    {
        Debug.Log("GenerateChest");
        GameObject go = Instantiate(_prefChest, _chestPanel);
        UGUIEventListener.Get(go).onClick = OpenChest;
        float screenWidthHalf = ApplicationController.MainCanvasWidth / 2f + 100f;
        Vector3 targetPos = new Vector3(screenWidthHalf, 0, 0);
        go.transform.localPosition = targetPos;
        go.transform.DOLocalMoveX(-screenWidthHalf, 8f).SetDelay(PlayerDataManager.UnopenChestCount * 3).SetLoops(-1);
        PlayerDataManager.UnopenChestCount++;
    }

    /// <summary>
    /// Picks the chest reward row with the same weighted roll as SpeedClick and sends its id with
    /// "double" 0. The clicked chest is kept in _tmpChest for ChestCallback to remove.
    /// </summary>
    void OpenChest(GameObject go)
    {
        JsonData jd = Managers.AssetManager.Instance.GetCommonJsonByPath("box");
        int rdV = UnityEngine.Random.Range(0, 10000);
        int sum = 0;
        int indexPos = 0;
        for (int i = 0; i < jd.Count; i++)
        {
            sum += jd[i].TryGetInt("Weight");
            if (rdV <= sum)
            {
                indexPos = i;
                break;
            }
        }
        chestId = jd[indexPos].TryGetInt("Id");
        Dictionary<string, string> postDir = new Dictionary<string, string>();
        postDir.Add("uid", UserInfoModel.Instance.UserId);
        postDir.Add("id", chestId.ToString());
        postDir.Add("double", 0.ToString());
        NetworkUtils.SendHttpPostRequest("https://game-server.example/api/coin/box", NetworkUtils.GetParamSrc(postDir), ChestCallback);
        _tmpChest = go;
    }

    /// <summary>
    /// On a valid response counts today's opened chest, removes the chest and its unopened count,
    /// credits the "coin" field as diamonds, offers doubling and resumes the spawn timer if chests
    /// remain today.
    /// </summary>
    void ChestCallback(UnityWebRequest uwr)
    {
        var infoModel = UserInfoModel.Instance;
        string jsonStr = uwr.downloadHandler.text;
        JsonData dataJd = null;
        try
        {
            JsonData jd = JsonMapper.ToObject(jsonStr);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                dataJd = jd["data"];
                infoModel.TodayChestGetCount++;
            }

        }
        catch (System.Exception ex)
        {
            LogUtils.Log(ex.Message);
        }
        if (dataJd != null)
        {
            if (_tmpChest)
            {
                _tmpChest.transform.DOKill(false);
                Destroy(_tmpChest);
                PlayerDataManager.UnopenChestCount--;
            }
            int p = dataJd.TryGetInt("coin");
            // Remembered so ChestDoubleCallback can credit the same amount again.
            chestRewardCount = p;
            infoModel.AddDiamonds(p);
            UIManager.Instance.OpenUiForm<RewardGetUI>().SetUIProperties(RewardUIType.Diamond_Normal, p, infoModel.CurDiamonds, true, ChestDouble);
            if (infoModel.GetRestChestCount() > 0)
            {
                _ChestTimeRuning = true;
            }
        }
    }

    void ChestDouble(bool isDouble)
    {
        if (isDouble)
        {
            Dictionary<string, string> requestDic = new Dictionary<string, string>();
            requestDic.Add("uid", UserInfoModel.Instance.UserId);
            requestDic.Add("id", chestId.ToString());
            NetworkUtils.SendHttpPostRequest("https://game-server.example/api/coin/boxDouble", NetworkUtils.GetParamSrc(requestDic), ChestDoubleCallback);
        }
    }

    /// <summary>
    /// Credits the remembered chest reward a second time when the server accepts the doubling.
    /// </summary>
    void ChestDoubleCallback(UnityWebRequest uwr)
    {
        string jsonStr = uwr.downloadHandler.text;
        try
        {
            JsonData jd = JsonMapper.ToObject(jsonStr);
            if (NetworkUtils.ValidateResponse(ref jd))
            {
                TipManager.Instance.OpenTips("已获得翻倍奖励");
                UserInfoModel.Instance.AddDiamonds(chestRewardCount);
            }
        }
        catch (System.Exception ex)
        {
            LogUtils.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Catches up on chests missed while offline: elapsed time ÷ interval plus chests left unopened
    /// last session, capped at 2, or exactly 1 when only one may still be collected today. Example:
    /// interval 300, 700 s away and 1 unopened gives 2 + 1 = 3, capped to 2.
    /// </summary>
    public void InitChestInfo()
    {
        _chestInterval = UserInfoModel.Instance.ChestInterval;
        Debug.Log("InitChestInfo");
        int maxGetCount = UserInfoModel.Instance.GetRestChestCount();
        if (maxGetCount > 0)
        {
            int tmpCh = PlayerDataManager.UnopenChestCount;
            // Reset first because GenerateChest increments this count for every chest it places.
            PlayerDataManager.UnopenChestCount = 0;
            string lastTimestamp = PlayerDataManager.LastOnlineTimeStamp;
            long cur = DateUtils.GetCurTimeStamp();
            long intervalTimestamp = cur - System.Convert.ToInt64(lastTimestamp);
            long showChestCount = intervalTimestamp / _chestInterval;
            showChestCount += tmpCh;
            if (showChestCount > 2)
            {
                showChestCount = 2;
            }
            if (maxGetCount == 1)
            {
                showChestCount = 1;
            }
            if (showChestCount == 0)
            {
                _ChestTimeRuning = true;
            }
            else if (showChestCount == 1)
            {
                GenerateChest();
                // The chest just made may be the last one of the day.
                _ChestTimeRuning = maxGetCount > 1;
            }
            else
            {
                // With two chests shown the timer stays off; ChestCallback restarts it once one is
                // opened.
                GenerateChest();
                GenerateChest();
            }
        }
    }

    /// <summary>
    /// Sums Production over running slots and doubles the total while a speed-up is active, e.g. 30
    /// and 20 give 50, or 100 during a speed-up.
    /// </summary>
    public double GetEverySecReward()
    {
        double rw = 0;
        for (int i = 0; i < _lstAllItems.Count; i++)
        {
            if (_lstAllItems[i].IsRuning)
            {
                rw += _lstAllItems[i].Production;
            }
        }
        if (UserInfoModel.Instance.SpeedUpTime > 0)
        {
            rw += rw;
        }
        return rw;
    }
    #region 销毁
    /// <summary>
    /// Removes the two coin handlers added in Init, so the shared model no longer calls into a
    /// destroyed screen.
    /// </summary>
    private void OnDestroy()
    {
        UserInfoModel.Instance.RefreshUserCoins -= RefreshIMBtnState;
        UserInfoModel.Instance.RefreshUserCoins -= SetImmediateBuyInfo;
    }
    #endregion

    /// <summary>
    /// Restarts the countdown on regaining focus, so the remaining time is measured again from the
    /// clock after the app was in the background.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            if (_coroSpeed != null)
            {
                StopCoroutine(_coroSpeed);
            }    
            _coroSpeed = StartCoroutine(SpeedStop());
        }
    }
}
