/*
 * Each DownloadFileUseThread call starts its own background thread, which streams the response
 * body to disk in chunks. The worker never touches Unity and instead queues every callback,
 * including the failure log and tip, as a closure. Update drains that queue each frame in the
 * order the closures were enqueued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

/// <summary>
/// 大文件下载（安装包）：在工作线程中下载写盘，进度和完成放进队列，由 Update 在主线程执行
/// </summary>
public class DownloadManager : MonoBehaviour
{
    public class BundleInfo
    {
        public string Url;
        //保存路径
        public string Path;
        //预估大小（字节），服务器没给长度时用来算进度
        public long Length;
    }

    private static DownloadManager _instance;
    public static DownloadManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObject = new GameObject();
                DontDestroyOnLoad(gameObject);
                _instance = gameObject.AddComponent<DownloadManager>();
                gameObject.name = _instance.GetType().ToString();
            }
            return _instance;
        }
    }

    private const int BufferSize = 64 * 1024;
    private const string DownloadFailTip = "下载失败，请检查网络后重试";

    private static readonly HttpClient _httpClient = new HttpClient();
    //工作线程交给主线程执行的事
    private readonly ConcurrentQueue<Action> _mainThreadActions = new ConcurrentQueue<Action>();

    /// <summary>
    /// 开线程下载 info.Url 到 info.Path；onProgress 收到 0~1，完成后调用 onComplete（都在主线程）
    /// </summary>
    public void DownloadFileUseThread(BundleInfo info, Action<float> onProgress, Action onComplete)
    {
        Thread thread = new Thread(() => DownloadFile(info, onProgress, onComplete));
        thread.IsBackground = true;
        thread.Start();
    }

    // 工作线程，不调用 Unity 接口
    private void DownloadFile(BundleInfo info, Action<float> onProgress, Action onComplete)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(info.Path));
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
            // than buffered in memory. The .Result call blocks only this worker thread.
            using (HttpResponseMessage response = _httpClient.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead).Result)
            {
                // A non-2xx status throws here and lands in the catch before any file is created.
                response.EnsureSuccessStatusCode();
                // Falls back to the caller's estimate when the server sends no Content-Length. If
                // both are missing or 0, progress reads 0 until the final 1.
                long total = response.Content.Headers.ContentLength ?? info.Length;
                using (Stream input = response.Content.ReadAsStreamAsync().Result)
                using (FileStream output = new FileStream(info.Path, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[BufferSize];
                    long received = 0;
                    int lastPercent = -1;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        float progress = total > 0 ? Math.Min(1f, (float)received / total) : 0f;
                        // 每涨 1% 报一次
                        int percent = (int)(progress * 100);
                        // Example: with a total of 1,000,000 bytes, a first chunk of 65,536 gives
                        // progress 0.0655 and percent 6. That differs from -1, so it is reported;
                        // later chunks that stay within 6% enqueue nothing.
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            // progress is declared inside the loop, so each closure keeps its own
                            // value.
                            _mainThreadActions.Enqueue(() => onProgress?.Invoke(progress));
                        }
                    }
                }
            }
            // This is queued after the streams are disposed, so the file is closed before
            // onComplete runs. The last progress value is always 1.
            _mainThreadActions.Enqueue(() =>
            {
                onProgress?.Invoke(1f);
                onComplete?.Invoke();
            });
        }
        catch (Exception e)
        {
            string message = StringUtils.Format("download {0} failed: {1}", info.Url, e.Message);
            _mainThreadActions.Enqueue(() =>
            {
                LogUtils.LogError(message);
                TipManager.Instance.OpenTips(DownloadFailTip);
            });
        }
    }

    private void Update()
    {
        Action action;
        while (_mainThreadActions.TryDequeue(out action))
        {
            action();
        }
    }
}
