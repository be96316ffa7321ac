// Stands in for UnityEngine.UI.Slider: value kept within minValue..maxValue (whole numbers if asked), onValueChanged
// when it changes, and the fill rect's anchors following the normalized value.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Slider, this stub has no pointer drag, click or keyboard handling, so the
    /// value changes only through its properties and SetValueWithoutNotify.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value ?? new SliderEvent(); } }

        /// <summary>The fill: the child named "Fill" unless one was given.</summary>
        public RectTransform fillRect
        {
            get
            {
                // Unity returns only the assigned field. This getter, like handleRect, falls back
                // to a descendant named Fill or Handle.
                if (m_FillRect == null && gameObject != null) m_FillRect = UIUtility.FindDescendant(transform, "Fill") as RectTransform;
                return m_FillRect;
            }
            set { m_FillRect = value; UpdateVisuals(); }
        }

        /// <summary>The handle: the child named "Handle" unless one was given.</summary>
        public RectTransform handleRect
        {
            get
            {
                if (m_HandleRect == null && gameObject != null) m_HandleRect = UIUtility.FindDescendant(transform, "Handle") as RectTransform;
                return m_HandleRect;
            }
            set { m_HandleRect = value; UpdateVisuals(); }
        }

        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }

        public float minValue
        {
            get { return m_MinValue; }
            set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); UpdateVisuals(); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(m_MinValue, m_MaxValue)) return 0f;
                return Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue));
            }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        float ClampValue(float input)
        {
            // Unity clamps with minValue and maxValue as given, but here the bounds are ordered
            // first. So with a reversed range from 1 to 0, an input of 0.5 stays 0.5 rather than
            // being forced to 1.
            float lo = Mathf.Min(m_MinValue, m_MaxValue), hi = Mathf.Max(m_MinValue, m_MaxValue);
            float v = Mathf.Clamp(input, lo, hi);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        // The fill stretches from the start edge to the value; the handle sits at the value.
        void UpdateVisuals()
        {
            if (gameObject == null) return;
            int axis = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float n = normalizedValue;
            var fill = fillRect;
            if (fill != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                if (reverse) min[axis] = 1f - n; else max[axis] = n;
                fill.anchorMin = min;
                fill.anchorMax = max;
            }
            var handle = handleRect;
            if (handle != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                min[axis] = max[axis] = reverse ? 1f - n : n;
                handle.anchorMin = min;
                handle.anchorMax = max;
            }
        }
    }
}
