// Stand-in for UnityEngine.Hash128: a 128-bit value written as 32 hex digits (asset bundle versions).
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IComparable, IComparable<Hash128>, IEquatable<Hash128>
    {
        ulong high;
        ulong low;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            high = ((ulong)u32_0 << 32) | u32_1;
            low = ((ulong)u32_2 << 32) | u32_3;
        }

        public Hash128(ulong u64_0, ulong u64_1)
        {
            high = u64_0;
            low = u64_1;
        }

        public bool isValid { get { return high != 0 || low != 0; } }

        /// <summary>Reads hex digits from the start of the text (up to 32; fewer are taken as the leading ones).</summary>
        public static Hash128 Parse(string hashString)
        {
            if (hashString == null) throw new ArgumentNullException("hashString");
            var digits = new StringBuilder(32);
            foreach (char c in hashString.Trim())
            {
                if (!Uri.IsHexDigit(c) || digits.Length == 32) break;
                digits.Append(c);
            }
            var text = digits.ToString().PadRight(32, '0');
            return new Hash128(ulong.Parse(text.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                ulong.Parse(text.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public override string ToString() { return high.ToString("x16") + low.ToString("x16"); }

        public int CompareTo(Hash128 other)
        {
            int c = high.CompareTo(other.high);
            return c != 0 ? c : low.CompareTo(other.low);
        }

        public int CompareTo(object obj)
        {
            if (!(obj is Hash128)) return 1;
            return CompareTo((Hash128)obj);
        }

        public bool Equals(Hash128 other) { return high == other.high && low == other.low; }

        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }

        public override int GetHashCode() { return high.GetHashCode() ^ (low.GetHashCode() * 31); }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }

        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }

        public static bool operator <(Hash128 a, Hash128 b) { return a.CompareTo(b) < 0; }

        public static bool operator >(Hash128 a, Hash128 b) { return a.CompareTo(b) > 0; }
    }
}
