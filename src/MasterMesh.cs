/*
 * Builds a subdivided quad mesh centered on the origin. Each vertex's Z is its Y times
 * GlobalDepthScale, so the quad leans back as it rises. On Awake the quad is sized from
 * SpriteToUse at 100 pixels per unit and set on this object's MeshFilter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MasterMesh : SingletonMonoBehaviour<MasterMesh>
{
    public Texture2D SpriteToUse;
    public int Divisions = 1;

    public const float GlobalDepthScale = 0.2f;

    //Code derived from
    //https://discussions.unity.com/t/is-it-possible-to-create-a-terrain-parallel-to-xz-plane/811070/10
    public static Mesh CreateQuad(float width, float height, int divisions = 1)
    {
        List<Color> colors = new List<Color>();
        List<int> triangles = new List<int>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> vertices = new List<Vector3>();

        Mesh mesh = new Mesh();
        // 16-bit indices allow at most 65535 vertices, and each cell uses 4. So divisions can go
        // up to 127 (64516 vertices), while 128 would need 65536.
        mesh.indexFormat = IndexFormat.UInt16;
        mesh.Clear();

        // Despite the name, this is the negative half extent, the left edge. A width of 4 gives
        // -2.
        float halfWidth = -0.5f * width;
        float halfHeight = -0.5f * height;
        // With divisions of 0 these become infinite, the loops do not run, and the mesh is empty.
        float divWidth = width / divisions;
        float divHeight = height / divisions;

        float texDivWidth = 1f / divisions;
        float texDivHeight = 1f / divisions;
        // Depth does not depend on the division count, so the slope stays the same.
        float depthDivide = 1f;

        for (int i = 0; i < divisions; i++)
        {
            for (int j = 0; j < divisions; j++)
            {
                int nv = vertices.Count;

                float w1 = halfWidth + divWidth * i;
                float h1 = halfHeight + divHeight * j;
                float w2 = halfWidth + divWidth * (i + 1);
                float h2 = halfHeight + divHeight * (j + 1);

                float u1 = texDivWidth * i;
                float v1 = texDivHeight * j;
                float u2 = texDivWidth * (i + 1);
                float v2 = texDivHeight * (j + 1);

                // Example: height 2 puts the top edge at y 1, z 0.2 and the bottom at y -1, z
                // -0.2.
                vertices.Add(new Vector3(w1, h1, h1 * depthDivide * GlobalDepthScale));
                vertices.Add(new Vector3(w1, h2, h2 * depthDivide * GlobalDepthScale));
                vertices.Add(new Vector3(w2, h2, h2 * depthDivide * GlobalDepthScale));
                vertices.Add(new Vector3(w2, h1, h1 * depthDivide * GlobalDepthScale));

                // The UVs span 0 to 1 over the whole quad, so each cell samples its own fraction
                // of the texture.
                uvs.Add(new Vector2(u1, v1));
                uvs.Add(new Vector2(u1, v2));
                uvs.Add(new Vector2(u2, v2));
                uvs.Add(new Vector2(u2, v1));

                colors.Add(Color.white);
                colors.Add(Color.white);
                colors.Add(Color.white);
                colors.Add(Color.white);

                // The order BL, TL, TR then BL, TR, BR is clockwise seen from negative Z, which
                // Unity treats as the front face. Cells do not share vertices, so edges are
                // duplicated.
                triangles.Add(nv + 0);
                triangles.Add(nv + 1);
                triangles.Add(nv + 2);
                triangles.Add(nv + 0);
                triangles.Add(nv + 2);
                triangles.Add(nv + 3);
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0, true);
        mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
        return mesh;
    }

    protected override void Awake()
    {
        base.Awake();

        // Example: a 512×256 texture gives a 5.12 by 2.56 unit quad.
        Mesh quad = CreateQuad(SpriteToUse.width / 100f, SpriteToUse.height / 100f, Divisions);
        gameObject.GetComponent<MeshFilter>().sharedMesh = quad;

    }
}
