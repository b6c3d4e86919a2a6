/*
 * This component has no fields or methods.
 */
using UnityEngine;

public class RoomContentGenerator : MonoBehaviour
{

}
