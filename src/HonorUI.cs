using UIGF;
using UnityEngine;

/// <summary>
/// Web page for honours; it stays open until the page sends closeschema or asks to close.
/// </summary>
public class HonorUI : BaseUIForm {
    [SerializeField]
    UniWebView _webMain;
    /// <summary>
    /// Static so other code can see the page is up; nothing shown sets it back to false.
    /// </summary>
    public static bool IsInHonor = false;

    public const string CloseSchema = "closeschema";
    public override void Init() {
        base.Init();

        //允许加载第三方本地数据
        _webMain.SetAllowFileAccessFromFileURLs(true);
    }

    public override void Open() {
        base.Open();
        IsInHonor = true;
        _webMain.Load(UserInfoModel.Instance.HonorUrl);
        _webMain.Show();
        // Handlers are added on every Open and removed in Release, so each Open must end in
        // Release or they pile up.
        _webMain.OnMessageReceived += ReceiveMessage;
        _webMain.AddUrlScheme(CloseSchema);
        _webMain.OnShouldClose += Release;
    }

    private void ReceiveMessage(UniWebView webView, UniWebViewMessage message) {
        if (webView != null && message.Scheme.ToLower() == CloseSchema.ToLower())   //关闭界面
        {
            Release(webView);
        }
    }

    /// <summary>
    /// Serves both OnShouldClose and the close message; returning true lets the view close. After
    /// this the form is destroyed too, so the next Open makes it anew.
    /// </summary>
    private bool Release(UniWebView web) {
        _webMain.RemoveUrlScheme(CloseSchema);
        _webMain.OnMessageReceived -= ReceiveMessage;
        _webMain.OnShouldClose -= Release;
        _webMain.CleanCache();
        GameObject.Destroy(_webMain.gameObject);
        GameObject.Destroy(_webMain);
        _webMain = null;
        Close();
        GameObject.Destroy(gameObject);
        return true;
    }

    public override void Close() {
        base.Close();
    }
}
