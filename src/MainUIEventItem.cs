/*
 * Holds one event's config values and drives the clickable icon spawned for it. Init sets the
 * sprite from the Id, places the icon, picks one of two effects at random and starts a looping
 * bob. A click stops the bob, opens the event UI, frees the screen slot, destroys the icon and
 * lowers the uncleared count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class EventItemModel
{
    public int Id;
    public int Diamond;
    public int Duration;
    public string Title;
    public string Desc;
    public string BtnText;
}
public class MainUIEventItem : MonoBehaviour
{
    [SerializeField]
    private List<Sprite> _lstEventsSpr;
    [SerializeField]
    private Image _imgEvent;
    [SerializeField]
    private GameObject _ef1;
    [SerializeField]
    private GameObject _ef2;

    private MainUIEvent ui;
    private EventItemModel _model;
    private int _fishPosIndex=-1;
    public void Init(MainUIEvent ui,EventItemModel model  ,Vector3 position,int fishPosIndex)
    {
        this.ui = ui;
        this._model = model;
        // Sprites are indexed by Id minus one, so Id 1 uses the first sprite.
        _imgEvent.sprite = _lstEventsSpr[model.Id - 1];
        transform.position = position;
        StartCoroutine(Anima());
        _fishPosIndex = fishPosIndex;
        if (Random.Range(0,2)==0)
        {
            _ef1.SetActive(true);
            _ef2.SetActive(false);
        }
        else
        {
            _ef2.SetActive(true);
            _ef1.SetActive(false);
        }

        UGUIEventListener.Get(gameObject).onClick = EventClick;
    }

    void EventClick(GameObject go)
    {
        transform.DOKill();
        StopAllCoroutines();
        OpenEventCallback();
        ui._mainUI.ReleaseEventPos(_fishPosIndex);
        Destroy(go);
        PlayerDataManager.UnClearEventCount--;
    }

    public void OpenEventCallback()
    {
        UserInfoModel userInfoModel = UserInfoModel.Instance;
        
        // Restarts the spawn timer that MainUIEvent stops at its limits, as long as events remain.
        if (userInfoModel.GetRestEventCount()>0)
        {
            ui._eventTimeRuning = true;
        }
        UIGF.UIManager.Instance.OpenUiForm<EventUI>().SetProperties(_model, this._imgEvent.sprite);
    }

    IEnumerator Anima()
    {
        yield return WaitforUtils.WaitFrame;
        // Bobs 20 units above the local height read one frame after Init, taking one second up and
        // one second down, and loops without end.
        float hight = transform.localPosition.y + 20;
        float originHight = transform.localPosition.y;
        Sequence sq = DOTween.Sequence();
        sq.Append(transform.DOLocalMoveY(hight, 1));
        sq.Append(transform.DOLocalMoveY(originHight, 1));
        sq.SetLoops(-1);
        // EventClick's DOKill on the transform stops it too.
        sq.SetTarget(transform);
    }
}
