// Stands in for UnityEngine.UI.ScrollRect: content moved inside the viewport, normalized positions computed from
// where the content's rect lies against the viewport's (0 = bottom / left edge showing, 1 = top / right), dragging,
// inertia with deceleration, the Clamped / Elastic movement types, and onValueChanged when the position changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub has no scroll-wheel handler, scrollbars, or layout and
    /// canvas-update hooks. As a result m_ScrollSensitivity is stored but never read, and
    /// movementType, decelerationRate and scrollSensitivity have no public properties.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        // Runtime state (readonly holder, so Instantiate's copy starts still).
        class Motion
        {
            public Vector2 velocity;
            public bool dragging;
            public Vector2 pointerStart;
            public Vector2 contentStart;
            public Vector2 prevPosition;
            public Vector2 prevNormalized = new Vector2(float.NaN, float.NaN);
        }

        readonly Motion m_Motion = new Motion();

        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value ?? new ScrollRectEvent(); } }

        /// <summary>The scrolled content: the descendant named "Content" unless one was given (made blank if missing).</summary>
        public RectTransform content
        {
            get
            {
                // Unity's content getter only returns the assigned field. This one fills an unset
                // field through UIUtility.FindOrCreate, under the viewport, or under the scroll
                // rect when there is no viewport.
                if (m_Content == null && gameObject != null)
                    m_Content = UIUtility.FindOrCreate<RectTransform>(viewport != null ? viewport : transform, "Content");
                return m_Content;
            }
            set { m_Content = value; }
        }

        /// <summary>The visible window: the child named "Viewport" unless one was given; the scroll rect itself if none.</summary>
        public RectTransform viewport
        {
            get
            {
                // Unity returns only the assigned viewport. This one searches the descendants for
                // one named Viewport, while viewRect falls back to the scroll rect as Unity does.
                if (m_Viewport == null && gameObject != null) m_Viewport = UIUtility.FindDescendant(transform, "Viewport") as RectTransform;
                return m_Viewport;
            }
            set { m_Viewport = value; }
        }

        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public Vector2 velocity { get { return m_Motion.velocity; } set { m_Motion.velocity = value; } }

        RectTransform viewRect { get { var v = viewport; return v != null ? v : transform as RectTransform; } }

        public void StopMovement() { m_Motion.velocity = Vector2.zero; }

        // Bounds ----------------------------------------------------------------------------------

        // The content's rect in the view's space, grown to at least the view's size around the content's pivot.
        void ContentBounds(out Vector2 min, out Vector2 max)
        {
            var c = content;
            var view = viewRect;
            var r = c.rect;
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) })
            {
                var p = view.InverseTransformPoint(c.TransformPoint(corner));
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            var viewSize = view.rect.size;
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = viewSize[axis] - (max[axis] - min[axis]);
                if (excess <= 0f) continue;
                min[axis] -= excess * c.pivot[axis];
                max[axis] += excess * (1f - c.pivot[axis]);
            }
        }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Vector2 cMin, cMax;
            ContentBounds(out cMin, out cMax);
            var view = viewRect.rect;
            float contentSize = cMax[axis] - cMin[axis], viewSize = view.size[axis];
            if (contentSize <= viewSize + 0.0001f) return view.min[axis] > cMin[axis] ? 1f : 0f;
            return (view.min[axis] - cMin[axis]) / (contentSize - viewSize);
        }

        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Vector2 cMin, cMax;
            ContentBounds(out cMin, out cMax);
            var view = viewRect.rect;
            float hidden = (cMax[axis] - cMin[axis]) - view.size[axis];
            float wantedMin = view.min[axis] - value * hidden;
            var delta = Vector2.zero;
            delta[axis] = wantedMin - cMin[axis];
            if (Mathf.Abs(delta[axis]) < 0.0001f) return;
            MoveContent(delta);
            m_Motion.velocity[axis] = 0f;
        }

        // Moves the content by a delta given in the view's space.
        void MoveContent(Vector2 viewDelta)
        {
            var c = content;
            var view = viewRect;
            var parent = c.parent;
            var from = view.TransformPoint(Vector3.zero);
            var to = view.TransformPoint(new Vector3(viewDelta.x, viewDelta.y, 0f));
            Vector3 localDelta = parent == null ? to - from : parent.InverseTransformPoint(to) - parent.InverseTransformPoint(from);
            c.localPosition += new Vector3(localDelta.x, localDelta.y, 0f);
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }

        // How far (in view space) the content must move to show no empty space at an edge.
        Vector2 OffsetToBounds()
        {
            Vector2 cMin, cMax;
            ContentBounds(out cMin, out cMax);
            var view = viewRect.rect;
            var offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) continue;
                if (cMin[axis] > view.min[axis]) offset[axis] = view.min[axis] - cMin[axis];
                else if (cMax[axis] < view.max[axis]) offset[axis] = view.max[axis] - cMax[axis];
            }
            return offset;
        }

        // Dragging --------------------------------------------------------------------------------

        bool PointerInView(PointerEventData eventData, out Vector2 local)
        {
            var canvas = GetComponentInParent<Canvas>();
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, canvas == null ? null : canvas.EventCamera, out local);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Motion.velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            Vector2 local;
            if (!PointerInView(eventData, out local)) return;
            m_Motion.pointerStart = local;
            m_Motion.contentStart = ViewPosition();
            m_Motion.dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Motion.dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            Vector2 local;
            if (!PointerInView(eventData, out local)) return;
            var wanted = m_Motion.contentStart + (local - m_Motion.pointerStart);
            var delta = wanted - ViewPosition();
            if (!m_Horizontal) delta.x = 0f;
            if (!m_Vertical) delta.y = 0f;
            MoveContent(delta);
            // In this stub, Elastic content follows the pointer one to one and can be dragged out
            // of bounds freely, whereas Unity damps the overshoot with a rubber-band factor while
            // dragging. Only Clamped is limited during a drag here.
            if (m_MovementType == MovementType.Clamped) MoveContent(OffsetToBounds());
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Motion.dragging = false;
        }

        // The content's pivot position in the view's space.
        Vector2 ViewPosition()
        {
            var p = viewRect.InverseTransformPoint(content.position);
            return new Vector2(p.x, p.y);
        }

        // Each frame ------------------------------------------------------------------------------

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Motion.velocity = Vector2.zero;
            m_Motion.dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            var position = ViewPosition();
            if (!m_Motion.dragging && dt > 0f)
            {
                var offset = OffsetToBounds();
                var move = Vector2.zero;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        // Spring back: close the gap over about the elasticity time.
                        float k = m_Elasticity <= 0f ? 1f : Mathf.Clamp01(dt / m_Elasticity);
                        // Unity springs back with Mathf.SmoothDamp over the elasticity time. This
                        // stub instead moves a fixed fraction dt / elasticity of the gap each
                        // frame, so dt 0.02 with elasticity 0.1 closes a fifth of it. It snaps the
                        // rest once the gap is under half a unit.
                        move[axis] = Mathf.Abs(offset[axis]) < 0.5f ? offset[axis] : offset[axis] * k;
                        m_Motion.velocity[axis] = 0f;
                    }
                    else if (m_Inertia)
                    {
                        var v = m_Motion.velocity[axis] * Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(v) < 1f) v = 0f;
                        m_Motion.velocity[axis] = v;
                        move[axis] = v * dt;
                    }
                    else m_Motion.velocity[axis] = 0f;
                }
                if (move != Vector2.zero) MoveContent(move);
                if (m_MovementType == MovementType.Clamped)
                {
                    var clamp = OffsetToBounds();
                    if (clamp != Vector2.zero) { MoveContent(clamp); m_Motion.velocity = Vector2.zero; }
                }
            }
            else if (m_Motion.dragging && m_Inertia && dt > 0f)
            {
                var current = (position - m_Motion.prevPosition) / dt;
                m_Motion.velocity = Vector2.Lerp(m_Motion.velocity, current, Mathf.Clamp01(dt * 10f));
            }

            m_Motion.prevPosition = ViewPosition();
            var normalized = normalizedPosition;
            if (normalized != m_Motion.prevNormalized)
            {
                bool first = float.IsNaN(m_Motion.prevNormalized.x);
                m_Motion.prevNormalized = normalized;
                if (!first) m_OnValueChanged.Invoke(normalized);
            }
        }
    }
}
