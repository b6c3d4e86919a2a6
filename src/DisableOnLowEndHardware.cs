/*
 * Defines a component whose Awake is empty, so attaching it has no effect.
 */
using UnityEngine;

public class DisableOnLowEndHardware : MonoBehaviour
{
    private void Awake()
    {
    }
}
