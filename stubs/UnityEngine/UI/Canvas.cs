// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine); written for this project, not Unity's code.
// Nothing is drawn: the canvas is screen space and UI world coordinates are screen pixels.

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    /// <summary>Group alpha, and whether the group's objects take pointer input (see PointerInput).</summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _blocksRaycasts = true;
        [SerializeField] private bool _ignoreParentGroups = false;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = Mathf.Clamp01(value); }
        }

        public bool blocksRaycasts
        {
            get { return _blocksRaycasts; }
            set { _blocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return _ignoreParentGroups; }
            set { _ignoreParentGroups = value; }
        }
    }
}
