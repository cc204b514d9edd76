// Stand-in for Unity's UnityEngine.Mesh, MeshFilter and PrimitiveType (the game's engine); plain, a mesh
// keeps its vertices, normals, UVs, triangles per sub-mesh and bounds. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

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
        /// The engine's primitive of that type: a unit cube, a 0.5-radius sphere, a cylinder and a
        /// capsule 2 high and 0.5 in radius (along y), a 1 x 1 quad facing -z, a 10 x 10 plane facing +y.
        /// </summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (Primitives.TryGetValue(type, out Mesh cached) && cached != null) return cached;
            var b = new Builder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach ((Vector3 r, Vector3 u) in new[] {
                        (Vector3.right, Vector3.forward), (Vector3.right, Vector3.back), (Vector3.left, Vector3.up),
                        (Vector3.right, Vector3.up), (Vector3.forward, Vector3.up), (Vector3.back, Vector3.up) })
                        b.Quad(Vector3.Cross(u, r) * 0.5f, r * 0.5f, u * 0.5f);
                    break;
                case PrimitiveType.Quad:
                    b.Quad(Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f);
                    break;
                case PrimitiveType.Plane:
                    for (int i = 0; i < 10; i++)
                        for (int j = 0; j < 10; j++)
                            b.Quad(new Vector3(i - 4.5f, 0f, j - 4.5f), Vector3.right * 0.5f, Vector3.forward * 0.5f);
                    break;
                case PrimitiveType.Sphere:
                    b.Lathe(Rings(8, 0f), 12);
                    break;
                case PrimitiveType.Capsule:
                    b.Lathe(Rings(8, 0.5f), 12);
                    break;
                case PrimitiveType.Cylinder:
                    b.Cylinder(16);
                    break;
            }
            Mesh mesh = b.ToMesh(type.ToString());
            Primitives[type] = mesh;
            return mesh;
        }

        /// <summary>Rings from pole to pole; a capsule's upper half sits lift higher, its lower half lower.</summary>
        private static List<(float theta, float lift)> Rings(int count, float lift)
        {
            var rings = new List<(float, float)>();
            for (int i = 0; i <= count / 2; i++) rings.Add((Mathf.PI * i / count, lift));
            for (int i = lift > 0f ? count / 2 : count / 2 + 1; i <= count; i++) rings.Add((Mathf.PI * i / count, -lift));
            return rings;
        }

        private sealed class Builder
        {
            private readonly List<Vector3> _v = new List<Vector3>();
            private readonly List<Vector3> _n = new List<Vector3>();
            private readonly List<Vector2> _uv = new List<Vector2>();
            private readonly List<int> _t = new List<int>();

            private int Add(Vector3 v, Vector3 n, Vector2 uv)
            {
                _v.Add(v); _n.Add(n); _uv.Add(uv);
                return _v.Count - 1;
            }

            private void Tri(int a, int b, int c) { _t.Add(a); _t.Add(b); _t.Add(c); }

            /// <summary>A face of half-axes r and u; it faces Cross(u, r).</summary>
            public void Quad(Vector3 c, Vector3 r, Vector3 u)
            {
                Vector3 n = Vector3.Cross(u, r).normalized;
                int a = Add(c - r - u, n, new Vector2(0, 0));
                int b = Add(c - r + u, n, new Vector2(0, 1));
                int d = Add(c + r + u, n, new Vector2(1, 1));
                int e = Add(c + r - u, n, new Vector2(1, 0));
                Tri(a, b, d); Tri(a, d, e);
            }

            /// <summary>A surface of revolution of radius 0.5 about y, ring by ring from the top pole.</summary>
            public void Lathe(List<(float theta, float lift)> rings, int segments)
            {
                int start = _v.Count;
                for (int i = 0; i < rings.Count; i++)
                    for (int s = 0; s <= segments; s++)
                    {
                        float phi = 2f * Mathf.PI * s / segments;
                        float st = Mathf.Sin(rings[i].theta);
                        var n = new Vector3(st * Mathf.Cos(phi), Mathf.Cos(rings[i].theta), st * Mathf.Sin(phi));
                        Add(n * 0.5f + Vector3.up * rings[i].lift, n, new Vector2((float)s / segments, 1f - (float)i / (rings.Count - 1)));
                    }
                for (int i = 0; i + 1 < rings.Count; i++)
                    for (int s = 0; s < segments; s++)
                    {
                        int a = start + i * (segments + 1) + s, b = a + segments + 1;
                        if (i > 0) Tri(a, a + 1, b + 1);
                        if (i + 2 < rings.Count) Tri(a, b + 1, b);
                    }
            }

            /// <summary>Side and two caps, radius 0.5, y from -1 to 1.</summary>
            public void Cylinder(int segments)
            {
                int side = _v.Count;
                for (int s = 0; s <= segments; s++)
                {
                    float phi = 2f * Mathf.PI * s / segments;
                    var n = new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi));
                    Add(n * 0.5f + Vector3.up, n, new Vector2((float)s / segments, 1f));
                    Add(n * 0.5f + Vector3.down, n, new Vector2((float)s / segments, 0f));
                }
                for (int s = 0; s < segments; s++)
                {
                    int a = side + 2 * s;
                    Tri(a, a + 2, a + 3); Tri(a, a + 3, a + 1);
                }
                foreach (float y in new[] { 1f, -1f })
                {
                    var n = new Vector3(0f, y, 0f);
                    int centre = Add(n, n, new Vector2(0.5f, 0.5f));
                    for (int s = 0; s < segments; s++)
                    {
                        float p0 = 2f * Mathf.PI * s / segments, p1 = 2f * Mathf.PI * (s + 1) / segments;
                        int a = Add(new Vector3(Mathf.Cos(p0) * 0.5f, y, Mathf.Sin(p0) * 0.5f), n, new Vector2(0.5f + Mathf.Cos(p0) * 0.5f, 0.5f + Mathf.Sin(p0) * 0.5f));
                        int b = Add(new Vector3(Mathf.Cos(p1) * 0.5f, y, Mathf.Sin(p1) * 0.5f), n, new Vector2(0.5f + Mathf.Cos(p1) * 0.5f, 0.5f + Mathf.Sin(p1) * 0.5f));
                        if (y > 0f) Tri(centre, b, a); else Tri(centre, a, b);
                    }
                }
            }

            public Mesh ToMesh(string name)
            {
                var mesh = new Mesh { name = name };
                mesh.SetVertices(_v);
                mesh.SetNormals(_n);
                mesh.SetUVs(0, _uv);
                mesh.SetTriangles(_t, 0);
                return mesh;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
