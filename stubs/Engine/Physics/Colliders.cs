// Stand-in for Unity's Collider, BoxCollider, SphereCollider, MeshCollider and PhysicMaterial: shapes are world AABBs or spheres;
// a box is also an oriented box against spheres and rays (tracks are turned -30 degrees in play).

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Bounds bounds => Box;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        internal abstract Bounds Box { get; }
        internal virtual bool HasShape => true;
        internal virtual bool IsSphere => false;
        internal virtual Vector3 SphereCenter => Box.center;
        internal virtual float SphereRadius => 0f;

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds b = new Bounds(t.TransformPoint(c - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds Box => TransformBounds(transform, new Bounds(center, size));

        // The box in world space: its centre, rotation and half size (no shear).
        internal void Oriented(out Vector3 c, out Quaternion q, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            q = transform.rotation;
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool IsSphere => true;
        internal override Vector3 SphereCenter => transform.TransformPoint(center);
        internal override float SphereRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
        internal override Bounds Box => new Bounds(SphereCenter, Vector3.one * (2f * SphereRadius));
    }

    public class MeshCollider : Collider
    {
        Mesh _mesh;
        bool _meshSet;
        public Mesh sharedMesh
        {
            get
            {
                if (_meshSet) return _mesh;
                MeshFilter mf = GetComponent<MeshFilter>();
                return mf != null ? mf.sharedMesh : null;
            }
            set { _mesh = value; _meshSet = true; }
        }
        internal override bool HasShape => sharedMesh != null;
        /// <summary>
        /// The mesh collides as its world AABB; Unity collides against the mesh triangles
        /// themselves.
        /// </summary>
        internal override Bounds Box => sharedMesh != null ? TransformBounds(transform, sharedMesh.bounds) : new Bounds(transform.position, Vector3.zero);
    }
}
