// Stands in for UnityEngine.UI.Image: the sprite shown (override sprite first), fill amount, native size.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutSource
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;
        Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        /// <summary>Shown instead of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>Sizes the rect to the sprite's pixel size (anchors drawn together, as a sized rect needs).</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        float ILayoutSource.GetMin(int axis) { return 0f; }

        float ILayoutSource.GetPreferred(int axis)
        {
            var s = overrideSprite;
            if (s == null) return 0f;
            return axis == 0 ? s.rect.width : s.rect.height;
        }

        float ILayoutSource.GetFlexible(int axis) { return -1f; }
        int ILayoutSource.layoutPriority { get { return 0; } }
    }
}
