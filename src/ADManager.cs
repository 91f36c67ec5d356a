/*
 * Bridges Unity code to a Java-side ad object on Android through AndroidJavaObject calls, covering
 * reward videos, express ads and splash ads. Init obtains the Java object by handing it this
 * GameObject's name, and the Java side reports progress back as numeric strings to ReceiveVideoMsg
 * and ReceiveSplashMsg. Every outgoing call is skipped while nbObj is null, so nothing reaches
 * Java before Init. A reward video has to be requested first: load codes set ADLoad, ShowVideoAd
 * shows only while it is true, and the stored callback is consumed by the next close, skip or
 * complete code.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class ADManager : MonoBehaviour
{
    private static ADManager instance;

    /// <summary>
    /// Lazily builds a persistent GameObject to host the component; the object's name, taken from
    /// the type, is what Init later passes to the Java side, and DontDestroyOnLoad keeps it alive
    /// across scene loads.
    /// </summary>
    public static ADManager Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = new GameObject();
                instance = inst.AddComponent<ADManager>();
                inst.name = instance.GetType().ToString();
                DontDestroyOnLoad(inst);
            }

            return instance;
        }
    }

    /// <summary>
    /// Null until Init succeeds; each public method checks it and silently does nothing otherwise.
    /// </summary>
    private AndroidJavaObject nbObj;

    private const string ADManagerClassName = "com.jujing.chuanshuo.AdManager";

    private const string RequestPermMN = "RequestPermission";
    private const string InitMN = "InitTTAdSdk";
    private const string RequestVDMN = "LoadRewardVideo";
    private const string ShowVDMN = "ShowRewardVideo";
    private const string LoadExpADMN = "LoadIntAd";
    private const string SetExpMN = "SetExpRect";
    private const string CloseExpMN = "CloseExpAD";
    private const string LoadSplashMN = "loadSplashAd";

    /// <summary>
    /// Becomes true on the load-begin or load-complete code and false on a new request or a load
    /// error; ShowVideoAd refuses to show while it is false.
    /// </summary>
    private bool ADLoad = false;
    /// <summary>
    /// Callback for the video being shown; a close, skip or complete code invokes it once and then
    /// clears it.
    /// </summary>
    private Action<bool> _vdWatchCall;

    public void Init()
    {
        nbObj = new AndroidJavaClass(ADManagerClassName).CallStatic<AndroidJavaObject>("GetInstance",
            gameObject.name);
        InitADManager();
    }

    public void InitADManager()
    {
        if (nbObj!=null)
        {
            //正式AppId
            nbObj.Call(InitMN,"YOUR_AD_APP_ID","巨鲸传说",ApplicationController.Instance.isDebugLog);
        }
    }

    public void RequestPermission()
    {
        if (nbObj != null)
        {
            nbObj.Call(RequestPermMN);
        }
    }

    /// <summary>
    /// Resets the retry counter so each fresh request gets the full retry budget, and remembers the
    /// scene for retries; a scene outside the three handled values sends no request.
    /// </summary>
    public void RequestVideoAD(VideoScene vs)
    {
        _videoRetryCount = 0;
        _curVideo = vs;
        if (nbObj != null)
        {
            ADLoad = false;
            if (vs==VideoScene.NormalReward)
            {
                nbObj.Call(RequestVDMN, "YOUR_REWARD_VIDEO_SLOT_ID");
            }
            else if (vs==VideoScene.Event)
            {
                nbObj.Call(RequestVDMN, "YOUR_EVENT_VIDEO_SLOT_ID");
            }else if (vs==VideoScene.QY)
            {
                nbObj.Call(RequestVDMN, "YOUR_QY_VIDEO_SLOT_ID");
            }
        }
    }

    private void UploadRewardVideoLog()
    {
        NetworkUtils.SendHttpPostRequest(GlobalConstants.mysqlServerIP + "api/user/ad",
            NetworkUtils.GetParamSrc("uid", UserInfoModel.Instance.UserId));
    }

    /// <summary>
    /// Called on each load error; the counter goes 0 to 4, so up to four re-requests follow the
    /// first one, and the fifth error stops retrying.
    /// </summary>
    private void RequestVideoAgain(VideoScene vs)
    {
        if (_videoRetryCount>3)
        {
            return;
        }
        _videoRetryCount++;
        _curVideo = vs;
        if (nbObj != null)
        {
            ADLoad = false;
            if (vs==VideoScene.NormalReward)
            {
                nbObj.Call(RequestVDMN, "YOUR_REWARD_VIDEO_SLOT_ID");
            }
            else if (vs==VideoScene.Event)
            {
                nbObj.Call(RequestVDMN, "YOUR_EVENT_VIDEO_SLOT_ID");
            }else if (vs==VideoScene.QY)
            {
                nbObj.Call(RequestVDMN, "YOUR_QY_VIDEO_SLOT_ID");
            }
        }
    }

    /// <summary>
    /// The code is read with int.Parse, so non-numeric text throws; codes without a case, such as
    /// 6, are ignored.
    /// </summary>
    public void ReceiveVideoMsg(string code)
    {
        switch (int.Parse(code))
        {
            case 1:
                Debug.LogError("ad load error");
                RequestVideoAgain(_curVideo);
                // Set after the retry call, so ADLoad stays false until the Java side reports a
                // new load.
                ADLoad = false;
                break;
            case 2:
                Debug.LogError("ad loadComplete");
                ADLoad = true;
                break;
            case 3:
                Debug.LogError("ad loadBegin");
                ADLoad = true;
                break;
            case 4:
                Debug.LogError("ad close");
                _vdWatchCall?.Invoke(false);
                _vdWatchCall = null;
                break;
            case 5:
                Debug.LogError("watchComplete send reward " + (_vdWatchCall==null).ToString());
                // Complete passes true and close or skip passes false, so only a finished video
                // grants the reward.
                _vdWatchCall?.Invoke(true);
                _vdWatchCall = null;
                break; 
            case 7:
                Debug.LogError("skipped");
                _vdWatchCall?.Invoke(false);
                _vdWatchCall = null;
                break;
        }
    }

    /// <summary>
    /// The callback is stored before any check, so it remains pending when nothing is shown, until
    /// a later close code fires it or the next call replaces it.
    /// </summary>
    public void ShowVideoAd(Action<bool> callback)
    {
        _vdWatchCall = callback;
        if (nbObj != null)
        {
            if (ADLoad)
            {
                // The view log is posted before the ad is shown, whether or not the player
                // finishes it.
                UploadRewardVideoLog();
                nbObj.Call(ShowVDMN);
            }
            else
            {
                TipManager.Instance.OpenTips("广告还没缓存好，请稍后再试");
            }
        }
    }

    public void LoadAndShowExpressAd(ExpScene scene, int width, int height)
    {
        if (nbObj != null)
        {
            if (scene == ExpScene.Normal)
            {
                // Sends the fixed values 350 and 0; the width and height arguments are not passed
                // on.
                nbObj.Call(LoadExpADMN, "YOUR_EXPRESS_AD_SLOT_ID", 350, 0);
            }
            else if (scene == ExpScene.Foreground)
            {
                nbObj.Call(LoadExpADMN, "YOUR_FOREGROUND_EXPRESS_AD_SLOT_ID", 350, 0);
            }
        }
    }

    public void SetAdRect(int x, int y, int width, int height,bool isup = false)
    {
        if (nbObj != null)
        {
            nbObj.Call(SetExpMN, x, y, width, height,isup);
        }
    }

    public void CloseExpAD()
    {
        if (nbObj != null)
        {
            nbObj.Call(CloseExpMN);
        }
    }

    public void LoadSplashAD(Action action)
    {
        _splashOverCall = action;
        if (nbObj!=null)
        {
            nbObj.Call(LoadSplashMN,"YOUR_SPLASH_AD_SLOT_ID",Screen.width,Screen.height);
        }
    }

    /// <summary>
    /// Codes 0 (load error) and 2 (close) both close the express ad and run the completion action,
    /// and 1 only logs; int.Parse throws on non-numeric input.
    /// </summary>
    public void ReceiveSplashMsg(string code)
    {
        switch (int.Parse(code))
        {
            case 0:
                LogUtils.LogError("splash ad load error");
                CloseExpAD();
                _splashOverCall?.Invoke();
                break;
            case 1:
                LogUtils.LogError("ad loadComplete");
                break;
            case 2:
                Debug.LogError("ad close");
                CloseExpAD();
                _splashOverCall?.Invoke();
                _splashOverCall = null;
                break;
        }
    }

    private Action _splashOverCall;
    /// <summary>
    /// The scene of the last request; RequestVideoAgain reuses it after a load error.
    /// </summary>
    private VideoScene _curVideo;
    private int _videoRetryCount;
}
