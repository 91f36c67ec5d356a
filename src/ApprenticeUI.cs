/*
 * Shows the player's apprentice list and dividend totals, loaded page by page from one HTTP
 * endpoint. Every request carries uid, level and the current page number, and _pageNum is advanced
 * right after sending so it names the next page to fetch. Each response appends AppItem rows under
 * _traContent, refreshes the summary texts and tells the paged scroll view that the load finished.
 * Switching the sort tab clears the rows and restarts at page 1, and Close clears them and resets
 * the page counter.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;


public class ApprenticeUI : UIGF.BaseUIForm
{
    [SerializeField] private ScrollRectPaged _pageRect;
    [SerializeField] private GameObject _btnDaySort;
    [SerializeField] private GameObject _objDaysselect;
    [SerializeField] private GameObject _btnTotalSort;
    [SerializeField] private GameObject _objTsselect;
    [SerializeField] private GameObject _objDefault;
    [SerializeField] private RectTransform _traContent;
    [SerializeField] private AppItem _prefAppItem;
    [SerializeField] private GameObject _btnShare;
    [SerializeField] private GameObject _btnGLue;

    [SerializeField] private Text _txtYesterday;
    [SerializeField] private Text _txtToday;
    [SerializeField] private Text _txtTotal;
    [SerializeField] private Text _txtBest;
    [SerializeField] private Text _txtAppCount;
    [SerializeField] private Text _txtContent;

    [SerializeField] private ApprenticeFeetUI _uiFeet;


    private const string _formatBest = "昨日最高分红者：{0}--{1}";
    private const string _formatYesterday = "昨日分红：{0}";
    private const string _formatTotal = "累计分红：{0}";
    private const string _formatToday = "今日分红：{0}";
    private const string _formatAppCount = "我的徒弟：{0}人";

    private int _appCount;
    private int _totalDividend;
    private int _yesterdayDividend;
    private int _todayDividend;
    private string _content;

    /// <summary>
    /// Rows created from responses, in arrival order; RefreshView uses its count to decide whether
    /// the empty-list placeholder shows.
    /// </summary>
    private List<AppItem> _lstAllItems = new List<AppItem>();
    private bool _isDaySort = true;
    /// <summary>
    /// Next page to request, starting at 1. Example: after a tab switch page 1 is sent and this
    /// becomes 2, so the next scroll-triggered load asks for page 2.
    /// </summary>
    private int _pageNum = 1;
    // 1表示今日,2表示累计
    private int _curSelLevel = 1;


    public override void Init()
    {
        base.Init();
        BindListener();
        // With _isDaySort starting true this runs SortListToday, which clears the rows and sends a
        // page 1 request with level 1.
        SortStatus();
    }

    public override void Open()
    {
        base.Open();
        // Share stays hidden while UserInfoModel.IsInCheck is set, matching BindListener.
        _btnShare.SetActive(!UserInfoModel.IsInCheck);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("uid", UserInfoModel.Instance.UserId);
        data.Add("level", _curSelLevel + "");
        data.Add("page", _pageNum + "");
        NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/pupil/index", NetworkUtils.GetParamSrc(data), RequestInfoCallback);
        _pageNum++;
    }

    public override void Close()
    {
        base.Close();
        // Rows and list are cleared together with the page reset, so the next load rebuilds from
        // page 1.
        UIUtils.DestroyChildren(_traContent);
        _lstAllItems.Clear();
        _pageNum = 1;
    }

    void RefreshView()
    {
        UserInfoModel uim = UserInfoModel.Instance;
        _txtBest.text = StringUtils.Format(_formatBest, uim.YestdMaxUserName, uim.YestMaxCount);
        _txtYesterday.text = StringUtils.Format(_formatYesterday, _yesterdayDividend);
        _txtTotal.text = StringUtils.Format(_formatTotal, _totalDividend);
        _txtAppCount.text = StringUtils.Format(_formatAppCount, _appCount);
        _txtToday.text = StringUtils.Format(_formatToday, _todayDividend);
        // The placeholder appears only when no rows exist; this method runs only for responses
        // that parsed and validated.
        _objDefault.SetActive(_lstAllItems.Count <= 0);
    }

    void RequestInfoCallback(UnityWebRequest uwr)
    {
        var text = uwr.downloadHandler.text;
        // Null JSON values are rewritten to empty strings so the TryGet lookups below read them as
        // empty; e.g. "avatar":null becomes "avatar":"".
        text = text.Replace(":null", ":\"\"");

        JsonData data = null;

        // A parse or validation failure leaves data null, so no counters or rows change, but the
        // pager is still released below.
        try
        {
            JsonData jdata = JsonMapper.ToObject(text);

            if (NetworkUtils.ValidateResponse(ref jdata))
            {
                data = jdata["data"];
            }

        }
        catch (Exception e)
        {
            LogUtils.Log(e.Message);
        }

        if (data != null)
        {
            _appCount = data.TryGetInt("m1m2Count", 0);
            _totalDividend = data.TryGetInt("allCount", 0);
            _yesterdayDividend = data.TryGetInt("yesterdayCount", 0);
            _todayDividend = data.TryGetInt("todayCount", 0);
            UserInfoModel.Instance.ShareTips = data.TryGetString("content", string.Empty);
            // Each list entry becomes one new row after the existing ones, so rows accumulate
            // across pages.
            foreach (JsonData jd in data["lists"])
            {
                string uid = jd.TryGetString("id", string.Empty);
                string nick = jd.TryGetString("nickname", string.Empty);
                string url = jd.TryGetString("avatar", string.Empty);
                float count = jd.TryGetFloat("amount", 0f);
                double timestamp = jd.TryGetDoubleWithFalse("created_at", 0);
                var item = Instantiate(_prefAppItem, _traContent);
                item.Init(nick, timestamp, count, uid, url);
                _lstAllItems.Add(item);
            }
            RefreshView();
        }
        // Runs whether or not data arrived, so the paged view stops waiting for this load.
        GetPageCallback();
    }

    void BindListener()
    {
        UGUIEventListener.Get(_btnDaySort).onClick = DaySortClick;
        UGUIEventListener.Get(_btnTotalSort).onClick = TotalSortClick;
        UGUIEventListener.Get(_btnShare).onClick = ShareClick;
        UGUIEventListener.Get(_btnGLue).onClick = GLueClick;
        // The paged scroll view calls SendGetOnePage to fetch the next page; no second action is
        // set.
        _pageRect.SetActions(SendGetOnePage, null);
        if (UserInfoModel.IsInCheck)
        {
            _btnGLue.SetActive(false);
            _btnShare.SetActive(false);
        }
        else
        {
            _btnGLue.SetActive(true);
            _btnShare.SetActive(true);
        }
    }

    void GLueClick(GameObject go)
    {
        _uiFeet.Open();
    }

    void ShareClick(GameObject go)
    {
        UIGF.UIManager.Instance.OpenUiForm<ShareUI>();
    }

    void SendGetOnePage()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("uid", UserInfoModel.Instance.UserId);
        data.Add("level", _curSelLevel + "");
        data.Add("page", _pageNum + "");
        NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/pupil/index", NetworkUtils.GetParamSrc(data), RequestInfoCallback);
        _pageNum++;
    }

    void GetPageCallback()
    {
        _pageRect.PageLoadComplete();
    }

    void SortStatus()
    {
        _objDaysselect.SetActive(_isDaySort);
        _objTsselect.SetActive(!_isDaySort);
        if (_isDaySort)
        {
            SortListToday();
        }
        else
        {
            SortListTotal();
        }
    }

    /// <summary>
    /// Acts only on a real change, so repeated clicks on the active tab do not reload.
    /// </summary>
    void DaySortClick(GameObject go)
    {
        if (!_isDaySort)
        {

            _isDaySort = true;
            SortStatus();
        }
    }

    void TotalSortClick(GameObject go)
    {
        if (_isDaySort)
        {
            _isDaySort = false;
            SortStatus();
        }
    }



    void SortListTotal()
    {
        // Page and level are reset before the request, so the first response fills the total view
        // from page 1.
        _pageNum = 1;
        _curSelLevel = 2;
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every index is visited.
        for (int i = 0; i < _traContent.childCount; i++)
        {
            Destroy(_traContent.GetChild(i).gameObject);
        }
        _lstAllItems.Clear();
        RequestAPage();
    }

    void RequestAPage()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("uid", UserInfoModel.Instance.UserId);
        data.Add("level", _curSelLevel + "");
        data.Add("page", _pageNum + "");
        NetworkUtils.SendHttpPostRequest("https://fish.api.example/api/pupil/index", NetworkUtils.GetParamSrc(data), RequestInfoCallback);
        _pageNum++;
    }


    void SortListToday()
    {
        _pageNum = 1;
        _curSelLevel = 1;
        for (int i = 0; i < _traContent.childCount; i++)
        {
            Destroy(_traContent.GetChild(i).gameObject);
        }

        _lstAllItems.Clear();
        RequestAPage();
    }
}
