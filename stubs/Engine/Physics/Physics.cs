// Stand-in for Unity's Physics: queries against collider AABBs/spheres, a plain rigidbody step with push-out contacts (loose bodies pushed along by mass), and trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody r = rigidbody;
                if (r != null) return r.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 p, Vector3 n, float s, Collider a, Collider b) { point = p; normal = n; separation = s; thisCollider = a; otherCollider = b; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float separation { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static float bounceThreshold { get; set; } = 2f;
        const float Skin = 0.001f;

        struct Contact { public ContactPoint cp; public Vector3 rv; }
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), Contact> collisionPairs = new Dictionary<(Collider, Collider), Contact>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (RaycastHit h in Hits(ray, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Hits(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                if (n >= results.Length) break;
                Vector3 sc = c.SphereCenter;
                Bounds b = c.bounds;
                // Colliders that are not spheres are measured against their world AABB, so a
                // rotated box overlaps more space here than in Unity, which tests the box at its
                // true orientation.
                float d = c.IsSphere ? SegmentDistance(point0, point1, p => Vector3.Distance(p, sc)) - c.SphereRadius : SegmentDistance(point0, point1, p => BoxDistance(p, b));
                if (d <= radius) results[n++] = c;
            }
            return n;
        }

        static List<Collider> Query(int mask, QueryTriggerInteraction q) => EngineLoop.Active<Collider>().Where(c => c.enabled && c.HasShape && (mask & (1 << c.gameObject.layer)) != 0
            && (!c.isTrigger || (q == QueryTriggerInteraction.UseGlobal ? queriesHitTriggers : q == QueryTriggerInteraction.Collide))).ToList();

        static IEnumerable<RaycastHit> Hits(Ray ray, float max, int mask, QueryTriggerInteraction q)
        {
            Vector3 o = ray.origin, d = ray.direction.normalized;
            if (d == Vector3.zero) yield break;
            foreach (Collider c in Query(mask, q))
                if (RayShape(c, o, d, out float t, out Vector3 n) && t <= max)
                    yield return new RaycastHit { m_Collider = c, point = o + d * t, normal = n, distance = t };
        }

        static bool RayShape(Collider c, Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if (c.IsSphere)
            {
                Vector3 oc = o - c.SphereCenter;
                float r = c.SphereRadius, b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
                if (cc <= 0f || disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                if (t < 0f) return false;
                n = (o + d * t - c.SphereCenter).normalized;
                return true;
            }
            Bounds box = c.bounds;
            Quaternion q = Quaternion.identity;
            if (c is BoxCollider bc)
            {
                bc.Oriented(out Vector3 bcc, out q, out Vector3 half);
                Quaternion iq = Quaternion.Inverse(q);
                o = iq * (o - bcc);
                d = iq * d;
                box = new Bounds(Vector3.zero, half * 2f);
            }
            Vector3 mn = box.min, mx = box.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i], s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
            }
            if (axis < 0 || tmin > tmax || tmin < 0f) return false;
            t = tmin;
            n[axis] = sign;
            n = q * n;
            return true;
        }

        static float BoxDistance(Vector3 p, Bounds b) => Vector3.Distance(p, Vector3.Max(b.min, Vector3.Min(b.max, p)));

        static float SegmentDistance(Vector3 a, Vector3 b, Func<Vector3, float> dist)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (dist(Vector3.Lerp(a, b, m1)) <= dist(Vector3.Lerp(a, b, m2))) hi = m2; else lo = m1;
            }
            return dist(Vector3.Lerp(a, b, (lo + hi) * 0.5f));
        }

        // Overlap depth of a into b (positive when penetrating); n pushes a out of b, p is the contact point on b.
        static float Depth(Collider a, Collider b, out Vector3 n, out Vector3 p)
        {
            if (a.IsSphere && b.IsSphere)
            {
                Vector3 d = a.SphereCenter - b.SphereCenter;
                float m = d.magnitude;
                n = m > 1e-6f ? d / m : Vector3.up;
                p = b.SphereCenter + n * b.SphereRadius;
                return a.SphereRadius + b.SphereRadius - m;
            }
            if (a.IsSphere) return b is BoxCollider bb ? SphereObb(a.SphereCenter, a.SphereRadius, bb, out n, out p) : SphereBox(a.SphereCenter, a.SphereRadius, Box(b), out n, out p);
            Bounds A = Box(a);
            if (b.IsSphere)
            {
                float s = a is BoxCollider ab ? SphereObb(b.SphereCenter, b.SphereRadius, ab, out n, out p) : SphereBox(b.SphereCenter, b.SphereRadius, A, out n, out p);
                p -= n * s;
                n = -n;
                return s;
            }
            Bounds B = Box(b);
            float best = float.MaxValue;
            n = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float up = B.max[i] - A.min[i], down = A.max[i] - B.min[i];
                if (up < best) { best = up; n = Vector3.zero; n[i] = 1f; }
                if (down < best) { best = down; n = Vector3.zero; n[i] = -1f; }
            }
            p = Vector3.Max(B.min, Vector3.Min(B.max, A.center));
            return best;
        }

        // The sphere against the box in the box's own frame, turned back to the world.
        static float SphereObb(Vector3 c, float r, BoxCollider b, out Vector3 n, out Vector3 p)
        {
            b.Oriented(out Vector3 bc, out Quaternion q, out Vector3 half);
            float d = SphereBox(Quaternion.Inverse(q) * (c - bc), r, new Bounds(Vector3.zero, half * 2f), out n, out p);
            n = q * n;
            p = bc + q * p;
            return d;
        }

        static float SphereBox(Vector3 c, float r, Bounds b, out Vector3 n, out Vector3 p)
        {
            Vector3 mn = b.min, mx = b.max;
            p = Vector3.Max(mn, Vector3.Min(mx, c));
            Vector3 d = c - p;
            float m = d.magnitude;
            if (m > 1e-6f) { n = d / m; return r - m; }
            float best = float.MaxValue;
            n = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                if (mx[i] - c[i] < best) { best = mx[i] - c[i]; n = Vector3.zero; n[i] = 1f; }
                if (c[i] - mn[i] < best) { best = c[i] - mn[i]; n = Vector3.zero; n[i] = -1f; }
            }
            p = c + n * best;
            return r + best;
        }

        static Vector3 Mask(Vector3 v, RigidbodyConstraints k) => new Vector3(
            (k & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
            (k & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
            (k & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);

        static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        static Dictionary<Collider, Bounds> boxes;
        static Bounds Box(Collider c) => boxes != null && boxes.TryGetValue(c, out Bounds b) ? b : c.bounds;

        static float Friction(PhysicMaterial m) => m != null ? m.dynamicFriction : 0.6f;
        static float Bounce(PhysicMaterial m) => m != null ? m.bounciness : 0f;

        /// <summary>
        /// Contacts and trigger pairs are found with no layer test at all, so any two layers meet;
        /// Unity skips pairs that its layer collision matrix turns off.
        /// </summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            var owner = new Dictionary<Collider, Rigidbody>();
            foreach (Collider c in EngineLoop.Active<Collider>())
                if (c.enabled && c.HasShape) owner[c] = c.attachedRigidbody;
            List<Collider> cols = owner.Keys.ToList();
            boxes = new Dictionary<Collider, Bounds>();
            foreach (Collider c in cols) boxes[c] = c.bounds;
            List<Rigidbody> bodies = EngineLoop.Active<Rigidbody>().ToList();
            var contacts = new Dictionary<(Collider, Collider), Contact>();
            foreach (Rigidbody rb in bodies)
                if (!rb.isKinematic) Step(rb, dt, cols, owner, contacts);

            var triggers = new HashSet<(Collider, Collider)>();
            foreach (Collider a in cols)
            {
                Rigidbody ra = owner[a];
                if (ra == null) continue;
                Bounds near = boxes[a];
                near.Expand(0.01f);
                foreach (Collider b in cols)
                    if ((a.isTrigger || b.isTrigger) && owner[b] != ra && boxes[b].Intersects(near) && Depth(a, b, out _, out _) > -1e-4f) triggers.Add(Key(a, b));
            }
            boxes = null;

            var oldTriggers = triggerPairs;
            var oldCollisions = collisionPairs;
            triggerPairs = triggers;
            collisionPairs = contacts;
            foreach (var p in triggers)
            {
                string m = oldTriggers.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Deliver(p.Item1, m, p.Item2);
                Deliver(p.Item2, m, p.Item1);
            }
            foreach (var p in oldTriggers)
                if (!triggers.Contains(p) && owner.ContainsKey(p.Item1) && owner.ContainsKey(p.Item2))
                {
                    Deliver(p.Item1, "OnTriggerExit", p.Item2);
                    Deliver(p.Item2, "OnTriggerExit", p.Item1);
                }
            foreach (var kv in contacts)
            {
                string m = oldCollisions.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                ContactPoint cp = kv.Value.cp;
                Deliver(kv.Key.Item1, m, new Collision { collider = kv.Key.Item2, contacts = new[] { cp }, relativeVelocity = kv.Value.rv });
                Deliver(kv.Key.Item2, m, new Collision { collider = kv.Key.Item1, relativeVelocity = -kv.Value.rv,
                    contacts = new[] { new ContactPoint(cp.point, -cp.normal, cp.separation, cp.otherCollider, cp.thisCollider) } });
            }
            foreach (var p in oldCollisions.Keys)
                if (!contacts.ContainsKey(p) && owner.ContainsKey(p.Item1) && owner.ContainsKey(p.Item2))
                {
                    Deliver(p.Item1, "OnCollisionExit", new Collision { collider = p.Item2, contacts = new ContactPoint[0] });
                    Deliver(p.Item2, "OnCollisionExit", new Collision { collider = p.Item1, contacts = new ContactPoint[0] });
                }
        }

        static void Deliver(Collider c, string message, object arg)
        {
            if (c == null) return;
            GameObject go = c.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static void Step(Rigidbody rb, float dt, List<Collider> cols, Dictionary<Collider, Rigidbody> owner, Dictionary<(Collider, Collider), Contact> contacts)
        {
            RigidbodyConstraints k = rb.constraints;
            Transform tr = rb.transform;
            Vector3 v = rb.velocity + rb.pendingVelocity + rb.pendingAcceleration * dt;
            rb.pendingVelocity = rb.pendingAcceleration = Vector3.zero;
            if (rb.useGravity) v += gravity * dt;
            v = Mask(v * (1f / (1f + rb.drag * dt)), k);

            Vector3 w = rb.angularVelocity;
            // Rotation stops only when all three rotation freezes are set, so a single frozen axis
            // is ignored here; Unity holds that axis fixed.
            if ((k & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation) w = Vector3.zero;
            if (w != Vector3.zero)
            {
                w *= 1f / (1f + rb.angularDrag * dt);
                tr.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * tr.rotation;
            }
            rb.angularVelocity = w;

            List<Collider> own = cols.Where(c => owner[c] == rb && !c.isTrigger).ToList();
            float size = 1f;
            Bounds swept = new Bounds(tr.position, Vector3.zero);
            foreach (Collider c in own)
            {
                Bounds b = boxes[c];
                boxes.Remove(c);
                Vector3 s = b.size;
                size = Mathf.Min(size, c.IsSphere ? c.SphereRadius : Mathf.Min(s.x, Mathf.Min(s.y, s.z)));
                swept.Encapsulate(b);
                b.center += v * dt;
                swept.Encapsulate(b);
            }
            swept.Expand(0.05f);
            List<Collider> near = cols.Where(c => !c.isTrigger && owner[c] != rb && boxes[c].Intersects(swept)).ToList();
            int steps = Mathf.Clamp(Mathf.CeilToInt(v.magnitude * dt / Mathf.Max(size * 0.5f, 0.005f)), 1, 32);
            float h = dt / steps;
            for (int s = 0; s < steps; s++)
            {
                tr.position += v * h;
                foreach (Collider a in own)
                    foreach (Collider b in near)
                    {
                        float d = Depth(a, b, out Vector3 n, out Vector3 p);
                        if (d <= -Skin) continue;
                        var key = Key(a, b);
                        // Only the first contact of each pair in a frame is kept, so
                        // Collision.contacts holds a single point, where Unity can report several.
                        if (!contacts.ContainsKey(key))
                        {
                            Vector3 ov = owner[b] != null ? owner[b].velocity : Vector3.zero;
                            contacts[key] = key.Item1 == a ? new Contact { cp = new ContactPoint(p, n, -d, a, b), rv = ov - v }
                                : new Contact { cp = new ContactPoint(p, -n, -d, b, a), rv = v - ov };
                        }
                        if (d <= 0f) continue;
                        tr.position += Mask(n * d, k);
                        // A loose rigidbody is pushed along: the two share the impulse by their masses.
                        Rigidbody ob = owner[b] != null && !owner[b].isKinematic ? owner[b] : null;
                        float vn = Vector3.Dot(v - (ob != null ? ob.velocity : Vector3.zero), n);
                        if (vn >= 0f) continue;
                        float e = -vn < bounceThreshold ? 0f : (Bounce(a.sharedMaterial) + Bounce(b.sharedMaterial)) * 0.5f;
                        float share = ob != null ? ob.mass / (rb.mass + ob.mass) : 1f;
                        // Contacts change only linear velocity, never angularVelocity, so a body
                        // struck off centre does not start to spin as it would in Unity.
                        v -= (1f + e) * vn * share * n;
                        if (ob != null) ob.velocity = Mask(ob.velocity + (1f + e) * vn * (1f - share) * n, ob.constraints);
                        // Friction acts only on contacts whose normal points mostly up, and it
                        // uses dynamicFriction alone; Unity applies friction on every contact and
                        // uses staticFriction for bodies at rest.
                        if (n.y > 0.5f)
                        {
                            Vector3 vt = v - Vector3.Dot(v, n) * n;
                            float m = vt.magnitude, drop = (Friction(a.sharedMaterial) + Friction(b.sharedMaterial)) * 0.5f * -vn;
                            if (m > 0f) v -= vt * (Mathf.Min(drop, m) / m);
                        }
                        v = Mask(v, k);
                    }
            }
            rb.velocity = v;
            foreach (Collider c in cols) if (owner[c] == rb) boxes[c] = c.bounds;
        }
    }
}
