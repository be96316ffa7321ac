// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON true or false. As a number it is 1 or 0.</summary>
    public class JSONBool : JSONNode
    {
        private bool m_Data;

        public JSONBool(bool aData)
        {
            m_Data = aData;
        }

        public override string Value
        {
            get { return m_Data ? "true" : "false"; }
            set
            {
                bool b;
                if (value != null && bool.TryParse(value.Trim(), out b))
                {
                    m_Data = b;
                }
            }
        }

        public override bool IsBoolean { get { return true; } }

        public override double AsDouble { get { return m_Data ? 1.0 : 0.0; } }

        public override bool AsBool { get { return m_Data; } }

        internal override void WriteTo(StringBuilder aSB)
        {
            aSB.Append(m_Data ? "true" : "false");
        }
    }
}
