/*
 * Settings "about" panel that fills a text with the KFQQ value from UserInfoModel and wires three
 * buttons when it awakes. The close button hides the panel and Open shows it again. The privacy
 * button and the _btnTk button both open ContractUI, with ShowPrivacy and ShowContract
 * respectively.
 */
using UIGF;
using UnityEngine;
using UnityEngine.UI;


public class SetupAboutPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;
    [SerializeField]
    private GameObject _btnPrivacy;
    [SerializeField]
    private GameObject _btnTk;
    [SerializeField]
    private Text _txtQQ;

    public void Awake()
    {
        BindListener();
        // The value is read only once, in Awake, so a later change to KFQQ is not shown while this
        // panel instance lives.
        _txtQQ.text = UserInfoModel.Instance.KFQQ;
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose, true).onClick = CloseClick;
        UGUIEventListener.Get(_btnPrivacy).onClick = PrivacyClick;
        UGUIEventListener.Get(_btnTk).onClick = TkClick;
    }

    private void CloseClick(GameObject go)
    {
        gameObject.SetActive(false);
    }

    private void PrivacyClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowPrivacy);
    }

    private void TkClick(GameObject go)
    {
        UIManager.Instance.OpenUiForm<ContractUI>().SetProperties(ContractUI.ShowContract);
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }
}
