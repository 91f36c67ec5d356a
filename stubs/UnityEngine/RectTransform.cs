// Stand-in for Unity's RectTransform (UnityEngine); written for this project, not Unity's code.
// Simplified for a screen-space UI: sizeDelta is the size and the pivot is the centre.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 sizeDelta { get; set; }

        /// <summary>The rectangle in local space, centred on the pivot.</summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        internal void CopyRectFrom(RectTransform source)
        {
            CopyFrom(source);
            sizeDelta = source.sizeDelta;
        }
    }
}
