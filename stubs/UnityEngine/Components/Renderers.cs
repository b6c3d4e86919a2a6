// Stand-in for UnityEngine renderers (Renderer, SpriteRenderer, MeshRenderer, LineRenderer), MeshFilter, Mesh and Terrain: they hold their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_SharedMaterial;
        private bool m_MaterialIsInstance;

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set { m_SharedMaterial = value; m_MaterialIsInstance = false; }
        }

        public Material material
        {
            get
            {
                if (!m_MaterialIsInstance && m_SharedMaterial != null)
                {
                    m_SharedMaterial = new Material(m_SharedMaterial);
                    m_MaterialIsInstance = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_MaterialIsInstance = true; }
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// This is worked out on each read from camera geometry. Unity's value reflects the last
        /// rendering and can count the Scene view camera.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                var b = bounds;
                foreach (var cam in Object.FindObjectsOfType<Camera>())
                    if (cam.enabled && (cam.cullingMask & (1 << gameObject.layer)) != 0 && SeenBy(cam, b)) return true;
                return false;
            }
        }

        private static bool SeenBy(Camera cam, Bounds b)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            bool inFront = false;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                var v = cam.WorldToViewportPoint(corner);
                if (v.z < cam.nearClipPlane || v.z > cam.farClipPlane) continue;
                inFront = true;
                minX = Mathf.Min(minX, v.x); maxX = Mathf.Max(maxX, v.x);
                minY = Mathf.Min(minY, v.y); maxY = Mathf.Max(maxY, v.y);
            }
            return inFront && maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f;
        }

        internal Bounds WorldBoundsOf(Bounds local)
        {
            var min = local.min;
            var max = local.max;
            var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return result;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;

        public override Bounds bounds => sprite == null ? base.bounds : WorldBoundsOf(sprite.bounds);
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter == null || filter.sharedMesh == null ? base.bounds : WorldBoundsOf(filter.sharedMesh.bounds);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Gradient
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public Gradient colorGradient = new Gradient();

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

    }

    public class Mesh : Object
    {
        private readonly List<Vector3> m_Vertices = new List<Vector3>();
        private readonly List<Vector3> m_Normals = new List<Vector3>();
        private readonly List<Color> m_Colors = new List<Color>();
        private readonly List<Vector2> m_UV = new List<Vector2>();
        private readonly List<int> m_Triangles = new List<int>();

        public UnityEngine.Rendering.IndexFormat indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
        public Bounds bounds;

        public Vector3[] vertices { get => m_Vertices.ToArray(); set => SetVertices(new List<Vector3>(value ?? new Vector3[0])); }
        public int[] triangles { get => m_Triangles.ToArray(); set => SetTriangles(new List<int>(value ?? new int[0]), 0, true); }
        public Color[] colors { get => m_Colors.ToArray(); set => SetColors(new List<Color>(value ?? new Color[0])); }
        public Vector2[] uv { get => m_UV.ToArray(); set => SetUVs(0, new List<Vector2>(value ?? new Vector2[0])); }
        public Vector3[] normals => m_Normals.ToArray();

        public void Clear()
        {
            m_Vertices.Clear(); m_Normals.Clear(); m_Colors.Clear(); m_UV.Clear(); m_Triangles.Clear();
            bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            if (indexFormat == UnityEngine.Rendering.IndexFormat.UInt16 && inVertices.Count > 65535)
            {
                Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65535 vertices when using a 16 bit index buffer.");
                return;
            }
            m_Vertices.Clear();
            m_Vertices.AddRange(inVertices);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Channels other than 0 are dropped here; Unity stores UVs for each channel.
            if (channel != 0) return;
            m_UV.Clear();
            m_UV.AddRange(uvs);
        }

        public void SetColors(List<Color> inColors)
        {
            m_Colors.Clear();
            m_Colors.AddRange(inColors);
        }

        /// <summary>
        /// The submesh argument is ignored here, so every call replaces the single triangle list;
        /// Unity keeps a list for each submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds)
        {
            foreach (var index in inTriangles)
                if (index < 0 || index >= m_Vertices.Count)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            m_Triangles.Clear();
            m_Triangles.AddRange(inTriangles);
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Count == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Count];
            for (int i = 0; i + 2 < m_Triangles.Count; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n; normals[b] += n; normals[c] += n;
            }
            m_Normals.Clear();
            foreach (var n in normals) m_Normals.Add(n.normalized);
        }

        /// <summary>
        /// Empty in this stub; Unity computes tangents from the mesh's normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
    }

    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain => Object.FindObjectOfType<Terrain>();

        /// <summary>
        /// Always 0 in this stub; Unity samples the terrain's heightmap at the given position.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }
}
