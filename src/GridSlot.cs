/*
 * Component storing an integer grid coordinate on its GameObject.
 */
using UnityEngine;

public class GridSlot : MonoBehaviour
{
    public Vector2Int GridPosition;
}
