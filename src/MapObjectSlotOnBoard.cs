/*
 * Holds grid X and Y as plain integer fields on a component.
 */
using UnityEngine;

public class MapObjectSlotOnBoard : MonoBehaviour
{
    public int X;
    public int Y;
}
