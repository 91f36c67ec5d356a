/*
 * Shows the player's certificate. Init wires the buttons, fills in the head, nickname, level and
 * today's date, and encodes the invite URL into a QR image; the caller supplies the description,
 * coins and diamonds through SetData. Share opens a channel picker. Picking a channel closes the
 * picker, waits half a second, hides the share button and top bar, captures the screen on the next
 * frame, hands the image to the chosen channel, and then restores both. Open hides the share
 * button while UserInfoModel.IsInCheck is set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using System.Runtime.CompilerServices;
using System;
using UnityEngine.Events;

public class CertUI : UIGF.BaseUIForm
{
    #region Inspector
    [SerializeField] private Image _imgHead = null;
    [SerializeField] private Image _imgQrCode = null;
    [SerializeField] private Text _txtNick = null;
    [SerializeField] private Text _txtLevel = null;
    [SerializeField] private Text _txtDiamonds = null;
    [SerializeField] private Text _txtCoins = null;
    [SerializeField] private Text _txtDate = null;
    [SerializeField] private Text _txtCertDesc = null;
    [SerializeField] private GameObject _objTop = null;
    [SerializeField] private GameObject _objShareScene = null;
    [SerializeField] private GameObject _btnQQ = null;
    [SerializeField] private GameObject _btnWX = null;
    [SerializeField] private GameObject _btnPYQ = null;
    [SerializeField] private RawImage _imgCloseNormal = null;
    [SerializeField] private RawImage _imgClosePress = null;
    [SerializeField] private GameObject _btnShare = null;
    /// <summary>
    /// Pixel size passed to the QR encoder in Init.
    /// </summary>
    [SerializeField] public int QRCodeWidth = 200;
    [SerializeField] public int QRCodeHeight = 200;
    #endregion

    #region const
    /// <summary>
    /// The leading text uses a fully transparent colour, so it takes up space as an invisible
    /// indent before the description.
    /// </summary>
    private const string CertFormat = "<color=#FFFFFF00>缩进</color>{0}";
    private const string TimeForm = "养鱼专业户\n{0}";
    #endregion

    #region BindListener
    public void BindListener()
    {
        UGUIEventListener.Get(_btnShare).onClick = ShareClick;
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (GameObject a) =>
        {
            ClosePointer(true);
        };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (GameObject a) =>
        {
            ClosePointer(false);
        };
        UGUIEventListener.Get(_btnQQ.gameObject).onClick = (GameObject a) =>
        {
            StartCoroutine(Share(3));
        };
        UGUIEventListener.Get(_btnWX.gameObject).onClick = (GameObject a) =>
        {
            StartCoroutine(Share(2));
        };
        UGUIEventListener.Get(_btnPYQ.gameObject).onClick = (GameObject a) =>
        {
            StartCoroutine(Share(1));
        };
    }
    #endregion

    #region UI
    private void InitPersonInfo()
    {
        UserInfoModel _model = UserInfoModel.Instance;

        // A cached head sprite is reused; otherwise the image is downloaded and cached by
        // SetUserHead. With neither a sprite nor a URL, the image stays as it is.
        if (_model.UserHeadSpr != null)
        {
            _imgHead.sprite = _model.UserHeadSpr;
        }
        else if (!string.IsNullOrEmpty(_model.HeadUrl) && _model.UserHeadSpr == null)
        {
            StartCoroutine(NetworkUtils.DownloadImage(_model.HeadUrl, SetUserHead));
        }

        _txtNick.text = StringUtils.Format("昵称：{0}", _model.UserNick);

        UserLevelModel lmodel = GameManager.Instance.GetCurUserLevelModel();
        _txtLevel.text = StringUtils.Format("Lv.{0}  {1}", lmodel.Level, lmodel.PoolName);

        // Uses the local current date in year.month.day form, under the fixed title line.
        _txtDate.text = StringUtils.Format(TimeForm, DateTime.Now.ToString("yyyy.MM.dd"));
    }

    private void SetUserHead(Sprite spr)
    {
        UserInfoModel.Instance.UserHeadSpr = spr;
        _imgHead.sprite = spr;
    }

    public void SetData(string desc, double coin, int diamond)
    {
        _txtCertDesc.text = StringUtils.Format(CertFormat, desc);
        _txtCoins.text = MiscUtils.GetDataUnit(coin);
        _txtDiamonds.text = diamond.ToString();
    }
    #endregion

    #region Init
    public override void Init()
    {
        base.Init();
        BindListener();
        InitPersonInfo();
        // Generated only in Init; Open does not regenerate it.
        _imgQrCode.sprite = MiscUtils.TextureToSprite(MiscUtils.EncodeString2QRCode(UserInfoModel.Instance.InviteUrl, QRCodeWidth, QRCodeHeight));
    }

    public override void Open()
    {
        base.Open();
        _btnShare.SetActive(!UserInfoModel.IsInCheck);
    }
    #endregion

    #region Share
    private void ShareClick(GameObject go)
    {
        _objShareScene.SetActive(true);
    }

    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            CloseShareScene();
        }
    }

    public void CloseShareScene()
    {
        _objShareScene.SetActive(false);
    }

    /// <summary>
    /// Type 1 shares through the FriendRound scene, 2 through Friend and 3 through QQ. Any other
    /// value captures the screen but shares nothing.
    /// </summary>
    private IEnumerator Share(int type)
    {
        CloseShareScene();
        yield return WaitforUtils.WaitForSeconds(0.5f);

        ShareManager.shareComponent = "1";

        // Hidden so they are left out of the captured image; the capture callback shows them again
        // after sharing.
        _btnShare.SetActive(false);
        _objTop.SetActive(false);

        UIUtils.PrintScreenNextFrame((Texture2D texture2d) =>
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
            _btnShare.SetActive(true);
        });
    }
    #endregion
}
