// Stands in for UnityEngine.Canvas and UnityEngine.RectTransformUtility. A root canvas in a screen-space mode is
// placed in screen coordinates (its rect covers the screen, scaled by scaleFactor), so for such canvases a world
// point's x and y are screen pixels; a world-space canvas is reached through its camera's rays.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        Camera m_Camera;
        float m_ScaleFactor = 1f;
        float m_PlaneDistance = 100f;
        float m_ReferencePixelsPerUnit = 100f;
        int m_SortingOrder;
        bool m_OverrideSorting;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Place(); } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }

        /// <summary>The sorting order; a nested canvas without overrideSorting draws with its root's.</summary>
        public int sortingOrder
        {
            get { return isRootCanvas || m_OverrideSorting ? m_SortingOrder : rootCanvas.sortingOrder; }
            set { m_SortingOrder = value; }
        }

        /// <summary>The root canvas's scale (set by its CanvasScaler); a nested canvas reports its root's.</summary>
        public float scaleFactor
        {
            get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
            set
            {
                if (!isRootCanvas || value <= 0f) return;
                m_ScaleFactor = value;
                Place();
            }
        }

        Canvas ParentCanvas()
        {
            var t = transform == null ? null : transform.parent;
            for (; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        public bool isRootCanvas { get { return ParentCanvas() == null; } }

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var p = ParentCanvas(); p != null; p = p.ParentCanvas()) root = p;
                return root;
            }
        }

        /// <summary>The mode of the root canvas, which decides how this canvas meets the screen.</summary>
        internal bool IsScreenSpace { get { return rootCanvas.m_RenderMode != RenderMode.WorldSpace; } }

        void Awake() { Place(); }
        void OnEnable() { Place(); }
        void LateUpdate() { Place(); }

        // A screen-space root canvas covers the screen: centred on it, sized screen / scaleFactor, scaled by scaleFactor.
        internal void Place()
        {
            if (gameObject == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            float s = m_ScaleFactor;
            var size = new Vector2(Screen.width / s, Screen.height / s);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
            var scale = new Vector3(s, s, s);
            if (rt.lossyScale != scale) rt.localScale = rt.parent == null ? scale : Vector3.Scale(scale, Inverse(rt.parent.lossyScale));
            if (rt.rotation != Quaternion.identity) rt.rotation = Quaternion.identity;
            var centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            if (rt.position != centre) rt.position = centre;
        }

        static Vector3 Inverse(Vector3 v)
        {
            return new Vector3(v.x == 0f ? 0f : 1f / v.x, v.y == 0f ? 0f : 1f / v.y, v.z == 0f ? 0f : 1f / v.z);
        }

        /// <summary>The camera through which screen points reach this canvas (null when screen coordinates do).</summary>
        internal Camera EventCamera { get { return IsScreenSpace ? null : rootCanvas.m_Camera; } }
    }

    public static class RectTransformUtility
    {
        static Canvas CanvasOf(RectTransform rect) { return rect == null ? null : rect.GetComponentInParent<Canvas>(); }

        // Screen point -> world point on the rect's plane. Screen-space canvases lie in screen coordinates,
        // so the point is found straight along z; a world-space canvas is met by the camera's ray.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            var canvas = CanvasOf(rect);
            Vector3 origin, direction;
            if (cam == null || (canvas != null && canvas.IsScreenSpace))
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                var ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                origin = ray.origin;
                direction = ray.direction;
            }
            var normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            worldPoint = origin + direction * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var canvas = CanvasOf(rect);
            return RectangleContainsScreenPoint(rect, screenPoint, canvas == null ? null : canvas.EventCamera);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }
}
