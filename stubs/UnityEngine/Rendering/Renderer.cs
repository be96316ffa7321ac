// Engine stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer and
// MeshFilter: nothing is drawn, but enabled, materials (with Unity's per-renderer material copy),
// sorting and sprite state are kept, and bounds are the world box of the mesh or sprite under the transform.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool enabledFlag = true;
        Material[] shared = new Material[0];
        // The copies belong to this renderer only: a clone made by Instantiate gets a fresh token (readonly
        // fields are not copied), so it makes its own copies on first use.
        readonly object selfToken = new object();
        object copiesOwner;

        int order;

        bool ownsMaterial { get { return copiesOwner == selfToken; } set { copiesOwner = value ? selfToken : null; } }

        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }

        public int sortingOrder { get { return order; } set { order = value; } }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0) shared = new Material[1];
                else shared = (Material[])shared.Clone();
                shared[0] = value;
                ownsMaterial = false;
            }
        }

        /// <summary>This renderer's own copy of its first material (made on first use, as Unity does).</summary>
        public Material material
        {
            get
            {
                MakeOwnCopies();
                return shared.Length > 0 ? shared[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { MakeOwnCopies(); return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); ownsMaterial = false; }
        }

        void MakeOwnCopies()
        {
            if (ownsMaterial) return;
            if (shared.Length == 0) shared = new Material[] { new Material { name = "Default-Material" } };
            var copies = new Material[shared.Length];
            for (int i = 0; i < shared.Length; i++)
                copies[i] = shared[i] == null ? null : new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            shared = copies;
            ownsMaterial = true;
        }

        /// <summary>The shape's box in the object's own space (a unit cube unless a subclass knows better).</summary>
        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

        /// <summary>The world-space box around the local shape as placed by the transform.</summary>
        public Bounds bounds { get { return WorldBounds(transform, LocalBounds); } }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var c = local.center;
            var e = local.extents;
            Bounds result = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var mesh = filter == null ? null : filter.sharedMesh;
                return mesh != null ? mesh.bounds : base.LocalBounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh skinMesh;

        public Mesh sharedMesh { get { return skinMesh; } set { skinMesh = value; } }

        internal override Bounds LocalBounds { get { return skinMesh != null ? skinMesh.bounds : base.LocalBounds; } }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public sealed class SpriteRenderer : Renderer
    {
        Sprite shown;
        Color tint = Color.white;
        bool flipXFlag;
        Vector2 drawSize = Vector2.one;
        bool sizeSet;
        SpriteDrawMode mode = SpriteDrawMode.Simple;

        public Sprite sprite
        {
            get { return shown; }
            set { shown = value; if (!sizeSet && value != null) drawSize = SpriteSize(value); }
        }

        public Color color { get { return tint; } set { tint = value; } }
        public bool flipX { get { return flipXFlag; } set { flipXFlag = value; } }

        /// <summary>The drawn size in local units (the sprite's own size until set; used by sliced and tiled modes).</summary>
        public Vector2 size
        {
            get { return drawSize; }
            set { drawSize = value; sizeSet = true; }
        }

        static Vector2 SpriteSize(Sprite s) { var b = s.bounds; return new Vector2(b.size.x, b.size.y); }

        internal override Bounds LocalBounds
        {
            get
            {
                if (shown == null) return new Bounds(Vector3.zero, Vector3.zero);
                var b = shown.bounds;
                if (mode != SpriteDrawMode.Simple)
                {
                    // Sliced and tiled sprites keep their pivot and stretch to the set size.
                    var s = b.size;
                    float sx = s.x == 0f ? 0f : drawSize.x / s.x, sy = s.y == 0f ? 0f : drawSize.y / s.y;
                    b = new Bounds(new Vector3(b.center.x * sx, b.center.y * sy, 0f), new Vector3(drawSize.x, drawSize.y, 0f));
                }
                var c = b.center;
                if (flipXFlag) c.x = -c.x;
                return new Bounds(c, b.size);
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh filterMesh;
        readonly object selfToken = new object();
        object meshOwner;

        bool ownsMesh { get { return meshOwner == selfToken; } set { meshOwner = value ? selfToken : null; } }

        public Mesh sharedMesh { get { return filterMesh; } set { filterMesh = value; ownsMesh = false; } }

        /// <summary>This filter's own mesh (a copy of the shared one is made on first use, as Unity does).</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownsMesh)
                {
                    var copy = new Mesh();
                    if (filterMesh != null)
                    {
                        copy.name = filterMesh.name + " Instance";
                        copy.vertices = filterMesh.vertices;
                        copy.normals = filterMesh.normals;
                        copy.uv = filterMesh.uv;
                        copy.triangles = filterMesh.triangles;
                        copy.bounds = filterMesh.bounds;
                    }
                    filterMesh = copy;
                    ownsMesh = true;
                }
                return filterMesh;
            }
            set { filterMesh = value; ownsMesh = value != null; }
        }
    }
}
