// Stand-in for the engine's 2D physics: colliders, queries, rigidbodies moving against static colliders,
// and the collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    [Serializable]
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || ((1 << c.gameObject.layer) & layerMask.value) != 0);
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
        public GameObject gameObject => collider ? collider.gameObject : null;
        public Transform transform => collider ? collider.transform : null;
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
        public Vector2 relativeVelocity { get; internal set; }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        /// <summary>
        /// Only x and y are tested, so a point at any z counts as inside, whereas Unity's
        /// Bounds.Contains also checks the z range.
        /// </summary>
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] internal bool m_isTrigger;
        [SerializeField] internal Vector2 m_offset;
        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }
        public Vector2 offset { get { return m_offset; } set { m_offset = value; } }
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
        public Rigidbody2D attachedRigidbody => transform.GetComponentInParent<Rigidbody2D>();
        internal override void OnAdded() => Physics2D.s_colliders.Add(this);
        internal override void OnRemoved() => Physics2D.s_colliders.Remove(this);
        internal bool Live => !m_destroyed && enabled && gameObject.activeInHierarchy;

        /// <summary>The outline in world space; closed for areas, open for edges.</summary>
        internal abstract List<Vector2> WorldPoints(out bool closed);
        internal virtual float WorldRadius => 0f;

        public virtual bool OverlapPoint(Vector2 p)
        {
            List<Vector2> pts = WorldPoints(out bool closed);
            if (!closed) return Geometry.DistanceToChain(p, pts, false, out _) <= WorldRadius + 1e-4f;
            return Geometry.Inside(p, pts);
        }

        public virtual Vector2 ClosestPoint(Vector2 p)
        {
            if (OverlapPoint(p)) return p;
            List<Vector2> pts = WorldPoints(out bool closed);
            Geometry.DistanceToChain(p, pts, closed, out Vector2 q);
            return q;
        }

        /// <summary>Distance from a point to the shape (0 inside) and the nearest surface point.</summary>
        internal virtual float Distance(Vector2 p, out Vector2 q)
        {
            List<Vector2> pts = WorldPoints(out bool closed);
            float d = Geometry.DistanceToChain(p, pts, closed, out q);
            if (closed && Geometry.Inside(p, pts)) return -d;
            return d - WorldRadius;
        }

        internal virtual bool Raycast(Vector2 o, Vector2 dir, float max, out float t, out Vector2 normal)
        {
            List<Vector2> pts = WorldPoints(out bool closed);
            if (closed && Geometry.Inside(o, pts)) { t = 0; normal = -dir; return true; }
            return Geometry.RayChain(o, dir, max, pts, closed, out t, out normal);
        }

        public Bounds bounds
        {
            get
            {
                List<Vector2> pts = WorldPoints(out _);
                Vector2 min = pts[0], max = pts[0];
                foreach (Vector2 p in pts) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
                float r = WorldRadius;
                min -= new Vector2(r, r);
                max += new Vector2(r, r);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float m_radius = 0.5f;
        public float radius { get { return m_radius; } set { m_radius = value; } }
        internal Vector2 Center => transform.TransformPoint(m_offset);
        internal override float WorldRadius { get { Vector3 s = transform.lossyScale; return m_radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override List<Vector2> WorldPoints(out bool closed) { closed = false; return new List<Vector2> { Center }; }
        public override bool OverlapPoint(Vector2 p) => (p - Center).magnitude <= WorldRadius;
        internal override float Distance(Vector2 p, out Vector2 q)
        {
            Vector2 c = Center, d = p - c;
            float m = d.magnitude;
            q = m < 1e-6f ? c + new Vector2(0, WorldRadius) : c + d / m * WorldRadius;
            return m - WorldRadius;
        }
        public override Vector2 ClosestPoint(Vector2 p) { if (OverlapPoint(p)) return p; Distance(p, out Vector2 q); return q; }
        internal override bool Raycast(Vector2 o, Vector2 dir, float max, out float t, out Vector2 normal)
        {
            Vector2 c = Center, oc = o - c;
            float r = WorldRadius;
            t = 0; normal = -dir;
            if (oc.sqrMagnitude <= r * r) return true;
            float b = Vector2.Dot(oc, dir), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0 || t > max) return false;
            normal = (o + dir * t - c).normalized;
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 m_size = Vector2.one;
        public Vector2 size { get { return m_size; } set { m_size = value; } }
        /// <summary>
        /// This is stored but never read, because WorldPoints and WorldRadius ignore it and the box
        /// keeps its sharp outline, whereas in Unity a positive edgeRadius rounds the corners and
        /// grows the box outward by that radius.
        /// </summary>
        public float edgeRadius { get; set; }
        internal override List<Vector2> WorldPoints(out bool closed)
        {
            closed = true;
            Vector2 h = m_size * 0.5f;
            return new List<Vector2>
            {
                transform.TransformPoint(m_offset + new Vector2(-h.x, -h.y)), transform.TransformPoint(m_offset + new Vector2(h.x, -h.y)),
                transform.TransformPoint(m_offset + new Vector2(h.x, h.y)), transform.TransformPoint(m_offset + new Vector2(-h.x, h.y)),
            };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] internal Vector2[] m_points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public Vector2[] points { get { return m_points; } set { m_points = value; } }
        /// <summary>
        /// The index is ignored and the single outline comes back for any value, whereas Unity's
        /// PolygonCollider2D can hold several paths and returns the one at that index.
        /// </summary>
        public Vector2[] GetPath(int index) => m_points;
        internal override List<Vector2> WorldPoints(out bool closed)
        {
            closed = true;
            List<Vector2> l = new List<Vector2>();
            foreach (Vector2 p in m_points) l.Add(transform.TransformPoint(p + m_offset));
            return l;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] internal Vector2[] m_points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        [SerializeField] internal float m_edgeRadius;
        public Vector2[] points { get { return m_points; } set { m_points = value; } }
        public float edgeRadius { get { return m_edgeRadius; } set { m_edgeRadius = value; } }
        internal override float WorldRadius => m_edgeRadius;
        internal override List<Vector2> WorldPoints(out bool closed)
        {
            closed = false;
            List<Vector2> l = new List<Vector2>();
            foreach (Vector2 p in m_points) l.Add(transform.TransformPoint(p + m_offset));
            return l;
        }
    }

    internal static class Geometry
    {
        internal static bool Inside(Vector2 p, List<Vector2> poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) inside = !inside;
            }
            return inside;
        }

        internal static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            float t = len < 1e-12f ? 0 : Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        internal static float DistanceToChain(Vector2 p, List<Vector2> pts, bool closed, out Vector2 nearest)
        {
            nearest = pts[0];
            float best = (p - pts[0]).magnitude;
            int n = closed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < n; i++)
            {
                Vector2 q = ClosestOnSegment(p, pts[i], pts[(i + 1) % pts.Count]);
                float d = (p - q).magnitude;
                if (d < best) { best = d; nearest = q; }
            }
            return best;
        }

        internal static bool RayChain(Vector2 o, Vector2 dir, float max, List<Vector2> pts, bool closed, out float best, out Vector2 normal)
        {
            best = float.MaxValue;
            normal = Vector2.zero;
            int n = closed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = pts[i], b = pts[(i + 1) % pts.Count], e = b - a;
                float den = dir.x * e.y - dir.y * e.x;
                if (Math.Abs(den) < 1e-9f) continue;
                Vector2 ao = a - o;
                float t = (ao.x * e.y - ao.y * e.x) / den;
                float s = (ao.x * dir.y - ao.y * dir.x) / den;
                if (t < 0 || t > max || s < 0 || s > 1 || t >= best) continue;
                best = t;
                Vector2 nrm = new Vector2(-e.y, e.x).normalized;
                normal = Vector2.Dot(nrm, dir) > 0 ? -nrm : nrm;
            }
            return best <= max;
        }
    }

    public static class Physics2D
    {
        internal static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        static readonly Dictionary<(Collider2D, Collider2D), Vector2> s_contacts = new Dictionary<(Collider2D, Collider2D), Vector2>();
        static readonly HashSet<(Collider2D, Collider2D)> s_triggers = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();

        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        internal static void Clear() { s_colliders.Clear(); s_bodies.Clear(); s_contacts.Clear(); s_triggers.Clear(); s_ignoredLayers.Clear(); }

        /// <summary>The layer collision matrix: colliders on two ignored layers neither touch nor trigger; queries are not affected.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            // Nothing here removes a pair again, so it stays ignored until Clear, whereas Unity's
            // overload with an ignore flag can turn a pair back on.
            s_ignoredLayers.Add((layer1, layer2));
            s_ignoredLayers.Add((layer2, layer1));
        }

        static bool Ignored(Collider2D a, Collider2D b) => s_ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer));

        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero) return hits;
            // Rays are cut at 1e6 units, so a collider farther away is never hit, whereas Unity
            // casts an unbounded ray.
            if (float.IsInfinity(distance) || distance > 1e6f) distance = 1e6f;
            foreach (Collider2D c in s_colliders.ToArray())
            {
                if (!c.Live || !accept(c)) continue;
                if (!queriesStartInColliders && c.OverlapPoint(origin)) continue;
                if (c.Raycast(origin, dir, distance, out float t, out Vector2 n))
                {
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * t, normal = n, distance = t, fraction = distance > 0 ? t / distance : 0 });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool InMask(Collider2D c, int mask) => ((1 << c.gameObject.layer) & mask) != 0;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = Cast(origin, direction, distance, c => InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger));
            return hits.Count > 0 ? hits[0] : default;
        }
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D filter, List<RaycastHit2D> results, float distance = float.PositiveInfinity)
        {
            results.Clear();
            results.AddRange(Cast(origin, direction, distance, filter.Accepts));
            return results.Count;
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, direction, distance, c => InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger)).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in s_colliders.ToArray())
            {
                if (c.Live && InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger) && c.OverlapPoint(point)) return c;
            }
            return null;
        }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in s_colliders.ToArray())
            {
                if (c.Live && InMask(c, layerMask) && (queriesHitTriggers || !c.isTrigger) && c.Distance(point, out _) <= radius) return c;
            }
            return null;
        }
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D filter, List<Collider2D> results)
        {
            results.Clear();
            foreach (Collider2D c in s_colliders.ToArray())
            {
                if (c.Live && filter.Accepts(c) && c.Distance(point, out _) <= radius) results.Add(c);
            }
            return results.Count;
        }

        /// <summary>
        /// Each moving body's collider is treated as a circle, centred on its bounds with the
        /// smaller half-extent as radius, whereas Unity collides the true shapes. For example, a 2
        /// × 1 box gets radius 0.5, so its long ends can sink into walls.
        /// </summary>
        static float Radius(Collider2D c) { Bounds b = c.bounds; return Math.Min(b.extents.x, b.extents.y); }
        static Vector2 Center(Collider2D c) => c is CircleCollider2D cc ? cc.Center : (Vector2)c.bounds.center;

        /// <summary>One fixed step: bodies move, dynamic ones are pushed out of static colliders, then the messages go out.</summary>
        internal static void Simulate(float dt)
        {
            Dictionary<(Collider2D, Collider2D), Vector2> contacts = new Dictionary<(Collider2D, Collider2D), Vector2>();
            Dictionary<(Collider2D, Collider2D), Vector2> normals = new Dictionary<(Collider2D, Collider2D), Vector2>();
            List<Collider2D> live = s_colliders.FindAll(c => c.Live);
            foreach (Rigidbody2D rb in s_bodies.ToArray())
            {
                if (rb.m_destroyed || !rb.gameObject.activeInHierarchy || !rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                // Kinematic bodies only move and are never tested against other colliders, so they
                // produce no contacts. In Unity, dynamic bodies still collide with them.
                if (rb.bodyType == RigidbodyType2D.Kinematic) { rb.Move(dt); continue; }
                if (!rb.m_awake)
                {
                    foreach (var kv in s_contacts)
                    {
                        if (kv.Key.Item1.attachedRigidbody == rb && kv.Key.Item1.Live && kv.Key.Item2.Live) { contacts[kv.Key] = kv.Value; normals[kv.Key] = Vector2.up; }
                    }
                    continue;
                }
                rb.m_velocity += gravity * rb.gravityScale * dt;
                rb.m_velocity *= 1f / (1f + rb.drag * dt);
                rb.m_angularVelocity *= 1f / (1f + rb.angularDrag * dt);
                rb.Move(dt);
                foreach (Collider2D own in live)
                {
                    if (own.isTrigger || own.attachedRigidbody != rb) continue;
                    foreach (Collider2D other in live)
                    {
                        // Only colliders with no rigidbody act as obstacles, so two dynamic bodies
                        // pass through each other, whereas in Unity they collide.
                        if (other.isTrigger || other.attachedRigidbody != null || Ignored(own, other)) continue;
                        Vector2 c = Center(own);
                        float r = Radius(own);
                        float d = other.Distance(c, out Vector2 q);
                        if (d > r + 0.01f) continue;
                        Vector2 n = d < 0 ? (q - c).normalized : (c - q).normalized;
                        if (n == Vector2.zero) n = Vector2.up;
                        float push = d < 0 ? r - d : r - d;
                        if (push > 0) rb.transform.position += (Vector3)(n * push);
                        float vn = Vector2.Dot(rb.m_velocity, n);
                        // Mass is never used, and the moving collider's own bounciness and
                        // friction are never read; only the obstacle's values count, whereas Unity
                        // combines the values of both colliders.
                        if (vn < 0) rb.m_velocity -= n * vn * (1f + other.bounciness);
                        Vector2 tangent = new Vector2(n.y, -n.x);
                        // Friction here damps the sliding speed by 1 − 0.5·friction·dt each step
                        // rather than applying Unity's contact friction. For example, friction 0.4
                        // at dt 0.02 keeps 99.6% of the sliding speed per step.
                        float vt = Vector2.Dot(rb.m_velocity, tangent) * (1f - 0.5f * other.friction * dt);
                        rb.m_velocity = n * Vector2.Dot(rb.m_velocity, n) + tangent * vt;
                        if (own is CircleCollider2D && r > 0 && (rb.constraints & RigidbodyConstraints2D.FreezeRotation) == 0) rb.m_angularVelocity = vt / r * Mathf.Rad2Deg;
                        contacts[(own, other)] = q;
                        normals[(own, other)] = n;
                    }
                }
                rb.UpdateSleep(dt);
            }
            foreach (var kv in contacts)
            {
                Collision2D col = MakeCollision(kv.Key.Item2, kv.Key.Item1, kv.Value, normals[kv.Key]);
                Collision2D back = MakeCollision(kv.Key.Item1, kv.Key.Item2, kv.Value, -normals[kv.Key]);
                string msg = s_contacts.ContainsKey(kv.Key) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                Send(kv.Key.Item1, msg, col);
                Send(kv.Key.Item2, msg, back);
            }
            foreach (var kv in s_contacts)
            {
                if (contacts.ContainsKey(kv.Key)) continue;
                Send(kv.Key.Item1, "OnCollisionExit2D", MakeCollision(kv.Key.Item2, kv.Key.Item1, kv.Value, Vector2.zero));
                Send(kv.Key.Item2, "OnCollisionExit2D", MakeCollision(kv.Key.Item1, kv.Key.Item2, kv.Value, Vector2.zero));
            }
            s_contacts.Clear();
            foreach (var kv in contacts) s_contacts[kv.Key] = kv.Value;
            Triggers(live);
        }

        static Collision2D MakeCollision(Collider2D other, Collider2D own, Vector2 point, Vector2 normal)
        {
            Rigidbody2D rb = own ? own.attachedRigidbody : null;
            return new Collision2D
            {
                collider = other,
                otherCollider = own,
                relativeVelocity = rb != null ? rb.m_velocity : Vector2.zero,
                contacts = new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = own } },
            };
        }

        static void Triggers(List<Collider2D> live)
        {
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D t in live)
            {
                if (!t.isTrigger) continue;
                Rigidbody2D trb = t.attachedRigidbody;
                foreach (Collider2D o in live)
                {
                    if (o == t) continue;
                    Rigidbody2D orb = o.attachedRigidbody;
                    if (trb == null && orb == null) continue;
                    if (trb != null && trb == orb) continue;
                    if (o.isTrigger && now.Contains((o, t))) continue;
                    if (Ignored(t, o) || !Overlaps(t, o)) continue;
                    now.Add((t, o));
                }
            }
            foreach (var pair in now)
            {
                string msg = s_triggers.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(pair.Item1, msg, pair.Item2);
                Send(pair.Item2, msg, pair.Item1);
            }
            foreach (var pair in s_triggers)
            {
                if (now.Contains(pair)) continue;
                Send(pair.Item1, "OnTriggerExit2D", pair.Item2);
                Send(pair.Item2, "OnTriggerExit2D", pair.Item1);
            }
            s_triggers.Clear();
            s_triggers.UnionWith(now);
        }

        static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (b is CircleCollider2D cb) return a.Distance(cb.Center, out _) <= cb.WorldRadius;
            if (a is CircleCollider2D ca) return b.Distance(ca.Center, out _) <= ca.WorldRadius;
            List<Vector2> pa = a.WorldPoints(out bool closedA), pb = b.WorldPoints(out bool closedB);
            foreach (Vector2 p in pa) if (b.Distance(p, out _) <= 0) return true;
            foreach (Vector2 p in pb) if (a.Distance(p, out _) <= 0) return true;
            for (int i = 0; i < pa.Count - (closedA ? 0 : 1); i++)
            {
                Vector2 s = pa[i], e = pa[(i + 1) % pa.Count];
                if (Geometry.RayChain(s, (e - s).normalized, (e - s).magnitude, pb, closedB, out _, out _)) return true;
            }
            return false;
        }

        static void Send(Collider2D c, string message, object arg)
        {
            if (c == null || c.m_destroyed) return;
            List<Component> targets = new List<Component>(c.gameObject.m_components);
            Rigidbody2D rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) targets.AddRange(rb.gameObject.m_components);
            foreach (Component comp in targets)
            {
                // Disabled scripts get no messages here, whereas Unity sends collision and trigger
                // messages to disabled MonoBehaviours as well.
                if (comp is MonoBehaviour mb && mb.isActiveAndEnabled) Runtime.Call(mb, message, arg);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] internal Vector2 m_velocity;
        [SerializeField] internal float m_angularVelocity;
        [SerializeField] internal RigidbodyType2D m_bodyType;
        [SerializeField] internal float m_gravityScale = 1f;
        [SerializeField] internal float m_mass = 1f;
        [SerializeField] internal RigidbodyConstraints2D m_constraints;
        internal bool m_awake = true;
        float m_still;

        public RigidbodyType2D bodyType { get { return m_bodyType; } set { if (m_bodyType != value) { m_bodyType = value; WakeUp(); } } }
        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; if (value != Vector2.zero) WakeUp(); } }
        public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; if (value != 0) WakeUp(); } }
        public float gravityScale { get { return m_gravityScale; } set { m_gravityScale = value; } }
        public float mass { get { return m_mass; } set { m_mass = value; } }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; } set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; } }
        public RigidbodyConstraints2D constraints { get { return m_constraints; } set { m_constraints = value; } }
        public Vector2 position { get { return transform.position; } set { transform.position = value; } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }
        /// <summary>
        /// This is always the transform position, not the mass centre that Unity derives from the
        /// attached colliders' shapes and offsets.
        /// </summary>
        public Vector2 worldCenterOfMass => transform.position;
        internal override void OnAdded() => Physics2D.s_bodies.Add(this);
        internal override void OnRemoved() => Physics2D.s_bodies.Remove(this);

        /// <summary>
        /// Inertia is always that of a solid disc: half of mass times radius squared, using the
        /// CircleCollider2D that GetComponentInChildren returns, or radius 0.5 without one (mass 1
        /// then gives 0.125). Unity derives inertia from all attached collider shapes.
        /// </summary>
        float Inertia
        {
            get
            {
                CircleCollider2D c = GetComponentInChildren<CircleCollider2D>();
                float r = c != null ? c.WorldRadius : 0.5f;
                return Math.Max(1e-4f, m_mass * r * r * 0.5f);
            }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Force mode changes the velocity at once by force / mass · fixedDeltaTime; for
            // example, force (0, 10) with mass 2 and fixedDeltaTime 0.02 adds 0.1 on y. Unity only
            // accumulates the force and applies it in the next physics step, so velocity read
            // right after the call differs.
            velocity = m_velocity + force / m_mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (freezeRotation) return;
            angularVelocity = m_angularVelocity + torque / Inertia * Mathf.Rad2Deg * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
        public void Sleep() { m_awake = false; m_velocity = Vector2.zero; m_angularVelocity = 0; }
        public void WakeUp() { if (!m_awake) { m_awake = true; m_still = 0; } }
        public bool IsAwake() => m_awake;

        internal void Move(float dt)
        {
            Vector2 v = m_velocity;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
            transform.position += (Vector3)(v * dt);
            if (!freezeRotation && m_angularVelocity != 0) transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z + m_angularVelocity * dt);
        }

        /// <summary>A body that barely moves for half a second goes to sleep.</summary>
        internal void UpdateSleep(float dt)
        {
            // The threshold 0.01 · 0.01 · 100 is 0.01 on the squared speed, so a body must stay
            // under 0.1 units per second and 5 degrees per second to fall asleep, whereas Unity's
            // default sleep tolerances are 0.01 and 2 degrees.
            m_still = m_velocity.sqrMagnitude < 0.01f * 0.01f * 100f && Math.Abs(m_angularVelocity) < 5f ? m_still + dt : 0;
            if (m_still >= 0.5f) Sleep();
        }
    }
}
