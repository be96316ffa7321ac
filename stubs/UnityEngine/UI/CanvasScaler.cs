// Stands in for UnityEngine.UI.CanvasScaler: works out the root canvas's scale factor from the screen size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] float m_MatchWidthOrHeight;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = Mathf.Clamp01(value); } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // This stub leaves a world-space canvas untouched, whereas Unity sets its scale factor
            // from the scaler's dynamic pixels per unit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float s = ComputeScale();
            if (s > 0f && Mathf.Abs(canvas.scaleFactor - s) > 1e-6f) canvas.scaleFactor = s;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        float ComputeScale()
        {
            // ConstantPhysicalSize also uses the fixed scaleFactor here, unlike Unity, which works
            // the scale out from the screen's DPI.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            float w = Screen.width, h = Screen.height;
            float rx = m_ReferenceResolution.x <= 0f ? 1f : w / m_ReferenceResolution.x;
            float ry = m_ReferenceResolution.y <= 0f ? 1f : h / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(rx, ry);
                case ScreenMatchMode.Shrink: return Mathf.Max(rx, ry);
                default:
                    // Blend the two ratios in log space, so that matching half way between 2x and 0.5x gives 1x.
                    float ln2 = Mathf.Log(2f), lx = Mathf.Log(rx) / ln2, ly = Mathf.Log(ry) / ln2;
                    return Mathf.Pow(2f, Mathf.Lerp(lx, ly, m_MatchWidthOrHeight));
            }
        }
    }
}
