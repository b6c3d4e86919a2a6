/*
 * Holds a map object's grid cell, size, tags and blocking flags, plus action hooks that other code
 * invokes for movement, room reveal and weapon attack stages, and converts the grid cell to a
 * local render position through Queries.
 */
using System;
using UnityEngine;

public class MapObject : MonoBehaviour
{
    /// <summary>
    /// One grid cell spans 2.56 units, so GridHalfSize is 1.28, and GridVectorHalfSize holds that
    /// value on x and y with z at 0.
    /// </summary>
    public const float GridSize = 2.56f;
    public const float GridHalfSize = GridSize * 0.5f;
    public static Vector3 GridVectorHalfSize = new Vector3(GridHalfSize, GridHalfSize, 0);
    
    public MapObjectTagId[] Tags;
    public Vector2Int Size = new Vector2Int(1, 1);
    
    public Vector2Int GridPosition;
    public PathBlockingType IsPathBlocker;
    public bool IsVisionBlocker;
    public uint SceneId;
    
    /// <summary>
    /// A linear scan over Tags: an empty array returns false, and a null array throws.
    /// </summary>
    public bool HasTag(MapObjectTagId tagId)
    {
        for (int i = 0; i < Tags.Length; i++)
        {
            if (Tags[i] == tagId)
            {
                return true;
            }
        }
        return false;
    }

    public int X => GridPosition.x;
    public int Y => GridPosition.y;
    public Action<MapObject> OnMapObjectMovedToActionCell;
    public Action<MoveStepArgs> OnMapObjectMovedOnMe;
    public Action<ShouldBeRevealedArgs> OnMapObject_RoomIsRevealing;
    public Action<MoveStepArgs> OnMapObject_IsAboutToMoveOnMyTile;
    public Action<WeaponAttackArgs> OnWeaponBegin_IAmDefender;
    public Action<WeaponAttackArgs> OnWeaponHit_IAmDefender;
    public Action<WeaponAttackArgs> OnWeaponHitRetract_IAmDefender;
    public Action<WeaponAttackArgs> OnWeaponHitCompleted_IAmDefender;
    public Action<WeaponAttackArgs> OnWeaponHitCompleted_Attacker;
    private void Awake()
    {
        
    }
    

    public void SetVisualPositionToGridPosition()
    {
        // Sets localPosition, so the result is relative to the object's parent.
        transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(X, Y);
    }

    
}
