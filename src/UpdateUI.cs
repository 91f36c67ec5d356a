/*
 * Update prompt for a new app package. SetProperties stores the download address, a forced flag,
 * the notice text and a callback for declining. Update shows the progress bar and starts a
 * threaded download into the apk folder, feeding the fraction into the fill image and passing the
 * finished file to the SDK manager for install. Cancel, or releasing the close image, quits the
 * app when the update is forced. Otherwise it closes the window and runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UIGF;
using UnityEngine.Events;
using UnityEngine.Networking;
using UGUI;
using System.IO;
using Utils;

public class UpdateUI : BaseUIForm
{
    [SerializeField]
    private Image _imgProgress;
    [SerializeField]
    private Text _txtBtnCancel;
    [SerializeField]
    private Text _txtNotice;
    [SerializeField]
    private GameObject _btnUpdate;
    [SerializeField]
    private GameObject _btnCancel;
    [SerializeField]
    private GameObject _objProgress;
    [SerializeField]
    private RawImage _imgCloseNormal;
    [SerializeField]
    private RawImage _imgClosePress;

    /// <summary>
    /// Decides whether declining quits the app or only closes this window.
    /// </summary>
    private bool _isForce;
    private string DownloadUrl;
    /// <summary>
    /// Invoked only on the decline paths, after Close.
    /// </summary>
    private Action _consumeRunAction;

    public override void Init()
    {
        base.Init();
        BindListener();
    }

    private void BindListener()
    {
        UGUIEventListener.Get(_btnUpdate, true).onClick = UpdateClick;
        UGUIEventListener.Get(_btnCancel, true).onClick = CancelClick;
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerDown = (a) => { ClosePointer(true); };
        UGUIEventListener.Get(_imgCloseNormal.gameObject).onPointerUp = (a) => { ClosePointer(false); };
    }


    /// <summary>
    /// Pointer down only shows the pressed image. The release acts, following the same forced or
    /// optional rule as CancelClick.
    /// </summary>
    private void ClosePointer(bool isDown)
    {
        _imgClosePress.gameObject.SetActive(isDown);
        if (!isDown)
        {
            if (_isForce)
            {
                Application.Quit();
            }
            else
            {
                Close();
                _consumeRunAction?.Invoke();
            }

        }
    }

    private void UpdateClick(GameObject go)
    {
        _objProgress.SetActive(true);
        // The size is converted from megabytes into the expected length, so 20 gives 20 × 1024 ×
        // 1024 = 20971520 bytes.
        DownloadAPK("20");
    }

    private void CancelClick(GameObject go)
    {
        if (_isForce)
        {
            Application.Quit();
        }
        else
        {
            Close();
            _consumeRunAction?.Invoke();
        }

    }

    public void SetProperties(bool isForce, string url, string note, Action callback)
    {
        DownloadUrl = url;
        _consumeRunAction = callback;
        _isForce = isForce;
        // The cancel label is picked by the same flag that decides what CancelClick does.
        _txtBtnCancel.text = isForce ? "退出" : "下次更新";

        _txtNotice.text = note;
    }

    private void DownloadAPK(string size)
    {
        string apkName = "巨鲸传说.apk".ToLower();
        DownloadManager.BundleInfo info = new DownloadManager.BundleInfo()
        {
            Url = DownloadUrl,
            Path = ConstantUtils.APKFolderPath + apkName,
            Length = (long)(double.Parse(size) * 1024.0 * 1024.0)
        };

        string describe = "正在下载安装包...";
        // The download target and the install call build the same path from APKFolderPath and
        // apkName, so the two must stay in step.
        DownloadManager.Instance.DownloadFileUseThread(info, (progress) =>
        {
            RefreshUpdateProgress(describe, progress, info.Length);
        }, () =>
        {
            ThirdPartySdkManager.Instance.InstallAPP(ConstantUtils.APKFolderPath + apkName);
        });
    }

    private void RefreshUpdateProgress(string describe, float progress, long fileAllLength = 0)
    {
        _imgProgress.fillAmount = progress;
    }

    public static float GetMillionFromByte(long bytes)
    {
        // Divides by 1024 × 1024, so 5242880 bytes gives 5.
        return bytes / 1048576.0f;
    }
}
