using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a flat mesh in the local XY plane at z = 0 from quads of tileSize units, each quad
/// covering one grid cell.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class FloorMesh : MonoBehaviour
{
    [Header("Plane Settings")]
    public int width = 10; // Horizontal size
    public int length = 10; // Vertical size
    /// <summary>
    /// World units per cell edge; with 1, cell (1,0) spans x from 1 to 2.
    /// </summary>
    public float tileSize = 1f;

    private List<Vector3> Vertices = new List<Vector3>();
    private List<Vector2> UVs = new List<Vector2>();
    private List<Color> Colors = new List<Color>();
    private List<int> Triangles = new List<int>();

    /// <summary>
    /// Appends one cell as four vertices and two triangles; indices are offset by the current
    /// vertex count, so quads can be added in any order.
    /// </summary>
    private void AddQuad(int x, int y)
    {
        float xPos = (float)x;
        float yPos = (float)y;

        // Add 4 vertices for the quad
        int vertIndex = Vertices.Count;

        // Vertex positions
        Vertices.Add(new Vector3(xPos * tileSize, yPos * tileSize, 0f));          // Bottom-left
        Vertices.Add(new Vector3(xPos * tileSize, (yPos + 1) * tileSize, 0f));      // Top-left
        Vertices.Add(new Vector3((xPos + 1) * tileSize, (yPos + 1) * tileSize, 0f)); // Top-right
        Vertices.Add(new Vector3((xPos + 1) * tileSize, yPos * tileSize, 0f));      // Bottom-right

        // UV coordinates
        UVs.Add(new Vector2(xPos / (float)width, yPos / (float)length));          // Bottom-left
        UVs.Add(new Vector2(xPos / (float)width, (yPos + 1) / (float)length));      // Top-left
        UVs.Add(new Vector2((xPos + 1) / (float)width, (yPos + 1) / (float)length)); // Top-right
        UVs.Add(new Vector2((xPos + 1) / (float)width, yPos / (float)length));      // Bottom-right

        // Colors for the vertices
        Colors.Add(new Color(1f, 0f, 0f, 1f));  // Bottom-left
        Colors.Add(new Color(0f, 1f, 0f, 1f));  // Top-left
        Colors.Add(new Color(0f, 0f, 1f, 1f));  // Top-right
        Colors.Add(new Color(1f, 1f, 1f, 1f));  // Bottom-right

        // Add 2 triangles (6 indices) for the quad
        Triangles.Add(vertIndex);     // First triangle
        Triangles.Add(vertIndex + 1);
        Triangles.Add(vertIndex + 2);
        Triangles.Add(vertIndex);     // Second triangle
        Triangles.Add(vertIndex + 2);
        Triangles.Add(vertIndex + 3);
    }

    private void Start()
    {
        CreateMesh();
    }

    /// <summary>
    /// Only four cells are built, whatever width and length hold; those two fields only scale the
    /// UVs.
    /// </summary>
    private void CreateMesh()
    {
        Mesh mesh = new Mesh();
        mesh.name = "Procedural Plane";
        // A second call would add more quads to the existing lists, since they are never cleared.
        GetComponent<MeshFilter>().mesh = mesh;

        // Add quads for (0,0), (1,0), (0,1), (1,1)
        AddQuad(0, 0);
        AddQuad(1, 0);
        AddQuad(0, 1);
        AddQuad(1, 1);

        // Assign vertices, triangles, colors, and UVs to the mesh
        mesh.vertices = Vertices.ToArray();
        mesh.triangles = Triangles.ToArray();
        mesh.colors = Colors.ToArray();
        mesh.uv = UVs.ToArray();

        // Recalculate normals and bounds
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }
}
