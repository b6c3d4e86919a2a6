/*
 * Switches a map object between alternative visual roots, each with its own footprint size. Only
 * the root at the given index stays active, and its Size is copied onto the MapObject.
 */
using System;
using UnityEngine;

public class MapObjectRotation : MonoBehaviour
{
    public RotationGroupData[] Rotations;

    public byte ActiveRotationIndex { get; set; }
     
    public void ActivateRotation(byte index, bool updateMapArea)
    {
        MapObject mapObject = GetComponent<MapObject>();
        // Removal runs while Size still holds the old footprint, and insertion runs after the new
        // one is set. An index with no entry disables every root, keeps the old Size and is still
        // stored.
        if (updateMapArea) { Map.Instance.MapAreaRef.RemoveMapObject(mapObject); }
        for (int i = 0; i < Rotations.Length; i ++)
        {
            if(index == i)
            {
                Rotations[i].Root.SetActive(true);
                mapObject.Size = Rotations[i].Size;
            }
            else
            {
                Rotations[i].Root.SetActive(false);
            }
        }
        if (updateMapArea) { Map.Instance.MapAreaRef.InsertMapObject(mapObject); }
        ActiveRotationIndex = index;
    }

    [Serializable] public class RotationGroupData
    {
        public GameObject Root;
        public Vector2Int Size = new Vector2Int(1, 1);
    }
}
