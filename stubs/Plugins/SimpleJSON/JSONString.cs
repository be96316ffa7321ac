// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON string. The As* accessors read numbers and booleans written as text.</summary>
    public class JSONString : JSONNode
    {
        private string m_Data;

        public JSONString(string aData)
        {
            m_Data = aData ?? string.Empty;
        }

        public override string Value
        {
            get { return m_Data; }
            set { m_Data = value ?? string.Empty; }
        }

        public override bool IsString { get { return true; } }

        public override double AsDouble
        {
            get
            {
                double d;
                return TryParseNumber(m_Data, out d) ? d : 0.0;
            }
        }

        public override int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(m_Data.Trim(), NumberStyles.Integer, Invariant, out i))
                {
                    return i;
                }
                return (int)AsDouble;
            }
        }

        public override long AsLong
        {
            get
            {
                long l;
                if (long.TryParse(m_Data.Trim(), NumberStyles.Integer, Invariant, out l))
                {
                    return l;
                }
                return (long)AsDouble;
            }
        }

        /// <summary>"true"/"false" (any case), or a number that is not 0.</summary>
        public override bool AsBool
        {
            get
            {
                bool b;
                if (bool.TryParse(m_Data.Trim(), out b))
                {
                    return b;
                }
                double d;
                return TryParseNumber(m_Data, out d) && d != 0.0;
            }
        }

        internal override void WriteTo(StringBuilder aSB)
        {
            WriteString(aSB, m_Data);
        }
    }
}
