// Namespaces the scripts import without using anything from them.

namespace UGUI
{
}

namespace UGUIEventListenerSpace
{
}

namespace UITools.UIScripts
{
}

namespace UI.Setting
{
}

namespace Scripts.UI
{
}

namespace galbetia.network
{
}
