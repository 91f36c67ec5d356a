/*
 * Pop-up shown by BindPhoneUI.SetTips that asks the player to bind a phone or WeChat first. It
 * scales in with a DOTween sequence that is kept alive so Close can replay it backwards. The close
 * image also closes BindPhoneUI, while the bind button hands control back to it in bind mode.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BindTipPanel:MonoBehaviour
{

    [SerializeField] private RawImage _imgCloseNormal;
    [SerializeField] private RawImage _imgClosePress;
    [SerializeField] private GameObject _btnBind;

    [SerializeField] private Text _txtTips;
    [SerializeField] private Text _txtBind;
    [SerializeField] private BindPhoneUI _ui;
    private Sequence _openAnim;

    private LoginMethod BindMethod;

    void Awake()
    {
        BindListener();
        // Starts at zero scale so it stays invisible until the open sequence grows it.
        transform.localScale = Vector3.zero;
    }

    void BindListener()
    {
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (go) =>
        {
            ClosePointer(true);
        };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (go) =>
        {
            ClosePointer(false);
        };
        UGUIEventListener.Get(_btnBind, true).onClick = BindClick;
    }

    void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            Close();
            UIGF.UIManager.Instance.CloseUiForm<BindPhoneUI>();
        }
    }

    void BindClick(GameObject go)
    {
        Close();
        _ui.SetProperties(BindPhoneUI.WayBind, null);
    }

    public void Close()
    {
        // Turning auto-kill back on lets the reversed sequence be discarded once it finishes.
        _openAnim.SetAutoKill(true);
        _openAnim.PlayBackwards();
    }

    public void OpenBindTips(LoginMethod metd)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        _openAnim = DOTween.Sequence();
        // Kept alive so PlayBackwards in Close can reverse it.
        _openAnim.SetAutoKill(false);
        _openAnim.Append(transform.DOScale(1.2f, 0.3f));
        _openAnim.Append(transform.DOScale(1f, 0.1f));
        BindMethod = metd;
        SetPanel();
    }

    void SetPanel()
    {
        // Any method other than Phone shows the WeChat label.
        var tipsTxt = (BindMethod == LoginMethod.Phone ? "手机" : "微信");

        _txtTips.text = StringUtils.Format("亲，您还未绑定{0}，先绑定{1}后才能提现哦。", tipsTxt, tipsTxt);
        _txtBind.text = StringUtils.Format("绑定{0}", tipsTxt);
    }
}
