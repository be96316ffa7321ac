// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON number, kept as a double.</summary>
    public class JSONNumber : JSONNode
    {
        private double m_Data;

        public JSONNumber(double aData)
        {
            m_Data = aData;
        }

        /// <summary>The double a float stands for as written (0.1f gives 0.1, not 0.100000001490116).</summary>
        internal static double FromFloat(float aValue)
        {
            if (float.IsNaN(aValue) || float.IsInfinity(aValue))
            {
                return aValue;
            }
            return double.Parse(aValue.ToString("R", Invariant), Invariant);
        }

        /// <summary>Integral values without a decimal point; JSON has no NaN or Infinity, so they are written as null.</summary>
        internal static string Format(double aValue)
        {
            if (double.IsNaN(aValue) || double.IsInfinity(aValue))
            {
                return "null";
            }
            if (aValue == Math.Floor(aValue) && Math.Abs(aValue) < 1e15)
            {
                return ((long)aValue).ToString(Invariant);
            }
            return aValue.ToString("R", Invariant);
        }

        public override string Value
        {
            get { return Format(m_Data); }
            set
            {
                double d;
                if (TryParseNumber(value, out d))
                {
                    m_Data = d;
                }
            }
        }

        public override bool IsNumber { get { return true; } }

        public override double AsDouble { get { return m_Data; } }

        public override bool AsBool { get { return m_Data != 0.0 && !double.IsNaN(m_Data); } }

        internal override void WriteTo(StringBuilder aSB)
        {
            aSB.Append(Format(m_Data));
        }
    }
}
