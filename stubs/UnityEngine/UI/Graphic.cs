// Stands in for UnityEngine.UI.Graphic and MaskableGraphic (colour, material, raycast target, alpha fades) and the
// graphic raycaster's work: which graphics lie under a screen point, the top one first. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        // Alpha of the graphic's renderer, which CrossFadeAlpha moves over time.
        float m_FadeFrom = 1f, m_FadeTo = 1f, m_FadeStart, m_FadeDuration;
        bool m_FadeUnscaled;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest canvas above this graphic.</summary>
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>Sizes the rect to the graphic's own content (a blank graphic has none).</summary>
        public virtual void SetNativeSize() { }

        /// <summary>Fades the rendered alpha to alpha over duration seconds (at once when duration is 0).</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_FadeFrom = renderAlpha;
            m_FadeTo = alpha;
            m_FadeUnscaled = ignoreTimeScale;
            m_FadeStart = ignoreTimeScale ? Time.unscaledTime : Time.time;
            m_FadeDuration = Mathf.Max(0f, duration);
        }

        /// <summary>The alpha the renderer has now (1 unless a CrossFadeAlpha changed it).</summary>
        internal float renderAlpha
        {
            get
            {
                if (m_FadeDuration <= 0f) return m_FadeTo;
                float now = m_FadeUnscaled ? Time.unscaledTime : Time.time;
                return Mathf.Lerp(m_FadeFrom, m_FadeTo, (now - m_FadeStart) / m_FadeDuration);
            }
        }

        /// <summary>True when the screen point falls on this graphic and inside every mask above it.</summary>
        internal virtual bool HitTest(Vector2 screenPoint, Camera eventCamera)
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, eventCamera)) return false;
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var mask = t.gameObject.GetComponent<Mask>();
                if (mask != null && mask.MaskEnabled() && !mask.IsRaycastLocationValid(screenPoint, eventCamera)) return false;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;

    }

    /// <summary>Hides what lies outside its rect (here: raycasts outside it miss the children).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] bool m_ShowMaskGraphic = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }

        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    internal static class GraphicRaycast
    {
        struct Hit
        {
            public Graphic graphic;
            public Canvas root;
            public int order;
        }

        /// <summary>Fills results with the raycast-target graphics under the point, the top one first.</summary>
        public static void Raycast(Vector2 screenPoint, List<RaycastResult> results)
        {
            var hits = new List<Hit>();
            int order = 0;
            foreach (var o in PlayerLoop.AllLiveObjects(typeof(Graphic), false))
            {
                var g = (Graphic)o;
                order++;
                if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                var canvas = g.canvas;
                if (canvas == null || !canvas.isActiveAndEnabled) continue;
                if (!g.HitTest(screenPoint, canvas.EventCamera)) continue;
                hits.Add(new Hit { graphic = g, root = canvas.rootCanvas, order = order });
            }
            // Drawn last is on top: overlay canvases over the others, then higher sorting order, then later in the hierarchy.
            hits.Sort((a, b) =>
            {
                int overlayA = a.root.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0;
                int overlayB = b.root.renderMode == RenderMode.ScreenSpaceOverlay ? 1 : 0;
                if (overlayA != overlayB) return overlayB.CompareTo(overlayA);
                int sa = a.graphic.canvas.sortingOrder, sb = b.graphic.canvas.sortingOrder;
                if (sa != sb) return sb.CompareTo(sa);
                return b.order.CompareTo(a.order);
            });
            for (int i = 0; i < hits.Count; i++)
            {
                var g = hits[i].graphic;
                Vector3 world;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, screenPoint, hits[i].root.EventCamera, out world);
                results.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    index = i,
                    depth = hits[i].order,
                    sortingOrder = g.canvas.sortingOrder,
                    screenPosition = screenPoint,
                    worldPosition = world,
                    distance = 0f
                });
            }
        }
    }
}
