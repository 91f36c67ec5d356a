/*
 * Shows the current user's cash withdrawal records as a paged list. Open clears the rows, resets
 * the page number to 1 and posts a request. The pager can call the same request for later pages.
 * The callback parses and validates the reply, adds one item per record, and advances the page
 * number only when the page had records.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class CashRecordPanel : MonoBehaviour
{
    [SerializeField]
    private ScrollRectPaged _pageSv;
    [SerializeField]
    private RectTransform _traContent;
    [SerializeField]
    private CashRecordItem _prefRecordItem;

    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _objNull;

    /// <summary>
    /// Next page to request. It stays unchanged after an empty or failed reply, so a repeat request
    /// asks for the same page.
    /// </summary>
    private int _curPageNum;
    public void Awake()
    {
        BindListener();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose).onClick = CloseClick;
        // Gives RequestRecord to the pager as its first action. Each call uses the current
        // _curPageNum.
        _pageSv.SetActions(RequestRecord, null);
    }

    private void CloseClick(GameObject go)
    {
        Close();
    }

    private void Close()
    {
        gameObject.SetActive(false);
    }
    public void Open()
    {
        gameObject.SetActive(true);
        // Removes the old rows before paging restarts at 1, so reopening does not list records
        // twice.
        UIUtils.DestroyChildren(_traContent);
        _curPageNum = 1;
        RequestRecord();
    }

    private void RequestRecord()
    {
        Dictionary<string, string> par = new Dictionary<string, string>();
        par.Add("uid", UserInfoModel.Instance.UserId);
        par.Add("page", _curPageNum.ToString());
        //发送网络请求
        NetworkUtils.SendHttpPostRequest("https://api.game.example/api/withdraws/cashPage", NetworkUtils.GetParamSrc(par), RequestRecordCallback);
    }
    private void RequestRecordCallback(UnityWebRequest uwr)
    {
        string objStr = uwr.downloadHandler.text;
        // Turns JSON nulls into empty strings, e.g. {"account":null} becomes {"account":""}.
        objStr = objStr.Replace(":null", ":\"\"");
        JsonData temp = null;
        try
        {
            temp = JsonMapper.ToObject(objStr);

            //处理token过期
            if (NetworkUtils.ValidateResponse(ref temp))
            {
                temp = temp["data"];
            }
            else
            {
                temp = null;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogError(e.Message);
        }

        // A parse or validation error leaves temp null, so nothing is listed; the pager may ask
        // again.
        if (temp == null)
        {
            _pageSv.PageLoadComplete();
            return;
        }
        if (temp.Count > 0)
        {
            _curPageNum++;
            _objNull.SetActive(false);
        }
        else
        {
            // The placeholder appears only when page 1 is empty, meaning there are no records at
            // all. A later empty page just ends the list.
            _objNull.SetActive(_curPageNum == 1);
        }
        foreach (JsonData ele in temp)
        {
            RecordModel data = new RecordModel();
            data.Channel = ele.TryGetString("channel", "");
            data.Account = ele.TryGetString("account", "");
            data.Cash = ele.TryGetInt("amount", 0);
            data.Date = ele.TryGetString("created_at", "");
            data.Status = ele.TryGetInt("status", 0);
            CashRecordItem item = Instantiate(_prefRecordItem, _traContent);
            item.Init(data);
        }
        // Reports completion only after the rows are created.
        _pageSv.PageLoadComplete();
    }
}
