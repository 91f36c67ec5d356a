/*
 * Shows a share poster with the player's invite QR code, lets the user page through the share
 * images listed on UserInfoModel, and sends a screenshot of the poster to QQ or WeChat. Init binds
 * the buttons, builds the QR sprite and a paused scale animation, and counts the images. Open
 * loads the first image and ChangeShareImage pages through the rest; each load reads a cached PNG
 * named by the URL's MD5 hash, or downloads the image if that fails. The share button plays the
 * popup forward, and a platform button plays it back, waits, hides the arrows and top bar, and
 * captures the image's screen rect.
 */
using DG.Tweening;
using System.Collections;
using System.IO;
using UIGF;
using UnityEngine;
using UnityEngine.UI;

public class ShareUI : BaseUIForm
{
    //显示分享图片
    [SerializeField] Image _imgShare;
    [SerializeField] RawImage _imgS;
    [SerializeField] Image _imgQRCode;

    //关闭按钮
    [SerializeField] GameObject _btnClose;

    //弹出按钮
    [SerializeField] GameObject _btnShare;

    //分享按钮界面
    [SerializeField] GameObject _objShareScene;
    [SerializeField] GameObject _objTop;
    [SerializeField] GameObject _btnLeft;
    [SerializeField] GameObject _btnRight;

    [SerializeField] GameObject _btnQQ;   //QQ分享
    [SerializeField] GameObject _btnWX;     //微信分享
    [SerializeField] GameObject _btnPYQ;    //朋友圈分享

    //文案显示
    [SerializeField] Text _txtContent;

    //关闭按钮状态切换
    [SerializeField] RawImage _imgCloseNormal;
    [SerializeField] RawImage _imgClosePress;

    Sequence _openAnim;
    /// <summary>
    /// Parent's local-to-world matrix, captured once in Init and used by CalcuAdViewRect to map the
    /// image's local corners into world space.
    /// </summary>
    Matrix4x4 _matrix;
    Camera _mainCamera;

    public int QRCodeWidth = 200;
    public int QRCodeHeight = 200;

    /// <summary>
    /// Index into UserInfoModel.LstShareImage of the image on display; Open resets it to 0.
    /// </summary>
    int _curId = 0;
    /// <summary>
    /// Image count, read once at the end of Init; ChangeShareImage wraps _curId within it.
    /// </summary>
    int _len = 0;

    public override void Init()
    {
        base.Init();

        _mainCamera = Camera.main;

        //获取父物体的局部空间到世界空间的变换矩阵
        _matrix = _imgShare.transform.parent.localToWorldMatrix;

        //绑定按钮监听事件
        UGUIEventListener.Get(_btnClose, true).onClick = a => Close();
        // Pressing the close image shows the pressed graphic, and releasing hides it and plays the
        // popup closed (see ClosePointer).
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = a => ClosePointer(true);
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = a => ClosePointer(false);

        UGUIEventListener.Get(_btnShare.gameObject, true).onClick = ShareClick;
        // The number passed to Share picks the target: 3 is QQ, 2 is WeChat Friend and 1 is WeChat
        // FriendRound.
        UGUIEventListener.Get(_btnQQ.gameObject, true).onClick = a => StartCoroutine(Share(3));
        UGUIEventListener.Get(_btnWX.gameObject, true).onClick = a => StartCoroutine(Share(2));
        UGUIEventListener.Get(_btnPYQ.gameObject, true).onClick = a => StartCoroutine(Share(1));
        UGUIEventListener.Get(_btnLeft.gameObject, true).onClick = a => ChangeShareImage(-1);
        UGUIEventListener.Get(_btnRight.gameObject, true).onClick = a => ChangeShareImage(1);


        //生成二维码
        Sprite sprite = MiscUtils.TextureToSprite(MiscUtils.EncodeString2QRCode(UserInfoModel.Instance.InviteUrl, QRCodeWidth, QRCodeHeight));
        // The QR sprite encodes InviteUrl at QRCodeWidth by QRCodeHeight pixels, so those public
        // fields must be set before Init runs.
        _imgQRCode.sprite = sprite;

        //重置动画
        InitAnimation();
        // Scale starts at zero, so the sequence's first play grows the popup from nothing to 1.2
        // and settles it at 1, and playing it backwards returns it to zero.
        _objShareScene.transform.localScale = Vector3.zero;

        _len = UserInfoModel.Instance.LstShareImage.Count;
    }

    void ChangeShareImage(int step)
    {
        // Wraps both ways: with 3 images, +1 from index 2 gives 3 and becomes 0, and -1 from 0
        // gives -1 and becomes 2.
        _curId += step;
        if (_curId < 0)
        {
            _curId = _len - 1;
        }
        if (_curId == _len)
        {
            _curId = 0;
        }

        RefreshImage();
    }

    void RefreshImage()
    {
        // The cache name is the MD5 hash of the URL plus .png, so each URL maps to one file under
        // TemporaryCacheTexturePath.
        string url = UserInfoModel.Instance.LstShareImage[_curId];
        string key = Utils.FileUtils.GetMd5Hash(url);
        string localUrl = StringUtils.Format("{0}{1}{2}", ConstantUtils.TemporaryCacheTexturePath, key, ".png");
        string fileName = StringUtils.Format("{0}{1}", key, ".png");

        // A cached file that exists but fails to load as a texture falls through to the download,
        // which hands its result to SetShareImage.
        if (File.Exists(localUrl))
        {
            Texture2D texture = Utils.FileUtils.ReadLocalImage(localUrl);
            if (texture != null)
            {
                SetShareImage(MiscUtils.TextureToSprite(texture));
                return;
            }
        }
        StartCoroutine(Utils.NetworkUtils.DownloadImage(url, SetShareImage, fileName));
    }

    void InitAnimation()
    {
        _openAnim = DOTween.Sequence();
        // Auto-kill is off and the sequence starts paused, so the same tween can be played forward
        // to open and backwards to close any number of times; OnDestroy kills it.
        _openAnim.SetAutoKill(false);
        _openAnim.Pause();
        _openAnim.Append(_objShareScene.transform.DOScale(1.2f, 0.3f));
        _openAnim.Append(_objShareScene.transform.DOScale(1f, 0.1f));
    }

    // 关闭动画
    public void CloseShareScene()
    {
        _openAnim.PlayBackwards();
    }

    void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            CloseShareScene();
        }
    }

    public override void Open()
    {
        base.Open();
        _txtContent.text = UserInfoModel.Instance.ShareTips;

        _curId = 0;
        // Always starts at the first image, loaded through the same cache-then-download path as
        // RefreshImage.
        string url = UserInfoModel.Instance.LstShareImage[0];
        string key = Utils.FileUtils.GetMd5Hash(url);
        string localUrl = StringUtils.Format("{0}{1}{2}", ConstantUtils.TemporaryCacheTexturePath, key, ".png");
        string fileName = StringUtils.Format("{0}{1}", key, ".png");

        if (File.Exists(localUrl))
        {
            Texture2D texture = Utils.FileUtils.ReadLocalImage(localUrl);
            if (texture != null)
            {
                SetShareImage(MiscUtils.TextureToSprite(texture));
                return;
            }
        }

        StartCoroutine(Utils.NetworkUtils.DownloadImage(url, SetShareImage, fileName));

    }

    private void ShareClick(GameObject go)
    {
        _objShareScene.SetActive(true);
        _openAnim.PlayForward() ;
    }

    void SetShareImage2(Texture2D spr)
    {
        if (spr != null)
        {
            _imgS.texture = spr;
            _imgShare.SetNativeSize();
        }
    }

    void SetShareImage(Sprite spr)
    {
        if (spr != null)
        {
            _imgShare.sprite = spr;
            // SetNativeSize resizes the image to the sprite's pixel size, which changes the rect
            // that CalcuAdViewRect later measures for the screenshot. A null sprite leaves the
            // previous image shown.
            _imgShare.SetNativeSize();
        }
    }

    /// <summary>
    /// 分享
    /// </summary>
    IEnumerator Share(int type)
    {
        CloseShareScene();
        // The close animation lasts 0.4 s (0.3 + 0.1), so waiting half a second lets it finish
        // before the capture.
        yield return WaitforUtils.WaitForSeconds(0.5f);
        ShareManager.shareComponent = "1";

        // Top bar and arrows are hidden so they stay out of the captured frame; the callback shows
        // them again after handing the texture to the share call, even for a type other than 1 to
        // 3.
        _objTop.SetActive(false);
        _btnLeft.SetActive(false);
        _btnRight.SetActive(false);
        UIUtils.PrintScreenNextFrame(texture2d =>
        {
            switch (type)
            {
                case 1:
                    ShareManager.Instance.WechatShareImage(ShareManager.WechatShareScene.FriendRound, texture2d);
                    break;
                case 2:
                    ShareManager.Instance.WechatShareImage(ShareManager.WechatShareScene.Friend, texture2d);
                    break;
                case 3:
                    ShareManager.Instance.QQShareImage(texture2d);
                    break;
            }

            _objTop.SetActive(true);
            _btnLeft.SetActive(true);
            _btnRight.SetActive(true);
        }, CalcuAdViewRect(_imgShare.rectTransform), Vector2.zero);
    }

    private void OnDestroy()
    {
        //销毁动画
        _openAnim.Kill(false);
    }

    /// <summary>
    /// 计算一个UGUI 在屏幕的的位置
    /// </summary>
    /// <param name="rt"></param>
    /// <returns></returns>
    public Rect CalcuAdViewRect(RectTransform rt)
    {
        //第一步、获取视frame 在屏幕上的最小点和最大点
        //获取到frame  左下点 localPosition.x - frame.rect.width/2   localPosition.y - frame.rect.height*0.5f,再套用矩阵转换成世界坐标
        Vector2 frame_min = new Vector2(rt.localPosition.x - rt.rect.width / 2, rt.localPosition.y - rt.rect.height * 0.5f);

        //获取到frame  右上点 localPosition.x + frame.rect.width/2,localPosition.y + frame.rect.height/2，再套用矩阵转换成世界坐标
        Vector2 frame_max = new Vector2(rt.localPosition.x + rt.rect.width / 2, rt.localPosition.y + rt.rect.height / 2);

        //把坐标转换成世界坐标,用世界坐标转化为屏幕坐标
        frame_min = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(frame_min));
        frame_max = _mainCamera.WorldToScreenPoint(_matrix.MultiplyPoint(frame_max));

        // Treats localPosition as the image's centre: for a 400 by 600 image at (0,0) the local
        // corners are (-200,-300) and (200,300), which go through _matrix and the camera to screen
        // pixels. Only the x coordinates are truncated to whole pixels before the width is taken.
        return new Rect((int)frame_min.x, frame_min.y, (int)frame_max.x - frame_min.x, frame_max.y - frame_min.y);
    }

}
