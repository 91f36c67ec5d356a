// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine); written for this project, not Unity's code.
// Nothing is drawn: the canvas is screen space and UI world coordinates are screen pixels.

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    /// <summary>Group alpha.</summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = Mathf.Clamp01(value); }
        }
    }
}
