// Engine stand-in for UnityEngine.Collider, BoxCollider, Rigidbody, RaycastHit and Physics: no simulation;
// raycasts test the ray against each enabled collider's box (its center and size placed by the transform,
// rotation and scale included) on active objects, nearest hit first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool enabledFlag = true;
        bool trigger;

        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
        public bool isTrigger { get { return trigger; } set { trigger = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The collider's box in the object's own space.</summary>
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalBox); } }

        internal bool Live { get { return enabledFlag && !destroyed && gameObject != null && gameObject.activeInHierarchy; } }

        // The ray (unit direction, world space) against the local box: entry distance, point and face normal.
        internal bool IntersectRay(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var t = transform;
            var box = LocalBox;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 lo = box.min, hi = box.max;
            double enter = double.NegativeInfinity, exit = double.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                double oa = o[axis], da = d[axis];
                if (Math.Abs(da) < 1e-12)
                {
                    if (oa < lo[axis] || oa > hi[axis]) return false;
                    continue;
                }
                double t1 = (lo[axis] - oa) / da, t2 = (hi[axis] - oa) / da;
                float sign = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > enter) { enter = t1; enterAxis = axis; enterSign = sign; }
                if (t2 < exit) exit = t2;
            }
            // A ray that starts inside the box does not hit it (as Unity's raycasts).
            if (enter > exit || enter < 0.0 || enter > maxDistance || enterAxis < 0) return false;
            distance = (float)enter;
            var n = Vector3.zero;
            n[enterAxis] = enterSign;
            normal = t.TransformDirection(n).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 boxCenter = Vector3.zero;
        Vector3 boxSize = Vector3.one;

        public Vector3 center { get { return boxCenter; } set { boxCenter = value; } }
        public Vector3 size { get { return boxSize; } set { boxSize = value; } }

        internal override Bounds LocalBox
        {
            get { return new Bounds(boxCenter, new Vector3(Math.Abs(boxSize.x), Math.Abs(boxSize.y), Math.Abs(boxSize.z))); }
        }
    }

    public class Rigidbody : Component
    {
        bool gravity = true;

        /// <summary>Kept only: nothing falls, as there is no simulation.</summary>
        public bool useGravity { get { return gravity; } set { gravity = value; } }
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal Vector3 hitPoint, hitNormal;
        internal float hitDistance;

        public Collider collider { get { return hitCollider; } }
        public Vector3 point { get { return hitPoint; } set { hitPoint = value; } }
        public Vector3 normal { get { return hitNormal; } set { hitNormal = value; } }
        public float distance { get { return hitDistance; } set { hitDistance = value; } }

        /// <summary>The hit Rigidbody's transform, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (hitCollider == null) return null;
                var body = hitCollider.attachedRigidbody;
                return body != null ? body.transform : hitCollider.transform;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        /// <summary>The nearest collider box the ray enters within maxDistance, on the layers of layerMask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (var hit in Hits(ray, maxDistance, layerMask))
                if (!found || hit.hitDistance < hitInfo.hitDistance) { hitInfo = hit; found = true; }
            return found;
        }

        /// <summary>Every collider box the ray enters, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Hits(ray, maxDistance, layerMask).OrderBy(h => h.hitDistance).ToArray();
        }

        internal static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            if (ray.direction.sqrMagnitude == 0f) yield break;
            foreach (Collider c in PlayerLoop.AllLiveObjects(typeof(Collider), false).ToList())
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float distance;
                Vector3 normal;
                if (!c.IntersectRay(ray, maxDistance, out distance, out normal)) continue;
                yield return new RaycastHit { hitCollider = c, hitDistance = distance, hitPoint = ray.GetPoint(distance), hitNormal = normal };
            }
        }
    }
}
