/*
 * Creates each BaseUIForm subclass from its Resources prefab once, keyed by type, under the main
 * canvas, and afterwards only opens and closes it. Init must run first, because it sets _uiRoot,
 * the parent that OpenUiForm uses for new forms. GetExistsUiForm treats destroyed entries as
 * missing, so OpenUiForm recreates them. CloseAll empties the cache, closes and destroys every
 * form, and OpenUiForm then builds fresh forms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UIGF
{
    /// <summary>
    /// 窗体管理：每种窗体只创建一次（预制体与类同名，放在 Resources 根目录），挂在主画布下，
    /// 之后只显示 / 隐藏。
    /// </summary>
    public class UIManager
    {
        private static UIManager _instance;
        public static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UIManager();
                }
                return _instance;
            }
        }

        //窗体的父节点
        private Transform _uiRoot;
        //已创建的窗体
        private readonly Dictionary<Type, BaseUIForm> _dictForms = new Dictionary<Type, BaseUIForm>();

        /// <summary>
        /// 取主画布为父节点，丢掉上一场景留下的窗体
        /// </summary>
        public void Init()
        {
            _uiRoot = ApplicationController.Instance.MainCanvas.transform;
            CloseAll();
        }

        /// <summary>
        /// 打开窗体：第一次从预制体创建并 Init，每次都会显示并 Open
        /// </summary>
        public T OpenUiForm<T>() where T : BaseUIForm
        {
            T form = GetExistsUiForm<T>();
            if (form == null)
            {
                string name = typeof(T).Name;
                T prefab = Resources.Load<T>(name);
                if (prefab == null)
                {
                    LogUtils.LogError("UI prefab missing: " + name);
                    return null;
                }
                form = Object.Instantiate(prefab, _uiRoot);
                // The form is stored before Init runs, so anything Init does through
                // GetExistsUiForm<T> already finds it.
                _dictForms[typeof(T)] = form;
                // Init 里会启动协程，需先激活
                form.gameObject.SetActive(true);
                form.Init();
            }
            form.Open();
            return form;
        }

        /// <summary>
        /// 已创建的窗体（无论是否显示），没有则为 null
        /// </summary>
        public T GetExistsUiForm<T>() where T : BaseUIForm
        {
            BaseUIForm form;
            // Unity's null check also treats a destroyed form as null, so a form destroyed
            // elsewhere counts as absent, and OpenUiForm overwrites its entry.
            if (_dictForms.TryGetValue(typeof(T), out form) && form != null)
            {
                return (T)form;
            }
            return null;
        }

        /// <summary>
        /// 通过窗体自己的 Close 关闭
        /// </summary>
        public void CloseUiForm<T>() where T : BaseUIForm
        {
            T form = GetExistsUiForm<T>();
            if (form != null && form.IsOpen)
            {
                form.Close();
            }
        }

        /// <summary>
        /// 最上层的打开中的窗体，没有则为 null
        /// </summary>
        public UIBase GetLastUI()
        {
            BaseUIForm last = null;
            foreach (BaseUIForm form in _dictForms.Values)
            {
                if (form == null || !form.IsOpen)
                {
                    continue;
                }
                // All forms share _uiRoot as parent, and a higher sibling index is drawn later, so
                // it is on top. For example, with open forms at indices 2 and 5, the one at 5 is
                // returned.
                if (last == null || form.transform.GetSiblingIndex() > last.transform.GetSiblingIndex())
                {
                    last = form;
                }
            }
            return last;
        }

        /// <summary>
        /// 关闭并销毁所有窗体（退出登录），之后再打开会重新创建
        /// </summary>
        public void CloseAll()
        {
            // 复制一份，窗体的 Close 里可能再调用 UIManager
            List<BaseUIForm> forms = new List<BaseUIForm>(_dictForms.Values);
            // Clearing the cache before any Close runs means that UIManager calls made from inside
            // Close find no forms.
            _dictForms.Clear();
            foreach (BaseUIForm form in forms)
            {
                if (form == null)
                {
                    continue;
                }
                if (form.IsOpen)
                {
                    form.Close();
                }
                // Destroy takes effect at the end of the frame, but the forms are already out of
                // the cache, so OpenUiForm creates new ones at once.
                Object.Destroy(form.gameObject);
            }
        }
    }
}
