using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds a green grid in the whole dungeon, this is a creator only tool.
/// Used to identify individual grid cells.
/// </summary>
public class CreatorGridHelper : SingletonMonoBehaviour<CreatorGridHelper>
{
    /// <summary>
    /// Displays the cootdinates of the current grid cell
    /// </summary>
    public GameObject GridHelperPrefab;

    /// <summary>
    /// Dictionary containing game object representation of the grid helpers.
    /// </summary>
    public Dictionary<Vector2Int, GameObject> Cells = new Dictionary<Vector2Int, GameObject>();

    /// <summary>
    /// Forces all the cells to display regardless of the cursor position.
    /// </summary>
    [Header("Debug")]
    public bool AllCellsEnabled;

    private void Update()
    {
        // Re-enables every cell each frame, overriding DisableAllCells while the flag is set.
        if (AllCellsEnabled)
        {
            foreach (var item in Cells)
            {
                item.Value.SetActive(true);
            }
        }
    }

    [Button]
    public void Build()
    {
        // Add all positions as grid helpers
        for (int x = 0; x < Map.BoardSize.x; x++)
        {
            
            for (int y = 0; y < Map.BoardSize.y; y++)
            {
                // Make an instance
                var gridPos = new Vector2Int(x, y);

                // Spawn the object at a location
                var cellInstance = SpawnAt(gridPos);
                // Cells start hidden and are shown one at a time through EnableCellAt.
                cellInstance.SetActive(false);

                // Register as cell
                this.Cells.Add(gridPos, cellInstance);
            }
        }
    }

    /// <summary>
    /// Spawns a copy of the grid helper prefab at the given grid cell coordinates.
    /// </summary>
    /// <returns></returns>
    public GameObject SpawnAt(Vector2Int coordinates)
    {
        var instance = Instantiate(this.GridHelperPrefab, this.transform);
        instance.transform.position = Queries.GetRenderCoordinatesFromGridCell(coordinates);
        // Label shows the grid coordinates, e.g. "(3,5)".
        instance.GetComponentInChildren<TMP_Text>().text = "(" + coordinates.x + "," + coordinates.y + ")";
        return instance;
    }


    /// <summary>
    /// Deactivates all cells
    /// </summary>
    public void DisableAllCells()
    {
        foreach (var item in Cells)
        {
            item.Value.SetActive(false);
        }
    }

    /// <summary>
    /// Activates the Cell with the given coordinates
    /// </summary>
    /// <param name="coordinates"></param>
    public void EnableCellAt(Vector2Int coordinates)
    {
        // Coordinates outside the board are ignored.
        if (Cells.ContainsKey(coordinates))
        {
            Cells[coordinates].SetActive(true);
        }
    }
}
