/*
 * Sends form POSTs to the server endpoints and downloads images and text with UnityWebRequest.
 * Each SendHttpPostRequest overload reduces its callbacks to one-argument actions and starts
 * PostRequest on MiscUtils.Runner. When the request finishes, PostRequest passes it to the success
 * or the fail action through Invoke, which logs any exception a callback throws. GetParamSrc
 * builds the forms that are sent, and ValidateResponse checks the code in a parsed JSON reply. The
 * download methods only return coroutines, so the caller has to start them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace Utils
{
    /// <summary>
    /// 网络请求：所有接口都是表单 POST，由 MiscUtils.Runner 以协程发送，回调在主线程执行。
    /// 带额外参数的重载会把参数原样交回回调；网络出错时不调用成功回调，只调用失败回调。
    /// </summary>
    public static class NetworkUtils
    {
        #region 接口
        /// <summary>
        /// These are const concatenations, so GlobalConstants.mysqlServerIP must be a compile-time
        /// constant that ends with a slash, because each path is appended directly.
        /// </summary>
        public const string Heart = GlobalConstants.mysqlServerIP + "api/user/heart";
        public const string UpdateCoin = GlobalConstants.mysqlServerIP + "api/user/updateCoin";
        public const string Login = GlobalConstants.mysqlServerIP + "api/user/login";
        public const string GetOfflineDouble = GlobalConstants.mysqlServerIP + "api/user/offlineDouble";
        public const string GetAppNotice = GlobalConstants.mysqlServerIP + "api/app/notice";
        #endregion

        private const int SuccessCode = 200;
        private const string NetErrorTip = "网络连接失败，请检查您的网络";

        #region 请求
        /// <summary>
        /// 发送 POST；isShowErrorTip 为 true 时网络出错会弹提示
        /// </summary>
        public static void SendHttpPostRequest(string url, WWWForm form, Action<UnityWebRequest> callback = null, bool isShowErrorTip = false)
        {
            MiscUtils.Runner.StartCoroutine(PostRequest(url, form, callback, null, isShowErrorTip));
        }

        /// <summary>
        /// 发送 POST，arg 原样交回回调
        /// </summary>
        public static void SendHttpPostRequest<T>(string url, WWWForm form, T arg, Action<UnityWebRequest, T> callback,
            bool isShowErrorTip = false, Action<UnityWebRequest, T> failCallback = null)
        {
            // Fail stays null when no failCallback is given, and Invoke then skips it. The closure
            // keeps arg, so the same value reaches whichever callback runs.
            Action<UnityWebRequest> fail = null;
            if (failCallback != null)
            {
                fail = uwr => failCallback(uwr, arg);
            }
            MiscUtils.Runner.StartCoroutine(PostRequest(url, form, uwr => callback(uwr, arg), fail, isShowErrorTip));
        }

        /// <summary>
        /// 发送 POST，arg1、arg2 原样交回回调
        /// </summary>
        public static void SendHttpPostRequest<T1, T2>(string url, WWWForm form, T1 arg1, T2 arg2, Action<UnityWebRequest, T1, T2> callback,
            bool isShowErrorTip = false, Action<UnityWebRequest, T1, T2> failCallback = null)
        {
            Action<UnityWebRequest> fail = null;
            if (failCallback != null)
            {
                fail = uwr => failCallback(uwr, arg1, arg2);
            }
            MiscUtils.Runner.StartCoroutine(PostRequest(url, form, uwr => callback(uwr, arg1, arg2), fail, isShowErrorTip));
        }

        private static IEnumerator PostRequest(string url, WWWForm form, Action<UnityWebRequest> callback,
            Action<UnityWebRequest> failCallback, bool isShowErrorTip)
        {
            // The using block disposes the request after the callback returns, so a callback must
            // read what it needs from uwr right away and must not keep it.
            using (UnityWebRequest uwr = UnityWebRequest.Post(url, form))
            {
                yield return uwr.SendWebRequest();
                // Any result other than Success, such as a connection or protocol error, takes
                // this branch, and the success callback is never called.
                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    LogUtils.LogError(StringUtils.Format("{0} : {1}", url, uwr.error));
                    if (isShowErrorTip)
                    {
                        // The tip opens before failCallback runs, so a fail callback that shows
                        // its own message puts it after the network tip.
                        TipManager.Instance.OpenTips(NetErrorTip);
                    }
                    Invoke(failCallback, uwr);
                }
                else
                {
                    Invoke(callback, uwr);
                }
            }
        }

        // 回调出错只记日志，不影响后面的请求
        private static void Invoke(Action<UnityWebRequest> action, UnityWebRequest uwr)
        {
            if (action == null)
            {
                return;
            }
            // The exception is caught so that a throwing callback cannot end the coroutine early,
            // and the using block still disposes the request.
            try
            {
                action(uwr);
            }
            catch (Exception e)
            {
                LogUtils.LogError(e.ToString());
            }
        }
        #endregion

        #region 参数
        public static WWWForm GetParamSrc()
        {
            return new WWWForm();
        }

        public static WWWForm GetParamSrc(string key, string value)
        {
            WWWForm form = new WWWForm();
            // A null value is sent as an empty field.
            form.AddField(key, value ?? string.Empty);
            return form;
        }

        public static WWWForm GetParamSrc(Dictionary<string, string> param)
        {
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> pair in param)
            {
                form.AddField(pair.Key, pair.Value ?? string.Empty);
            }
            return form;
        }
        #endregion

        /// <summary>
        /// code 为 200 时返回 true；否则把服务器的 message 弹出提示并返回 false
        /// </summary>
        public static bool ValidateResponse(ref JsonData jd)
        {
            if (jd == null || !jd.IsObject)
            {
                return false;
            }
            // The fallback -1 can never equal 200, so a reply whose code cannot be read counts as
            // a failure.
            if (jd.TryGetInt("code", -1) == SuccessCode)
            {
                return true;
            }
            // The server message is shown only on failure. A failure with no message returns false
            // silently.
            string message = jd.TryGetString("message");
            if (!string.IsNullOrEmpty(message))
            {
                TipManager.Instance.OpenTips(message);
            }
            return false;
        }

        #region 下载
        /// <summary>
        /// 下载图片转为 Sprite；给了 cacheFileName 时存到 ConstantUtils.TemporaryCacheTexturePath + cacheFileName，
        /// 与 ShareUI 读取缓存的路径一致。失败时不回调。
        /// </summary>
        public static IEnumerator DownloadImage(string url, Action<Sprite> callback, string cacheFileName = null)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();
                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    LogUtils.LogError(StringUtils.Format("{0} : {1}", url, uwr.error));
                    yield break;
                }
                byte[] bytes = uwr.downloadHandler.data;
                // The 2x2 size is only a starting size, because LoadImage replaces the texture's
                // size with the decoded image's size.
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(bytes))
                {
                    LogUtils.LogError("image undecodable: " + url);
                    yield break;
                }
                // The cache file is written only after the bytes decode successfully, so an
                // undecodable download never reaches the cache.
                if (!string.IsNullOrEmpty(cacheFileName))
                {
                    MiscUtils.CreateBytesFile(ConstantUtils.TemporaryCacheTexturePath + cacheFileName, bytes);
                }
                callback?.Invoke(MiscUtils.TextureToSprite(texture));
            }
        }

        /// <summary>
        /// 下载文本，回调 (内容, name)；失败时内容为 null
        /// </summary>
        public static IEnumerator DownloadText(string url, Action<string, string> callback, string name)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();
                // Unlike DownloadImage, this callback runs on failure too, with null text. The
                // name is passed back so that one callback can serve several downloads.
                string text = null;
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    text = uwr.downloadHandler.text;
                }
                else
                {
                    LogUtils.LogError(StringUtils.Format("{0} : {1}", url, uwr.error));
                }
                callback?.Invoke(text, name);
            }
        }
        #endregion

        /// <summary>
        /// 是否有网络
        /// </summary>
        public static bool IsNetworkConnecting()
        {
            // This only reports whether some network type is available. It does not show that the
            // server can be reached.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
