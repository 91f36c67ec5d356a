/*
 * Panel whose close button deactivates its own GameObject and whose share button opens the ShareUI
 * form, while Open shows it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApprenticeFeetUI : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose; //关闭按钮
    [SerializeField]
    private GameObject _btnShare; //分享激励拉新

    public void Awake()
    {
        // Awake runs on first activation, so the buttons are bound before any click can arrive.
        BindListener();
    }

    //绑定监听
    private void BindListener()
    {
        //关闭页面
        UGUIEventListener.Get(_btnClose).onClick = CloseClick;
        //分享激励拉新
        UGUIEventListener.Get(_btnShare).onClick = (g) =>
        {
            UIGF.UIManager.Instance.OpenUiForm<ShareUI>();
        };
    }

    //关闭按钮点击
    private void CloseClick(GameObject go)
    {
        // Hides rather than destroys, so Open can show the panel again.
        gameObject.SetActive(false);
    }

    //开启页面
    public void Open()
    {
        gameObject.SetActive(true);
    }
}
