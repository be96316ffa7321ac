// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Base of every JSON value. Reading a key or index that is not there gives a
    /// placeholder node that reads as null / "" / 0 / false and, when something is
    /// written into it, creates itself (as an object or an array) in its parent.
    /// </summary>
    public abstract class JSONNode
    {
        internal static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        #region Indexers

        public virtual JSONNode this[string aKey]
        {
            // A base node gives an unattached placeholder for any key, one that reads as null;
            // SimpleJSON's base string indexer returns a real null here instead.
            get { return new JSONLazyNode(null, aKey); }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            // The index indexer is the same: an unattached placeholder in this stub, where
            // SimpleJSON's base returns null.
            get { return new JSONLazyNode(null, null); }
            set { }
        }

        #endregion

        #region Value and shape

        public virtual string Value
        {
            get { return string.Empty; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual bool IsObject { get { return false; } }
        public virtual bool IsArray { get { return false; } }
        public virtual bool IsString { get { return false; } }
        public virtual bool IsNumber { get { return false; } }
        public virtual bool IsBoolean { get { return false; } }
        public virtual bool IsNull { get { return false; } }

        #endregion

        #region As*

        public virtual double AsDouble
        {
            // This is a fixed 0.0 in this stub, so a subclass that does not override it reads as
            // 0; SimpleJSON's base parses Value with the invariant culture and only falls back to
            // 0 when that fails.
            get { return 0.0; }
        }

        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public virtual int AsInt
        {
            get { return (int)AsDouble; }
        }

        public virtual long AsLong
        {
            get { return (long)AsDouble; }
        }

        public virtual bool AsBool
        {
            // This is a fixed false in this stub; SimpleJSON's base parses Value as a bool and
            // otherwise gives true for any non-empty Value.
            get { return false; }
        }

        /// <summary>This node as an array, or null when it is something else.</summary>
        public virtual JSONArray AsArray
        {
            get { return null; }
        }

        /// <summary>This node as an object, or null when it is something else.</summary>
        public virtual JSONObject AsObject
        {
            get { return null; }
        }

        #endregion

        #region Add / Remove

        public virtual void Add(JSONNode aItem)
        {
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        #endregion

        #region Text

        /// <summary>Compact JSON text of this node.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder aSB);

        internal static void WriteString(StringBuilder aSB, string aText)
        {
            aSB.Append('"');
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                switch (c)
                {
                    case '"': aSB.Append("\\\""); break;
                    case '\\': aSB.Append("\\\\"); break;
                    case '\b': aSB.Append("\\b"); break;
                    case '\f': aSB.Append("\\f"); break;
                    case '\n': aSB.Append("\\n"); break;
                    case '\r': aSB.Append("\\r"); break;
                    case '\t': aSB.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            aSB.Append("\\u").Append(((int)c).ToString("x4", Invariant));
                        }
                        else
                        {
                            aSB.Append(c);
                        }
                        break;
                }
            }
            aSB.Append('"');
        }

        #endregion

        #region Helpers

        /// <summary>The node that really holds the data (a created placeholder gives what it created).</summary>
        internal virtual JSONNode Resolve()
        {
            return this;
        }

        /// <summary>True for a C# null, a JSON null and a placeholder that was never written.</summary>
        internal static bool IsNullish(JSONNode aNode)
        {
            if (aNode is null)
            {
                return true;
            }
            JSONNode node = aNode.Resolve();
            return node is JSONNull || node is JSONLazyNode;
        }

        /// <summary>What a container stores when given aNode.</summary>
        internal static JSONNode ForStorage(JSONNode aNode)
        {
            if (IsNullish(aNode))
            {
                return JSONNull.Instance;
            }
            return aNode.Resolve();
        }

        internal static bool TryParseNumber(string aText, out double aResult)
        {
            aResult = 0.0;
            if (string.IsNullOrEmpty(aText))
            {
                return false;
            }
            return double.TryParse(aText.Trim(), NumberStyles.Float, Invariant, out aResult);
        }

        #endregion

        #region Conversions

        public static implicit operator JSONNode(string aValue)
        {
            if (aValue == null)
            {
                return JSONNull.Instance;
            }
            return new JSONString(aValue);
        }

        public static implicit operator string(JSONNode aNode)
        {
            if (IsNullish(aNode))
            {
                return null;
            }
            return aNode.Value;
        }

        public static implicit operator JSONNode(int aValue)
        {
            return new JSONNumber(aValue);
        }

        public static implicit operator int(JSONNode aNode)
        {
            return aNode is null ? 0 : aNode.AsInt;
        }

        public static implicit operator JSONNode(long aValue)
        {
            return new JSONNumber(aValue);
        }

        public static implicit operator long(JSONNode aNode)
        {
            return aNode is null ? 0L : aNode.AsLong;
        }

        public static implicit operator JSONNode(float aValue)
        {
            // The float goes through its round-trip text, so 0.1f is stored as 0.1. SimpleJSON
            // widens the float directly, so the same call stores 0.10000000149011612.
            return new JSONNumber(JSONNumber.FromFloat(aValue));
        }

        public static implicit operator float(JSONNode aNode)
        {
            return aNode is null ? 0f : aNode.AsFloat;
        }

        public static implicit operator JSONNode(double aValue)
        {
            return new JSONNumber(aValue);
        }

        public static implicit operator double(JSONNode aNode)
        {
            return aNode is null ? 0.0 : aNode.AsDouble;
        }

        public static implicit operator JSONNode(bool aValue)
        {
            return new JSONBool(aValue);
        }

        public static implicit operator bool(JSONNode aNode)
        {
            return !(aNode is null) && aNode.AsBool;
        }

        #endregion

        #region Equality

        // One operator with an object on the right, so that node == null, someArray != null,
        // int == node, node == 5 and node == node all resolve to it, while string == node
        // resolves to string's own == through the implicit conversion to string.

        public static bool operator ==(JSONNode a, object b)
        {
            return AreEqual(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !AreEqual(a, b);
        }

        public override bool Equals(object obj)
        {
            return AreEqual(this, obj);
        }

        public override int GetHashCode()
        {
            if (IsNullish(this))
            {
                return 0;
            }
            JSONNode node = Resolve();
            if (!IsScalar(node))
            {
                return RuntimeHelpers.GetHashCode(node);
            }
            double d;
            if (TryGetNumber(node, out d))
            {
                return d.GetHashCode();
            }
            return StringComparer.Ordinal.GetHashCode(node.Value);
        }

        /// <summary>
        /// Nulls (C# null, JSON null, unwritten placeholders) equal each other. Numbers equal
        /// numbers (and strings holding the same number) by value; other strings and booleans
        /// by their text; objects and arrays only themselves.
        /// </summary>
        private static bool AreEqual(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            JSONNode other = b as JSONNode;
            if (other is null && b != null)
            {
                other = FromPlainValue(b);
                if (other is null)
                {
                    return false;
                }
            }
            bool aNull = IsNullish(a);
            bool bNull = IsNullish(other);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            JSONNode x = a.Resolve();
            JSONNode y = other.Resolve();
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (!IsScalar(x) || !IsScalar(y))
            {
                return false;
            }
            // In this stub a number equals a string that parses to the same value, so a number
            // node holding 5 equals a string node holding "5". In SimpleJSON a number node equals
            // only other numbers and numeric values, never a JSONString.
            if (x is JSONNumber || y is JSONNumber)
            {
                double dx, dy;
                return TryGetNumber(x, out dx) && TryGetNumber(y, out dy) && dx == dy;
            }
            return string.Equals(x.Value, y.Value, StringComparison.Ordinal);
        }

        private static JSONNode FromPlainValue(object aValue)
        {
            if (aValue is string s) return s;
            if (aValue is int i) return i;
            if (aValue is long l) return l;
            if (aValue is float f) return f;
            if (aValue is double d) return d;
            if (aValue is bool bo) return bo;
            return null;
        }

        private static bool IsScalar(JSONNode aNode)
        {
            return aNode is JSONString || aNode is JSONNumber || aNode is JSONBool;
        }

        private static bool TryGetNumber(JSONNode aNode, out double aResult)
        {
            if (aNode is JSONNumber)
            {
                aResult = aNode.AsDouble;
                return true;
            }
            if (aNode is JSONString)
            {
                return TryParseNumber(aNode.Value, out aResult);
            }
            aResult = 0.0;
            return false;
        }

        #endregion
    }
}
