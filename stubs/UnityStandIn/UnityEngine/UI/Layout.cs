// Stand-in for Unity's UI package (UnityEngine.UI): the auto layout family. Layout groups, layout elements and
// fitters keep their settings, and a rebuild (forced, or once a frame for what was marked) sizes and places
// the children from their min/preferred/flexible sizes, as Unity's layout documentation describes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public static class LayoutUtility
    {
        // The enabled element of highest priority that sets the value (>= 0) gives it; ties take the largest.
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue) =>
            GetLayoutProperty(rect, property, defaultValue, out _);
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0f;
            float best = defaultValue;
            int priority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || c is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; best = v; source = e; }
                else if (e.layoutPriority == priority && v > best) { best = v; source = e; }
            }
            return best;
        }
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetPreferredWidth(RectTransform rect) =>
            Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredHeight(RectTransform rect) =>
            Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
    }

    public class LayoutRebuilder
    {
        private static readonly HashSet<RectTransform> Dirty = new HashSet<RectTransform>();
        static LayoutRebuilder()
        {
            UnityStandIn.Engine.FrameTickers.Add(RebuildDirty);
            UnityStandIn.Engine.ResetHooks += Dirty.Clear;
        }

        private static bool Enabled(Component c) => c != null && (!(c is Behaviour b) || b.isActiveAndEnabled);
        private static bool IsGroup(Transform t) => t != null && t.GetComponents<Component>().Any(c => c is ILayoutGroup && Enabled(c));
        private static bool IsController(Transform t) => t.GetComponents<Component>().Any(c => c is ILayoutController && Enabled(c));

        // The root is the topmost rect of the chain of layout groups above it.
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            for (var p = rect.parent as RectTransform; p != null && IsGroup(p); p = p.parent as RectTransform) root = p;
            // The rect is added here even when it has no enabled layout controller and no parent
            // with a layout group; in that case Unity returns without marking anything.
            Dirty.Add(root);
        }

        private static void RebuildDirty()
        {
            if (Dirty.Count == 0) return;
            var roots = Dirty.ToList();
            Dirty.Clear();
            foreach (var r in roots) if (r != null && r.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(r);
        }

        internal static bool Rebuilding { get; private set; }
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            bool outer = !Rebuilding;
            Rebuilding = true;
            try
            {
                Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
                Control(layoutRoot, c => c.SetLayoutHorizontal());
                Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
                Control(layoutRoot, c => c.SetLayoutVertical());
            }
            finally { if (outer) Rebuilding = false; }
        }

        // Sizes are gathered from the leaves up; each layout group reads its children's results.
        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            if (IsController(rect))
                for (int i = 0; i < rect.childCount; i++) Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (var c in rect.GetComponents<Component>())
                if (c is ILayoutElement e && Enabled(c)) action(e);
        }

        // Sizes are set from the root down: a rect's own fitters first, then its group, then its children.
        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = rect.GetComponents<Component>().Where(c => c is ILayoutController && Enabled(c)).ToList();
            if (controllers.Count == 0) return;
            foreach (var c in controllers) if (c is ILayoutSelfController s) action(s);
            foreach (var c in controllers) if (!(c is ILayoutSelfController)) action((ILayoutController)c);
            for (int i = 0; i < rect.childCount; i++) Control(rect.GetChild(i) as RectTransform, action);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform rt) || !rt.gameObject.activeInHierarchy) continue;
                bool ignored = rt.GetComponents<Component>().Any(c => c is ILayoutIgnorer g && g.ignoreLayout && (!(c is Behaviour b) || b.isActiveAndEnabled));
                if (!ignored) m_RectChildren.Add(rt);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];
        protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];
        protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
        // Where content of the given size starts so that it sits by the child alignment within the padded rect.
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
        }

        // Positions are measured from the parent's left edge (axis 0) or top edge (axis 1).
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxisWithScale(rect, axis, pos, 1f);
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null) return;
            float size = rect.sizeDelta[axis];
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size * scaleFactor);
            var s = rect.sizeDelta; s[axis] = size; rect.sizeDelta = s;
        }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxisWithScale(rect, axis, pos, size, 1f);
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size * scaleFactor);
            var s = rect.sizeDelta; s[axis] = size; rect.sizeDelta = s;
        }

        /// <summary>
        /// Marks at once, even for an inactive group or while a rebuild runs; Unity returns when
        /// the group is not active and, during a layout rebuild, defers the mark to a later frame.
        /// Here a mark made inside RebuildDirty goes into the set that was just cleared and waits
        /// for the next frame tick.
        /// </summary>
        protected void SetDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        /// <summary>
        /// Marks on any size change here; Unity does so only when this group is the root layout
        /// group, that is, when its parent has no layout group.
        /// </summary>
        protected override void OnRectTransformDimensionsChange() => SetDirty();
        protected virtual void OnTransformChildrenChanged() => SetDirty();
        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (Equals(currentValue, newValue)) return;
            currentValue = newValue;
            SetDirty();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => SetProperty(ref m_ChildForceExpandWidth, value); }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => SetProperty(ref m_ChildForceExpandHeight, value); }
        public bool childControlWidth { get => m_ChildControlWidth; set => SetProperty(ref m_ChildControlWidth, value); }
        public bool childControlHeight { get => m_ChildControlHeight; set => SetProperty(ref m_ChildControlHeight, value); }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => SetProperty(ref m_ChildScaleWidth, value); }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => SetProperty(ref m_ChildScaleHeight, value); }
        public bool reverseArrangement { get => m_ReverseArrangement; set => SetProperty(ref m_ReverseArrangement, value); }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize) { min = preferred = child.sizeDelta[axis]; flexible = 0f; }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (forceExpand) flexible = Mathf.Max(flexible, 1f);
        }
        private float Scale(RectTransform child, int axis) =>
            (axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight) ? child.localScale[axis] : 1f;
        private IEnumerable<RectTransform> Ordered => m_ReverseArrangement ? rectChildren.AsEnumerable().Reverse() : rectChildren;

        // Along the group's own axis sizes add up with spacing; across it the largest child counts.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = pad, totalPreferred = pad, totalFlexible = 0f;
            bool across = isVertical ^ (axis == 1);
            foreach (var child in rectChildren)
            {
                GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
                float scale = Scale(child, axis);
                min *= scale; preferred *= scale; flexible *= scale;
                if (across)
                {
                    totalMin = Mathf.Max(min + pad, totalMin);
                    totalPreferred = Mathf.Max(preferred + pad, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!across && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignment = GetAlignmentOnAxis(axis);
            if (isVertical ^ (axis == 1))
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in rectChildren)
                {
                    GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
                    float scale = Scale(child, axis);
                    float space = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
                    float start = GetStartOffset(axis, space * scale);
                    if (control) SetChildAlongAxisWithScale(child, axis, start, space, scale);
                    else SetChildAlongAxisWithScale(child, axis, start + (space - child.sizeDelta[axis]) * alignment, scale);
                }
                return;
            }
            float pos = axis == 0 ? padding.left : padding.top;
            float flexMultiplier = 0f;
            float surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0)
            {
                if (GetTotalFlexibleSize(axis) == 0) pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
                else flexMultiplier = surplus / GetTotalFlexibleSize(axis);
            }
            float lerp = 0f;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                lerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            foreach (var child in Ordered)
            {
                GetChildSizes(child, axis, control, expand, out float min, out float preferred, out float flexible);
                float scale = Scale(child, axis);
                float childSize = Mathf.Lerp(min, preferred, lerp) + flexible * flexMultiplier;
                if (control) SetChildAlongAxisWithScale(child, axis, pos, childSize, scale);
                else SetChildAlongAxisWithScale(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignment, scale);
                pos += childSize * scale + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] protected Corner m_StartCorner;
        [SerializeField] protected Axis m_StartAxis;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing;
        [SerializeField] protected Constraint m_Constraint;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set => SetProperty(ref m_StartCorner, value); }
        public Axis startAxis { get => m_StartAxis; set => SetProperty(ref m_StartAxis, value); }
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

        private int Count => rectChildren.Count;
        private static int CeilDiv(int a, int b) => Mathf.CeilToInt(a / (float)b - 0.001f);
        private int FitCount(int axis)
        {
            float step = m_CellSize[axis] + m_Spacing[axis];
            if (step <= 0) return int.MaxValue;
            float space = rectTransform.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);
            return Mathf.Max(1, Mathf.FloorToInt((space + m_Spacing[axis] + 0.001f) / step));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int min, preferred;
            if (m_Constraint == Constraint.FixedColumnCount) min = preferred = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) min = preferred = CeilDiv(Count, m_ConstraintCount);
            else { min = 1; preferred = Mathf.CeilToInt(Mathf.Sqrt(Count)); }
            SetLayoutInputForAxis(padding.horizontal + (m_CellSize.x + m_Spacing.x) * min - m_Spacing.x,
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * preferred - m_Spacing.x, -1, 0);
        }
        public override void CalculateLayoutInputVertical()
        {
            int rows = m_Constraint == Constraint.FixedColumnCount ? CeilDiv(Count, m_ConstraintCount)
                : m_Constraint == Constraint.FixedRowCount ? m_ConstraintCount
                : Mathf.CeilToInt(Count / (float)FitCount(0) - 0.001f);
            float space = padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            SetLayoutInputForAxis(space, space, -1, 1);
        }
        public override void SetLayoutHorizontal() => SetCells(0);
        public override void SetLayoutVertical() => SetCells(1);

        // Cells fill the start axis first from the start corner; the block sits by the child alignment.
        private void SetCells(int axis)
        {
            int count = Count;
            if (count == 0) return;
            int cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount) { cellsX = m_ConstraintCount; cellsY = Mathf.Max(1, CeilDiv(count, cellsX)); }
            else if (m_Constraint == Constraint.FixedRowCount) { cellsY = m_ConstraintCount; cellsX = Mathf.Max(1, CeilDiv(count, cellsY)); }
            else { cellsX = FitCount(0); cellsY = FitCount(1); }
            int perMain, actualX, actualY;
            if (m_StartAxis == Axis.Horizontal)
            {
                perMain = cellsX;
                actualX = Mathf.Clamp(cellsX, 1, count);
                actualY = Mathf.Clamp(cellsY, 1, Mathf.CeilToInt(count / (float)perMain));
            }
            else
            {
                perMain = cellsY;
                actualY = Mathf.Clamp(cellsY, 1, count);
                actualX = Mathf.Clamp(cellsX, 1, Mathf.CeilToInt(count / (float)perMain));
            }
            int actual = axis == 0 ? actualX : actualY;
            float start = GetStartOffset(axis, actual * m_CellSize[axis] + (actual - 1) * m_Spacing[axis]);
            for (int i = 0; i < count; i++)
            {
                int x = m_StartAxis == Axis.Horizontal ? i % perMain : i / perMain;
                int y = m_StartAxis == Axis.Horizontal ? i / perMain : i % perMain;
                if ((int)m_StartCorner % 2 == 1) x = actualX - 1 - x;
                if ((int)m_StartCorner / 2 == 1) y = actualY - 1 - y;
                SetChildAlongAxis(rectChildren[i], axis, start + (m_CellSize[axis] + m_Spacing[axis]) * (axis == 0 ? x : y), m_CellSize[axis]);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        private void Set(ref float field, float value) { if (field == value) return; field = value; SetDirty(); }
        /// <summary>
        /// This setter and layoutPriority mark the layout on every set, even to the same value;
        /// Unity marks only when the value changes.
        /// </summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }
        public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }
        public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
        public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => Set(ref m_FlexibleHeight, value); }
        public virtual int layoutPriority { get => m_LayoutPriority; set { m_LayoutPriority = value; SetDirty(); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>
        /// Marks even when inactive, where Unity returns unless IsActive(). Unity's LayoutElement
        /// also marks when its parent changes and after animated properties apply, and this class
        /// has no handlers for either.
        /// </summary>
        protected void SetDirty() { if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
    }

    // Sizes its own rect to its min or preferred size on each axis that is not Unconstrained.
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] protected FitMode m_HorizontalFit;
        [SerializeField] protected FitMode m_VerticalFit;

        /// <summary>
        /// Both fit setters mark on every set; Unity marks only when the mode changes.
        /// </summary>
        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get => m_VerticalFit; set { m_VerticalFit = value; SetDirty(); } }

        private void Fit(int axis)
        {
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (mode == FitMode.Unconstrained || !(transform is RectTransform rt)) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);
        /// <summary>
        /// Marks even when inactive, where Unity returns unless IsActive(). Unlike Unity's fitter,
        /// this class has no OnRectTransformDimensionsChange handler, so a resize of its own rect
        /// does not mark it.
        /// </summary>
        protected void SetDirty() { if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
    }
}
