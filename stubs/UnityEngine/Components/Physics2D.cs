// Stand-in for UnityEngine 2D physics (Physics2D queries, Collider2D shapes, Rigidbody2D, Collision2D, RaycastHit2D): shapes are tested geometrically against the active colliders; no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal virtual Bounds LocalBox => new Bounds(offset, Vector3.zero);

        internal virtual bool ContainsLocal(Vector2 local) => false;

        public bool OverlapPoint(Vector2 point)
        {
            var local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return ContainsLocal(new Vector2(local.x, local.y));
        }

        public Bounds bounds
        {
            get
            {
                var local = LocalBox;
                Vector3 min = local.min, max = local.max;
                var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 4; i++)
                    result.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, 0f)));
                return result;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Bounds LocalBox => new Bounds(offset, size);

        internal override bool ContainsLocal(Vector2 local)
        {
            var d = local - offset;
            return Mathf.Abs(d.x) <= size.x * 0.5f && Mathf.Abs(d.y) <= size.y * 0.5f;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public float edgeRadius;

        internal override Bounds LocalBox
        {
            get
            {
                var b = new Bounds(points[0] + offset, Vector3.zero);
                foreach (var p in points) b.Encapsulate(p + offset);
                b.Expand(edgeRadius * 2f);
                return b;
            }
        }

        internal override bool ContainsLocal(Vector2 local)
        {
            var q = local - offset;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 a = points[i], ab = points[i + 1] - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(q - a, ab) / ab.sqrMagnitude) : 0f;
                if ((a + ab * t - q).magnitude <= edgeRadius + 1e-4f) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Velocity is only stored here; nothing moves the body the way Unity's physics step would.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;

        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity.y = value; }
    }

    public class Collision2D
    {
        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Vector2 relativeVelocity { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal float m_Distance;

        public Collider2D collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector2 point => m_Point;
        public float distance => m_Distance;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            bool pointQuery = distance <= 0f || direction.sqrMagnitude < 1e-12f;
            var dir = pointQuery ? Vector2.zero : direction.normalized;
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t;
                if (c.OverlapPoint(origin)) t = 0f;
                else if (pointQuery || !SegmentHitsBox(c.bounds, origin, dir, distance, out t)) continue;
                hits.Add(new RaycastHit2D { m_Collider = c, m_Point = origin + dir * t, m_Distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool SegmentHitsBox(Bounds b, Vector2 o, Vector2 d, float maxDistance, out float tMin)
        {
            tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 2; axis++)
            {
                float min = b.min[axis], max = b.max[axis];
                if (Mathf.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < min || o[axis] > max) return false;
                    continue;
                }
                float t1 = (min - o[axis]) / d[axis], t2 = (max - o[axis]) / d[axis];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            return true;
        }
    }
}
