// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON object. Keeps its keys in the order they were first added.</summary>
    public class JSONObject : JSONNode
    {
        private readonly List<string> m_Keys = new List<string>();
        private readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public JSONObject()
        {
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (aKey != null && m_Dict.TryGetValue(aKey, out node))
                {
                    return node;
                }
                return new JSONLazyNode(this, aKey);
            }
            set
            {
                // A null key is ignored on write here and gives a placeholder on read. In
                // SimpleJSON the dictionary lookup with a null key throws ArgumentNullException
                // instead.
                if (aKey == null)
                {
                    return;
                }
                if (!m_Dict.ContainsKey(aKey))
                {
                    m_Keys.Add(aKey);
                }
                m_Dict[aKey] = ForStorage(value);
            }
        }

        /// <summary>The value at this position in key order.</summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Keys.Count)
                {
                    // An index out of range gives an unattached placeholder in this stub, where
                    // SimpleJSON returns null.
                    return new JSONLazyNode(null, null);
                }
                return m_Dict[m_Keys[aIndex]];
            }
            set
            {
                if (aIndex >= 0 && aIndex < m_Keys.Count)
                {
                    m_Dict[m_Keys[aIndex]] = ForStorage(value);
                }
            }
        }

        /// <summary>The object's JSON text.</summary>
        public override string Value
        {
            get { return ToString(); }
            set { }
        }

        public override int Count { get { return m_Keys.Count; } }

        public override bool IsObject { get { return true; } }

        public override JSONObject AsObject { get { return this; } }

        /// <summary>The keys, in order, as a new list (the object may be changed while walking it).</summary>
        public ArrayList GetKeys()
        {
            return new ArrayList(m_Keys);
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            this[aKey] = aItem;
        }

        /// <summary>Adds under the first unused key of "0", "1", ...</summary>
        public override void Add(JSONNode aItem)
        {
            // Keys here count up from the key count ("0", "1", ...). SimpleJSON instead adds an
            // unkeyed item under a new GUID string.
            int i = m_Keys.Count;
            while (m_Dict.ContainsKey(i.ToString(Invariant)))
            {
                i++;
            }
            this[i.ToString(Invariant)] = aItem;
        }

        public override JSONNode Remove(string aKey)
        {
            JSONNode node;
            if (aKey == null || !m_Dict.TryGetValue(aKey, out node))
            {
                return null;
            }
            m_Dict.Remove(aKey);
            m_Keys.Remove(aKey);
            return node;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Keys.Count)
            {
                return null;
            }
            return Remove(m_Keys[aIndex]);
        }

        internal override void WriteTo(StringBuilder aSB)
        {
            aSB.Append('{');
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (i > 0)
                {
                    aSB.Append(',');
                }
                WriteString(aSB, m_Keys[i]);
                aSB.Append(':');
                m_Dict[m_Keys[i]].WriteTo(aSB);
            }
            aSB.Append('}');
        }
    }
}
