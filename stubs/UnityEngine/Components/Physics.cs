// Stand-in for UnityEngine 3D physics queries (Physics, Collider, BoxCollider, CapsuleCollider, RaycastHit): rays are tested against the world-space boxes of the active colliders; no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                var local = LocalBox;
                Vector3 min = local.min, max = local.max;
                var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    result.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return result;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        /// <summary>
        /// A capsule is tested as its axis-aligned box: its height (at least the diameter) along
        /// the chosen axis and the diameter across. Unity tests the rounded shape, so hits at the
        /// corners appear here that Unity would miss.
        /// </summary>
        internal override Bounds LocalBox
        {
            get
            {
                float d = radius * 2f, h = Mathf.Max(height, d);
                return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
            }
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Vector2 m_TextureCoord;

        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Vector2 textureCoord => m_TextureCoord;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (TryHit(c, ray, maxDistance, out var hit)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        private static bool TryHit(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            // The ray meets the collider's world axis-aligned box, which grows to enclose a
            // rotated collider.
            var b = c.bounds;
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int hitAxis = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; hitAxis = axis; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMin < 0f || tMin > maxDistance) return false;
            var point = o + d * tMin;
            var normal = Vector3.zero;
            normal[hitAxis] = d[hitAxis] > 0f ? -1f : 1f;
            var local = c.transform.InverseTransformPoint(point);
            var box = c.LocalBox;
            hit.m_Collider = c;
            hit.m_Point = point;
            hit.m_Normal = normal;
            hit.m_Distance = tMin;
            // Unity fills textureCoord only for mesh colliders. Here every hit gets the point's
            // place across the local box in x and y, from 0 to 1.
            hit.m_TextureCoord = new Vector2(
                box.size.x > 0f ? (local.x - box.min.x) / box.size.x : 0f,
                box.size.y > 0f ? (local.y - box.min.y) / box.size.y : 0f);
            return true;
        }
    }
}
