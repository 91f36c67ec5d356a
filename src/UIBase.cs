using UnityEngine;

namespace UIGF
{
    /// <summary>
    /// 所有界面的基类：界面名与预制体同名
    /// </summary>
    public class UIBase : MonoBehaviour
    {
        /// <summary>
        /// 界面名，即类名，也是 Resources 下预制体的名字
        /// </summary>
        public string UIName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// 界面是否正在显示
        /// </summary>
        public bool IsOpen
        {
            get { return gameObject.activeSelf; }
        }
    }
}
