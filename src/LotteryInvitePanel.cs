/*
 * A popup that scales in and out with one reusable DOTween sequence and whose invite button opens
 * ShareUI. Awake builds the sequence paused and sets the scale to zero. OpenInvitePanel then plays
 * it forward and Close plays it backwards to zero scale; the object itself stays active after
 * closing.
 */
using DG.Tweening;
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class LotteryInvitePanel : MonoBehaviour
{
    [SerializeField]
    private RawImage _imgCloseNormal, _imgClosePress;
    [SerializeField]
    private GameObject _btnInvite;
    private Sequence _openAnim;

    private void Awake()
    {
        InitAnimation();
        BindListener();

        transform.localScale = Vector3.zero;
    }

    private void InitAnimation()
    {
        _openAnim = DOTween.Sequence();
        // Keeping the sequence alive lets it be replayed forwards and backwards any number of
        // times.
        _openAnim.SetAutoKill(false);
        _openAnim.Pause();
        _openAnim.Append(transform.DOScale(1.2f, 0.3f));
        _openAnim.Append(transform.DOScale(1.0f, 0.1f));
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = delegate (GameObject a) { ClosePointer(true); };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = delegate (GameObject a) { ClosePointer(false); };

        UGUIEventListener.Get(_btnInvite, true).onClick = InviteClick;

        _btnInvite.SetActive(!UserInfoModel.IsInCheck);
    }

    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            Close();
        }
    }

    private void InviteClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ShareUI>();
        Close();
    }

    public void Close()
    {
        _openAnim.PlayBackwards();
    }

    public void OpenInvitePanel()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        _openAnim.PlayForward();
    }
}
