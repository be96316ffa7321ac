// Stands in for UnityEngine.EventSystems.EventSystem (current, selection, UI raycasts, IsPointerOverGameObject)
// together with the work of its standalone input module: each frame it turns the host's Input (mouse button 0
// or touches) into pointer down/up/click and drag events on the UI under the pointer.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        static EventSystem() { PlayerLoop.OnReset += () => systems.Clear(); }

        /// <summary>The first enabled event system (Unity keeps one per scene).</summary>
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                // A system that is not in the list is put first here; Unity logs an error for an
                // unknown system and leaves current unchanged.
                if (value == null) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] int m_DragThreshold = 10;
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        // Pointer state per pointer id (kept out of Instantiate's copy by being readonly).
        readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        /// <summary>Deselects the old object and selects the new one, sending them the deselect and select events.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                var previous = m_CurrentSelected;
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(previous, pointer, ExecuteEvents.deselectHandler);
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>Every UI graphic under the pointer's position, the top one first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GraphicRaycast.Raycast(eventData.position, raycastResults);
        }

        /// <summary>True when the mouse pointer is over a UI object that takes raycasts.</summary>
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>True when that pointer (-1 the mouse, else a touch's fingerId) is over a UI object that takes raycasts.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            // This raycasts at the pointer's position now, while Unity answers from the pointer
            // data its input module last processed.
            Vector2 position;
            if (!PointerPosition(pointerId, out position)) return false;
            var hits = new List<RaycastResult>();
            GraphicRaycast.Raycast(position, hits);
            return hits.Count > 0;
        }

        static bool PointerPosition(int pointerId, out Vector2 position)
        {
            if (pointerId < 0)
            {
                position = Input.mousePosition;
                return true;
            }
            foreach (var t in Input.touches)
                if (t.fingerId == pointerId) { position = t.position; return true; }
            position = Vector2.zero;
            return false;
        }

        // Input module -----------------------------------------------------------------------------

        protected virtual void Update()
        {
            // Only press, release, click and drag are sent. Unlike Unity's standalone input
            // module, there are no pointer enter or exit, scroll, move, submit or cancel events.
            if (current != this) return;
            if (Input.touchCount > 0)
            {
                foreach (var touch in Input.touches)
                {
                    bool pressed = touch.phase == TouchPhase.Began;
                    bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                    ProcessPointer(touch.fingerId, touch.position, pressed, released);
                }
            }
            else
            {
                // Only the left mouse button is read; Unity's module also sends events for the
                // right and middle buttons.
                var down = Input.GetMouseButtonDown(0);
                var up = Input.GetMouseButtonUp(0);
                PointerEventData data;
                bool held = m_Pointers.TryGetValue(-1, out data) && (data.eligibleForClick || data.pointerPress != null || data.dragging);
                if (down || up || held || Input.GetMouseButton(0)) ProcessPointer(-1, Input.mousePosition, down, up);
            }
        }

        PointerEventData PointerData(int id, Vector2 position)
        {
            PointerEventData data;
            if (!m_Pointers.TryGetValue(id, out data))
            {
                data = new PointerEventData(this) { pointerId = id, position = position };
                m_Pointers[id] = data;
            }
            return data;
        }

        void ProcessPointer(int id, Vector2 position, bool pressed, bool released)
        {
            var data = PointerData(id, position);
            data.Reset();
            data.delta = position - data.position;
            data.position = position;
            var hits = new List<RaycastResult>();
            GraphicRaycast.Raycast(position, hits);
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default(RaycastResult);
            var target = data.pointerCurrentRaycast.gameObject;

            if (pressed && data.pointerPress == null && !data.eligibleForClick) Press(data, target);
            else if (!released) Move(data);
            if (released) Release(data, target);
        }

        void Press(PointerEventData data, GameObject target)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (selectable != m_CurrentSelected) SetSelectedGameObject(null, data);

            var handler = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler)
                          ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            float now = Time.unscaledTime;
            if (handler != null && handler == data.lastPress && now - data.clickTime < 0.3f) data.clickCount++;
            else data.clickCount = 1;
            data.clickTime = now;
            data.pointerPress = handler;
            data.rawPointerPress = target;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        void Move(PointerEventData data)
        {
            if (data.pointerDrag == null) return;
            if (!data.dragging && (data.position - data.pressPosition).sqrMagnitude >= (float)m_DragThreshold * m_DragThreshold)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        void Release(PointerEventData data, GameObject target)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            // No drop event is sent to the object under the pointer before end drag, as Unity's
            // module does.
            if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;
            if (data.pointerId >= 0) m_Pointers.Remove(data.pointerId);
        }

        public override string ToString()
        {
            return "Selected: " + (m_CurrentSelected == null ? "null" : m_CurrentSelected.name);
        }
    }
}
