// Stand-in for ClipperLib.Clipper (Clipper 6): a thin layer that hands the clipping to Clipper2's Clipper64.
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

    public enum PolyType { ptSubject, ptClip }

    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

    public class ClipperException : Exception
    {
        public ClipperException(string description) : base(description) { }
    }

    public class Clipper
    {
        private readonly Paths64 m_Subjects = new Paths64();
        private readonly Paths64 m_OpenSubjects = new Paths64();
        private readonly Paths64 m_Clips = new Paths64();

        public void Clear()
        {
            m_Subjects.Clear();
            m_OpenSubjects.Clear();
            m_Clips.Clear();
        }

        // As Clipper 6: false for a path too short or flat to bound anything; open paths must be subjects.
        public bool AddPath(List<IntPoint> pg, PolyType polyType, bool Closed)
        {
            if (!Closed && polyType == PolyType.ptClip)
                throw new ClipperException("AddPath: Open paths must be subject.");
            Path64 path = Cleaned(pg, Closed);
            if (Closed ? path.Count < 3 || AllCollinear(path) : path.Count < 2)
                return false;
            if (!Closed)
                m_OpenSubjects.Add(path);
            else if (polyType == PolyType.ptSubject)
                m_Subjects.Add(path);
            else
                m_Clips.Add(path);
            return true;
        }

        public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
        {
            bool result = false;
            foreach (List<IntPoint> pg in ppg)
                if (AddPath(pg, polyType, closed))
                    result = true;
            return result;
        }

        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType fillType = PolyFillType.pftEvenOdd)
        {
            return Execute(clipType, polytree, fillType, fillType);
        }

        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            Paths64 subjects = m_Subjects;
            Paths64 clips = m_Clips;
            FillRule fillRule = ToFillRule(subjFillType);
            if (subjFillType != clipFillType)
            {
                // Clipper2 takes one fill rule for both sets: resolve each set under its own
                // rule first; the unions come out with outers positive and holes negative,
                // which NonZero then reads the same way.
                subjects = Clipper2Lib.Clipper.Union(m_Subjects, ToFillRule(subjFillType));
                clips = Clipper2Lib.Clipper.Union(m_Clips, ToFillRule(clipFillType));
                fillRule = FillRule.NonZero;
            }

            Clipper64 c = new Clipper64();
            c.PreserveCollinear = false;
            c.AddSubject(subjects);
            c.AddOpenSubject(m_OpenSubjects);
            c.AddClip(clips);
            Paths64 closed = new Paths64();
            Paths64 open = new Paths64();
            bool ok = c.Execute(ToClipType(clipType), fillRule, closed, open);

            polytree.Clear();
            if (!ok)
                return false;
            // Clipper2's own PolyTree64 can nest touching polygons wrongly (an outer at a hole's
            // level), while its flat paths are right: outers positive, holes negative. So the
            // tree is built here from the paths, each under the smallest path of the other
            // kind that encloses it.
            BuildTree(closed, polytree);
            foreach (Path64 path in open)
            {
                PolyNode node = new PolyNode();
                node.m_IsOpen = true;
                node.m_polygon = ToPath(path);
                polytree.AddChild(node);
            }
            return true;
        }

        // Removes self-intersections: the union of the polygon with itself under fillType.
        public static List<List<IntPoint>> SimplifyPolygon(List<IntPoint> poly, PolyFillType fillType = PolyFillType.pftEvenOdd)
        {
            Paths64 input = new Paths64();
            input.Add(Cleaned(poly, true));
            Clipper64 c = new Clipper64();
            c.PreserveCollinear = false;
            c.AddSubject(input);
            Paths64 solution = new Paths64();
            c.Execute(Clipper2Lib.ClipType.Union, ToFillRule(fillType), solution);
            List<List<IntPoint>> result = new List<List<IntPoint>>(solution.Count);
            foreach (Path64 path in solution)
                result.Add(ToPath(path));
            return result;
        }

        private static void BuildTree(Paths64 paths, PolyTree tree)
        {
            int count = paths.Count;
            double[] area = new double[count];
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                area[i] = Clipper2Lib.Clipper.Area(paths[i]);
                order[i] = i;
            }
            // Larger first, so that every possible parent is placed before its children.
            Array.Sort(order, (a, b) => Math.Abs(area[b]).CompareTo(Math.Abs(area[a])));

            // An edge between integer points passes no nearer than 0.5 / its length to the
            // middle of another edge it misses: stepping in by less stays inside.
            double longest = 1.0;
            foreach (Path64 path in paths)
                for (int i = 0; i < path.Count; i++)
                    longest = Math.Max(longest, Length(path[i], path[(i + 1) % path.Count]));
            double step = 0.25 / longest;

            PolyNode[] nodes = new PolyNode[count];
            foreach (int i in order)
            {
                if (area[i] == 0.0)
                    continue;
                double x, y;
                PointInside(paths[i], area[i] > 0.0, step, out x, out y);
                int parent = -1;
                foreach (int j in order)
                {
                    if (nodes[j] == null || (area[j] > 0.0) == (area[i] > 0.0))
                        continue;
                    if ((parent < 0 || Math.Abs(area[j]) < Math.Abs(area[parent])) && Encloses(paths[j], x, y))
                        parent = j;
                }
                PolyNode node = new PolyNode();
                node.m_polygon = ToPath(paths[i]);
                nodes[i] = node;
                // An outer with no hole around it is a top-level node; a hole always has an outer.
                if (parent >= 0)
                    nodes[parent].AddChild(node);
                else if (area[i] > 0.0)
                    tree.AddChild(node);
            }
        }

        private static double Length(Point64 a, Point64 b)
        {
            return Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
        }

        // A point step inside the path, beside the middle of its longest edge.
        private static void PointInside(Path64 path, bool positive, double step, out double x, out double y)
        {
            int best = 0;
            double bestLength = -1.0;
            for (int i = 0; i < path.Count; i++)
            {
                double length = Length(path[i], path[(i + 1) % path.Count]);
                if (length > bestLength)
                {
                    bestLength = length;
                    best = i;
                }
            }
            Point64 p = path[best];
            Point64 q = path[(best + 1) % path.Count];
            double dx = (q.X - p.X) / bestLength;
            double dy = (q.Y - p.Y) / bestLength;
            // The inside is left of a positive path's edges and right of a negative one's.
            double side = positive ? step : -step;
            x = (p.X + q.X) / 2.0 - dy * side;
            y = (p.Y + q.Y) / 2.0 + dx * side;
        }

        // Even-odd ray test.
        private static bool Encloses(Path64 path, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = path.Count - 1; i < path.Count; j = i++)
            {
                double xi = path[i].X, yi = path[i].Y, xj = path[j].X, yj = path[j].Y;
                if ((yi > y) != (yj > y) && x < xj + (y - yj) * (xi - xj) / (yi - yj))
                    inside = !inside;
            }
            return inside;
        }

        // Drops repeated consecutive points (and, when closed, a last point equal to the first).
        private static Path64 Cleaned(List<IntPoint> pg, bool closed)
        {
            Path64 path = new Path64(pg.Count);
            foreach (IntPoint p in pg)
            {
                Point64 q = new Point64(p.X, p.Y);
                if (path.Count == 0 || path[path.Count - 1] != q)
                    path.Add(q);
            }
            if (closed)
                while (path.Count > 1 && path[path.Count - 1] == path[0])
                    path.RemoveAt(path.Count - 1);
            return path;
        }

        private static bool AllCollinear(Path64 path)
        {
            Point64 a = path[0];
            Point64 b = path[1];
            for (int i = 2; i < path.Count; i++)
            {
                Point64 p = path[i];
                Int128 cross = (Int128)(b.X - a.X) * (p.Y - a.Y) - (Int128)(b.Y - a.Y) * (p.X - a.X);
                if (cross != 0)
                    return false;
            }
            return true;
        }

        private static List<IntPoint> ToPath(Path64 path)
        {
            List<IntPoint> result = new List<IntPoint>(path.Count);
            foreach (Point64 p in path)
                result.Add(new IntPoint(p.X, p.Y));
            return result;
        }

        private static FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftNonZero: return FillRule.NonZero;
                case PolyFillType.pftPositive: return FillRule.Positive;
                case PolyFillType.pftNegative: return FillRule.Negative;
                default: return FillRule.EvenOdd;
            }
        }

        private static Clipper2Lib.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
                case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
                case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
                default: return Clipper2Lib.ClipType.Xor;
            }
        }
    }
}
