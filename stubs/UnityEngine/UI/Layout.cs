// Stand-in for Unity's UI layout (UnityEngine.UI): GridLayoutGroup, LayoutRebuilder and CanvasScaler;
// written for this project, not Unity's code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Places the active children in rows of cells from the upper-left corner of its rect (centred
    /// pivot), left to right then top to bottom; applied by LayoutRebuilder.ForceRebuildLayoutImmediate.
    /// </summary>
    public class GridLayoutGroup : UIBehaviour
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField] private Vector2 _cellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 _spacing = Vector2.zero;
        [SerializeField] private Constraint _constraint = Constraint.Flexible;
        [SerializeField] private int _constraintCount = 2;

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        public Constraint constraint
        {
            get { return _constraint; }
            set { _constraint = value; }
        }

        public int constraintCount
        {
            get { return _constraintCount; }
            set { _constraintCount = Mathf.Max(1, value); }
        }

        public void SetLayout()
        {
            var rt = transform as RectTransform;
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf)
                {
                    children.Add(child);
                }
            }
            if (rt == null || children.Count == 0)
            {
                return;
            }

            Rect rect = rt.rect;
            int count = Mathf.Max(1, _constraintCount);
            int columns;
            if (_constraint == Constraint.FixedColumnCount)
            {
                columns = count;
            }
            else if (_constraint == Constraint.FixedRowCount)
            {
                columns = Mathf.CeilToInt(children.Count / (float)count);
            }
            else
            {
                columns = Mathf.FloorToInt((rect.width + _spacing.x + 0.001f) / (_cellSize.x + _spacing.x));
            }
            columns = Mathf.Clamp(columns, 1, children.Count);

            for (int i = 0; i < children.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                RectTransform child = children[i];
                child.sizeDelta = _cellSize;
                float x = rect.xMin + column * (_cellSize.x + _spacing.x) + _cellSize.x / 2f;
                float y = rect.yMax - row * (_cellSize.y + _spacing.y) - _cellSize.y / 2f;
                child.localPosition = new Vector3(x, y, child.localPosition.z);
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Applies the enabled grid layouts of layoutRoot and the objects under it, outermost first.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            foreach (GridLayoutGroup group in layoutRoot.GetComponentsInChildren<GridLayoutGroup>())
            {
                if (group.enabled)
                {
                    group.SetLayout();
                }
            }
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
