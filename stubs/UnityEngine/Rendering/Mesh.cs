// Engine stand-in for UnityEngine.Mesh: vertex, uv, normal and triangle arrays, with normals and
// bounds recalculated from them on request.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0];
        Vector3[] meshNormals = new Vector3[0];
        Vector2[] meshUv = new Vector2[0];
        int[] meshTriangles = new int[0];
        Bounds meshBounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            // This stub takes any array, even one with fewer vertices than the current triangles
            // reference, where Unity logs an error and refuses it.
            set { meshVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        internal Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])meshUv.Clone(); }
            set
            {
                if (value != null && value.Length != 0 && value.Length != meshVertices.Length)
                {
                    Debug.LogError("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                meshUv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
            }
        }

        public int[] triangles
        {
            get { return (int[])meshTriangles.Clone(); }
            set
            {
                if (value == null) { meshTriangles = new int[0]; return; }
                if (value.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                foreach (var i in value)
                    if (i < 0 || i >= meshVertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                meshTriangles = (int[])value.Clone();
            }
        }

        public Bounds bounds { get { return meshBounds; } set { meshBounds = value; } }

        /// <summary>Vertex normals: the area-weighted sum of the normals of the triangles that use each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[meshVertices.Length];
            for (int t = 0; t + 2 < meshTriangles.Length; t += 3)
            {
                int a = meshTriangles[t], b = meshTriangles[t + 1], c = meshTriangles[t + 2];
                var face = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            meshNormals = n;
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0) { meshBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(meshVertices[0], Vector3.zero);
            for (int i = 1; i < meshVertices.Length; i++) b.Encapsulate(meshVertices[i]);
            meshBounds = b;
        }
    }
}
