// Stands in for the UI auto layout: UnityEngine.RectOffset, UnityEngine.UI.LayoutElement, LayoutGroup,
// HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup, GridLayoutGroup, ContentSizeFitter and
// LayoutRebuilder. Sizes come from min / preferred / flexible values (LayoutElement, Text, Image, nested groups);
// widths are settled for a whole tree before heights, so wrapped text measures against its final width. The topmost
// layout component of a tree lays it out each LateUpdate, touching a child only when its computed place changed
// (so a child moved by a script stays put until something in the layout changes); ForceRebuildLayoutImmediate
// lays out at once.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }
        public int horizontal { get { return m_Left + m_Right; } }
        public int vertical { get { return m_Top + m_Bottom; } }

        internal RectOffset Copy() { return new RectOffset(m_Left, m_Right, m_Top, m_Bottom); }

        public override string ToString() { return "RectOffset (l:" + m_Left + " r:" + m_Right + " t:" + m_Top + " b:" + m_Bottom + ")"; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A component that states a rect's min, preferred and flexible sizes (negative: no opinion).</summary>
    internal interface ILayoutSource
    {
        float GetMin(int axis);
        float GetPreferred(int axis);
        float GetFlexible(int axis);
        int layoutPriority { get; }
    }

    internal static class LayoutCalc
    {
        // Among the enabled sources with an opinion, the highest priority wins; equal priorities give the largest value.
        static float Property(RectTransform rt, Func<ILayoutSource, float> get)
        {
            float best = 0f;
            int bestPriority = int.MinValue;
            foreach (var c in rt.GetComponents<Component>())
            {
                var source = c as ILayoutSource;
                if (source == null) continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                float v = get(source);
                if (v < 0f) continue;
                int p = source.layoutPriority;
                if (p > bestPriority) { best = v; bestPriority = p; }
                else if (p == bestPriority && v > best) best = v;
            }
            return best;
        }

        public static float Min(RectTransform rt, int axis) { return Property(rt, s => s.GetMin(axis)); }
        public static float Preferred(RectTransform rt, int axis) { return Mathf.Max(Min(rt, axis), Property(rt, s => s.GetPreferred(axis))); }
        public static float Flexible(RectTransform rt, int axis) { return Property(rt, s => s.GetFlexible(axis)); }

        public static bool Ignored(RectTransform rt)
        {
            var le = rt.GetComponent<LayoutElement>();
            return le != null && le.isActiveAndEnabled && le.ignoreLayout;
        }

        public static float Size(RectTransform rt, int axis) { return axis == 0 ? rt.rect.width : rt.rect.height; }

        /// <summary>
        /// The size goes straight into sizeDelta, so the rect takes that size only when its anchors
        /// meet on that axis, whereas Unity's layout sizes a rect relative to its current anchors,
        /// so stretched anchors end up larger here than in Unity.
        /// </summary>
        public static void SetSize(RectTransform rt, int axis, float size)
        {
            var s = rt.sizeDelta;
            if (axis == 0 && s.x != size) rt.sizeDelta = new Vector2(size, s.y);
            else if (axis == 1 && s.y != size) rt.sizeDelta = new Vector2(s.x, size);
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutSource
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f, m_FlexibleWidth = -1f, m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        /// <summary>
        /// Only these four properties are public in this stub, whereas Unity's LayoutElement also
        /// exposes minWidth, minHeight, flexibleWidth and flexibleHeight.
        /// </summary>
        public bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }

        float ILayoutSource.GetMin(int axis) { return axis == 0 ? m_MinWidth : m_MinHeight; }
        float ILayoutSource.GetPreferred(int axis) { return axis == 0 ? m_PreferredWidth : m_PreferredHeight; }
        float ILayoutSource.GetFlexible(int axis) { return axis == 0 ? m_FlexibleWidth : m_FlexibleHeight; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutSource
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        internal struct Placement
        {
            public RectTransform child;
            public float offset;   // from the left edge (axis 0) or the top edge (axis 1)
            public float size;
        }

        // The last placements applied per axis; readonly, so a copy made by Instantiate starts afresh.
        readonly List<Placement>[] m_Applied = { new List<Placement>(), new List<Placement>() };

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value ?? new RectOffset(); } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        protected override void Awake()
        {
            base.Awake();
            // Instantiate shares plain objects between copies; each group keeps its own padding.
            m_Padding = m_Padding == null ? new RectOffset() : m_Padding.Copy();
        }

        /// <summary>The active children that take part in the layout, in sibling order.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    var rt = t as RectTransform;
                    if (rt != null && rt.gameObject.activeInHierarchy && !LayoutCalc.Ignored(rt)) list.Add(rt);
                }
                return list;
            }
        }

        /// <summary>0 for the start (left / top), 0.5 for the middle, 1 for the end (right / bottom).</summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)m_ChildAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        protected float PaddingStart(int axis) { return axis == 0 ? m_Padding.left : m_Padding.top; }
        protected float PaddingTotal(int axis) { return axis == 0 ? m_Padding.horizontal : m_Padding.vertical; }

        internal abstract float CalcMin(int axis);
        internal abstract float CalcPreferred(int axis);
        internal abstract float CalcFlexible(int axis);
        internal abstract void Plan(int axis, List<RectTransform> children, List<Placement> plan);

        float ILayoutSource.GetMin(int axis) { return CalcMin(axis); }
        float ILayoutSource.GetPreferred(int axis) { return CalcPreferred(axis); }
        float ILayoutSource.GetFlexible(int axis) { return CalcFlexible(axis); }
        int ILayoutSource.layoutPriority { get { return 0; } }

        internal void ApplyAxis(int axis, bool force)
        {
            var plan = new List<Placement>();
            Plan(axis, rectChildren, plan);
            var last = m_Applied[axis];
            if (!force && Same(plan, last)) return;
            var rect = rectTransform.rect;
            foreach (var p in plan)
            {
                var c = p.child;
                // The child's anchors are left as they are and its localPosition is written,
                // whereas Unity's layout groups drive each child's anchors to the top-left corner
                // and place it through anchoredPosition.
                LayoutCalc.SetSize(c, axis, p.size);
                var pos = c.localPosition;
                if (axis == 0) pos.x = rect.xMin + p.offset + p.size * c.pivot.x;
                else pos.y = rect.yMax - p.offset - p.size * (1f - c.pivot.y);
                if (pos != c.localPosition) c.localPosition = pos;
            }
            last.Clear();
            last.AddRange(plan);
        }

        static bool Same(List<Placement> a, List<Placement> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
                if (a[i].child != b[i].child || Mathf.Abs(a[i].offset - b[i].offset) > 0.001f || Mathf.Abs(a[i].size - b[i].size) > 0.001f) return false;
            return true;
        }

        protected virtual void LateUpdate()
        {
            if (LayoutRebuilder.IsTopController(rectTransform)) LayoutRebuilder.Rebuild(rectTransform, false);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        /// <summary>
        /// Spacing is the only public setting in this stub, whereas Unity exposes
        /// childControlWidth, childControlHeight, childForceExpandWidth and childForceExpandHeight
        /// as properties too.
        /// </summary>
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        internal abstract bool IsVertical { get; }

        bool Controls(int axis) { return axis == 0 ? m_ChildControlWidth : m_ChildControlHeight; }
        bool Expands(int axis) { return axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight; }
        bool IsMain(int axis) { return (axis == 1) == IsVertical; }

        // A controlled child offers its layout sizes; an uncontrolled one just its current size.
        void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (Controls(axis))
            {
                min = LayoutCalc.Min(child, axis);
                preferred = LayoutCalc.Preferred(child, axis);
                flexible = LayoutCalc.Flexible(child, axis);
            }
            else
            {
                min = preferred = LayoutCalc.Size(child, axis);
                flexible = 0f;
            }
            if (Expands(axis)) flexible = Mathf.Max(flexible, 1f);
        }

        void Totals(int axis, out float min, out float preferred, out float flexible)
        {
            var children = rectChildren;
            bool main = IsMain(axis);
            min = preferred = flexible = 0f;
            foreach (var c in children)
            {
                float cm, cp, cf;
                ChildSizes(c, axis, out cm, out cp, out cf);
                if (main) { min += cm; preferred += Mathf.Max(cm, cp); flexible += cf; }
                else { min = Mathf.Max(min, cm); preferred = Mathf.Max(preferred, cp); flexible = Mathf.Max(flexible, cf); }
            }
            if (main && children.Count > 1) { min += m_Spacing * (children.Count - 1); preferred += m_Spacing * (children.Count - 1); }
            min += PaddingTotal(axis);
            preferred += PaddingTotal(axis);
        }

        internal override float CalcMin(int axis) { float m, p, f; Totals(axis, out m, out p, out f); return m; }
        internal override float CalcPreferred(int axis) { float m, p, f; Totals(axis, out m, out p, out f); return p; }
        internal override float CalcFlexible(int axis) { float m, p, f; Totals(axis, out m, out p, out f); return f; }

        internal override void Plan(int axis, List<RectTransform> children, List<Placement> plan)
        {
            float inner = LayoutCalc.Size(rectTransform, axis) - PaddingTotal(axis);
            float align = GetAlignmentOnAxis(axis);
            bool control = Controls(axis);
            int n = children.Count;
            var mins = new float[n];
            var prefs = new float[n];
            var flexes = new float[n];
            for (int i = 0; i < n; i++) ChildSizes(children[i], axis, out mins[i], out prefs[i], out flexes[i]);

            if (!IsMain(axis))
            {
                for (int i = 0; i < n; i++)
                {
                    float size = control ? Mathf.Clamp(inner, mins[i], Mathf.Max(mins[i], flexes[i] > 0f ? inner : prefs[i])) : LayoutCalc.Size(children[i], axis);
                    plan.Add(new Placement { child = children[i], offset = PaddingStart(axis) + (inner - size) * align, size = size });
                }
                return;
            }

            float spacingTotal = n > 1 ? m_Spacing * (n - 1) : 0f;
            float sumMin = 0f, sumPref = 0f, sumFlex = 0f;
            for (int i = 0; i < n; i++) { prefs[i] = Mathf.Max(mins[i], prefs[i]); sumMin += mins[i]; sumPref += prefs[i]; sumFlex += flexes[i]; }
            var alloc = new float[n];
            float start = PaddingStart(axis);
            float room = inner - spacingTotal;
            if (room >= sumPref)
            {
                float extra = room - sumPref;
                for (int i = 0; i < n; i++) alloc[i] = prefs[i] + (sumFlex > 0f ? extra * flexes[i] / sumFlex : 0f);
                if (sumFlex <= 0f) start += extra * align;
            }
            else
            {
                float t = sumPref > sumMin ? Mathf.Clamp01((room - sumMin) / (sumPref - sumMin)) : 0f;
                for (int i = 0; i < n; i++) alloc[i] = Mathf.Lerp(mins[i], prefs[i], t);
            }
            float pos = start;
            for (int i = 0; i < n; i++)
            {
                float size = control ? alloc[i] : LayoutCalc.Size(children[i], axis);
                plan.Add(new Placement { child = children[i], offset = pos + (alloc[i] - size) * align, size = size });
                pos += alloc[i] + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical { get { return false; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical { get { return true; } }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        /// <summary>
        /// Only cell size and spacing are settable in this stub, whereas Unity also has public
        /// startCorner, startAxis, constraint and constraintCount properties.
        /// </summary>
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        float Cell(int axis) { return axis == 0 ? m_CellSize.x : m_CellSize.y; }
        float Gap(int axis) { return axis == 0 ? m_Spacing.x : m_Spacing.y; }

        float Span(int axis, int cells) { return cells <= 0 ? 0f : cells * Cell(axis) + (cells - 1) * Gap(axis); }

        // How many cells fit along an axis of the current rect.
        int Fit(int axis)
        {
            float step = Cell(axis) + Gap(axis);
            if (step <= 0f) return int.MaxValue;
            return Mathf.Max(1, Mathf.FloorToInt((LayoutCalc.Size(rectTransform, axis) - PaddingTotal(axis) + Gap(axis) + 0.001f) / step));
        }

        static int CeilDiv(int a, int b) { return b <= 0 ? 0 : (a + b - 1) / b; }

        internal override float CalcMin(int axis)
        {
            int n = rectChildren.Count;
            if (axis == 0)
            {
                if (m_Constraint == Constraint.FixedColumnCount) return PaddingTotal(0) + Span(0, m_ConstraintCount);
                if (m_Constraint == Constraint.FixedRowCount) return PaddingTotal(0) + Span(0, CeilDiv(n, m_ConstraintCount));
                return PaddingTotal(0) + Span(0, Mathf.Min(1, n));
            }
            return PaddingTotal(1) + Span(1, Rows(n));
        }

        internal override float CalcPreferred(int axis)
        {
            int n = rectChildren.Count;
            if (axis == 0 && m_Constraint == Constraint.Flexible)
                return PaddingTotal(0) + Span(0, Mathf.CeilToInt(Mathf.Sqrt(n)));
            return CalcMin(axis);
        }

        internal override float CalcFlexible(int axis) { return -1f; }

        int Rows(int n)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return CeilDiv(n, m_ConstraintCount);
            if (m_Constraint == Constraint.FixedRowCount) return m_ConstraintCount;
            int fit = Fit(0);
            return CeilDiv(n, Mathf.Max(1, fit == int.MaxValue ? n : fit));
        }

        internal override void Plan(int axis, List<RectTransform> children, List<Placement> plan)
        {
            int n = children.Count;
            if (n == 0) return;
            int cols, rows;
            if (m_Constraint == Constraint.FixedColumnCount) { cols = m_ConstraintCount; rows = CeilDiv(n, cols); }
            else if (m_Constraint == Constraint.FixedRowCount) { rows = m_ConstraintCount; cols = CeilDiv(n, rows); }
            else if (m_StartAxis == Axis.Horizontal) { cols = Mathf.Min(Fit(0), n); rows = CeilDiv(n, cols); }
            else { rows = Mathf.Min(Fit(1), n); cols = CeilDiv(n, rows); }
            cols = Mathf.Max(1, cols);
            rows = Mathf.Max(1, rows);

            // The cells actually used, for aligning the block inside the rect.
            int usedCols, usedRows;
            if (m_StartAxis == Axis.Horizontal) { usedCols = Mathf.Min(cols, n); usedRows = Mathf.Min(rows, CeilDiv(n, usedCols)); }
            else { usedRows = Mathf.Min(rows, n); usedCols = Mathf.Min(cols, CeilDiv(n, usedRows)); }

            int used = axis == 0 ? usedCols : usedRows;
            float inner = LayoutCalc.Size(rectTransform, axis) - PaddingTotal(axis);
            float start = PaddingStart(axis) + (inner - Span(axis, used)) * GetAlignmentOnAxis(axis);
            bool flip = axis == 0 ? ((int)m_StartCorner % 2) == 1 : ((int)m_StartCorner / 2) == 1;
            for (int i = 0; i < n; i++)
            {
                int x, y;
                if (m_StartAxis == Axis.Horizontal) { x = i % cols; y = i / cols; }
                else { x = i / rows; y = i % rows; }
                int cell = axis == 0 ? x : y;
                if (flip) cell = used - 1 - cell;
                plan.Add(new Placement { child = children[i], offset = start + cell * (Cell(axis) + Gap(axis)), size = Cell(axis) });
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        /// <summary>
        /// The fit modes have no public properties in this stub, whereas Unity's ContentSizeFitter
        /// exposes horizontalFit and verticalFit.
        /// </summary>
        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;
        readonly float[] m_Applied = { float.NaN, float.NaN };


        RectTransform rectTransform { get { return transform as RectTransform; } }

        internal void ApplyAxis(int axis, bool force)
        {
            var fit = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fit == FitMode.Unconstrained) return;
            var rt = rectTransform;
            float size = fit == FitMode.MinSize ? LayoutCalc.Min(rt, axis) : LayoutCalc.Preferred(rt, axis);
            if (!force && Mathf.Abs(size - m_Applied[axis]) < 0.001f) return;
            LayoutCalc.SetSize(rt, axis, size);
            m_Applied[axis] = size;
        }

        protected virtual void LateUpdate()
        {
            var group = GetComponent<LayoutGroup>();
            if (group != null && group.isActiveAndEnabled) return;   // the group on this object lays the tree out
            if (LayoutRebuilder.IsTopController(rectTransform)) LayoutRebuilder.Rebuild(rectTransform, false);
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>Lays out the rect and everything under it now.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Rebuild(layoutRoot, true);
        }

        internal static void Rebuild(RectTransform root, bool force)
        {
            RebuildAxis(root, 0, force);
            RebuildAxis(root, 1, force);
        }

        static void RebuildAxis(RectTransform rt, int axis, bool force)
        {
            if (!rt.gameObject.activeInHierarchy) return;
            var fitter = rt.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.isActiveAndEnabled) fitter.ApplyAxis(axis, force);
            var group = rt.GetComponent<LayoutGroup>();
            if (group != null && group.isActiveAndEnabled) group.ApplyAxis(axis, force);
            foreach (Transform child in rt)
            {
                var c = child as RectTransform;
                if (c != null) RebuildAxis(c, axis, force);
            }
        }

        /// <summary>True when no layout component above this rect lays it out already.</summary>
        internal static bool IsTopController(RectTransform rt)
        {
            for (var t = rt.parent; t != null; t = t.parent)
            {
                var group = t.GetComponent<LayoutGroup>();
                if (group != null && group.isActiveAndEnabled) return false;
                var fitter = t.GetComponent<ContentSizeFitter>();
                if (fitter != null && fitter.isActiveAndEnabled) return false;
            }
            return true;
        }
    }
}
