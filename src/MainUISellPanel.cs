/*
 * Shows a confirm-to-sell popup for a fish level and reports the choice through a callback: true
 * for confirm, false for the close button. The panel scales open and shut with one reusable tween
 * instead of being deactivated.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MainUISellPanel : MonoBehaviour
{
    [SerializeField]
    private Image _imgFish;
    [SerializeField]
    private Image _imgConfirmBtn;
    [SerializeField]
    private RawImage _imgCloseNormal;
    [SerializeField]
    private RawImage _imgClosePress;
    [SerializeField]
    private Text _txtSellPricce;
    [SerializeField]
    private Text _txtSellFishInfo;
    
    private Sequence _openAnim;
    private System.Action<bool>  _sellCallback;
    
    private void Awake()
    {
        InitAnimation();
        BindListener();

        // Starts hidden at zero scale, and the open tween grows it from here.
        transform.localScale = Vector3.zero;
    }

    private void InitAnimation()
    {
        _openAnim = DOTween.Sequence();
        // Kept alive and paused so that Open and Close can replay it forward and backward: 0 to
        // 1.2 in 0.3 s, then to 1 in 0.1 s.
        _openAnim.SetAutoKill(false);
        _openAnim.Pause();
        _openAnim.Append(transform.DOScale(1.2f, 0.3f));
        _openAnim.Append(transform.DOScale(1, 0.1f));
    }

    void BindListener()
    {
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (a) =>
        {
            ClosePointer(true);
        };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (a) =>
        {
            ClosePointer(false);
        };
        UGUIEventListener.Get(_imgConfirmBtn.gameObject, true).onClick = ConfirmClick;
    }
    

    void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        // Pressing only shows the pressed image; releasing is what cancels and closes.
        if (!isDown)
        {
            _sellCallback?.Invoke(false);
            Close();
        }
    }

    void ConfirmClick(GameObject go)
    {
        _sellCallback?.Invoke(true);
        Close();
    }
    
    public void Close()
    {
        // Reverses the open tween back to zero scale. The object stays active, which is why
        // OpenSellPanel only activates it when needed.
        _openAnim.PlayBackwards();
    }
    public void OpenSellPanel(int level,System.Action<bool> callback)
    {
        
        _sellCallback = callback;
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        _openAnim.PlayForward();
        FishModel fishModel = GameManager.Instance.GetFishModelByIdWithoutCopy(level);
        
        Debug.LogError(level+"  "+fishModel.sellPrice);
        _imgFish.sprite = Managers.AssetManager.Instance.GetFishByName(StringUtils.Format("yu{0}_a",level));
        _txtSellPricce.text = MiscUtils.GetDataUnit(fishModel.sellPrice);
        _txtSellFishInfo.text = StringUtils.Format("Lv{0}.{1}", level, fishModel.name);
    }
}
