/*
 * Hides a floor tile's center mask when WallSkin reports a door or wall at its point, and enlarges
 * the mask otherwise.
 */
using UnityEngine;
using NaughtyAttributes;

public class Floor : MonoBehaviour
{
    public GameObject ColliderObject;

    public GameObject FloorMask_Center;

    private void Awake()
    {
    }



    public void UpdateFloorEdges(Vector2Int mapPoint)
    {
        // The wall and door checks are asked to respect visibility only when a Game instance
        // exists.
        bool shouldBeVisible = false;
        if (Game.Instance != null)
        {
            shouldBeVisible = true;
        }
        if (WallSkin.HasDoor(mapPoint, shouldBeVisible) || WallSkin.HasWall(mapPoint, shouldBeVisible))
        {
            FloorMask_Center.SetActive(false);
        }
        else
        {
            FloorMask_Center.transform.localScale *= 2.35f;
        }
    }
}
