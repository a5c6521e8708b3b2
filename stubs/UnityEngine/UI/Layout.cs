// Stand-in for Unity's RectOffset and the UnityEngine.UI layout components (LayoutElement, ContentSizeFitter,
// LayoutGroup, VerticalLayoutGroup, GridLayoutGroup). They hold what the code sets; when the canvases are
// updated (Canvas.ForceUpdateCanvases) a fitter sizes its rect to its group's content and each active group
// places its active children from the top left: a grid in cells row by row (or column by column), a vertical
// group one under the other at their own heights.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        /// <summary>
        /// Only minWidth is held, and no layout group here reads it; Unity's layout groups take
        /// sizes from LayoutElement.
        /// </summary>
        [SerializeField] float _minWidth = -1f;

        public virtual float minWidth { get { return _minWidth; } set { _minWidth = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] FitMode _horizontalFit;
        [SerializeField] FitMode _verticalFit;

        public FitMode horizontalFit { get { return _horizontalFit; } set { _horizontalFit = value; } }
        public FitMode verticalFit { get { return _verticalFit; } set { _verticalFit = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset _padding = new RectOffset();

        public RectOffset padding { get { return _padding; } set { _padding = value; } }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The active children that take part in the layout.</summary>
        protected List<RectTransform> Children()
        {
            List<RectTransform> list = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                if (t is RectTransform rt && t.gameObject.activeSelf) list.Add(rt);
            }
            return list;
        }

        /// <summary>The size the content needs, padding included.</summary>
        protected abstract Vector2 PreferredSize(List<RectTransform> children);

        /// <summary>Places the children inside this rect.</summary>
        protected abstract void Place(List<RectTransform> children);

        /// <summary>Lays out every active group, outer ones first, fitting the rects that have a ContentSizeFitter.</summary>
        internal static void LayoutAll()
        {
            List<LayoutGroup> groups = new List<LayoutGroup>();
            foreach (LayoutGroup g in FindObjectsOfType<LayoutGroup>())
            {
                if (g.isActiveAndEnabled && g.rectTransform != null) groups.Add(g);
            }
            // Outer groups go first, so a group measures a nested fitted group at its size before
            // this pass; Unity computes sizes from the innermost elements outward before placing.
            groups.Sort((a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));
            foreach (LayoutGroup g in groups)
            {
                List<RectTransform> children = g.Children();
                ContentSizeFitter fitter = g.GetComponent<ContentSizeFitter>();
                if (fitter != null && fitter.isActiveAndEnabled)
                {
                    Vector2 size = g.PreferredSize(children);
                    // MinSize and PreferredSize both fit to the preferred size here, and only
                    // objects with a LayoutGroup are fitted; Unity fits MinSize to the minimum
                    // size.
                    if (fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained) g.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                    if (fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained) g.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
                }
                g.Place(children);
            }
        }

        static int Depth(Transform t)
        {
            int d = 0;
            for (; t.parent != null; t = t.parent) d++;
            return d;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float _spacing;

        public float spacing { get { return _spacing; } set { _spacing = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector2 PreferredSize(List<RectTransform> children)
        {
            float w = 0f, h = 0f;
            foreach (RectTransform c in children)
            {
                w = Math.Max(w, c.rect.width);
                h += c.rect.height;
            }
            return new Vector2(padding.horizontal + w, padding.vertical + h + spacing * Math.Max(0, children.Count - 1));
        }

        /// <summary>
        /// Each child keeps its own size at the left padding; this stub has none of Unity's child
        /// alignment, control or expand settings.
        /// </summary>
        protected override void Place(List<RectTransform> children)
        {
            float y = padding.top;
            foreach (RectTransform c in children)
            {
                Rect r = c.rect;
                c.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, padding.left, r.width);
                c.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, y, r.height);
                y += r.height + spacing;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] Vector2 _cellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 _spacing;
        [SerializeField] Axis _startAxis;
        [SerializeField] Constraint _constraint;
        [SerializeField] int _constraintCount = 2;

        public Vector2 cellSize { get { return _cellSize; } set { _cellSize = value; } }
        public Vector2 spacing { get { return _spacing; } set { _spacing = value; } }
        public Axis startAxis { get { return _startAxis; } set { _startAxis = value; } }
        public Constraint constraint { get { return _constraint; } set { _constraint = value; } }
        public int constraintCount { get { return _constraintCount; } set { _constraintCount = Math.Max(1, value); } }

        /// <summary>Columns and rows for n cells: from the constraint, or as many columns as the width holds.</summary>
        (int x, int y) Cells(int n, float width)
        {
            int cols;
            if (_constraint == Constraint.FixedColumnCount) cols = _constraintCount;
            else if (_constraint == Constraint.FixedRowCount) cols = (n + _constraintCount - 1) / _constraintCount;
            else cols = (int)Math.Floor((width - padding.horizontal + _spacing.x + 0.001f) / (_cellSize.x + _spacing.x));
            cols = Math.Max(1, cols);
            int rows = _constraint == Constraint.FixedRowCount ? _constraintCount : Math.Max(1, (n + cols - 1) / cols);
            return (cols, rows);
        }

        protected override Vector2 PreferredSize(List<RectTransform> children)
        {
            int n = children.Count;
            var c = _constraint == Constraint.Flexible ? Cells(n, padding.horizontal + (float)Math.Ceiling(Math.Sqrt(n)) * (_cellSize.x + _spacing.x)) : Cells(n, 0f);
            return new Vector2(padding.horizontal + c.x * _cellSize.x + (c.x - 1) * _spacing.x, padding.vertical + c.y * _cellSize.y + (c.y - 1) * _spacing.y);
        }

        protected override void Place(List<RectTransform> children)
        {
            var c = Cells(children.Count, rectTransform.rect.width);
            for (int i = 0; i < children.Count; i++)
            {
                int x = _startAxis == Axis.Horizontal ? i % c.x : i / c.y;
                int y = _startAxis == Axis.Horizontal ? i / c.x : i % c.y;
                children[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, padding.left + x * (_cellSize.x + _spacing.x), _cellSize.x);
                children[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, padding.top + y * (_cellSize.y + _spacing.y), _cellSize.y);
            }
        }
    }
}
