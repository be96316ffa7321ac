// Engine stand-in for UnityEngine.Collider2D, BoxCollider2D, PolygonCollider2D, RaycastHit2D and Physics2D:
// no simulation; 2D colliders are polygons in the XY plane (their local shape placed by the transform),
// 2D rays walk that plane and 3D rays meet each collider at the depth of its transform, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        bool trigger;
        Vector2 shapeOffset = Vector2.zero;

        public bool isTrigger { get { return trigger; } set { trigger = value; } }
        public Vector2 offset { get { return shapeOffset; } set { shapeOffset = value; } }

        /// <summary>The shape's outlines in local space (offset included); several paths combine even-odd.</summary>
        internal virtual Vector2[][] LocalPaths { get { return new Vector2[0][]; } }

        internal bool Live { get { return !destroyed && isActiveAndEnabled; } }

        internal List<Vector2[]> WorldPaths()
        {
            var t = transform;
            var result = new List<Vector2[]>();
            foreach (var path in LocalPaths)
            {
                var w = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++)
                {
                    var p = t.TransformPoint(new Vector3(path[i].x, path[i].y, 0f));
                    w[i] = new Vector2(p.x, p.y);
                }
                result.Add(w);
            }
            return result;
        }

        /// <summary>The world box around the shape, at the depth of the transform.</summary>
        public Bounds bounds
        {
            get
            {
                bool any = false;
                var b = new Bounds(transform.position, Vector3.zero);
                foreach (var path in WorldPaths())
                    foreach (var p in path)
                    {
                        var v = new Vector3(p.x, p.y, transform.position.z);
                        if (!any) { b = new Bounds(v, Vector3.zero); any = true; }
                        else b.Encapsulate(v);
                    }
                return b;
            }
        }

        internal static bool Contains(List<Vector2[]> paths, Vector2 p)
        {
            bool inside = false;
            foreach (var path in paths)
            {
                int n = path.Length;
                if (n < 3) continue;
                for (int i = 0, j = n - 1; i < n; j = i++)
                {
                    Vector2 a = path[i], b = path[j];
                    if (OnSegment(a, b, p)) return true;
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
            }
            return inside;
        }

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            float len = (b - a).magnitude;
            if (Math.Abs(cross) > 1e-5f * Math.Max(1f, len)) return false;
            return p.x >= Math.Min(a.x, b.x) - 1e-5f && p.x <= Math.Max(a.x, b.x) + 1e-5f
                && p.y >= Math.Min(a.y, b.y) - 1e-5f && p.y <= Math.Max(a.y, b.y) + 1e-5f;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 boxSize = Vector2.one;
        bool sizeSet;

        /// <summary>The box size; until set, the size of the sprite on this object (as a new box fits its sprite), else 1x1.</summary>
        public Vector2 size
        {
            get
            {
                if (sizeSet) return boxSize;
                var sprite = SpriteBounds();
                return sprite.HasValue ? new Vector2(sprite.Value.size.x, sprite.Value.size.y) : boxSize;
            }
            set { boxSize = value; sizeSet = true; }
        }

        Bounds? SpriteBounds()
        {
            var r = GetComponent<SpriteRenderer>();
            if (r == null || r.sprite == null) return null;
            return r.sprite.bounds;
        }

        internal override Vector2[][] LocalPaths
        {
            get
            {
                var s = size;
                var c = offset;
                if (!sizeSet)
                {
                    var sprite = SpriteBounds();
                    if (sprite.HasValue) c += new Vector2(sprite.Value.center.x, sprite.Value.center.y);
                }
                float hx = Math.Abs(s.x) * 0.5f, hy = Math.Abs(s.y) * 0.5f;
                return new[]
                {
                    new[] { new Vector2(c.x - hx, c.y - hy), new Vector2(c.x + hx, c.y - hy), new Vector2(c.x + hx, c.y + hy), new Vector2(c.x - hx, c.y + hy) }
                };
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths;

        // Until paths are set: the outline of the sprite on this object, else a unit square.
        List<Vector2[]> Paths
        {
            get
            {
                if (paths != null) return paths;
                var r = GetComponent<SpriteRenderer>();
                // Until paths are set, the outline is the sprite's bounding rectangle, unlike
                // Unity, which traces the sprite's physics shape when the collider is added.
                var b = r != null && r.sprite != null ? r.sprite.bounds : new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
                paths = new List<Vector2[]>
                {
                    new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) }
                };
                return paths;
            }
        }

        public int pathCount
        {
            get { return Paths.Count; }
            set
            {
                var p = Paths;
                while (p.Count < value) p.Add(new Vector2[0]);
                if (p.Count > value) p.RemoveRange(Math.Max(0, value), p.Count - Math.Max(0, value));
            }
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (points == null) throw new ArgumentNullException("points");
            var p = Paths;
            if (index < 0) throw new ArgumentOutOfRangeException("index");
            while (p.Count <= index) p.Add(new Vector2[0]);
            p[index] = (Vector2[])points.Clone();
        }

        /// <summary>The first path's points.</summary>
        public Vector2[] points
        {
            get { return Paths.Count > 0 ? (Vector2[])Paths[0].Clone() : new Vector2[0]; }
            set { SetPath(0, value ?? new Vector2[0]); if (Paths.Count > 1) Paths.RemoveRange(1, Paths.Count - 1); }
        }

        internal override Vector2[][] LocalPaths
        {
            get
            {
                var off = offset;
                return Paths.Select(path => path.Select(p => p + off).ToArray()).ToArray();
            }
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D hitCollider;
        internal Vector2 hitPoint;
        internal float hitDistance;

        public Collider2D collider { get { return hitCollider; } }
        public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
        public Vector2 point { get { return hitPoint; } set { hitPoint = value; } }
        public float distance { get { return hitDistance; } set { hitDistance = value; } }

        /// <summary>True when something was hit.</summary>
        public static implicit operator bool(RaycastHit2D hit) { return hit.hitCollider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (Collider2D c in PlayerLoop.AllLiveObjects(typeof(Collider2D), false).ToList())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        /// <summary>The first collider met by the ray from origin along direction in the XY plane; a ray that
        /// starts inside a collider hits it at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = default(RaycastHit2D);
            bool found = false;
            var dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            foreach (var c in Colliders(layerMask))
            {
                var paths = c.WorldPaths();
                RaycastHit2D hit;
                if (Collider2D.Contains(paths, origin))
                    hit = new RaycastHit2D { hitCollider = c, hitPoint = origin, hitDistance = 0f };
                else if (dir == Vector2.zero || !FirstEdge(paths, origin, dir, distance, c, out hit)) continue;
                if (!found || hit.hitDistance < best.hitDistance) { best = hit; found = true; }
            }
            return best;
        }

        static bool FirstEdge(List<Vector2[]> paths, Vector2 origin, Vector2 dir, float maxDistance, Collider2D c, out RaycastHit2D hit)
        {
            hit = default(RaycastHit2D);
            float bestT = float.PositiveInfinity;
            foreach (var path in paths)
                for (int i = 0, n = path.Length; i < n; i++)
                {
                    Vector2 a = path[i], b = path[(i + 1) % n];
                    Vector2 e = b - a;
                    float denom = dir.x * e.y - dir.y * e.x;
                    if (Math.Abs(denom) < 1e-12f) continue;
                    Vector2 ao = a - origin;
                    float t = (ao.x * e.y - ao.y * e.x) / denom;
                    float s = (ao.x * dir.y - ao.y * dir.x) / denom;
                    if (t < 0f || t > maxDistance || s < 0f || s > 1f || t >= bestT) continue;
                    bestT = t;
                    hit = new RaycastHit2D { hitCollider = c, hitPoint = origin + dir * t, hitDistance = t };
                }
            return !float.IsPositiveInfinity(bestT);
        }

        /// <summary>The nearest 2D collider that the 3D ray meets at the depth of the collider's transform.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            foreach (var hit in RayHits(ray, distance, layerMask)) return hit;
            return default(RaycastHit2D);
        }

        /// <summary>Every 2D collider that the 3D ray meets, nearest first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RayHits(ray, distance, layerMask).ToArray();
        }

        internal static IEnumerable<RaycastHit2D> RayHits(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            var d = ray.direction;
            if (Math.Abs(d.z) < 1e-9f) return hits;
            foreach (var c in Colliders(layerMask))
            {
                float z = c.transform.position.z;
                float t = (z - ray.origin.z) / d.z;
                if (t < 0f || t > maxDistance) continue;
                var p = ray.GetPoint(t);
                var p2 = new Vector2(p.x, p.y);
                if (!Collider2D.Contains(c.WorldPaths(), p2)) continue;
                hits.Add(new RaycastHit2D { hitCollider = c, hitPoint = p2, hitDistance = t });
            }
            return hits.OrderBy(h => h.hitDistance);
        }
    }
}
