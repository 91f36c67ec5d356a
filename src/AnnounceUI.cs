/*
 * Shows an announcement panel whose text is set by SetText. Pressing the close image reveals its
 * pressed image. Releasing it hides that image and closes the form. Init also stores a fixed
 * announce version string in PlayerDataManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnounceUI : UIGF.BaseUIForm
{
    [SerializeField] private Text _txtAnnounce;

    [SerializeField] private RawImage _imgCloseNormal;
    [SerializeField] private RawImage _imgClosePress;

    public override void Init()
    {
        base.Init();

        // Both handlers sit on the normal close image, because the pressed image is only shown or
        // hidden.
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (go) =>
        {
            ClosePointer(true);
        };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (go) =>
        {
            ClosePointer(false);
        };
        PlayerDataManager.TipAnnounceVersion = "1.0.2";
    }

    public override void Open()
    {
        base.Open();
    }

    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            Close();
        }
    }
    public void SetText(string text)
    {
        _txtAnnounce.text = text;
    }
}
