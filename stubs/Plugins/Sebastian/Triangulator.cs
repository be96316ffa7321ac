// Stand-in for Sebastian.Geometry.Triangulator (Sebastian Lague's shape triangulation): ear clipping with holes.
using System;
using System.Collections.Generic;

namespace Sebastian.Geometry
{
    // Triangulates a Polygon by ear clipping. Each hole is first joined to the outline by a
    // two-way cut (a "bridge") from its rightmost point to a point of the outline it can see,
    // which leaves one closed loop. Outlines as Clipper gives them may touch themselves (at a
    // point, or along a zero-width seam): such a loop is cut where it touches into the
    // pieces that enclose area, and each piece is clipped. Triangles index into
    // polygon.points and are wound clockwise in the XY plane (Unity's front face when
    // looking along +Z), whichever way the hull and holes were wound.
    public class Triangulator
    {
        private readonly Polygon polygon;
        private double[] px;
        private double[] py;
        private double epsilon;
        private HashSet<(double, double)> bridgeEnds;

        public Triangulator(Polygon polygon)
        {
            if (polygon == null)
                throw new ArgumentNullException(nameof(polygon));
            this.polygon = polygon;
        }

        public int[] Triangulate()
        {
            int n = polygon.numPoints;
            px = new double[n];
            py = new double[n];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                px[i] = polygon.points[i].x;
                py[i] = polygon.points[i].y;
                minX = Math.Min(minX, px[i]);
                maxX = Math.Max(maxX, px[i]);
                minY = Math.Min(minY, py[i]);
                maxY = Math.Max(maxY, py[i]);
            }
            if (polygon.numHullPoints < 3)
                return new int[0];
            double extent = Math.Max(maxX - minX, maxY - minY);
            epsilon = 1e-12 * extent * extent;

            // The hull counter-clockwise.
            List<int> loop = new List<int>(n + 2 * polygon.numHoles);
            for (int i = 0; i < polygon.numHullPoints; i++)
                loop.Add(i);
            if (SignedArea(loop) < 0.0)
                loop.Reverse();

            // Holes clockwise, joined from the rightmost one leftward so that each bridge
            // can also land on a hole already joined.
            List<List<int>> holes = new List<List<int>>();
            for (int h = 0; h < polygon.numHoles; h++)
            {
                int count = polygon.numPointsPerHole[h];
                if (count < 3)
                    continue;
                List<int> hole = new List<int>(count);
                for (int i = 0; i < count; i++)
                    hole.Add(polygon.IndexOfPointInHole(i, h));
                double area = SignedArea(hole);
                if (Math.Abs(area) <= epsilon)
                    continue;
                if (area > 0.0)
                    hole.Reverse();
                holes.Add(hole);
            }
            holes.Sort((a, b) => MaxX(b).CompareTo(MaxX(a)));
            bridgeEnds = new HashSet<(double, double)>();
            foreach (List<int> hole in holes)
                if (Encloses(loop, PointInHole(hole, extent)))
                    loop = Bridge(loop, hole);

            List<int> triangles = new List<int>();
            foreach (List<int> piece in SplitWhereTouching(SplitAtTouchingPoints(loop)))
                triangles.AddRange(ClipEars(piece));
            return triangles.ToArray();
        }

        private double Cross(int a, int b, int c)
        {
            return (px[b] - px[a]) * (py[c] - py[a]) - (py[b] - py[a]) * (px[c] - px[a]);
        }

        private double SignedArea(List<int> ring)
        {
            double sum = 0.0;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                sum += (px[ring[j]] - px[ring[i]]) * (py[ring[j]] + py[ring[i]]);
            return sum / 2.0;
        }

        private double MaxX(List<int> ring)
        {
            double m = double.MinValue;
            foreach (int i in ring)
                m = Math.Max(m, px[i]);
            return m;
        }

        private bool SamePoint(int a, int b)
        {
            return px[a] == px[b] && py[a] == py[b];
        }

        // Inside the counter-clockwise triangle abc or on its edges.
        private static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double x, double y)
        {
            return (bx - ax) * (y - ay) - (by - ay) * (x - ax) >= 0.0
                && (cx - bx) * (y - by) - (cy - by) * (x - bx) >= 0.0
                && (ax - cx) * (y - cy) - (ay - cy) * (x - cx) >= 0.0;
        }

        // Whether the direction from loop[pos] toward (x, y) starts inside the polygon's angle there.
        private bool LocallyInside(List<int> loop, int pos, double x, double y)
        {
            int count = loop.Count;
            int prev = loop[(pos + count - 1) % count];
            int cur = loop[pos];
            int next = loop[(pos + 1) % count];
            double leftOfOut = (px[next] - px[cur]) * (y - py[cur]) - (py[next] - py[cur]) * (x - px[cur]);
            double leftOfIn = (px[cur] - px[prev]) * (y - py[prev]) - (py[cur] - py[prev]) * (x - px[prev]);
            if (Cross(prev, cur, next) >= 0.0)
                return leftOfOut >= 0.0 && leftOfIn >= 0.0;
            return leftOfOut >= 0.0 || leftOfIn >= 0.0;
        }

        // A point just inside the clockwise hole, beside the middle of its longest edge.
        private (double, double) PointInHole(List<int> hole, double extent)
        {
            int best = 0;
            double bestLength = -1.0;
            for (int i = 0; i < hole.Count; i++)
            {
                int a = hole[i], b = hole[(i + 1) % hole.Count];
                double length = Math.Sqrt((px[b] - px[a]) * (px[b] - px[a]) + (py[b] - py[a]) * (py[b] - py[a]));
                if (length > bestLength)
                {
                    bestLength = length;
                    best = i;
                }
            }
            int p = hole[best], q = hole[(best + 1) % hole.Count];
            double step = 1e-6 * extent / bestLength;
            // Right of the edge, where a clockwise ring's inside is.
            return ((px[p] + px[q]) / 2.0 + (py[q] - py[p]) * step, (py[p] + py[q]) / 2.0 - (px[q] - px[p]) * step);
        }

        // Even-odd ray test (the doubled edges of bridges cancel out).
        private bool Encloses(List<int> ring, (double, double) point)
        {
            double x = point.Item1, y = point.Item2;
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double xi = px[ring[i]], yi = py[ring[i]], xj = px[ring[j]], yj = py[ring[j]];
                if ((yi > y) != (yj > y) && x < xj + (y - yj) * (xi - xj) / (yi - yj))
                    inside = !inside;
            }
            return inside;
        }

        // Joins the clockwise hole into the counter-clockwise loop through a visible loop point.
        private List<int> Bridge(List<int> loop, List<int> hole)
        {
            int mPos = 0;
            for (int i = 1; i < hole.Count; i++)
                if (px[hole[i]] > px[hole[mPos]] || (px[hole[i]] == px[hole[mPos]] && py[hole[i]] < py[hole[mPos]]))
                    mPos = i;
            int m = hole[mPos];
            double mx = px[m], my = py[m];
            int count = loop.Count;

            // Nearest crossing of the ray from M toward +x with an upward loop edge
            // (an edge the ray leaves the inside through).
            int edge = -1;
            double ix = double.MaxValue;
            for (int i = 0; i < count; i++)
            {
                int a = loop[i];
                int b = loop[(i + 1) % count];
                if (py[a] > my || py[b] < my || py[a] == py[b])
                    continue;
                double x = px[a] + (my - py[a]) * (px[b] - px[a]) / (py[b] - py[a]);
                if (x >= mx && x < ix)
                {
                    ix = x;
                    edge = i;
                }
            }

            if (edge < 0)
                return loop;

            int aPos = edge;
            int bPos = (edge + 1) % count;
            int a0 = loop[aPos];
            int b0 = loop[bPos];
            if (ix == mx && !SamePoint(m, a0) && !SamePoint(m, b0))
            {
                // M lies on the edge itself: put the hole into the edge there, no bridge needed.
                bridgeEnds.Add((mx, my));
                List<int> touching = new List<int>(count + hole.Count + 1);
                for (int i = 0; i <= edge; i++)
                    touching.Add(loop[i]);
                for (int k = 0; k < hole.Count; k++)
                    touching.Add(hole[(mPos + k) % hole.Count]);
                touching.Add(m);
                for (int i = edge + 1; i < count; i++)
                    touching.Add(loop[i]);
                return touching;
            }

            int pPos;
            if (px[a0] == ix && py[a0] == my)
                pPos = aPos;
            else if (px[b0] == ix && py[b0] == my)
                pPos = bPos;
            else
            {
                pPos = px[a0] > px[b0] ? aPos : bPos;
                // A loop point inside triangle (M, I, P) may hide P: then the one with the
                // smallest angle to the ray is visible from M.
                int p = loop[pPos];
                double ax, ay, bx, by;
                if (py[p] >= my)
                {
                    ax = mx; ay = my; bx = ix; by = my;
                }
                else
                {
                    ax = ix; ay = my; bx = mx; by = my;
                }
                double bestTan = double.MaxValue, bestDx = double.MaxValue;
                int found = -1;
                for (int i = 0; i < count; i++)
                {
                    if (i == pPos)
                        continue;
                    int r = loop[i];
                    double dx = px[r] - mx;
                    if (dx < 0.0 || SamePoint(r, p))
                        continue;
                    if (!InTriangle(ax, ay, bx, by, px[p], py[p], px[r], py[r]))
                        continue;
                    double tan = dx == 0.0 ? double.MaxValue : Math.Abs(py[r] - my) / dx;
                    if ((tan < bestTan || (tan == bestTan && dx < bestDx)) && LocallyInside(loop, i, mx, my))
                    {
                        bestTan = tan;
                        bestDx = dx;
                        found = i;
                    }
                }
                if (found >= 0)
                    pPos = found;
            }

            bridgeEnds.Add((mx, my));
            bridgeEnds.Add((px[loop[pPos]], py[loop[pPos]]));
            List<int> result = new List<int>(count + hole.Count + 2);
            for (int i = 0; i <= pPos; i++)
                result.Add(loop[i]);
            for (int k = 0; k < hole.Count; k++)
                result.Add(hole[(mPos + k) % hole.Count]);
            result.Add(m);
            result.Add(loop[pPos]);
            for (int i = pPos + 1; i < count; i++)
                result.Add(loop[i]);
            return result;
        }

        // Where a loop point lies inside an edge (a hole laid along the outline, say), splits
        // the edge there, so that parts of the outline meet only at shared points.
        private List<int> SplitAtTouchingPoints(List<int> loop)
        {
            int count = loop.Count;
            List<int> result = new List<int>(count);
            List<KeyValuePair<double, int>> onEdge = new List<KeyValuePair<double, int>>();
            for (int i = 0; i < count; i++)
            {
                int a = loop[i];
                int b = loop[(i + 1) % count];
                result.Add(a);
                double dx = px[b] - px[a], dy = py[b] - py[a];
                double lengthSq = dx * dx + dy * dy;
                if (lengthSq <= epsilon)
                    continue;
                onEdge.Clear();
                for (int j = 0; j < count; j++)
                {
                    int v = loop[j];
                    if (SamePoint(v, a) || SamePoint(v, b) || Math.Abs(Cross(a, b, v)) > epsilon)
                        continue;
                    double t = ((px[v] - px[a]) * dx + (py[v] - py[a]) * dy) / lengthSq;
                    if (t <= 0.0 || t >= 1.0)
                        continue;
                    bool seen = false;
                    foreach (KeyValuePair<double, int> e in onEdge)
                        if (SamePoint(e.Value, v))
                            seen = true;
                    if (!seen)
                        onEdge.Add(new KeyValuePair<double, int>(t, v));
                }
                onEdge.Sort((x, y) => x.Key.CompareTo(y.Key));
                foreach (KeyValuePair<double, int> e in onEdge)
                    result.Add(e.Value);
            }
            return result;
        }

        // Cuts the loop where it passes the same point twice, when the part between encloses
        // area (a lobe that only touches the rest) or none (a zero-width seam, dropped). A part
        // that runs the other way is a hole touching its outline and stays. Bridge ends stay.
        private List<List<int>> SplitWhereTouching(List<int> loop)
        {
            List<List<int>> pieces = new List<List<int>>();
            HashSet<(int, int)> kept = new HashSet<(int, int)>();
            while (true)
            {
                int count = loop.Count;
                int bestI = -1, bestJ = -1, bestSpan = int.MaxValue;
                for (int i = 0; i < count; i++)
                {
                    int vi = loop[i];
                    if (bridgeEnds.Contains((px[vi], py[vi])))
                        continue;
                    for (int j = i + 1; j < count; j++)
                    {
                        if (!SamePoint(vi, loop[j]) || kept.Contains((loop[i], loop[j])))
                            continue;
                        int span = Math.Min(j - i, count - (j - i));
                        if (span < bestSpan)
                        {
                            bestSpan = span;
                            bestI = i;
                            bestJ = j;
                        }
                    }
                }
                if (bestI < 0)
                    break;

                // The shorter way round from one pass to the other; rotate so it starts at 0.
                int from = bestJ - bestI <= count - (bestJ - bestI) ? bestI : bestJ;
                List<int> rotated = new List<int>(count);
                for (int k = 0; k < count; k++)
                    rotated.Add(loop[(from + k) % count]);
                int span2 = from == bestI ? bestJ - bestI : count - (bestJ - bestI);
                List<int> part = rotated.GetRange(0, span2);
                double area = SignedArea(part);
                if (area < -epsilon)
                {
                    kept.Add((loop[bestI], loop[bestJ]));
                    kept.Add((loop[bestJ], loop[bestI]));
                    continue;
                }
                if (area > epsilon)
                    pieces.Add(part);
                loop = rotated.GetRange(span2, count - span2);
            }
            if (loop.Count >= 3 && SignedArea(loop) > epsilon)
                pieces.Add(loop);
            return pieces;
        }

        private int[] ClipEars(List<int> loop)
        {
            int count = loop.Count;
            List<int> triangles = new List<int>(Math.Max(0, count - 2) * 3);
            if (count < 3)
                return triangles.ToArray();

            // A circular doubly linked list over loop positions.
            int[] prev = new int[count];
            int[] next = new int[count];
            bool[] alive = new bool[count];
            for (int i = 0; i < count; i++)
            {
                prev[i] = (i + count - 1) % count;
                next[i] = (i + 1) % count;
                alive[i] = true;
            }
            int remaining = count;

            // How many live loop positions sit on each point (more than one where the outline
            // touches itself or a bridge runs).
            int[] place = new int[count];
            Dictionary<(double, double), int> places = new Dictionary<(double, double), int>();
            List<int> aliveAt = new List<int>();
            for (int i = 0; i < count; i++)
            {
                (double, double) key = (px[loop[i]], py[loop[i]]);
                int id;
                if (!places.TryGetValue(key, out id))
                {
                    id = aliveAt.Count;
                    places.Add(key, id);
                    aliveAt.Add(0);
                }
                place[i] = id;
                aliveAt[id]++;
            }

            // Flat corners bound no area: repeated points, zero-width spikes, and straight
            // runs, the last only where no other part of the outline touches (dropping such a
            // point would leave it in the middle of an edge). Drop them, and then any
            // neighbour that the drop leaves flat in turn.
            Stack<int> toCheck = new Stack<int>();
            for (int i = count - 1; i >= 0; i--)
                toCheck.Push(i);
            void DropFlat()
            {
                while (toCheck.Count > 0 && remaining > 2)
                {
                    int pos = toCheck.Pop();
                    if (!alive[pos])
                        continue;
                    int a = loop[prev[pos]], b = loop[pos], c = loop[next[pos]];
                    if (Math.Abs(Cross(a, b, c)) > epsilon)
                        continue;
                    bool straight = (px[b] - px[a]) * (px[c] - px[b]) + (py[b] - py[a]) * (py[c] - py[b]) > 0.0;
                    if (straight && aliveAt[place[pos]] > 1)
                        continue;
                    Remove(pos);
                }
                toCheck.Clear();
            }
            void Remove(int pos)
            {
                next[prev[pos]] = next[pos];
                prev[next[pos]] = prev[pos];
                alive[pos] = false;
                aliveAt[place[pos]]--;
                remaining--;
                toCheck.Push(prev[pos]);
                toCheck.Push(next[pos]);
            }

            DropFlat();
            int cur = 0;
            int sinceLastClip = 0;
            while (remaining > 3)
            {
                while (!alive[cur])
                    cur = next[cur];
                int p = prev[cur];
                int nx = next[cur];
                if (Cross(loop[p], loop[cur], loop[nx]) > 0.0 && IsEar(loop, prev, next, cur))
                {
                    AddTriangle(triangles, loop[p], loop[cur], loop[nx]);
                    Remove(cur);
                    DropFlat();
                    cur = nx;
                    sinceLastClip = 0;
                    continue;
                }
                cur = nx;
                if (++sinceLastClip >= remaining)
                {
                    // No clean ear (the outline crosses itself): clip the first convex corner
                    // anyway, or failing that drop one, so that the loop still ends.
                    int start = cur;
                    do
                    {
                        if (Cross(loop[prev[cur]], loop[cur], loop[next[cur]]) > 0.0)
                        {
                            AddTriangle(triangles, loop[prev[cur]], loop[cur], loop[next[cur]]);
                            break;
                        }
                        cur = next[cur];
                    }
                    while (cur != start);
                    int after = next[cur];
                    Remove(cur);
                    DropFlat();
                    cur = after;
                    sinceLastClip = 0;
                }
            }

            if (remaining == 3)
            {
                while (!alive[cur])
                    cur = next[cur];
                if (Cross(loop[prev[cur]], loop[cur], loop[next[cur]]) > epsilon)
                    AddTriangle(triangles, loop[prev[cur]], loop[cur], loop[next[cur]]);
            }
            return triangles.ToArray();
        }

        // A convex corner whose triangle holds no other loop point and whose new edge (prev to
        // next) crosses no loop edge. Loop points lying on a corner (where the outline touches
        // itself or a bridge doubles back) are left to the crossing test.
        private bool IsEar(List<int> loop, int[] prev, int[] next, int cur)
        {
            int a = loop[prev[cur]];
            int b = loop[cur];
            int c = loop[next[cur]];
            for (int pos = next[next[cur]]; pos != prev[cur]; pos = next[pos])
            {
                int v = loop[pos];
                if (SamePoint(v, a) || SamePoint(v, b) || SamePoint(v, c))
                    continue;
                if (InTriangle(px[a], py[a], px[b], py[b], px[c], py[c], px[v], py[v]))
                    return false;
            }
            for (int pos = next[cur]; next[pos] != prev[cur]; pos = next[pos])
            {
                if (pos == next[cur])
                    continue;
                if (Crosses(a, c, loop[pos], loop[next[pos]]))
                    return false;
            }
            return true;
        }

        // Whether segments pq and rs cross at a point inside both.
        private bool Crosses(int p, int q, int r, int s)
        {
            double d1 = Cross(p, q, r);
            double d2 = Cross(p, q, s);
            double d3 = Cross(r, s, p);
            double d4 = Cross(r, s, q);
            return ((d1 > 0.0 && d2 < 0.0) || (d1 < 0.0 && d2 > 0.0))
                && ((d3 > 0.0 && d4 < 0.0) || (d3 < 0.0 && d4 > 0.0));
        }

        // The loop runs counter-clockwise, so (next, corner, prev) is clockwise.
        private static void AddTriangle(List<int> triangles, int prevIndex, int cornerIndex, int nextIndex)
        {
            triangles.Add(nextIndex);
            triangles.Add(cornerIndex);
            triangles.Add(prevIndex);
        }
    }
}
