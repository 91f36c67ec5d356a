/*
 * Spawns timed event icons on the main screen. Init loads the "Event" JSON config into a
 * dictionary keyed by Id, and then InitEvent makes up for the time since the last session. After
 * that, Update spawns one icon per interval. Spawning is bounded by UserInfoModel's remaining
 * event count and by PlayerDataManager.UnClearEventCount, which each spawn raises and each click
 * on an icon lowers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;
using Utils;

public class MainUIEvent : MonoBehaviour
{
    [SerializeField]
    private RectTransform _traEventPanl;
    [SerializeField]
    private MainUIEventItem _prefItem;

    public MainUI _mainUI;

    JsonData _jdEventConfig;
    public bool _eventTimeRuning = false;
    float _eventTime = 0f;
    int _eventInterval = 0;

    /// <summary>
    /// Keyed by the config Id, so a repeated Id in the JSON makes Add throw.
    /// </summary>
    Dictionary<int, EventItemModel> _dictEvents = new Dictionary<int, EventItemModel>();

    public void Init()
    {
        _jdEventConfig = Managers.AssetManager.Instance.GetCommonJsonByPath("Event");
        foreach (var el in _jdEventConfig)
        {
            EventItemModel em = new EventItemModel
            {
                Id = ((JsonData)el).TryGetInt("Id"),
                Diamond = ((JsonData)el).TryGetInt("Diamond"),
                Duration = ((JsonData)el).TryGetInt("Duration"),
                Title = ((JsonData)el).TryGetString("Title"),
                Desc = ((JsonData)el).TryGetString("Desc"),
                BtnText = ((JsonData)el).TryGetString("Word"),
            };
            _dictEvents.Add(em.Id, em);
        }
        InitEvent();
    }

    private void Update()
    {
        if (_eventTimeRuning)
        {
            _eventTime += Time.deltaTime;
            // The interval is compared with seconds summed from Time.deltaTime, and _eventTime
            // resets after each check whether or not an icon was spawned.
            if (_eventTime >= _eventInterval)
            {
                Debug.Log(UserInfoModel.Instance.GetRestEventCount() + "   " + PlayerDataManager.UnClearEventCount);
                // At most two icons may stay uncleared. Hitting either limit stops the timer until
                // something, such as MainUIEventItem.OpenEventCallback, sets _eventTimeRuning
                // again.
                if (UserInfoModel.Instance.GetRestEventCount() > 0 && PlayerDataManager.UnClearEventCount<2)
                {
                    GenerateEvent();
                    if (UserInfoModel.Instance.GetRestEventCount() - 1 <= 0)
                    {
                        _eventTimeRuning = false;
                    }
                }
                else
                {
                    _eventTimeRuning = false;
                }
                _eventTime = 0f;
            }
        }
    }
    public void GenerateEvent()
    {
        Debug.Log("GenerateEvent");
        int posIndex;
        Vector3 pos = _mainUI.FindEventPos(out posIndex);
        
        var el = Instantiate(_prefItem, _traEventPanl);
        int count = _dictEvents.Count;
        // The int overload of Random.Range excludes its upper bound, so this picks 1 to Count. The
        // lookup therefore needs config Ids to be exactly 1 through Count.
        int id = Random.Range(1, count + 1);
        el.Init(this, _dictEvents[id], pos, posIndex);
        PlayerDataManager.UnClearEventCount++;
    }

    public void InitEvent()
    {
        _eventInterval = UserInfoModel.Instance.ChestInterval;
        Debug.Log("InitEvent");
        int eventRestCount = UserInfoModel.Instance.GetRestEventCount();
        Debug.Log(" eventRestCount "+ eventRestCount);
        if (eventRestCount>0)
        {
            int unclearedCount = PlayerDataManager.UnClearEventCount;
            // Reset before spawning, so the GenerateEvent calls below recount only the icons
            // actually shown.
            PlayerDataManager.UnClearEventCount = 0;
            string lastDate = PlayerDataManager.LastOnlineTimeStamp;
            long now = DateUtils.GetCurTimeStamp();
            // Example: with an interval of 600, 1500 elapsed and one uncleared icon, 1500/600 = 2,
            // plus 1 is 3, which is capped to 2. With only one event left, it is forced to 1.
            long num = (now - Convert.ToInt64(lastDate)) / _eventInterval;
            num += unclearedCount;
            if (num > 2)
            {
                num = 2;
            }

            if (eventRestCount == 1)
            {
                num = 1;
            }

            if (num == 0)
            {
                _eventTimeRuning = true;
            }
            else if (num == 1)
            {
                GenerateEvent();
                // The event just made may be the last one of the day.
                _eventTimeRuning = eventRestCount > 1;
            }
            else
            {
                GenerateEvent();
                // Two icons reach the uncleared limit, so the timer is not started here.
                GenerateEvent();
            }
        }
    }
}
