// Stand-in for Unity's UnityEngine.Mesh, MeshFilter and PrimitiveType (the game's engine); plain, a mesh
// keeps its vertices, normals, UVs, triangles per sub-mesh and bounds; a built-in primitive is only its
// bounds. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Cylinder = 2, Cube = 3 }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        /// <summary>False once UploadMeshData(true) ran: the data is then gone from the CPU side.</summary>
        public bool isReadable { get; private set; } = true;
        public Bounds bounds { get; set; }

        /// <summary>An unreadable mesh gives empty arrays, as the engine does (after an error).</summary>
        private T[] Read<T>(T[] data) => isReadable ? (T[])data.Clone() : new T[0];

        public Vector3[] vertices { get => Read(_vertices); set => _vertices = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => Read(_uv); set => _uv = (Vector2[])value.Clone(); }

        /// <summary>All sub-meshes' triangles; setting makes one sub-mesh of them.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] t in _subMeshes) all.AddRange(t);
                return Read(all.ToArray());
            }
            set
            {
                _subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count > value) _subMeshes.RemoveAt(_subMeshes.Count - 1);
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "the stand-in keeps UV channel 0 only");
            _uv = uvs.ToArray();
        }

        public int[] GetTriangles(int submesh) => Read(_subMeshes[submesh]);

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count)
                throw new ArgumentOutOfRangeException(nameof(submesh), "Failed setting triangles. Submesh index is out of bounds.");
            _subMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        /// <summary>Frees the CPU copy when asked to; afterwards isReadable is false.</summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable) isReadable = false;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (Vector3 v in _vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            var b = new Bounds();
            b.SetMinMax(lo, hi);
            bounds = b;
        }

        /// <summary>Area-weighted face normals summed per vertex; a clockwise triangle faces the viewer.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (int[] t in _subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = _vertices[t[i]];
                    Vector3 face = Vector3.Cross(_vertices[t[i + 1]] - a, _vertices[t[i + 2]] - a);
                    n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        protected internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._uv = (Vector2[])_uv.Clone();
            copy._subMeshes = _subMeshes.ConvertAll(t => (int[])t.Clone());
            return copy;
        }

        // ---- built-in primitive meshes, shared like the engine's own (for GameObject.CreatePrimitive)

        private static readonly Dictionary<PrimitiveType, Mesh> Primitives = new Dictionary<PrimitiveType, Mesh>();

        /// <summary>
        /// The engine's primitive of that type, as far as its callers read it: a mesh with no
        /// vertices whose bounds are the primitive's box, 1 x 1 x 1 for the cube and the sphere
        /// (diameter 1), 1 x 2 x 1 for the cylinder (along y).
        /// </summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (Primitives.TryGetValue(type, out Mesh cached) && cached != null) return cached;
            Vector3 size = type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            Primitives[type] = mesh;
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
