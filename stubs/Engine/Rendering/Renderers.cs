// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, MeshFilter and Mesh: stored values, world bounds, mesh data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material _material;
        bool _ownMaterial;
        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            // With nothing assigned this creates and keeps a Standard material named
            // Default-Material; Unity's sharedMaterial gives null for a renderer that has no
            // material.
            get => _material ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
            set { _material = value; _ownMaterial = false; }
        }

        public Material material
        {
            get
            {
                if (!_ownMaterial)
                {
                    Material src = sharedMaterial;
                    _material = Instantiate(src);
                    _material.name = src.name + " (Instance)";
                    _ownMaterial = true;
                }
                return _material;
            }
            set => sharedMaterial = value;
        }

        internal virtual Mesh BoundsMesh
        {
            get { MeshFilter mf = GetComponent<MeshFilter>(); return mf != null ? mf.sharedMesh : null; }
        }

        public Bounds bounds
        {
            get { Mesh m = BoundsMesh; return Collider.TransformBounds(transform, m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.one)); }
        }

        protected internal override void OnCloned(Dictionary<Object, Object> map) { _ownMaterial = false; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Mesh BoundsMesh => sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < _positions.Length) _positions[index] = position; }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        bool _ownMesh;
        public Mesh sharedMesh { get => _mesh; set { _mesh = value; _ownMesh = false; } }
        public Mesh mesh
        {
            get
            {
                if (!_ownMesh)
                {
                    Mesh src = _mesh ?? new Mesh();
                    _mesh = Instantiate(src);
                    _mesh.name = src.name + " Instance";
                    _ownMesh = true;
                }
                return _mesh;
            }
            set => sharedMesh = value;
        }
        protected internal override void OnCloned(Dictionary<Object, Object> map) { _ownMesh = false; }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        int[] _triangles = new int[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set { _triangles = (int[])value.Clone(); RecalculateBounds(); } }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public static Mesh CreateCube()
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            for (int f = 0; f < 6; f++)
            {
                int ax = f / 2;
                float s = f % 2 == 0 ? 1f : -1f;
                Vector3 N = Vector3.zero, U = Vector3.zero, V = Vector3.zero;
                N[ax] = s; U[(ax + 1) % 3] = 1f; V[(ax + 2) % 3] = 1f;
                int b = v.Count;
                for (int k = 0; k < 4; k++)
                {
                    float x = (k & 1) == 0 ? -0.5f : 0.5f, y = (k & 2) == 0 ? -0.5f : 0.5f;
                    v.Add(N * 0.5f + U * x + V * y); n.Add(N);
                }
                t.AddRange(s > 0f ? new[] { b, b + 1, b + 2, b + 2, b + 1, b + 3 } : new[] { b, b + 2, b + 1, b + 2, b + 3, b + 1 });
            }
            return new Mesh { name = "Cube", _vertices = v.ToArray(), _normals = n.ToArray(), _triangles = t.ToArray(), bounds = new Bounds(Vector3.zero, Vector3.one) };
        }
    }
}
