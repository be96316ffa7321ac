// Stand-in for ClipperLib.PolyNode and ClipperLib.PolyTree (Clipper 6): the nested result of a clip.
using System.Collections.Generic;

namespace ClipperLib
{
    public class PolyNode
    {
        internal PolyNode m_Parent;
        internal List<IntPoint> m_polygon = new List<IntPoint>();
        internal List<PolyNode> m_Childs = new List<PolyNode>();
        internal int m_Index;
        internal bool m_IsOpen;

        public PolyNode Parent { get { return m_Parent; } }
        public List<IntPoint> Contour { get { return m_polygon; } }
        public List<PolyNode> Childs { get { return m_Childs; } }
        public bool IsOpen { get { return m_IsOpen; } }

        // Outer contours sit at odd depths below the tree, holes at even depths.
        public bool IsHole
        {
            get
            {
                bool result = true;
                for (PolyNode node = m_Parent; node != null; node = node.m_Parent)
                    result = !result;
                return result;
            }
        }

        internal void AddChild(PolyNode child)
        {
            child.m_Parent = this;
            child.m_Index = m_Childs.Count;
            m_Childs.Add(child);
        }

        // Depth-first order: first child, else the next sibling of this node or of the nearest ancestor.
        public PolyNode GetNext()
        {
            if (m_Childs.Count > 0)
                return m_Childs[0];
            return GetNextSiblingUp();
        }

        internal PolyNode GetNextSiblingUp()
        {
            PolyNode node = this;
            while (node.m_Parent != null)
            {
                if (node.m_Index + 1 < node.m_Parent.m_Childs.Count)
                    return node.m_Parent.m_Childs[node.m_Index + 1];
                node = node.m_Parent;
            }
            return null;
        }
    }

    public class PolyTree : PolyNode
    {
        public void Clear()
        {
            m_Childs.Clear();
            m_polygon.Clear();
        }

        public PolyNode GetFirst()
        {
            return m_Childs.Count > 0 ? m_Childs[0] : null;
        }

        // Number of nodes below the root, open paths included.
        public int Total
        {
            get
            {
                int count = 0;
                for (PolyNode node = GetFirst(); node != null; node = node.GetNext())
                    count++;
                return count;
            }
        }
    }
}
