// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// What reading a missing key or index gives. It reads as null ("" / 0 / false,
    /// == null is true). Writing into it (a key, an index, Add, Value) creates it in
    /// its parent: an object for a key, an array for an index or Add, so that
    /// node["a"]["b"] = 5 builds {"a":{"b":5}}. After that it stands for what it created.
    /// </summary>
    internal sealed class JSONLazyNode : JSONNode
    {
        // Where this node would live: a JSONObject or a placeholder (with m_Key),
        // a JSONArray or a placeholder (m_Key null: appended). Null: nowhere (reads only).
        private readonly JSONNode m_Parent;
        private readonly string m_Key;
        private JSONNode m_Target;

        internal JSONLazyNode(JSONNode aParent, string aKey)
        {
            m_Parent = aParent;
            m_Key = aKey;
        }

        internal override JSONNode Resolve()
        {
            return m_Target != null ? m_Target.Resolve() : this;
        }

        private void Attach(JSONNode aNode)
        {
            m_Target = aNode;
            if (m_Parent is null)
            {
                return;
            }
            if (m_Key != null)
            {
                m_Parent[m_Key] = aNode;
            }
            else
            {
                m_Parent.Add(aNode);
            }
        }

        private JSONNode TargetAsObject()
        {
            if (m_Target == null)
            {
                Attach(new JSONObject());
            }
            return m_Target;
        }

        private JSONNode TargetAsArray()
        {
            if (m_Target == null)
            {
                Attach(new JSONArray());
            }
            return m_Target;
        }

        public override JSONNode this[string aKey]
        {
            get { return m_Target != null ? m_Target[aKey] : new JSONLazyNode(this, aKey); }
            set { TargetAsObject()[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get { return m_Target != null ? m_Target[aIndex] : new JSONLazyNode(this, null); }
            set { TargetAsArray()[aIndex] = value; }
        }

        public override string Value
        {
            get { return m_Target != null ? m_Target.Value : string.Empty; }
            set
            {
                if (m_Target != null)
                {
                    m_Target.Value = value;
                }
                else
                {
                    Attach(value == null ? (JSONNode)JSONNull.Instance : new JSONString(value));
                }
            }
        }

        public override int Count { get { return m_Target != null ? m_Target.Count : 0; } }

        public override bool IsObject { get { return m_Target != null && m_Target.IsObject; } }
        public override bool IsArray { get { return m_Target != null && m_Target.IsArray; } }
        public override bool IsString { get { return m_Target != null && m_Target.IsString; } }
        public override bool IsNumber { get { return m_Target != null && m_Target.IsNumber; } }
        public override bool IsBoolean { get { return m_Target != null && m_Target.IsBoolean; } }
        public override bool IsNull { get { return m_Target == null || m_Target.IsNull; } }

        public override double AsDouble { get { return m_Target != null ? m_Target.AsDouble : 0.0; } }
        public override float AsFloat { get { return m_Target != null ? m_Target.AsFloat : 0f; } }
        public override int AsInt { get { return m_Target != null ? m_Target.AsInt : 0; } }
        public override long AsLong { get { return m_Target != null ? m_Target.AsLong : 0L; } }
        public override bool AsBool { get { return m_Target != null && m_Target.AsBool; } }

        /// <summary>An empty array that is not put anywhere (reading creates nothing).</summary>
        public override JSONArray AsArray
        {
            get { return m_Target != null ? m_Target.AsArray : new JSONArray(); }
        }

        /// <summary>An empty object that is not put anywhere (reading creates nothing).</summary>
        public override JSONObject AsObject
        {
            get { return m_Target != null ? m_Target.AsObject : new JSONObject(); }
        }

        public override void Add(JSONNode aItem)
        {
            TargetAsArray().Add(aItem);
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            TargetAsObject().Add(aKey, aItem);
        }

        public override JSONNode Remove(string aKey)
        {
            return m_Target != null ? m_Target.Remove(aKey) : null;
        }

        public override JSONNode Remove(int aIndex)
        {
            return m_Target != null ? m_Target.Remove(aIndex) : null;
        }

        internal override void WriteTo(StringBuilder aSB)
        {
            if (m_Target != null)
            {
                m_Target.WriteTo(aSB);
            }
            else
            {
                aSB.Append("null");
            }
        }
    }
}
