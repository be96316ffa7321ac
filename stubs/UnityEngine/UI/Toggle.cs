// Stands in for UnityEngine.UI.Toggle (isOn, onValueChanged, group, the checkmark graphic shown while on) and
// UnityEngine.UI.ToggleGroup (one toggle on at a time, allowSwitchOff, ActiveToggles, SetAllTogglesOff).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] Graphic m_Graphic;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value ?? new ToggleEvent(); } }

        /// <summary>The checkmark: the child named "Checkmark" unless one was given.</summary>
        public Graphic graphic
        {
            // Unlike Unity, where graphic is a plain field that stays null until assigned, this
            // stub searches the descendants for one named "Checkmark" on the first read and keeps
            // the Graphic it finds.
            get
            {
                if (m_Graphic == null && gameObject != null)
                {
                    var mark = UIUtility.FindDescendant(transform, "Checkmark");
                    if (mark != null) m_Graphic = mark.GetComponent<Graphic>();
                }
                return m_Graphic;
            }
            // Setting graphic here also redraws the checkmark at once; in Unity, assigning the
            // field changes nothing on screen until the toggle next updates its state.
            set { m_Graphic = value; ShowState(true); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (IsActive()) JoinGroup(m_Group);
            }
        }

        // Leaves the group it is registered with and joins newGroup (while active); if on, the group switches the others off.
        ToggleGroup m_RegisteredGroup;

        void JoinGroup(ToggleGroup newGroup)
        {
            if (m_RegisteredGroup != null) m_RegisteredGroup.UnregisterToggle(this);
            m_RegisteredGroup = newGroup;
            if (newGroup == null) return;
            newGroup.RegisterToggle(this);
            if (m_IsOn && newGroup.isActiveAndEnabled) newGroup.NotifyToggleOn(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            JoinGroup(m_Group);
            ShowState(true);
        }

        protected override void OnDisable()
        {
            if (m_RegisteredGroup != null) m_RegisteredGroup.UnregisterToggle(this);
            m_RegisteredGroup = null;
            base.OnDisable();
        }

        void Set(bool value, bool sendCallback)
        {
            bool before = m_IsOn;
            if (before == value) return;
            m_IsOn = value;
            var g = m_RegisteredGroup;
            if (g != null && g.isActiveAndEnabled && IsActive())
            {
                // In a group that must keep one toggle on, the last one on cannot be switched off.
                if (m_IsOn || (!g.AnyTogglesOn() && !g.allowSwitchOff))
                {
                    m_IsOn = true;
                    g.NotifyToggleOn(this, sendCallback);
                }
            }
            ShowState(!IsActive());
            // The event fires here only if the value really changed. Unity instead invokes
            // onValueChanged after any accepted change request. That includes the case where a
            // group that disallows switching off forces the last toggle back on, which fires with
            // true.
            if (sendCallback && m_IsOn != before) { m_OnValueChanged.Invoke(m_IsOn); InvokePersistent(m_IsOn); }
        }

        void ShowState(bool instant)
        {
            var g = graphic;
            if (g != null) g.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        public void RegisterToggle(Toggle toggle)
        {
            if (toggle != null && !m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        /// <summary>Switches off every other toggle of the group (their events fire unless sendCallback is false).</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            foreach (var t in m_Toggles.ToList())
            {
                if (t == toggle || t == null) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t != null && t.isOn); }

        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t != null && t.isOn).ToList(); }

        /// <summary>Switches every toggle off, even when the group would keep one on.</summary>
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            try
            {
                foreach (var t in m_Toggles.ToList())
                    if (t != null) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            }
            finally { m_AllowSwitchOff = old; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureValidState();
        }

        protected override void Start()
        {
            base.Start();
            EnsureValidState();
        }

        /// <summary>Without allowSwitchOff one toggle is on: the first if none is, only the first on if several are.</summary>
        public void EnsureValidState()
        {
            m_Toggles.RemoveAll(t => t == null);
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count > 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var on = m_Toggles.Where(t => t.isOn).ToList();
            for (int i = 1; i < on.Count; i++) on[i].isOn = false;
        }
    }
}
