/*
 * Drives the withdrawal screen. Init builds one CashItem per Cash config entry and wires up
 * selection. Open and the static RefreshCashMethod fetch the index data, which sets the balance,
 * the daily count and the limit flags for the options with Cash 1 and 2. The Alipay button first
 * requires a bound phone. It then either opens the Alipay panel for the selected option or, if an
 * Alipay account is already stored, posts the confirm directly. _seleIndex feeds both paths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using LitJson;
using Managers;
using Utils;
using UnityEngine.Events;

public class CashUI : UIGF.BaseUIForm
{
    #region Inspector
    [SerializeField] private GameObject _btnWechat = null;
    [SerializeField] private GameObject _btnAlipay = null;
    [SerializeField] private GameObject _btnRecord = null;
    [SerializeField] private RectTransform _traContent = null;
    [SerializeField] private Text _txtCashNumber = null;
    [SerializeField] private Text _txtTimes = null;
    [SerializeField] private Text _txtCond = null;

    [SerializeField] private CashItem _prefItem = null;
    [SerializeField] private CashRecordPanel _panelRecord = null;
    [SerializeField] private CashAlipayPanel _panelAlipay = null;
    #endregion

    #region Private
    /// <summary>
    /// Items are kept in config order; their positions are the indexes used by _seleIndex and the
    /// click closures.
    /// </summary>
    private List<CashItem> _lstAllItems = new List<CashItem>();
    private int TodayCashTimes = 0;
    /// <summary>
    /// Shown as the denominator of the daily count and replaced by the server's upper value.
    /// </summary>
    private int MaxDayCashTimes = 1;
    private float CanCash = 0;

    private const string _formatCondition = "提现需要：连续登录{0}天（当前{1}天）";
    private const string _formatLimit = "今日已提现次数：{0}/{1}";

    private bool _isCash1 = false;
    private bool _isCash2 = false;
    /// <summary>
    /// Starts at 2 to match the item that LoadCashItem selects by default.
    /// </summary>
    private int _seleIndex = 2;

    public delegate void CashRefreshDel();
    /// <summary>
    /// Static so the Alipay panel can request a refresh. Init subscribes CashRef and OnDestroy
    /// clears the delegate.
    /// </summary>
    public static CashRefreshDel RefreshCashMethod;
    #endregion

    #region Init
    public override void Init()
    {
        base.Init();
        BindListener();
        LoadCashItem();

        RefreshCashMethod += CashRef;
    }

    private void CashRef()
    {
        NetworkUtils.SendHttpPostRequest("https://game-api.example/api/withdraws/index", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), CashIndexCallback);
    }

    public override void Open()
    {
        base.Open();
        NetworkUtils.SendHttpPostRequest("https://game-api.example/api/withdraws/index", NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId), CashIndexCallback);
    }

    private void CashIndexCallback(UnityEngine.Networking.UnityWebRequest uwr)
    {
        string response = uwr.downloadHandler.text;

        try
        {
            JsonData json = JsonMapper.ToObject(response);

            if (NetworkUtils.ValidateResponse(ref json))
            {
                // The fields below come from the data object. On any failure they keep their
                // previous values, but the view is still redrawn.
                json = json["data"];
                CanCash = json.TryGetFloat("canCash");
                MaxDayCashTimes = json.TryGetInt("upper");
                // The server sends a yes/no flag, so the shown count is only ever 0 or 1; for
                // example, it reads 1/1 after a withdrawal today.
                TodayCashTimes = json.TryGetBool("today") ? 1 : 0;

                _isCash1 = json.TryGetBool("new_1");
                _isCash2 = json.TryGetBool("new_2");
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        RefreshView();
    }
    #endregion

    #region Core
    private void BindListener()
    {
        UGUIEventListener.Get(_btnWechat).onClick = WechatClick;
        UGUIEventListener.Get(_btnAlipay).onClick = AlipayClick;
        UGUIEventListener.Get(_btnRecord).onClick = RecordClick;
    }

    private void RefreshView()
    {
        _txtCashNumber.text = StringUtils.Format("{0}元", CanCash);
        _txtTimes.text = StringUtils.Format(_formatLimit, TodayCashTimes, MaxDayCashTimes);

        for (int i = 0; i < _lstAllItems.Count; i++)
        {
            CashItem item = _lstAllItems[i];

            // Only options with Cash 1 or 2 take their limit flag from the server; all others keep
            // theirs.
            if (item.Cash == 1)
            {
                item.SetLimit(_isCash1);
            }
            else if (item.Cash == 2)
            {
                item.SetLimit(_isCash2);
            }
        }
    }

    private void WechatClick(GameObject go)
    {
        TipManager.Instance.OpenTips("暂不支持");
    }

    private void AlipayClick(GameObject go)
    {
        UserInfoModel model = UserInfoModel.Instance;

        if (string.IsNullOrEmpty(model.Phone))
        {
            UIGF.UIManager.Instance.OpenUiForm<BindPhoneUI>().SetTips(LoginMethod.Phone);
        }
        else
        {
            if (string.IsNullOrEmpty(model.AliAccount))
            {
                _panelAlipay.OpenAlipayCash(_lstAllItems[_seleIndex].ServerCash, _lstAllItems[_seleIndex].Diamond);
            }
            else
            {
                Dictionary<string, string> _dict = new Dictionary<string, string>();
                _dict.Add("uid", UserInfoModel.Instance.UserId);
                _dict.Add("channel", "2");
                _dict.Add("amount", _lstAllItems[_seleIndex].ServerCash.ToString());
                // The selected index travels with the request, so the reply deducts diamonds for
                // that option.
                NetworkUtils.SendHttpPostRequest("https://game-api.example/api/withdraws/confirm", NetworkUtils.GetParamSrc(_dict), _seleIndex, CashRequestCallback);
            }
        }
    }

    private void CashRequestCallback(UnityEngine.Networking.UnityWebRequest uwr, int index)
    {
        string response = uwr.downloadHandler.text;

        try
        {
            JsonData json = JsonMapper.ToObject(response);

            if (NetworkUtils.ValidateResponse(ref json))
            {
                TipManager.Instance.OpenTips(json.TryGetString("message"));
                // The option withdrawn, whatever is selected by the time the reply comes.
                UserInfoModel.Instance.AddDiamonds(-_lstAllItems[index].Diamond);
            }
        }
        catch (System.Exception e)
        {
            LogUtils.LogError(e.Message);
        }
    }

    private void RecordClick(GameObject go)
    {
        _panelRecord.Open();
    }
    #endregion

    #region CashItem
    private void LoadCashItem()
    {
        JsonData json = AssetManager.Instance.GetCommonJsonByPath("Cash");
        int count = 0;

        foreach (JsonData item in json)
        {
            CashModel model = new CashModel();
            model.Id = item.TryGetInt("Id");
            model.Diamond = item.TryGetInt("Diamond");
            model.Cash = item.TryGetInt("Cash");
            model.Gift = item.TryGetInt("Gift");
            model.NewComer= item.TryGetInt("New");
            model.Days = item.TryGetInt("Days");

            // count is declared outside the loop, so each closure needs its own copy; otherwise
            // every item would report the final count.
            int tmpi = count;
            CashItem citem = Instantiate(_prefItem, _traContent);
            citem.Init(model);
            UGUIEventListener.Get(citem.gameObject).onClick = (GameObject a) =>{CashItemClick(tmpi);};

            _lstAllItems.Add(citem);

            count++;
        }

        // Needs at least three config entries. This highlights the third one by default without
        // touching the others, which all start deselected.
        _lstAllItems[2].MainClick();
    }

    private void CashItemClick(int index)
    {
        // A click on a limited option is ignored and keeps the current selection.
        if (index >= 0 && _lstAllItems[index].Limit)
        {
            return;
        }

        _seleIndex = index;

        for (int i = 0; i < _lstAllItems.Count; i++)
        {
            if (i == index)
            {
                _lstAllItems[i].MainClick();
            }
            else
            {
                _lstAllItems[i].Deselect();
            }
        }

        // The condition line appears only for options that need login days; for example, 7
        // required with 3 logged fills both numbers into the template.
        _txtCond.gameObject.SetActive(_lstAllItems[index].CondDays > 0);
        _txtCond.text = StringUtils.Format(_formatCondition, _lstAllItems[index].CondDays, UserInfoModel.Instance.LoginSequenceDays);
    }
    #endregion

    #region Destroy
    private void OnDestroy()
    {
        // Clears the static hook so the Alipay panel no longer calls into this destroyed form.
        RefreshCashMethod = null;
    }
    #endregion
}
