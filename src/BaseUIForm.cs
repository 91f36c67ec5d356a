using UnityEngine;

namespace UIGF
{
    /// <summary>
    /// 由 UIManager 管理的窗体：首次创建时 Init 一次，每次显示 Open，隐藏 Close。
    /// 子类重写时先调用 base。
    /// </summary>
    public class BaseUIForm : UIBase
    {
        /// <summary>
        /// 首次创建时调用一次
        /// </summary>
        public virtual void Init()
        {
            // 去掉实例化带来的 "(Clone)" 后缀
            gameObject.name = UIName;
        }

        /// <summary>
        /// 每次打开时调用：显示并置于最上层
        /// </summary>
        public virtual void Open()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// 关闭：只隐藏，窗体保留，下次打开不再 Init
        /// </summary>
        public virtual void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
