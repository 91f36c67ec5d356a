// Stand-in for Unity's UI layout (UnityEngine.UI): GridLayoutGroup, LayoutRebuilder and CanvasScaler;
// written for this project, not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The layout files place the cells themselves; no grid is laid out here.</summary>
    public class GridLayoutGroup : UIBehaviour
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing to lay out: the layout files place every object.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    /// <summary>Holds the canvas's design size; the host's screen is the canvas, so nothing is scaled here.</summary>
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return _referenceResolution; }
            set { _referenceResolution = value; }
        }
    }
}
