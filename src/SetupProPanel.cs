/*
 * Minimal panel whose Awake binds the close button to hide the GameObject, while Open shows it
 * again.
 */
using UnityEngine;

public class SetupProPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject _btnClose;
    public void Awake()
    {
        BindListener();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnClose, true).onClick = CloseClick;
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
