// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON array. foreach gives its elements.</summary>
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public JSONArray()
        {
        }

        /// <summary>Get: the element, or a placeholder past the end. Set: replaces, or appends past the end.</summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    return new JSONLazyNode(this, null);
                }
                return m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    m_List.Add(ForStorage(value));
                }
                else
                {
                    m_List[aIndex] = ForStorage(value);
                }
            }
        }

        /// <summary>The array's JSON text.</summary>
        public override string Value
        {
            // In this stub, an array's Value gives its JSON text; SimpleJSON's array gives an
            // empty string. Setting it does nothing in both.
            get { return ToString(); }
            set { }
        }

        public override int Count { get { return m_List.Count; } }

        public override bool IsArray { get { return true; } }

        public override JSONArray AsArray { get { return this; } }

        public override void Add(JSONNode aItem)
        {
            m_List.Add(ForStorage(aItem));
        }

        /// <summary>Arrays have no keys: appends.</summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(ForStorage(aItem));
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count)
            {
                return null;
            }
            JSONNode node = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return node;
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        internal override void WriteTo(StringBuilder aSB)
        {
            aSB.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                {
                    aSB.Append(',');
                }
                m_List[i].WriteTo(aSB);
            }
            aSB.Append(']');
        }
    }
}
