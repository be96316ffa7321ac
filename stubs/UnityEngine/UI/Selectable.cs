// Stands in for UnityEngine.UI.Selectable (interactable, target graphic, selection through the event system) and
// UnityEngine.UI.Button (onClick, invoked on a click or submit while active and interactable).
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        bool m_Selected, m_Pressed;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>The graphic the selectable tints; its own graphic unless one was given.</summary>
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null && gameObject != null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable() { return m_Interactable; }

        /// <summary>Makes this the event system's selected object.</summary>
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_Pressed = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Pressed = false;
        }

        internal string persistent;   // the call wired in the editor, "Type.Method" or "Type.Method(arg)" (see PrefabLibrary)

        /// <summary>Runs the wired call on the component of its type on this object or a parent, else the first in the
        /// scene; the method gets the call's own argument, else the event's value, else its defaults.</summary>
        protected void InvokePersistent(object value)
        {
            if (persistent == null) return;
            int dot = persistent.IndexOf('.'), open = persistent.IndexOf('(');
            var type = PrefabLibrary.ResolveType(persistent.Substring(0, dot));
            var target = (Object)GetComponentsInParent<Component>().FirstOrDefault(type.IsInstanceOfType) ?? FindObjectOfType(type);
            var method = target.GetType().GetMethod(open < 0 ? persistent.Substring(dot + 1) : persistent.Substring(dot + 1, open - dot - 1));
            var ps = method.GetParameters();
            var args = Array.ConvertAll(ps, p => p.DefaultValue is DBNull ? null : p.DefaultValue);
            if (ps.Length > 0 && open >= 0) args[0] = Convert.ChangeType(persistent.Substring(open + 1, persistent.Length - open - 2), ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            else if (ps.Length > 0 && value != null) args[0] = value;
            method.Invoke(target, args);
        }

        public virtual void OnSelect(BaseEventData eventData) { m_Selected = true; }
        public virtual void OnDeselect(BaseEventData eventData) { m_Selected = false; }

        protected override void OnDisable()
        {
            m_Pressed = false;
            var es = EventSystem.current;
            if (m_Selected && es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting) es.SetSelectedGameObject(null);
            m_Selected = false;
            base.OnDisable();
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value ?? new ButtonClickedEvent(); } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
            InvokePersistent(null);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }
}
