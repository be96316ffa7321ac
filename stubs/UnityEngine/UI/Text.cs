// Stands in for UnityEngine.UI.Text and UnityEngine.TextAnchor. The text is kept, not drawn; its preferred size is
// measured from the characters (wide CJK glyphs a full em, others about half), wrapped to the rect's width.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutSource
    {
        [SerializeField] [TextArea(3, 10)] protected string m_Text = "";
        /// <summary>
        /// Unity's Text exposes fontSize, lineSpacing, supportRichText and a font, but this stub
        /// has none of these properties. Its preferred sizes come from fixed per-character
        /// estimates rather than glyph metrics.
        /// </summary>
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;

        const float LineHeightPerPoint = 1.15f;
        static readonly Regex RichTag = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?( [^>]*)?>", RegexOptions.IgnoreCase);

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }

        /// <summary>Width of the longest line, unwrapped.</summary>
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (var line in Shown().Split('\n')) widest = Mathf.Max(widest, Measure(line));
                return widest;
            }
        }

        /// <summary>Height of the text wrapped to the rect's current width.</summary>
        public virtual float preferredHeight
        {
            get
            {
                var shown = Shown();
                if (shown.Length == 0) return 0f;
                var rt = rectTransform;
                float width = rt == null ? float.MaxValue : rt.rect.width;
                int lines = 0;
                foreach (var line in shown.Split('\n')) lines += WrappedLineCount(line, width);
                return lines * m_FontSize * LineHeightPerPoint * m_LineSpacing;
            }
        }

        string Shown()
        {
            var s = m_Text ?? "";
            if (m_RichText) s = RichTag.Replace(s, "");
            return s.Replace("\r", "");
        }

        static bool IsWide(char c)
        {
            return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3)
                   || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);
        }

        float CharWidth(char c)
        {
            if (IsWide(c)) return m_FontSize;
            if (c == ' ') return m_FontSize * 0.3f;
            return m_FontSize * 0.55f;
        }

        float Measure(string s)
        {
            float w = 0f;
            foreach (var c in s) w += CharWidth(c);
            return w;
        }

        // Greedy wrapping: a wide glyph may break anywhere, a run of other letters only at spaces
        // (or anywhere when the run alone is wider than the line).
        int WrappedLineCount(string line, float width)
        {
            if (width <= 0f || width == float.MaxValue) return 1;
            var tokens = new List<string>();
            var run = new StringBuilder();
            foreach (var c in line)
            {
                if (IsWide(c) || c == ' ')
                {
                    if (run.Length > 0) { tokens.Add(run.ToString()); run.Clear(); }
                    tokens.Add(c.ToString());
                }
                else run.Append(c);
            }
            if (run.Length > 0) tokens.Add(run.ToString());

            int lines = 1;
            float used = 0f;
            foreach (var token in tokens)
            {
                float w = Measure(token);
                if (used + w <= width + 0.01f) { used += w; continue; }
                if (token == " ") { lines++; used = 0f; continue; }
                if (used > 0f) { lines++; used = 0f; }
                if (w <= width + 0.01f) { used = w; continue; }
                foreach (var c in token)
                {
                    float cw = CharWidth(c);
                    if (used + cw > width + 0.01f && used > 0f) { lines++; used = 0f; }
                    used += cw;
                }
            }
            return lines;
        }

        float ILayoutSource.GetMin(int axis) { return 0f; }
        float ILayoutSource.GetPreferred(int axis) { return axis == 0 ? preferredWidth : preferredHeight; }
        float ILayoutSource.GetFlexible(int axis) { return -1f; }
        int ILayoutSource.layoutPriority { get { return 0; } }

        /// <summary>
        /// Unity's Object.ToString gives the object's name and type, whereas this stub returns the
        /// text itself.
        /// </summary>
        public override string ToString() { return m_Text; }
    }
}
