/*
 * Shows short text messages through one reusable Tips popup. The singleton is created lazily and
 * loads the Tips prefab from Resources once. The first OpenTips call instantiates the popup under
 * ApplicationController's main canvas, and later calls only replace its text, so
 * ApplicationController.Instance must already exist.
 */
using UnityEngine;
public class TipManager : MonoBehaviour
{
    private static TipManager _instance;
    public static TipManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObject = new GameObject();
                DontDestroyOnLoad(gameObject);
                _instance = gameObject.AddComponent<TipManager>();
                gameObject.name = _instance.GetType().ToString();
                _instance.Init();
            }
            return _instance;
        }
    }
    //弹窗预制
    private Tips _prefTips;
    //弹窗控件
    private Tips _tip;
    private void Init()
    {
        _prefTips = Resources.Load<Tips>("Tips");
    }
    //弹 出对话窗
    public void OpenTips(string tipsText)
    {
        if (_tip == null)
        {
            // Unity's null check also treats a destroyed popup as null, so a new popup is made if
            // the old one was destroyed, for example together with the canvas.
            _tip = Instantiate(_prefTips, ApplicationController.Instance.MainCanvas.transform);
        }
        _tip.SetTips(tipsText);
    }

}
