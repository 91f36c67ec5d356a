/*
 * Panel with a close button that hides it and a share button that opens ShareUI. The share button
 * is hidden while UserInfoModel.IsInCheck is set, which is checked once when listeners are bound
 * in Awake.
 */
using UIGF;
using UnityEngine;

public class SetupIntroPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _btnShare;
    public void Awake()
    {
        BindListener();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose, true).onClick = CloseClick;
        UGUIEventListener.Get(_btnShare, true).onClick = (a) =>
        {
            UIManager.Instance.OpenUiForm<ShareUI>();
        };
        _btnShare.SetActive(!UserInfoModel.IsInCheck);
    }

    private void CloseClick(GameObject go)
    {
        gameObject.SetActive(false);
    }


    public void Open()
    {
        gameObject.SetActive(true);
    }
}
