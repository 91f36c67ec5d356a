using UnityEngine;

/// <summary>
/// Native express (feed) ads through the same Java ad bridge as ADManager. The bridge keeps
/// answering ADManager's object, so the ad callbacks stay there.
/// </summary>
public class CJAdManager : MonoBehaviour
{
    private static CJAdManager _instance;

    public static CJAdManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject();
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<CJAdManager>();
                go.name = _instance.GetType().ToString();
            }
            return _instance;
        }
    }

    private const string ADManagerClassName = "com.jujing.chuanshuo.AdManager";

    private const string LoadNativeExpMN = "LoadNativeExpressAd";
    private const string ShowNativeExpMN = "ShowNativeExpressAd";
    private const string CloseExpMN = "CloseExpAD";

    // Express ad width in dp; height 0 lets the SDK fit it.
    private const int ExpressWidth = 350;

    private AndroidJavaObject _adObj;

    private AndroidJavaObject AdObj
    {
        get
        {
            if (_adObj == null)
            {
                _adObj = new AndroidJavaClass(ADManagerClassName).CallStatic<AndroidJavaObject>("GetInstance",
                    ADManager.Instance.gameObject.name);
            }
            return _adObj;
        }
    }

    /// <summary>
    /// Loads the express ad of the normal slot (the only scene callers pass); ShowExpressFeedAd shows it.
    /// </summary>
    public void LoadNativeExpress(ExpScene scene)
    {
        AdObj?.Call(LoadNativeExpMN, "YOUR_EXPRESS_AD_SLOT_ID", ExpressWidth, 0);
    }

    public void ShowExpressFeedAd()
    {
        AdObj?.Call(ShowNativeExpMN);
    }

    /// <summary>
    /// Closes the express ad a screen placed (ADManager.LoadAndShowExpressAd).
    /// </summary>
    public void DisposeExpressIntAd()
    {
        AdObj?.Call(CloseExpMN);
    }
}
