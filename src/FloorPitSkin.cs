/*
 * Decorates a pit tile by checking four neighbour offsets from Queries for pits, then activating
 * one random object from the matching edge array.
 */
using UnityEngine;


public class FloorPitSkin : MonoBehaviour
{
    public GameObject[] TopLeft;
    public GameObject[] TopRight;
    public GameObject[] TopCorner;
    public GameObject[] BototmLeft;
    public GameObject[] BototmRight;
    public GameObject[] BototmCorner;


    public void UpdateBlocks(Vector2Int mapPoint)
    {
        bool shouldBeVisible = false;
        if (Game.Instance != null)
        {
            shouldBeVisible = true;
        }

        // A neighbour counts only if it is on the board, visible when a Game instance exists, and
        // holds a FloorPit.
        bool topLeft = HasFloorPit(mapPoint + Queries.TopLeft_orTOP, shouldBeVisible);
        bool topRight = HasFloorPit(mapPoint + Queries.TopRight_orRIGHT, shouldBeVisible);
        bool bottomRight = HasFloorPit(mapPoint + Queries.BottomRight_orBOTTOM, shouldBeVisible);
        bool bottomLeft = HasFloorPit(mapPoint + Queries.BottomLeft_orLEFT, shouldBeVisible);

        // When pits surround the tile on all four sides, no edge piece is shown.
        if (topLeft && topRight && bottomRight && bottomLeft)
        {
        }
        else
        {
            // With neither top neighbour a pit, TopCorner is shown whatever the bottom holds;
            // otherwise a bottom pit is needed for any piece.
            if (topLeft == false && topRight == false)
            {
                ShowRandom(TopCorner);
            }
            else if (bottomRight || bottomLeft)
            {
                // For example, pits only at topRight and bottomRight show a TopLeft piece, and
                // pits only at topLeft and bottomLeft show a TopRight piece.
                if (topLeft == false && bottomLeft == false)
                {

                    ShowRandom(TopLeft);
                }
                else if (topRight == false && bottomRight == false)
                {
                    ShowRandom(TopRight);
                }
                else
                {
                    // Trace: pits at topLeft and bottomRight only show TopRight; pits at topLeft,
                    // topRight and bottomLeft show nothing.
                    if (topLeft || (bottomRight && topRight == false))
                    {
                        if (topRight == false)
                        {
                            ShowRandom(TopRight);
                        }
                    }
                    else
                    if (topRight || (bottomLeft && topLeft == false))
                    {
                        if (topLeft == false)
                        {
                            ShowRandom(TopLeft);
                        }
                    }
                }
            }
        }
    }

    void ShowRandom(GameObject[] list)
    {
        int index = RNG.Next(0, list.Length);
        list[index].SetActive(true);
    }

    bool HasFloorPit(Vector2Int gridPoint, bool shouldBeVisible = false)
    {
        if (IsOutsideBoard(gridPoint))
        {
            return false;
        }
        
        if (shouldBeVisible)
        {
            if (Map.Instance.MapAreaRef.IsVisible(gridPoint) == false)
            {
                return false;
            }
        }
        return Map.Instance.MapAreaRef.TileAt<FloorPit>(gridPoint) != null;
    }

    bool IsOutsideBoard(Vector2Int gridPoint)
    {
        // The board covers 0 up to BoardSize exclusive on each axis, so with BoardSize.x of 20, x
        // = 20 is outside.
        if (gridPoint.x < 0)
            return true;

        if (gridPoint.y < 0)
            return true;

        if (gridPoint.x >= Map.BoardSize.x)
            return true;

        if (gridPoint.y >= Map.BoardSize.y)
            return true;

        return false;
    }


    void SetEnabledState(GameObject[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            list[i].SetActive(false);
        }
    }
}
