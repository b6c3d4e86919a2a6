/*
 * Marks a grid tile as a pit and holds its skin.
 */
using UnityEngine;

public class FloorPit : MonoBehaviour
{
    [System.NonSerialized]
    public FloorPitSkin ActiveSkinRef;
}
